using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Kofax.Eclipse.Base;

namespace HostExample
{
    /// <summary>
    /// A job and its one batch, read from a job file (UTF-8 text):
    /// <code>
    /// Barcode;Vendor                           the index field labels, separated by ';'
    /// page1.png,page2.png;4711-0001;ACME Ltd   one document a line: its page image files,
    ///                                          separated by ',', then ';' and its index values
    /// </code>
    /// Image paths are relative to the job file's folder; empty lines are skipped.
    /// </summary>
    internal class HostJob : IJob, IBatch
    {
        #region Fields
        private readonly string m_Name;
        private readonly IIndexField[] m_IndexFields;
        private readonly List<HostDocument> m_Documents = new List<HostDocument>();
        #endregion

        #region Constructors
        internal HostJob(string jobFile)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(jobFile));
            string[] lines = File.ReadAllLines(jobFile, Encoding.UTF8);
            if (0 == lines.Length)
            {
                throw new Exception("The job file is empty: " + jobFile);
            }

            m_Name = Path.GetFileNameWithoutExtension(jobFile);
            m_IndexFields = (0 == lines[0].Length) ?
                            new IIndexField[0] :
                            lines[0].Split(';').Select(label => (IIndexField)new HostIndexField(label.Trim())).ToArray();

            foreach (string line in lines.Skip(1).Where(line => 0 < line.Trim().Length))
            {
                string[] parts = line.Split(';');
                string[] pages = parts[0].Split(',')
                                         .Select(page => Path.Combine(folder, page.Trim()))
                                         .ToArray();
                m_Documents.Add(new HostDocument(m_Documents.Count + 1, pages,
                                                 parts.Skip(1).ToList(), m_IndexFields.Length));
            }
        }
        #endregion

        #region IJob and IBatch members
        public IIndexField[] IndexFields { get { return m_IndexFields; } }

        public string Name { get { return m_Name; } }

        public int FirstDocumentNumber { get { return 1; } }

        public int DocumentCount { get { return m_Documents.Count; } }

        /// <summary>
        /// The document by its number, 1 to DocumentCount.
        /// </summary>
        public IDocument GetDocument(int number)
        {
            return m_Documents[number - 1];
        }
        #endregion
    }

    /// <summary>
    /// One index field of the job, known by its label.
    /// </summary>
    internal class HostIndexField : IIndexField
    {
        private readonly string m_Label;

        internal HostIndexField(string label)
        {
            m_Label = label;
        }

        public string Label { get { return m_Label; } }
    }

    /// <summary>
    /// One scanned document: its page images and its index values.
    /// </summary>
    internal class HostDocument : IDocument
    {
        #region Fields
        private readonly int m_Number;
        private readonly string[] m_Pages;
        private readonly List<string> m_Values;
        private readonly int m_IndexDataCount;
        #endregion

        internal HostDocument(int number, string[] pages, List<string> values, int indexDataCount)
        {
            m_Number = number;
            m_Pages = pages;
            m_Values = values;
            m_IndexDataCount = indexDataCount;
        }

        #region IDocument members
        public int Number { get { return m_Number; } }

        public int PageCount { get { return m_Pages.Length; } }

        public IPage GetPage(int index)
        {
            return new HostPage(m_Pages[index]);
        }

        /// <summary>
        /// One value for each of the job's index fields.
        /// </summary>
        public int IndexDataCount { get { return m_IndexDataCount; } }

        /// <summary>
        /// The value as written in the job file; null when the line ends before it.
        /// </summary>
        public string GetIndexDataValue(int index)
        {
            return ((0 <= index) && (index < m_Values.Count)) ? m_Values[index] : null;
        }
        #endregion
    }

    /// <summary>
    /// One page: its image file.
    /// </summary>
    internal class HostPage : IPage
    {
        private readonly string m_FileName;

        internal HostPage(string fileName)
        {
            m_FileName = fileName;
        }

        public string FileName { get { return m_FileName; } }
    }

    /// <summary>
    /// The host's own licence, handed to the connector as licenseData.
    /// </summary>
    internal class HostApplication : IApplication
    {
        public string SerialNumber { get { return "KE-3200-0001-DEMO"; } }

        /// <summary>
        /// The host itself is licensed.
        /// </summary>
        public int LicenseLevel { get { return 1; } }
    }
}
