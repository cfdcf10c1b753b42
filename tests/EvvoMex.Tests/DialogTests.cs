/*
 * Drives the setup and activation dialogs through their controls and buttons as a user would,
 * using HostTest's per-test data folder, its two-field job (Barcode, Vendor), the complete
 * settings from Settings, and AnswerMessageBoxes. AnswerMessageBoxes closes every message box with
 * a fixed answer and records its text in Shown, and while no box is open it posts queued steps to
 * the topmost form. That lets a test work inside a dialog that is shown modally. The tests check
 * OK validation, the scenario radios, the document-type editor, and a refused activation that
 * leaves export in demonstration mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using EvvoMex.Dialog;
using GALRANIA.Common;
using Kofax.Eclipse.Base;
using Xunit;

namespace EvvoMex.Tests
{
    /// <summary>
    /// The setup dialog and the activation dialog, used as a user does.
    /// </summary>
    public class DialogTests : HostTest
    {
        /// <summary>
        /// The setup dialog as SapSettings.Setup opens it, filled with complete settings.
        /// </summary>
        private SetupDialog OpenSetupDialog()
        {
            // Created before the dialog with the same serial number and licence level that License
            // reports.
            ExportConnectorSettings.CreateInstance(ExportConnector.StringId, "TEST-0001", 1);
            // Takes the same arguments the host passes to setup: one PDF converter, the job whose
            // fields are Barcode then Vendor, empty release data and the licence.
            SetupDialog dialog = new SetupDialog(new IExporter[] { new Converter() }, Job, new Dictionary<string, string>(), new License());
            SapSettings settings = Settings(ArchivingScenario.LateBarcode);
            // Shown modelessly so that the test can set properties and read controls without
            // blocking. The caller must close and dispose the dialog, which the using blocks below
            // do.
            dialog.Show();
            dialog.ClientNumber = settings.ClientNumber;
            dialog.UserName = settings.UserName;
            dialog.Password = settings.Password;
            dialog.Language = settings.Language;
            dialog.SapServer = settings.SapServer;
            dialog.SystemNumber = settings.SystemNumber;
            dialog.FileType = settings.FileType;
            dialog.DocumentClass = settings.DocumentClass;
            dialog.RepositoryId = settings.RepositoryId;
            dialog.ArchivingScenario = settings.ArchivingScenario;
            dialog.LateBarcode = settings.LateBarcode;
            dialog.DocumentType = settings.DocumentType;
            return dialog;
        }

        /// <summary>
        /// Searches the whole control tree by name. Single throws when no control or more than one
        /// control matches, so a renamed control fails the test here instead of yielding null.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Each tuple holds three things: an action that breaks one field, the first line of the
        /// message OK must show, and an action that repairs the field with a new value. The
        /// repaired values are compared with the saved settings at the end.
        /// </summary>
        [Fact]
        public void OkRefusesEachMissingFieldAndAcceptsACompleteForm()
        {
            // Each field is emptied or made invalid, refused by OK, then filled with a new value;
            // logging, declined at its warning, keeps the dialog open too.
            var fields = new List<Tuple<Action<SetupDialog>, string, Action<SetupDialog>>>
            {
                Tuple.Create<Action<SetupDialog>, string, Action<SetupDialog>>(d => d.ClientNumber = " ", "Please enter a Client number.", d => d.ClientNumber = "801"),
                Tuple.Create<Action<SetupDialog>, string, Action<SetupDialog>>(d => d.UserName = "", "Please enter a User name.", d => d.UserName = "clerk"),
                Tuple.Create<Action<SetupDialog>, string, Action<SetupDialog>>(d => d.Password = "", "Please enter a Password.", d => d.Password = "hidden"),
                Tuple.Create<Action<SetupDialog>, string, Action<SetupDialog>>(d => d.Language = "", "Please enter a two letter language code.", d => d.Language = "DE"),
                Tuple.Create<Action<SetupDialog>, string, Action<SetupDialog>>(d => d.SapServer = "", "Please enter a SAP server.", d => d.SapServer = "sapserver"),
                Tuple.Create<Action<SetupDialog>, string, Action<SetupDialog>>(d => d.DocumentClass = "", "Please enter a Document class.", d => d.DocumentClass = "TIF"),
                Tuple.Create<Action<SetupDialog>, string, Action<SetupDialog>>(d => d.RepositoryId = "", "Please enter a ArchiveLink Repositor ID.", d => d.RepositoryId = "B2"),
                Tuple.Create<Action<SetupDialog>, string, Action<SetupDialog>>(d => d.LateBarcode = "Invoice", "Please enter select a index field for Barcode.", d => d.LateBarcode = "Vendor"),
                Tuple.Create<Action<SetupDialog>, string, Action<SetupDialog>>(d => d.DocumentType = "<Nope>", "Please enter a Workflow document type.", d => d.DocumentType = "WF-<DocumentNumber>"),
                Tuple.Create<Action<SetupDialog>, string, Action<SetupDialog>>(d => d.Log = true, "Logging is enabled.", d => d.Log = false),
            };
            // Steps come in pairs per field. The first step breaks the field and clicks OK. The
            // second step runs only after the refusal box has been answered, because the timer
            // posts steps only while no box is open. It records whether the dialog is still up,
            // then repairs the field.
            var steps = new List<Action<Form>>();
            var openAfterRefusal = new List<bool>();
            string caption = null;
            Form dialog = null;
            foreach (var field in fields)
            {
                // The foreach variable is a fresh variable in each iteration, so each lambda sees
                // its own tuple.
                steps.Add(f => { field.Item1((SetupDialog)f); f.AcceptButton.PerformClick(); });
                // Records false when the topmost form is no longer the visible setup dialog,
                // meaning OK closed it despite the bad field.
                steps.Add(f => { openAfterRefusal.Add(f is SetupDialog && f.Visible); field.Item3((SetupDialog)f); });
            }
            // The final OK is clicked on a fully valid form, so it should close the dialog.
            steps.Add(f => { caption = f.Text; dialog = f; f.AcceptButton.PerformClick(); });

            SapSettings settings = Settings(ArchivingScenario.LateBarcode);
            // The queued steps drive the dialog that Setup opens. The answer No applies to every
            // box shown, and for the logging warning No means declining to continue.
            AnswerMessageBoxes(DialogResult.No, () => settings.Setup(ExportConnector.StringId,
                new IExporter[] { new Converter() }, Job, new Dictionary<string, string>(), new License()), steps.ToArray());

            // Exactly one box per field, in the same order. Only the text before the first
            // carriage return is compared, so further lines in a message do not matter.
            Assert.Equal(fields.Select(f => f.Item2), Shown.Select(s => s.Split('\r')[0]));
            Assert.Equal(Enumerable.Repeat(true, fields.Count), openAfterRefusal);
            Assert.EndsWith(" - Demonstration mode", caption);
            // The last OK both closed the dialog and disposed it.
            Assert.True(dialog.IsDisposed);
            // The repaired values reached the settings object, which shows that Setup copies the
            // dialog back on OK. Log and the scenario are not compared here.
            Assert.Equal(new[] { "801", "clerk", "hidden", "DE", "sapserver", "TIF", "B2", "Vendor", "WF-<DocumentNumber>" },
                new[] { settings.ClientNumber, settings.UserName, settings.Password, settings.Language, settings.SapServer,
                        settings.DocumentClass, settings.RepositoryId, settings.LateBarcode, settings.DocumentType });
        }

        /// <summary>
        /// Checking one scenario radio clears the others, updates ArchivingScenario, and enables
        /// only that scenario's own control.
        /// </summary>
        [Fact]
        public void ScenarioRadiosEnableTheirOwnControls()
        {
            using (SetupDialog dialog = OpenSetupDialog())
            {
                Find<CheckEdit>(dialog, "radioEarlyWorkflow").Checked = true;
                Assert.Equal(ArchivingScenario.EarlyWorkflow, dialog.ArchivingScenario);
                Assert.False(Find<CheckEdit>(dialog, "radioLateBarcode").Checked);
                Assert.True(Find<TextEdit>(dialog, "txtDocumentType").Enabled);
                Assert.False(Find<ComboBoxEdit>(dialog, "lstLateBarcode").Enabled);

                Find<CheckEdit>(dialog, "radioEarlyBarcode").Checked = true;
                Assert.Equal(ArchivingScenario.EarlyBarcode, dialog.ArchivingScenario);
                Assert.True(Find<ComboBoxEdit>(dialog, "lstEarlyBarcode").Enabled);
                Assert.False(Find<TextEdit>(dialog, "txtDocumentType").Enabled);
                // Closed before the using block disposes the dialog.
                dialog.Close();
            }
        }

        [Fact]
        public void DocumentTypeIsEditedWithFieldNamesAndStoredWithTags()
        {
            using (SetupDialog dialog = OpenSetupDialog())
            {
                TextEdit text = Find<TextEdit>(dialog, "txtDocumentType");
                Assert.Equal("INV-{@Vendor}-<DocumentNumber>", text.Text);
                // The sample label replaces each field with @ plus its name and <DocumentNumber>
                // with 12345.
                Assert.Equal("INV-@Vendor-12345", Find<LabelControl>(dialog, "lblSampleDocumentType").Text);

                // The Setup menu offers the document number and the job's fields by name; a click
                // inserts at the caret.
                PopupMenu menu = (PopupMenu)typeof(SetupDialog).GetField("popupMenuDocumentType",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dialog);
                // The menu has a single sub-menu, and it lists the job's fields in job order.
                BarSubItem fields = (BarSubItem)menu.ItemLinks.Single(l => l.Item is BarSubItem).Item;
                Assert.Equal(new[] { "{@Barcode}", "{@Vendor}" }, fields.ItemLinks.Select(l => l.Item.Caption));
                // "INV-" is 4 characters, so a selection starting at 4 with length 9 covers
                // exactly "{@Vendor}". Clicking the first field replaces that selection, which
                // gives <IndexValue1>.
                text.SelectionStart = 4;
                text.SelectionLength = 9;
                fields.ItemLinks[0].Item.PerformClick();
                Assert.Equal("INV-<IndexValue1>-<DocumentNumber>", dialog.DocumentType);
                Assert.Equal("INV-@Barcode-12345", Find<LabelControl>(dialog, "lblSampleDocumentType").Text);

                // An unclosed tag turns the text red and empties the sample label.
                text.Text = "INV-<IndexValue";
                Assert.Equal(System.Drawing.Color.Red, text.Properties.Appearance.ForeColor);
                Assert.Equal(string.Empty, Find<LabelControl>(dialog, "lblSampleDocumentType").Text);
                dialog.Close();
            }
        }

        [Fact]
        public void ActivationIsRefusedAndExportStaysInDemonstrationMode()
        {
            // Created before the activation dialog is built.
            ExportConnectorSettings.CreateInstance(ExportConnector.StringId, "TEST-0001", 1);
            using (ActivationDialog dialog = new ActivationDialog(new License()) { ActivationCode = "ABCD-1234" })
            {
                dialog.Show();
                // OK answers the refusal box that pressing the dialog's OK button shows.
                AnswerMessageBoxes(DialogResult.OK, () => dialog.AcceptButton.PerformClick());
                Assert.Contains("could not be confirmed", Shown.Single());
                // A refused code does not close the dialog with OK.
                Assert.NotEqual(DialogResult.OK, dialog.DialogResult);
                dialog.Close();
            }
            // Creating the instance again still yields the entered code, but IsActivated stays
            // false.
            ExportConnectorSettings.CreateInstance(ExportConnector.StringId, "TEST-0001", 1);
            Assert.Equal("ABCD-1234", ExportConnectorSettings.Instance.ActivationCode);
            Assert.False(ExportConnectorSettings.Instance.IsActivated);

            // With a code stored, a demonstration export asks first; No cancels it.
            Shown.Clear();
            // Answering No to the demonstration warning aborts the export. The exception message
            // begins with a space.
            Exception cancelled = Assert.Throws<Exception>(() =>
                AnswerMessageBoxes(DialogResult.No, () => Export(Settings(ArchivingScenario.EarlyWorkflow), NewBatch(1))));
            Assert.Equal(" Export cancelled by user.", cancelled.Message);
            Assert.Contains("You are currently running in demonstration mode, a stamp may be applied", Shown.Single());
        }
    }
}
