/*
 * Loads sound effects and one music track, plays effects by name, and keeps the looping music in
 * line with a desired on/off flag. Initialize must run before Update or PlaySound, and Update
 * should run each frame so the music starts or stops and each effect's throttle drains.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Fusion
{
	public class SoundManager
	{
		/// <summary>
		/// Throttles one effect: each play adds 0.2 to lastPlay, Update drains it by period, and a
		/// play goes through only while lastPlay is at most 0.8. From rest, five plays pass back to
		/// back, reaching 1.0, and a sixth waits for the drain.
		/// </summary>
		public class Sound { SoundEffect soundEffect; float lastPlay;
		public Sound(string name)
		{
			soundEffect = Core.content.Load<SoundEffect>("Content\\Sounds\\" + name); lastPlay = 0f;
		}
		public void Update(float period)
		{
			if (lastPlay > 0)
				lastPlay -= period;
		}
		public void Play()
		{	
			if (lastPlay <= 0.8f)
			{
				soundEffect.Play(); lastPlay += 0.2f;
			}
		} }
		
		Dictionary<string, SoundEffect> musicLibrary;
		SoundEffectInstance musicInstance = null;

		public SoundManager()
		{
			musicLibrary = new Dictionary<string, SoundEffect>();
			soundEffects = new Dictionary<string, Sound>();
		}
		public bool musicShouldPlay; //If the running game should play music.
		public bool musicIsPlaying; //If the music is actually playing.
		
		Dictionary<string, Sound> soundEffects;
		
		public void Initialize()
		{
			musicShouldPlay = true;
			
			//Music
			musicLibrary["Darkwave"] = Core.content.Load<SoundEffect>("Content\\Sounds\\Darkwave");
			
			//Effects
			soundEffects["Spawn"] = new Sound("Spawn");
			soundEffects["Explode"] = new Sound("Explode");
			soundEffects["Chomp"] = new Sound("Chomp");
			soundEffects["Grow"] = new Sound("Grow");
			soundEffects["Suck"] = new Sound("Suck");
			soundEffects["Blip"] = new Sound("Blip");
			soundEffects["Coil"] = new Sound("Coil");
			soundEffects["Dash"] = new Sound("Dash");
			soundEffects["Hit"] = new Sound("Hit");
			soundEffects["Goal"] = new Sound("Goal");
			soundEffects["Bounce"] = new Sound("Bounce");
			soundEffects["Powerup"] = new Sound("Powerup");
			
			soundEffects["Python"] = new Sound("Python");
			soundEffects["Bugger"] = new Sound("Bugger");
			soundEffects["Dragon"] = new Sound("Dragon");
			soundEffects["Wyrm"] = new Sound("Wyrm");
		}
		public void Update(float period)
		{
			// When the game does not have control of the media player, its own track is switched
			// off.
			if (MediaPlayer.GameHasControl == false)
				musicShouldPlay = false;
			
			if (musicShouldPlay == true && musicIsPlaying == false) //If we need to play music, but aren't, make soundbit
			{
				// Loops at full volume with default pitch and centre pan.
				musicInstance = musicLibrary["Darkwave"].Play(1, 0, 0, true); musicIsPlaying = true;
			}
			
			if (musicIsPlaying == true && musicShouldPlay == false)
			{
				musicInstance.Stop(true);
				musicIsPlaying = false;
			}
			
			foreach (Sound sound in soundEffects.Values)
				sound.Update(period);
		}
		public void PlaySound(string name)
		{
			// An unknown name throws, since the dictionary indexer is used.
			soundEffects[name].Play();
		}
	}
}
