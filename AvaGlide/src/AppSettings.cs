using SynapseGaming.LightingSystem.Core;

namespace AvaGlide
{
    /// <summary>
    /// Game-wide settings that are fixed for a run, read through CurrentSettings.
    /// </summary>
    class AppSettings
    {
        private static AppSettings currentSettings = new AppSettings();

        private ObjectVisibility objectVisibility = ObjectVisibility.RenderedAndCastShadows;

        /// <summary>
        /// The settings in use.
        /// </summary>
        public static AppSettings CurrentSettings
        {
            get { return currentSettings; }
        }

        /// <summary>
        /// How shown challenge objects are rendered: drawn, and casting shadows.
        /// </summary>
        public ObjectVisibility ObjectVisibility
        {
            get { return objectVisibility; }
        }
    }
}
