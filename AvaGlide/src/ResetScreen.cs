using System;
using Fentato.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;
using AvaGlide.Gameplay;

namespace AvaGlide
{
	/// <summary>
	/// Used when a challenge resets and the game is waiting for the garbage collector before the challenge properly starts
	/// </summary>
	class ResetScreen : GameScreen
	{
		#region Variables

		/// <summary>
		/// Each timer counts down independently from the same start. The quarter-second, one-second
		/// and 1.25-second marks therefore fire in that order within one reset.
		/// </summary>
		bool isQuickReset;
		float timeToAllowGarbageCreation = 0.25f;
		float timeToGarbageCollect = 1.00f;
		float timeToFadeOut = 1.25f;

		#endregion

		#region Initialization

		/// <summary>
		/// Constructor.
		/// </summary>
		public ResetScreen()
		{
			TransitionOnTime = TimeSpan.FromSeconds(0.25);
			TransitionOffTime = TimeSpan.FromSeconds(0.10);
		}

		public void PrepareToShow(bool quickReset)
		{
			isQuickReset = quickReset;

			// The timers are restored here because the same screen instance can be shown again for
			// a later reset.
			timeToAllowGarbageCreation = 0.25f;
			timeToGarbageCollect = 1.00f;
			timeToFadeOut = 1.25f;

			// Cues stay paused until the fade-out timer expires and resumes them.
			SoundManager.Instance.PauseAllCues();
		}

		#endregion

		#region Update/Draw

		/// <summary>
		/// Completes the loading process.
		/// </summary>
		public override void Update(GameTime gameTime,
					   bool otherScreenHasFocus,
					   bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

			// If we closed the screen, don't update now
			if (IsExiting) return;

			float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

			// First, allow HighScore and Storage managers to create some garbage
			if (timeToAllowGarbageCreation > 0)
			{
				timeToAllowGarbageCreation -= dt;
				if (timeToAllowGarbageCreation <= 0)
				{
					// Empty all garbage
					SoundManager.Instance.EmptyGarbage();

					// Now begin the challenge/free flight, which requires loading a level + prelighting
					ChallengeManager.Instance.CurrentChallenge.Reset(isQuickReset);

					// The challenge resets before the world and particle systems are cleared.
					WorldManager.Instance.World.Reset();

					RenderManager.Instance.RemoveAllParticles();

					// Let the highscore and storage managers create garbage for a while
					HighscoreComponent.Instance.AllowGarbageCreation = true;
					// Garbage creation is allowed only in the window between reset and the
					// collect, three quarters of a second later.
					StorageManager.Instance.AllowGarbageCreation = true;
				}
			}

			// Second, let some time pass before stopping garbage creation and collecting
			if (timeToGarbageCollect > 0)
			{
				timeToGarbageCollect -= dt;
				if (timeToGarbageCollect <= 0)
				{
					// Don't allow the HighScoresManager to garbage allocate to possibly
					// fix dolphin blinking causing a near OOM crash
					HighscoreComponent.Instance.AllowGarbageCreation = false;
					StorageManager.Instance.AllowGarbageCreation = false;

					// Allocation is shut off before GC.Collect, so nothing new is created while
					// the collection runs.
					OptimizationSystem.Clear();

					GC.Collect();
				}
			}
			
			// Third, use if for fade out!
			if (timeToFadeOut > 0)
			{
				timeToFadeOut -= dt;
				if (timeToFadeOut <= 0)
				{
					SoundManager.Instance.ResumeAllCues();

					ExitScreen();
				}
			}
		}

		/// <summary>
		/// Draws the fade.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
			SpriteFont titleFont = ScreenManager.TitleFont;
			SpriteFont bodyLargeFont = ScreenManager.BodyLargeFont;
    Viewport viewport = ScreenManager.Game.GraphicsDevice.Viewport;
			Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);

			Color colour = Color.White * (TransitionAlpha / 255f);
			Color colourOrange = new Color(255, 222, 0) * (TransitionAlpha / 255f);

			// TransitionAlpha is on a 0 to 255 scale here, which is why the text colours divide it
			// by 255.
			ScreenManager.FadeBackBufferToBlack((int)TransitionAlpha);

			spriteBatch.Begin();

			string message = "Loading";
			Vector2 textSize = titleFont.MeasureString(message);
			Vector2 textPosition = (viewportSize - textSize) / 2;
			// The title is raised 35 pixels above the centred "Please Wait..." line so the two do
			// not overlap.
			textPosition.Y -= 35;

			spriteBatch.DrawString(titleFont, message, textPosition, colourOrange);

			message = "Please Wait...";
			textSize = bodyLargeFont.MeasureString(message);
			textPosition = (viewportSize - textSize) / 2;

			spriteBatch.DrawString(bodyLargeFont, message, textPosition, colour);

			spriteBatch.End();
		}
		#endregion
		
	}
}
