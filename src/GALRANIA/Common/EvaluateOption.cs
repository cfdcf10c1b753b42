/*
 * Describes one menu entry used to build a value from tags, with its menu placement, text, help,
 * tag and value. A tag starting with an index-value prefix refers to an index field. At runtime
 * Caption swaps in that field's value, and at setup UpdateShow builds a placeholder naming the
 * field. The copy constructor keeps everything but the value.
 */
using System;
using System.Collections.Generic;

namespace GALRANIA.Common
{
    /// <summary>
    /// Evaluate settings
    /// </summary>
    internal class EvaluateOption
    {
        internal string Menu;
        internal string SubMenu;
        internal string Text;
        internal string Help;
        internal string Tag;
        internal string Value;

        /// <summary>
        /// If the tag is an index field value, the index field is identified by the id:
        /// Stored as a zero based value (-1 to +9)
        /// </summary>
        internal int Id;

        internal string ShowValue;

        internal EvaluateOption(string menu, string subMenu, string text, string value, string help, string tag, bool id)
        {
            Menu = menu;
            SubMenu = subMenu;
            Text = text;
            Value = value;
            Help = help;
            Tag = tag;
            // The flag only marks whether an index field is referenced: true starts Id at 0, and
            // false sets -1.
            Id = (id) ? 0 : -1;
            ShowValue = string.Empty;
        }

        internal EvaluateOption(string menu, string subMenu, string text, string value, string help, string tag)
            : this(menu, subMenu, text, value, help, tag, false)
        {
        }

        internal EvaluateOption(EvaluateOption option, string value)
            : this(option.Menu, option.SubMenu, option.Text, value, option.Help, option.Tag)
        {
            // Id and ShowValue are copied after the chained constructor, which would otherwise
            // reset them.
            Id = option.Id;
            ShowValue = option.ShowValue;
        }

        /// <summary>
        /// Menu button caption at runtime for index field values
        /// </summary>
        internal string Caption(int firstIndexFieldId, List<string> indexFieldValues)
        {
            if (Tag.StartsWith("<IndexValue") || Tag.StartsWith("<çàùexValue"))
            {
                // An Id beyond the supplied values yields an empty caption; with first id 0 and
                // three values, an Id of 5 gives "".
                if (firstIndexFieldId + indexFieldValues.Count <= Id)
                {
                    return string.Empty;
                }

                string value = Utilities.GetValue(indexFieldValues, Id - firstIndexFieldId);

                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }

            // Non-index tags, and index tags with an empty value, fall back to the static text.
            return Text;
        }

        /// <summary>
        /// Menu button caption for setup
        /// </summary>
        internal void UpdateShow(List<string> indexFieldNames)
        {
            if (Tag.StartsWith("<IndexValue") || Tag.StartsWith("<çàùexValue"))
            {
                ShowValue = string.Empty;
                // Strips the prefix and the closing '>' to get the number; "<IndexValue3>" has
                // length 13, so the substring starts at 11 with length 1, giving "3".
                int id = Convert.ToInt32(Tag.Substring("<IndexValue".Length, Tag.Length - "<IndexValue>".Length));

                if ((0 < id) && (id <= indexFieldNames.Count))
                {
                    // The tag number is one-based, so 3 names indexFieldNames[2] and produces
                    // "{@Name}".
                    ShowValue = string.Format("{{@{0}}}", indexFieldNames[id - 1]);
                }
            }
        }
    }
}
