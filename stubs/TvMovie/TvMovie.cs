// Stand-in for the TV movie EPG import plug-in (not the real one): its Name and Version only, so
// that the backup's TV movie section finds it in the Plugins folder.
using SetupTv;

namespace TvEngine
{
  public class TvMovie : ITvServerPlugin
  {
    public string Name { get { return "TV Movie EPG import"; } }
    public string Version { get { return "1.0.0.0"; } }
    public SectionSettings Setup { get { return new SectionSettings(); } }
  }
}
