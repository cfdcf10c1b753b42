using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;

namespace GALRANIA.Common
{
    /// <summary>
    /// Edits an evaluated text from the tag menu built by EvaluateDocumentType.UpdateMenu.
    /// </summary>
    internal static class EvaluateText
    {
        /// <summary>
        /// Inserts the clicked option's text at the caret, in place of the selection.
        /// </summary>
        internal static void UpdateText(TextEdit textEdit, BarItem item)
        {
            EvaluateOption option = item.Tag as EvaluateOption;
            if (null != option)
            {
                // Index fields read as the job's field names, as Localize gives them.
                textEdit.SelectedText = string.IsNullOrEmpty(option.ShowValue) ? option.Tag : option.ShowValue;
                textEdit.Focus();
            }
        }

        /// <summary>
        /// Shows the highlighted option's help as the menu's tool tip, and hides it when no
        /// option is highlighted.
        /// </summary>
        internal static void ToolTip(BarManager barManager, BarItemLink link)
        {
            EvaluateOption option = (null == link) ? null : link.Item.Tag as EvaluateOption;
            if (null == option)
            {
                barManager.ToolTipController.HideHint();
            }
            else
            {
                barManager.ToolTipController.ShowHint(option.Help, Cursor.Position);
            }
        }
    }
}
