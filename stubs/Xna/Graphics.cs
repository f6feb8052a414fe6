// Stands in for Microsoft XNA Framework 3.1, which runs only on Windows with DirectX and which no registry
// serves: a renderer that draws nothing. Devices, textures, render targets and buffers keep what they are
// given; draw, clear and resolve calls do nothing. Effects are placeholders: their parameters, structure
// members and techniques are made on first use by name, each technique has one pass, and each parameter, whose
// size the placeholder does not say, is an array of one element.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SurfaceFormat { Color }
    public enum PrimitiveType { PointList = 1, LineList, LineStrip, TriangleList, TriangleStrip, TriangleFan }
    public enum CompareFunction { Never = 1, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
    public enum BufferUsage { None }
    public enum IndexElementSize { SixteenBits, ThirtyTwoBits }
    public enum SpriteBlendMode { None, AlphaBlend, Additive }

    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    public class GraphicsDevice
    {
        internal GraphicsDevice() { }

        public RenderState RenderState { get; } = new RenderState();
        public Texture[] Textures { get; } = new Texture[16];
        public VertexStream[] Vertices { get; } = { new VertexStream() };
        public VertexDeclaration VertexDeclaration { get; set; }
        public IndexBuffer Indices { get; set; }

        public void Clear(Color color) { }
        public void ResolveBackBuffer(ResolveTexture2D resolveTarget) { }
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget) { }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount) { }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, int[] indexData, int indexOffset, int primitiveCount) where T : struct { }
    }

    public class RenderState
    {
        public bool AlphaBlendEnable { get; set; }
        public bool DepthBufferEnable { get; set; }
        public CompareFunction DepthBufferFunction { get; set; }
    }

    public class VertexStream
    {
        public VertexBuffer VertexBuffer { get; private set; }
        public int OffsetInBytes { get; private set; }
        public int VertexStride { get; private set; }

        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
        {
            VertexBuffer = vertexBuffer;
            OffsetInBytes = offsetInBytes;
            VertexStride = vertexStride;
        }
    }

    public abstract class Texture : IDisposable
    {
        public void Dispose() { }
    }

    public class Texture2D : Texture
    {
        internal Texture2D(int width, int height, SurfaceFormat format) { Width = width; Height = height; Format = format; }

        public int Width { get; }
        public int Height { get; }
        public SurfaceFormat Format { get; }
    }

    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(width, height, format) { }
    }

    public abstract class RenderTarget : IDisposable
    {
        public abstract int Width { get; }
        public abstract int Height { get; }
        public void Dispose() { }
    }

    public class RenderTarget2D : RenderTarget
    {
        private readonly Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
        {
            texture = new Texture2D(width, height, format);
        }

        public override int Width => texture.Width;
        public override int Height => texture.Height;
        public Texture2D GetTexture() => texture;
    }

    public struct VertexElement { }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements) { }
    }

    public record struct VertexPositionNormalTexture
    {
        public const int SizeInBytes = 32;
        /// <summary>
        /// The three elements are blank here, whereas XNA's describe the position, normal and
        /// texture coordinate, each with its format and byte offset.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[3];

        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;

        public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
        {
            Position = position; Normal = normal; TextureCoordinate = textureCoordinate;
        }
    }

    public class VertexBuffer : IDisposable
    {
        private readonly byte[] bytes;

        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage) { bytes = new byte[sizeInBytes]; }

        public int SizeInBytes => bytes.Length;

        public void SetData<T>(T[] data) where T : struct => BufferData.Set(bytes, data);
        public void GetData<T>(T[] data) where T : struct => BufferData.Get(bytes, data);
        public void Dispose() { }
    }

    public class IndexBuffer : IDisposable
    {
        private readonly byte[] bytes;

        public IndexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage, IndexElementSize elementSize) { bytes = new byte[sizeInBytes]; }

        public int SizeInBytes => bytes.Length;

        public void SetData<T>(T[] data) where T : struct => BufferData.Set(bytes, data);
        public void GetData<T>(T[] data) where T : struct => BufferData.Get(bytes, data);
        public void Dispose() { }
    }

    internal static class BufferData
    {
        public static void Set<T>(byte[] bytes, T[] data) where T : struct => MemoryMarshal.AsBytes(data.AsSpan()).CopyTo(bytes);
        public static void Get<T>(byte[] bytes, T[] data) where T : struct => bytes.AsSpan(0, Math.Min(bytes.Length, data.Length * Marshal.SizeOf<T>())).CopyTo(MemoryMarshal.AsBytes(data.AsSpan()));
    }

    public class SpriteFont
    {
        internal SpriteFont() { }

        /// <summary>
        /// Every string measures as zero here, unlike XNA, which returns the width and height the
        /// text takes in the font.
        /// </summary>
        public Vector2 MeasureString(string text) => Vector2.Zero;
    }

    public class SpriteBatch
    {
        private bool begun;

        public SpriteBatch(GraphicsDevice graphicsDevice) { }

        public void Begin() => Begin(SpriteBlendMode.AlphaBlend);

        public void Begin(SpriteBlendMode blendMode)
        {
            if (begun)
                throw new InvalidOperationException("Begin cannot be called again until End has been successfully called.");
            begun = true;
        }

        public void End()
        {
            CheckBegun("End");
            begun = false;
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) => CheckBegun("Draw");
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color) => CheckBegun("DrawString");

        private void CheckBegun(string call)
        {
            if (!begun)
                throw new InvalidOperationException("Begin must be called successfully before " + call + " can be called.");
        }
    }

    public class Effect
    {
        internal Effect() { CurrentTechnique = new EffectTechnique(); }

        public EffectCollection<EffectParameter> Parameters { get; } = new EffectCollection<EffectParameter>();
        public EffectCollection<EffectTechnique> Techniques { get; } = new EffectCollection<EffectTechnique>();
        public EffectTechnique CurrentTechnique { get; set; }

        public void Begin() { }
        public void End() { }
        public void CommitChanges() { }
    }

    public class EffectCollection<T> where T : new()
    {
        private readonly Dictionary<string, T> byName = new Dictionary<string, T>();

        /// <summary>
        /// A name that is not there is created here, whereas XNA's effect collections give null for
        /// an unknown name, so a misspelled parameter name raises no error in this stub.
        /// </summary>
        public T this[string name] => byName.TryGetValue(name, out T item) ? item : byName[name] = new T();
    }

    public class EffectParameter
    {
        private List<EffectParameter> elements;

        public EffectCollection<EffectParameter> StructureMembers { get; } = new EffectCollection<EffectParameter>();
        public IList<EffectParameter> Elements => elements ??= new List<EffectParameter> { new EffectParameter() };

        /// <summary>
        /// The value is discarded here; in XNA it is stored in the parameter and used by the shader
        /// when the effect is applied.
        /// </summary>
        public void SetValue<T>(T value) { }
    }

    public class EffectTechnique
    {
        public IList<EffectPass> Passes { get; } = new List<EffectPass> { new EffectPass() };
    }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    // A placeholder model is blank: it has no meshes and no bones.
    public class Model
    {
        internal Model() { }

        public List<ModelMesh> Meshes { get; } = new List<ModelMesh>();
        public List<ModelBone> Bones { get; } = new List<ModelBone>();

        /// <summary>
        /// Leaves the array unchanged here, whereas XNA writes each bone's absolute transform into
        /// it; with no bones in this stub, there is nothing to write anyway.
        /// </summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms) { }
    }

    public class ModelBone
    {
        public int Index { get; }
    }

    public class ModelMesh
    {
        public List<ModelMeshPart> MeshParts { get; } = new List<ModelMeshPart>();
        public ModelBone ParentBone { get; }
        public IndexBuffer IndexBuffer { get; }
        public VertexBuffer VertexBuffer { get; }

        public void Draw() { }
    }

    public class ModelMeshPart
    {
        public Effect Effect { get; set; }
    }
}
