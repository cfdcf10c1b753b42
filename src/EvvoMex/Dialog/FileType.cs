using System;
using System.Collections.Generic;
using Kofax.Eclipse.Base;

namespace EvvoMex.Dialog
{
    /// <summary>
    /// One file type converter in the setup dialog's list, shown by its name.
    /// </summary>
    internal class FileType
    {
        private readonly IDocumentOutputConverter m_Converter;
        private readonly IJob m_Job;
        private readonly IDictionary<string, string> m_ReleaseData;

        internal FileType(IExporter exporter, IJob job, IDictionary<string, string> releaseData)
        {
            m_Converter = (IDocumentOutputConverter)exporter;
            m_Job = job;
            m_ReleaseData = releaseData;
        }

        internal Guid Id { get { return m_Converter.Id; } }

        internal bool IsCustomizable { get { return m_Converter.IsCustomizable; } }

        /// <summary>
        /// Shows the converter's own settings.
        /// </summary>
        internal void Setup()
        {
            m_Converter.Setup(m_Job, m_ReleaseData);
        }

        public override string ToString()
        {
            return m_Converter.Name;
        }
    }
}
