/*
 * Entry point: creates the Core game, runs it, and disposes it even if Run throws.
 */
namespace Fusion
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var core = new Core();
            try
            {
                core.Run();
            }
            finally
            {
                if (core != null)
                {
                    core.Dispose();
                }
            }
        }
    }
}
