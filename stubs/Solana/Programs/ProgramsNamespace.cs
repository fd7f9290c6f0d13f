// Stand-in for the Solana.Unity.Programs namespace (Solana wallet SDK); the game names it but uses nothing in it.
namespace Solana.Unity.Programs
{
    internal static class ProgramsNamespace
    {
    }
}
