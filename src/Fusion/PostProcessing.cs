using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Fusion
{
    /// <summary>
    /// Bloom: copy the back buffer, keep the bright parts, blur them horizontally then vertically,
    /// and add the result back over the scene.
    /// </summary>
    public class PostProcessing : DrawableGameComponent
    {
        public BloomSettings bloomSettings;

        #region Fields

        // Shaders that make up the bloom effect.
        Effect brightExtract;
        Effect bloomCombine;
        Effect gaussianBlur;

        ResolveTexture2D resolveTexture;
        RenderTarget2D renderTarget1;
        RenderTarget2D renderTarget2;

        #endregion

        #region Initialization


        /// <summary>
        /// Creates the post-processing component with its bloom settings.
        /// </summary>
        public PostProcessing(Game game)
            : base(game)
        {
            // bloomSettings is a struct field, so these assignments change the field in place.
            // After LoadContent, only BloomThreshold and BlurAmount are re-read each frame; the
            // intensity and saturation values reach the effect only in LoadContent.
            bloomSettings.BlurAmount = 4f;
            bloomSettings.BloomIntensity = 2f;
            bloomSettings.BloomSaturation = 2f;
            bloomSettings.BloomThreshold = 0.25f;
            bloomSettings.BaseIntensity = 1f;
            bloomSettings.BaseSaturation = 1f;
        }


        /// <summary>
        /// Loads graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            gaussianBlur = Game.Content.Load<Effect>("Content/Effects/GaussianBlur");
            brightExtract = Game.Content.Load<Effect>("Content/Effects/BrightExtract");
            bloomCombine = Game.Content.Load<Effect>("Content/Effects/BloomCombine");
            // Setup the bloom effect.
            bloomCombine.Parameters["BloomIntensity"].SetValue(bloomSettings.BloomIntensity);
            bloomCombine.Parameters["BaseIntensity"].SetValue(bloomSettings.BaseIntensity);
            bloomCombine.Parameters["BloomSaturation"].SetValue(bloomSettings.BloomSaturation);
            bloomCombine.Parameters["BaseSaturation"].SetValue(bloomSettings.BaseSaturation);
            brightExtract.Parameters["BrightThreshold"].SetValue(bloomSettings.BloomThreshold);

            // Every target takes Core's buffer size and format. ResolveBackBuffer requires the
            // resolve texture to match the back buffer.
            resolveTexture = new ResolveTexture2D(GraphicsDevice, Core.bufferWidth, Core.bufferHeight, 1, Core.bufferFormat);
            renderTarget1 = new RenderTarget2D(GraphicsDevice, Core.bufferWidth, Core.bufferHeight, 0, Core.bufferFormat);
            renderTarget2 = new RenderTarget2D(GraphicsDevice, Core.bufferWidth, Core.bufferHeight, 0, Core.bufferFormat);
        }


        protected override void UnloadContent()
        {
            resolveTexture.Dispose();

            if (renderTarget1 != null)
                renderTarget1.Dispose();

            if (renderTarget2 != null)
                renderTarget2.Dispose();
        }


        #endregion

        /// <summary>
        /// The back buffer must be resolved before any render target is set. Setting target 0 back
        /// to null makes each target's texture readable. The blur ping-pongs from renderTarget1 to
        /// renderTarget2 and back, so the final blurred image ends in renderTarget1.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.ResolveBackBuffer(resolveTexture);
            
            brightExtract.Parameters["BrightThreshold"].SetValue(bloomSettings.BloomThreshold);
            GraphicsDevice.SetRenderTarget(0, renderTarget1);
            DrawFullscreen(resolveTexture, brightExtract);

            Core.graphicsDevice.SetRenderTarget(0, null);
            // Offsets are in texture coordinates, so one texel is 1 / width. A width of 1280 gives
            // 0.00078125.
            SetBlurParameters(1.0f / renderTarget1.Width, 0);   // Horizontal
            DrawFullscreen(renderTarget1.GetTexture(), gaussianBlur, renderTarget2);
            SetBlurParameters(0, 1.0f / renderTarget2.Height);   // Vertical
            DrawFullscreen(renderTarget2.GetTexture(), gaussianBlur, renderTarget1);

            // Combine the blurred bloom with the scene.
            Core.graphicsDevice.Textures[1] = resolveTexture;
            DrawFullscreen(renderTarget1.GetTexture(), bloomCombine);
        }

        /// <summary>
        /// Allocates a render target matching the source's size and format on every call; the
        /// returned texture belongs to that target.
        /// </summary>
        private Texture2D GaussianBlur(Texture2D source)
        {
            RenderTarget2D renderTarget = new RenderTarget2D(Core.graphicsDevice, source.Width,
                source.Height, 1, source.Format);

            Core.graphicsDevice.SetRenderTarget(0, renderTarget);
            SetBlurParameters(1.0f / source.Width, 1.0f);   // Horizontal
            DrawFullscreen(source, gaussianBlur, renderTarget);

            GraphicsDevice.SetRenderTarget(0, null);
            SetBlurParameters(0.0f, 1.0f / source.Height);   // Vertical
            DrawFullscreen(renderTarget.GetTexture(), gaussianBlur, renderTarget);

            GraphicsDevice.SetRenderTarget(0, null);
            return renderTarget.GetTexture();
        }

        /// <summary>
        /// The tap count comes from the shader's SampleWeights array length and must be odd: one
        /// centre tap plus pairs. With 15 taps, 7 pairs fill slots 1-14; an even count would write
        /// one slot past the array.
        /// </summary>
        private void SetBlurParameters(float dx, float dy)
        {
            EffectParameter weightsParameter = gaussianBlur.Parameters["SampleWeights"];
            EffectParameter offsetsParameter = gaussianBlur.Parameters["SampleOffsets"];

            // Look up how many samples our gaussian blur effect supports.
            int sampleCount = weightsParameter.Elements.Count;

            // Create temporary arrays for computing our filter settings.
            float[] sampleWeights = new float[sampleCount];
            Vector2[] sampleOffsets = new Vector2[sampleCount];

            // The first sample always has a zero offset.
            sampleWeights[0] = ComputeGaussian(0, bloomSettings.BlurAmount);
            sampleOffsets[0] = new Vector2(0);

            // Maintain a sum of all the weighting values.
            float totalWeights = sampleWeights[0];

            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the center.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // Store weights for the positive and negative taps.
                float weight = ComputeGaussian(i + 1, bloomSettings.BlurAmount);

                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                totalWeights += weight * 2;

                // To get the maximum amount of blurring from a limited number of
                // pixel shader samples, we take advantage of the bilinear filtering
                // hardware inside the texture fetch unit. If we position our texture
                // coordinates exactly halfway between two texels, the filtering unit
                // will average them for us, giving two samples for the price of one.
                // This allows us to step in units of two texels per sample, rather
                // than just one at a time. The 1.5 offset kicks things off by
                // positioning us nicely in between two texels.
                float sampleOffset = i * 2 + 1.5f;

                Vector2 delta = new Vector2(dx, dy) * sampleOffset;

                // Store texture coordinate offsets for the positive and negative taps.
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                // Once the weights sum to one, the blur neither brightens nor darkens the image.
                sampleWeights[i] /= totalWeights;
            }

            // Tell the effect about our new filter settings.
            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }

        /// <summary>
        /// The leading factor cancels out in the normalisation above, so only the exponent shapes
        /// the kernel. With blurAmount 4, n = 1 gives exp(-1/32) ≈ 0.97 and n = 7 gives exp(-49/32)
        /// ≈ 0.22.
        /// </summary>
        private float ComputeGaussian(float n, float blurAmount)
        {
            return (float)
                ((1.0 / Math.Sqrt(2 * Math.PI * blurAmount)) *
                Math.Exp(-(n * n) / (2 * blurAmount * blurAmount)));
        }


        /// <summary>
        /// Helper for drawing a texture into the current rendertarget,
        /// using a custom shader to apply postprocessing effects.
        /// </summary>
        public void DrawFullscreen(Texture2D texture, Effect effect)
        {
            // Draws into whatever render target is current, at Core's buffer size.
            DrawFullscreenQuad(texture, Core.bufferWidth, Core.bufferHeight, effect);
        }

        /// <summary>
        /// Draws a texture over width x height of the current rendertarget, through an effect.
        /// </summary>
        public void DrawFullscreenQuad(Texture2D texture, int width, int height, Effect effect)
        {
            // Core.EndBatch runs before pass.End so the queued sprite is submitted while the
            // pass's shader is active.
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                
                Core.spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);

                Core.EndBatch();
                pass.End();
            }
            effect.End();
        }

        /// <summary>
        /// With a target, this binds it, draws at the target's size, and unbinds it afterwards so
        /// its texture can be read. With null, it draws to the current target at buffer size.
        /// </summary>
        public static void DrawFullscreen(Texture2D texture, Effect effect, RenderTarget renderTarget)
        {
            int width = Core.bufferWidth;
            int height = Core.bufferHeight;
            if (renderTarget != null)
            {
                Core.graphicsDevice.SetRenderTarget(0, renderTarget as RenderTarget2D);
                width = renderTarget.Width;
                height = renderTarget.Height;
            }

            Core.graphicsDevice.Textures[0] = texture;
            
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();

                Core.spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);

                Core.EndBatch();
                pass.End();
            }
            effect.End();

            if (renderTarget != null)
                Core.graphicsDevice.SetRenderTarget(0, null);
        }

        public struct BloomSettings
        {
            public string Name;

            public float BlurAmount;
            public float BloomIntensity;
            public float BloomSaturation;
            public float BloomThreshold;

            public float BaseIntensity;
            public float BaseSaturation;
        };


    }
}
