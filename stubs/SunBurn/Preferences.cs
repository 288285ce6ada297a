// Stand-in for the SunBurn renderer (SynapseGaming.LightingSystem.Core): the detail and sampling
// settings the game hands the renderer, and the object visibility and update kinds. The stand-in
// draws no 3D scene, so it only keeps these values.

namespace SynapseGaming.LightingSystem.Core
{
    /// <summary>
    /// How much detail a part of the renderer uses.
    /// </summary>
    public enum DetailPreference
    {
        UltraLow,
        Low,
        Medium,
        High,
    }

    /// <summary>
    /// How textures are filtered.
    /// </summary>
    public enum SamplingPreference
    {
        Bilinear,
        Anisotropic,
    }

    /// <summary>
    /// Whether an object is drawn and whether it casts shadows. Several spellings name the same
    /// value, so whichever the caller sets, the same visibility is read back.
    /// </summary>
    public enum ObjectVisibility
    {
        /// <summary>Neither drawn nor casting shadows.</summary>
        None = 0,
        /// <summary>Same as None.</summary>
        Hidden = None,
        /// <summary>Drawn without casting shadows.</summary>
        Rendered = 1,
        /// <summary>Drawn when it is in view, without casting shadows: same as Rendered.</summary>
        WhenRequired = Rendered,
        /// <summary>Drawn and casting shadows.</summary>
        RenderedAndCastShadows = 3,
        /// <summary>Same as RenderedAndCastShadows.</summary>
        RenderedAndCastsShadows = RenderedAndCastShadows,
        /// <summary>Everything: drawn and casting shadows.</summary>
        RenderAll = RenderedAndCastShadows,
    }

    /// <summary>
    /// How an object's transform is updated. Dynamic is Automatic and Static is None under other
    /// names.
    /// </summary>
    public enum UpdateType
    {
        /// <summary>Never moves.</summary>
        None = 0,
        /// <summary>Same as None.</summary>
        Static = None,
        /// <summary>May move every frame.</summary>
        Automatic = 1,
        /// <summary>Same as Automatic.</summary>
        Dynamic = Automatic,
        /// <summary>Moves only when its owner sets it.</summary>
        Manual = 2,
    }

    /// <summary>
    /// A package of renderer settings applied to a scene.
    /// </summary>
    public class SystemPreferences
    {
        #region Fields
        private DetailPreference effectDetail = DetailPreference.High;
        private DetailPreference postProcessingDetail = DetailPreference.High;
        private DetailPreference shadowDetail = DetailPreference.High;
        private DetailPreference lightingDetail = DetailPreference.High;
        private SamplingPreference textureSampling = SamplingPreference.Anisotropic;
        private int maxAnisotropy = 4;
        private float shadowQuality = 1.0f;
        #endregion

        #region Properties
        public DetailPreference EffectDetail
        {
            get { return effectDetail; }
            set { effectDetail = value; }
        }

        public DetailPreference PostProcessingDetail
        {
            get { return postProcessingDetail; }
            set { postProcessingDetail = value; }
        }

        public DetailPreference ShadowDetail
        {
            get { return shadowDetail; }
            set { shadowDetail = value; }
        }

        public DetailPreference LightingDetail
        {
            get { return lightingDetail; }
            set { lightingDetail = value; }
        }

        public SamplingPreference TextureSampling
        {
            get { return textureSampling; }
            set { textureSampling = value; }
        }

        public int MaxAnisotropy
        {
            get { return maxAnisotropy; }
            set { maxAnisotropy = value; }
        }

        public float ShadowQuality
        {
            get { return shadowQuality; }
            set { shadowQuality = value; }
        }
        #endregion
    }
}
