using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using DevExpress.XtraBars;

namespace GALRANIA.Common
{
    /// <summary>
    /// The workflow document type: a text with tags that are replaced by each document's values.
    /// Holds the options that the tags stand for, and the tag menu of the setup dialog.
    /// </summary>
    internal class EvaluateDocumentType
    {
        #region Fields
        private const int IndexFieldCount = 10;

        private static readonly EvaluateDocumentType m_Instance = new EvaluateDocumentType();

        private readonly List<EvaluateOption> m_Options = new List<EvaluateOption>();
        #endregion

        #region Constructors
        private EvaluateDocumentType()
        {
            m_Options.Add(new EvaluateOption(string.Empty, string.Empty, "Document number", string.Empty,
                                             "The number of the document in its batch.", "<DocumentNumber>"));
            for (int id = 1; id <= IndexFieldCount; id++)
            {
                EvaluateOption option = new EvaluateOption("Index field", string.Empty,
                                                           string.Format("Index value {0}", id), string.Empty,
                                                           string.Format("The value of index field {0} of the document.", id),
                                                           string.Format("<IndexValue{0}>", id), true);
                option.Id = id - 1;
                m_Options.Add(option);
            }
        }
        #endregion

        #region Properties
        internal static EvaluateDocumentType Instance
        {
            get { return m_Instance; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Rebuilds the popup menu from the options, grouped by Menu and SubMenu. Index field
        /// items are captioned with the job's field names, as UpdateShow gives them; those past
        /// the job's fields are left out.
        /// </summary>
        internal void UpdateMenu(PopupMenu popupMenu, ItemClickEventHandler itemClick, List<string> indexFieldNames)
        {
            popupMenu.ClearLinks();
            Dictionary<string, BarSubItem> subItems = new Dictionary<string, BarSubItem>();
            foreach (EvaluateOption option in m_Options)
            {
                option.UpdateShow(indexFieldNames);
                if ((0 <= option.Id) && string.IsNullOrEmpty(option.ShowValue))
                {
                    continue;
                }

                Func<BarItem, BarItemLink> addItem = popupMenu.AddItem;
                string path = string.Empty;
                foreach (string menu in new[] { option.Menu, option.SubMenu })
                {
                    if (string.IsNullOrEmpty(menu))
                    {
                        break;
                    }
                    path += "\n" + menu;
                    BarSubItem subItem;
                    if (!subItems.TryGetValue(path, out subItem))
                    {
                        subItem = new BarSubItem(popupMenu.Manager, menu);
                        addItem(subItem);
                        subItems.Add(path, subItem);
                    }
                    addItem = subItem.AddItem;
                }

                BarButtonItem item = new BarButtonItem(popupMenu.Manager, (0 <= option.Id) ? option.ShowValue : option.Text)
                {
                    Tag = option
                };
                item.ItemClick += itemClick;
                addItem(item);
            }
        }

        /// <summary>
        /// The text that the user edits: the index field tags read as the job's field names.
        /// </summary>
        internal string Localize(string normalized)
        {
            foreach (EvaluateOption option in m_Options)
            {
                if (!string.IsNullOrEmpty(option.ShowValue))
                {
                    normalized = normalized.Replace(option.Tag, option.ShowValue);
                }
            }
            return normalized;
        }

        /// <summary>
        /// The stored form of a text that the user edits; the reverse of Localize.
        /// </summary>
        internal string Normalize(string localized)
        {
            foreach (EvaluateOption option in m_Options)
            {
                if (!string.IsNullOrEmpty(option.ShowValue))
                {
                    localized = localized.Replace(option.ShowValue, option.Tag);
                }
            }
            return localized;
        }

        /// <summary>
        /// The text with each tag replaced by its value; an unknown or unclosed tag throws.
        /// </summary>
        internal string Evaluate(string normalized, int documentNumber, List<string> indexValues)
        {
            StringBuilder result = new StringBuilder();
            int position = 0;
            int start;
            while (0 <= (start = normalized.IndexOf('<', position)))
            {
                int end = normalized.IndexOf('>', start);
                if (0 > end)
                {
                    throw new FormatException(string.Format("Unclosed tag: {0}", normalized.Substring(start)));
                }
                string tag = normalized.Substring(start, end - start + 1);
                EvaluateOption option = m_Options.Find(o => o.Tag == tag);
                if (null == option)
                {
                    throw new FormatException(string.Format("Unknown tag: {0}", tag));
                }
                result.Append(normalized, position, start - position);
                result.Append((0 <= option.Id) ?
                              Utilities.GetValue(indexValues, option.Id) :
                              documentNumber.ToString(CultureInfo.InvariantCulture));
                position = end + 1;
            }
            return result.Append(normalized.Substring(position)).ToString();
        }
        #endregion
    }
}
