// Stand-in for the TV server's plug-in interface, plug-in loader and setup section base (not the
// real ones): only the members that the plug-in and the stand-in configuration program use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using SetupTv;

namespace TvEngine
{
  public interface ITvServerPlugin
  {
    string Name { get; }
    string Version { get; }
    SectionSettings Setup { get; }
  }
}

namespace SetupTv
{
  /// <summary>A plug-in's section in the configuration program.</summary>
  public class SectionSettings : UserControl
  {
  }

  /// <summary>What the configuration program hands its plug-ins: the TV server's version and data folder.</summary>
  public static class Host
  {
    public static string Version = "";
    public static string DataFolder = "";
  }

  /// <summary>Creates one instance of each plug-in type in the DLLs of the Plugins folder beside the running program.</summary>
  public class PluginLoader
  {
    public readonly List<TvEngine.ITvServerPlugin> Plugins = new List<TvEngine.ITvServerPlugin>();

    public void Load()
    {
      string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");
      if (!Directory.Exists(folder))
        return;
      foreach (string file in Directory.GetFiles(folder, "*.dll"))
        foreach (Type type in Assembly.LoadFrom(file).GetTypes())
          if (typeof(TvEngine.ITvServerPlugin).IsAssignableFrom(type) && !type.IsAbstract)
            Plugins.Add((TvEngine.ITvServerPlugin)Activator.CreateInstance(type));
    }
  }
}
