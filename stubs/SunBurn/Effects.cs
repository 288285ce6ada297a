// Stand-in for the SunBurn renderer (SynapseGaming.LightingSystem.Effects and .Effects.Deferred):
// the material effects SunBurn gives models. They derive from MonoGame's BasicEffect, so a model's
// effect is at once a DeferredObjectEffect, a BaseMaterialEffect and a BasicEffect, and draws like
// one. DeferredObjectEffectReader takes the place of MonoGame's BasicEffect content reader, so
// models loaded from content come out with these effects.
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SynapseGaming.LightingSystem.Effects
{
    /// <summary>
    /// A material: an effect with a diffuse map.
    /// </summary>
    public abstract class BaseMaterialEffect : BasicEffect
    {
        protected BaseMaterialEffect(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
        }

        protected BaseMaterialEffect(BaseMaterialEffect cloneSource)
            : base(cloneSource)
        {
        }

        /// <summary>
        /// The diffuse texture; null draws without one.
        /// </summary>
        public Texture2D DiffuseMapTexture
        {
            get { return Texture; }
            set
            {
                Texture = value;
                TextureEnabled = value != null;
            }
        }
    }
}

namespace SynapseGaming.LightingSystem.Effects.Deferred
{
    /// <summary>
    /// The material effect of objects drawn by the deferred renderer.
    /// </summary>
    public class DeferredObjectEffect : SynapseGaming.LightingSystem.Effects.BaseMaterialEffect
    {
        private bool skinned;

        public DeferredObjectEffect(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
        }

        protected DeferredObjectEffect(DeferredObjectEffect cloneSource)
            : base(cloneSource)
        {
            skinned = cloneSource.skinned;
        }

        /// <summary>
        /// Whether the geometry is skinned by bone transforms.
        /// </summary>
        public bool Skinned
        {
            get { return skinned; }
            set { skinned = value; }
        }

        /// <summary>
        /// Returns a copy of this effect, itself a DeferredObjectEffect.
        /// </summary>
        public override Effect Clone()
        {
            return new DeferredObjectEffect(this);
        }
    }

    /// <summary>
    /// Reads the material a BasicEffect is written with in content (texture reference, diffuse,
    /// emissive and specular colours, specular power, alpha, vertex colours) into a
    /// DeferredObjectEffect.
    /// </summary>
    public class DeferredObjectEffectReader : ContentTypeReader<DeferredObjectEffect>
    {
        /// <summary>
        /// The spellings under which content names MonoGame's (and XNA's) BasicEffect reader.
        /// </summary>
        private static readonly string[] basicEffectReaderNames = new string[]
        {
            "Microsoft.Xna.Framework.Content.BasicEffectReader",
            "Microsoft.Xna.Framework.Content.BasicEffectReader, MonoGame.Framework",
            "Microsoft.Xna.Framework.Content.BasicEffectReader, Microsoft.Xna.Framework.Graphics, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553",
        };

        /// <summary>
        /// Makes this reader read everything written for the BasicEffect reader.
        /// </summary>
        public static void Register()
        {
            foreach (string name in basicEffectReaderNames)
                ContentTypeReaderManager.AddTypeCreator(name, delegate { return new DeferredObjectEffectReader(); });
        }

        protected override DeferredObjectEffect Read(ContentReader input, DeferredObjectEffect existingInstance)
        {
            IGraphicsDeviceService graphics = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            DeferredObjectEffect effect = new DeferredObjectEffect(graphics.GraphicsDevice);

            effect.DiffuseMapTexture = input.ReadExternalReference<Texture>() as Texture2D;
            effect.DiffuseColor = input.ReadVector3();
            effect.EmissiveColor = input.ReadVector3();
            effect.SpecularColor = input.ReadVector3();
            effect.SpecularPower = input.ReadSingle();
            effect.Alpha = input.ReadSingle();
            effect.VertexColorEnabled = input.ReadBoolean();
            return effect;
        }
    }
}
