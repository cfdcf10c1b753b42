using System.Drawing;
using System.Drawing.Imaging;
using Kofax.Eclipse.Base;

namespace GALRANIA.Common
{
    /// <summary>
    /// The document as it is, except that its page images carry the demonstration stamp. The
    /// stamped images are written into the TempDirectory.
    /// </summary>
    internal class StampedDocument : IDocument
    {
        private readonly IDocument m_Document;

        /// <summary>
        /// A page whose image is a stamped copy of the original page's image.
        /// </summary>
        private class StampedPage : IPage
        {
            private readonly string m_FileName;

            internal StampedPage(string fileName)
            {
                m_FileName = fileName;
            }

            public string FileName { get { return m_FileName; } }
        }

        internal StampedDocument(IDocument document)
        {
            m_Document = document;
        }

        public int Number { get { return m_Document.Number; } }

        public int PageCount { get { return m_Document.PageCount; } }

        public IPage GetPage(int index)
        {
            string stampedFile = TempDirectory.NewShortFileName(".png");
            // The resource manager keeps the stamp, so it is not disposed here.
            Bitmap stamp = CommonRes.DemoStamp;
            using (Image image = Image.FromFile(m_Document.GetPage(index).FileName))
            using (Bitmap page = new Bitmap(image))
            {
                page.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                using (Graphics graphics = Graphics.FromImage(page))
                {
                    // The stamp spans half the page's width, centred on the page.
                    int width = page.Width / 2;
                    int height = stamp.Height * width / stamp.Width;
                    graphics.DrawImage(stamp, (page.Width - width) / 2, (page.Height - height) / 2, width, height);
                }
                page.Save(stampedFile, ImageFormat.Png);
            }
            return new StampedPage(stampedFile);
        }

        public int IndexDataCount { get { return m_Document.IndexDataCount; } }

        public string GetIndexDataValue(int index)
        {
            return m_Document.GetIndexDataValue(index);
        }
    }
}
