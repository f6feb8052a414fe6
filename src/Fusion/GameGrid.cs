/*
 * Keeps and draws a drifting starfield of instanced cubes and a layered background grid with
 * play-field borders. Initialize must run before Update or any render call, because it allocates
 * both resolve textures, seeds the parallel per-star arrays and builds the three meshes. Update
 * advances the shared gridStep phase and moves every star, rebuilding its world matrix.
 * RenderStars draws the previous frame's star resolve full-screen before the cubes, then resolves
 * back into that texture, so each frame builds on the last. RenderGrid reuses one border mesh for
 * the backdrop, walls, goals and nests by resetting its scale, origin, color and primitive type
 * before each draw.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fusion {
	//A textured background grid.
	public class GameGrid {
		int width;
		int height;
		int cellSize = 16;
		public Vector3 origin;
		public const int StarCount = 1024;
		/// <summary>
		/// Scroll phase kept in [0, 1) by Update and read by RenderGrid to slide the deep grid
		/// layers.
		/// </summary>
		public float gridStep;
		public const float MaxStarPos = 1024;

		public Vector3 starRotation;
		/// <summary>
		/// Parallel arrays of StarCount entries: index i in each refers to the same star.
		/// </summary>
		public Matrix[] starMatrices = new Matrix[StarCount];
		public Vector3[] starPositions = new Vector3[StarCount];
		public Vector4[] starColors = new Vector4[StarCount];
		public Vector3[] starVelocities = new Vector3[StarCount];
		public float[] starScales = new float[StarCount];

		public Mesh gridMesh;
		public Mesh borderMesh;
		public InstancedMesh cubeMesh;
		
		public ResolveTexture2D gridResolve;
		public ResolveTexture2D starResolve;

		/// <summary>
		/// Integer division turns the size into cell counts: 1280 by 720 gives 80 by 45, and any
		/// remainder below 16 is dropped.
		/// </summary>
		public GameGrid(int w, int h) {
			width = w / cellSize;
			height = h / cellSize;
		}

		public void Initialize() {
			gridResolve = new ResolveTexture2D(Core.graphicsDevice, Core.bufferWidth, Core.bufferHeight, 0, Core.bufferFormat);
			starResolve = new ResolveTexture2D(Core.graphicsDevice, Core.bufferWidth, Core.bufferHeight, 0, Core.bufferFormat);
			
			for (int i = 0; i < StarCount; ++i) {
				starPositions[i].X = Common.Random(-1, 1);
				starPositions[i].Y = Common.Random(-1, 1);
				starPositions[i].Z = Common.Random(-1, 1);
				// Each axis starts in [-1, 1] and the whole vector is scaled by one factor, so
				// stars fill a cube rather than a sphere: (0.5, -1, 0.2) times 600 gives (300,
				// -600, 120).
				starPositions[i] = starPositions[i] * Common.Random(0, MaxStarPos);
				
				starVelocities[i].X = Common.Random(-1, 1);
				starVelocities[i].Y = Common.Random(-1, 1);
				starVelocities[i].Z = Common.Random(-1, 1);
				starVelocities[i] = starVelocities[i] * Common.Random(0.2f, 8);
				
				starColors[i].X = Common.Random(0.1f, 0.4f);
				starColors[i].Y = Common.Random(0.0f, 0.2f);
				starColors[i].Z = Common.Random(0.4f, 0.6f);
				starColors[i].W = 1;
			
				// Alpha is fixed at 1; colour and size vary per star.
				starScales[i] = Common.Random(0.4f, 3);
			}
			
			// Random axis whose components become per-frame yaw, pitch and roll rates for the
			// whole field in Update.
			starRotation.X = Common.Random(-1, 1);
			starRotation.Y = Common.Random(-1, 1);
			starRotation.Z = Common.Random(-1, 1);
			
			cubeMesh = new InstancedMesh();
			// One instanced cube serves every star, so RenderStars draws all of them with a single
			// call from starMatrices and starColors.
			cubeMesh.ReadBuffer(Mesh.triCubeIndices, Mesh.cubeVertices);
			cubeMesh.primitiveType = PrimitiveType.TriangleList;

			gridMesh = new Mesh();
			gridMesh.Initialize();
			// The grid spans minus to plus the field half-sizes, so Core.game's field size must be
			// set before Initialize.
			gridMesh.GenerateGrid2D(new Vector2(-Core.game.fieldWidth, -Core.game.fieldHeight), new Vector2(Core.game.fieldWidth, Core.game.fieldHeight), 8, Color.RoyalBlue);
			
			borderMesh = new Mesh();
			borderMesh.Initialize();
			borderMesh.vertices = Mesh.quadVertices;
			// Vertices and indices come from shared Mesh data; the primitive type is chosen before
			// each draw in RenderGrid and the Draw* helpers.
			borderMesh.indices = Mesh.lineQuadIndices;
		}

		//Update a textured background grid.
		public void Update(float period) {
			gridStep += period;
			// Wraps the phase: 0.95 plus a 0.1 period gives 0.05.
			if (gridStep > 1) gridStep -= 1;
			
			float twisterX = Common.Random(-(float)Math.PI, (float)Math.PI) * period;
			float twisterY = Common.Random(-(float)Math.PI, (float)Math.PI) * period;
			// Random twist angles scaled by the frame time; at a period of 1/60 each stays within
			// about ±0.052 radians.
			float twisterZ = Common.Random(-(float)Math.PI, (float)Math.PI) * period;
			
			float rightX = Input.gamePadState1.ThumbSticks.Right.X * period;
			float rightY = Input.gamePadState1.ThumbSticks.Right.Y * period;
			float rightZ = (Input.gamePadState1.Triggers.Right - Input.gamePadState1.Triggers.Left) * period;
			
			// Any nonzero stick or trigger value from the first gamepad replaces all three random
			// twists, with the trigger difference driving the Z twist.
			if (rightX != 0 || rightY != 0 || rightZ != 0) {
				twisterY = rightY;
				twisterX = rightX;
				twisterZ = rightZ;
			}
			// A rotation keeps the vector's length, so the spin axis wanders while its overall
			// rate stays the same.
			starRotation = Vector3.Transform(starRotation, Matrix.CreateFromYawPitchRoll(twisterX, twisterY, twisterZ));
			
			float localPeriod = period * 0.1f;
			for (int i = 0; i < StarCount; ++i) {
				starPositions[i] += starVelocities[i] * period;
				
				// A star past ±MaxStarPos on an axis is mirrored to the opposite side; with its
				// velocity unchanged, X = 1030 moving +X becomes -1030 and drifts back inward, so
				// stars wrap instead of bouncing.
				if (starPositions[i].X > MaxStarPos || starPositions[i].X < -MaxStarPos) starPositions[i].X = starPositions[i].X * -1;
				if (starPositions[i].Y > MaxStarPos || starPositions[i].Y < -MaxStarPos) starPositions[i].Y = starPositions[i].Y * -1;
				if (starPositions[i].Z > MaxStarPos || starPositions[i].Z < -MaxStarPos) starPositions[i].Z = starPositions[i].Z * -1;
				
				// Rotates every star about the origin by a tenth of the starRotation rates,
				// spinning the field as a whole.
				starPositions[i] = Vector3.Transform(starPositions[i], Matrix.CreateFromYawPitchRoll(starRotation.X * localPeriod, starRotation.Y * localPeriod, starRotation.Z * localPeriod));
				// Scale precedes translation, so each cube is sized around its own centre before
				// being placed.
				starMatrices[i] = Matrix.CreateScale(starScales[i]) * Matrix.CreateTranslation(starPositions[i]);
			}
		}
		
		public void RenderStars() {
			Core.EndBatch();

			Core.graphicsDevice.RenderState.DepthBufferEnable = true;
			Core.graphicsDevice.RenderState.DepthBufferFunction = CompareFunction.Less;
			Core.graphicsDevice.RenderState.AlphaBlendEnable = true;
			Core.deviceManager.ApplyChanges();
			// The back buffer starts transparent, then the previous star image is laid down with
			// darkenEffect before new cubes are added.
			Core.graphicsDevice.Clear(Color.TransparentBlack);
			
			Core.darkenEffect.Parameters["scale"].SetValue(0.005f);
			Core.game.bloomer.DrawFullscreenQuad(starResolve, Core.bufferWidth, Core.bufferHeight, Core.darkenEffect);
			
			Core.shineInstanced.CurrentTechnique = Core.shineInstanced.Techniques["Flat"];
			cubeMesh.Draw(starMatrices, starColors);
			
			// Copies the finished image into starResolve, which the next RenderStars call draws
			// first.
			Core.graphicsDevice.ResolveBackBuffer(starResolve);
		}
		
		//Render a textured background grid.
		public void RenderGrid(GameTime time) {
			Core.graphicsDevice.RenderState.DepthBufferEnable = true;
			Core.graphicsDevice.RenderState.DepthBufferFunction = CompareFunction.Less;
			Core.graphicsDevice.RenderState.AlphaBlendEnable = true;
			Core.deviceManager.ApplyChanges();
			
			Core.EndBatch(); // we need a different technique to draw the grid
			Core.shineEffect.CurrentTechnique = Core.shineEffect.Techniques["Flat"];
			Core.shineInstanced.CurrentTechnique = Core.shineInstanced.Techniques["Flat"];
			
			//Draw the background played area.
			borderMesh.origin = Vector3.Zero;
			// Covers the full field, twice each half-size, with a 60% black backdrop quad.
			borderMesh.scale = new Vector3(Core.game.fieldWidth * 2.0f, Core.game.fieldHeight * 2.0f, 1);
			borderMesh.color = new Vector4(0, 0, 0, 0.6f);
			borderMesh.primType = PrimitiveType.TriangleStrip;
			borderMesh.Draw(time);
			
			//Draw the grid.
			gridMesh.origin.Z = 1;
			gridMesh.primType = PrimitiveType.LineList;
			gridMesh.color = new Vector4(0.2f, 0.6f, 1, 1);
			gridMesh.Draw(time);

			//Draw 8 grids deep with dropoff.
			Vector4 deepColor = new Vector4(0.2f, 0.4f , 8, 1);
			for (int i = 0; i < 8; ++i) {
				// Layers sit 4 units apart and gridStep moves each one 4 units over its range, so
				// at wrap layer i lands where layer i+1 was and the scroll looks continuous: with
				// gridStep 0.25, layer 0 is at -1.5 and layer 7 at -29.5.
				gridMesh.origin.Z = -0.5f - (gridStep * 4 + (i * 4));
				// Deeper layers fade: i = 3 with gridStep 0.5 gives 1 - 3.5/16 = 0.78125, and no
				// layer drops below 0.5.
				deepColor.W = 1 - ((i + gridStep) / 16);
				gridMesh.color = deepColor;
				gridMesh.Draw(time);
			}
			
			//Draw walls where the play area vs. off area is.
			borderMesh.primType = PrimitiveType.LineStrip;
			borderMesh.scale.X = Core.game.fieldWidth * 2.0f;
			borderMesh.scale.Y = Core.game.fieldHeight * 2.0f;
			// The origin must be reset because DrawGoals and DrawNests leave it at a goal or nest
			// position.
			borderMesh.origin = Vector3.Zero;
			borderMesh.origin.Z = 2;
			borderMesh.color = new Vector4(0.6f, 0.6f, 1, 1);
			borderMesh.Draw(time);
			
			//In square mode, also draw the walls 8 and 12 units deep.
			if (!Core.game.donutWorld) {
				borderMesh.color = new Vector4(0.6f, 0.2f, 0.8f, 1);
				borderMesh.origin.Z = 8;
				borderMesh.Draw(time);
				borderMesh.origin.Z = 12;
				borderMesh.Draw(time);
			}
			
			//Game mode specific drawing.
			switch (Core.game.mode) {
				case GameMode.Sport:
					DrawGoals(time);
					break;
				case GameMode.Hoard:
					DrawNests(time);
					break;
			}
		}
		
		public void DrawGoals(GameTime time) {
			//Draw the team 1 goal.
			borderMesh.scale = new Vector3(32, 200, 1);
			borderMesh.primType = PrimitiveType.TriangleStrip;
			borderMesh.color = new Vector4(0, 0, 0, 0.5f);
			borderMesh.origin = new Vector3(-Core.game.fieldWidth + 40, 0, 1);
			borderMesh.Draw(time);

			borderMesh.primType = PrimitiveType.LineStrip;
			borderMesh.color = Vector4.One;
			borderMesh.origin.Z = 2;
			borderMesh.Draw(time);

			borderMesh.color = new Vector4(1, 0.8f, 0.4f, 1);
			borderMesh.origin.Z = 8;
			borderMesh.Draw(time);
			borderMesh.origin.Z = 12;
			borderMesh.Draw(time);

			//Draw the team 2 goal.
			borderMesh.primType = PrimitiveType.TriangleStrip;
			borderMesh.color = new Vector4(0, 0, 0, 0.5f);
			// Mirrors the first goal 40 units in from the right edge with a different outline
			// colour.
			borderMesh.origin = new Vector3(Core.game.fieldWidth - 40, 0, 1);
			borderMesh.Draw(time);

			borderMesh.primType = PrimitiveType.LineStrip;
			borderMesh.color = Vector4.One;
			borderMesh.origin.Z = 2;
			borderMesh.Draw(time);

			borderMesh.color = new Vector4(0.8f, 0.4f, 1, 1);
			borderMesh.origin.Z = 8;
			borderMesh.Draw(time);
			borderMesh.origin.Z = 12;
			borderMesh.Draw(time);
		}
		
		public void DrawNests(GameTime time) {
			//Draw the four possible player nests conditionally.
			if (Core.game.players[0] != null) {
				borderMesh.origin = new Vector3(-Core.game.fieldWidth + 40, Core.game.fieldHeight - 40, 0.5f);
				borderMesh.scale = new Vector3(64, 64, 1);
				
				borderMesh.primType = PrimitiveType.TriangleStrip;
				borderMesh.origin.Z = 1.0f;
				borderMesh.color = new Vector4(0, 0, 0, 0.5f);
				borderMesh.Draw(time);
				
				borderMesh.color = new Vector4(0.2f, 0.8f, 0.2f, 1);
				borderMesh.primType = PrimitiveType.LineStrip;
				borderMesh.origin.Z = 2;
				borderMesh.Draw(time);
				borderMesh.origin.Z = 8;
				borderMesh.Draw(time);
				borderMesh.origin.Z = 12;
				borderMesh.Draw(time);
			}
			// Slot 1 uses the corner at positive X and positive Y.
			if (Core.game.players[1] != null) {
				borderMesh.origin = new Vector3(Core.game.fieldWidth - 40, Core.game.fieldHeight - 40, 0.5f);
				borderMesh.scale = new Vector3(64, 64, 1);
				
				borderMesh.primType = PrimitiveType.TriangleStrip;
				borderMesh.origin.Z = 1.0f;
				borderMesh.color = new Vector4(0, 0, 0, 0.5f);
				borderMesh.Draw(time);
				
				borderMesh.color = new Vector4(0.6f, 0.2f, 0.8f, 1);
				borderMesh.primType = PrimitiveType.LineStrip;
				borderMesh.origin.Z = 2;
				borderMesh.Draw(time);
				borderMesh.origin.Z = 8;
				borderMesh.Draw(time);
				borderMesh.origin.Z = 12;
				borderMesh.Draw(time);
			}
			// Slot 2 uses the corner at negative X and negative Y.
			if (Core.game.players[2] != null) {
				borderMesh.origin = new Vector3(-Core.game.fieldWidth + 40, -Core.game.fieldHeight + 40, 0.5f);
				borderMesh.scale = new Vector3(64, 64, 1);
				
				borderMesh.primType = PrimitiveType.TriangleStrip;
				borderMesh.origin.Z = 1.0f;
				borderMesh.color = new Vector4(0, 0, 0, 0.5f);
				borderMesh.Draw(time);
				
				borderMesh.color = new Vector4(0.8f, 0.3f, 0.1f, 1);
				borderMesh.primType = PrimitiveType.LineStrip;
				borderMesh.origin.Z = 2;
				borderMesh.Draw(time);
				borderMesh.origin.Z = 8;
				borderMesh.Draw(time);
				borderMesh.origin.Z = 12;
				borderMesh.Draw(time);
			}
			// Slot 3 uses the corner at positive X and negative Y, completing the four corners.
			if (Core.game.players[3] != null) {
				borderMesh.origin = new Vector3(Core.game.fieldWidth - 40, -Core.game.fieldHeight + 40, 0.5f);
				borderMesh.scale = new Vector3(64, 64, 1);
				
				borderMesh.primType = PrimitiveType.TriangleStrip;
				borderMesh.origin.Z = 1.0f;
				borderMesh.color = new Vector4(0, 0, 0, 0.5f);
				borderMesh.Draw(time);
				
				borderMesh.color = new Vector4(0.8f, 0.8f, 0.2f, 1);
				borderMesh.primType = PrimitiveType.LineStrip;
				borderMesh.origin.Z = 2;
				borderMesh.Draw(time);
				borderMesh.origin.Z = 8;
				borderMesh.Draw(time);
				borderMesh.origin.Z = 12;
				borderMesh.Draw(time);
			}
		}
	}
}
