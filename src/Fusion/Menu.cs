/*
 * Drives and draws an overlay with a scrolling ticker of tips, the current mode's top scores, a
 * score block for each player slot, and an options menu. Update should run each frame before
 * Render. It merges input from all four gamepads and the keyboard, opens the menu on a fresh Back
 * press only while no player is active, and writes chosen options straight into Core.game and
 * Core.soundManager. Render reads the same state, with menuFade, infoTextPosition and
 * twoPlayerTimer carrying the animation between frames. Initialize has to run first, since it
 * loads the two fonts the draw methods use.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Fusion
{
	public class Menu
	{
		SpriteFont fontExpoo, fontAliens;
		public ResolveTexture2D resolveTexture;
		
		/// <summary>
		/// Top-left anchor of each player slot's score block, indexed by slot 0 to 3 to match the
		/// four-slot loop in RenderPlayerScores; playerScoreColors below uses the same indexing for
		/// the name text.
		/// </summary>
		public Vector2[] playerScorePositions = new Vector2[] { new Vector2(256, 56), new Vector2(832, 56), new Vector2(128, 160), new Vector2(968, 160) };
		public Color[] playerScoreColors = new Color[] { Color.Green, Color.BlueViolet, new Color(0.8f, 0.2f, 0, 1), Color.Yellow };
		
		public float quitTimer = 0;
		
		/// <summary>
		/// Help text for the current mode, shown as ticker message 2; a mode not listed falls
		/// through to the final string.
		/// </summary>
		public string instructionsText { get { if (Core.game.mode == GameMode.Normal) return "Eating food gains points and size.   Powerups can give special abilities as well as points."; else if (Core.game.mode == GameMode.Predator) return "All players can eat each other, and score is counted by kills.   It's a feeding frenzy!"; else if (Core.game.mode == GameMode.Wraith) return "One randomly chosen player is the Hunted, and the rest are Wraiths.   Only the Hunted can eat, and grow longer.   How long can you grow?"; else if (Core.game.mode == GameMode.Hoard) return "Two to four Players may join.   Up to three scoring balls will appear."; else if (Core.game.mode == GameMode.Sport) return "It's football, with alot less feet.   Unless the centipede is playing.   Score points for your team by knocking the ball into the opponent's goal."; else if (Core.game.mode == GameMode.Dance) return "Best played with three or four, this mode encourages the natural patterns occuring from players eating each other.   Only small food will appear, and dashing is disabled."; return "What?"; } }
		/// <summary>
		/// Ticker message chosen by infoTextCount, which Update keeps between 0 and 7; message 2
		/// reuses instructionsText, message 7 varies by mode, and any other count reaches the
		/// fallback at the end.
		/// </summary>
		public string infoText
		{
			get
			{
				if (infoTextCount == 0) return "Welcome to Constrictor!   Press Start to jump in, or if nobody's alive, press Back to open the menu.";
				if (infoTextCount == 1) return "Aim your creature with the Stick, or Steer with the Triggers.   X and B slow down, and A charges a Dash.";
				if (infoTextCount == 2) return instructionsText;
				if (infoTextCount == 3) return "Game Design, Graphics, Sound, and Programming by Sam Rivera, 2008.   You can email me! sam.rivera@mail.example";
				if (infoTextCount == 4) return "Game Testing by Alex Green, Ben Stone, Chris Hale, Dana Price, Eli Moss, Fay North, Gil Reed, Hal Park.    A Special Thanks to Iris Lane, for being lovely.";    
				if (infoTextCount == 5) return "Hold LB or RB when you spawn to choose which creature to use, or try altering the options for a different gameplay experience.";
				if (infoTextCount == 6) return "The music can get repetitive after awhile.   You can choose your own, using the xbox guide, or turn it off completely in the menu.";
				if (infoTextCount == 7)
				{
					if (Core.game.mode == GameMode.Hoard) return "Where are all the hippos?";
					else if (Core.game.mode == GameMode.Predator) return "Oh, how the worm has turned!";
					else if (Core.game.mode == GameMode.Dance) return "There's some sort of uh, an electric snake, in the sky.";
					else if (Core.game.mode == GameMode.Sport) return "In Passive mode, you can't collide with other creatures.   Sport mode can get a bit hectic without it.";
					else return "Who's got the longest monster?";
				}
				
				return "help something is wrong";
			}
		}
		/// <summary>
		/// Measured size of the current ticker message, refreshed each Update and used to tell when
		/// the message has fully scrolled past the left edge.
		/// </summary>
		public Vector2 infoTextSize;
		/// <summary>
		/// Left x of the ticker text; it falls each Update and is reset past the right edge when a
		/// message finishes.
		/// </summary>
		public float infoTextPosition;
		public int infoTextCount;
		
		public string modeText { get { if (Core.game.mode == GameMode.Normal) return "Normal Mode"; else if (Core.game.mode == GameMode.Predator) return "Predator Mode"; else if (Core.game.mode == GameMode.Wraith) return "Wraith Mode"; else if (Core.game.mode == GameMode.Hoard) return "Hoard Mode"; else if (Core.game.mode == GameMode.Sport) return "Sport Mode"; else if (Core.game.mode == GameMode.Dance) return "Dance Mode";  return "What Mode?"; } }
		public string highscoreText { get { if (Core.game.mode == GameMode.Normal) return "The Hungriest"; else if (Core.game.mode == GameMode.Predator) return "The Deadliest"; else if (Core.game.mode == GameMode.Wraith) return "The Longest"; else if (Core.game.mode == GameMode.Dance) return "The Groovingest"; else if (Core.game.mode == GameMode.Hoard) return "The Greediest"; else if (Core.game.mode == GameMode.Sport) return "The Greatest";  return "The Buggiest"; } }
		
		/// <summary>
		/// Set when the mode is stepped from the menu; while it is set, landing on Sport switches
		/// powerups off.
		/// </summary>
		public bool modeChanged;
		
		/// <summary>
		/// Latch so a held direction moves the menu only once: it is set on the first frame a
		/// direction is held with the menu open, and cleared only when no direction is held.
		/// </summary>
		public bool menuMove = false;
		public bool showMenu = false;
		public int menuSelection = 0;
		public float menuFade = 0;
		/// <summary>
		/// True while Back is held, so holding it toggles the menu once on the press rather than
		/// every frame.
		/// </summary>
		public bool menuOpenHeld = false;
		
		/// <summary>
		/// Alpha of the two-to-four-players warning; values at or below 0 draw nothing, so once it
		/// has fallen toward -1 it must climb back past 0 before the warning shows again.
		/// </summary>
		public float twoPlayerTimer = 0;
		
		public float infoTextFade;
		
		public Menu() { }
		
		/// <summary>
		/// Must run before Update and Render. It loads the fonts the draw methods use and starts
		/// the ticker 512 past the right edge, further out than the 256 used when later messages
		/// restart.
		/// </summary>
		public void Initialize()
		{
			this.fontExpoo = Core.fonts["Expoo"];
			this.fontAliens = Core.fonts["Aliens"];
			
			this.infoTextPosition = Core.bufferWidth + 512;
			resolveTexture = new ResolveTexture2D(Core.graphicsDevice, Core.bufferWidth, Core.bufferHeight, 0, Core.bufferFormat);
		}
		
		/// <summary>
		/// Per-frame logic in four steps: gather input, run the menu, scroll the ticker, then move
		/// the two-player warning timer.
		/// </summary>
		public void Update(float period)
		{
			#region Input
			bool inputLeft = false;
			bool inputRight = false;
			bool inputUp = false;
			bool inputDown = false;
			bool inputQuit = false;
			bool inputSpawn = false;
			
			for (int n = 0; n < 4; n++) //Loop through the players to read input.
			{
				PlayerIndex index = (PlayerIndex)n;
				
				// Each flag is true if any pad or the keyboard asks for it; a stick counts only
				// past half deflection, and the keyboard gives the same answer on every pass.
				if (GamePad.GetState(index).DPad.Left == ButtonState.Pressed || GamePad.GetState(index).ThumbSticks.Left.X <= -0.5f || Input.KeyDown(Keys.Left))
					inputLeft = true;
					
				if (GamePad.GetState(index).DPad.Right == ButtonState.Pressed || GamePad.GetState(index).ThumbSticks.Left.X >= 0.5f || Input.KeyDown(Keys.Right))
					inputRight = true;
					
				if (GamePad.GetState(index).DPad.Up == ButtonState.Pressed || GamePad.GetState(index).ThumbSticks.Left.Y >= 0.5f || Input.KeyDown(Keys.Up))
					inputUp = true;
					
				if (GamePad.GetState(index).DPad.Down == ButtonState.Pressed || GamePad.GetState(index).ThumbSticks.Left.Y <= -0.5f || Input.KeyDown(Keys.Down))
					inputDown = true;
				
				if (GamePad.GetState(index).Buttons.Back == ButtonState.Pressed || Input.KeyDown(Keys.Back))
					inputQuit = true;
				
				if (GamePad.GetState(index).Buttons.A == ButtonState.Pressed || Input.KeyDown(Keys.Enter))
					inputSpawn = true;
			}
			
			
			// Releasing every direction re-arms the latch so the next press counts again.
			if (!inputRight && !inputLeft && !inputUp && !inputDown)
				menuMove = false;
			
			// Back is edge-detected through menuOpenHeld, and it can toggle the menu only while no
			// player is active.
			if (inputQuit == false)
				menuOpenHeld = false;
			else
			{
				if (Core.game.activePlayerCount == 0 && !menuOpenHeld)
					showMenu = !showMenu;
				
				menuOpenHeld = true;
			}
			
			// Any active player forces the menu shut on the same frame.
			if (Core.game.activePlayerCount > 0)
				showMenu = false;
			#endregion
			
			#region Menu
			// A hidden menu resets to the mode row for next time and fades out.
			if (showMenu == false)
			{
				menuSelection = 0;
				menuFade = Common.Step(menuFade, 0, period);
			}
			
			// Menu input is taken only once hudFade has reached 0.8, so navigation waits for that
			// fade.
			if (showMenu == true && ConstrictorGame.instance.hudFade >= 0.8f)
			{
				Core.game.boredTimer = 0;
				menuFade = Common.Step(menuFade, 1, period);
				
				// Mode row: stepping is gated by menuMove so a held stick moves one mode per
				// press, and the bounds keep the value between Normal and Dance.
				if (menuSelection == 0) 
				{
					if (inputRight && menuMove == false && Core.game.mode < GameMode.Dance)
					{
						Core.game.mode++;
						
						modeChanged = true;
					}
					
					if (inputLeft && menuMove == false && Core.game.mode > GameMode.Normal)
					{
						Core.game.mode--;
							
						modeChanged = true;
					}
					
					if (modeChanged && Core.game.mode == GameMode.Sport)
						Core.game.spawnPowerups = false;
				}
				else if (menuSelection == 1) //Powerups
				{
					// Rows 1 to 6 set a fixed value rather than toggling it, so repeating every
					// frame while a direction is held does no harm and needs no menuMove check.
					if (inputRight)
						Core.game.spawnPowerups = true;
					else if (inputLeft)
						Core.game.spawnPowerups = false;
				}
				else if (menuSelection == 2) //Donut worlds
				{
					if (inputRight)
						Core.game.donutWorld = true;
					else if (inputLeft)
						Core.game.donutWorld = false;
				}
				else if (menuSelection == 3) //Ghostworld
				{
					if (inputRight)
						Core.game.ghostWorld = true;
					else if (inputLeft)
						Core.game.ghostWorld = false;
				}
				else if (menuSelection == 4) //Decay
				{
					if (inputRight)
						Core.game.decay = true;
					else if (inputLeft)
						Core.game.decay = false;
				}
				else if (menuSelection == 5) //Chase cam
				{
					if (inputRight)
						Core.game.useChaseCam = true;
					else if (inputLeft)
						Core.game.useChaseCam = false;
				}
				else if (menuSelection == 6) //Music
				{
					if (inputRight)
						Core.soundManager.musicShouldPlay = true;
					else if (inputLeft)
						Core.soundManager.musicShouldPlay = false;
				}
				else if (menuSelection == 7) //Quit game
				{
					// Quit needs A or Enter; directions do nothing on this row.
					if (inputSpawn)
						Core.game.quit = true;
				}
				
				// Selection stays between 0 and 7 and moves one row per press because of menuMove.
				if (inputUp && menuSelection > 0 && menuMove == false)
					menuSelection--;
				
				if (inputDown && menuSelection < 7 & menuMove == false)
					menuSelection++;
				
				// Arms the latch and plays the blip once per press; it runs after the moves above
				// so they still see the latch open on the press frame.
				if (menuMove == false)
				if (inputUp || inputDown || inputLeft || inputRight)
				{
					menuMove = true;
					Core.soundManager.PlaySound("Blip");
				}
			}
			#endregion
			
			#region InfoText
			// The ticker moves left by 80 times period each frame. Once the text's right edge is
			// more than 256 left of the screen, it restarts 256 past the right edge with the next
			// message and wraps after 7. For example, a message 900 wide resets when
			// infoTextPosition drops below -1156.
			infoTextSize = Core.fonts["Expoo"].MeasureString(infoText);
			
			//Progress
			infoTextPosition -= 80f * period;
			
			if (infoTextSize.X + infoTextPosition < -256)
			{
				infoTextPosition = Core.bufferWidth + 256;
				infoTextCount++;
			}
			
			if (infoTextCount > 7)
				infoTextCount = 0;
			
			#endregion
			
			#region Two Player Timer
			// Common.Step gets target -1 when no warning is needed (Normal mode, or two or more
			// active players) and 1 otherwise, with half the period as its step.
			if (Core.game.mode == GameMode.Normal || Core.game.activePlayerCount >= 2)
				twoPlayerTimer = Common.Step(twoPlayerTimer, -1f, period * 0.5f);
			else
				twoPlayerTimer = Common.Step(twoPlayerTimer, 1f, period * 0.5f);
			#endregion
		}
		
		/// <summary>
		/// Draws in a fixed order with the menu last so it sits on top, and skips the menu once it
		/// has fully faded; Core.EndBatch closes the drawing.
		/// </summary>
		public void Render(GameTime time)
		{
			Core.graphicsDevice.Clear(Color.TransparentBlack);
			
			RenderInfotext();
			RenderHighscores();
			RenderPlayerScores();
			
			if (menuFade > 0)
				RenderMenu();
			
			Core.EndBatch();
		}
		
		/// <summary>
		/// The framerate shows green above 48, orange from 48 down to 25, and red at 24 or below;
		/// 30 shows orange.
		/// </summary>
		public void RenderDebug()
		{
			int framerate = Core.game.frameRate;
			Color framerateColor = Color.Green;
			
			if (framerate <= 48)
				framerateColor = Color.Orange;
			
			if (framerate <= 24)
				framerateColor = Color.Red;
			
			Core.spriteBatch.DrawString(fontExpoo, "Framerate: " + framerate.ToString(), new Vector2(64, 200), framerateColor);
			Core.spriteBatch.DrawString(fontExpoo, "Particles: " + Core.game.particleManager.particleInstances.Count.ToString(), new Vector2(64, 230), Color.Cyan);
		}
		
		/// <summary>
		/// Draws the ticker one character at a time so each can bob on its own sine offset, and
		/// shows the two-player warning with the timer as its alpha.
		/// </summary>
		public void RenderInfotext()
		{
			string text = "";
			string writtenText = this.infoText;
			
			Vector2 pos = new Vector2(this.infoTextPosition, 640);
			
			if (this.twoPlayerTimer > 0)
			{
				Core.spriteBatch.DrawString(fontExpoo, "This mode is for two to four players.", new Vector2(400, 240), new Color(1, 1, 1, twoPlayerTimer));
			}
			
			for (int n = 0; n < writtenText.Length; n++)
			{
				text = this.infoText[n].ToString();
				
				// Phase depends on scroll position and character index, so the wave travels with
				// the text; each character sits up to 4 above or below y 640.
				float wave = this.infoTextPosition * 0.125f + n * 0.8f;
				wave = Common.ClampAngle(wave);
				
				float wavey = (float)Math.Sin(wave);
				pos.Y = 640 + wavey * 4;
				
				Core.spriteBatch.DrawString(fontExpoo, text, pos, Color.White);
				// Advances by the character's measured width plus 2 of extra spacing.
				pos.X += fontExpoo.MeasureString(text).X + 2f;
			}
		}
		
		/// <summary>
		/// Draws eight centred rows 32 apart from y 280, white at menuFade alpha, or purple when
		/// selected. The selected row gains an arrow only toward the direction that changes its
		/// value, padded with spaces to hold its width.
		/// </summary>
		public void RenderMenu()
		{
			// When the mode is not Normal, a negative warning timer is lifted to 0 so the warning
			// can start fading in at once instead of climbing from -1.
			if (Core.game.mode != GameMode.Normal && twoPlayerTimer < 0)
				twoPlayerTimer = 0;
			
			int width;
			string text;
			float y = 280;
			Color color = new Color(0.8f, 0.2f, 0.8f, menuFade);
			
			// Mode-row arrows drop off at the ends of the range: there is no left arrow on Normal
			// and no right arrow on Dance.
			if (this.menuSelection != 0)
			{
				text = this.modeText;
				color = new Color(1, 1, 1, menuFade);
			}
			else if (Core.game.mode == GameMode.Normal)
				text = "   " + this.modeText + " >>";
			else if (Core.game.mode == GameMode.Dance)
				text = "<< " + this.modeText + "   ";
			else
				text = "<< " + this.modeText + " >>";
			
			// Centres the text at half the buffer width minus half the text width; with a
			// 1280-wide buffer and text 200 wide, x is 540.
			width = (int)(Core.bufferWidth / 2 - fontExpoo.MeasureString(text).X / 2f);
			Core.spriteBatch.DrawString(fontExpoo, text, new Vector2(width, y), color);
			
			y += 32;
			
			if (this.menuSelection == 1)
			{
				if (Core.game.spawnPowerups)
					text = "<< Powerups ON   ";
				else
					text = "   Powerups OFF >>";
				
				color = new Color(0.8f, 0.2f, 0.8f, menuFade);
			}
			else
			{
				if (Core.game.spawnPowerups)
					text = "Powerups ON";
				else
					text = "Powerups OFF";
				
				color = new Color(1, 1, 1, menuFade);
			}
			
			width = (int)(Core.bufferWidth / 2 - fontExpoo.MeasureString(text).X / 2f);
			Core.spriteBatch.DrawString(fontExpoo, text, new Vector2(width, y), color);
			
			y += 32;
			
			if (this.menuSelection == 2)
			{
				if (Core.game.donutWorld)
					text = "<< Donut World ON   ";
				else
					text = "   Donut World OFF >>";
				
				color = new Color(0.8f, 0.2f, 0.8f, menuFade);
			}
			else
			{
				if (Core.game.donutWorld)
					text = "Donut World ON";
				else
					text = "Donut World OFF";
				
				color = new Color(1, 1, 1, menuFade);
			}
			
			width = (int)(Core.bufferWidth / 2 - fontExpoo.MeasureString(text).X / 2f);
			Core.spriteBatch.DrawString(fontExpoo, text, new Vector2(width, y), color);
		
			y += 32;
			
			if (this.menuSelection == 3)
			{
				if (Core.game.ghostWorld)
					text = "<< Passive Mode ON   ";
				else
					text = "   Passive Mode OFF >>";
				
				color = new Color(0.8f, 0.2f, 0.8f, menuFade);
			}
			else
			{
				if (Core.game.ghostWorld)
					text = "Passive Mode ON";
				else
					text = "Passive Mode OFF";
				
				color = new Color(1, 1, 1, menuFade);
			}
			
			width = (int)(Core.bufferWidth / 2 - fontExpoo.MeasureString(text).X / 2f);
			Core.spriteBatch.DrawString(fontExpoo, text, new Vector2(width, y), color);
		
			y += 32;
			
			if (this.menuSelection == 4)
			{
				if (Core.game.decay)
					text = "<< Decay ON   ";
				else
					text = "   Decay OFF >>";
				
				color = new Color(0.8f, 0.2f, 0.8f, menuFade);
			}
			else
			{
				if (Core.game.decay)
					text = "Decay ON";
				else
					text = "Decay OFF";
				
				color = new Color(1, 1, 1, menuFade);
			}
			
			width = (int)(Core.bufferWidth / 2 - fontExpoo.MeasureString(text).X / 2f);
			Core.spriteBatch.DrawString(fontExpoo, text, new Vector2(width, y), color);
		
			y += 32;
			
			if (this.menuSelection == 5)
			{
				if (Core.game.useChaseCam)
					text = "<< Chase cam ON   ";
				else
					text = "   Chase cam OFF >>";
				
				color = new Color(0.8f, 0.2f, 0.8f, menuFade);
			}
			else
			{
				if (Core.game.useChaseCam)
					text = "Chase cam ON";
				else
					text = "Chase cam OFF";
				
				color = new Color(1, 1, 1, menuFade);
			}
			
			width = (int)(Core.bufferWidth / 2 - fontExpoo.MeasureString(text).X / 2f);
			Core.spriteBatch.DrawString(fontExpoo, text, new Vector2(width, y), color);
		
			y += 32;
			
			if (this.menuSelection == 6)
			{
				if (Core.soundManager.musicShouldPlay)
					text = "<< Music ON   ";
				else
					text = "   Music OFF >>";
				
				color = new Color(0.8f, 0.2f, 0.8f, menuFade);
			}
			else
			{
				if (Core.soundManager.musicShouldPlay)
					text = "Music ON";
				else
					text = "Music OFF";
				
				color = new Color(1, 1, 1, menuFade);
			}
			
			width = (int)(Core.bufferWidth / 2 - fontExpoo.MeasureString(text).X / 2f);
			Core.spriteBatch.DrawString(fontExpoo, text, new Vector2(width, y), color);

			y += 32;
			
			if (this.menuSelection == 7)
			{
				text = "- Quit Game -";
				color = new Color(0.8f, 0.2f, 0.8f, menuFade);
			}
			else
			{
				text = "Quit Game";
				color = new Color(1, 1, 1, menuFade);
			}
			
			width = (int)(Core.bufferWidth / 2 - fontExpoo.MeasureString(text).X / 2f);
			Core.spriteBatch.DrawString(fontExpoo, text, new Vector2(width, y), color);
		}
		
		/// <summary>
		/// Each player slot shows its name in the slot's colour, then score, best and total rows 20
		/// apart, with each number right-aligned to 180 from the slot's left edge; an empty slot
		/// shows PRESS START.
		/// </summary>
		public void RenderPlayerScores()
		{
			int x = 0;
			string scoreString = "Score: ";
			
			#region Rendering for minute aspects.
			
			//Rebrand the main score type if the mode is different.
			if (Core.game.mode == GameMode.Predator)
				scoreString = "Kills: ";
			else if (Core.game.mode == GameMode.Wraith)
				scoreString = "Length: ";
			
			// Sport also shows both team totals at fixed positions.
			if (Core.game.mode == GameMode.Sport)
			{
				Core.spriteBatch.DrawString(fontExpoo, "Orange: " + Highscores.orangeScore.ToString(), new Vector2(80, 256), new Color(1, 0.8f, 0.4f, 1));
				Core.spriteBatch.DrawString(fontExpoo, "Purple: " + Highscores.purpleScore.ToString(), new Vector2(1064, 256), new Color(0.8f, 0.4f, 1, 1));
			}
			
			#endregion
			
			//Draw a render for each player.
			for (int n = 0; n < 4; n++)
			{
				if (Core.game.players[n] != null)
				{
					Core.spriteBatch.DrawString(fontAliens, Core.game.players[n].name, playerScorePositions[n], playerScoreColors[n]);
					
					string s = Core.game.players[n].name;
					// Best and total are looked up by the player's name, not by slot.
					int totalScore = Highscores.GetTotalScore(s);
					int bestScore = Highscores.GetBestScore(s);
					
					// Example: a score 40 wide gives x 140, so its right edge lands at 180.
					x = (int)(180f - fontExpoo.MeasureString(Core.game.players[n].score.ToString()).X);
					
					Core.spriteBatch.DrawString(fontExpoo, scoreString, playerScorePositions[n] + new Vector2(0f, 20), Color.White);
					Core.spriteBatch.DrawString(fontExpoo, Core.game.players[n].score.ToString(), playerScorePositions[n] + new Vector2(x, 20), Color.White);
					
					x = (int)(180f - fontExpoo.MeasureString(bestScore.ToString()).X);
					Core.spriteBatch.DrawString(fontExpoo, "Best: ", playerScorePositions[n] + new Vector2(0f, 40), Color.Cyan);
					Core.spriteBatch.DrawString(fontExpoo, bestScore.ToString(), playerScorePositions[n] + new Vector2(x, 40), Color.Cyan);
					
					x = (int)(180f - fontExpoo.MeasureString(totalScore.ToString()).X);
					Core.spriteBatch.DrawString(fontExpoo, "Total: ", playerScorePositions[n] + new Vector2(0f, 60), Color.Cyan);
					Core.spriteBatch.DrawString(fontExpoo, totalScore.ToString(), playerScorePositions[n] + new Vector2(x, 60), Color.Cyan);
				}
				else
					Core.spriteBatch.DrawString(fontAliens, "PRESS START", playerScorePositions[n], Color.White);
			}
		}
		
		/// <summary>
		/// Draws the mode title, then one row per top score 20 apart from y 96, with the name at x
		/// 480 and the score right-aligned to x 760.
		/// </summary>
		public void RenderHighscores()
		{	
			Core.spriteBatch.DrawString(fontExpoo, this.highscoreText, new Vector2(524, 72), new Color(0.8f, 0, 1, 1));
			
			int x = 0;
			int y = 96;
			
			//Render all the scores.
			foreach (Score hs in Highscores.topScores)
			{
				x = (int)(760 - fontExpoo.MeasureString(hs.score.ToString()).X);
				Core.spriteBatch.DrawString(fontExpoo, hs.name + " :", new Vector2(480, y), Color.White);
				Core.spriteBatch.DrawString(fontExpoo, hs.score.ToString(), new Vector2(x, y), Color.Cyan);
				y += 20;
			}
		}
	}
}
