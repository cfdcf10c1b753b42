using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using Kofax.Eclipse.Base;

namespace GALRANIA.Common
{
    /// <summary>
    /// Small helpers shared by the connector's classes.
    /// </summary>
    internal static class Utilities
    {
        /// <summary>
        /// Folders and files that the connector and its host keep under the user's local
        /// application data.
        /// </summary>
        internal enum SpecialName
        {
            ExportLogDirectory,
            ConnectorDataDirectory,
            ExpressAppProfileName
        }

        /// <summary>
        /// The list's item at the index, or null outside the list.
        /// </summary>
        internal static string GetValue(List<string> values, int index)
        {
            return ((0 <= index) && (index < values.Count)) ? values[index] : null;
        }

        internal static string GetAssemblyVersion(Type type)
        {
            return type.Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// The pages of all the batch's documents, numbered as VerifyBarcodes numbers them.
        /// </summary>
        internal static int BatchPageCount(IBatch batch)
        {
            int pages = 0;
            for (int i = batch.FirstDocumentNumber; i <= batch.DocumentCount; i++)
            {
                pages += batch.GetDocument(i).PageCount;
            }
            return pages;
        }

        /// <summary>
        /// Gives the connector's own windows the skin of the host's main window.
        /// </summary>
        internal static void SetThemeName(string themeName)
        {
            UserLookAndFeel.Default.SetSkinStyle(themeName);
        }

        /// <summary>
        /// The connector is built for the host SDK 3.1 and 3.2.
        /// </summary>
        internal static bool IsExpectedKofaxExpressVersion()
        {
            Version version = typeof(IReleaseScript2).Assembly.GetName().Version;
            return (3 == version.Major) && ((1 == version.Minor) || (2 == version.Minor));
        }

        /// <param name="stringId">The connector's id, naming its folders; not used for the
        /// host's application profile.</param>
        internal static string GetSpecialName(SpecialName name, string stringId)
        {
            string localData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            switch (name)
            {
                case SpecialName.ExportLogDirectory:
                    return Path.Combine(localData, "GALRANIA", stringId, "Log");
                case SpecialName.ConnectorDataDirectory:
                    return Path.Combine(localData, "GALRANIA", stringId, "Data");
                default:
                    return Path.Combine(localData, "Kofax Express", "AppProfile.xml");
            }
        }

        /// <summary>
        /// The host's main window among the open forms: the one with a ThemesManager. It is the
        /// host's own type, so it is reached late-bound.
        /// </summary>
        internal static dynamic KofaxExpressMainWindow()
        {
            foreach (Form form in Application.OpenForms)
            {
                if (null != form.GetType().GetProperty("ThemesManager"))
                {
                    return form;
                }
            }
            throw new Exception("Kofax Express main window not found.");
        }
    }
}
