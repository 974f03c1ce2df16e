/*
 * Exercises the duplicate-channel and duplicate-group-member checks of the export/import class on
 * channels seeded through AddChannel, whose tuning-detail frequencies decide whether two channels
 * with the same name count as exact copies. Each test seeds the cleared store, calls one check or
 * processing method, then reads back display names, the text lines raised through TextOutputEvent
 * and the titles of the message boxes the base class answered. Verbose runs are expected to list
 * every duplicate set and quiet runs to stop after one warning, while processing deletes exact
 * copies and gives the rest numbered suffixes.
 */
using System.Linq;
using System.Windows.Forms;
using TvDatabase;
using Xunit;

namespace BackupSettings.Tests
{
  public class DuplicateTests : TestBase
  {
    /// <summary>
    /// Names come back in the order Channel.ListAll returns them, which the assertions below expect
    /// to match creation order.
    /// </summary>
    static string[] DisplayNames()
    {
      return Channel.ListAll().Select(c => c.DisplayName).ToArray();
    }

    [Fact]
    public void CheckDuplicateChannelsListsEachSetWhenVerboseAndStopsAtTheFirstOtherwise()
    {
      // On the freshly cleared store these channels get ids 1 to 4 in creation order, which is why
      // the expected lines pair ID 1 with 3 and ID 2 with 4.
      AddChannel("News", 1);
      AddChannel("Sport", 1);
      AddChannel("News", 1);
      AddChannel("Sport", 1);

      exportimport.checkduplicatechannels(true, false);
      Assert.Equal(new[] { "Checking for duplicate channel names", "\nDuplicate channel names found for channel News", "ID = 1", "Duplicate ID = 3",
        "\nDuplicate channel names found for channel Sport", "ID = 2", "Duplicate ID = 4", "Duplicate channel name check completed" }, lines);

      lines.Clear();
      // With the first flag off, only the heading and a single warning are expected, so the check
      // ends after the first set it finds.
      exportimport.checkduplicatechannels(false, false);
      Assert.Equal(2, lines.Count);
      Assert.StartsWith("<YELLOW>Warning: Duplicate channel names were found", lines[1]);
    }

    [Fact]
    public void ProcessDuplicatesDeletesExactCopiesAndRenamesTheOthers()
    {
      // All three Film channels share frequency 1, so the second and third are exact copies and
      // are deleted with their tuning details, while the News channels differ by frequency and are
      // renamed News_2 and News_3 instead.
      AddChannel("Film", 1);
      AddChannel("Film", 1);
      AddChannel("Film", 1);
      AddChannel("News", 1);
      AddChannel("News", 2);
      AddChannel("News", 3);

      exportimport.processduplicates(true);

      Assert.Equal(new[] { "Film", "News", "News_2", "News_3" }, DisplayNames());
      Assert.Single(TuningDetail.ListAll(), t => t.Name == "Film");
      Assert.Equal(2, lines.Count(l => l == "Deleting duplicate channel Film"));
      Assert.Equal("Duplicate channel processing completed", lines.Last());
      Assert.Single(dialogs);
    }

    [Fact]
    public void InteractiveProcessingKeepsTheChannelOnNoAndEndsOnCancel()
    {
      AddChannel("Film", 1);
      AddChannel("Film", 1);
      AddChannel("News", 1);
      AddChannel("News", 1);
      // In interactive mode each deletion is put to the user: No keeps the Film copy and Cancel at
      // the News pair ends processing, so all four channels survive unrenamed after two boxes.
      exportimport.duplicateinteractive = true;
      Answer(DialogResult.No, DialogResult.Cancel);

      exportimport.processduplicates(true);

      Assert.Equal(new[] { "Film", "Film", "News", "News" }, DisplayNames());
      Assert.Contains("Channel Film not deleted", lines);
      Assert.Equal("Operation has been canceled by user", lines.Last());
      Assert.Equal(2, dialogs.Count);
    }

    [Fact]
    public void CardMapsAndTuningDetailsCompareByPosition()
    {
      // The News pair gets card maps to cards 1 and 2 in opposite orders and the Film pair gets
      // frequencies 1,2 and 2,1; since the same values in another order are not treated as equal,
      // both pairs are renamed rather than deleted.
      foreach (int[] cards in new[] { new[] { 1, 2 }, new[] { 2, 1 } })
      {
        Channel channel = AddChannel("News");
        foreach (int card in cards)
          new ChannelMap { IdChannel = channel.IdChannel, IdCard = card }.Persist();
      }
      AddChannel("Film", 1, 2);
      AddChannel("Film", 2, 1);

      exportimport.processduplicates(false);

      Assert.Equal(new[] { "News", "News_2", "Film", "Film_2" }, DisplayNames());
    }

    [Fact]
    public void DuplicateGroupMembersAreListedWhenVerboseStopAtTheFirstWithNeitherFlagAndAreRemovedWhenProcessing()
    {
      Channel channel = AddChannel("News");
      ChannelGroup tvgroup = new ChannelGroup("TV", 0);
      tvgroup.Persist();
      RadioChannelGroup radiogroup = new RadioChannelGroup("Radio", 0);
      radiogroup.Persist();
      // Three maps of one channel into TV and two into Radio leave two and one surplus entries,
      // matching the warning counts asserted below.
      for (int i = 0; i < 3; i++)
        new GroupMap(tvgroup.IdGroup, channel.IdChannel, i).Persist();
      for (int i = 0; i < 2; i++)
        new RadioGroupMap(radiogroup.IdGroup, channel.IdChannel, i).Persist();

      exportimport.CheckDuplicateGroupmembers(false, true, false);
      Assert.Equal(2, lines.Count(l => l == "<YELLOW>Warning: Duplicate channel id 1 in group TV"));
      Assert.Single(lines, "<YELLOW>Warning: Duplicate channel id 1 in radiogroup Radio");
      Assert.Equal("Duplicate group member check completed", lines.Last());

      lines.Clear();
      exportimport.CheckDuplicateGroupmembers(false, false, false);
      Assert.Equal(2, lines.Count);
      Assert.StartsWith("<YELLOW>Warning: Duplicate group members do exist", lines[1]);
      // A check without the removing flags leaves all three maps in place.
      Assert.Equal(3, tvgroup.ReferringGroupMap().Count);

      // With the first and third flags set the surplus maps are removed, and only the entry with
      // sort order 0 remains in each group.
      exportimport.CheckDuplicateGroupmembers(true, false, true);
      Assert.Equal(new[] { 0 }, tvgroup.ReferringGroupMap().Select(m => m.SortOrder));
      Assert.Equal(new[] { 0 }, radiogroup.ReferringRadioGroupMap().Select(m => m.SortOrder));
      Assert.Single(dialogs);
    }

    [Fact]
    public void UndoRenamingRestoresTheNamesAndFillsTheProgressBar()
    {
      Channel news = AddChannel("News");
      // The suffixed name is set without calling Persist; both channels are expected to read back
      // with plain names and the bar to end with value and maximum equal to the channel count of
      // 2.
      news.DisplayName = "News_2";
      AddChannel("Sport");
      ProgressBar bar = new ProgressBar();
      exportimport.exportprogressBar = bar;

      exportimport.undorename();

      Assert.Equal(new[] { "News", "Sport" }, DisplayNames());
      Assert.Equal(new[] { 2, 2 }, new[] { bar.Value, bar.Maximum });
      Assert.Single(dialogs);
    }
  }
}
