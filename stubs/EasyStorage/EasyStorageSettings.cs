// Stand-in for the EasyStorage library's EasyStorageSettings and Language (save-device helper for
// XNA): the global settings of the save devices.
using System;

namespace EasyStorage
{
    /// <summary>
    /// The languages a title's storage containers may be named in.
    /// </summary>
    public enum Language
    {
        English,
    }

    /// <summary>
    /// Settings shared by every save device.
    /// </summary>
    public static class EasyStorageSettings
    {
        private static Language[] supportedLanguages = { Language.English };

        /// <summary>
        /// Sets the languages the title supports, so devices only look for containers in those
        /// languages. The folders used here are named the same in every language.
        /// </summary>
        public static void SetSupportedLanguages(params Language[] languages)
        {
            supportedLanguages = languages;
        }
    }
}
