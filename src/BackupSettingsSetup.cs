/*
 * Builds the plug-in's configuration page: a flow panel of controls across the top, a progress bar
 * under it, and a status list filling the rest. Each button handler first runs CopyFlags to copy
 * the checkbox states into the one shared BackupSettingsExportImport instance, then calls a job on
 * it. Jobs report text through TextOutputEvent, which AddStatusLine turns into coloured list rows.
 * The instance lives as long as the page, so flags copied by one click stay set until the next
 * CopyFlags. Import runs ProcessPostImport only when Importxmlfile returns true.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SetupTv;

namespace BackupSettingsPlugin
{
	/// <summary>
	/// The plugin's section in the TV server configuration. It runs the jobs of
	/// BackupSettingsExportImport on the UI thread and lists their output lines.
	/// </summary>
	public class BackupSettingsSetup : SectionSettings
	{
		/// <summary>
		/// A single instance serves every button, so state it keeps between jobs is shared by all
		/// of them.
		/// </summary>
		BackupSettingsExportImport exportimport = new BackupSettingsExportImport();
		FlowLayoutPanel panel = new FlowLayoutPanel();
		TextBox filename = new TextBox();
		ProgressBar progressBar = new ProgressBar();
		ListView statuslist = new ListView();
		/// <summary>
		/// Import sections; CopyFlags copies each of these into the field of the same name on
		/// exportimport.
		/// </summary>
		CheckBox server, channels, channelcardmappings, tvgroups, radiogroups, schedules, epg, recordings, general_settings, clickfinder;
		CheckBox delete_channels, delete_tvgroups, delete_radiogroups, delete_schedules, delete_recordings;
		CheckBox removegroupmembers, duplicateinteractive, debug;

		public BackupSettingsSetup()
		{
			panel.Dock = DockStyle.Top;
			panel.AutoSize = true;
			progressBar.Dock = DockStyle.Top;
			statuslist.Dock = DockStyle.Fill;
			statuslist.View = View.Details;
			statuslist.HeaderStyle = ColumnHeaderStyle.None;
			// The header is hidden and this is the only column, so each status line is one row;
			// the 2000 px width keeps long lines from being cut off.
			statuslist.Columns.Add("", 2000);
			// The Fill control is added before the Top controls because WinForms docks from the
			// last-added control: the panel takes the top edge first, the progress bar goes under
			// it, and the list fills whatever space is left.
			Controls.Add(statuslist);
			Controls.Add(progressBar);
			Controls.Add(panel);

			panel.Controls.Add(new Label { Text = "Backup file:", AutoSize = true });
			filename.Width = 450;
			panel.Controls.Add(filename);
			// The last argument of AddButton and AddCheckBox sets a flow break, so the panel
			// starts a new row after that control; here that gives one row for the file and one
			// for the sections.
			AddButton("Import", Import_Click, true);
			server = AddCheckBox("Servers and Cards", true, false);
			channels = AddCheckBox("Channels", true, false);
			channelcardmappings = AddCheckBox("Channel Card Mappings", true, false);
			tvgroups = AddCheckBox("TV Groups", true, false);
			radiogroups = AddCheckBox("Radio Groups", true, true);
			schedules = AddCheckBox("Schedules", true, false);
			epg = AddCheckBox("EPG", true, false);
			recordings = AddCheckBox("Recordings", true, false);
			general_settings = AddCheckBox("Settings", true, false);
			clickfinder = AddCheckBox("TV Movie Mappings", true, true);
			panel.Controls.Add(new Label { Text = "Before importing:", AutoSize = true });
			delete_channels = AddCheckBox("Delete All Channels", false, false);
			delete_tvgroups = AddCheckBox("Delete All TV Groups", false, false);
			delete_radiogroups = AddCheckBox("Delete All Radio Groups", false, true);
			delete_schedules = AddCheckBox("Delete All Schedules and EPG", false, false);
			delete_recordings = AddCheckBox("Delete All Recordings", false, true);
			AddButton("Check Duplicates", CheckDuplicates_Click, false);
			removegroupmembers = AddCheckBox("Remove Duplicate Group Members", false, true);
			AddButton("Process Duplicate Channels", ProcessDuplicates_Click, false);
			duplicateinteractive = AddCheckBox("Interactive", true, true);
			AddButton("Undo Renaming", UndoRenaming_Click, false);
			debug = AddCheckBox("Debug", false, false);

			// Jobs run on the UI thread, so the handler can touch the list directly.
			exportimport.TextOutputEvent += AddStatusLine;
			// The job drives this bar itself, and Import_Click resets it before each import.
			exportimport.exportprogressBar = progressBar;
			// Host values are copied once here, so the configuration program must set them before
			// it reads the plug-in's Setup.
			exportimport.ActualTvServerVersion = Host.Version;
			exportimport.TV_USER_FOLDER = Host.DataFolder;
		}

		CheckBox AddCheckBox(string text, bool check, bool flowbreak)
		{
			CheckBox checkbox = new CheckBox { Text = text, Checked = check, AutoSize = true };
			panel.Controls.Add(checkbox);
			panel.SetFlowBreak(checkbox, flowbreak);
			return checkbox;
		}

		void AddButton(string text, EventHandler click, bool flowbreak)
		{
			Button button = new Button { Text = text, AutoSize = true };
			button.Click += click;
			panel.Controls.Add(button);
			panel.SetFlowBreak(button, flowbreak);
		}

		/// <summary>
		/// Shows a job's line; the <RED> and <YELLOW> markers become colours, and a line holding \n
		/// shows as several lines.
		/// </summary>
		void AddStatusLine(string line)
		{
			// Unmarked lines keep the list's normal colour. Only one marker at the very start is
			// recognised; a marker anywhere else stays in the text.
			Color color = statuslist.ForeColor;
			if (line.StartsWith("<RED>"))
			{
				color = Color.Red;
				line = line.Substring("<RED>".Length);
			}
			else if (line.StartsWith("<YELLOW>"))
			{
				color = Color.DarkOrange;
				line = line.Substring("<YELLOW>".Length);
			}
			// For example, "<RED>a\nb" gives two red rows, "a" and "b".
			foreach (string part in line.Split('\n'))
			{
				ListViewItem item = statuslist.Items.Add(part);
				item.ForeColor = color;
				item.EnsureVisible();
			}
			// Forces a repaint now; otherwise nothing would show until the running job returns to
			// the message loop.
			statuslist.Update();
		}

		/// <summary>
		/// Called at the start of every handler because the checkboxes can change between clicks.
		/// removegroupmembers is not copied here; CheckDuplicates_Click passes it as an argument
		/// instead.
		/// </summary>
		void CopyFlags()
		{
			exportimport.server = server.Checked;
			exportimport.channels = channels.Checked;
			exportimport.channelcardmappings = channelcardmappings.Checked;
			exportimport.tvgroups = tvgroups.Checked;
			exportimport.radiogroups = radiogroups.Checked;
			exportimport.schedules = schedules.Checked;
			exportimport.epg = epg.Checked;
			exportimport.recordings = recordings.Checked;
			exportimport.general_settings = general_settings.Checked;
			exportimport.clickfinder = clickfinder.Checked;
			exportimport.delete_channels = delete_channels.Checked;
			exportimport.delete_tvgroups = delete_tvgroups.Checked;
			exportimport.delete_radiogroups = delete_radiogroups.Checked;
			exportimport.delete_schedules = delete_schedules.Checked;
			exportimport.delete_recordings = delete_recordings.Checked;
			exportimport.duplicateinteractive = duplicateinteractive.Checked;
			exportimport.DEBUG = debug.Checked;
		}

		void Import_Click(object sender, EventArgs e)
		{
			CopyFlags();
			// Starts each import from an empty 0–100 bar.
			progressBar.Maximum = 100;
			progressBar.Value = 0;
			// A false result skips post-processing.
			if (exportimport.Importxmlfile(filename.Text))
			{
				exportimport.ProcessPostImport();
			}
		}

		void CheckDuplicates_Click(object sender, EventArgs e)
		{
			CopyFlags();
			exportimport.checkduplicatechannels(true, true);
			// Runs after the channel check, with the checkbox state passed directly as the first
			// argument.
			exportimport.CheckDuplicateGroupmembers(removegroupmembers.Checked, true, true);
		}

		void ProcessDuplicates_Click(object sender, EventArgs e)
		{
			CopyFlags();
			exportimport.processduplicates(true);
		}

		void UndoRenaming_Click(object sender, EventArgs e)
		{
			CopyFlags();
			exportimport.undorename();
		}
	}
}
