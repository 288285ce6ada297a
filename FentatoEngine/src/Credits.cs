using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;

using System.Xml.Serialization;

namespace Fentato.Engine
{
    /// <summary>
    /// Loaded with XmlSerializer, which maps public fields to XML elements by name. Renaming a
    /// field changes the element the file must use.
    /// </summary>
    [System.Serializable]
    public class Credits
    {
        #region Static Loading

        // serializer created only once
        static XmlSerializer creditsSerializer = new XmlSerializer(typeof(Credits));
        
        public static Credits LoadCredits(string fileName)
        {
            Credits credits = null;

            // A missing file or malformed XML throws out of this method; nothing is caught.
            using (StreamReader reader = new StreamReader(fileName))
            {
                credits = (Credits)creditsSerializer.Deserialize(reader);
            }

            return credits;
        }

        #endregion//Static Loading

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor.
        /// </summary>
        public Credits()
        {
        }

        #region Fields

        // Credits Page
        public string Title;
        public string TitleFont;
        public string TitleLogoFileName;
        public Color TitleColour;
        public float TitleSpacing;
        public float TitleLogoSpacing;

        public string ConnectingText;
        public string ConnectingTextFont;
        public Color ConnectingTextColour;
        public float ConnectingTextSpacing;

        // Credits Items
        public string SectionTitleFont;
        public Color SectionTitleColour;
        public float SectionTitleSpacing;

        public float SectionSpacing;

        public string CreditFont;
        public Color CreditColour;
        public float CreditSpacing;

        // Credits properties
        public float StartOffset;    // how long to wait after pressing start to begin showing the Credits page
        public float StartDelay;        // how long to wait after the Credits page shows before starting rolling
        public float StartFadeInTime;   // how quickly Credits fades in
        public float ScrollRate;

        public List<CreditSection> CreditSections;

        #endregion//Fields
    }


    [System.Serializable]
    public class CreditSection
    {
        /// <summary>
        /// XmlSerializer needs this constructor to create each section.
        /// </summary>
        public CreditSection()
        {
        }

        public string SectionTitle;
        public string SectionLogoFileName;

        /// <summary>
        /// Names keep the order they appear in the file.
        /// </summary>
        public List<string> Names;
        
    }
}
