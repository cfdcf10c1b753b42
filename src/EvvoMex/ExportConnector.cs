/*
 * Exports Kofax Express documents to SAP as a multipage release script. The call order it expects
 * is DeserializeSettings first, then StartRelease, then StartBatch, then Release(IDocument) once
 * per document, and EndRelease last. StartRelease picks the file converter, finds where the
 * barcode index field sits, and opens the SAP connection. StartBatch enforces the demo limits and
 * checks barcodes against SAP. Release converts each document to a temporary file and uploads it
 * with its barcode and document type. All of these share m_Settings, m_Sap, m_FileTypeConverter
 * and m_ActiveIndexDataIndex, while the single-page entry points always throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GALRANIA.Common;
using EvvoMex.Sap;
using CB_ProductInfo;
using DevExpress.XtraEditors;
using Kofax.Eclipse.Base;

namespace EvvoMex
{
    /// <summary>
    /// This multi-page class is called by Kofax Express to export a batch of images to EvvoMex.
    /// </summary>
    public class ExportConnector : IReleaseScript2, ICbProductInfo
    {
        /// <summary>
        /// Demo limits, applied in StartBatch only while not activated; a batch of 10 documents
        /// passes and 11 fails, and a batch of 5 documents with 120 images fails on the page limit.
        /// </summary>
        private const int MaxiDocuments = 10;
        private const int MaxiPages = 100;

        /// <summary>
        /// Set in StartRelease from CheckActivated; it decides whether StartBatch runs the demo
        /// checks and whether Release stamps pages.
        /// </summary>
        private bool m_Activated;

        /// <summary>
        /// One connection per release session: opened in StartRelease, used for barcode checks and
        /// uploads, and closed in EndRelease.
        /// </summary>
        private readonly SapConnector m_Sap = new SapConnector();

        /// <summary>
        /// Null until DeserializeSettings runs, yet SerializeSettings, Setup, StartRelease,
        /// StartBatch and Release all dereference it.
        /// </summary>
        private SapSettings m_Settings;

        /// <summary>
        /// Also serves as the settings key through Name, the temporary directory name and the
        /// activation settings name.
        /// </summary>
        internal static string StringId { get { return "ERP Documents"; } }

        /// <summary>
        /// Resolved in StartRelease by matching an exporter Id against m_Settings.FileType;
        /// CustomizeSettings clears it.
        /// </summary>
        private IDocumentOutputConverter m_FileTypeConverter;

        /// <summary>
        /// A field's position in this array is the same position passed to GetIndexDataValue, which
        /// is how m_ActiveIndexDataIndex is derived.
        /// </summary>
        private IIndexField[] m_IndexFields;

        /// <summary>
        /// Index of the selected index field holding the barcode
        /// </summary>
        private int m_ActiveIndexDataIndex;

        #region IReleaseScript members used in the Export Setup

        public Guid Id
        {
            get
            {
                // The id comes from the assembly-level GuidAttribute, so every instance loaded
                // from the same assembly reports the same id.
                return new Guid(((GuidAttribute)Attribute.GetCustomAttribute(
                                                    Assembly.GetAssembly(GetType()), typeof(GuidAttribute), false)).Value);
            }
        }

        public string Name
        {
            get { return StringId; }
        }

        public string Description { get { return "Export Documents to ERP"; } }

        /// <summary>
        /// Express does not care about this property for release connectors
        /// </summary>
        public ReleaseMode WorkingMode
        {
            get { return ReleaseMode.Singlepage; }
        }

        public bool IsSupported(ReleaseMode mode)
        {
            // Only single-page mode is reported as supported, matching WorkingMode.
            return mode == WorkingMode;
        }

        #region Settings

        public void DeserializeSettings(Stream input)
        {
            // Settings are read and written under Name, so both directions use the same key.
            m_Settings = SapSettings.Deserialize(Name, input);
        }

        public void SerializeSettings(Stream output)
        {
            m_Settings.Serialize(Name, output);
        }

        #endregion Settings

        public object StartBatch(IBatch batch)
        {
            try
            {
                if (!m_Activated)
                {
                    // The expiry notice is prefixed to both the limit error and the demo
                    // confirmation.
                    string expired = (ExportConnectorSettings.Instance.IsExpired) ?
                                    "Your Activation Code has expired. " :
                                    string.Empty;

                    // Either limit is enough to reject the batch.
                    if ((MaxiDocuments < batch.DocumentCount) ||
                        (MaxiPages < Utilities.BatchPageCount(batch)))
                    {
                        string show = string.Format("You are currently running in demonstration mode, only batches containing up to {0} documents or a total of {1} images can be exported." +
                                                    "{2}Please delete some documents or images and try again.",
                                                    MaxiDocuments, MaxiPages, Environment.NewLine);

                        // The activation hint is added only when an Express id is known.
                        string prod = (string.IsNullOrEmpty(ExportConnectorSettings.Instance.ExpressId)) ?
                                    string.Empty :
                                    (Environment.NewLine +
                                    "To switch the selected export connector to production mode, click 'Activate...' in the export setup dialog.");

                        throw new Exception(expired + show + prod);
                    }

                    Utilities.SetThemeName(AppProfileSettings.Instance.ThemeName);

                    string demo = string.Format("Do you want to export batch {0}?", batch.Name);

                    // The confirmation only appears when an activation code is present; any answer
                    // other than Yes cancels the batch.
                    if (!string.IsNullOrEmpty(ExportConnectorSettings.Instance.ActivationCode))
                    {
                        if ((int)DialogResult.Yes !=
                            SupraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default,
                                                 expired +
                                                 "You are currently running in demonstration mode, a stamp may be applied to some or all images."+ Environment.NewLine + Environment.NewLine +
                                                 demo,
                                                 Name))
                        {
                            throw new Exception("Export cancelled by user.");
                        }
                    }
                }

                // Debug mode skips barcode verification entirely.
                if (SapSettings.DebugMode)
                {
                    return null;
                }

                // LateBarcode requires each barcode to already match in SAP, and EarlyBarcode
                // requires that it not exist yet; other scenarios check nothing.
                switch (m_Settings.ArchivingScenario)
                {
                    case ArchivingScenario.LateBarcode:
                        if (m_Settings.CheckInternalBarcode)
                        {
                            VerifyBarcodes(batch, true);
                        }
                        break;
                    case ArchivingScenario.EarlyBarcode:
                        if (m_Settings.CheckExternalBarcode)
                        {
                            VerifyBarcodes(batch, false);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept, with a leading space, so the original exception type
                // and stack trace are lost; the other entry points wrap errors the same way.
                throw new Exception(" " + ex.Message);
            }
            return null;
        }

        public void Release(IDocument nullFieldDocument)
        {
            try
            {
                // This exporter does not care if a release character value was set to all null fields.
                // We want all index fields to be null, or none.
                // So we preprocess the document to nullify all index field values if any index field is null
                IDocument noNullFieldDocument = new NoNullFieldDocument(nullFieldDocument);

                // Only unactivated sessions get the stamped wrapper.
                IDocument doc = (m_Activated) ?
                                    noNullFieldDocument :
                                    // Might replace the original document with one that has a demo logo
                                    new StampedDocument(noNullFieldDocument);

                // skip empty documents altogether
                if (0 < doc.PageCount)
                {
                    // Depends on StartRelease having set m_FileTypeConverter; the extension comes
                    // from that converter.
                    string fileToBeUploaded = TempDirectory.NewShortFileName("." + m_FileTypeConverter.DefaultExtension);

                    m_FileTypeConverter.Convert(doc, fileToBeUploaded);

                    List<string> indexDataValues = new List<string>();

                    // Values are gathered in index field order, so m_ActiveIndexDataIndex points
                    // into this list.
                    for (int idx = 0; idx < doc.IndexDataCount; idx++)
                    {
                        indexDataValues.Add(doc.GetIndexDataValue(idx));
                    }

                    string docType = string.Empty;

                    // The document type is evaluated only for EarlyWorkflow, and any evaluation
                    // error becomes a generic message.
                    if (m_Settings.ArchivingScenario == ArchivingScenario.EarlyWorkflow)
                    {
                        try
                        {
                            docType = EvaluateDocumentType.Instance.Evaluate(m_Settings.DocumentType, doc.Number, indexDataValues);
                        }
                        catch (Exception)
                        {
                            throw new Exception("Invalid document type.");
                        }
                    }

                    string barCode = string.Empty;

                    // A value of -1 means the scenario has no barcode field, so an empty barcode
                    // is uploaded.
                    if (-1 != m_ActiveIndexDataIndex)
                    {
                        barCode = indexDataValues[m_ActiveIndexDataIndex];
                    }

                    m_Sap.UploadFile(fileToBeUploaded, m_Settings.DocumentClass, m_Settings.RepositoryId,
                                     m_Settings.ArchivingScenario, barCode, docType);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(" " + ex.Message);
            }
        }

        public object StartDocument(IDocument doc)
        {
            // A multipage connector expects Release(IDocument) instead, so the per-page entry
            // points reject the call.
            throw new Exception(" Multipage connector is called like a single-page one: " + Name);
        }

        public void Release(IPage page)
        {
            throw new Exception(" Multipage connector is called like a single-page one: " + Name);
        }

        public void EndDocument(IDocument doc, object handle, ReleaseResult result)
        {
            throw new Exception(" Multipage connector is called like a single-page one: " + Name);
        }

        /// <summary>
        /// Nothing happens at batch end; the connection and temporary files stay open until
        /// EndRelease.
        /// </summary>
        public void EndBatch(IBatch batch, object handle, ReleaseResult result)
        {
        }

        public void EndRelease(object handle, ReleaseResult result)
        {
            try
            {
                m_Sap.Close();

            }
            catch (Exception ex)
            {
                throw new Exception(" " + ex.Message);
            }
            finally
            {
                // The temporary directory is closed even when closing SAP throws.
                TempDirectory.Close();
            }
        }

        public void Setup(IList<IExporter> exporters, IJob job, IDictionary<string, string> releaseData, IApplication licenseData)
        {
            m_Settings.Setup(StringId, exporters, job, releaseData, licenseData);
        }

        /// <summary>
        /// Release connectors do not have settings to customize
        /// </summary>
        public void CustomizeSettings(IList<IExporter> exporters, IJob job, IApplication licenseData)
        {
            // Clearing the converter forces StartRelease to look it up again.
            m_FileTypeConverter = null;
        }

        public object StartRelease(IList<IExporter> exporters,
                                    IIndexField[] indexFields,
                                    IDictionary<string, string> releaseData,
                                    IApplication licenseData)
        {
            try
            {
                // The activation singleton must exist before CheckActivated here and before
                // StartBatch reads Instance.
                ExportConnectorSettings.CreateInstance(StringId, licenseData.SerialNumber, licenseData.LicenseLevel);
                m_Activated = ExportConnectorSettings.Instance.CheckActivated();

                m_IndexFields = indexFields;

                TempDirectory.Open(StringId, 709999999);

                if (!Utilities.IsExpectedKofaxExpressVersion())
                {
                    throw new Exception(string.Format("The version of Kofax Express is not the expected one ({0})",
                                                        "3.1 or 3.2"));
                }

                // The first exporter whose Id equals the configured file type wins; if it is not
                // an IDocumentOutputConverter, the cast yields null and the check below throws.
                foreach (IExporter exporter in exporters)
                {
                    if (exporter.Id == m_Settings.FileType)
                    {
                        m_FileTypeConverter = exporter as IDocumentOutputConverter;
                        break;
                    }
                }

                if (m_FileTypeConverter == null)
                {
                    throw new Exception("Cannot find file type converter.");
                }

                string indexFieldLabel = null;

                // Only the two barcode scenarios name an index field, so for any other scenario
                // the label stays null and no lookup runs.
                switch (m_Settings.ArchivingScenario)
                {
                    case ArchivingScenario.LateBarcode:
                        indexFieldLabel = m_Settings.LateBarcode;
                        break;
                    case ArchivingScenario.EarlyBarcode:
                        indexFieldLabel = m_Settings.EarlyBarcode;
                        break;
                }
                // Reset before each lookup so a previous session's position cannot leak into this
                // one.
                m_ActiveIndexDataIndex = -1;

                if (indexFieldLabel != null)
                {
                    int i = 0;
                    foreach (IIndexField ifl in m_IndexFields)
                    {
                        // Labels match case-insensitively and the first match wins; a label
                        // "barcode" matches a field "Barcode" at position 2, giving 2.
                        if (0 == string.Compare(ifl.Label, indexFieldLabel, StringComparison.CurrentCultureIgnoreCase))
                        {
                            m_ActiveIndexDataIndex = i;
                            break;
                        }
                        i++;
                    }

                    if (-1 == m_ActiveIndexDataIndex)
                    {
                        throw new Exception(string.Format("Express index field '{0}', specified for Barcode in the export setup dialog box, does not exist.", indexFieldLabel));
                    }
                }

                // Logging is configured before the connection opens, so connection errors can be
                // logged.
                m_Sap.Setup(m_Settings.Log);

                m_Sap.OpenConnecton(
                    m_Settings.ClientNumber,
                    m_Settings.UserName,
                    m_Settings.Password,
                    m_Settings.SapServer,
                    m_Settings.SystemNumber,
                    m_Settings.GatewayHost,
                    m_Settings.GatewayService,
                    m_Settings.Language);

                // The returned handle is not used by the other methods.
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(" " + ex.Message);
            }
        }

        public void Setup(IList<IExporter> exporters, IIndexField[] indexFields, IDictionary<string, string> releaseData)
        {
           // The v1.0 interface overloads always throw.
           throw new Exception(" Obsolete method is called: Setup() v1.0");
        }

        public object StartRelease(IList<IExporter> exporters, IIndexField[] indexFields, IDictionary<string, string> releaseData)
        {
            throw new Exception(" Obsolete method is called: StartRelease() v1.0");
        }

        #endregion IReleaseScript members

        private void VerifyBarcodes(IBatch batch, bool internalCheck)
        {
            List<int> offendingDocuments = new List<int>();

            // Every document is checked before any report, so the user sees all offending document
            // numbers at once.
            for (int i = batch.FirstDocumentNumber; i <= batch.DocumentCount; i++)
            {
                IDocument doc = batch.GetDocument(i);
                // Ignoring document's barcode value field. If we do that, only documents exported before would be 
                // caught (duplicate documents in first and second export would not be detected as duplicates)

                string bc128 = doc.GetIndexDataValue(m_ActiveIndexDataIndex);

                // internalCheck selects which SAP check runs: true expects an existing match,
                // false expects no existing barcode.
                if (!m_Sap.CheckBarcode(bc128, internalCheck))
                {
                    offendingDocuments.Add(i);
                }
            }

            // Stop exporting
            if (0 < offendingDocuments.Count)
            {
                string message = string.Empty;

                // When only some documents fail, their numbers are listed; failures on documents 2
                // and 5 give "…documents: 2, 5." after the last ", " is removed.
                if (offendingDocuments.Count < batch.DocumentCount)
                {
                    message += (internalCheck)?
                               "No matching barcode exists in SAP for documents: " :
                               "Barcode already exist in SAP for documents: ";

                    foreach (int offending in offendingDocuments)
                    {
                        message += offending + ", ";
                    }
                    message = message.Remove(message.Length - 2) + ".";
                }
                else
                {
                    message += (internalCheck)?
                               "No matching barcode in SAP for any document." :
                               "Barcodes for all documents already exist in SAP";
                }

                message += "\r\n";

                message += (internalCheck) ?
                           "Delete these documents or associate a business object to the barcode values in SAP. Then export again." :
                           "Delete these documents or remove existing documents in SAP. Then export again.";

                // The message is shown in a dialog and then thrown, so StartBatch aborts the
                // export.
                XtraMessageBox.Show(message, (internalCheck) ? "Unmatched barcode" : "Existing barcode",
                                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
                
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Returns fixed product metadata; the Id entry carries the assembly GUID and version taken
        /// at run time.
        /// </summary>
        public IDictionary<string, string[]> ProductInfos(IDictionary<string, string[]> parameters)
        {
            IDictionary<string, string[]> dictionary = new Dictionary<string, string[]>();

            dictionary.Add("GALRANIA.Id", new[] { "0", Id.ToString(), Name, StringId,
                                            Assembly.GetAssembly(GetType()).GetName().Version.ToString(), 
                                            "Kofax Express,Export Connectors", 
                                            "Kofax Express,3.2"});

            dictionary.Add("GALRANIA.Exp.Bin", new string[] { "KGSActivatorLnet.dll" });
            dictionary.Add("GALRANIA.Exp.Bin.DelIfLast", new string[] { "CB_ProductInfo.dll" });

            dictionary.Add("GALRANIA.Exp.Co.PD", new string[] { "PostInstall" });
            dictionary.Add("GALRANIA.Exp.Co.PI", new string[] { "0", "PostInstall", "KGSActivatorLSetup.exe",
                                                          "The ERP Documents connector requires KGS Activator Lite. Please press OK and follow the installation instructions." + Environment.NewLine + Environment.NewLine +
                                                          "When finished, press the Help button in the setup dialog of the connector for instructions how to configure your SAP system." });

            return dictionary;
        }
    }
}
