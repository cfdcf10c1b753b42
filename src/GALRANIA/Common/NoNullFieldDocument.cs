using Kofax.Eclipse.Base;

namespace GALRANIA.Common
{
    /// <summary>
    /// The document as it is, except that when any index field value is null, every index field
    /// value reads as null: all index fields are null, or none.
    /// </summary>
    internal class NoNullFieldDocument : IDocument
    {
        private readonly IDocument m_Document;
        private readonly bool m_AnyNull;

        internal NoNullFieldDocument(IDocument document)
        {
            m_Document = document;
            for (int idx = 0; idx < document.IndexDataCount; idx++)
            {
                m_AnyNull |= (null == document.GetIndexDataValue(idx));
            }
        }

        public int Number { get { return m_Document.Number; } }

        public int PageCount { get { return m_Document.PageCount; } }

        public IPage GetPage(int index)
        {
            return m_Document.GetPage(index);
        }

        public int IndexDataCount { get { return m_Document.IndexDataCount; } }

        public string GetIndexDataValue(int index)
        {
            return m_AnyNull ? null : m_Document.GetIndexDataValue(index);
        }
    }
}
