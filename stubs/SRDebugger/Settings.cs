// Stand-in for SRDebugger's settings: says whether the debug panel is enabled (off unless set).
namespace SRDebugger
{
    public class Settings
    {
        public static Settings Instance { get; } = new Settings();

        public bool IsEnabled { get; set; }
    }
}
