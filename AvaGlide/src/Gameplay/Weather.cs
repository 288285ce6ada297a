/*
 * Loads and drives one weather preset: two sky spheres, a water plane, a light rig and a scene
 * environment. All of them come from a folder built from the world and weather names, through a
 * ContentManager this class owns. The second sky sphere starts hidden and lets a second camera
 * have its own sky in the two-camera Update. Update keeps the skies centred horizontally on the
 * cameras and slowly turning. UpdateWater and EnableWater push shader parameters into every water
 * mesh. LoadContent must run before Update, the water methods, SubmitToRender and Unload, since
 * they all use the loaded objects.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Fentato.Engine;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Core;

namespace AvaGlide.Gameplay
{
	class Weather
	{
		ContentManager content;
		SceneObject sky, sky2;             // Skysphere scene object
		SceneObject water;

		Scene lightRig;
		SceneEnvironment environment;

		Matrix skyWorld, sky2World;
		Matrix waterWorld;

		string weatherName;
		string weatherPath;

		float waterHeight;

		public string WeatherName { get { return weatherName; } }
		public SceneObject Sky { get{ return sky; } }
		public SceneObject Sky2 { get{ return sky2; } }
		public SceneObject Water { get{ return water; } }
		public Matrix WaterWorld { get{ return waterWorld; } }
		public float WaterHeight { get { return waterHeight; } set { waterHeight = value; } }
		public Plane WaterPlane { get { return new Plane( Vector3.Up, waterHeight ); } }
		public Scene LightRig { get { return lightRig; } set { lightRig = value; } }
		public SceneEnvironment Environment { get { return environment; } set { environment = value; } }

		public Weather( World world, string weather, float waterHeight )
		{
			weatherName = weather;
			// A world named "Isle" with weather "Dusk" gives "Models/Isle/Weather/Dusk/".
			weatherPath = "Models/" + world.WorldName + "/Weather/" + weather + "/";

			this.waterHeight = waterHeight;
		}

		public void LoadContent( Game game )
		{
			// The ContentManager is created only if absent. Unload unloads it and sets it to null,
			// so the next LoadContent builds a fresh one.
			if( content == null ) {
				content = new ContentManager( game.Services, AvaGlide.ContentRootDirectory );
			}
			sky = new SceneObject( content.Load<Model>( weatherPath + "SkySphere" ) );
			sky.UpdateType = UpdateType.Manual;
			sky.Visibility = ObjectVisibility.Rendered;
			// The sky spheres use manual update, so their World is set explicitly here and in
			// Update. Skies are scaled by 50 and the water by 75.
			skyWorld = Matrix.CreateScale( 50 );
			sky.World = skyWorld;

			sky2 = new SceneObject( content.Load<Model>( weatherPath + "SkySphere" ) );
			sky2.UpdateType = UpdateType.Manual;
			// The second sky is loaded but not rendered. Its visibility is not changed anywhere in
			// this class.
			sky2.Visibility = ObjectVisibility.None;
			sky2World = Matrix.CreateScale( 50 );
			sky2.World = sky2World;

			water = new SceneObject( content.Load<Model>( weatherPath + "WaterPlane" ) );
			water.UpdateType = UpdateType.Manual;
			water.Visibility = ObjectVisibility.Rendered;
			waterWorld = Matrix.CreateScale( 75 );
			water.World = waterWorld;

			lightRig = content.Load<Scene>( weatherPath + "Lights" );
			environment = content.Load<SceneEnvironment>( weatherPath + "Environment" );
		}

		public void Unload()
		{
			sky.Clear();
			sky = null;
			sky2.Clear();
			sky2 = null;

			water.Clear();
			water = null;

			lightRig.Dispose();
			lightRig = null;

			environment.Dispose();
			environment = null;

			if( content != null ) {
				content.Unload();
				content = null;
			}
		}

		public void Update( GameTime gameTime, Vector3 cameraPosition )
		{
			// Y is pinned to 0, so the sky follows the camera only across the ground plane. The
			// rotation is a fixed -0.02 degrees per call, so its speed depends on how often Update
			// is called, not on gameTime.
			skyWorld.Translation = new Vector3(cameraPosition.X, 0, cameraPosition.Z);
			
			//Update sky rotation
			skyWorld *= Matrix.CreateRotationY(MathHelper.ToRadians(.02f) * -1);
			sky.World = skyWorld;
		}

		public void Update( GameTime gameTime, BaseCamera[] cameras )
		{
			// In the split-screen variant, each sky sphere follows its own camera. The cameras
			// array needs at least two entries.
			skyWorld.Translation = new Vector3( cameras[0].Position.X, 0, cameras[0].Position.Z );
			skyWorld *= Matrix.CreateRotationY( MathHelper.ToRadians( .02f ) * -1 );
			sky.World = skyWorld;

			sky2World.Translation = new Vector3( cameras[1].Position.X, 0, cameras[1].Position.Z );
			sky2World *= Matrix.CreateRotationY( MathHelper.ToRadians( .02f ) * -1 );
			sky2.World = sky2World;
		}

		public void UpdateWater( Texture2D reflectionTexture, Vector3 cameraPosition )
		{
			// Every water mesh effect must expose CameraPosition and ReflectTexture parameters, or
			// the indexer lookup returns no parameter to set.
			for( int i = 0; i < water.RenderableMeshes.Count; i++ ) {
				water.RenderableMeshes[ i ].Effect.Parameters[ "CameraPosition" ].SetValue( cameraPosition );
				water.RenderableMeshes[ i ].Effect.Parameters[ "ReflectTexture" ].SetValue( ( reflectionTexture ) );
			}	
		}

		public void EnableWater( bool enable )
		{
			for( int i = 0; i < water.RenderableMeshes.Count; i++ ) {
				water.RenderableMeshes[ i ].Effect.Parameters[ "EnableReflection" ].SetValue( enable );
			}
		}

		public void SubmitToRender()
		{
			// ClearFromRender removes this same set of five objects.
			RenderManager.Instance.Submit( sky );
			RenderManager.Instance.Submit( sky2 );
			RenderManager.Instance.Submit( lightRig );
			RenderManager.Instance.Submit( environment );
			RenderManager.Instance.Submit( water );
		}

		public void ClearFromRender()
		{
			RenderManager.Instance.Remove(sky);
			RenderManager.Instance.Remove( sky2 );
			RenderManager.Instance.Remove( lightRig );
			RenderManager.Instance.Remove( environment );
			RenderManager.Instance.Remove( water );
		}
	}
}
