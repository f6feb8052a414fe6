using System;
namespace Fusion
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var core = new Core();
            try
            {
                ((Microsoft.Xna.Framework.Game)core).Run();
            }
            finally
            {
                if (core != null)
                {
                    ((IDisposable)core).Dispose();
                }
            }
        }
    }
}
