/*
 * Polls the keyboard and player one's pad once per call and advances all four rumblers by the
 * elapsed seconds. KeyDown answers from the state saved by the last Update, so Update must run
 * each frame before any key is queried. HardVibe and FastVibe pass the request to the rumbler of
 * the given player.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
namespace Fusion
{
    public static class Input
    {
        public static KeyboardState keyboardState;
        public static GamePadState gamePadState1;
        public static Rumbler[] rumblers = new Rumbler[]
        {
            new Rumbler(PlayerIndex.One),
            new Rumbler(PlayerIndex.Two),
            new Rumbler(PlayerIndex.Three),
            new Rumbler(PlayerIndex.Four)
        };
        public static void Update(float period)
        {
            keyboardState = Keyboard.GetState();
            gamePadState1 = GamePad.GetState(PlayerIndex.One);
            foreach (Rumbler rumbler in rumblers)
            {
                rumbler.Update(period);
            }
        }
        public static bool KeyDown(Keys key)
        {
            return keyboardState.IsKeyDown(key);
        }
        public static void HardVibe(PlayerIndex index, float power, float time, bool decay)
        {
            // PlayerIndex.One to Four cast to 0 to 3, the order of the rumblers array.
            rumblers[(int)index].HardVibe(power, time, decay);
        }
        public static void FastVibe(PlayerIndex index, float power, float time, bool decay)
        {
            rumblers[(int)index].FastVibe(power, time, decay);
        }
    }
}
