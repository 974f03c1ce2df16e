/*
 * Gives each test a fresh export/import instance wired to collect its output lines, a unique
 * temporary folder used as the TV user folder, and a cleared store, plus helpers that write backup
 * XML and seed servers, cards and channels. Parallel execution is disabled assembly-wide, because
 * every test clears and fills the same static Store and depends on the shared message-box
 * answering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using BackupSettingsPlugin;
using Gentle.Framework;
using TvDatabase;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackupSettings.Tests
{
  /// <summary>
  /// Each test starts from an empty database and drives the class as the setup section does. Message
  /// boxes are answered from a queue (OK when it is empty) by a timer that ticks inside their modal loop.
  /// </summary>
  public abstract class TestBase : IDisposable
  {
    internal readonly BackupSettingsExportImport exportimport = new BackupSettingsExportImport();
    /// <summary>
    /// Every text line the instance raises, in order; tests clear it between calls when they check
    /// a second run.
    /// </summary>
    protected readonly List<string> lines = new List<string>();
    /// <summary>
    /// The title of each message box answered, one entry per form.
    /// </summary>
    protected readonly List<string> dialogs = new List<string>();
    /// <summary>
    /// A unique folder per test, so files never collide between tests; Dispose deletes it with its
    /// contents.
    /// </summary>
    protected readonly string folder = Path.Combine(Path.GetTempPath(), "BackupSettingsTests", Guid.NewGuid().ToString("N"));
    readonly Queue<DialogResult> answers = new Queue<DialogResult>();
    /// <summary>
    /// A 20 ms Windows Forms timer keeps the wait before each box is answered short.
    /// </summary>
    readonly Timer timer = new Timer { Interval = 20 };

    protected TestBase()
    {
      Store.Clear();
      Directory.CreateDirectory(folder);
      exportimport.TextOutputEvent += lines.Add;
      exportimport.TV_USER_FOLDER = folder;
      // This matches Backup's default tvServerVersion, so version checks pass unless a test
      // changes one side.
      exportimport.ActualTvServerVersion = "1.1.0.0";
      // Forms already answered are remembered, so a box that is still closing neither gets a
      // second answer nor consumes another queued result.
      HashSet<Form> answered = new HashSet<Form>();
      timer.Tick += delegate
      {
        // OpenForms is copied before looping, since answering a form may close it and change the
        // collection during enumeration.
        foreach (Form form in new ArrayList(Application.OpenForms))
          if (answered.Add(form))
          {
            dialogs.Add(form.Text);
            form.DialogResult = answers.Count > 0 ? answers.Dequeue() : DialogResult.OK;
          }
      };
      timer.Start();
    }

    public void Dispose()
    {
      // The timer is stopped before the folder and everything in it is removed.
      timer.Dispose();
      Directory.Delete(folder, true);
    }

    /// <summary>
    /// Results are queued in the order the boxes are expected to appear; any box beyond the queue
    /// gets OK.
    /// </summary>
    protected void Answer(params DialogResult[] results)
    {
      foreach (DialogResult result in results)
        answers.Enqueue(result);
    }

    /// <summary>Writes a backup made by this plug-in's version on the given TV server version.</summary>
    protected string Backup(string body, string tvServerVersion = "1.1.0.0")
    {
      string file = Path.Combine(folder, "backup.xml");
      File.WriteAllText(file, "<tvserver><versions><pluginversion backupSettingVersion=\"1.0.0.0\" tvServerVersion=\"" +
        tvServerVersion + "\" /></versions>" + body + "</tvserver>");
      return file;
    }

    /// <summary>
    /// Builds one master server, named TVSERVER by default, with an LNB frequency attribute and the
    /// given card nodes inside.
    /// </summary>
    protected static string ServerNode(string cards, string hostName = "TVSERVER")
    {
      return "<servers><server IdServer=\"1\" HostName=\"" + hostName + "\" IsMaster=\"True\" LnbLowFrequency=\"9750000\"><cards>" +
        cards + "</cards></server></servers>";
    }

    /// <summary>
    /// An empty recordingFolder is written to both the recording and timeshift attributes.
    /// </summary>
    protected static string CardNode(int id, string name, string path, string recordingFolder = "")
    {
      return "<card IdCard=\"" + id + "\" Name=\"" + name + "\" DevicePath=\"" + path + "\" RecordingFolder=\"" + recordingFolder +
        "\" TimeShiftFolder=\"" + recordingFolder + "\" RecordingFormat=\"0\" Enabled=\"True\" GrabEPG=\"True\" Priority=\"1\" CamType=\"0\" DecryptLimit=\"0\" />";
    }

    protected static Server AddServer(string hostName = "TVSERVER")
    {
      Server server = new Server { HostName = hostName };
      server.Persist();
      return server;
    }

    protected static Card AddCard(string name, string path)
    {
      Card card = new Card { Name = name, DevicePath = path };
      card.Persist();
      return card;
    }

    /// <summary>A channel with one tuning detail per frequency.</summary>
    protected static Channel AddChannel(string name, params int[] frequencies)
    {
      // Tuning details carry the channel's name, so channels with the same name and the same
      // frequency list look like exact copies to the duplicate checks.
      Channel channel = new TvBusinessLayer().AddNewChannel(name);
      foreach (int frequency in frequencies)
        new TuningDetail { IdChannel = channel.IdChannel, Name = name, Frequency = frequency }.Persist();
      return channel;
    }
  }
}
