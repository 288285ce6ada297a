/*
 * Runs a live 3D world behind the menus. LoadContent creates the world through WorldManager, loads
 * its content in stages, and installs a drifting OrbitCamera as the full-screen camera. It also
 * starts music and world sounds when a music name is given, and loads the menu screens' static
 * content with this screen's ContentManager. Each Update advances the camera, world, collision and
 * particles. Draw renders the world, overlays the title bar, logo and footer with SpriteBatch, and
 * fades during transitions. UnloadContent releases the menu content, textures, content manager and
 * all sound.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Fentato.Engine;
using AvaGlide.Gameplay;
using AvaGlide.HUD;

// we need to explicitly specify that we want to use the XNA Color instead of the SunBurn one
using Color = Microsoft.Xna.Framework.Color;

namespace AvaGlide
{
	class BackgroundScreen : GameScreen
	{	
		/// <summary>
		/// Created lazily in LoadContent; every texture and static menu asset loaded here goes
		/// through it and is released by Unload in UnloadContent.
		/// </summary>
		ContentManager content;
		World world;

		string musicName;
		string worldName;
		string weatherName;

		Texture2D titleLogo;
		Texture2D infoBar;
		Texture2D titleBar;

		OrbitCamera camera;
		
		public BackgroundScreen(string worldName, string weatherName, string musicName)
		{
			// The constructor's world and weather names are used only when no world is loaded;
			// otherwise the loaded world's names are kept so the background matches it.
			if (WorldManager.Instance.World == null)
			{
				this.worldName = worldName;
				this.weatherName = weatherName;
			}
			else
			{
				this.worldName = WorldManager.Instance.World.WorldName;
				this.weatherName = WorldManager.Instance.World.Weather.WeatherName;
			}

			// A null music name keeps the background silent: LoadContent then skips the wind and
			// ambient sounds as well as the music.
			this.musicName = musicName;

			// These durations drive TransitionPosition and TransitionAlpha, which Draw uses for
			// its fade to black.
			TransitionOnTime = TimeSpan.FromSeconds(2.0);
			TransitionOffTime = TimeSpan.FromSeconds(1.5);
		}

		public override void LoadContent()
		{
			// The null check keeps an existing ContentManager if LoadContent runs again on this
			// screen.
			if (content == null) content = new ContentManager(ScreenManager.Game.Services, AvaGlide.ContentRootDirectory);

			// enter world
			bool updateContent = ChallengeManager.Instance.UpdateGameItemLocators(worldName, "Free Flight", content);
			// The flag returned by UpdateGameItemLocators for this world in "Free Flight" mode is
			// passed to CreateWorld. Content is then loaded in stages: base, render, update,
			// collision and particles.
			world = WorldManager.Instance.CreateWorld(worldName, weatherName, updateContent);
			world.LoadBaseContent(ScreenManager.Game);
			world.LoadRenderContent(ScreenManager.Game);
			world.LoadUpdateContent();
			world.LoadCollisionContent();
			world.LoadParticlesContent();


			// create the camera and wind it around the world
			camera = new OrbitCamera(Vector3.Up, Vector3.Zero, world.OrbitCameraStartTransform.Translation, new Vector3(0, 100, 0), 90.0f, AvaGlide.COLLISION_SCALE);

			// Each variance vector has a matching per-axis time vector, and all are set before
			// CalculateStartPosition is called.
			camera.OrbitOriginVariance = new Vector3(200, 0, 200);
			camera.OrbitOriginVarianceTime = new Vector3(20.0f, 0, 30.0f);

			camera.OrbitRadiusVariance = new Vector3(0, 200, 300);
			camera.OrbitRadiusVarianceTime = new Vector3(0, 25, 70);
			
			camera.LookOffsetVariance = new Vector3(0, 100, 0);
			camera.LookOffsetVarianceTime = new Vector3(0, 40, 0);
			camera.CalculateStartPosition();

			// 75 degree field of view, near plane 1, and far plane equal to the weather
			// environment's VisibleDistance.
			camera.CalculateProjectionMatrix(MathHelper.ToRadians(75.0f), RenderManager.Instance.Graphics.GraphicsDevice.Viewport.AspectRatio, 1.0f, world.Weather.Environment.VisibleDistance);
			CameraManager.Instance.SetupFullScreen(camera);

			// make the world react to the camera
			if (musicName != null)
			{
				world.StartWindSounds(camera, null);
				world.StartAmbientSounds();
			}

			world.SubmitToRender();

			// The render manager calls this back with view and projection matrices to draw objects
			// outside SunBurn, here the thermals.
			RenderManager.Instance.NonSunburnObjectDraw = new DrawNonSunBurnObjects(DrawNonSunburnObjects);

			// menu title
			titleLogo = content.Load<Texture2D>("Textures/FE/AG2Logo");
			infoBar = content.Load<Texture2D>("Textures/FE/InfoBar");
			titleBar = content.Load<Texture2D>("Textures/FE/TitleBar");

			ChallengeInfoMenuScreen.LoadStaticContent(content);
			LevelSelectMenuScreen.LoadStaticContent(content);
			EventSelectMenuScreen.LoadStaticContent(content);
			HowToPlayMenuScreen.LoadStaticContent(content);
			MultiplayerMenuScreen.LoadStaticContent(content);
			CreditsScreen.LoadStaticContent(content);

			if (musicName != null)
			{
				SoundManager.Instance.PlayMusic(musicName);
			}

			// After the heavy loading, the lighting system's optimization data is cleared and a
			// garbage collection is forced.
			SynapseGaming.LightingSystem.Core.OptimizationSystem.Clear();
			GC.Collect();
		}

		public override void UnloadContent()
		{
			// Teardown mirrors LoadContent: camera, menu static content, the three textures, the
			// content manager, then music, cues and ambience.
			camera.UnloadContent();

			ChallengeInfoMenuScreen.UnloadStaticContent();
			LevelSelectMenuScreen.UnloadStaticContent();
			EventSelectMenuScreen.UnloadStaticContent();
			HowToPlayMenuScreen.UnloadStaticContent();
			MultiplayerMenuScreen.UnloadStaticContent();
			CreditsScreen.UnloadStaticContent();

			titleLogo.Dispose();
			titleBar.Dispose();
			infoBar.Dispose();

			content.Unload();

			SoundManager.Instance.StopMusic();
			SoundManager.Instance.StopAllCuesNow();
			SoundManager.Instance.StopAmbience();
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			camera.Update(gameTime);
			world.Update(gameTime, camera.Position, null);

			CollisionManager.Instance.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
			world.UpdateParticles(gameTime, CameraManager.Instance.CurrentCameras);	// particle simulation

			// The base update always receives false for coveredByOtherScreen, so menus drawn on
			// top never make the base treat this screen as covered.
			base.Update(gameTime, otherScreenHasFocus, false);
		}

		public override void Draw(GameTime gameTime)
		{
			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
			Viewport viewport = ScreenManager.Game.GraphicsDevice.Viewport;
			Rectangle viewportRect = new Rectangle(0, 0, viewport.Width, viewport.Height);

			WorldManager.Instance.Draw(gameTime);

			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

			// Viewports taller than 600 pixels use the larger layout. For example, 1280x720 puts
			// the title bar at (640,135) and the full-size logo at 5% of width and height,
			// (64,36). Smaller viewports put the bar at (440,100) and scale the logo to 75%.
			if (viewport.Height > 600)
				spriteBatch.Draw(titleBar, new Rectangle(640, 135, titleBar.Width, titleBar.Height), Color.White);
			else
				spriteBatch.Draw(titleBar, new Rectangle(440, 100, titleBar.Width, titleBar.Height), Color.White);

			// The footer that follows spans the full width, with its bottom edge 12% of the height
			// above the screen bottom; at height 720 its top is 720 - 86 - infoBar.Height.
			if (viewport.Height > 600)
				spriteBatch.Draw(titleLogo, new Rectangle((int)(viewport.Width * 0.05f), (int)(viewport.Height * 0.05f), titleLogo.Width, titleLogo.Height), Color.White);
			else
				spriteBatch.Draw(titleLogo, new Rectangle((int)(viewport.Width * 0.05f),
					(int)(viewport.Height * 0.05f),
					(int)(titleLogo.Width * 0.75f),
					(int)(titleLogo.Height * 0.75f)), Color.White);

			// footer
			spriteBatch.Draw(infoBar,
				new Rectangle(0, viewport.Height - (int)(viewport.Height * 0.12f) - infoBar.Height, viewport.Width, infoBar.Height), Color.White);

			spriteBatch.End();

			// Only while a transition is under way, the back buffer is faded by 255 minus
			// TransitionAlpha.
			if (TransitionPosition > 0)
				ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
		}

		public void DrawNonSunburnObjects(Matrix view, Matrix projection)
		{
			// The callback can run when no world is loaded, so the thermals are drawn only if one
			// exists.
			if (WorldManager.Instance.World != null)
			{
				WorldManager.Instance.World.DrawThermals(view, projection);
			}
		}
	}
}
