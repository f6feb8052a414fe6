// Stands in for Microsoft XNA Framework 3.1, which runs only on Windows with DirectX and which no registry
// serves: gamer services, a sign-in service that is not rebuilt here. Nobody is signed in, and the storage
// device selector completes at once with a connected device.
using System;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        public string Gamertag { get; protected set; }
    }

    public class SignedInGamer : Gamer
    {
        private SignedInGamer() { }
    }

    public class SignedInGamerCollection
    {
        internal SignedInGamerCollection() { }

        public SignedInGamer this[PlayerIndex index] => null;
    }

    public static class Guide
    {
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            Task<StorageDevice> selection = Task.FromResult(new StorageDevice());
            callback?.Invoke(selection);
            return selection;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result) => ((Task<StorageDevice>)result).Result;
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }
}
