/*
 * Edits the SAP connection and archiving settings of an export connector, and exposes each
 * control's value through internal properties. Most string properties trim on both read and write.
 * The constructor builds index field lists from the job, then fills the barcode combos and the
 * file type list from the given exporters. Load subscribes to license events and enables the
 * controls that belong to the chosen scenario; FormClosing unsubscribes and closes the SAP
 * connector. OK checks the fields in tab order and sets DialogResult only after every check
 * passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GALRANIA.Common;
using EvvoMex.Sap;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Kofax.Eclipse.Base;

namespace EvvoMex.Dialog
{
    public partial class SetupDialog : XtraForm
    {
        /// <summary>
        /// Holds the designer caption, which has a {0} slot for the assembly version and a {1} slot
        /// for the license suffix. It is captured before InitExportConnectorSettings overwrites
        /// Text, so that later reformatting still has its placeholders.
        /// </summary>
        private readonly string m_CaptionFormat;
        private readonly IApplication m_LicenseData;
        /// <summary>
        /// Index field labels from the job, in job order, used to decide whether a barcode choice
        /// is valid.
        /// </summary>
        private readonly List<string> m_IndexFieldNames;
        private readonly List<string> m_IndexFieldValues;
        /// <summary>
        /// Added to lstFileType as a whole, so combo indices match list indices;
        /// lstFileType_SelectedIndexChanged relies on that.
        /// </summary>
        private readonly List<FileType> m_FileType;

        internal int TabPageIndex
        {
            get { return tabWindow.SelectedTabPageIndex; }
            set { tabWindow.SelectedTabPageIndex = value; }
        }

        /// <summary>
        /// Getters trim, so a field holding only spaces reads as empty and fails the IsNullOrEmpty
        /// checks. Setters call Trim on the value, so passing null throws.
        /// </summary>
        internal string ClientNumber
        {
            get { return txtClientNumber.Text.Trim(); }
            set { txtClientNumber.Text = value.Trim(); }
        }
        internal bool Log
        {
            get { return checkLog.Checked; }
            set { checkLog.Checked = value; }
        }
        internal string UserName
        {
            get { return txtUserName.Text.Trim(); }
            set { txtUserName.Text = value.Trim(); }
        }
        internal string Password
        {
            get { return txtPassword.Text.Trim(); }
            set { txtPassword.Text = value.Trim(); }
        }
        internal string SapServer
        {
            get { return txtSapServer.Text.Trim(); }
            set { txtSapServer.Text = value.Trim(); }
        }
        internal int SystemNumber
        {
            // Unboxes EditValue as an int; the setter stores a boxed int there.
            get { return (int)txtSystemNumber.EditValue; }
            set { txtSystemNumber.EditValue = value; }
        }
        internal string GatewayHost
        {
            get { return txtGatewayHost.Text.Trim(); }
            set { txtGatewayHost.Text = value.Trim(); }
        }
        internal string GatewayService
        {
            get { return txtGatewayService.Text.Trim(); }
            set { txtGatewayService.Text = value.Trim(); }
        }
        internal string Language
        {
            get { return lstLanguage.Text.Trim(); }
            set { lstLanguage.Text = value.Trim(); }
        }

        private readonly SapConnector m_Sap = new SapConnector();

        internal SetupDialog(IList<IExporter> exporters, IJob job, IDictionary<string, string> releaseData, IApplication licenseData)
        {
            // Must run first so that Text holds the caption format copied on the next line.
            InitializeComponent();
            m_CaptionFormat = Text;
            m_IndexFieldNames = new List<string>();
            m_IndexFieldValues = new List<string>();
            // With no index fields both lists stay empty, and the barcode combos then offer only
            // the empty entry.
            if (job.IndexFields != null)
            {
                foreach (var indexField in job.IndexFields)
                {
                    m_IndexFieldNames.Add(indexField.Label);
                    m_IndexFieldValues.Add(String.Format("@{0}", indexField.Label));
                }
            }
            // Link creation on the bar manager is forced before UpdateMenu fills the popup with
            // items that call popupMenuDocumentType_ItemClick.
            barManagerForPopupMenu.ForceLinkCreate();
            EvaluateDocumentType.Instance.UpdateMenu(popupMenuDocumentType, popupMenuDocumentType_ItemClick, m_IndexFieldNames);
            m_LicenseData = licenseData;
            m_FileType = new List<FileType>();
            foreach (var exporter in exporters)
            {
                // Only exporters that implement IDocumentOutputConverter become selectable file
                // types.
                if (exporter is IDocumentOutputConverter)
                    m_FileType.Add(new FileType(exporter, job, releaseData));
            }
            lstFileType.Properties.Items.AddRange(m_FileType);
            // The leading empty entry lets a barcode combo show no field. Choosing it fails the OK
            // check while that combo is enabled.
            var indexFieldItems = new List<string> { String.Empty };
            indexFieldItems.AddRange(m_IndexFieldNames);
            lstLateBarcode.Properties.Items.AddRange(indexFieldItems);
            lstEarlyBarcode.Properties.Items.AddRange(indexFieldItems);
        }

        internal Guid FileType
        {
            // Casts the selected item, so reading this with nothing selected throws.
            get { return ((FileType)lstFileType.SelectedItem).Id; }
            set
            {
                // Matches by Id; an Id with no matching file type leaves the current selection
                // unchanged.
                foreach (FileType fileType in m_FileType)
                    if (value == fileType.Id)
                    {
                        lstFileType.SelectedItem = fileType;
                        break;
                    }
            }
        }
        internal string DocumentClass
        {
            get { return lstDocumentClass.Text.Trim(); }
            set { lstDocumentClass.Text = value.Trim(); }
        }
        internal string RepositoryId
        {
            get { return txtRepositoryID.Text.Trim(); }
            set { txtRepositoryID.Text = value.Trim(); }
        }

        private ArchivingScenario m_ArchivingScenario;
        internal ArchivingScenario ArchivingScenario
        {
            get { return m_ArchivingScenario; }
            // Checking a radio raises radioScenario_CheckedChanged, which stores the scenario
            // again and calls EnableScenarios. A value outside the three cases is stored but
            // checks no radio.
            set
            {
                m_ArchivingScenario = value;
                switch (m_ArchivingScenario)
                {
                    case ArchivingScenario.LateBarcode:
                        radioLateBarcode.Checked = true;
                        break;
                    case ArchivingScenario.EarlyBarcode:
                        radioEarlyBarcode.Checked = true;
                        break;
                    case ArchivingScenario.EarlyWorkflow:
                        radioEarlyWorkflow.Checked = true;
                        break;
                }
            }
        }
        internal string LateBarcode
        {
            get { return lstLateBarcode.Text.Trim(); }
            set
            {
                lstLateBarcode.Text = value.Trim();
                // Paints the text red when it is not one of the job's index field names. For
                // example, a saved "PO" when the job has only "Invoice" turns red, and btnOK_Click
                // refuses while it stays red.
                lstLateBarcode.Properties.Appearance.ForeColor = m_IndexFieldNames.Contains(lstLateBarcode.Text) ? Appearance.ForeColor : Color.Red;
            }
        }
        internal bool CheckInternalBarcode
        {
            get { return checkInternalBarcode.Checked; }
            set { checkInternalBarcode.Checked = value; }
        }
        internal string EarlyBarcode
        {
            get { return lstEarlyBarcode.Text.Trim(); }
            set
            {
                lstEarlyBarcode.Text = value.Trim();
                lstEarlyBarcode.Properties.Appearance.ForeColor = m_IndexFieldNames.Contains(lstEarlyBarcode.Text) ? Appearance.ForeColor : Color.Red;
            }
        }
        internal bool CheckExternalBarcode
        {
            get { return checkExternalBarcode.Checked; }
            set { checkExternalBarcode.Checked = value; }
        }
        internal string DocumentType
        {
            // Reads the normalized form and writes the localized form, so the box shows localized
            // text while callers get the normalized value.
            get { return EvaluateDocumentType.Instance.Normalize(txtDocumentType.Text); }
            set { txtDocumentType.Text = EvaluateDocumentType.Instance.Localize(value); }
        }

        private void SetupDialog_Load(object sender, EventArgs e)
        {
            // Sets up the SAP connector when the form loads; the connector is closed in
            // SetupDialog_FormClosing.
            m_Sap.Setup(false);
            // In order to make sure that the label tips are visible in all controls we set the maximum form size to the full screen.
            MaximumSize = new Size(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
            // In order to fit all controls in each tab we shouldn't allow to resize the form too small.
            MinimumSize = new Size(Size.Width, Size.Height);
            // These subscriptions are removed in SetupDialog_FormClosing, so the static events do
            // not keep calling into a closed dialog.
            ExportConnectorSettings.Activated += OnActivated;
            ExportConnectorSettings.Expired += OnExpired;
            InitExportConnectorSettings();
            EnableScenarios();
            lblSampleDocumentType.Text = String.Empty;
        }

        private void SetupDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            ExportConnectorSettings.Activated -= OnActivated;
            ExportConnectorSettings.Expired -= OnExpired;
            m_Sap.Close();
        }

        private void ConnectionParameter_Changed(object sender, EventArgs e)
        {
            // Re-enables Test Connection, which a successful test disables, as soon as any
            // connection field is edited.
            btnTestConnection.Enabled = true;
        }
        
        private void btnTestConnection_Click(object sender, EventArgs e)
        {
            // Missing fields are reported as "Missing information" and return before SAP is
            // contacted. After a successful test the button stays disabled until
            // ConnectionParameter_Changed fires.
            using (new WaitCursor(this))
            {
                try
                {
                    CheckConnectionSettings();
                }
                catch (Exception ex)
                {
                    XtraMessageBox.Show(ex.Message, "Missing information", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                try
                {
                    m_Sap.TestConnection(ClientNumber, UserName, Password, SapServer, SystemNumber, GatewayHost, GatewayService, Language);
                    XtraMessageBox.Show("Connection successful.", "Connected", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    btnTestConnection.Enabled = false;
                }
                catch (Exception ex)
                {
                    XtraMessageBox.Show(ex.Message, "Connection failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void lstFileType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Uses the combo index to look up m_FileType, which depends on both lists holding the
            // same items in the same order. Setup is offered only for customizable file types.
            btnFileTypeSetup.Enabled = m_FileType.ElementAt(lstFileType.SelectedIndex).IsCustomizable;
        }

        private void btnFileTypeSetup_Click(object sender, EventArgs e)
        {
            ((FileType)lstFileType.SelectedItem).Setup();
        }

        private void radioScenario_CheckedChanged(object sender, EventArgs e)
        {
            // The radios share RadioGroupIndex 1 and have ValueUnchecked null. The radio being
            // cleared therefore reports null and is skipped, and only the newly checked one yields
            // its ValueChecked string, such as "EarlyBarcode", which is parsed to the enum.
            string value = (string)(sender as CheckEdit).EditValue;
            if (value != null)
            {
                m_ArchivingScenario = (ArchivingScenario)Enum.Parse(typeof(ArchivingScenario), value);
                EnableScenarios();
            }
        }

        private void EnableScenarios()
        {
            // Each scenario's controls are enabled only while that scenario is selected.
            // btnOK_Click uses these Enabled states to decide which barcode field to check.
            lblBarcodeLate.Enabled = ArchivingScenario == ArchivingScenario.LateBarcode;
            lstLateBarcode.Enabled = ArchivingScenario == ArchivingScenario.LateBarcode;
            checkInternalBarcode.Enabled = ArchivingScenario == ArchivingScenario.LateBarcode;
            lblBarcodeEarly.Enabled = ArchivingScenario == ArchivingScenario.EarlyBarcode;
            lstEarlyBarcode.Enabled = ArchivingScenario == ArchivingScenario.EarlyBarcode;
            checkExternalBarcode.Enabled = ArchivingScenario == ArchivingScenario.EarlyBarcode;
            lblSampleDocumentType.Enabled = ArchivingScenario == ArchivingScenario.EarlyWorkflow;
            lblDocumentType.Enabled = ArchivingScenario == ArchivingScenario.EarlyWorkflow;
            txtDocumentType.Enabled = ArchivingScenario == ArchivingScenario.EarlyWorkflow;
            btnDocumentTypeSetup.Enabled = ArchivingScenario == ArchivingScenario.EarlyWorkflow;
        }

        private void lstLateBarcode_SelectedValueChanged(object sender, EventArgs e)
        {
            // Choosing from the list clears the red mark set by LateBarcode for an unknown field
            // name.
            lstLateBarcode.Properties.Appearance.ForeColor = Appearance.ForeColor;
        }

        private void lstEarlyBarcode_SelectedValueChanged(object sender, EventArgs e)
        {
            lstEarlyBarcode.Properties.Appearance.ForeColor = Appearance.ForeColor;
        }

        private void txtDocumentType_EditValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Builds a preview from the normalized text, the sample number 12345 and the
                // "@"-prefixed field names. Any exception clears the preview and paints the text
                // red, which blocks OK.
                lblSampleDocumentType.Text = EvaluateDocumentType.Instance.Evaluate(EvaluateDocumentType.Instance.Normalize(txtDocumentType.Text), 12345, m_IndexFieldValues);
                txtDocumentType.Properties.Appearance.ForeColor = Appearance.ForeColor;
            }
            catch
            {
                lblSampleDocumentType.Text = String.Empty;
                txtDocumentType.Properties.Appearance.ForeColor = Color.Red;
            }
        }

        private void btnDocumentTypeSetup_Click(object sender, EventArgs e)
        {
            // Adds the offsets of each parent up to the form, then converts to screen coordinates.
            // The popup thus opens at the button's lower left corner.
            Point location = btnDocumentTypeSetup.Location;
            // Move location to bottom line.
            location.Offset(0, btnDocumentTypeSetup.Height);
            // Move location to groupbox.
            location.Offset(grpArchivingScenario.Location);
            // Move location to tab page.
            location.Offset(tabArchiving.Location);
            // Move location to window.
            location.Offset(tabWindow.Location);
            popupMenuDocumentType.ShowPopup(PointToScreen(location));
        }

        private void popupMenuDocumentType_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Inserts the clicked menu item into the document type text, which raises
            // txtDocumentType_EditValueChanged and refreshes the check.
            EvaluateText.UpdateText(txtDocumentType, e.Item);
        }

        private void barManagerForPopupMenu_HighlightedLinkChanged(object sender, HighlightedLinkChangedEventArgs e)
        {
            EvaluateText.ToolTip(barManagerForPopupMenu, e.Link);
        }

        private void btnActivate_Click(object sender, EventArgs e)
        {
            using (new WaitCursor(this))
            {
                // Shows the activation dialog only when express activation applies and the license
                // is either not activated or expiring. The dialog is disposed once it closes.
                if (ExportConnectorSettings.Instance.ExpressActivated)
                {
                    if (!ExportConnectorSettings.Instance.IsActivated ||
                        ExportConnectorSettings.Instance.IsExpiring)
                    {
                        var activationDialog = new ActivationDialog(m_LicenseData)
                        {
                            ActivationCode = ExportConnectorSettings.Instance.ActivationCode
                        };
                        activationDialog.ShowDialog();
                        activationDialog.Dispose();
                    }
                }
            }
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            Process.Start("http://help.example/erp/erp-help/");
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            using (new WaitCursor(this))
            {
                // DialogResult is set last, once every check has passed, so that a refused field
                // keeps the dialog open. Checks run from the connection tab onward, so the first
                // missing field found is the one the user is shown.
                try
                {
                    CheckConnectionSettings();
                    if (string.IsNullOrEmpty(DocumentClass))
                    {
                        tabWindow.SelectedTabPageIndex = 1;
                        lstDocumentClass.Focus();
                        throw new Exception("Please enter a Document class.");
                    }
                    if (string.IsNullOrEmpty(RepositoryId))
                    {
                        tabWindow.SelectedTabPageIndex = 1;
                        txtRepositoryID.Focus();
                        throw new Exception("Please enter a ArchiveLink Repositor ID.");
                    }
                    // Only the enabled barcode combo is checked, and it fails when red or empty.
                    if (lstLateBarcode.Enabled)
                    {
                        if (lstLateBarcode.Properties.Appearance.ForeColor == Color.Red || string.IsNullOrEmpty(LateBarcode))
                        {
                            tabWindow.SelectedTabPageIndex = 1;
                            lstLateBarcode.Focus();
                            throw new Exception("Please enter select a index field for Barcode.");
                        }
                    }
                    if (lstEarlyBarcode.Enabled)
                    {
                        if (lstEarlyBarcode.Properties.Appearance.ForeColor == Color.Red || string.IsNullOrEmpty(EarlyBarcode))
                        {
                            tabWindow.SelectedTabPageIndex = 1;
                            lstEarlyBarcode.Focus();
                            throw new Exception("Please enter select a index field for Barcode.");
                        }
                    }
                    // The red check applies in every scenario; the empty check applies only while
                    // the workflow document type is enabled.
                    if (txtDocumentType.Properties.Appearance.ForeColor == Color.Red ||
                        (txtDocumentType.Enabled && string.IsNullOrEmpty(DocumentType)))
                    {
                        tabWindow.SelectedTabPageIndex = 1;
                        txtDocumentType.Focus();
                        throw new Exception("Please enter a Workflow document type.");
                    }
                }
                catch (Exception ex)
                {
                    XtraMessageBox.Show(ex.Message, "Missing information", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // The logging warning asks whether to go on; any answer but Yes keeps the dialog open.
                if (Log)
                {
                    if (XtraMessageBox.Show(
                        String.Format("Logging is enabled.\r\n\r\nThe communication information will be saved in:\r\n{0}\r\n\r\nThis option should only be used temporarily during testing.\r\n\r\nDo you want to continue?", SapSettings.LogDirectory),
                        Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                        return;
                }
                DialogResult = DialogResult.OK;
            }
        }

        private void CheckConnectionSettings()
        {
            // Checks client, user, password, language and server in that order; gateway fields and
            // system number are not checked. Each failure switches to the connection tab and
            // focuses the field before throwing, and callers show the message.
            if (string.IsNullOrEmpty(ClientNumber))
            {
                tabWindow.SelectedTabPageIndex = 0;
                txtClientNumber.Focus();
                throw new Exception("Please enter a Client number.");
            }
            if (string.IsNullOrEmpty(UserName))
            {
                tabWindow.SelectedTabPageIndex = 0;
                txtUserName.Focus();
                throw new Exception("Please enter a User name.");
            }
            if (string.IsNullOrEmpty(Password))
            {
                tabWindow.SelectedTabPageIndex = 0;
                txtPassword.Focus();
                throw new Exception("Please enter a Password.");
            }
            if (string.IsNullOrEmpty(Language))
            {
                tabWindow.SelectedTabPageIndex = 0;
                lstLanguage.Focus();
                throw new Exception("Please enter a two letter language code.");
            }
            if (string.IsNullOrEmpty(SapServer))
            {
                tabWindow.SelectedTabPageIndex = 0;
                txtSapServer.Focus();
                throw new Exception("Please enter a SAP server.");
            }
        }

        private void OnActivated(object sender, EventArgs e)
        {
            // Refreshes the caption and Activate button when the license state changes while the
            // dialog is open.
            InitExportConnectorSettings();
        }

        private void OnExpired(object sender, EventArgs e)
        {
            InitExportConnectorSettings();
        }

        private void InitExportConnectorSettings()
        {
            // The button is visible when the license is not activated or is expiring, and it is
            // enabled only if express activation also applies.
            btnActivate.Visible = !ExportConnectorSettings.Instance.IsActivated ||
                                  ExportConnectorSettings.Instance.IsExpiring;
            btnActivate.Enabled = ExportConnectorSettings.Instance.ExpressActivated && btnActivate.Visible;
            // Fills {0} with the assembly version. {1} becomes " - Trial mode" or " - Trial mode
            // (Expired)" while expiring, " - Demonstration mode" when not activated, and empty
            // when activated and not expiring.
            Text = String.Format(m_CaptionFormat,
                Utilities.GetAssemblyVersion(GetType()),
                ExportConnectorSettings.Instance.IsExpiring
                    ? String.Format(" - Trial mode{0}", ExportConnectorSettings.Instance.IsExpired ? " (Expired)" : "")
                    : ExportConnectorSettings.Instance.IsActivated ? "" : " - Demonstration mode");
        }
    }
}
