// Stand-in for SRDebugger's service entry point: only tells whether the debug panel is on screen.
public class SRDebug
{
    public static SRDebug Instance { get; } = new SRDebug();

    public bool IsDebugPanelVisible { get; set; }
}
