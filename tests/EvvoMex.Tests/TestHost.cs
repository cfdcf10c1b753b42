using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using EvvoMex;
using GALRANIA.Common;
using Kofax.Eclipse.Base;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvvoMex.Tests
{
    /// <summary>
    /// The host's side of the connector, as the host hands it in: a job, a batch of documents, a
    /// converter and the licence data.
    /// </summary>
    internal class Field : IIndexField
    {
        public string Label { get; set; }
    }

    internal class Job : IJob
    {
        public IIndexField[] IndexFields { get; set; }

        internal Job(params string[] labels)
        {
            IndexFields = labels.Select(l => (IIndexField)new Field { Label = l }).ToArray();
        }
    }

    internal class Page : IPage
    {
        public string FileName { get; set; }
    }

    internal class Document : IDocument
    {
        internal string[] Values;
        internal string[] Pages;

        public int Number { get; set; }
        public int PageCount { get { return Pages.Length; } }
        public IPage GetPage(int index) { return new Page { FileName = Pages[index] }; }
        public int IndexDataCount { get { return Values.Length; } }
        public string GetIndexDataValue(int index) { return Values[index]; }
    }

    internal class Batch : IBatch
    {
        internal readonly List<Document> Documents = new List<Document>();

        public string Name { get { return "Batch 1"; } }
        public int FirstDocumentNumber { get { return 1; } }
        public int DocumentCount { get { return Documents.Count; } }
        public IDocument GetDocument(int number) { return Documents[number - 1]; }
    }

    internal class License : IApplication
    {
        public string SerialNumber { get { return "TEST-0001"; } }
        public int LicenseLevel { get { return 1; } }
    }

    /// <summary>
    /// The host's PDF file type; its file holds the centre pixel of each page image it is given,
    /// so that a test sees what the pages showed.
    /// </summary>
    internal class Converter : IDocumentOutputConverter
    {
        internal static readonly Guid PdfId = new Guid("{2B1F36CB-D295-45C4-85CB-11D743DFDBE4}");

        public Guid Id { get; set; } = PdfId;
        public string Name { get { return "PDF"; } }
        public string DefaultExtension { get { return "pdf"; } }
        public bool IsCustomizable { get { return true; } }
        public void Setup(IJob job, IDictionary<string, string> releaseData) { }

        public void Convert(IDocument document, string fileName)
        {
            File.WriteAllLines(fileName, Enumerable.Range(0, document.PageCount).Select(i =>
            {
                using (Bitmap page = new Bitmap(document.GetPage(i).FileName))
                {
                    return page.GetPixel(page.Width / 2, page.Height / 2).Name;
                }
            }));
        }
    }

    /// <summary>
    /// Each test gets its own user data folder (connector data, host profile) and SAP system.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "EvvoMexTests", Guid.NewGuid().ToString("N"));
        protected readonly string PageImage;
        internal readonly Job Job = new Job("Barcode", "Vendor");

        protected HostTest()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("SAP_STANDIN_ROOT", Path.Combine(Root, "sap"));
            string profile = Utilities.GetSpecialName(Utilities.SpecialName.ExpressAppProfileName, "");
            Directory.CreateDirectory(Path.GetDirectoryName(profile));
            File.WriteAllText(profile, "<SerializedRoot><AppSettings><Members><ThemeName>Blue</ThemeName></Members></AppSettings></SerializedRoot>");
            PageImage = Path.Combine(Root, "page.png");
            using (Bitmap page = new Bitmap(40, 60))
            {
                page.Save(PageImage);
            }
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }

        protected string SapFolder { get { return Path.Combine(Root, "sap", "localhost"); } }

        internal static SapSettings Settings(ArchivingScenario scenario)
        {
            SapSettings settings = SapSettings.Deserialize(ExportConnector.StringId, new MemoryStream());
            settings.ClientNumber = "100";
            settings.UserName = "user";
            settings.Password = "secret";
            settings.SapServer = "localhost";
            settings.RepositoryId = "A1";
            settings.ArchivingScenario = scenario;
            settings.LateBarcode = "Barcode";
            settings.EarlyBarcode = "barcode";
            settings.DocumentType = "INV-<IndexValue2>-<DocumentNumber>";
            return settings;
        }

        internal Batch NewBatch(int documents, int pagesEach = 1)
        {
            Batch batch = new Batch();
            for (int i = 1; i <= documents; i++)
            {
                batch.Documents.Add(new Document
                {
                    Number = i,
                    Values = new[] { "BC" + i, "Vendor" + i },
                    Pages = Enumerable.Repeat(PageImage, pagesEach).ToArray()
                });
            }
            return batch;
        }

        /// <summary>
        /// Starts a release as the host does, with the settings handed in as a stream.
        /// </summary>
        internal ExportConnector StartRelease(SapSettings settings, params IExporter[] exporters)
        {
            ExportConnector connector = new ExportConnector();
            MemoryStream stream = new MemoryStream();
            settings.Serialize(ExportConnector.StringId, stream);
            connector.DeserializeSettings(new MemoryStream(stream.ToArray()));
            connector.StartRelease(exporters.Length == 0 ? new IExporter[] { new Converter() } : exporters,
                                   Job.IndexFields, new Dictionary<string, string>(), new License());
            return connector;
        }

        /// <summary>
        /// Exports a batch as the host does; EndRelease runs whatever happens.
        /// </summary>
        internal void Export(SapSettings settings, Batch batch)
        {
            ExportConnector connector = StartRelease(settings);
            try
            {
                connector.StartBatch(batch);
                foreach (Document doc in batch.Documents)
                {
                    connector.Release(doc);
                }
                connector.EndBatch(batch, null, ReleaseResult.Succeeded);
            }
            finally
            {
                connector.EndRelease(null, ReleaseResult.Succeeded);
            }
        }

        /// <summary>
        /// The texts of the message boxes that AnswerMessageBoxes closed.
        /// </summary>
        internal readonly List<string> Shown = new List<string>();

        /// <summary>
        /// Runs the action; each message box it shows is closed with the answer given. While no
        /// box is open, each tick posts the next step to the open form, such as a modal dialog, so
        /// that a message box the step shows is answered too.
        /// </summary>
        internal void AnswerMessageBoxes(DialogResult answer, Action action, params Action<Form>[] steps)
        {
            Queue<Action<Form>> next = new Queue<Action<Form>>(steps);
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    List<XtraMessageBoxForm> boxes = Application.OpenForms.OfType<XtraMessageBoxForm>().ToList();
                    foreach (XtraMessageBoxForm box in boxes)
                    {
                        Shown.Add(box.MessageText);
                        box.DialogResult = answer;
                    }
                    Form form = Application.OpenForms.Cast<Form>().LastOrDefault();
                    if (boxes.Count == 0 && next.Count > 0 && form != null)
                    {
                        form.BeginInvoke(next.Dequeue(), form);
                    }
                };
                timer.Start();
                action();
            }
        }
    }
}
