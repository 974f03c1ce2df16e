// Stand-in for the TV server's configuration program (not the real one): it loads the database
// file named by its first argument (default: the sample beside the program), loads the plug-ins
// from its Plugins folder, shows one tab per plug-in's setup section and writes the database back
// when its window closes.
using System;
using System.IO;
using System.Windows.Forms;
using Gentle.Framework;
using TvEngine;

namespace SetupTv
{
  static class Startup
  {
    [STAThread]
    static void Main(string[] args)
    {
      string file = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TvDatabase.xml"));
      Store.Load(file);
      Host.Version = typeof(Startup).Assembly.GetName().Version.ToString();
      Host.DataFolder = Path.GetDirectoryName(file);

      PluginLoader loader = new PluginLoader();
      loader.Load();
      Form form = new Form { Text = "TV Server Configuration - " + file, Width = 900, Height = 700 };
      TabControl tabs = new TabControl { Dock = DockStyle.Fill };
      foreach (ITvServerPlugin plugin in loader.Plugins)
      {
        TabPage page = new TabPage(plugin.Name);
        SectionSettings section = plugin.Setup;
        section.Dock = DockStyle.Fill;
        page.Controls.Add(section);
        tabs.TabPages.Add(page);
      }
      form.Controls.Add(tabs);
      form.FormClosed += delegate { Store.Save(file); };
      Application.Run(form);
    }
  }
}
