using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors;

namespace GALRANIA.Common
{
    /// <summary>
    /// A message box that stands above every other window, even when the connector has no window
    /// of its own open.
    /// </summary>
    internal static class SupraMessageBox
    {
        /// <summary>
        /// Asks a Yes/No question.
        /// </summary>
        /// <returns>The button pressed, as the int of its DialogResult</returns>
        internal static int Show(UserLookAndFeel lookAndFeel, string text, string caption)
        {
            using (Form owner = new Form { TopMost = true })
            {
                return (int)XtraMessageBox.Show(lookAndFeel, owner, text, caption,
                                                MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            }
        }
    }
}
