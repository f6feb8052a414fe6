// Stands in for Microsoft XNA Framework 3.1, which runs only on Windows with DirectX and which no registry
// serves: sound and music, which are silent here. The game always has control of the music.
namespace Microsoft.Xna.Framework.Audio
{
    public class SoundEffect
    {
        internal SoundEffect() { }

        public bool Play() => true;
        public SoundEffectInstance Play(float volume, float pitch, float pan, bool loop) => new SoundEffectInstance();
    }

    public class SoundEffectInstance
    {
        internal SoundEffectInstance() { }

        public void Stop(bool immediate) { }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public static class MediaPlayer
    {
        public static bool GameHasControl => true;
    }
}
