using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Fusion;

//Custom model reader for specialized instanced model format.
//the namespaces for content reader classes must match.
namespace Constrictor {
	public class InstancedModelReader : ContentTypeReader<InstancedModel> {
		protected override InstancedModel Read(ContentReader input, InstancedModel existingInstance) {
			return new InstancedModel(input);
		}
	}
}
