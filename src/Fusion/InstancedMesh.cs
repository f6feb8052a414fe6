/*
 * Draws many copies of one indexed mesh through Core.shineInstanced, sending per-copy world
 * matrices and colors in batches of at most 40. A ReadModel overload or ReadBuffer must run before
 * Draw, because they fill the vertex buffer, counts and stride. ReplicateIndexData then builds an
 * index buffer holding 40 copies of the index list, each shifted by vertexCount, so a batch of n
 * copies is one draw over the first n copies. SetRenderStates binds these buffers at the start of
 * each Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Fusion
{
    public class InstancedMesh
    {
        /// <summary>
        /// Batch size; it fixes the length of the scratch arrays uploaded to the effect and how
        /// many index copies ReplicateIndexData builds.
        /// </summary>
        private const int MaxInstances = 40;
        private const int SizeOfVector4 = 16;
        private const int SizeOfMatrix = 64;
        private int indexCount;
        private int vertexCount;
        private int vertexStride;
        public PrimitiveType primitiveType;
        private VertexDeclaration vertexDeclaration;
        private VertexBuffer vertexBuffer;
        private IndexBuffer indexBuffer;
        /// <summary>
        /// Reused for every batch; only the first instanceCount slots are overwritten, so a short
        /// final batch also uploads leftover entries from the batch before.
        /// </summary>
        private Matrix[] tempMatrices = new Matrix[MaxInstances];
        private Vector4[] tempColors = new Vector4[MaxInstances];
        public InstancedMesh(Model model)
        {
            this.primitiveType = PrimitiveType.TriangleList;
            this.vertexDeclaration = new VertexDeclaration(Core.graphicsDevice, VertexPositionNormalTexture.VertexElements);
            this.ReadModel(model);
        }
        public InstancedMesh(InstancedModel model)
        {
            this.primitiveType = PrimitiveType.TriangleList;
            this.vertexDeclaration = new VertexDeclaration(Core.graphicsDevice, VertexPositionNormalTexture.VertexElements);
            this.ReadModel(model);
        }
        public InstancedMesh()
        {
            this.primitiveType = PrimitiveType.TriangleList;
            this.vertexDeclaration = new VertexDeclaration(Core.graphicsDevice, VertexPositionNormalTexture.VertexElements);
        }
        public void Draw(Matrix[] instanceTransforms, Vector4[] instanceColors)
        {
            this.SetRenderStates();
            Core.shineInstanced.Begin();
            foreach (EffectPass pass in Core.shineInstanced.CurrentTechnique.Passes)
            {
                pass.Begin();
                // Walks the instances in chunks, e.g. 95 transforms give batches of 40, 40 and 15.
                // instanceColors must be at least as long as instanceTransforms or Array.Copy
                // throws.
                for (int i = 0; i < instanceTransforms.Length; i += MaxInstances)
                {
                    int instanceCount = instanceTransforms.Length - i;
                    if (instanceCount > MaxInstances)
                    {
                        instanceCount = MaxInstances;
                    }
                    Array.Copy(instanceTransforms, i, this.tempMatrices, 0, instanceCount);
                    Array.Copy(instanceColors, i, this.tempColors, 0, instanceCount);
                    Core.shineInstanced.Parameters["InstanceTransforms"].SetValue(this.tempMatrices);
                    Core.shineInstanced.Parameters["InstanceColors"].SetValue(this.tempColors);
                    Core.shineInstanced.CommitChanges();
                    // Draws instanceCount copies from the start of the replicated buffer; the
                    // primitive count assumes triangle lists, e.g. 36 cube indices × 15 copies / 3
                    // = 180 triangles.
                    Core.graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, instanceCount * this.vertexCount, 0, instanceCount * this.indexCount / 3);
                }
                pass.End();
            }
            Core.shineInstanced.End();
        }
        private void SetRenderStates()
        {
            Core.graphicsDevice.VertexDeclaration = this.vertexDeclaration;
            Core.graphicsDevice.Vertices[0].SetSource(this.vertexBuffer, 0, this.vertexStride);
            Core.graphicsDevice.Indices = this.indexBuffer;
            Core.shineInstanced.Parameters["VertexCount"].SetValue(this.vertexCount);
        }
        private void ReplicateIndexData(int[] indices)
        {
            // Example: indices {0,1,2} with vertexCount 3 become {0,1,2, 3,4,5, 6,7,8, …} through
            // 40 copies. It reads this.indexCount and this.vertexCount, so callers set both first.
            int[] replicatedIndices = new int[indices.Length * MaxInstances];
            int next = 0;
            for (int i = 0; i < MaxInstances; i++)
            {
                int vertexOffset = i * this.vertexCount;
                for (int j = 0; j < this.indexCount; j++)
                {
                    replicatedIndices[next] = indices[j] + vertexOffset;
                    next++;
                }
            }
            // The previous index buffer is disposed before it is replaced when a model is read
            // again.
            if (this.indexBuffer != null)
            {
                this.indexBuffer.Dispose();
            }
            // Size is in bytes, four per 32-bit index.
            this.indexBuffer = new IndexBuffer(Core.graphicsDevice, 4 * replicatedIndices.Length, BufferUsage.None, IndexElementSize.ThirtyTwoBits);
            this.indexBuffer.SetData<int>(replicatedIndices);
        }
        public void ReadModel(InstancedModel model)
        {
            // Only the first part is used; its vertex buffer and declaration are shared by
            // reference, and its index buffer is read as 32-bit ints.
            InstancedModelPart instancedModelPart = model.modelParts[0];
            this.indexCount = instancedModelPart.indexCount;
            int[] indices = new int[this.indexCount];
            instancedModelPart.indexBuffer.GetData<int>(indices);
            this.vertexCount = instancedModelPart.vertexCount;
            this.vertexStride = instancedModelPart.vertexStride;
            this.vertexDeclaration = instancedModelPart.vertexDeclaration;
            this.vertexBuffer = instancedModelPart.vertexBuffer;
            this.ReplicateIndexData(indices);
        }
        public void ReadModel(Model model)
        {
            // Geometry comes from Mesh's static unit cube: 36 triangle-list indices over 8
            // vertices.
            this.ReadBuffer(Mesh.triCubeIndices, Mesh.cubeVertices);
        }
        public void ReadBuffer(int[] indices, VertexPositionNormalTexture[] vertices)
        {
            this.indexCount = indices.Length;
            this.vertexCount = vertices.Length;
            this.vertexStride = VertexPositionNormalTexture.SizeInBytes;
            // A new GPU vertex buffer of vertexCount × stride bytes is created on every call.
            this.vertexBuffer = new VertexBuffer(Core.graphicsDevice, this.vertexCount * this.vertexStride, BufferUsage.None);
            this.vertexBuffer.SetData<VertexPositionNormalTexture>(vertices);
            this.ReplicateIndexData(indices);
        }
    }
}
