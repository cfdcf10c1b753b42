using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Kofax.Eclipse.Base;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace HostExample
{
    /// <summary>
    /// The host's PDF file type: one PDF page for each page image, re-encoded as JPEG. Its one
    /// setting, the JPEG quality, is kept in the host's releaseData.
    /// </summary>
    internal class PdfConverter : IDocumentOutputConverter
    {
        #region Fields
        internal const string QualityKey = "PDF.JpegQuality";
        private const int DefaultQuality = 75;

        private readonly IDictionary<string, string> m_ReleaseData;
        #endregion

        internal PdfConverter(IDictionary<string, string> releaseData)
        {
            m_ReleaseData = releaseData;
        }

        #region IDocumentOutputConverter members
        public Guid Id { get { return new Guid("{2B1F36CB-D295-45C4-85CB-11D743DFDBE4}"); } }

        public string Name { get { return "PDF"; } }

        public string DefaultExtension { get { return "pdf"; } }

        public bool IsCustomizable { get { return true; } }

        /// <summary>
        /// Shows the quality setting; OK stores it in releaseData.
        /// </summary>
        public void Setup(IJob job, IDictionary<string, string> releaseData)
        {
            using (Form form = new Form())
            using (NumericUpDown quality = new NumericUpDown())
            using (Button ok = new Button())
            using (Button cancel = new Button())
            {
                form.Text = "PDF settings";
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = form.MaximizeBox = form.ShowInTaskbar = false;
                form.ClientSize = new Size(260, 90);
                form.Controls.Add(new Label { Text = "JPEG quality:", Location = new Point(12, 17), AutoSize = true });
                quality.SetBounds(120, 14, 70, 20);
                quality.Minimum = 1;
                quality.Maximum = 100;
                quality.Value = GetQuality(releaseData);
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(92, 52, 75, 25);
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(173, 52, 75, 25);
                form.Controls.AddRange(new Control[] { quality, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                if (DialogResult.OK == form.ShowDialog())
                {
                    releaseData[QualityKey] = ((int)quality.Value).ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Writes the document's pages into one PDF file, one page for each page image.
        /// </summary>
        public void Convert(IDocument document, string fileName)
        {
            using (PdfDocument pdf = new PdfDocument())
            {
                for (int i = 0; i < document.PageCount; i++)
                {
                    using (MemoryStream jpeg = Jpeg(document.GetPage(i).FileName, GetQuality(m_ReleaseData)))
                    using (XImage image = XImage.FromStream(jpeg))
                    {
                        PdfPage page = pdf.AddPage();
                        page.Width = XUnit.FromPoint(image.PointWidth);
                        page.Height = XUnit.FromPoint(image.PointHeight);
                        using (XGraphics graphics = XGraphics.FromPdfPage(page))
                        {
                            graphics.DrawImage(image, 0, 0, image.PointWidth, image.PointHeight);
                        }
                    }
                }
                pdf.Save(fileName);
            }
        }
        #endregion

        #region PDF
        /// <summary>
        /// The stored quality, or the default when none (or no valid one) is stored.
        /// </summary>
        private static int GetQuality(IDictionary<string, string> releaseData)
        {
            string text;
            int quality;
            return (releaseData.TryGetValue(QualityKey, out text) &&
                    int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out quality) &&
                    (1 <= quality) && (quality <= 100)) ? quality : DefaultQuality;
        }

        /// <summary>
        /// The page image re-encoded as JPEG at the quality given.
        /// </summary>
        private static MemoryStream Jpeg(string imageFile, int quality)
        {
            MemoryStream jpeg = new MemoryStream();
            using (Image image = Image.FromFile(imageFile))
            using (Bitmap rgb = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb))
            using (EncoderParameters parameters = new EncoderParameters(1))
            {
                rgb.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                using (Graphics graphics = Graphics.FromImage(rgb))
                {
                    graphics.Clear(Color.White);
                    graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                }
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                rgb.Save(jpeg, ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid), parameters);
            }
            jpeg.Position = 0;
            return jpeg;
        }
        #endregion
    }
}
