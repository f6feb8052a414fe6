using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace Fusion
{
    /// <summary>
    /// One part of an instanced model: its index and vertex data.
    /// </summary>
    public class InstancedModelPart
    {
        public int indexCount;
        public IndexBuffer indexBuffer;

        public int vertexCount;
        public int vertexStride;
        public VertexDeclaration vertexDeclaration;
        public VertexBuffer vertexBuffer;

        private InstancedMesh mesh;


        /// <summary>
        /// Reads one part from the .xnb format: the index count and the indices,
        /// then the vertex count and the vertices (position, normal, texture coordinate).
        /// </summary>
        internal InstancedModelPart(ContentReader input, GraphicsDevice graphicsDevice)
        {
            indexCount = input.ReadInt32();
            int[] indices = new int[indexCount];
            for (int i = 0; i < indexCount; i++)
            {
                indices[i] = input.ReadInt32();
            }
            // 4 bytes per index, matching ThirtyTwoBits.
            indexBuffer = new IndexBuffer(graphicsDevice, 4 * indexCount, BufferUsage.None, IndexElementSize.ThirtyTwoBits);
            indexBuffer.SetData<int>(indices);

            vertexCount = input.ReadInt32();
            // Stride is fixed to the VertexPositionNormalTexture layout, so the content must be
            // written in that layout.
            vertexStride = VertexPositionNormalTexture.SizeInBytes;
            vertexDeclaration = new VertexDeclaration(graphicsDevice, VertexPositionNormalTexture.VertexElements);
            vertexBuffer = new VertexBuffer(graphicsDevice, vertexCount * vertexStride, BufferUsage.None);
            // Raw vertex bytes. For example, 24 vertices at 32 bytes each read 768 bytes.
            vertexBuffer.SetData<byte>(input.ReadBytes(vertexCount * vertexStride));
        }


        /// <summary>
        /// Prepares the instanced mesh that draws this part.
        /// </summary>
        public void Initialize()
        {
            // Reads the data back from the buffers the constructor filled. Draw needs this to have
            // run first, or mesh is null.
            int[] indices = new int[indexCount];
            indexBuffer.GetData<int>(indices);

            VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[vertexCount];
            vertexBuffer.GetData<VertexPositionNormalTexture>(vertices);

            mesh = new InstancedMesh();
            mesh.ReadBuffer(indices, vertices);
        }


        /// <summary>
        /// Draws all instances of this part, in batches of as many as the shader takes.
        /// The instanced mesh draws through Core.shineInstanced, the effect that InstancedModel hands in.
        /// </summary>
        public void Draw(Matrix[] instanceTransforms, Vector4[] instanceColors, Effect effect)
        {
            mesh.Draw(instanceTransforms, instanceColors);
        }
    }
}
