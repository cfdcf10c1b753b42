/*
 * Runs the connector through the same sequence the host uses: settings are deserialized, then
 * StartRelease, StartBatch, Release per document, EndBatch and EndRelease. The SAP side is a
 * folder under each test's root. In it, business-objects.txt lists barcodes SAP already holds, and
 * exports append tab-separated records to barcodes.txt or workitems.txt and write archived files
 * into the repository's folder. Refusals surface as plain Exception objects whose messages start
 * with a space, and they are often shown in a message box as well.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GALRANIA.Common;
using Kofax.Eclipse.Base;
using Xunit;

namespace EvvoMex.Tests
{
    /// <summary>
    /// The connector as the host drives it: settings, release, and the checks before a batch.
    /// </summary>
    public class ExportTests : HostTest
    {
        /// <summary>
        /// The user name and password hold non-ASCII letters and commas to check that such values
        /// survive being written and read back.
        /// </summary>
        [Fact]
        public void SettingsComeBackAsWrittenAndUnreadableOnesAsDefaults()
        {
            SapSettings settings = Settings(ArchivingScenario.EarlyWorkflow);
            settings.UserName = "Jürgen, Ölmühle";
            settings.Password = "pässwörd 1,2";
            settings.SystemNumber = 42;
            settings.Log = true;
            settings.CheckExternalBarcode = false;
            settings.FileType = Guid.NewGuid();
            // The connector reads the written settings and writes them out again. The byte
            // comparison below requires the two outputs to be identical.
            ExportConnector connector = new ExportConnector();
            MemoryStream written = new MemoryStream();
            settings.Serialize(ExportConnector.StringId, written);
            connector.DeserializeSettings(new MemoryStream(written.ToArray()));
            MemoryStream rewritten = new MemoryStream();
            connector.SerializeSettings(rewritten);

            SapSettings back = SapSettings.Deserialize(ExportConnector.StringId, new MemoryStream(rewritten.ToArray()));
            Assert.Equal(written.ToArray(), rewritten.ToArray());
            Assert.Equal("Jürgen, Ölmühle", back.UserName);
            Assert.Equal("pässwörd 1,2", back.Password);
            Assert.Equal(42, back.SystemNumber);
            Assert.Equal(ArchivingScenario.EarlyWorkflow, back.ArchivingScenario);
            Assert.Equal(settings.FileType, back.FileType);
            Assert.False(back.CheckExternalBarcode);

            // Version 0, tab page 1, client "Hello", then the stream ends: nothing read is kept.
            SapSettings unreadable = SapSettings.Deserialize(ExportConnector.StringId, new MemoryStream(Encoding.UTF8.GetBytes("1,0\r\n1,1\r\n5,Hello\r\n")));
            // When the stream ends early, Deserialize returns all defaults rather than the partial
            // values. Tab page 1 and client "Hello" are both dropped.
            Assert.Equal(0, unreadable.TabPageIndex);
            Assert.Equal(string.Empty, unreadable.ClientNumber);
            Assert.Equal("EN", unreadable.Language);
            Assert.Equal("PDF", unreadable.DocumentClass);
            Assert.Equal(Converter.PdfId, unreadable.FileType);
        }

        /// <summary>
        /// Runs once per scenario with two documents. Document i carries index values BC&lt;i&gt;
        /// and Vendor&lt;i&gt;, and business-objects.txt lists BC1 and BC2.
        /// </summary>
        [Theory]
        [InlineData("LateBarcode", "barcodes.txt", "BC2")]
        [InlineData("EarlyBarcode", "barcodes.txt", "BC2")]
        [InlineData("EarlyWorkflow", "workitems.txt", "INV-Vendor2-2")]
        public void ExportArchivesEachStampedDocumentInSap(string scenario, string record, string key)
        {
            Directory.CreateDirectory(SapFolder);
            File.WriteAllLines(Path.Combine(SapFolder, "business-objects.txt"), new[] { "BC1", "BC2" });

            // The settings use DocumentType INV-<IndexValue2>-<DocumentNumber>, so the workflow
            // key for document 2 is INV-Vendor2-2.
            Export(Settings((ArchivingScenario)Enum.Parse(typeof(ArchivingScenario), scenario)), NewBatch(2));

            // The last record belongs to document 2. Its fields are the key, the archived file's
            // base name, the repository and the document class.
            string[] line = File.ReadAllLines(Path.Combine(SapFolder, record)).Last().Split('\t');
            Assert.Equal(key, line[0]);
            Assert.Equal(new[] { "A1", "PDF" }, line.Skip(2));
            string archived = Directory.GetFiles(Path.Combine(SapFolder, "A1"), line[1] + ".*").Single();
            Assert.Equal(".pdf", Path.GetExtension(archived));
            // Not activated: the page that was converted carries the demonstration stamp.
            Assert.Equal("ffd03030", File.ReadAllText(archived).Trim());
        }

        /// <summary>
        /// SAP initially knows only BC1. The first EarlyBarcode export of one document adds one
        /// line to barcodes.txt.
        /// </summary>
        [Fact]
        public void BarcodeChecksRefuseTheBatchNamingTheDocuments()
        {
            Directory.CreateDirectory(SapFolder);
            File.WriteAllLines(Path.Combine(SapFolder, "business-objects.txt"), new[] { "BC1" });
            Export(Settings(ArchivingScenario.EarlyBarcode), NewBatch(1));

            // Under LateBarcode, documents 2 and 3 have no matching barcode and are named in the
            // message. The box shows the same text without the leading space.
            Exception late = Assert.Throws<Exception>(() =>
                AnswerMessageBoxes(DialogResult.OK, () => Export(Settings(ArchivingScenario.LateBarcode), NewBatch(3))));
            Assert.StartsWith(" No matching barcode exists in SAP for documents: 2, 3.", late.Message);
            Assert.Equal(late.Message, " " + Shown.Single());
            // Under EarlyBarcode, document 1's barcode BC1 already exists, so the batch is
            // refused.
            Exception early = Assert.Throws<Exception>(() =>
                AnswerMessageBoxes(DialogResult.OK, () => Export(Settings(ArchivingScenario.EarlyBarcode), NewBatch(2))));
            Assert.StartsWith(" Barcode already exist in SAP for documents: 1.", early.Message);
            File.Delete(Path.Combine(SapFolder, "business-objects.txt"));
            Exception none = Assert.Throws<Exception>(() =>
                AnswerMessageBoxes(DialogResult.OK, () => Export(Settings(ArchivingScenario.LateBarcode), NewBatch(2))));
            Assert.StartsWith(" No matching barcode in SAP for any document.", none.Message);

            // With the internal check off, the two documents export even without
            // business-objects.txt. That leaves 1 + 2 = 3 lines, so none of the refused batches
            // wrote a record.
            SapSettings unchecked_ = Settings(ArchivingScenario.LateBarcode);
            unchecked_.CheckInternalBarcode = false;
            Export(unchecked_, NewBatch(2));
            Assert.Equal(3, File.ReadAllLines(Path.Combine(SapFolder, "barcodes.txt")).Length);
        }

        /// <summary>
        /// Ten documents of ten pages each, 100 pages in total, is the most accepted. Eleven
        /// documents, or one document with 101 pages, is refused.
        /// </summary>
        [Fact]
        public void DemonstrationModeRefusesOverTenDocumentsOrHundredPages()
        {
            ExportConnector connector = StartRelease(Settings(ArchivingScenario.EarlyWorkflow));
            try
            {
                connector.StartBatch(NewBatch(10, 10));
                Exception documents = Assert.Throws<Exception>(() => connector.StartBatch(NewBatch(11)));
                Assert.Contains("demonstration mode, only batches containing up to 10 documents or a total of 100 images", documents.Message);
                Assert.Contains("click 'Activate...'", documents.Message);
                Assert.Throws<Exception>(() => connector.StartBatch(NewBatch(1, 101)));
            }
            finally
            {
                // Ends the release with Failed even after refusals.
                connector.EndRelease(null, ReleaseResult.Failed);
            }
        }

        [Fact]
        public void StartReleaseRefusesWhatItCannotExportWith()
        {
            // The settings' file type is PdfId, so a converter with any other Id cannot be found.
            Exception noConverter = Assert.Throws<Exception>(() =>
                StartRelease(Settings(ArchivingScenario.LateBarcode), new Converter { Id = Guid.NewGuid() }));
            Assert.Equal(" Cannot find file type converter.", noConverter.Message);

            // The job has only Barcode and Vendor, so the field Invoice is refused when the
            // release starts.
            SapSettings noField = Settings(ArchivingScenario.LateBarcode);
            noField.LateBarcode = "Invoice";
            Exception field = Assert.Throws<Exception>(() => StartRelease(noField));
            Assert.Equal(" Express index field 'Invoice', specified for Barcode in the export setup dialog box, does not exist.", field.Message);

            SapSettings unreachable = Settings(ArchivingScenario.EarlyWorkflow);
            // The message includes the server name.
            unreachable.SapServer = "sap.invalid";
            Exception server = Assert.Throws<Exception>(() => StartRelease(unreachable));
            Assert.StartsWith(" Connection to SAP failed:", server.Message);
            Assert.Contains("sap.invalid", server.Message);
            TempDirectory.Close();
        }

        [Fact]
        public void ReleaseReportsABrokenDocumentType()
        {
            SapSettings settings = Settings(ArchivingScenario.EarlyWorkflow);
            // An unclosed tag makes the export fail with a fixed message.
            settings.DocumentType = "INV-<IndexValue2";
            Exception broken = Assert.Throws<Exception>(() => Export(settings, NewBatch(1)));
            Assert.Equal(" Invalid document type.", broken.Message);
        }

        [Fact]
        public void ProductInfosNameTheConnectorAndItsVersion()
        {
            ExportConnector connector = new ExportConnector();
            // Index 1 of the GALRANIA.Id entry holds the connector's Id, and index 4 holds the
            // assembly version.
            string[] id = connector.ProductInfos(new Dictionary<string, string[]>())["GALRANIA.Id"];
            Assert.Equal(connector.Id.ToString(), id[1]);
            Assert.Equal(typeof(ExportConnector).Assembly.GetName().Version.ToString(), id[4]);
        }
    }
}
