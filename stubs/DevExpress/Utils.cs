// Stands in for the DevExpress WinForms suite (DevExpress.Utils, DevExpress.LookAndFeel): formats,
// appearances and tool tips, handed on to Windows Forms (control colours, ToolTip).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum FormatType { None, Numeric, DateTime, Custom }

    /// <summary>A display or edit format: a designer setting, kept but not applied.</summary>
    public class FormatInfo
    {
        public string FormatString { get; set; } = string.Empty;
        public FormatType FormatType { get; set; }
    }

    /// <summary>Which appearance settings are in use: designer settings, kept as set.</summary>
    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseForeColor { get; set; }
    }

    /// <summary>
    /// The colours of a control. Each keeps the value set (Color.Empty until then), so that code can
    /// compare it, and hands it on to the owner control, where Color.Empty shows the default colour.
    /// </summary>
    public class AppearanceObject
    {
        private readonly Control m_Owner;
        private Color m_ForeColor;
        private Color m_BackColor;

        internal AppearanceObject(Control owner) { m_Owner = owner; }

        public AppearanceOptions Options { get; } = new AppearanceOptions();

        public Color ForeColor
        {
            get => m_ForeColor;
            set { m_ForeColor = value; m_Owner.ForeColor = value; }
        }

        /// <summary>Color.Transparent needs an owner that supports it, such as a PictureEdit.</summary>
        public Color BackColor
        {
            get => m_BackColor;
            set { m_BackColor = value; m_Owner.BackColor = value; }
        }
    }

    public class ToolTipItem
    {
        public string Text { get; set; } = string.Empty;
    }

    /// <summary>A tool tip made of items, shown as a plain tool tip with one line per item.</summary>
    public class SuperToolTip
    {
        public List<ToolTipItem> Items { get; } = new List<ToolTipItem>();

        internal string Text => string.Join(Environment.NewLine, Items.Select(item => item.Text));
    }

    /// <summary>Shows tool tips through one Windows Forms ToolTip.</summary>
    public class ToolTipController : Component
    {
        /// <summary>The controller of the controls that name none.</summary>
        internal static readonly ToolTipController DefaultController = new ToolTipController();

        /// <summary>ShowAlways: tips show over inactive forms too, as the suite's do (Mono shows no hover tip otherwise).</summary>
        private readonly ToolTip m_ToolTip = new ToolTip { ShowAlways = true };
        private const int c_HintOffset = 16;
        private ToolTip m_Hint;
        private IWin32Window m_HintWindow;

        public ToolTipController() { }
        public ToolTipController(IContainer container) { container?.Add(this); }

        /// <summary>How long a tip stays up, in milliseconds.</summary>
        public int AutoPopDelay { get => m_ToolTip.AutoPopDelay; set => m_ToolTip.AutoPopDelay = value; }

        /// <summary>
        /// Shows a tip with the text at a point on the screen (such as the cursor position) for
        /// AutoPopDelay milliseconds, over the active form (or else the last one opened). The tip
        /// opens just below and right of the point, off the pointer: an X11 tip window takes the
        /// mouse (and, on a bare X server, the keyboard). Each hint gets a ToolTip of its own, as
        /// Mono shows a reused tip window under any menu opened since.
        /// </summary>
        public void ShowHint(string text, Point screenPoint)
        {
            HideHint();
            Form window = Form.ActiveForm ?? Application.OpenForms.Cast<Form>().LastOrDefault();
            if (window == null || string.IsNullOrEmpty(text)) return;
            m_HintWindow = window;
            m_Hint = new ToolTip { ShowAlways = true };
            m_Hint.Show(text, window, window.PointToClient(screenPoint + new Size(c_HintOffset, c_HintOffset)), AutoPopDelay);
        }

        public void HideHint()
        {
            if (m_Hint == null) return;
            m_Hint.Hide(m_HintWindow);
            m_Hint.Dispose();
            m_Hint = null;
        }

        /// <summary>Sets the tip shown on hover over a control; null or empty text removes it.</summary>
        internal void SetToolTip(Control control, string text) => m_ToolTip.SetToolTip(control, text);

        protected override void Dispose(bool disposing)
        {
            if (disposing) HideHint();
            if (disposing) m_ToolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}

namespace DevExpress.LookAndFeel
{
    /// <summary>The look of the suite's controls. Only the skin name is kept: Windows Forms draws as it does.</summary>
    public class UserLookAndFeel
    {
        public static UserLookAndFeel Default { get; } = new UserLookAndFeel();

        public string SkinName { get; private set; } = string.Empty;

        public void SetSkinStyle(string skinName) => SkinName = skinName;
    }
}
