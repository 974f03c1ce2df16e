/*
 * Runs full and partial imports of backup XML through Importxmlfile and the later step
 * ProcessPostImport, together with the section filters and delete flags. Backups are either the
 * Data/Backup.xml sample with its {folder} placeholder replaced by the test folder, or small
 * documents built with the base class's Backup, ServerNode and CardNode helpers. Importxmlfile's
 * boolean result separates completed imports from aborted ones. Card group and TV movie mappings
 * travel as tab-separated lines in POSTIMPORT, and ProcessPostImport is expected to apply them and
 * leave that string empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BackupSettingsPlugin;
using Gentle.Framework;
using TvDatabase;
using Xunit;

namespace BackupSettings.Tests
{
  public class ImportTests : TestBase
  {
    /// <summary>
    /// Turns on every section filter; the delete flags stay off, so nothing already in the store is
    /// removed first.
    /// </summary>
    void AllFilters()
    {
      exportimport.server = exportimport.channels = exportimport.channelcardmappings = exportimport.tvgroups = true;
      exportimport.radiogroups = exportimport.schedules = exportimport.epg = exportimport.recordings = true;
      exportimport.general_settings = exportimport.clickfinder = true;
    }

    [Fact]
    public void ImportRestoresEverySectionAndTheLaterStepItsQueuedMaps()
    {
      AddServer();
      Card card = AddCard("DVB-S2 Satellite Tuner", "pci#sat");
      // The transponder file and the recording file must exist in the test folder, because a
      // missing transponder file aborts the import and a recording without its file is dropped, as
      // tests further down show.
      Directory.CreateDirectory(Path.Combine(folder, "Tuningparameters", "dvbs"));
      File.WriteAllText(Path.Combine(folder, "Tuningparameters", "dvbs", "Astra.xml"), "");
      File.WriteAllText(Path.Combine(folder, "Recording.ts"), "");
      string file = Path.Combine(folder, "Backup.xml");
      File.WriteAllText(file, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Backup.xml")).Replace("{folder}", folder));
      AllFilters();

      Assert.True(exportimport.Importxmlfile(file));
      exportimport.ProcessPostImport();

      Assert.True(Server.ListAll().Single().IsMaster);
      Assert.Equal(folder, card.RecordingFolder);
      // Settings come back by tag, including tags with spaces and symbols, while no lnbDefault
      // setting may exist afterwards.
      Assert.Equal("9750000", Setting.ListAll().Single(s => s.Tag == "LnbLowFrequency").Value);
      Assert.Equal("on", Setting.ListAll().Single(s => s.Tag == "x y+").Value);
      Assert.DoesNotContain(Setting.ListAll(), s => s.Tag == "lnbDefault");
      DiSEqCMotor motor = DiSEqCMotor.ListAll().Single();
      Assert.Equal(new[] { card.IdCard, 3 }, new[] { motor.IdCard, motor.Position });
      // The transponder path is expected under the test folder, joined with backslashes.
      Assert.Equal(folder + "\\Tuningparameters\\dvbs\\Astra.xml", Satellite.ListAll().Single().TransponderFileName);

      Channel sat = Channel.ListAll().Single(c => c.DisplayName == "Sat One");
      Channel ter = Channel.ListAll().Single(c => c.DisplayName == "Ter Two");
      Channel web = Channel.ListAll().Single(c => c.DisplayName == "Web Radio");
      Assert.Equal(card.IdCard, sat.ReferringChannelMap().Single().IdCard);
      TuningDetail dvbs = sat.ReferringTuningDetail().Single();
      // Tuning values are compared field by field as numbers, and each of the terrestrial
      // channel's two tuning details keeps its own type-specific fields.
      Assert.Equal(new[] { 3, 11836000, 1, 4, 101, 103 }, new[] { dvbs.ChannelType, dvbs.Frequency, dvbs.Polarisation, dvbs.SatIndex, dvbs.PcrPid, dvbs.VideoPid });
      TuningDetail[] terrestrial = ter.ReferringTuningDetail().ToArray();
      Assert.Equal(new[] { 4, 8, 0, 3, 2 }, new[] { terrestrial[0].ChannelType, terrestrial[0].Bandwidth, terrestrial[1].ChannelType, terrestrial[1].CountryId, terrestrial[1].VideoSource });
      Assert.Equal("http://localhost/radio", web.ReferringTuningDetail().Single(t => t.ChannelType == 5).Url);
      Assert.True(web.IsRadio);

      // Schedules, recordings and group maps must point at the channels created in this run, found
      // again by display name.
      Assert.Equal(sat.IdChannel, Schedule.ListAll().Single().IdChannel);
      Assert.Equal("Future Film", TvDatabase.Program.ListAll().Single().Title);
      Assert.Contains("2 program settings imported", lines);
      Assert.Equal(sat.IdChannel, Recording.ListAll().Single().IdChannel);
      Assert.Equal(sat.IdChannel, ChannelGroup.ListAll().Single().ReferringGroupMap().Single().IdChannel);
      Assert.Equal(web.IdChannel, RadioChannelGroup.ListAll().Single().ReferringRadioGroupMap().Single().IdChannel);

      // These maps exist only after ProcessPostImport, which links the local card to the recreated
      // group and empties the queue.
      CardGroup hybrid = CardGroup.ListAll().Single();
      CardGroupMap cardgroupmap = CardGroupMap.ListAll().Single();
      Assert.Equal(new[] { card.IdCard, hybrid.IdCardGroup }, new[] { cardgroupmap.IdCard, cardgroupmap.IdCardGroup });
      TvMovieMapping mapping = TvMovieMapping.ListAll().Single();
      Assert.Equal(ter.IdChannel + " ZDF", mapping.IdChannel + " " + mapping.StationName);
      Assert.Equal("", exportimport.POSTIMPORT);
      Assert.Empty(dialogs);
    }

    [Fact]
    public void LaterStepUsesTheQueuedGroupIdOnlyWithoutAGroupOfThatNameAndSkipsWhatItCannotApply()
    {
      // Only a group named Hybrid exists. The first queued line matches it by name, so id 99 is
      // replaced with the local id, and the line for Gone keeps its queued id 7. The TV movie line
      // with channel field none and the short CARDGROUPMAP line cannot be applied, so they are
      // reported in red and skipped.
      CardGroup hybrid = new CardGroup(0, "Hybrid");
      hybrid.Persist();
      exportimport.POSTIMPORT = "CARDGROUPMAP\t1\t99\tHybrid\nCARDGROUPMAP\t2\t7\tGone\nTVMOVIE\tnone\tZDF\t\t\nCARDGROUPMAP\t3\n";

      exportimport.ProcessPostImport();

      Assert.Equal(new[] { "1:" + hybrid.IdCardGroup, "2:7" }, CardGroupMap.ListAll().Select(m => m.IdCard + ":" + m.IdCardGroup));
      Assert.Empty(TvMovieMapping.ListAll());
      Assert.Equal(2, lines.Count(l => l.StartsWith("<RED>")));
      Assert.Equal("2 hybrid card group mappings and 0 TV movie mappings imported", lines.Last());
    }

    [Fact]
    public void CardsMatchByIdNameAndPathThenNameAndPathThenNameAloneAndTheRestAreWarnedAndSkipped()
    {
      AddServer();
      // A matches backup id, name and path, B matches name and path under id 9, and C matches by
      // name alone after its path changed. D has no counterpart and backup card E has no local
      // card, so both are warned about and only three card settings are applied.
      Card[] local = { AddCard("A", "pa"), AddCard("B", "pb"), AddCard("C", "pc-new"), AddCard("D", "pd") };
      exportimport.server = true;

      Assert.True(exportimport.Importxmlfile(Backup(ServerNode(CardNode(1, "A", "pa", "/rec/A") + CardNode(9, "B", "pb", "/rec/B") +
        CardNode(8, "C", "pc-old", "/rec/C") + CardNode(5, "E", "pe", "/rec/E")))));

      Assert.Equal(new[] { "/rec/A", "/rec/B", "/rec/C", null }, local.Select(c => c.RecordingFolder));
      Assert.Contains(lines, l => l.StartsWith("<YELLOW>TV card ID 4 with name D has not been assigned"));
      Assert.Contains(lines, l => l.StartsWith("<YELLOW>TV card ID 5 from backup data could not assigned"));
      Assert.Contains("3 Card settings imported", lines);
    }

    [Fact]
    public void HostNameMismatchAbortsOnYesBeforeTheServerIsWrittenAndGoesOnWithNo()
    {
      // The local host OTHER differs from TVSERVER in the backup. Yes at the mismatch box aborts
      // before the server or any setting is written, while No carries on and marks the server as
      // master.
      Server server = AddServer("OTHER");
      exportimport.server = true;
      string file = Backup(ServerNode(""));

      Answer(DialogResult.Yes);
      Assert.False(exportimport.Importxmlfile(file));
      Assert.False(server.IsMaster);
      Assert.Empty(Setting.ListAll());

      Answer(DialogResult.No);
      Assert.True(exportimport.Importxmlfile(file));
      Assert.True(server.IsMaster);
      Assert.Equal(2, dialogs.Count);
    }

    [Fact]
    public void UnreadableFileReturnsFalseAndDeletesNothing()
    {
      // The truncated file must fail to load before delete_channels takes effect, leaving the
      // channel and producing one red line.
      AddChannel("News");
      exportimport.delete_channels = true;
      string file = Path.Combine(folder, "broken.xml");
      File.WriteAllText(file, "<tvserver>");

      Assert.False(exportimport.Importxmlfile(file));
      Assert.Single(Channel.ListAll());
      Assert.StartsWith("<RED>Could not load xml file", lines.Single());
    }

    [Fact]
    public void EachDeleteFlagRemovesOnlyItsOwnKind()
    {
      // Each pass rebuilds one of every kind and sets a single delete flag on a fresh instance.
      // Importing an empty backup must empty only the kind at the same index, and schedules and
      // programs are counted together, so deleting schedules also removes programs.
      Action<BackupSettingsExportImport>[] flags = { e => e.delete_channels = true, e => e.delete_tvgroups = true,
        e => e.delete_radiogroups = true, e => e.delete_schedules = true, e => e.delete_recordings = true };
      string file = Backup("");
      for (int i = 0; i < flags.Length; i++)
      {
        Store.Clear();
        Channel channel = AddChannel("News");
        new ChannelGroup("TV", 0).Persist();
        new RadioChannelGroup("Radio", 0).Persist();
        new Schedule { IdChannel = channel.IdChannel }.Persist();
        new TvDatabase.Program { IdChannel = channel.IdChannel }.Persist();
        new Recording { IdChannel = channel.IdChannel }.Persist();
        BackupSettingsExportImport import = new BackupSettingsExportImport();
        flags[i](import);

        Assert.True(import.Importxmlfile(file));

        int[] kinds = { Channel.ListAll().Count, ChannelGroup.ListAll().Count, RadioChannelGroup.ListAll().Count,
          Schedule.ListAll().Count + TvDatabase.Program.ListAll().Count, Recording.ListAll().Count };
        Assert.Equal(new[] { 1, 1, 1, 2, 1 }.Select((count, kind) => kind == i ? 0 : count), kinds);
      }
    }

    [Theory]
    [InlineData("1.1.0.0", "1.0.2.0")]
    [InlineData("1.0.2.0", "1.1.0.0")]
    public void MotorsAreSkippedWhenTheServerVersionsLieOnEitherSideOf1030(string actual, string backup)
    {
      AddServer();
      AddCard("A", "pa");
      exportimport.server = true;
      // The running version is overridden here so it can be the older side in one case and the
      // newer side in the other.
      exportimport.ActualTvServerVersion = actual;
      string motor = "<DiSEqCmotors><motor IdCard=\"1\" SatelliteName=\"Astra\" TransponderFileName=\"C:\\Astra.xml\" Position=\"3\" /></DiSEqCmotors>";

      // In both directions the motor is skipped with a count of 0, and one message box is shown.
      Assert.True(exportimport.Importxmlfile(Backup(ServerNode(CardNode(1, "A", "pa")) + motor, backup)));

      Assert.Empty(DiSEqCMotor.ListAll());
      Assert.Contains("0 DiSEqC motor settings imported", lines);
      Assert.Single(dialogs);
    }

    [Fact]
    public void ATransponderFileFoundInNeitherPlaceAbortsTheImport()
    {
      AddServer();
      AddCard("A", "pa");
      exportimport.server = true;
      // Neither path exists: one lies inside a Tuningparameters tree and one outside, and they are
      // expected to yield the two different red messages asserted below, each aborting the import.
      foreach (string transponder in new[] { "C:\\old\\Tuningparameters\\dvbs\\Astra.xml", "C:\\old\\Astra.xml" })
      {
        string motor = "<DiSEqCmotors><motor IdCard=\"1\" SatelliteName=\"Astra\" TransponderFileName=\"" + transponder + "\" Position=\"3\" /></DiSEqCmotors>";
        Assert.False(exportimport.Importxmlfile(Backup(ServerNode(CardNode(1, "A", "pa")) + motor)));
      }

      Assert.Empty(DiSEqCMotor.ListAll());
      Assert.Contains(lines, l => l.StartsWith("<RED>Renamed transponder filename"));
      Assert.Contains(lines, l => l.StartsWith("<RED>Transponder filename"));
    }

    [Fact]
    public void ScheduleForAnUnknownChannelAndRecordingWithoutItsFileAreNotKept()
    {
      AddServer();
      AddChannel("Sat One");
      exportimport.schedules = exportimport.recordings = true;

      // The schedule names a channel Nowhere that does not exist and the recording points at a
      // file never created, so both count 0 imported while the import itself still succeeds.
      Assert.True(exportimport.Importxmlfile(Backup(
        "<schedules><schedule IdSchedule=\"1\" ProgramName=\"News\" DisplayName=\"Nowhere\" StartTime=\"2099-01-01 20:00:00\" EndTime=\"2099-01-01 20:15:00\" ScheduleType=\"0\" KeepDate=\"2099-02-01 00:00:00\" PreRecordInterval=\"5\" PostRecordInterval=\"10\" Priority=\"0\" Quality=\"0\" Directory=\"\" KeepMethod=\"0\" MaxAirings=\"5\" /></schedules>" +
        "<recordings><recording IdRecording=\"1\" FileName=\"" + Path.Combine(folder, "missing.ts") + "\" Title=\"Old Film\" Description=\"\" Genre=\"\" DisplayName=\"Sat One\" ServerName=\"TVSERVER\" StartTime=\"2020-01-01 20:00:00\" EndTime=\"2020-01-01 22:00:00\" KeepUntilDate=\"2030-01-01 00:00:00\" KeepUntil=\"0\" TimesWatched=\"0\" /></recordings>")));

      Assert.Empty(Schedule.ListAll());
      Assert.Empty(Recording.ListAll());
      Assert.Contains("0 schedule settings imported", lines);
      Assert.Contains("0 recording settings imported", lines);
    }

    [Fact]
    public void ChannelCardMapsAreSwitchedOffWhenServersAndCardsIsUnchecked()
    {
      AddCard("A", "pa");
      // Card mappings depend on the server section; with server left off, the flag is cleared on
      // the instance, a yellow notice is written and the channel is imported without maps.
      exportimport.channels = exportimport.channelcardmappings = true;

      Assert.True(exportimport.Importxmlfile(Backup("<channels><channel DisplayName=\"Sat One\"><mappings><map IdCard=\"1\" /></mappings></channel></channels>")));

      Assert.Empty(Channel.ListAll().Single().ReferringChannelMap());
      Assert.False(exportimport.channelcardmappings);
      Assert.Contains("<YELLOW>Servers and cards box unchecked - will not import channel mappings", lines);
    }
  }
}
