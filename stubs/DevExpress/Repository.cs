// Stands in for the DevExpress WinForms suite (DevExpress.XtraEditors.Repository, .Controls, .Mask):
// the editors' Properties objects, whose settings are handed on to the owner Windows Forms control.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder, Simple, Style3D }
    public enum ButtonPredefines { Combo, Ellipsis, Glyph }
    public enum CheckStyles { Standard, Radio }
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

    /// <summary>A button of an editor: a designer setting; the Windows Forms control draws its own.</summary>
    public class EditorButton
    {
        public EditorButton() { }
        public EditorButton(ButtonPredefines kind) { Kind = kind; }

        public ButtonPredefines Kind { get; set; }
    }

    /// <summary>The items of a ComboBoxEdit, kept in its ComboBox's own item list.</summary>
    public class ComboBoxItemCollection : IEnumerable
    {
        private readonly ComboBox.ObjectCollection m_Items;

        internal ComboBoxItemCollection(ComboBox owner) { m_Items = owner.Items; }

        public int Count => m_Items.Count;
        public object this[int index] => m_Items[index];
        public int Add(object item) => m_Items.Add(item);
        public void Clear() => m_Items.Clear();
        public IEnumerator GetEnumerator() => m_Items.GetEnumerator();

        /// <summary>Adds the items of an array or a list, in order.</summary>
        public void AddRange(ICollection items)
        {
            var array = new object[items.Count];
            items.CopyTo(array, 0);
            m_Items.AddRange(array);
        }
    }
}

namespace DevExpress.XtraEditors.Mask
{
    public enum MaskType { None, Numeric, DateTime, RegEx, Simple }

    public class MaskProperties
    {
        /// <summary>Numeric: the TextEdit takes only digits typed and keeps its EditValue an int.</summary>
        public MaskType MaskType { get; set; }
        public string EditMask { get; set; } = string.Empty;
        public bool BeepOnError { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>The settings of an editor (its Properties); they act on the owner control.</summary>
    public abstract class RepositoryItem : ISupportInitialize
    {
        internal RepositoryItem(Control owner)
        {
            Owner = owner;
            Appearance = new AppearanceObject(owner);
        }

        internal Control Owner { get; }
        public AppearanceObject Appearance { get; }
        public bool AllowFocused { get; set; } = true;
        public BorderStyles BorderStyle { get; set; }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        internal RepositoryItemTextEdit(TextBox owner) : base(owner) { }

        public MaskProperties Mask { get; } = new MaskProperties();
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public FormatInfo EditFormat { get; } = new FormatInfo();

        /// <summary>The character shown for each one typed; '\0' shows the text.</summary>
        public char PasswordChar { get => ((TextBox)Owner).PasswordChar; set => ((TextBox)Owner).PasswordChar = value; }
    }

    public class RepositoryItemComboBox : RepositoryItem
    {
        private TextEditStyles m_TextEditStyle;

        internal RepositoryItemComboBox(ComboBox owner) : base(owner) { Items = new ComboBoxItemCollection(owner); }

        public ComboBoxItemCollection Items { get; }
        public List<EditorButton> Buttons { get; } = new List<EditorButton>();

        /// <summary>DisableTextEditor lets the user only pick a listed item (a DropDownList).</summary>
        public TextEditStyles TextEditStyle
        {
            get => m_TextEditStyle;
            set
            {
                m_TextEditStyle = value;
                ((ComboBox)Owner).DropDownStyle = value == TextEditStyles.Standard ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            }
        }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        private CheckStyles m_CheckStyle;

        internal RepositoryItemCheckEdit(CheckBox owner) : base(owner) { }

        /// <summary>The text beside the box.</summary>
        public string Caption { get => Owner.Text; set => Owner.Text = value; }

        /// <summary>Radio: drawn round; a click checks it and never unchecks it (see RadioGroupIndex).</summary>
        public CheckStyles CheckStyle
        {
            get => m_CheckStyle;
            set { m_CheckStyle = value; ((CheckBox)Owner).AutoCheck = value != CheckStyles.Radio; Owner.Invalidate(); }
        }

        /// <summary>Radios of one parent with the same index (0 or more) are checked one at a time; -1 groups none.</summary>
        public int RadioGroupIndex { get; set; } = -1;
        public object ValueChecked { get; set; } = true;
        public object ValueUnchecked { get; set; } = false;
    }

    public class RepositoryItemPictureEdit : RepositoryItem
    {
        internal RepositoryItemPictureEdit(PictureBox owner) : base(owner) { }
    }
}
