// Stand-in for the SRF library that ships with SRDebugger: only its namespace, so `using SRF;` compiles.
namespace SRF
{
    public static class SRFNamespace
    {
    }
}
