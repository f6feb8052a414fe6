/*
 * A drawable Entity that keeps its own vertex and index arrays and draws them with
 * Core.shineEffect as user primitives, without GPU buffers. Draw renders one copy placed by the
 * entity's scale, Z angle and origin. DrawBatched renders the same geometry once per supplied
 * matrix, setting the camera matrices and technique first. Geometry comes from SetMesh,
 * GenerateGrid2D or the static quad and cube tables, which InstancedMesh also reads. NumPrims
 * turns an index count into the primitive count both draw methods pass to the device.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Fusion
{
    public class Mesh : Entity
    {
        /// <summary>
        /// Shared by every Mesh; the first constructor call creates it, so Core.graphicsDevice must
        /// exist by then.
        /// </summary>
        public static VertexDeclaration vertexDeclaration;
        /// <summary>
        /// Corner texture coordinates, with V growing downward.
        /// </summary>
        public static Vector2 TL = new Vector2(0f, 0f);
        public static Vector2 TR = new Vector2(1f, 0f);
        public static Vector2 BL = new Vector2(0f, 1f);
        public static Vector2 BR = new Vector2(1f, 1f);
        /// <summary>
        /// A unit square centred on the origin in the XY plane, in TL, TR, BL, BR order.
        /// </summary>
        public static VertexPositionNormalTexture[] quadVertices = new VertexPositionNormalTexture[]
        {
            new VertexPositionNormalTexture(new Vector3(-0.5f, 0.5f, 0f), Vector3.Up, Mesh.TL),
            new VertexPositionNormalTexture(new Vector3(0.5f, 0.5f, 0f), Vector3.Up, Mesh.TR),
            new VertexPositionNormalTexture(new Vector3(-0.5f, -0.5f, 0f), Vector3.Up, Mesh.BL),
            new VertexPositionNormalTexture(new Vector3(0.5f, -0.5f, 0f), Vector3.Up, Mesh.BR)
        };
        /// <summary>
        /// Corners of a unit cube centred on the origin: 0–3 at z = 0.5 and 4–7 at z = -0.5, each
        /// ring ordered TL, TR, BR, BL; every normal is Up.
        /// </summary>
        public static VertexPositionNormalTexture[] cubeVertices = new VertexPositionNormalTexture[]
        {
            new VertexPositionNormalTexture(new Vector3(-0.5f, 0.5f, 0.5f), Vector3.Up, Mesh.TL),
            new VertexPositionNormalTexture(new Vector3(0.5f, 0.5f, 0.5f), Vector3.Up, Mesh.TR),
            new VertexPositionNormalTexture(new Vector3(0.5f, -0.5f, 0.5f), Vector3.Up, Mesh.BR),
            new VertexPositionNormalTexture(new Vector3(-0.5f, -0.5f, 0.5f), Vector3.Up, Mesh.BL),
            new VertexPositionNormalTexture(new Vector3(-0.5f, 0.5f, -0.5f), Vector3.Up, Mesh.TL),
            new VertexPositionNormalTexture(new Vector3(0.5f, 0.5f, -0.5f), Vector3.Up, Mesh.TR),
            new VertexPositionNormalTexture(new Vector3(0.5f, -0.5f, -0.5f), Vector3.Up, Mesh.BR),
            new VertexPositionNormalTexture(new Vector3(-0.5f, -0.5f, -0.5f), Vector3.Up, Mesh.BL)
        };
        /// <summary>
        /// Drawn as a TriangleStrip these give triangles 0-1-2 and 1-2-3, since NumPrims = (4 - 2)
        /// / 1 = 2.
        /// </summary>
        public static int[] triQuadIndices = new int[]
        {
            0,
            1,
            2,
            3
        };
        /// <summary>
        /// As a LineStrip this traces the quad outline TL, TR, BR, BL and back to TL: (5 - 1) / 1 =
        /// 4 segments.
        /// </summary>
        public static int[] lineQuadIndices = new int[]
        {
            0,
            1,
            3,
            2,
            0
        };
        /// <summary>
        /// Twelve triangles in list form, two per cube face (36 / 3 = 12).
        /// </summary>
        public static int[] triCubeIndices = new int[]
        {
            0,
            1,
            2,
            0,
            2,
            3,
            0,
            3,
            4,
            4,
            3,
            7,
            3,
            2,
            7,
            7,
            2,
            6,
            2,
            1,
            6,
            6,
            1,
            5,
            1,
            0,
            5,
            0,
            4,
            5,
            6,
            5,
            4,
            7,
            6,
            4
        };
        public VertexPositionNormalTexture[] vertices;
        public int[] indices;
        public PrimitiveType primType;
        public string technique;
        public Vector4 color;
        public Matrix world;
        public Mesh()
        {
            this.primType = PrimitiveType.LineStrip;
            this.color = new Vector4(1f, 1f, 1f, 0f);
            this.technique = "Basic";
            if (Mesh.vertexDeclaration == null)
            {
                Mesh.vertexDeclaration = new VertexDeclaration(Core.graphicsDevice, VertexPositionNormalTexture.VertexElements);
            }
        }
        public override void Draw(GameTime time)
        {
            // indices must be assigned first; an empty array skips drawing without touching the
            // effect.
            if (this.indices.Length > 0)
            {
                Core.graphicsDevice.VertexDeclaration = Mesh.vertexDeclaration;
                // XNA multiplies row vectors, so scale applies first, then Z rotation, then
                // translation. With scale (2,2,1), angle π/2 and origin (5,0,0), vertex (0.5,0,0)
                // becomes (1,0,0), then (0,1,0), then (5,1,0). View, Projection and technique are
                // not set here and keep whatever shineEffect last held.
                Core.shineEffect.Parameters["World"].SetValue(Matrix.CreateScale(this.scale) * Matrix.CreateRotationZ(this.angle) * Matrix.CreateTranslation(this.origin));
                Core.shineEffect.Parameters["Color"].SetValue(this.color);
                Core.shineEffect.Begin();
                using (IEnumerator<EffectPass> enumerator = Core.shineEffect.CurrentTechnique.Passes.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        EffectPass pass = enumerator.Current;
                        pass.Begin();
                        Core.graphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(this.primType, this.vertices, 0, this.vertices.Length, this.indices, 0, Mesh.NumPrims(this.primType, this.indices.Length));
                        pass.End();
                    }
                }
                Core.shineEffect.End();
            }
        }
        public void DrawBatched(Matrix[] transforms, Vector4[] colors)
        {
            if (this.indices.Length > 0)
            {
                Core.graphicsDevice.VertexDeclaration = Mesh.vertexDeclaration;
                EffectParameter worldParameter = Core.shineEffect.Parameters["World"];
                EffectParameter colorParameter = Core.shineEffect.Parameters["Color"];
                Core.shineEffect.Parameters["View"].SetValue(ConstrictorGame.instance.gameCam.view);
                Core.shineEffect.Parameters["Projection"].SetValue(ConstrictorGame.instance.gameCam.projection);
                // The shared effect keeps this technique for later Draw calls too.
                Core.shineEffect.CurrentTechnique = Core.shineEffect.Techniques[this.technique];
                Core.shineEffect.Begin();
                using (IEnumerator<EffectPass> enumerator = Core.shineEffect.CurrentTechnique.Passes.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        EffectPass pass = enumerator.Current;
                        pass.Begin();
                        for (int i = 0; i < transforms.Length; i++)
                        {
                            worldParameter.SetValue(transforms[i]);
                            // If colors is shorter than transforms, the remaining copies reuse the
                            // last color set; an empty colors array leaves Color at its previous
                            // value.
                            if (i < colors.Length)
                            {
                                colorParameter.SetValue(colors[i]);
                            }
                            // Parameter changes made inside an active pass reach the device only
                            // after CommitChanges.
                            Core.shineEffect.CommitChanges();
                            Core.graphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(this.primType, this.vertices, 0, this.vertices.Length, this.indices, 0, Mesh.NumPrims(this.primType, this.indices.Length));
                        }
                        pass.End();
                    }
                }
                Core.shineEffect.End();
            }
        }
        public void SetMesh(int[] indexData, VertexPositionNormalTexture[] vertexData)
        {
            // Keeps the caller's arrays by reference, so later edits to them show up in the next
            // draw.
            this.indices = indexData;
            this.vertices = vertexData;
        }
        public void SetMesh(Model model)
        {
            // Reads the first mesh's whole index and vertex buffers, assuming 32-bit indices and
            // the VertexPositionNormalTexture layout; e.g. 480 index bytes give 120 indices.
            this.indices = new int[model.Meshes[0].IndexBuffer.SizeInBytes / 4];
            this.vertices = new VertexPositionNormalTexture[model.Meshes[0].VertexBuffer.SizeInBytes / VertexPositionNormalTexture.SizeInBytes];
            model.Meshes[0].IndexBuffer.GetData<int>(this.indices);
            model.Meshes[0].VertexBuffer.GetData<VertexPositionNormalTexture>(this.vertices);
        }
        /// <summary>
        /// Vertices each further primitive consumes: 2 for line lists, 3 for triangle lists, and 1
        /// for strips, fans, points and any other type.
        /// </summary>
        public static int VertsPerPrim(PrimitiveType type)
        {
            int result;
            if (type == PrimitiveType.LineList)
            {
                result = 2;
            }
            else
            {
                if (type == PrimitiveType.LineStrip)
                {
                    result = 1;
                }
                else
                {
                    if (type == PrimitiveType.PointList)
                    {
                        result = 1;
                    }
                    else
                    {
                        if (type == PrimitiveType.TriangleFan)
                        {
                            result = 1;
                        }
                        else
                        {
                            if (type == PrimitiveType.TriangleList)
                            {
                                result = 3;
                            }
                            else
                            {
                                if (type == PrimitiveType.TriangleStrip)
                                {
                                    result = 1;
                                }
                                else
                                {
                                    result = 1;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
        public static int NumPrims(PrimitiveType type, int verts)
        {
            // Strips and fans need extra vertices before the first primitive: 1 for a line strip,
            // 2 for triangle strips and fans. Integer division drops a trailing partial primitive,
            // e.g. a TriangleList with 5 indices gives 1.
            int leadingVerts = 0;
            if (type == PrimitiveType.LineStrip)
            {
                leadingVerts = 1;
            }
            else
            {
                if (type == PrimitiveType.TriangleFan || type == PrimitiveType.TriangleStrip)
                {
                    leadingVerts = 2;
                }
            }
            return (verts - leadingVerts) / Mesh.VertsPerPrim(type);
        }
        /// <summary>
        /// Builds a one-color line-list grid in the z = 0 plane. It expects br greater than tl on
        /// both axes, since each loop runs (int)(span / cellsize) + 1 times.
        /// </summary>
        public void GenerateGrid2D(Vector2 tl, Vector2 br, float cellsize, Color color)
        {
            List<VertexPositionNormalTexture> vertexList = new List<VertexPositionNormalTexture>();
            List<int> indexList = new List<int>();
            this.primType = PrimitiveType.LineList;
            this.color = color.ToVector4();
            int nextIndex = 0;
            // Lines step from tl, so a partial last cell gets no closing line. E.g. tl (0,0), br
            // (10,4) and cellsize 3 give x = 0,3,6,9 and y = 0,3: 6 lines, 12 vertices.
            for (int i = 0; i <= (int)((br.X - tl.X) / cellsize); i++)
            {
                vertexList.Add(new VertexPositionNormalTexture(new Vector3(tl.X + i * cellsize, tl.Y, 0f), Vector3.Up, default(Vector2)));
                vertexList.Add(new VertexPositionNormalTexture(new Vector3(tl.X + i * cellsize, br.Y, 0f), Vector3.Up, default(Vector2)));
                // Indices just count up, because each line owns its own two endpoints.
                indexList.Add(nextIndex++);
                indexList.Add(nextIndex++);
            }
            for (int j = 0; j <= (int)((br.Y - tl.Y) / cellsize); j++)
            {
                vertexList.Add(new VertexPositionNormalTexture(new Vector3(tl.X, tl.Y + j * cellsize, 0f), Vector3.Up, default(Vector2)));
                vertexList.Add(new VertexPositionNormalTexture(new Vector3(br.X, tl.Y + j * cellsize, 0f), Vector3.Up, default(Vector2)));
                indexList.Add(nextIndex++);
                indexList.Add(nextIndex++);
            }
            this.vertices = vertexList.ToArray();
            this.indices = indexList.ToArray();
        }
    }
}
