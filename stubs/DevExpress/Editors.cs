// Stands in for the DevExpress WinForms suite (DevExpress.XtraEditors, DevExpress.XtraTab): each
// editor is a thin subclass of the Windows Forms control that does the work.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
        public XtraForm() { Appearance = new AppearanceObject(this); }

        public AppearanceObject Appearance { get; }
    }

    public class SimpleButton : Button { }

    /// <summary>Sizes itself to its text, as the suite's labels do.</summary>
    public class LabelControl : Label
    {
        public LabelControl() { AutoSize = true; }
    }

    public class GroupControl : GroupBox, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class TextEdit : TextBox
    {
        private object m_EditValue;
        private bool m_SettingEditValue;

        public TextEdit() { Properties = new RepositoryItemTextEdit(this); }

        public RepositoryItemTextEdit Properties { get; }

        /// <summary>Raised whenever the text changes, by the user or by code.</summary>
        public event EventHandler EditValueChanged;

        private bool IsNumeric => Properties.Mask.MaskType == MaskType.Numeric;

        /// <summary>
        /// The value edited. With a numeric mask it is the int that the text spells (null while the
        /// text is no number); otherwise the value last set, or the text once it is edited.
        /// </summary>
        public object EditValue
        {
            get
            {
                if (!IsNumeric) return m_EditValue;
                int number;
                return int.TryParse(Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out number) ? (object)number : null;
            }
            set
            {
                m_SettingEditValue = true;
                m_EditValue = value;
                Text = Convert.ToString(value, CultureInfo.CurrentCulture);
                m_SettingEditValue = false;
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            if (!m_SettingEditValue) m_EditValue = Text;
            base.OnTextChanged(e);
            EditValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>With a numeric mask only digits (and control keys) get through.</summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (IsNumeric && !char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar)) e.Handled = true;
            base.OnKeyPress(e);
        }
    }

    /// <summary>
    /// A ComboBox whose Text code may set to a text that no item has, also while the user may only
    /// pick listed items (DisableTextEditor): that text is kept and read back, as the suite does,
    /// though a DropDownList shows nothing for it.
    /// </summary>
    public class ComboBoxEdit : ComboBox
    {
        private string m_UnlistedText;
        private string m_LastEditText = string.Empty;

        public ComboBoxEdit() { Properties = new RepositoryItemComboBox(this); }

        public RepositoryItemComboBox Properties { get; }

        /// <summary>Raised when the text changes, by typing, by a pick or by code.</summary>
        public event EventHandler EditValueChanged;

        public override string Text
        {
            get => m_UnlistedText ?? base.Text;
            set
            {
                m_UnlistedText = null;
                if (DropDownStyle != ComboBoxStyle.DropDownList || value == null || FindStringExact(value) >= 0)
                {
                    base.Text = value;
                    return;
                }
                SelectedIndex = -1;
                m_UnlistedText = value;
                RaiseEditValueChanged();
            }
        }

        /// <summary>The selected item while the text is its text, else the text.</summary>
        public object EditValue
        {
            get => SelectedIndex >= 0 && GetItemText(SelectedItem) == Text ? SelectedItem : Text;
            set
            {
                int index = value == null ? -1 : Items.IndexOf(value);
                if (index >= 0)
                    SelectedIndex = index;
                else
                    Text = Convert.ToString(value, CultureInfo.CurrentCulture);
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            if (SelectedIndex >= 0) m_UnlistedText = null;
            base.OnSelectedIndexChanged(e);
            RaiseEditValueChanged();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            RaiseEditValueChanged();
        }

        /// <summary>Mono's DropDownList raises no TextChanged for a pick, so both paths come here, once per new text.</summary>
        private void RaiseEditValueChanged()
        {
            string text = Text ?? string.Empty;
            if (text == m_LastEditText) return;
            m_LastEditText = text;
            EditValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class CheckEdit : CheckBox
    {
        private const int c_GlyphSize = 13;

        public CheckEdit() { Properties = new RepositoryItemCheckEdit(this); }

        public RepositoryItemCheckEdit Properties { get; }

        public event EventHandler EditValueChanged;

        private bool IsRadio => Properties.CheckStyle == CheckStyles.Radio;

        /// <summary>
        /// Properties.ValueChecked while checked, else ValueUnchecked (already so when CheckedChanged
        /// is raised). Setting it checks the box when it equals ValueChecked and unchecks it otherwise.
        /// </summary>
        public object EditValue
        {
            get => Checked ? Properties.ValueChecked : Properties.ValueUnchecked;
            set => Checked = Equals(value, Properties.ValueChecked);
        }

        /// <summary>A radio has AutoCheck off: a click checks it and never unchecks it.</summary>
        protected override void OnClick(EventArgs e)
        {
            if (IsRadio) Checked = true;
            base.OnClick(e);
        }

        /// <summary>A radio being checked first unchecks the others of its group in the same parent.</summary>
        protected override void OnCheckedChanged(EventArgs e)
        {
            if (Checked && IsRadio && Properties.RadioGroupIndex >= 0 && Parent != null)
            {
                foreach (CheckEdit other in Parent.Controls.OfType<CheckEdit>())
                    if (other != this && other.IsRadio && other.Properties.RadioGroupIndex == Properties.RadioGroupIndex)
                        other.Checked = false;
            }
            base.OnCheckedChanged(e);
            EditValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>A radio gets a round glyph drawn over the square one.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!IsRadio) return;
            var glyph = new Rectangle(0, (Height - c_GlyphSize) / 2, c_GlyphSize + 1, c_GlyphSize + 1);
            using (var brush = new SolidBrush(BackColor))
                e.Graphics.FillRectangle(brush, glyph);
            glyph.Size = new Size(c_GlyphSize, c_GlyphSize);
            ControlPaint.DrawRadioButton(e.Graphics, glyph, (Checked ? ButtonState.Checked : ButtonState.Normal) | (Enabled ? ButtonState.Normal : ButtonState.Inactive));
        }
    }

    public class PictureEdit : PictureBox
    {
        private SuperToolTip m_SuperTip;
        private ToolTipController m_ToolTipController;

        public PictureEdit() { Properties = new RepositoryItemPictureEdit(this); }

        public RepositoryItemPictureEdit Properties { get; }

        /// <summary>The image shown.</summary>
        public object EditValue { get => Image; set => Image = value as Image; }

        /// <summary>Its items' text, one a line, is the tool tip shown on hover.</summary>
        public SuperToolTip SuperTip
        {
            get => m_SuperTip;
            set { m_SuperTip = value; UpdateToolTip(); }
        }

        /// <summary>The controller that shows the tip (its AutoPopDelay applies); null for the default one.</summary>
        public ToolTipController ToolTipController
        {
            get => m_ToolTipController;
            set { Controller.SetToolTip(this, null); m_ToolTipController = value; UpdateToolTip(); }
        }

        private ToolTipController Controller => m_ToolTipController ?? ToolTipController.DefaultController;

        private void UpdateToolTip() => Controller.SetToolTip(this, m_SuperTip?.Text);

        /// <summary>Takes up items added to the SuperTip after it was set.</summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            UpdateToolTip();
        }
    }
}

namespace DevExpress.XtraTab
{
    public class XtraTabPage : TabPage { }

    public class XtraTabControl : TabControl, ISupportInitialize
    {
        public XtraTabPage SelectedTabPage { get => SelectedTab as XtraTabPage; set => SelectedTab = value; }

        public int SelectedTabPageIndex { get => SelectedIndex; set => SelectedIndex = value; }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
