using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Fusion
{
    /// <summary>
    /// Draws a model using hardware instancing.
    /// </summary>
    public class InstancedModel
    {
        private GraphicsDevice graphicsDevice;

        public List<InstancedModelPart> modelParts = new List<InstancedModelPart>();


        /// <summary>
        /// Reads an instancing model from the .xnb format.
        /// </summary>
        internal InstancedModel(ContentReader input)
        {
            graphicsDevice = GetGraphicsDevice(input);

            // The part count precedes the part data, and parts are read in stored order; a count
            // of zero gives a model with no parts.
            int modelPartCount = input.ReadInt32();

            for (int i = 0; i < modelPartCount; i++)
            {
                modelParts.Add(new InstancedModelPart(input, graphicsDevice));
            }

            // Every part is read from the stream before any part is initialized, so initialization
            // never interleaves with reading.
            foreach (InstancedModelPart part in modelParts)
            {
                part.Initialize();
            }
        }


        /// <summary>
        /// Gets the graphics device that will be used to allocate our resources.
        /// </summary>
        static GraphicsDevice GetGraphicsDevice(ContentReader input)
        {
            IServiceProvider serviceProvider = input.ContentManager.ServiceProvider;

            IGraphicsDeviceService service = (IGraphicsDeviceService)serviceProvider.GetService(typeof(IGraphicsDeviceService));

            return service.GraphicsDevice;
        }


        /// <summary>
        /// Draws all instances of this model.
        /// </summary>
        public void DrawInstances(Matrix[] instanceTransforms, Vector4[] instanceColors)
        {
            // An empty transform array draws nothing, so no part is asked to draw zero instances.
            if (instanceTransforms.Length == 0)
                return;

            foreach (InstancedModelPart part in modelParts)
            {
                part.Draw(instanceTransforms, instanceColors, Core.shineInstanced);
            }
        }
    }
}
