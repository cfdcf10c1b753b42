using System;
using System.Xml;

namespace GALRANIA.Common
{
    /// <summary>
    /// Settings read from Kofax Express application profile attributes
    /// </summary>
    internal class AppProfileSettings
    {
        private readonly string m_ThemeName;

        /// <summary>
        /// Express's main window theme name in user's application profile
        /// </summary>
        internal string ThemeName
        {
            get 
            {
                try
                {
                    // The live theme of the running main window is preferred; any failure there
                    // falls back to the value stored in the profile.
                    return Utilities.KofaxExpressMainWindow().ThemesManager.CurrentTheme.Name;
                }
                catch (Exception)
                {
                    return m_ThemeName; 
                }
            }
        }

        /// <summary>
        /// Refresh settings from XML profile every time the instance is requested because the profile could
        /// have been changed in other modules
        /// </summary>
        internal static AppProfileSettings Instance
        {
            get
            {
                XmlDocument doc = new XmlDocument();
                // The profile file is loaded on every access to Instance, so each read costs a
                // file parse.
                doc.Load(Utilities.GetSpecialName(Utilities.SpecialName.ExpressAppProfileName, ""));

                XmlNode root = doc.DocumentElement;

                // Only a profile whose root element is SerializedRoot is accepted.
                if ((null == root) || ("SerializedRoot" != root.Name))
                {
                    throw new Exception("Application profile: Unexpected format.");
                }
                
                return new AppProfileSettings(root.SelectSingleNode("AppSettings/Members"));
            }
        }

        private AppProfileSettings(XmlNode members)
        {
            // A missing AppSettings/Members or ThemeName node makes this constructor throw a
            // NullReferenceException.
            m_ThemeName = members.SelectSingleNode("ThemeName").InnerText;
        }
    }
}
