using System;
using System.Globalization;
using System.IO;

namespace GALRANIA.Common
{
    /// <summary>
    /// The connector's folder for temporary files during one release: opened by StartRelease and
    /// deleted, with what is left in it, by EndRelease.
    /// </summary>
    internal static class TempDirectory
    {
        private static readonly Random m_Random = new Random();
        private static string m_Directory;
        private static int m_MaxNumber;

        /// <summary>
        /// Makes a fresh folder for the connector under the temp directory.
        /// </summary>
        /// <param name="name">The connector's id, naming the folder</param>
        /// <param name="maxNumber">Upper bound of the numbers that name the files, which keeps
        /// the names short</param>
        internal static void Open(string name, int maxNumber)
        {
            m_Directory = Path.Combine(Path.GetTempPath(), name + " " + Guid.NewGuid().ToString("N"));
            m_MaxNumber = maxNumber;
            Directory.CreateDirectory(m_Directory);
        }

        /// <summary>
        /// A new, unused file name in the folder: a hexadecimal number and the extension.
        /// </summary>
        internal static string NewShortFileName(string extension)
        {
            string fileName;
            do
            {
                fileName = Path.Combine(m_Directory,
                                        m_Random.Next(m_MaxNumber).ToString("x", CultureInfo.InvariantCulture) + extension);
            }
            while (File.Exists(fileName));
            return fileName;
        }

        internal static void Close()
        {
            if ((null != m_Directory) && Directory.Exists(m_Directory))
            {
                Directory.Delete(m_Directory, true);
            }
            m_Directory = null;
        }
    }
}
