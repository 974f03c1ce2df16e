/*
 * Keeps a TV server channel database tidy before a settings backup and provides helpers for the
 * import. CheckDuplicateGroupmembers and checkduplicatechannels report duplicates.
 * processduplicates deletes exact copies and renames differing ones, using comparechannels,
 * comparecardmappings and comparetuningdetails to decide, and undorename sets display names back
 * to names. Every message goes through textoutput to the TextOutputEvent subscriber, with <RED> or
 * <YELLOW> prefixes for errors and warnings. PostImport writes single settings during an import,
 * while ProcessPostImport later applies the entries queued in POSTIMPORT and then empties it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using Gentle.Framework;
using TvDatabase;
using TvEngine;
using DirectShowLib;
using TvLibrary.Log;
using TvLibrary.Interfaces;
using System.Xml.Serialization;
using SetupTv;
namespace BackupSettingsPlugin
{
	partial class BackupSettingsExportImport
	{
		/// <summary>
		/// Scans every TV group and then every radio group for members that point to the same
		/// channel. With processing set, each later duplicate is removed from the database; with
		/// verbose set, each one is only reported. With neither set, the method stops at the first
		/// duplicate, skipping the remaining groups, the radio pass and the completion message.
		/// messagebox adds a dialog at the end.
		/// </summary>
		public void CheckDuplicateGroupmembers(bool processing, bool verbose, bool messagebox)
		{
			//check all channel groups for duplicate members
			textoutput("Checking duplicate group members");
			// Limits the advice about processing duplicates to one line per call in verbose mode;
			// the radio pass prints no such advice.
			bool writemessageonce = true;

			IList<ChannelGroup> channelgroups = ChannelGroup.ListAll();
			foreach (ChannelGroup channelgroup in channelgroups)
			{
				try
				{
					IList<GroupMap> groupmembers = channelgroup.ReferringGroupMap();  //get list of channel group members
					// The members are copied into an array so a handled duplicate can be blanked
					// out with null while the list stays as it was read.
					GroupMap[] groupmember = new GroupMap[groupmembers.Count];
					int i = 0;
					foreach (GroupMap member in groupmembers)
						groupmember[i++] = member;
					i = 0;
					// Pairwise scan: each member i is compared with every later member j. Example
					// with channel ids [5, 7, 5, 5]: i = 0 matches j = 2 and j = 3, and both are
					// nulled. The passes for i = 2 and i = 3 are then skipped, so each extra copy
					// is handled once and the first one is kept.
					for (; i < groupmembers.Count; i++)
					{
						for (int j = i + 1; j < groupmembers.Count; j++)
						{
							if (groupmember[i] != null && groupmember[j] != null)
							{
								if (groupmember[i].IdChannel == groupmember[j].IdChannel)
								{
									if (processing)
									{
										//delete duplicate channel group member
										textoutput("Deleting duplicate channel id " + groupmember[j].IdChannel + " from group " + channelgroup.GroupName);

										// Only the later member row is deleted, so the channel
										// keeps exactly one membership in this group, the one at
										// i.
										groupmember[j].Remove();
										groupmember[j] = null;
									}
									else if (verbose)
									{
										if (writemessageonce)
										{
											textoutput("Warning: Duplicate group members do exist- \n it is recommended to process \"Duplicate Channels\",\n check the option \"Remove Duplicate Group Members\" and redo the export");
											writemessageonce = false;
										}
										textoutput("<YELLOW>Warning: Duplicate channel id " + groupmember[j].IdChannel + " in group " + channelgroup.GroupName);
										groupmember[j] = null;
									}
									else
									{
										textoutput("<YELLOW>Warning: Duplicate group members do exist- \n " + groupmember[j].IdChannel + "\n- it is recommended to process \"Duplicate Channels\",\n check the option \"Remove Duplicate Group Members\" and redo the export");

										// Without processing or verbose, the first duplicate ends
										// the whole check, so later groups are never examined.
										return;
									}
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					// An error in one group is reported, and the scan goes on with the next group.
					textoutput("<RED>Error in checking group " + channelgroup.GroupName + " for duplicate members");
					textoutput("<RED>Excepption message is " + e.Message);
				}
			}
			{
				//do the same for all radio channel groups
				IList<RadioChannelGroup> radiochannelgroups = RadioChannelGroup.ListAll();
				foreach (RadioChannelGroup radiochannelgroup in radiochannelgroups)
				{
					try
					{
						// Same pairwise scan as for TV groups, applied to radio group members;
						// here the exception text is printed only when DEBUG is set.
						IList<RadioGroupMap> groupmembers = radiochannelgroup.ReferringRadioGroupMap();  //get list of channel group members
						RadioGroupMap[] groupmember = new RadioGroupMap[groupmembers.Count];
						int i = 0;
						foreach (RadioGroupMap member in groupmembers)
							groupmember[i++] = member;
						i = 0;
						for (; i < groupmembers.Count; i++)
						{
							for (int j = i + 1; j < groupmembers.Count; j++)
							{
								if (groupmember[i] != null && groupmember[j] != null)
								{
									if (groupmember[i].IdChannel == groupmember[j].IdChannel)
									{
										if (processing)
										{
											//delete duplicate channel group member
											textoutput("Deleting duplicate channel id " + groupmember[j].IdChannel + " from radiogroup " + radiochannelgroup.GroupName);

											groupmember[j].Remove();
											groupmember[j] = null;
										}
										else if (verbose)
										{
											textoutput("<YELLOW>Warning: Duplicate channel id " + groupmember[j].IdChannel + " in radiogroup " + radiochannelgroup.GroupName);
											groupmember[j] = null;

										}
										else
										{
											textoutput("<YELLOW>Warning: Duplicate group members do exist- \n " + groupmember[j].IdChannel + "\n- it is recommended to process duplicate channel names and \n redo the export");

											return;
										}
									}
								}
							}
						}
					}

					catch (Exception e)
					{
						textoutput("<RED>Error in checking radiogroup " + radiochannelgroup.GroupName + " for duplicate members");
						if (DEBUG)
						{
							textoutput("<RED>Exception message is " + e.Message);
						}
					}
				}
				textoutput("Duplicate group member check completed");
				if (messagebox)
					MessageBox.Show("Duplicate group member check completed", "Info");
				return;




			}
		}

		/// <summary>
		/// Only reports channels whose Name and DisplayName both match; it never changes the
		/// database. In verbose mode each original is listed with the ids of its copies. Otherwise
		/// the first duplicate prints one warning and returns without the completion message.
		/// </summary>
		public void checkduplicatechannels(bool verbose, bool messagebox)
		{
			//Check duplicate channels
			textoutput("Checking for duplicate channel names");
			IList<Channel> channellist = Channel.ListAll();
			Channel[] channels = new Channel[channellist.Count];
			Channel h;
			int j = 0;
			int k = 0;

			foreach (Channel c in channellist)
			{
				channels[j++] = c;

			}

			j = 0;
			for (; j < channellist.Count - 1; j++)
			{
				// Reset for each outer channel, so in verbose mode every set of duplicates gets
				// its own heading.
				bool writemessageonce = true;
				k = j + 1;
				for (; k < channellist.Count; k++)
				{
					if (channels[j].Name == channels[k].Name && channels[j].DisplayName == channels[k].DisplayName)
					{
						if (writemessageonce)
						{
							if (verbose)
							{
								textoutput("\nDuplicate channel names found for channel " + channels[j].DisplayName);
								textoutput("ID = " + channels[j].IdChannel);
								writemessageonce = false;
							}
							else
							{
								textoutput("<YELLOW>Warning: Duplicate channel names were found - \n it is recommended to process duplicate channel names and \n redo the export");
								return;
							}

						}
						if (verbose)
							textoutput("Duplicate ID = " + channels[k].IdChannel);
						// swap duplicate channel to pos j+1, so no more comparism for these two channels is necessary.
						h = channels[k];
						// After the swap, j is increased, so channels[j] is now the copy just
						// found. The inner loop goes on comparing that copy with the remaining
						// channels, and when the outer loop advances it starts past the copy.
						channels[k] = channels[j + 1];
						channels[j + 1] = h;
						j++;
					}
				}
			}
			textoutput("Duplicate channel name check completed");
			if (messagebox)
				myMessageBox("Duplicate channel check completed", "Info:", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
		}
		/// <summary>
		/// Walks all channel pairs with equal Name and DisplayName. When the channels, their card
		/// mappings and their tuning details all match, the later copy is deleted; otherwise the
		/// later one gets a numbered DisplayName so the two can be told apart. With
		/// duplicateinteractive set, each step is confirmed in a Yes/No/Cancel dialog, and Cancel
		/// returns at once without the completion message. Each change is written as it happens, so
		/// a cancel leaves earlier ones in place.
		/// </summary>
		public void processduplicates(bool messagebox)
		{

			DialogResult dresult;
			textoutput("Processing duplicate channel names");
			IList<Channel> channellist = Channel.ListAll();
			Channel[] channels = new Channel[channellist.Count];

			int j = 0;
			int k = 0;

			foreach (Channel c in channellist)
			{
				channels[j++] = c;

			}

			j = 0;
			{
				for (; j < channellist.Count - 1; j++)
				{

					// Numbers restart at 2 for each outer channel. With three channels named ARD
					// that differ in tuning, j = 0 renames the second to ARD_2 and the third to
					// ARD_3. Because their display names now differ, later passes no longer match
					// them.
					int suffix = 2;
					k = j + 1;
					for (; k < channellist.Count; k++)
					{
						// A deleted copy is set to null, so that later passes skip it.
						if (channels[j] != null && channels[k] != null && channels[j].Name == channels[k].Name && channels[j].DisplayName == channels[k].DisplayName)
						{
							//check for details
							bool channelsequal      = comparechannels(channels[j], channels[k]);
							bool cardmappingsequal  = comparecardmappings(channels[j], channels[k]);
							bool tuningdetailsequal = comparetuningdetails(channels[j], channels[k]);
							// The != false tests are the same as requiring true; all three checks
							// must pass before a copy counts as identical.
							if (channelsequal && cardmappingsequal != false && tuningdetailsequal != false)
							{
								// delete the duplicate channel
								if (duplicateinteractive)
								{
									dresult = myMessageBox("Do you want to delete the duplicate channel " + channels[k].DisplayName + "?", "Confirm Delete Duplicate Channel", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
									switch (dresult)
									{
										case DialogResult.Yes:
											textoutput("Deleting duplicate channel " + channels[k].DisplayName);
											channels[k].Delete();
											// Nulling the deleted entry keeps later comparisons
											// from touching a channel that is no longer in the
											// database.
											channels[k] = null;
											break;
										case DialogResult.No:
											// A declined delete leaves the copy in the array, so
											// it is compared again with later channels when the
											// outer loop reaches it.
											textoutput("Channel " + channels[k].DisplayName + " not deleted");
											break;
										case DialogResult.Cancel:
											textoutput("Operation has been canceled by user");
											return;
									}
								}
								else
								{
									textoutput("Deleting duplicate channel " + channels[k].DisplayName);
									channels[k].Delete();
									channels[k] = null;
								}
							}
							else
							{
								//rename duplicate channel name to original + "_" + (some integer).
								if (duplicateinteractive)
								{
									dresult = myMessageBox("Do you want to rename the duplicate channel " + channels[k].DisplayName + " to " + channels[k].DisplayName + "_" + suffix + "?", "Confirm Rename Duplicate Channel", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
									switch (dresult)
									{
										case DialogResult.Yes:
											textoutput("Renaming duplicate channel " + channels[k].DisplayName + " to " + channels[k].DisplayName + "_" + suffix);
											//rename
											channels[k].DisplayName = channels[k].DisplayName + "_" + suffix;
											// Persist stores the new DisplayName while Name stays
											// as it was, which is what undorename uses to restore
											// it.
											channels[k].Persist();
											suffix++;
											break;
										case DialogResult.No:
											textoutput("Channel " + channels[k].DisplayName + " not renamed");
											break;
										case DialogResult.Cancel:
											textoutput("Operation has been canceled by user");
											return;
									}
								}
								else
								{
									textoutput("Renaming duplicate channel " + channels[k].DisplayName + " to " + channels[k].DisplayName + "_" + suffix);
									//rename
									channels[k].DisplayName = channels[k].DisplayName + "_" + suffix;
									channels[k].Persist();
									suffix++;
								}
							}
						}
					}
				}
			}
			textoutput("Duplicate channel processing completed");
			if (messagebox)
				myMessageBox("Duplicate channel processing completed", "Info:", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
		}
		/// <summary>
		/// Sets DisplayName back to Name for each channel where the two differ. This reverts the
		/// renames of processduplicates, but also any other display name that differs from Name.
		/// The progress bar advances one step per channel, so its Maximum is the channel count.
		/// </summary>
		public void undorename()
		{

			//Undo renaming of channels
			IList<Channel> channellist = Channel.ListAll();
			exportprogressBar.Minimum = 0;
			exportprogressBar.Maximum = channellist.Count;
			exportprogressBar.Step = 1;
			exportprogressBar.Value = 0;
			exportprogressBar.Update();

			foreach (Channel channel in channellist)
			{
				//rename duplicate channel to original name
				if (channel.Name != channel.DisplayName)
				{
					textoutput("Undoing renaming of channel " + channel.DisplayName + " to " + channel.Name);
					channel.DisplayName = channel.Name;
					channel.Persist();
				}
				exportprogressBar.PerformStep();
				exportprogressBar.Update();
			}
			MessageBox.Show("Undo renaming completed", "Info:");
		}
		/// <summary>
		/// Returns true when Name, IsRadio and IsTv all agree; DisplayName and the other channel
		/// fields are not looked at.
		/// </summary>
		public bool comparechannels(Channel channel1, Channel channel2)
		{
			//compare two channels
			//name
			if (channel1.Name == channel2.Name)
			{
				//isradio and istv bool are equal
				if (channel1.IsRadio == channel2.IsRadio && channel1.IsTv == channel2.IsTv)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Card mappings are compared by position, so both channels need the same cards in the same
		/// list order: cards [1, 2] against [2, 1] give false even though the sets are equal. Only
		/// IdCard is compared, and two channels without any mapping count as equal.
		/// </summary>
		public bool comparecardmappings(Channel channel1, TvDatabase.Channel channel2)
		{
			//do channels have card mappings?
			IList<ChannelMap> channelmaplist = channel1.ReferringChannelMap();
			ChannelMap[] channelmaps1 = new ChannelMap[channelmaplist.Count];
			int j = 0;
			foreach (ChannelMap map in channelmaplist)
			{
				channelmaps1[j++] = map;
			}
			IList<ChannelMap> channelmaplist2 = channel2.ReferringChannelMap();
			ChannelMap[] channelmaps2 = new ChannelMap[channelmaplist2.Count];
			j = 0;
			foreach (ChannelMap map in channelmaplist2)
			{
				channelmaps2[j++] = map;
			}
			//check if same amount of card mappings
			if (channelmaplist.Count != channelmaplist2.Count)
			{
				//different number of mappings
				return false;
			}
			j = 0;
			for (; j < channelmaplist.Count; j++)
			{
				//compare idcard
				if (channelmaps1[j].IdCard != channelmaps2[j].IdCard)
				{
					//different idcard
					return false;
				}
				;
			}
			return true;
		}
		/// <summary>
		/// Same positional rule as for card mappings: the counts must be equal, then each pair at
		/// the same index must pass comparetuningdetail. Two channels with no tuning details
		/// compare as equal.
		/// </summary>
		public bool comparetuningdetails(TvDatabase.Channel channel1, TvDatabase.Channel channel2)
		{
			// get tuning details of the two channels and compare

			IList<TuningDetail> channeltuningdetaillist = channel1.ReferringTuningDetail();
			// transform it to an array list for performance
			TuningDetail[] channeltuningdetails1 = new TuningDetail[channeltuningdetaillist.Count];
			int j = 0;
			foreach (TuningDetail tuning in channeltuningdetaillist)
			{
				channeltuningdetails1[j++] = tuning;
			}

			IList<TuningDetail> channeltuningdetaillist2 = channel2.ReferringTuningDetail();
			// transform it to an array list for performance
			TuningDetail[] channeltuningdetails2 = new TuningDetail[channeltuningdetaillist2.Count];
			j = 0;
			foreach (TuningDetail tuning in channeltuningdetaillist2)
			{
				channeltuningdetails2[j++] = tuning;
			}
			//check if same amount of cuning details
			if (channeltuningdetails1.Length != channeltuningdetails2.Length)
			{
				//different number of tuning details
				return false;
			}
			//loop through the number of tunings
			j = 0;
			for (; j < channeltuningdetaillist.Count; j++)
			{
				//compare the contents of the tuning detail
				if (!comparetuningdetail(channeltuningdetails1[j], channeltuningdetails2[j]))
				{
					//tuning details differ
					return false;
				}
			}
			return true;
		}



		/// <summary>
		/// Checks the stored tuning values field by field and returns false at the first
		/// difference; members not listed here do not affect the result. A null on either side is
		/// reported and treated as a difference, which makes processduplicates rename instead of
		/// delete.
		/// </summary>
		public bool comparetuningdetail(TuningDetail tuningdetail1, TuningDetail tuningdetail2)
		{
			if (tuningdetail1 == null || tuningdetail2 == null)
			{
				textoutput("Error: tuningdetail of channel is not defined");
				return false;
			}

			//test for databaserelevant members
			if (tuningdetail1.AudioPid != tuningdetail2.AudioPid)
			{
				return false;
			}
			if (tuningdetail1.PcrPid != tuningdetail2.PcrPid)
			{
				return false;
			}
			if (tuningdetail1.VideoPid != tuningdetail2.VideoPid)
			{
				return false;
			}
			if (tuningdetail1.Band != tuningdetail2.Band)
			{
				return false;
			}
			if (tuningdetail1.Bandwidth != tuningdetail2.Bandwidth)
			{
				return false;
			}
			if (tuningdetail1.Bitrate != tuningdetail2.Bitrate)
			{
				return false;
			}

			if (tuningdetail1.ChannelType != tuningdetail2.ChannelType)
			{
				return false;
			}

			if (tuningdetail1.CountryId != tuningdetail2.CountryId)
			{
				return false;
			}

			if (tuningdetail1.Diseqc != tuningdetail2.Diseqc)
			{
				return false;
			}
			if (tuningdetail1.FreeToAir != tuningdetail2.FreeToAir)
			{
				return false;
			}
			if (tuningdetail1.Frequency != tuningdetail2.Frequency)
			{
				return false;
			}
			if (tuningdetail1.InnerFecRate != tuningdetail2.InnerFecRate)
			{
				return false;
			}
			if (tuningdetail1.IsRadio != tuningdetail2.IsRadio)
			{
				return false;
			}
			if (tuningdetail1.IsTv != tuningdetail2.IsTv)
			{
				return false;
			}
			if (tuningdetail1.MajorChannel != tuningdetail2.MajorChannel)
			{
				return false;
			}
		
			if(tuningdetail1.MinorChannel != tuningdetail2.MinorChannel)
			{
				return false;
			}
			if (tuningdetail1.Modulation != tuningdetail2.Modulation)
			{
				return false;
			}
			if (tuningdetail1.Name != tuningdetail2.Name)
			{
				return false;
			}
			if (tuningdetail1.NetworkId != tuningdetail2.NetworkId)
			{
				return false;
			}
			if (tuningdetail1.Pilot != tuningdetail2.Pilot)
			{
				return false;
			}
			if (tuningdetail1.PmtPid != tuningdetail2.PmtPid)
			{
				return false;
			}
			if (tuningdetail1.Polarisation != tuningdetail2.Polarisation)
			{
				return false;
			}
			if (tuningdetail1.Provider != tuningdetail2.Provider)
			{
				return false;
			}
			if (tuningdetail1.RollOff != tuningdetail2.RollOff)
			{
				return false;
			}
			if (tuningdetail1.SatIndex != tuningdetail2.SatIndex)
			{
				return false;
			}
			if (tuningdetail1.ServiceId != tuningdetail2.ServiceId)
			{
				return false;
			}
			if (tuningdetail1.SwitchingFrequency != tuningdetail2.SwitchingFrequency)
			{
				return false;
			}
			if (tuningdetail1.Symbolrate != tuningdetail2.Symbolrate)
			{
				return false;
			}
			if (tuningdetail1.TransportId != tuningdetail2.TransportId)
			{
				return false;
			}
			if (tuningdetail1.TuningSource != tuningdetail2.TuningSource)
			{
				return false;
			}
			if (tuningdetail1.Url != tuningdetail2.Url)
			{
				return false;
			}
			if (tuningdetail1.VideoSource != tuningdetail2.VideoSource)
			{
				return false;
			}
			
			return true;
		}

		// set by the setup section
		public bool DEBUG = false;
		/// <summary>
		/// When true, processduplicates asks before each delete or rename, and a Cancel answer
		/// stops the whole run.
		/// </summary>
		public bool duplicateinteractive = false;

		// import filters
		public bool server = false;
		/// <summary>
		/// Local arrays named channels in the duplicate methods hide this field within those
		/// methods.
		/// </summary>
		public bool channels = false;
		public bool channelcardmappings = false;
		public bool tvgroups = false;
		public bool radiogroups = false;
		public bool schedules = false;
		public bool epg = false;
		public bool recordings = false;
		public bool general_settings = false;
		public bool clickfinder = false;

		// delete before importing
		public bool delete_channels = false;
		public bool delete_tvgroups = false;
		public bool delete_radiogroups = false;
		public bool delete_schedules = false;
		public bool delete_recordings = false;

		// handed in by the setup section; null means no progress is shown
		public ProgressBar exportprogressBar = null;

		// progress steps of the import sections 3 to 17, in percent of the bar
		public int[] PB_Import = new int[] { 0, 0, 0, 5, 5, 5, 5, 5, 10, 30, 0, 5, 5, 5, 5, 5, 5, 5 };

		// card group maps and TV movie mappings queued by the import for a later step
		public string POSTIMPORT = "";

		// from the TV server: its data folder and version
		public string TV_USER_FOLDER = "";
		public string ActualTvServerVersion = "";

		// the TV server version that wrote the backup
		public string BackupTvServerVersion = "";

		/// <summary>
		/// Gets every line the jobs write, with its <RED> or <YELLOW> marker.
		/// </summary>
		public event Action<string> TextOutputEvent;

		/// <summary>
		/// With no subscriber the line is dropped. Each message is passed on whole, so multi-line
		/// texts keep their embedded line breaks.
		/// </summary>
		public void textoutput(string line)
		{
			if (TextOutputEvent != null)
				TextOutputEvent(line);
		}

		/// <summary>
		/// Wraps MessageBox.Show, so the duplicate handling shows all its confirmation dialogs
		/// through one method.
		/// </summary>
		public DialogResult myMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultbutton)
		{
			return MessageBox.Show(text, caption, buttons, icon, defaultbutton);
		}

		/// <summary>
		/// Returns defaultvalue only when the attribute is missing; an attribute that exists but is
		/// empty returns its empty value, not the default.
		/// </summary>
		public string GetNodeAttribute(XmlNode node, string attribute, string defaultvalue)
		{
			XmlAttribute nodeattribute = node.Attributes[attribute];
			if (nodeattribute == null)
				return defaultvalue;
			return nodeattribute.Value;
		}

		/// <summary>
		/// Loads the whole channel list on each call and returns the first channel whose
		/// DisplayName matches exactly, or null. With duplicate display names, list order decides
		/// which one is returned.
		/// </summary>
		public Channel mygetChannelbyName(string displayName)
		{
			foreach (Channel channel in Channel.ListAll())
			{
				if (channel.DisplayName == displayName)
					return channel;
			}
			return null;
		}

		/// <summary>
		/// Same lookup as for channels, by exact HostName, returning the first match or null.
		/// </summary>
		public Server mygetServerbyName(string hostName)
		{
			foreach (Server server in Server.ListAll())
			{
				if (server.HostName == hostName)
					return server;
			}
			return null;
		}

		/// <summary>
		/// Returns 0 for equal versions, 1 when version1 is newer, 2 when it is older, and -1 when a
		/// version cannot be read. Missing parts count as 0.
		/// </summary>
		public int CompareVersions(string version1, string version2)
		{
			// Parts are compared as numbers and the shorter version is padded with 0, so 1.10 is
			// newer than 1.9 and 1.2 equals 1.2.0. A part that is not a number, or a null version,
			// raises an exception that the catch turns into -1.
			try
			{
				string[] parts1 = version1.Split('.');
				string[] parts2 = version2.Split('.');
				for (int i = 0; i < Math.Max(parts1.Length, parts2.Length); i++)
				{
					int part1 = (i < parts1.Length) ? Convert.ToInt32(parts1[i]) : 0;
					int part2 = (i < parts2.Length) ? Convert.ToInt32(parts2[i]) : 0;
					if (part1 > part2)
						return 1;
					if (part1 < part2)
						return 2;
				}
				return 0;
			}
			catch
			{
				return -1;
			}
		}

		public void checkfilepath(string folder, string description)
		{
			// Only warns; a missing folder does not stop the caller.
			if (Directory.Exists(folder) == false)
			{
				textoutput("<RED>Warning: folder " + folder + " for " + description + " does not exist");
			}
		}

		/// <summary>
		/// Returns the version of the TV server plugin with this name, or NOT_FOUND.
		/// </summary>
		public string detectplugin(string pluginname)
		{
			// A new loader is created and loaded on each call. The name must match exactly, and
			// the version of the first match is returned.
			PluginLoader loader = new PluginLoader();
			loader.Load();
			foreach (ITvServerPlugin plugin in loader.Plugins)
			{
				if (plugin.Name == pluginname)
					return plugin.Version;
			}
			return "NOT_FOUND";
		}

		public bool plugincheck()
		{
			// Returns false when the plugin is absent, so the caller can abort the import.
			if (detectplugin("BackupSettings") == "NOT_FOUND")
			{
				textoutput("<RED>BackupSettings plugin is not installed in the TV server plugin folder - aborting import");
				return false;
			}
			return true;
		}

		/// <summary>
		/// action 1 starts the import section, action 2 ends it and moves the bar on by its step.
		/// </summary>
		public void progressbar(int action, ref int[] steps, int section)
		{
			// Without a bar handed in, progress calls do nothing.
			if (exportprogressBar == null)
				return;
			// Action 1 only refreshes the bar; only action 2 adds the section's step.
			if (action == 2)
			{
				// The PB_Import entries add up to 100. Example: Value 40 with section 9, whose
				// step is 30, gives 70. Math.Min caps the result at Maximum, so steps that add up
				// past it stop at the end of the bar.
				exportprogressBar.Value = Math.Min(exportprogressBar.Maximum, exportprogressBar.Value + steps[section]);
			}
			exportprogressBar.Update();
		}

		/// <summary>
		/// Writes the node's attribute into the TV server setting of that name at once. The attribute
		/// name encodes spaces and plus signs. Without the attribute the default is written, and the
		/// default BACKUPSETTINGS_NOTFOUND leaves the setting alone.
		/// </summary>
		public void PostImport(XmlDocument doc, XmlNode node, string settingname)
		{
			PostImport(doc, node, settingname, "BACKUPSETTINGS_NOTFOUND");
		}

		public void PostImport(XmlDocument doc, XmlNode node, string settingname, string defaultvalue)
		{
			// Example: the setting name "a b+c" is looked up as the attribute
			// "a__SPACE__b__PLUS__c".
			string attribute = settingname.Replace(" ", "__SPACE__").Replace("+", "__PLUS__");
			string value = GetNodeAttribute(node, attribute, defaultvalue);
			// The marker means there was no attribute and no usable default, so the existing
			// setting is kept unchanged.
			if (value == "BACKUPSETTINGS_NOTFOUND")
				return;
			TvBusinessLayer layer = new TvBusinessLayer();
			// The value is assigned and persisted after the lookup, so an existing setting is
			// overwritten with the imported value.
			Setting setting = layer.GetSetting(settingname, value);
			setting.Value = value;
			setting.Persist();
			if (DEBUG)
			{
				textoutput("Setting " + settingname + " = " + value);
			}
		}
		/// <summary>
		/// The later step of a successful import: stores the card group maps and TV movie mappings
		/// queued in POSTIMPORT, then clears it. The import re-created the hybrid groups under new
		/// ids, so a card group map goes to the group of its name, and to the queued id only when no
		/// group has that name.
		/// </summary>
		public void ProcessPostImport()
		{
			int cardgroupmapcount = 0;
			int tvmoviecount = 0;
			// Each queued line is one entry with its fields separated by tabs; RemoveEmptyEntries
			// drops the empty lines left by trailing newlines.
			foreach (string line in POSTIMPORT.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] item = line.Split('\t');
				try
				{
					if (item[0] == "CARDGROUPMAP" && item.Length == 4)
					{
						// Example: the entry CARDGROUPMAP, 3, 7, Hybrid uses the id of the group
						// named Hybrid if one exists and 7 otherwise, and the map is built from 3
						// and that id.
						int idcardgroup = Convert.ToInt32(item[2]);
						foreach (CardGroup cardgroup in CardGroup.ListAll())
						{
							if (cardgroup.Name == item[3])
							{
								idcardgroup = cardgroup.IdCardGroup;
								break;
							}
						}
						CardGroupMap newcardgroupmap = new CardGroupMap(Convert.ToInt32(item[1]), idcardgroup);
						newcardgroupmap.Persist();
						cardgroupmapcount++;
					}
					else if (item[0] == "TVMOVIE" && item.Length == 5)
					{
						// A TVMOVIE entry carries one number and three strings, passed to the
						// mapping in the order they were queued.
						TvMovieMapping newmapping = new TvMovieMapping(Convert.ToInt32(item[1]), item[2], item[3], item[4]);
						newmapping.Persist();
						tvmoviecount++;
					}
					else
					{
						// Entries with another tag or the wrong field count are reported and
						// skipped without stopping the rest.
						textoutput("<RED>Unknown post import entry " + line + " - skipped");
					}
				}
				catch (Exception exc)
				{
					// A bad number or a failed Persist only skips that entry; the remaining
					// entries are still applied.
					textoutput("<RED>Post import entry " + line + " could not be applied - skipped");
					if (DEBUG)
					{
						textoutput("<RED>Exception message is " + exc.Message);
					}
				}
			}
			// Cleared even when entries failed, so a second call does not apply anything twice.
			POSTIMPORT = "";
			textoutput(cardgroupmapcount + " hybrid card group mappings and " + tvmoviecount + " TV movie mappings imported");
		}
	}
}
