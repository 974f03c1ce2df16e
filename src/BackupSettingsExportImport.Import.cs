/*
 * Restores a TV server database from an XML backup through one long method that runs a fixed
 * sequence of optional stages, each switched on by a boolean field: deletions first, then server
 * and card settings, DiSEqC motors, hybrid card groups, channels with tuning details and card
 * mappings, schedules, programs, recordings, TV and radio groups, general settings and TV movie
 * mappings. Card identity ties the stages together. Backup card ids are first matched to the cards
 * installed now, and every later card reference is translated through that match. Some results are
 * not written to the database here: they are appended as tab-separated lines to the shared
 * POSTIMPORT string or passed to PostImport. Progress and errors go through textoutput, using
 * colour prefixes such as <RED> and <YELLOW>.
 */
namespace BackupSettingsPlugin
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.IO;
  using System.Windows;
  using System.Windows.Forms;
  using System.Xml;
  using SetupTv;

  using DirectShowLib;
  using DirectShowLib.BDA;

  using Gentle.Framework;

  using TvDatabase;
  using TvLibrary;
  using TvLibrary.Log;
  using TvLibrary.Channels;
  using TvLibrary.Interfaces;

  /// <summary>
  /// This class is used by the backup/restore functions
  /// </summary>
  internal partial class BackupSettingsExportImport 
  {

/// <summary>
/// Import from Stream
/// </summary>
// #########################################################################################
public bool Importxmlfile(string filename)
{
    // The whole backup is loaded into memory at once, and every later stage queries this single
    // document with absolute XPath expressions rooted at /tvserver.
    XmlDocument xmlfile = new XmlDocument();

    // POSTIMPORT is cleared on each call so that the CARDGROUPMAP and TVMOVIE lines appended by
    // the hybrid card group and TV movie stages come only from this import.
    POSTIMPORT = "";

    if (DEBUG)
    {
        textoutput("BackupSettings: Trying to import channels from " + filename);
    }
    

     try
    {
        // A missing file or malformed XML lands in this catch, and the method returns false before
        // any database row has been read or changed.
        xmlfile.Load(filename);
    }

    catch (Exception exc)
    {

        textoutput("<RED>Could not load xml file " + filename);
        if (DEBUG)
        {
            textoutput("<RED>Exception message is:" + exc.Message);
        }
        return false;
    }
 
/***************************************************************************/

// create array of card data


    IList<Card> cardlist = Card.ListAll();
    int counter = 0;

    int count = cardlist.Count;
    // The server-side arrays are 1-based: slot 0 is allocated but never used, so each array has
    // count + 1 entries. exportCARDID[i] holds the i-th card from Card.ListAll, and CARDMATCHED[i]
    // records whether that installed card has been claimed by a backup card. Example: with two
    // cards installed, the arrays have three entries and only slots 1 and 2 are filled.
    bool[] CARDMATCHED = new bool[count + 1];
    Card[] exportCARDID = new Card[count + 1];

    counter = 1;
    foreach (Card card in cardlist)
    {

        exportCARDID[counter] = card;
        CARDMATCHED[counter] = false;
        counter++;
   }

// card import data array

  XmlNodeList cardids = xmlfile.SelectNodes("/tvserver/servers/server/cards/card");
  int numberofcards = cardids.Count;
 
  // The import-side arrays use the same 1-based scheme, indexed by the position of the card
  // element in the backup. importCARDID holds the backup IdCard, CARDFOUND marks whether that
  // backup card found an installed card, and CARDPOS holds the server slot it was matched to. So
  // exportCARDID[CARDPOS[j]] is the live card for backup slot j.
  int[] importCARDID = new int[numberofcards + 1];
  bool[] CARDFOUND = new bool[numberofcards + 1];
  int[] CARDPOS = new int[numberofcards + 1];

  // fill array of card import IDs
  counter = 1;
   
  foreach (XmlNode card in cardids)
  {
    // This loop runs before the outer try. A missing or non-numeric IdCard therefore makes
    // Convert.ToInt32 throw straight out of the method.
    int Impcardid = Convert.ToInt32(card.Attributes["IdCard"].Value);
    // save card Id in array of saved card ids

    importCARDID[counter] = Impcardid;

    counter++;
   }
 
  counter = 1;

  // A false result returns before any of the delete stages below has run.
  bool pluginok = plugincheck();
  if (pluginok == false)
  {
      return false;
  }


   string pluginversionBS;
   string actualpluginversion;
   IList<Schedule> schedlist;
   IList<Recording> reclist;
   IList<ChannelGroup> channelgrouplist;
   IList<RadioChannelGroup> radiochgrouplist;
   Server newserver;
   Card newcard;
   XmlNodeList nodeList;

  

  int channelcount = 0;
  int cardgroupcount = 0;

/***************************************************************************/




try
{
    {
            // countries is used only to turn an analog tuning detail's CountryId into a Country
            // entry.
            CountryCollection countries = new CountryCollection();
        // One business layer instance serves channel, schedule and group creation. The TV movie
        // stage replaces it with a fresh instance before building its mappings.
        TvBusinessLayer layer = new TvBusinessLayer();
 /***************************************************************************/

        bool server_ok = false;

                int channelgroupcount = 0; 
                int radiogroupcount = 0;
                int recordingcount = 0;
                int programcount = 0;
                int schedulecount = 0;
                int servercount = 0;
                int TVMOVIEMAPPINGS = 0;

                // The version element is optional. When there is none, BSfound stays false and
                // only a notice is printed. When one exists, a missing backupSettingVersion
                // attribute is treated as 0.0.0.1. Any difference from the installed plugin
                // version, older or newer, produces a warning dialog, because the test is plain
                // string inequality. The import then continues.
                XmlNodeList nodeList7 = xmlfile.SelectNodes("/tvserver/versions/pluginversion");
                bool BSfound = false;

                 foreach (XmlNode node in nodeList7)
                {    
                    BSfound = true;
                    try
                    {
                        pluginversionBS = node.Attributes["backupSettingVersion"].Value;
                    }
                    catch
                    {
                        pluginversionBS = "0.0.0.1";
                    }
                    // BackupTvServerVersion keeps its current value as the fallback. The motor
                    // stage later compares it with ActualTvServerVersion to decide whether DiSEqC
                    // motors can be imported.
                    BackupTvServerVersion = GetNodeAttribute(node, "tvServerVersion", BackupTvServerVersion);

                    actualpluginversion = detectplugin("BackupSettings");
                 
                    if (pluginversionBS != actualpluginversion)
                    {
                        textoutput("<YELLOW>Warning: actual BackupSetting plugin version is " + actualpluginversion);
                        textoutput("<YELLOW>Backup data were created by version " + pluginversionBS);
                        try
                        {
                          myMessageBox("Backup data were created with an older version of BackupSettings\n" + 
                            "In case of problems install the older plugin version from\n" + filename.Substring(0, filename.Length - 22) +
                            "TV_Program\\Plugins", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        }
                        catch(Exception exc)
                        {
                            if(DEBUG)
                            {
                                textoutput("<RED>MessageBox Exception is " + exc.Message);
                            }
                            // Only a failure to show the dialog ends the import here. The version
                            // mismatch on its own does not.
                            return false;
                        }
                    }
                
                }  
                if(BSfound == false)
                {
                 textoutput("<YELLOW>No version number found - backup data were created by version 0.0.0.1 or 0.0.0.2");
                
                }

 /***************************************************************************/

 // delete all channels

            int DeleteCount = 0;

           // The delete stages run before anything is imported and are not reversed if a later
           // stage returns false, so an aborted import leaves these deletions in place. Each
           // channel is deleted inside its own try, so one failure is logged and the remaining
           // channels are still processed. DeleteCount counts successful deletions only.
           if(delete_channels == true)
            {
                progressbar(1, ref PB_Import, 3);
                textoutput("Deleting all channels - Please be patient");
                channelcount = 0;

                try
                    {
                        foreach (Channel channel in Channel.ListAll())
                        {
                            try
                            {
                                channel.Delete();
                                DeleteCount++;
                            }
                            catch
                            {
                                 // DeleteCount in this message is the number of channels deleted
                                 // so far, not the position of the channel that failed.
                                 textoutput("<RED>Channel " + channel.DisplayName + " number " + DeleteCount.ToString() + " could not be deleted");
                            }
                        }
                 }
                 catch
                     {
                         textoutput("<YELLOW>Channels could not be listed");
                     }

            textoutput(DeleteCount + " Channels deleted");
            progressbar(2, ref PB_Import, 3);
           }

/***************************************************************************/

// delete all schedules

             if(delete_schedules == true)
             {
                // Programs are deleted before schedules. Unlike the channel stage there is no
                // per-item try, so a Delete that throws leaves this block and the outer handler
                // aborts the whole import.
                progressbar(1, ref PB_Import, 6);
                textoutput("Deleting all programs from database");
                programcount = 0;
                IList<Program> programslist = Program.ListAll();
                foreach (Program program in programslist)
                {
                    program.Delete();
                    programcount++;
                }
                textoutput(programcount + " Programs deleted");

 
                textoutput("Deleting all schedules from database");
                schedulecount = 0;
                schedlist = Schedule.ListAll();
                foreach (Schedule schedule in schedlist)
                {
                    schedule.Delete();
                    schedulecount++;
                }
                textoutput(schedulecount + " Schedules deleted");

                progressbar(2, ref PB_Import, 6);
           }

 /***************************************************************************/
// delete all recordings

            if(delete_recordings == true)
            {  
               progressbar(1, ref PB_Import, 7);
               textoutput("Deleting all recordings from database"); 
                recordingcount = 0;
               // Same pattern as the schedule stage: a Delete that throws is not caught here and
               // ends the import through the outer handler.
               reclist = Recording.ListAll();
                foreach (Recording rec in reclist)
               {
                    rec.Delete();
                    recordingcount++;
               }
               textoutput(recordingcount + " Recordings deleted from database");  
                
                progressbar(2, ref PB_Import, 7);
            }    

 /***************************************************************************/
// delete all tvgroups
            if(delete_tvgroups == true)
            {
                progressbar(1, ref PB_Import, 4);
                textoutput("Deleting all TV groups");

               channelgroupcount = 0;
               // TV group deletion follows the same pattern. The radio group block below is
               // independent of this one and has its own flag.
               channelgrouplist = ChannelGroup.ListAll();
                foreach (ChannelGroup group in channelgrouplist)
               {
                    group.Delete();
                    channelgroupcount++;
               }
               textoutput(channelgroupcount + " TV groups deleted");

            progressbar(2, ref PB_Import, 4);
            }

  /***************************************************************************/
// delete all radiogroups
            if(delete_radiogroups == true)
            {

               progressbar(1, ref PB_Import, 5);
                textoutput("Deleting all radio groups");

               radiogroupcount = 0;
               radiochgrouplist = RadioChannelGroup.ListAll();
                foreach (RadioChannelGroup radiogroup in radiochgrouplist)
               {
                    radiogroup.Delete();
                    radiogroupcount++;
               }
               textoutput(radiogroupcount + " radio groups deleted");

               progressbar(2, ref PB_Import, 5);
           }

  /***************************************************************************/
 //import server and card settings




   if (server == true)
   {
         // Everything up to the matching closing brace runs only when the server flag is set, and
         // this is the only place server_ok becomes true. The card matching arrays are filled only
         // in this stage, so when it is skipped every CARDFOUND entry stays false. All card
         // lookups in later stages then find no match.
         progressbar(1, ref PB_Import, 8);
         textoutput("Importing server settings");

        newserver = null;
        newcard = null;

        nodeList = xmlfile.SelectNodes("/tvserver/servers/server");

        servercount = 0;

        foreach (XmlNode node in nodeList)
        {
            servercount++;

            // Servers are never created. The backup's IdServer must already exist here, otherwise
            // the failure from retrieving or using it is caught below and the import returns
            // false.
            int idSer = Convert.ToInt32(node.Attributes["IdServer"].Value);

            try
            {
                // retrieve server and add data

                newserver = Server.Retrieve(idSer);

                //check hostname and ask user

                if (newserver.HostName != node.Attributes["HostName"].Value)
                {
                   
                    textoutput("<RED>Server hostname " + newserver.HostName + " does not match import data " + node.Attributes["HostName"].Value);
                    // Yes, the default button, aborts with false after the delete stages have
                    // already run. No continues and applies the backup's server settings to this
                    // server anyway.
                    switch (myMessageBox("Do you want to cancel the import? This is recommended! \n\n ", 
                    "Server hostname " + newserver.HostName + " does not match import data " + node.Attributes["HostName"].Value, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))
                    {
                         case DialogResult.Yes:
                            textoutput("User is aborting import");
                            return false;
                            
                         case DialogResult.No:
                            textoutput("User continues import although server name does not match host");
                            break;
                    }
                }

                // Only IsMaster is copied onto the existing server row. The LNB values are passed
                // to PostImport by setting name, together with the server node.
                newserver.IsMaster = Convert.ToBoolean(node.Attributes["IsMaster"].Value);
                newserver.Persist();

                // DiSEqC settings (this must be set BEFORE adding cards!) 
    
                PostImport(xmlfile, node, "lnbDefault");
                PostImport(xmlfile, node, "LnbLowFrequency");
                PostImport(xmlfile, node, "LnbHighFrequency");
                PostImport(xmlfile, node, "LnbSwitchFrequency");
            }

           catch (Exception exc)
            {
              // Any failure for one server, including a missing HostName or IsMaster attribute,
              // aborts the whole import.
              textoutput("<RED>Servers: Failed to add server " + idSer);
              if (DEBUG)
              {
                    textoutput("<RED>Exception message is " + exc.Message);
              }
                return false;
            }
         }
        
        textoutput(servercount + " Server settings imported");

/// ############# card import ###############################################
/// ##########################################################################

  textoutput("Importing card settings");

  // fill array of card matching positions for id and name


 for (counter = 1; counter <= numberofcards; counter++)
    {

        // The first two passes compare backup slot i only with server slot i, so they stop at the
        // shorter list. Example: three backup cards and two installed cards give positional checks
        // for slots 1 and 2 only. Backup slot 3 can still be matched by the name-based passes
        // below.
        if (counter > cardlist.Count)
        {
            break;
        }

        string cardname = cardids[counter - 1].Attributes["Name"].Value;
        string devicepath = cardids[counter - 1].Attributes["DevicePath"].Value;

        // This is the strongest pass: same position, same IdCard, same Name and same DevicePath.
        // Both flags are still false at this point, so every slot that agrees on all three values
        // is matched to itself.
        if (importCARDID[counter] == exportCARDID[counter].IdCard && cardname == exportCARDID[counter].Name &&
             devicepath == exportCARDID[counter].DevicePath && CARDMATCHED[counter] == false &&
             CARDFOUND[counter] == false)
        {
            if (DEBUG)
            {
                textoutput("Card id " + exportCARDID[counter].IdCard + " maped to .xml id " + importCARDID[counter] +
                " name " + cardname + " (matched id, name, devicepath)");
            }
            CARDPOS[counter] = counter;
            CARDMATCHED[counter] = true;
            CARDFOUND[counter] = true;
        }
    }

     // check for card name and device path
    for (counter = 1; counter <= numberofcards; counter++)
    {
        if (counter > cardlist.Count)
        {
            break;
        }

        string cardname = cardids[counter - 1].Attributes["Name"].Value;

        // The second pass drops the DevicePath requirement. Slots already matched in the first
        // pass are skipped through the two flags.
        if (importCARDID[counter] == exportCARDID[counter].IdCard && cardname == exportCARDID[counter].Name &&
            CARDMATCHED[counter] == false && CARDFOUND[counter] == false)
        {
            if (DEBUG)
            {
                textoutput("Card id " + exportCARDID[counter].IdCard + " maped to .xml id " + importCARDID[counter] +
                " name " + cardname + " (matched id, name)");
            }
            CARDPOS[counter] = counter;
            CARDMATCHED[counter] = true;
            CARDFOUND[counter] = true;
        }
    }

    // match card name

    foreach (XmlNode card in cardids)
    {

        // Each backup card's slot is found again by searching importCARDID for its IdCard. If the
        // backup has duplicate ids, the first slot wins. Because importCARDID was filled from this
        // same element list, the search always finds a slot here.
        int impCardIdRef = Convert.ToInt32(card.Attributes["IdCard"].Value);
        int ID_Card_CNT = 0;
        for (int ID_Card = 1; ID_Card <= numberofcards; ID_Card++)
        {
            if (impCardIdRef == importCARDID[ID_Card])
            {
                ID_Card_CNT = ID_Card;
                break;
            }
            
        }

        if (ID_Card_CNT == 0)
        {
             textoutput("<RED>Card ID position for card number " + impCardIdRef.ToString() + "could not be identified - aborting import");
                             return false;
        }

            string cardname = card.Attributes["Name"].Value;
            string device = card.Attributes["DevicePath"].Value;


        for (int counter1 = 1; counter1 <= cardlist.Count; counter1++)
        {
            // The third pass ignores position and ids: a backup card takes the first unclaimed
            // installed card with the same Name and DevicePath. Once CARDFOUND is set, the
            // condition fails for later candidates, so at most one card is claimed. Example:
            // backup cards B(id 2), A(id 1) against installed A(slot 1), B(slot 2) fail on id
            // positionally; here backup slot 1 maps to server slot 2 and backup slot 2 to server
            // slot 1.
            if (cardname == exportCARDID[counter1].Name && device == exportCARDID[counter1].DevicePath &&
                 CARDMATCHED[counter1] == false && CARDFOUND[ID_Card_CNT] == false)
            {
                if (DEBUG)
                {
                    textoutput("Card id " + exportCARDID[counter1].IdCard + " maped to .xml id " + impCardIdRef + " name " + cardname + " \n(matched name, devicepath)");
                }
                CARDPOS[ID_Card_CNT] = counter1;
                CARDMATCHED[counter1] = true;
                CARDFOUND[ID_Card_CNT] = true;
            }
        }
    }

foreach (XmlNode card in cardids)
{
    int impCardIdRef = Convert.ToInt32(card.Attributes["IdCard"].Value);
    int ID_Card_CNT = 0;

    for (int ID_Card = 1; ID_Card <= numberofcards; ID_Card++)
    {
        if (impCardIdRef == importCARDID[ID_Card])
        {
            ID_Card_CNT = ID_Card;
            break;
        }
    }

    if (ID_Card_CNT == 0)
    {
        textoutput("<RED>Card ID position for card number " + impCardIdRef.ToString() + "could not be identified - aborting import");
        return false;
    }

    string cardname = card.Attributes["Name"].Value;

    for (counter = 1; counter <= cardlist.Count; counter++)
    {
        // The last pass matches on Name alone. When several installed cards share a name, backup
        // cards claim them in Card.ListAll order.
        if (cardname == exportCARDID[counter].Name &&
            CARDMATCHED[counter] == false && CARDFOUND[ID_Card_CNT] == false)
        {
            if (DEBUG)
            {
                textoutput("Card id " + exportCARDID[counter].IdCard + " maped to .xml id " + impCardIdRef +
                    " name " + cardname + " \n(matched name)");
            }

            CARDPOS[ID_Card_CNT] = counter;
            CARDMATCHED[counter] = true;
            CARDFOUND[ID_Card_CNT] = true;
        }
    }
}

    // Both reports only warn. Unmatched cards on either side are skipped by every later stage that
    // goes through CARDFOUND and CARDPOS.
    for (counter = 1; counter <= cardlist.Count; counter++)
    { 
        if (CARDMATCHED[counter] == false)
        {           
            textoutput("<YELLOW>TV card ID " + exportCARDID[counter].IdCard + " with name " + exportCARDID[counter].Name + " has not been assigned to a card from the backup data - no channel will be assigned to this card");
        }
    }

    for (counter = 1; counter <= numberofcards; counter++)
    { 
        if (CARDFOUND[counter] == false)
        {           
            textoutput("<YELLOW>TV card ID " + importCARDID[counter] + " from backup data could not assigned to a TV server card - card data will be skipped");
        }
    }


    
 int cardcount = 0;
    
  foreach (XmlNode card in cardids)
  {

    int impCardIdRef = Convert.ToInt32(card.Attributes["IdCard"].Value);
    
    int ID_Card_CNT = 0;
    for (int ID_Card = 1; ID_Card <= numberofcards; ID_Card++)
    {
        if (impCardIdRef == importCARDID[ID_Card])
        {
            ID_Card_CNT = ID_Card;
            break;
        }
        
     }

        if (ID_Card_CNT == 0)
        {
             textoutput("<RED>Card ID position for card number " + impCardIdRef.ToString() + "could not be identified - aborting import");
                             return false;
        }

        // Only matched backup cards are applied. Their settings are written onto the installed
        // card chosen by the passes above; no card row is created.
        if (CARDFOUND[ID_Card_CNT] == true)
        {
        

        try 
        {
            //retrieve card

            newcard = exportCARDID[CARDPOS[ID_Card_CNT]];

            cardcount++;

            // Every matching pass required equal names. This check can therefore only fail when
            // two backup cards share an IdCard and the lookup above resolved to the other card's
            // slot.
            if (newcard.Name != card.Attributes["Name"].Value) 
            {
                textoutput("<RED>Card name of cardid " + impCardIdRef + " does not match import data - aborting import");
                return false;
            }

            // add card data
            newcard.RecordingFolder = card.Attributes["RecordingFolder"].Value;
            // The folders are stored exactly as written in the backup. checkfilepath receives each
            // path with a label naming the backup slot number, not the installed card id.
            checkfilepath(newcard.RecordingFolder, "recording folder card " + ID_Card_CNT.ToString());
            newcard.TimeShiftFolder = card.Attributes["TimeShiftFolder"].Value;
            checkfilepath(newcard.TimeShiftFolder, "time shift folder card " + ID_Card_CNT.ToString());

            newcard.RecordingFormat = Convert.ToInt32(card.Attributes["RecordingFormat"].Value);
            newcard.Enabled = Convert.ToBoolean(card.Attributes["Enabled"].Value);
            newcard.GrabEPG = Convert.ToBoolean(card.Attributes["GrabEPG"].Value);
            newcard.Priority = Convert.ToInt32(card.Attributes["Priority"].Value);
            // CAM, PreloadCard and netProvider share one try. The first missing or unparsable
            // value skips the rest of the three, and those keep the installed card's values.
            try{

                newcard.CAM = Convert.ToBoolean(card.Attributes["CAM"].Value);
                newcard.PreloadCard = Convert.ToBoolean(card.Attributes["PreloadCard"].Value);
                newcard.netProvider = Convert.ToInt32(card.Attributes["netProvider"].Value);

            }   
                catch {} // ignore unknown values
        

            // CamType and DecryptLimit sit outside that try. A backup card without them reaches
            // the catch below and aborts the import.
            newcard.CamType = Convert.ToInt32(card.Attributes["CamType"].Value);
            newcard.DecryptLimit = Convert.ToInt32(card.Attributes["DecryptLimit"].Value);

            // The card is persisted before the per-type setting names are built. Those names use
            // the installed card's IdCard, not the backup id. Example: backup card 5 matched to
            // installed card 3 produces names such as analog3Country and dvbs3LNB1, each passed
            // with the marker text BACKUPSETTINGS_NOTFOUND.
            newcard.Persist();

            // Analog country-station-source

            PostImport(xmlfile, card, "analog" + newcard.IdCard + "Country", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "analog" + newcard.IdCard + "Source", "BACKUPSETTINGS_NOTFOUND");

            // ATSC
            PostImport(xmlfile, card, "atsc" + newcard.IdCard + "supportsqam", "BACKUPSETTINGS_NOTFOUND");

            // DVBC
            PostImport(xmlfile, card, "dvbc" + newcard.IdCard + "Country", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbc" + newcard.IdCard + "creategroups", "BACKUPSETTINGS_NOTFOUND");

            // DVBS
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "SatteliteContext1", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "SatteliteContext2", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "SatteliteContext3", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "SatteliteContext4", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "DisEqc1", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "DisEqc2", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "DisEqc3", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "DisEqc4", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "band1", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "band2", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "band3", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "band4", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "LNB1", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "LNB2", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "LNB3", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "LNB4", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "creategroups", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "creategroupssat", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "createsignalgroup", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "enabledvbs2", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "limitsEnabled", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "motorEnabled", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "motorStepSize", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbs" + newcard.IdCard + "selectedMotorSat", "BACKUPSETTINGS_NOTFOUND");

            // DVBT
            PostImport(xmlfile, card, "dvbt" + newcard.IdCard + "Country", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbt" + newcard.IdCard + "creategroups", "BACKUPSETTINGS_NOTFOUND");

            // DVBIP
            PostImport(xmlfile, card, "dvbip" + newcard.IdCard + "Service", "BACKUPSETTINGS_NOTFOUND");
            PostImport(xmlfile, card, "dvbip" + newcard.IdCard + "creategroups", "BACKUPSETTINGS_NOTFOUND");

 
        }

         catch (Exception exc)
            {
              textoutput("<RED>Cards: Failed to add card attributes for card ID " + impCardIdRef);
              if (DEBUG)
              {
                    textoutput("<RED>Exception message is " + exc.Message);
              }
                return false;
            }
        }

    } 
    // Every server and card failure above returns, so server_ok is reached only when all server
    // and card elements were applied.
    textoutput(cardcount + " Card settings imported");

        // end of card import
        // continue with server_ok
        server_ok = true; 


        // #####################################################################################

        // determine DiseqC motor settings 

       textoutput("Importing DiSEqC motor settings");
 
        // Motors are tied to cards through the same slot lookup. A motor whose backup card has no
        // installed match is skipped silently, while an IdCard absent from the backup's card list
        // aborts the import.
        XmlNodeList nodeList1 = xmlfile.SelectNodes("/tvserver/DiSEqCmotors/motor");
        int motorcount = 0;
        foreach (XmlNode node in nodeList1)
        {
            if (CompareVersions(ActualTvServerVersion, "1.0.3.0") == 1 && CompareVersions(BackupTvServerVersion, "1.0.3.0") == 2)
            {
                myMessageBox("Satellite file names have been changed in your actual version\n" + 
                    "DisEqc settings will not get imported", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, 
                    MessageBoxDefaultButton.Button1);
                textoutput("<RED>Satellite file names have been changed in your actual version\nDisEqc settings will not get imported");
                break;
            }

             if (CompareVersions(BackupTvServerVersion, "1.0.3.0") == 1 && CompareVersions(ActualTvServerVersion, "1.0.3.0") == 2)
            {
                myMessageBox("Satellite file names have been changed in your actual version\n" + 
                "DisEqc settings will not get imported", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, 
                MessageBoxDefaultButton.Button1);
                textoutput("<RED>Satellite file names have been changed in your actual version\nDisEqc settings will not get imported");
                break;
            }

            try
            {
                // motorcount is raised before the work and lowered in the catch. It also counts
                // motors skipped because their card has no match.
                motorcount++;

                int idCard = Convert.ToInt32(node.Attributes["IdCard"].Value);

                int ID_Card_CNT = 0;
                for (int ID_Card = 1; ID_Card <= numberofcards; ID_Card++)
                {
                    if (idCard == importCARDID[ID_Card])
                    {
                        ID_Card_CNT = ID_Card;
                        break;
                    }

                }

                if (ID_Card_CNT == 0)
                {
                     textoutput("<RED>Card ID position for card number " + idCard.ToString() + "could not be identified - aborting import");
                                     return false;
                }

                if (CARDFOUND[ID_Card_CNT] == true)
                {
                    

                    string satname = node.Attributes["SatelliteName"].Value;
                    string transfilename = node.Attributes["TransponderFileName"].Value;

                    Satellite mysat = null;
                    // A satellite is reused only when both name and transponder file name match
                    // exactly. Otherwise a new one is built from the backup's values and
                    // persisted, so it has an IdSatellite for the motor lookup below.
                    IList<Satellite> satlist = Satellite.ListAll();
                    foreach (Satellite sat in satlist)
                    {
                        if ((sat.SatelliteName == satname) && (sat.TransponderFileName == transfilename))
                        {
                            mysat = sat;
                            if (DEBUG)
                            {
                                textoutput("Existing satellite id " + mysat.IdSatellite + " found for name " + mysat.SatelliteName);
                            }
                            break;
                        }
                    }

                    // Create a new Satellite if not already existing.
                    if (mysat == null)
                    {
                        mysat = new Satellite(satname, transfilename);

                        //Check if new satellite was created successfully !
                        if (mysat == null)
                        {
                            textoutput("<RED>Could not create new satellite for " + satname + " with transponder filename \n" + transfilename);
                            return false;
                        }

                        //Make this change permanent in database
                        mysat.Persist();
                        if (DEBUG)
                        {
                            textoutput("New satellite id " + mysat.IdSatellite + " created for name " + mysat.SatelliteName);
                        }

                    }

                    // A transponder path that does not exist on this machine is rebuilt under
                    // TV_USER_FOLDER from the Tuningparameters part onward; the search is
                    // case-sensitive. Example: C:\A\Tuningparameters\dvbs\x.ini becomes
                    // TV_USER_FOLDER + \Tuningparameters\dvbs\x.ini. The satellite is updated only
                    // if that file exists. Otherwise, or when the path has no Tuningparameters
                    // part, the import returns false.
                    if (File.Exists(transfilename) == false)
                    {
                        if (transfilename.Contains("Tuningparameters"))
                        {
                            int index = transfilename.IndexOf("Tuningparameters");
                            
                            string newfilepart = transfilename.Substring(index, transfilename.Length - index);

                            string replacefilename = TV_USER_FOLDER + "\\" + newfilepart;

                            if (File.Exists(replacefilename))
                            {
                                if (DEBUG)
                                {
                                    textoutput("Renaming transponder filename \n" + transfilename + "\nto " + replacefilename);
                                }

                                mysat.TransponderFileName = replacefilename;
                                mysat.Persist();
                            }
                            else
                            {
                                textoutput("<RED>Renamed transponder filename " + replacefilename + " does not exist for satellite" + satname);
                                return false; // restore ok
                            }
                        }
                        else
                        {
                            textoutput("<RED>Transponder filename " + transfilename + " does not exist for satellite" + satname);
                            return false; // restore ok
                        }
                    }

                    // cardID is the installed card's id, so the motor is attached to the card
                    // matched above rather than to the backup's IdCard.
                    int cardID = exportCARDID[CARDPOS[ID_Card_CNT]].IdCard;
                    int position = Convert.ToInt32(node.Attributes["Position"].Value);
                    DiSEqCMotor mymotor = null;
                    IList<DiSEqCMotor> motorlist = DiSEqCMotor.ListAll();
                    // An existing motor is found by installed card and satellite. The fields are
                    // then assigned on both paths, so a found motor gets the backup's position and
                    // a new one is saved with the same values it was built with.
                    foreach (DiSEqCMotor m in motorlist)
                    {
                        if ((m.IdCard == cardID) && (m.IdSatellite == mysat.IdSatellite))
                        {
                            mymotor = m;
                            if (DEBUG)
                            {
                                textoutput("Existing motor id " + mymotor.IdDiSEqCMotor + " found for satellite " + mysat.SatelliteName + " and card id " + cardID);
                            }
                            break;
                        }
                    }
                    //Create a new motor if not already existing.
                    if (mymotor == null)
                    {
                        //Create new motor for this satellite!
                        mymotor = new DiSEqCMotor(cardID, mysat.IdSatellite, position);
                        if (DEBUG)
                        {
                            textoutput("New DiSEqC motor created for satellite " + mysat.SatelliteName + " and card id " + cardID);
                        }
                    }

                    // save motor data
                    mymotor.IdCard = cardID;
                    mymotor.IdSatellite = mysat.IdSatellite;
                    mymotor.Position = position;
                    mymotor.Persist();
                    if (DEBUG)
                    {
                        textoutput("DiSEqC motor id " + mymotor.IdDiSEqCMotor + " wirth cardid " + mymotor.IdCard + " and position " + mymotor.Position + " has been processed successfully");
                    }

                   
                }

            }

            catch (Exception exc)
             {
                motorcount--;
               textoutput("<RED>Failed to add/update DiSEqC Motor ");
               if (DEBUG)
               {
                    textoutput("<RED>Exception message is " + exc.Message);
               }
                return false;
             }

        }
        textoutput(motorcount + " DiSEqC motor settings imported");

        // ############################ 

        // delete previous cardgroups
        textoutput("Importing hybrid card settings");

        // All existing hybrid card groups are deleted whenever the server stage runs, with no flag
        // of their own, before the backup's groups are added back. A failing Delete aborts the
        // import.
        IList<CardGroup> CardGroups = CardGroup.ListAll();
        cardgroupcount = 0;
        foreach (CardGroup CardGroup in CardGroups)
        {
            cardgroupcount++;
            try
            {
                CardGroup.Delete();
            }
            catch (Exception exc)
            {
                textoutput("<RED>Failed to delete hybrid card group " + CardGroup.IdCardGroup + " named " + CardGroup.Name);
                if (DEBUG)
                {
                    textoutput("<RED>Exception message is " + exc.Message);
                }
                return false;
                
            }
        }
        textoutput(cardgroupcount + " Old hybrid groups deleted");


        //*** import cardgroup and cardgroupmap

        nodeList = xmlfile.SelectNodes("/tvserver/HybridCardGroups/HybridCardGroup");
        cardgroupcount = 0;


        foreach (XmlNode node in nodeList)
        {

            cardgroupcount++;

            // The backup's IdCardGroup and name are passed to the CardGroup constructor. The
            // CARDGROUPMAP lines below carry the same backup IdCardGroup.
            int idcg = Convert.ToInt32(node.Attributes["IdCardGroup"].Value);
            string namecg = node.Attributes["CardGroupName"].Value;

            try
            {
                // add card group data

                CardGroup newcardgroup = new CardGroup(idcg, namecg);

                //Make this change permanent in database
                newcardgroup.Persist();
            }
            catch (Exception exc)
            {
               
                textoutput("<RED>CardGroups: Failed to add card group attributes for card group " + idcg + " named " + namecg);
                if (DEBUG)
                {
                    textoutput("<RED>Exception message is " + exc.Message);
                }
                return false;
                
            }
        }

        textoutput(cardgroupcount + " hybrid groups imported");

        // cardgroupmap
        nodeList = xmlfile.SelectNodes("/tvserver/HybridCardGroupMaps/HybridCardGroupMap");

        int CardMapCount = 0;

        // Card group mappings are not persisted here. Each mapping whose card was matched becomes
        // one tab-separated POSTIMPORT line: CARDGROUPMAP, installed card id, backup card group
        // id, group name. Example: backup card 5 matched to installed card 3, in group 2 named H,
        // gives CARDGROUPMAP\t3\t2\tH\n.
        foreach (XmlNode node in nodeList)
        {

            CardMapCount++;

            int idmap = Convert.ToInt32(node.Attributes["IdMapping"].Value);
            int idcg = Convert.ToInt32(node.Attributes["IdCardGroup"].Value);
            int idcard = Convert.ToInt32(node.Attributes["IdCard"].Value);

            int ID_Card_CNT = 0;
            for (int ID_Card = 1; ID_Card <= numberofcards; ID_Card++)
            {
                if (idcard == importCARDID[ID_Card])
                {
                    ID_Card_CNT = ID_Card;
                    break;
                }

            }

            if (ID_Card_CNT == 0)
            {
                textoutput("<RED>Card ID position for card number " + idcard.ToString() + "could not be identified - aborting import");
                return false;
            }

            string hgrpname = node.Attributes["HybridGroupName"].Value;

            if (CARDFOUND[ID_Card_CNT] == true)
            {

                int newidcard = exportCARDID[CARDPOS[ID_Card_CNT]].IdCard;

                try
                {
                    // create batch file
                    POSTIMPORT = POSTIMPORT + "CARDGROUPMAP\t" + newidcard + "\t" + idcg + "\t" + hgrpname + "\n";

                    if (DEBUG)
                    {
                        textoutput("newIdCard =" + newidcard + " newIdCardGroup=" + idcg);
                    }

                }
                catch (Exception exc)
                {
                   textoutput("<RED>CardGroupMappings: Failed to add card group mapping " + idmap + "Error: " + exc.Message);
                }
             }
        }

        // CardMapCount counts every map element, including those skipped because their card had no
        // match.
        textoutput(cardgroupcount + " Hybrid Groups with " + CardMapCount + " Card Mappings imported");

        progressbar(2, ref PB_Import, 8);
        }

    // With the server stage skipped, no card was matched. Channel-to-card mapping is therefore
    // switched off, and the channel stage adds channels without card mappings.
    if (server_ok == false)
    {
        channelcardmappings = false;
        textoutput("<YELLOW>Servers and cards box unchecked - will not import channel mappings");
    }

      
  /***************************************************************************/

    if (channels == true)
    {
        progressbar(1, ref PB_Import, 9);
        textoutput("Importing channel settings - Please be patient");
        // import channels --------------------------------------------------
        XmlNodeList channelnodeList = xmlfile.SelectNodes("/tvserver/channels/channel");
        channelcount = 0;
        // Each channel element becomes a new channel from AddNewChannel. Its attributes are copied
        // and persisted, then it is optionally mapped to cards and given one tuning detail per
        // tune element. channelcount is raised before the work, so a channel that fails is counted
        // even though the import then stops.
        foreach (XmlNode channelnode in channelnodeList)
        {
            string channelName = channelnode.Attributes["DisplayName"].Value;    
            // channelId is used only in the failure message. The backup's channel id is never
            // carried over to the new channel row.
            int   channelId = int.Parse(GetNodeAttribute(channelnode, "IdChannel", "0"));
            try
            {
                channelcount++;
                Channel channel = null;
                XmlNodeList channeltunenodes = channelnode.SelectNodes("TuningDetails/tune");
                XmlNodeList mapnodes = channelnode.SelectNodes("mappings/map");
                // Flags are compared with the exact text True, so any other spelling, including
                // lower-case true, reads as false.
                bool grabEpg = (GetNodeAttribute(channelnode, "GrabEpg", "True") == "True");
                bool isRadio = (GetNodeAttribute(channelnode, "IsRadio", "False") == "True");
                bool isTv = (GetNodeAttribute(channelnode, "IsTv", "True") == "True");
                // Both dates start at 2000-01-01 and are then replaced from the backup. If a parse
                // throws, values already parsed are kept. A bad LastGrabTime leaves both at
                // 2000-01-01, while a bad TotalTimeWatched keeps the parsed LastGrabTime.
                DateTime lastGrabTime = DateTime.ParseExact("2000-01-01 00:00:00", "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                DateTime totalTimeWatched = DateTime.ParseExact("2000-01-01 00:00:00", "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
               
                // lastgrabTime and totalTimeWatched may be set to NULL in the database
                try
                {
                    lastGrabTime = DateTime.ParseExact(GetNodeAttribute(channelnode, "LastGrabTime", "1900-01-01 00:00:00"), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    totalTimeWatched = DateTime.ParseExact(GetNodeAttribute(channelnode, "TotalTimeWatched", "1900-01-01 00:00:00"), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    textoutput("<RED>Date and time could not be parsed for LastGrabTime and TotalTimeWatched - skipping values"); 
                }

                int sortOrder = int.Parse(GetNodeAttribute(channelnode, "SortOrder", "0"));
                int timesWatched = int.Parse(GetNodeAttribute(channelnode, "TimesWatched", "0"));
                bool visibleInGuide = (GetNodeAttribute(channelnode, "VisibleInGuide", "True") == "True");
                bool freeToAir = (GetNodeAttribute(channelnode, "FreeToAir", "True") == "True");
                string displayName = GetNodeAttribute(channelnode, "DisplayName", channelName); // DisplayName = name at this point .....
                bool epgHasGaps = (GetNodeAttribute(channelnode, "EpgHasGaps", "False") == "True");
                string externalId = GetNodeAttribute(channelnode, "ExternalId", "0");
                 

                // A null result aborts the whole import. Channels added before this one stay in
                // the database.
                channel = layer.AddNewChannel(channelName); // add channel with default tuning detail
                if (channel == null)
                {
                    textoutput("<RED>Failed to add channel "+ channelName + " - aborting import");
                    return false; // restore ok (but Ouch ;-)
                }

                channel.GrabEpg = grabEpg;
                channel.IsRadio = isRadio;
                channel.IsTv = isTv;
                channel.LastGrabTime = lastGrabTime;
                channel.SortOrder = sortOrder;
                channel.TimesWatched = timesWatched; 
                channel.TotalTimeWatched = totalTimeWatched; 
                channel.VisibleInGuide = visibleInGuide;
                 
                //pre 1.00 does not have freetoair
                try 
                {
                    channel.FreeToAir = freeToAir;
                }
                catch {}

                channel.DisplayName = displayName;
                channel.EpgHasGaps = epgHasGaps;
                channel.ExternalId = externalId;
                channel.Persist();

                //map channel to all cards

                if (channelcardmappings == true)
                {
                    // Each map element is resolved through the backup slot table, and every slot
                    // with that IdCard that has an installed match gets a MapChannelToCard call.
                    // mapfound records whether at least one call succeeded. A backup card without
                    // a match produces the any-card message but does not stop the import.
                    foreach (XmlNode mapnode in mapnodes)
                    {
                        int cardId = int.Parse(mapnode.Attributes["IdCard"].Value);
                        bool mapfound = false;
                        for (int counterid = 1; counterid <= numberofcards; counterid++)
                        {
                            if (cardId == importCARDID[counterid])
                            {
                                if (CARDFOUND[counterid] == true)
                                {
                                    try
                                    {
                                        layer.MapChannelToCard(exportCARDID[CARDPOS[counterid]], channel, false);
                                        mapfound = true;
                                    }
                                    catch (Exception exc)
                                    {
                                        // The number printed here is the server slot from CARDPOS,
                                        // not an IdCard.
                                        textoutput("<RED>Failed to map channel " + channel.DisplayName + " to card id " + CARDPOS[counterid].ToString());
                                        textoutput("<RED>Exception message is " + exc.Message);
                                    }
                                }
                            }
                        }
                        if (mapfound == false)
                        {
                            textoutput("<RED>Failed to map channel " + channel.DisplayName + " to any card");
                    
                        }
                    }
                }

                // Each tune element adds one more tuning detail to the channel created above.
                foreach (XmlNode tuneNode in channeltunenodes)
                {

                    // The three PIDs start at -1 and are parsed under their own empty catches, so
                    // a missing or bad value leaves -1. The channel types below copy a PID only
                    // when it is above -1; otherwise the tuning object keeps its own value.
                    int PcrPid = -1;
                    int AudioPid = -1;
                    int VideoPid = -1;
                    try { PcrPid = int.Parse(tuneNode.Attributes["PcrPid"].Value); }
                    catch { }
                    try {AudioPid = int.Parse(tuneNode.Attributes["AudioPid"].Value); }
                    catch {}
                    try {VideoPid = int.Parse(GetNodeAttribute(tuneNode, "VideoPid", "-1")); }
                    catch {}
                    // The attributes from Bandwidth to TransportId are read directly and are
                    // required on every tune element, whatever its type. A missing one throws, and
                    // the outer catch ends the import. The ones read through GetNodeAttribute are
                    // given default texts, such as -1 for SatIndex and 0 for Band.
                    int BandWidth = int.Parse(tuneNode.Attributes["Bandwidth"].Value);
                    int ChannelNumber = int.Parse(tuneNode.Attributes["ChannelNumber"].Value);
                    int ChannelType = int.Parse(tuneNode.Attributes["ChannelType"].Value);
                    int CountryId = int.Parse(tuneNode.Attributes["CountryId"].Value);
                    int Diseqc = int.Parse(tuneNode.Attributes["Diseqc"].Value);
                    bool FreeToAir = tuneNode.Attributes["FreeToAir"].Value == "True";
                    int Frequency = int.Parse(tuneNode.Attributes["Frequency"].Value);
                    int MajorChannel = int.Parse(tuneNode.Attributes["MajorChannel"].Value);
                    int MinorChannel = int.Parse(tuneNode.Attributes["MinorChannel"].Value);
                    int Modulation = int.Parse(tuneNode.Attributes["Modulation"].Value);
                    // channelName is overwritten with the tune element's Name. The failure message
                    // in the outer catch therefore shows the last tune name read.
                    channelName = tuneNode.Attributes["Name"].Value; 
                    int NetworkId = int.Parse(tuneNode.Attributes["NetworkId"].Value);
                    int PmtPid = int.Parse(tuneNode.Attributes["PmtPid"].Value);
                    int Polarisation = int.Parse(tuneNode.Attributes["Polarisation"].Value);
                    string Provider = GetNodeAttribute(tuneNode, "Provider", "");
                    int ServiceId = int.Parse(tuneNode.Attributes["ServiceId"].Value);
                    int SwitchingFrequency = int.Parse(tuneNode.Attributes["SwitchingFrequency"].Value);
                    int SymbolRate = int.Parse(tuneNode.Attributes["Symbolrate"].Value);
                    int TransportId = int.Parse(tuneNode.Attributes["TransportId"].Value);
                    //get tunning source
                    int TuningSource = int.Parse(GetNodeAttribute(tuneNode, "TuningSource", "0"));
                    int VideoSource = int.Parse(GetNodeAttribute(tuneNode, "VideoSource", "0"));
                    int AudioSource = int.Parse(GetNodeAttribute(tuneNode, "AudioSource", "0"));
                    int SatIndex = int.Parse(GetNodeAttribute(tuneNode, "SatIndex", "-1"));
                    int InnerFecRate = int.Parse(GetNodeAttribute(tuneNode, "InnerFecRate", "-1"));
                    int Band = int.Parse(GetNodeAttribute(tuneNode, "Band", "0"));
                    int Pilot = int.Parse(GetNodeAttribute(tuneNode, "Pilot", "-1"));
                    int RollOff = int.Parse(GetNodeAttribute(tuneNode, "RollOff", "-1"));
                    string Url = GetNodeAttribute(tuneNode, "Url", "");
                    int bitrate = int.Parse(GetNodeAttribute(tuneNode, "Bitrate", "0"));

                    // IsVCRSignal is read from the channel element, not the tune element, so all
                    // tuning details of one channel get the same value.
                    bool isVCRSignal = GetNodeAttribute(channelnode, "IsVCRSignal", "False") == "True";

                    // ChannelType selects the tuning class: 0 analog, 1 ATSC, 2 DVB-C, 3 DVB-S, 4
                    // DVB-T, 5 web stream, 7 DVB-IP. Any other value matches no case, so that tune
                    // element adds nothing and is not reported.
                    switch (ChannelType)
                    {
                        case 0: //analog
                            AnalogChannel analog = new AnalogChannel();                      
                            if (analog == null)
                            {
                                textoutput("<RED>Could not create analog channel for " + channelName);
                                return false; // restore Ok
                            }

                             analog.ChannelNumber    = ChannelNumber;
                             // CountryId selects the entry from countries directly, with no range
                             // check in this code.
                             analog.Country          = countries.Countries[CountryId];
                             analog.Frequency        = Frequency;
                             analog.IsRadio          = isRadio;
                             analog.IsTv             = isTv;
                             analog.Name             = channelName;
                             // TuningSource, VideoSource and AudioSource are cast to their enums
                             // without validation. Each is read with 0 as its default text.
                             analog.TunerSource      = (TunerInputType)TuningSource;
                             analog.VideoSource      = (AnalogChannel.VideoInputType)VideoSource;
                             analog.AudioSource      = (AnalogChannel.AudioInputType)AudioSource;
                             analog.IsVCRSignal = isVCRSignal;
                             layer.AddTuningDetails(channel, analog);

                            if (DEBUG)
                            {
                                Log.Info("TvChannels: Added tuning details for analog channel: {0} number: {1}", channelName, ChannelNumber);
                            }
                            break;

                        case 1:
                            ATSCChannel atsc = new ATSCChannel();

                            if (atsc == null)
                            {
                                
                                textoutput("<RED>Could not create ATSC channel for " + channelName);
                                return false; // restore Ok
                            }

                            atsc.MajorChannel       = MajorChannel;
                            atsc.MinorChannel       = MinorChannel;
                            // For ATSC, the single ChannelNumber fills both PhysicalChannel and
                            // LogicalChannelNumber.
                            atsc.PhysicalChannel    = ChannelNumber;
                            atsc.LogicalChannelNumber = ChannelNumber;
                            atsc.FreeToAir          = FreeToAir;
                            atsc.Frequency          = Frequency;
                            atsc.IsRadio            = isRadio;
                            atsc.IsTv               = isTv;
                            atsc.Name               = channelName;
                            atsc.NetworkId          = NetworkId;
                            if (PcrPid > -1)
                              {
                                   atsc.PcrPid = PcrPid;
                              }
                            if (AudioPid > -1)
                              {
                                atsc.AudioPid = AudioPid;
                              }
                            if (VideoPid > -1)
                              {
                                atsc.VideoPid = VideoPid;
                              }
                            atsc.PmtPid             = PmtPid;
                            atsc.Provider           = Provider;
                            atsc.ServiceId          = ServiceId;
                            atsc.TransportId        = TransportId;

                            atsc.ModulationType = (ModulationType)Modulation;
                            layer.AddTuningDetails(channel, atsc);
                            if (DEBUG)
                            {
                                Log.Info("TvChannels: Added tuning details for ATSC channel: {0} number: {1} provider: {2}",
                                     channelName, ChannelNumber, Provider);
                            }
                            break;

                        case 2:
                            DVBCChannel dvbc = new DVBCChannel();

                            if(dvbc == null)
                            {
                                
                                textoutput("<RED>Could not create DVB channel for " + channelName);
                                return false; // restore Ok
                            }

                            // DVB-C takes SymbolRate and Modulation from the shared values, but
                            // not Bandwidth.
                            dvbc.ModulationType     = (ModulationType)Modulation;
                            dvbc.FreeToAir          = FreeToAir;
                            dvbc.Frequency          = Frequency;
                            dvbc.IsRadio            = isRadio;
                            dvbc.IsTv               = isTv;
                            dvbc.Name               = channelName;
                            dvbc.NetworkId          = NetworkId;

                            if (PcrPid > -1)
                            {
                                dvbc.PcrPid = PcrPid;
                            }
                            if (AudioPid > -1)
                            {
                                dvbc.AudioPid = AudioPid;
                            }
                            if (VideoPid > -1)
                            {
                                dvbc.VideoPid = VideoPid;
                            }

                            dvbc.PmtPid             = PmtPid;
                            dvbc.Provider           = Provider;
                            dvbc.ServiceId          = ServiceId;
                            dvbc.SymbolRate         = SymbolRate;
                            dvbc.TransportId        = TransportId;
                            dvbc.LogicalChannelNumber = ChannelNumber;
                            layer.AddTuningDetails(channel, dvbc);
                            if (DEBUG)
                            {
                                Log.Info("TvChannels: Added tuning details for DVB-C channel: {0} provider: {1}", channelName, Provider);
                            }
                            break;

                        case 3:
                            DVBSChannel dvbs = new DVBSChannel();

                            if (dvbs == null)
                            {
                                textoutput("<RED>Could not create DVBS channel for "  +  channelName);
                                return false; // restore Ok
                            }

                            // DVB-S is the only type here that uses Diseqc, Polarisation,
                            // SwitchingFrequency, SatIndex, InnerFecRate, Band, Pilot and RollOff.
                            // Each integer is cast straight to its enum, so a -1 default becomes
                            // the enum value -1.
                            dvbs.DisEqc             = (DisEqcType)Diseqc;
                            dvbs.Polarisation       = (Polarisation)Polarisation;
                            dvbs.SwitchingFrequency = SwitchingFrequency;
                            dvbs.FreeToAir          = FreeToAir;
                            dvbs.Frequency          = Frequency;
                            dvbs.IsRadio            = isRadio;
                            dvbs.IsTv               = isTv;
                            dvbs.Name               = channelName;
                            dvbs.NetworkId          = NetworkId;
                            
                            if (PcrPid > -1)
                            {
                                dvbs.PcrPid = PcrPid;
                            }
                            if (AudioPid > -1)
                            {
                                dvbs.AudioPid = AudioPid;
                            }
                            if (VideoPid > -1)
                            {
                                dvbs.VideoPid = VideoPid;
                            }

                            dvbs.PmtPid             = PmtPid;
                            dvbs.Provider           = Provider;
                            dvbs.ServiceId          = ServiceId;
                            dvbs.SymbolRate         = SymbolRate;
                            dvbs.TransportId        = TransportId;
                            dvbs.SatelliteIndex     = SatIndex;
                            dvbs.ModulationType = (ModulationType)Modulation;
                            dvbs.InnerFecRate = (DirectShowLib.BDA.BinaryConvolutionCodeRate)InnerFecRate;
                            dvbs.BandType           = (TvLibrary.Channels.BandType)Band;
                            dvbs.Pilot              = (Pilot)Pilot;
                            dvbs.Rolloff            = (RollOff)RollOff;
                            dvbs.LogicalChannelNumber = ChannelNumber;
                            layer.AddTuningDetails(channel, dvbs);
                            if (DEBUG)
                            {
                                Log.Info("TvChannels: Added tuning details for DVB-S channel: {0} provider: {1}", channelName, Provider);
                            }
                            break;

                        case 4:
                            DVBTChannel dvbt = new DVBTChannel();

                            if (dvbt == null)
                            {
                                textoutput("<RED>Could not create DVBT channel for " + channelName);
                                return false; // restore Ok
                            }

                            // DVB-T is the only type here that uses Bandwidth. It has no symbol
                            // rate or modulation.
                            dvbt.BandWidth          = BandWidth;
                            dvbt.FreeToAir          = FreeToAir;
                            dvbt.Frequency          = Frequency;
                            dvbt.IsRadio            = isRadio;
                            dvbt.IsTv               = isTv;
                            dvbt.Name               = channelName;
                            dvbt.NetworkId          = NetworkId;
                            if (PcrPid > -1)
                            {
                                dvbt.PcrPid = PcrPid;
                            }
                            if (AudioPid > -1)
                            {
                                dvbt.AudioPid = AudioPid;
                            }
                            if (VideoPid > -1)
                            {
                                dvbt.VideoPid = VideoPid;
                            }

                            dvbt.PmtPid             = PmtPid;
                            dvbt.Provider           = Provider;
                            dvbt.ServiceId          = ServiceId;
                            dvbt.TransportId        = TransportId;
                            dvbt.LogicalChannelNumber = ChannelNumber;
                            layer.AddTuningDetails(channel, dvbt);
                            if (DEBUG)
                            {
                                Log.Info("TvChannels: Added tuning details for DVB-T channel: {0} provider: {1}", channelName, Provider);
                            }
                            break;
                        case 5:
                            // Web streams take only Url and Bitrate. The PIDs and the other values
                            // read above are ignored for this type.
                            layer.AddWebStreamTuningDetails(channel, Url, bitrate);
                            if (DEBUG)
                            {
                                Log.Info("TvChannels: Added wWeb stream: {0} ", Url);
                            }
                            break;
                        case 7:
                            // DVB-IP fills the same service fields as DVB-T apart from Bandwidth,
                            // and also takes Url like the web stream case.
                            DVBIPChannel dvbip = new DVBIPChannel();
                            if (PcrPid > -1)
                            {
                                dvbip.PcrPid = PcrPid;
                            }
                            if (AudioPid > -1)
                            {
                                dvbip.AudioPid = AudioPid;
                            }
                            if (VideoPid > -1)
                            {
                                dvbip.VideoPid = VideoPid;
                            }

                            dvbip.FreeToAir     = FreeToAir;
                            dvbip.Frequency     = Frequency;
                            dvbip.IsRadio       = isRadio;
                            dvbip.IsTv          = isTv;
                            dvbip.LogicalChannelNumber  = ChannelNumber;
                            dvbip.Name          = channelName;
                            dvbip.NetworkId     = NetworkId;
                            dvbip.PmtPid        = PmtPid;
                            dvbip.Provider      = Provider;
                            dvbip.ServiceId     = ServiceId;
                            dvbip.TransportId   = TransportId;
                            dvbip.Url           = Url;
                            layer.AddTuningDetails(channel, dvbip);
                            if (DEBUG)
                            {
                                Log.Info("TvChannels: Added tuning details for DVB-IP channel: {0} provider: {1}", channelName, Provider);
                            }
                            break;
                    }
                
                }

            }

            catch (Exception exc)
            {
                
              // A failure on any single channel aborts the whole import. Channels already added
              // stay, including this one if AddNewChannel succeeded.
              textoutput("<RED>TvChannels: Failed to add channel " + channelId + " name " + channelName);
              if (DEBUG)
              {
                    textoutput("<RED>Exception message is " + exc.Message);
              }
                return false;
            }
        }
      
        textoutput(channelcount + " channel settings imported");

        progressbar(2, ref PB_Import, 9);
    }
    
     /***************************************************************************/


     if (schedules == true)
     {
        progressbar(1, ref PB_Import, 13);
        textoutput("Importing schedule settings");
        XmlNodeList nodeList2 = xmlfile.SelectNodes("/tvserver/schedules/schedule");
        schedulecount = 0;

        // Unlike the channel stage, a failing schedule is counted back and logged, and the loop
        // continues with the next schedule.
        foreach (XmlNode node in nodeList2)
        {


            // ProgramName, DisplayName and IdSchedule are read outside the try. A schedule missing
            // any of them throws to the outer handler and ends the import.
            string programName = node.Attributes["ProgramName"].Value;
            string displayName = node.Attributes["DisplayName"].Value;
            int idsch             = int.Parse(node.Attributes["IdSchedule"].Value);


            try
            {
                // Schedules are tied to channels by display name, because the new channel rows do
                // not carry the backup's IdChannel.
                schedulecount++;
                // get channel id for airing
                Channel channel = mygetChannelbyName(displayName);
                if (channel == null)
                {
                    textoutput("<RED>Channel " + displayName + " (Display: " + displayName + ") not found for schedule " + idsch);
                }
                int idChannel = channel.IdChannel;
                DateTime StartTime  = DateTime.ParseExact(node.Attributes["StartTime"].Value, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                DateTime EndTime    = DateTime.ParseExact(node.Attributes["EndTime"].Value, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                int    scheduleType = int.Parse(node.Attributes["ScheduleType"].Value);

                // AddSchedule already receives the type. ScheduleType is set again on the returned
                // object before the remaining fields are copied from the backup.
                Schedule schedule = layer.AddSchedule(idChannel, programName, StartTime, EndTime, scheduleType);
                schedule.ScheduleType = scheduleType;
                schedule.KeepDate  = DateTime.ParseExact(node.Attributes["KeepDate"].Value, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                schedule.PreRecordInterval = int.Parse(node.Attributes["PreRecordInterval"].Value);
                schedule.PostRecordInterval = int.Parse(node.Attributes["PostRecordInterval"].Value);
                schedule.Priority = int.Parse(node.Attributes["Priority"].Value);
                schedule.Quality    = int.Parse(node.Attributes["Quality"].Value);
                schedule.Directory = node.Attributes["Directory"].Value;
                schedule.KeepMethod = int.Parse(node.Attributes["KeepMethod"].Value);
                schedule.MaxAirings = int.Parse(node.Attributes["MaxAirings"].Value);

                // RecommendedCard starts at 0 and stays there when the attribute is missing, the
                // id is not in the backup's card list, or that card was not matched. This includes
                // every case where the server stage did not run.
                int savedcardid = 0;
                schedule.RecommendedCard = savedcardid;

                // new settings compared to vs 1.0.0.3

                try
                {
                    savedcardid = int.Parse(node.Attributes["RecommendedCard"].Value);
                    // the backup card id names an import slot, as for the channel maps
                    int savedslot = Array.IndexOf(importCARDID, savedcardid, 1);

                    if (savedslot > 0 && CARDFOUND[savedslot] == true)
                    {
                        schedule.RecommendedCard = exportCARDID[CARDPOS[savedslot]].IdCard;
                    }
                }
                    catch {} // ignoring lookup - waiting for resolution in 1.0.0.3 

                schedule.Series = GetNodeAttribute(node, "Series", "False") == "True";
	            // Series, BitRateMode and QualityType are read with default texts False, -1 and 1.
	            // The integers are cast straight to their enums.
	            schedule.BitRateMode = (TvLibrary.Interfaces.VIDEOENCODER_BITRATE_MODE)int.Parse(GetNodeAttribute(node, "BitRateMode", "-1"));
                schedule.QualityType = (QualityType)int.Parse(GetNodeAttribute(node, "QualityType", "1"));
                
                // new settings compared to vs 1.0.0.3

                try
                {
                // Canceled is optional. A missing or badly formatted value leaves the schedule's
                // value unchanged.
                schedule.Canceled = DateTime.ParseExact(node.Attributes["Canceled"].Value, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                }
                catch {}
                
                schedule.Persist();


            }

            catch (Exception exc)
            {
                
              schedulecount--;
              textoutput("<RED>Could not create schedule " + idsch + " for " + displayName + " (Display: " + displayName + 
                   ") with program " + programName);
              if (DEBUG)
              {
                    textoutput("<RED>Exception message is " + exc.Message);
              }

            }


        }
        textoutput(schedulecount+ " schedule settings imported");
        progressbar(2, ref PB_Import, 13);
    }
	      
 /***************************************************************************/

     if (epg == true)
     {
        progressbar(1, ref PB_Import, 14);      
        textoutput("Importing program settings - please be patient");
        XmlNodeList nodeList3 = xmlfile.SelectNodes("/tvserver/programs/program");
        programcount = 0;

        foreach (XmlNode node in nodeList3)
        {

            // IdProgram, DisplayName and Title are read outside the try. A program missing any of
            // them ends the whole import, while later failures skip only that program.
            int idPro               = int.Parse(node.Attributes["IdProgram"].Value);
            string ProgramDisplayName = node.Attributes["DisplayName"].Value;
            string title           = node.Attributes["Title"].Value;


            try
            {          
                programcount++;
               
                // reading XML data
                string description      = node.Attributes["Description"].Value;
                string classification   = node.Attributes["Classification"].Value;
                string episodeNum       = node.Attributes["EpisodeNum"].Value;
                string episodeName      = "";
                string episodePart      = "";
                // EpisodeName and EpisodePart share one try. If either is missing, both become not
                // available, even if EpisodeName had been read.
                try
                {
                    episodeName = node.Attributes["EpisodeName"].Value;
                    episodePart = node.Attributes["EpisodePart"].Value;
                }
                catch
                {
                   textoutput("<YELLOW>Warning: Episode name or part not found - will set to \"notavailable\" ");
                    episodeName = "not available";
                    episodePart = "not available";
                }

                string genre = node.Attributes["Genre"].Value;

                string seriesNum     = node.Attributes["SeriesNum"].Value;
                DateTime startTime      = DateTime.ParseExact(node.Attributes["StartTime"].Value, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                // Start times are compared with the local clock at import time. A backup restored
                // later therefore brings fewer guide entries.
                // Old programs are not stored, but programcount above already counts them as imported.
                if (startTime.CompareTo(DateTime.Now) > 0)  // only import future programs
                {
                    // EndTime, OriginalAirDate and the ratings are parsed only for future
                    // programs. A past program with bad values in them still counts as imported.
                    DateTime endTime        = DateTime.ParseExact(node.Attributes["EndTime"].Value, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    DateTime OriginalAirDate = DateTime.ParseExact(node.Attributes["OriginalAirDate"].Value, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                    int parentalRating      = int.Parse(node.Attributes["ParentalRating"].Value);
                    int starRating          = int.Parse(node.Attributes["StarRating"].Value);

                    Channel channel = mygetChannelbyName(ProgramDisplayName);

                    if (channel == null)
                    {
                        textoutput("<RED>Channel " + ProgramDisplayName + " (Display: " + ProgramDisplayName + ") not found for program " + idPro);
                    }
                    int idChannel = channel.IdChannel;

                    // The program is tied to the channel found by display name, and its state
                    // always starts as None.
                    Program newprogram = new Program(idChannel, startTime, endTime,
                       title, description, genre, Program.ProgramState.None, OriginalAirDate, seriesNum, episodeNum,
                       episodeName, episodePart, starRating, classification, parentalRating);


                    //Make this change permanent in database
                    newprogram.Persist();
                }
        
             }

            catch (Exception exc)
            {
                
              programcount--;
              textoutput("<RED>Could not create program " + idPro + " for title " + title + 
                   " with program " + ProgramDisplayName + " (Display: " + ProgramDisplayName + ")");
              if (DEBUG)
              {
                    textoutput("<RED>Exception message is " + exc.Message);
              }
                
            }


        }
        textoutput(programcount+ " program settings imported");
        
        progressbar(2, ref PB_Import, 14);
     }


/***************************************************************************/  
     
     if (recordings == true)
     {
        progressbar(1, ref PB_Import, 15);
        textoutput("Importing recording settings");
        XmlNodeList nodeList4 = xmlfile.SelectNodes("/tvserver/recordings/recording");
        recordingcount = 0;

        foreach (XmlNode node in nodeList4)
        {
          
            // FileName, Title and IdRecording are read outside the try. A recording missing any of
            // them ends the whole import through the outer handler.
            string fileName = node.Attributes["FileName"].Value;
            string title = node.Attributes["Title"].Value;
            int idRec = int.Parse(node.Attributes["IdRecording"].Value);

            try
            {
                recordingcount++;
                string description  = node.Attributes["Description"].Value;
                string genre        = node.Attributes["Genre"].Value;
                string DisplayName = string.Empty;
                try
                {
                    DisplayName = node.Attributes["DisplayName"].Value;
                }
                catch 
                {}
                // When DisplayName is missing or no channel has that name, idChannel stays -1 and
                // the recording is still created with that value.
                Channel channel = mygetChannelbyName(DisplayName);
                int idChannel = -1;
                if (channel == null)
                {
                    textoutput("<RED>Channel " + DisplayName + " (Display: " + DisplayName + ") not found for recording " + idRec);
                }
                else
                {
                    idChannel = channel.IdChannel;
                }
                string ServerName = node.Attributes["ServerName"].Value;
                // The server is looked up by the backup's ServerName. The backup's server id is
                // not used.
                Server server1 = mygetServerbyName(ServerName);
                if (server1 == null)
                {
                    textoutput("<RED>Server " + ServerName + " not found for recording " + idRec);
                }
                int idServer = server1.IdServer;
                DateTime StartTime = DateTime.ParseExact(node.Attributes["StartTime"].Value, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                DateTime EndTime = DateTime.ParseExact(node.Attributes["EndTime"].Value, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                // Each of the four episode fields has its own try, so any subset may be missing.
                // An absent field keeps its initial value.
                string EpisodeName = "";
                try
                {
                    EpisodeName = node.Attributes["EpisodeName"].Value;
                }
                catch { }
                
                string SeriesNum = "";
                try
                {
                    SeriesNum = node.Attributes["SeriesNum"].Value;
                }
                catch { }

                string EpisodeNum = "";
                try
                {
                    EpisodeNum = node.Attributes["EpisodeNum"].Value;
                }
                catch { }

                string EpisodePart = "";
                try
                {
                    EpisodePart = node.Attributes["EpisodePart"].Value;
                }
                catch { }

                DateTime KeepUntilDate = DateTime.ParseExact(node.Attributes["KeepUntilDate"].Value, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                int KeepUntil = int.Parse(node.Attributes["KeepUntil"].Value);

                int TimesWatched = int.Parse(node.Attributes["TimesWatched"].Value);
                // The second and third constructor arguments are fixed at 0 and false for every
                // restored recording.
                Recording recording1 = new Recording(idChannel, 0, false, StartTime, EndTime, title, description, genre, fileName, KeepUntil, KeepUntilDate, TimesWatched, idServer, EpisodeName, SeriesNum, EpisodeNum, EpisodePart);

                // StopTime not available in vs 1.00
                try
                {
                    recording1.StopTime = int.Parse(node.Attributes["StopTime"].Value);
                }
                catch {}

                // The recording is persisted first and then deleted again if its file is missing
                // on this machine, with the count lowered. Example: ten recording elements with
                // two missing files report 8 imported.
                recording1.Persist();

                if (System.IO.File.Exists(fileName) == false)
                {
                    textoutput("<YELLOW>Filename " + fileName + " does not exist for recording " + title + " - recording is not added to database");
                    recording1.Delete();
                    recordingcount--;
                }

            }

            catch (Exception exc)
            {
              recordingcount--;
              textoutput("<RED>Could not create recording " + idRec + " for title " + title + " and file " + fileName + " - use \"Recording -> database ImportedFromTypeLibAttribute\" for manual import");
              if (DEBUG)
              {
                    textoutput("<RED>Exception message is " + exc.Message);
              }

            }

        }
        textoutput(recordingcount + " recording settings imported");
        progressbar(2, ref PB_Import, 15);
     }

 /***************************************************************************/
//Import_tvgroups

    if(tvgroups == true)
    {
        progressbar(1, ref PB_Import, 11);      
        textoutput("Importing channel group settings");
        XmlNodeList nodeList8 = xmlfile.SelectNodes("/tvserver/channelgroups/channelgroup");
        channelgroupcount = 0;

        foreach (XmlNode node in nodeList8)
        {
            int idGroup = int.Parse(node.Attributes["IdGroup"].Value);
            string groupName = node.Attributes["GroupName"].Value;

            try
            {
                channelgroupcount++;

                int mapcount = 0;

                int groupSortOrder = int.Parse(node.Attributes["SortOrder"].Value);

                // When GetGroupByName returns null, a new group is built with the backup's sort
                // order. Either way the group is persisted before maps are added, so it has an
                // IdGroup for them.
                ChannelGroup group = layer.GetGroupByName(groupName, groupSortOrder);

                if (group == null)
                {
                    group = new ChannelGroup(groupName, groupSortOrder);
                }

                group.Persist();

                //map channel to group
               
                XmlNodeList mapnodes = node.SelectNodes("mappings/map");
                // Maps are attached by channel display name; the backup's IdMap appears only in
                // the warning. A missing SortOrder defaults to 9999. mapcount counts every map
                // element, including channels that were not found.
                foreach (XmlNode mapnode in mapnodes)
                {
                    mapcount++;
                    string displayName = mapnode.Attributes["DisplayName"].Value;
                    Channel channel = mygetChannelbyName(displayName);

                    int IdMap = int.Parse(GetNodeAttribute(mapnode, "IdMap", "0"));
                    int SortOrder = int.Parse(GetNodeAttribute(mapnode, "SortOrder", "9999"));

                    if (channel != null)
                    {
                        GroupMap newgroupmap = new GroupMap(group.IdGroup, channel.IdChannel, SortOrder);
                        newgroupmap.SortOrder = SortOrder;
                        newgroupmap.Persist();
                    }
                    else
                    {
                        textoutput("<YELLOW>Channel " + displayName + " (Display: " + displayName + 
                        ") could not be assigned to group " + groupName + " in map number " + IdMap);

                    }

                  Log.Debug("End");

                }
                textoutput(mapcount + " channels assigned to group " + groupName);
            }

            catch (Exception exc)
            {
             // A failing group is logged and the loop moves on. Maps added before the failure
             // remain.
             textoutput("<RED>TvChannels: Failed to add group " + idGroup + " group name " + groupName);
              if (DEBUG)
              {
                    textoutput("<RED>Exception message is " + exc.Message);
              }
            }
        }
        textoutput(channelgroupcount + " channel group settings imported");

        progressbar(2, ref PB_Import, 11);     
    }
     
 /***************************************************************************/
//Import_radiogroups	

        if(radiogroups == true)
        {   
            progressbar(1, ref PB_Import, 12);       
            textoutput("Importing radio channel group settings");
            XmlNodeList nodeList9 = xmlfile.SelectNodes("/tvserver/radiochannelgroups/radiochannelgroup");
            radiogroupcount = 0;

            foreach (XmlNode node in nodeList9)
            {
                int idGroup = int.Parse(node.Attributes["IdGroup"].Value);
                string groupName = node.Attributes["GroupName"].Value;

                try
                {
                    radiogroupcount++;

                    int mapcount = 0;

                    int groupSortOrder = int.Parse(node.Attributes["SortOrder"].Value);

                    // Radio groups are looked up by name alone. The backup's sort order is used
                    // only when a new group has to be created.
                    RadioChannelGroup group = layer.GetRadioChannelGroupByName(groupName);

                    if (group == null)
                    {
                        group = new RadioChannelGroup(groupName, groupSortOrder);
                    }

                    group.Persist();

                    //map channel to group
                   
                    XmlNodeList radiomapnodes = node.SelectNodes("mappings/radiomap");
                    // Radio maps are read from radiomap elements and resolved by display name,
                    // with the same 9999 sort order default as TV maps.
                    foreach (XmlNode radiomapnode in radiomapnodes)
                    {
                        mapcount++;
                        string displayName = radiomapnode.Attributes["DisplayName"].Value;
                        Channel channel = mygetChannelbyName(displayName);

                        int SortOrder = int.Parse(GetNodeAttribute(radiomapnode, "SortOrder", "9999"));
                        int IdMap = int.Parse(GetNodeAttribute(radiomapnode, "IdMap", "0"));

                        if (channel != null)
                        {
                            RadioGroupMap newradiogroupmap = new RadioGroupMap(group.IdGroup, channel.IdChannel, SortOrder);
                            newradiogroupmap.SortOrder = SortOrder;
                            newradiogroupmap.Persist();
                        }
                        else
                        {
                        textoutput("<YELLOW>Channel " + displayName + " (Display: " + displayName + 
                        ") could not be assigned to group " + groupName + " in map number " + IdMap);
                        }
                    }
                    textoutput(mapcount + " channels assigned to group " + groupName);
                }
                catch (Exception exc)
                {
                    textoutput("<RED>RadioChannels: Failed to add radio group " + idGroup + " group name " + groupName);
                    if (DEBUG)
                    {
                        textoutput("<RED>Exception message is " + exc.Message);
                    }
                }
        }
            textoutput(radiogroupcount + " radio channel group settings imported");
            progressbar(2, ref PB_Import, 12);
    }

/***************************************************************************/	
//Import_settings	
        if(general_settings == true)
        {

            progressbar(1, ref PB_Import, 16);      
            textoutput("Importing TV server settings");
            int settingscount = 0;

             XmlNodeList nodeList5 = xmlfile.SelectNodes("/tvserver/AllSettings/Setting");
             // Only the first attribute of each Setting element is used; it carries the setting
             // name and value.
             foreach (XmlNode node in nodeList5)
                {
                    XmlAttributeCollection attCol = node.Attributes;
                    try
                      {
                      
                        // XML attribute names cannot contain spaces or plus signs, so the setting
                        // name is decoded from the __SPACE__ and __PLUS__ markers. Example:
                        // a__SPACE__b__PLUS__c becomes a b+c.
                        string stringname = attCol[0].Name.Replace("__SPACE__", " ");
                        stringname = stringname.Replace("__PLUS__", "+");
                        if(DEBUG)
                        	{
                        		textoutput("Attribute: " + stringname + "    Value=" + attCol[0].Value);
                        	}
                        // The decoded name goes to PostImport together with the node. An element
                        // without attributes throws on attCol[0]; that is caught below and not
                        // counted.
                        PostImport(xmlfile, node, stringname);
    
                        settingscount++;
                      }

                   catch
                   {
                       textoutput("<RED>Error reading attribute");
                   }
                                  

                } 
         
        textoutput(settingscount.ToString() + " settings imported");
        progressbar(2, ref PB_Import, 16);
        
    }

/***************************************************************************/	
//Import Clickfinder TV_movie
     if(clickfinder == true)
     {

	  progressbar(1, ref PB_Import, 17);      
	  // This stage runs only when detectplugin reports the TV Movie EPG import plugin as anything
	  // other than NOT_FOUND. Otherwise the clickfinder flag has no effect.
	  String tvMoviePluginVersion = detectplugin("TV Movie EPG import");
	  if(tvMoviePluginVersion != "NOT_FOUND")
	  {
	      textoutput("Importing TV movie");
		
	      // remove mappings from TV movie
	      textoutput("Delete old TV movie mappings");

	      // Existing mappings are removed before the backup's mappings are read, so an abort
	      // further down leaves no TV movie mappings at all.
	      TVMOVIEMAPPINGS = 0;
	      IList<TvMovieMapping> tvmm = TvMovieMapping.ListAll();
	      if (tvmm != null && tvmm.Count > 0)
	      {
		 foreach (TvMovieMapping tvm in tvmm)
			{
			 TVMOVIEMAPPINGS ++;
			tvm.Remove();
			}
	      }
	      textoutput(TVMOVIEMAPPINGS + " TV movie mappings deleted");


	      // load TvBusinessLayer to create new mapping
	      layer = new TvDatabase.TvBusinessLayer();

	      textoutput("Importing TV movie mappings");
	      XmlNodeList nodeList99 = xmlfile.SelectNodes("/tvserver/TVMovieMappings/TVMovieMapping");

	      TVMOVIEMAPPINGS = 0;
	      // Mappings are not written to the database here. Each mapping whose channel is found by
	      // display name becomes a tab-separated POSTIMPORT line: TVMOVIE, channel id, station
	      // name, time sharing start, time sharing end. Example: channel 12, station S, start T1,
	      // end T2 gives TVMOVIE\t12\tS\tT1\tT2\n.
	      foreach(XmlNode mappingnode in nodeList99)
		{
		  string MPDisplayName = mappingnode.Attributes["MPDisplayName"].Value;

		  try
		    {
		      if(DEBUG)
		      {
			textoutput("TvMovie mappings: Display =" + MPDisplayName);
		      }

		      Channel TvChannel = mygetChannelbyName(MPDisplayName);
		      if (TvChannel == null)
		      {
			  textoutput("<YELLOW>TV movie EPG mapping failed  (Display: " + MPDisplayName + ") was not found");
		      }
		      else
		      {
			  int TVMOVIEMAPPINGSIdChannel = TvChannel.IdChannel;

			  string StationName = mappingnode.Attributes["StationName"].Value;
			  string TimeSharingStart = mappingnode.Attributes["TimeSharingStart"].Value;
			  string TimeSharingEnd = mappingnode.Attributes["TimeSharingEnd"].Value;

			  // create batch file
			  TVMOVIEMAPPINGS ++;
			  POSTIMPORT = POSTIMPORT + "TVMOVIE\t" + TVMOVIEMAPPINGSIdChannel + "\t" + StationName + "\t" + TimeSharingStart + "\t"+ TimeSharingEnd + "\n";
		      }

		    }

		  catch (Exception exc)
		      {
			  textoutput("<RED>Tv movie mappings: Failed to add mapping for channel " + " (Display:" + MPDisplayName +  ") ");
			  if (DEBUG)
			  {
				textoutput("<RED>Exception message is " + exc.Message);
			  }
			  // An exception for any one mapping ends the whole import with false. A channel that
			  // is simply not found only produces the warning above.
			  return false;
		      }
		
		}
	    textoutput(TVMOVIEMAPPINGS + " TV movie mappings imported");
	  }
     }
/***************************************************************************/

  textoutput("TV server import finished");
  progressbar(2, ref PB_Import, 17);

  } // external try
  }
 
  catch (Exception exc)
  {
    // The outer handler reports any exception not caught by a stage, both as text output and in an
    // error dialog, and returns false. Work done by earlier stages stays in the database.
    textoutput("<RED>Error while importing:" + exc.ToString() + " " + exc.StackTrace); 
    myMessageBox("Error while importing:\n\n" + exc.ToString() + " " + exc.StackTrace, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
    return false;
  }
  // true means every selected stage ran to its end. Per-item failures in the schedule, program,
  // recording, group and settings stages are logged but still allow this result.
  return true;
}

  }
} // BackupSettingsPlugin
