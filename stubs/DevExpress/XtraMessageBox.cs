// Stands in for the DevExpress WinForms suite (DevExpress.XtraEditors.XtraMessageBox): a small
// Windows Forms dialog. Mono's own MessageBox paints its text, so a test could not read it back.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// Shows a modal XtraMessageBoxForm and returns the button pressed. A test finds the open box
    /// among Application.OpenForms, reads Text (the caption) and MessageText, and closes it by
    /// setting its DialogResult.
    /// </summary>
    public static class XtraMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            => Show(null, text, caption, buttons, icon, MessageBoxDefaultButton.Button1);

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
            => Show(null, text, caption, buttons, icon, defaultButton);

        /// <summary>The look and feel is not applied: Windows Forms draws the box.</summary>
        public static DialogResult Show(UserLookAndFeel lookAndFeel, IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            => Show(owner, text, caption, buttons, icon, MessageBoxDefaultButton.Button1);

        /// <summary>
        /// Without an owner the box belongs to the active form, if any. It stays on top when its
        /// form does, or when there is no form at all (a host with no window of ours).
        /// </summary>
        private static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            Form ownerForm = owner == null ? Form.ActiveForm : (owner as Control)?.FindForm();
            using (var box = new XtraMessageBoxForm(text, caption, buttons, icon, defaultButton))
            {
                box.TopMost = ownerForm == null ? owner == null : ownerForm.TopMost;
                return owner != null ? box.ShowDialog(owner) : box.ShowDialog();
            }
        }
    }

    /// <summary>The message box: an icon from SystemIcons, a Label with the text and one Button per choice.</summary>
    public sealed class XtraMessageBoxForm : XtraForm
    {
        private const int c_Margin = 12;
        private const int c_TextWidth = 420;
        private static readonly Size s_ButtonSize = new Size(75, 23);

        private readonly Label m_Message;

        internal XtraMessageBoxForm(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            Name = "XtraMessageBoxForm";
            Text = caption ?? string.Empty;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = ShowIcon = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;

            int left = c_Margin;
            Icon systemIcon = IconOf(icon);
            if (systemIcon != null)
            {
                Controls.Add(new PictureBox { Image = systemIcon.ToBitmap(), Bounds = new Rectangle(c_Margin, c_Margin, 32, 32) });
                left += 32 + c_Margin;
            }
            text = text ?? string.Empty;
            Size textSize = TextRenderer.MeasureText(text, Font, new Size(c_TextWidth, 0), TextFormatFlags.WordBreak);
            m_Message = new Label { Name = "lblMessage", Text = text, UseMnemonic = false, Bounds = new Rectangle(left, c_Margin, textSize.Width + 8, textSize.Height + 4) };
            Controls.Add(m_Message);

            // One row of buttons, centred under the text; Escape means Cancel, or OK when alone.
            DialogResult[] results = ResultsOf(buttons);
            int rowWidth = results.Length * (s_ButtonSize.Width + 6) - 6;
            int width = Math.Max(m_Message.Right + c_Margin, rowWidth + 2 * c_Margin);
            int top = Math.Max(m_Message.Bottom, c_Margin + 32) + c_Margin;
            int defaultIndex = (int)defaultButton >> 8 < results.Length ? (int)defaultButton >> 8 : 0;
            for (int i = 0; i < results.Length; i++)
            {
                var location = new Point((width - rowWidth) / 2 + i * (s_ButtonSize.Width + 6), top);
                var button = new Button { Text = results[i].ToString(), DialogResult = results[i], Bounds = new Rectangle(location, s_ButtonSize) };
                Controls.Add(button);
                if (results[i] == DialogResult.Cancel || results.Length == 1) CancelButton = button;
                if (i == defaultIndex) AcceptButton = button;
                if (i == defaultIndex) ActiveControl = button;
            }
            ClientSize = new Size(width, top + s_ButtonSize.Height + c_Margin);
        }

        /// <summary>The message shown.</summary>
        public string MessageText => m_Message.Text;

        private static Icon IconOf(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error: return SystemIcons.Error;
                case MessageBoxIcon.Warning: return SystemIcons.Warning;
                case MessageBoxIcon.Information: return SystemIcons.Information;
                case MessageBoxIcon.Question: return SystemIcons.Question;
                default: return null;
            }
        }

        private static DialogResult[] ResultsOf(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: return new[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore: return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                case MessageBoxButtons.YesNoCancel: return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.YesNo: return new[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.RetryCancel: return new[] { DialogResult.Retry, DialogResult.Cancel };
                default: return new[] { DialogResult.OK };
            }
        }
    }
}
