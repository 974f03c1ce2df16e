using SetupTv;
using TvEngine;

namespace BackupSettingsPlugin
{
	/// <summary>
	/// The TV server plugin: the configuration program shows its setup section.
	/// </summary>
	public class BackupSettings : ITvServerPlugin
	{
		public string Name
		{
			get { return "BackupSettings"; }
		}

		public string Version
		{
			get { return GetType().Assembly.GetName().Version.ToString(); }
		}

		public SectionSettings Setup
		{
			get { return new BackupSettingsSetup(); }
		}
	}
}
