// Stands in for the DevExpress WinForms suite (DevExpress.XtraBars): popup menus and their items,
// handed on to a Windows Forms ContextMenuStrip of ToolStripMenuItems.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraBars
{
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public delegate void HighlightedLinkChangedEventHandler(object sender, HighlightedLinkChangedEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item, BarItemLink link) { Item = item; Link = link; }

        public BarItem Item { get; }
        public BarItemLink Link { get; }
    }

    public class HighlightedLinkChangedEventArgs : EventArgs
    {
        public HighlightedLinkChangedEventArgs(BarItemLink link, BarItemLink prevLink) { Link = link; PrevLink = prevLink; }

        /// <summary>The link now highlighted; null when none is (the menu closed).</summary>
        public BarItemLink Link { get; }
        public BarItemLink PrevLink { get; }
    }

    /// <summary>Serves the popup menus of a form; here it only raises HighlightedLinkChanged for them.</summary>
    public class BarManager : Component, ISupportInitialize
    {
        private BarItemLink m_HighlightedLink;

        public BarManager(IContainer container) { container?.Add(this); }

        public Control Form { get; set; }
        public ToolTipController ToolTipController { get; set; }
        public List<BarDockControl> DockControls { get; } = new List<BarDockControl>();
        public int MaxItemId { get; set; }

        /// <summary>Raised when the mouse or the keyboard highlights a menu item, and with a null Link when the menu closes.</summary>
        public event HighlightedLinkChangedEventHandler HighlightedLinkChanged;

        /// <summary>Menus are built when shown, so there is nothing to force.</summary>
        public void ForceLinkCreate() { }

        public void BeginInit() { }
        public void EndInit() { }

        internal void SetHighlightedLink(BarItemLink link)
        {
            if (link == m_HighlightedLink) return;
            BarItemLink prevLink = m_HighlightedLink;
            m_HighlightedLink = link;
            HighlightedLinkChanged?.Invoke(this, new HighlightedLinkChangedEventArgs(link, prevLink));
        }
    }

    /// <summary>Where bars dock on a form: an empty control here.</summary>
    public class BarDockControl : Control { }

    public abstract class BarItem : Component
    {
        protected BarItem() { }
        protected BarItem(BarManager manager, string caption) { Manager = manager; Caption = caption; }

        public BarManager Manager { get; set; }
        public string Caption { get; set; } = string.Empty;
        public object Tag { get; set; }

        /// <summary>Raised with the manager (or, without one, the item) as sender.</summary>
        public event ItemClickEventHandler ItemClick;

        /// <summary>Raises ItemClick as a click on the item does, with no link.</summary>
        public void PerformClick() => RaiseItemClick(null);

        internal void RaiseItemClick(BarItemLink link) => ItemClick?.Invoke((object)Manager ?? this, new ItemClickEventArgs(this, link));
    }

    public class BarButtonItem : BarItem
    {
        public BarButtonItem(BarManager manager, string caption) : base(manager, caption) { }
    }

    /// <summary>An item that opens its own list of items.</summary>
    public class BarSubItem : BarItem
    {
        private readonly List<BarItemLink> m_ItemLinks = new List<BarItemLink>();

        public BarSubItem(BarManager manager, string caption) : base(manager, caption) { }

        public IReadOnlyList<BarItemLink> ItemLinks => m_ItemLinks;

        public BarItemLink AddItem(BarItem item) => BarItemLink.AddTo(m_ItemLinks, item);
    }

    /// <summary>An item's place in a menu.</summary>
    public class BarItemLink
    {
        private BarItemLink(BarItem item) { Item = item; }

        public BarItem Item { get; }

        internal static BarItemLink AddTo(List<BarItemLink> links, BarItem item)
        {
            var link = new BarItemLink(item);
            links.Add(link);
            return link;
        }

        /// <summary>Makes the menu item that shows this link; a sub item's holds its own links.</summary>
        internal ToolStripMenuItem CreateMenuItem(BarManager manager)
        {
            var menuItem = new LinkMenuItem(this, manager);
            var subItem = Item as BarSubItem;
            if (subItem != null)
            {
                foreach (BarItemLink link in subItem.ItemLinks)
                    menuItem.DropDownItems.Add(link.CreateMenuItem(manager));
            }
            return menuItem;
        }
    }

    /// <summary>
    /// The menu item of one link: passes a click on to the item and its highlighting to the
    /// manager. Windows Forms raises no event when the keyboard selects an item, so a new selection
    /// is noticed when the item is drawn (as it is on each change) or clicked.
    /// </summary>
    internal sealed class LinkMenuItem : ToolStripMenuItem
    {
        private readonly BarItemLink m_Link;
        private readonly BarManager m_Manager;
        private bool m_WasSelected;

        public LinkMenuItem(BarItemLink link, BarManager manager) : base(link.Item.Caption)
        {
            m_Link = link;
            m_Manager = manager;
        }

        protected override void OnClick(EventArgs e)
        {
            NoticeSelection();
            base.OnClick(e);
            if (!HasDropDownItems) m_Link.Item.RaiseItemClick(m_Link);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            NoticeSelection();
        }

        private void NoticeSelection()
        {
            if (Selected && !m_WasSelected) m_Manager?.SetHighlightedLink(m_Link);
            m_WasSelected = Selected;
        }
    }

    /// <summary>A context menu of item links, built afresh as a ContextMenuStrip each time it is shown.</summary>
    public class PopupMenu : Component, ISupportInitialize
    {
        private readonly List<BarItemLink> m_ItemLinks = new List<BarItemLink>();
        private ContextMenuStrip m_Strip;

        public PopupMenu(IContainer container) { container?.Add(this); }

        /// <summary>Receives the menu's highlighting.</summary>
        public BarManager Manager { get; set; }
        public string Name { get; set; }
        public IReadOnlyList<BarItemLink> ItemLinks => m_ItemLinks;

        public BarItemLink AddItem(BarItem item) => BarItemLink.AddTo(m_ItemLinks, item);

        public void ClearLinks() => m_ItemLinks.Clear();

        /// <summary>Shows the menu with its top left corner at a point on the screen.</summary>
        public void ShowPopup(Point screenPoint)
        {
            if (m_Strip == null)
            {
                m_Strip = new ContextMenuStrip();
                m_Strip.Closed += (sender, e) => Manager?.SetHighlightedLink(null);
            }
            m_Strip.Items.Clear();
            foreach (BarItemLink link in m_ItemLinks)
                m_Strip.Items.Add(link.CreateMenuItem(Manager));
            m_Strip.Show(screenPoint);
        }

        public void BeginInit() { }
        public void EndInit() { }

        protected override void Dispose(bool disposing)
        {
            if (disposing) m_Strip?.Dispose();
            base.Dispose(disposing);
        }
    }
}
