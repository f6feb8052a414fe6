// Stands in for Microsoft XNA Framework 3.1, which runs only on Windows with DirectX and which no registry
// serves: the game only imports this namespace, so it holds one empty interface.
namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    public interface IPackedVector { }
}
