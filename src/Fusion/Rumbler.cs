/*
 * Drives one player's two gamepad vibration motors. HardVibe and FastVibe request a power and
 * duration per motor. Update, called each frame with the elapsed time, counts the durations down,
 * optionally decays power, and sends both levels to GamePad.SetVibration.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
namespace Fusion
{
    public class Rumbler
    {
        private PlayerIndex index;
        public float hardPower;
        public float hardTime;
        public bool hardDecay;
        public float fastPower;
        public float fastTime;
        public bool fastDecay;
        public Rumbler(PlayerIndex Index)
        {
            this.index = Index;
        }
        public void Update(float period)
        {
            this.hardTime -= period;
            if (this.hardDecay)
            {
                this.hardPower = Common.Step(this.hardPower, 0f, period);
            }
            // Expiry resets power and decay, so a channel stops even without decay.
            if (this.hardTime <= 0f)
            {
                this.hardTime = 0f;
                this.hardPower = 0f;
                this.hardDecay = false;
            }
            this.fastTime -= period;
            if (this.fastDecay)
            {
                this.fastPower = Common.Step(this.fastPower, 0f, period);
            }
            if (this.fastTime <= 0f)
            {
                this.fastTime = 0f;
                this.fastPower = 0f;
                this.fastDecay = false;
            }
            GamePad.SetVibration(this.index, this.hardPower, this.fastPower);
        }
        /// <summary>
        /// Overlapping requests keep the larger power and longer time but take the newest decay
        /// flag; e.g. an active (0.8, 2) followed by HardVibe(0.3, 5, true) gives 0.8 for 5, now
        /// decaying.
        /// </summary>
        public void HardVibe(float power, float time, bool decay)
        {
            if (this.hardPower < power)
            {
                this.hardPower = power;
            }
            if (this.hardTime < time)
            {
                this.hardTime = time;
            }
            this.hardDecay = decay;
        }
        public void FastVibe(float power, float time, bool decay)
        {
            if (this.fastPower < power)
            {
                this.fastPower = power;
            }
            if (this.fastTime < time)
            {
                this.fastTime = time;
            }
            this.fastDecay = decay;
        }
    }
}
