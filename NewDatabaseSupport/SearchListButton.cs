/*
 * Acts as a button that selects the articles whose stored value equals Value. FillBox reads the
 * rows of the table for this ProductPart and Category, stores pairs of ArticleNodeId and the value
 * text from the column chosen by CategoryType, and keeps the full id list. A click sets FoundIds
 * to the ids whose value matches and raises ItemChanged; Reset restores FoundIds to the full list
 * and raises ItemChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using SearchTableWorksEnums;

namespace NewDatabaseSupport
{
    public partial class SearchListButton : Button, ISearchControl
    {
        /// <summary>
        /// Pairs of ArticleNodeId and value text, one per matching row, so an id can appear more
        /// than once.
        /// </summary>
        private readonly List<KeyValuePair<int, string>> _completeList;
        /// <summary>
        /// All ids loaded by FillBox, kept so Reset can restore them; Reset needs FillBox to have
        /// run first.
        /// </summary>
        private List<int> _foundIds;

        [Category("Own Events")]
        public event SelectedItemChangeHandler ItemChanged;

        /// <summary>
        /// Raises ItemChanged only when a handler is attached.
        /// </summary>
        private void InvokeItemChanged(SelectedItemChangedArgs args)
        {
            if (ItemChanged != null)
                ItemChanged(this, args);
        }

        [Category("Own Properties")]
        [Description("The value which is used as 'selected' for this control")]
        [DefaultValue("")]
        public string Value { get; set; }

        [Category("Own Properties")]
        [Description("True if the value which is used as 'selected' for this control should be searched with case sensitive comparing, else false(default)")]
        [DefaultValue(false)]
        public bool ValueCompareCaseSensitive { get; set; }

        [Category("Own Properties")]
        [Description("False (default) for restricting the list to selected item and reset item when selection changes, else true")]
        [DefaultValue(false)]
        public bool SuppressRestriction { get; set; }

        public bool IsInitialized { get; private set; }

        [Category("Own Properties")]
        [Description("True for resetting all other SearchControls in the same container, else false (default)")]
        [DefaultValue(false)]
        public bool ResetAllOthers { get; set; }
        
        [Category("Own Properties")]
        [Description("ProductPart of the Box")]
        [DefaultValue(typeof(ProductParts), "ProductParts.None")]
        public ProductParts ProductPart { get; set; }
        
        [Category("Own Properties")]
        [Description("Category of the Box")]
        [DefaultValue(typeof(SearchCategories), "SearchCategories.None")]
        public SearchCategories Category { get; set; }
        
        [Category("Own Properties")]
        [Description("CategoryType enum of the Box")]
        [DefaultValue(typeof(CategoryType), "CategoryType.Text")]
        public CategoryType CategoryType { get; set; }

        [Category("Own Properties")]
        [Description("The * item text for resetting this box")]
        [DefaultValue("*")]
        public string ResetItem { get; set; }

        [Category("Own Properties")]
        [Description("True for self adjusting behavior, else false")]
        [DefaultValue(true)]
        public bool AutoSetDropDownWidth { get; set; }

        [Browsable(false)]
        public List<int> FoundIds { get; set; }

        [Browsable(false)]
        public bool IsSelected { get; set; }

        /// <summary>
        /// Text categories read the "Value" column, Number reads "NumericValue" and Id reads "ID".
        /// Rows are appended to _completeList without clearing, so each call adds to what earlier
        /// calls stored.
        /// </summary>
        public void FillBox(DataTable table)
        {
            string valueColumnName = "Value";
            switch (CategoryType)
            {
                case CategoryType.Text:
                    valueColumnName = "Value";
                    break;
                case CategoryType.Number:
                    valueColumnName = "NumericValue";
                    break;
                case CategoryType.Id:
                    valueColumnName = "ID";
                    break;
            }
            // Exact equality on ProductPart and Category, using the enum names as formatted by
            // string.Format.
            var rows = table.Select(string.Format("ProductPart = '{0}' AND Category = '{1}'",ProductPart,Category));
            foreach (var valueRow in rows)
            {
                _completeList.Add(new KeyValuePair<int, string>(
                                        Convert.ToInt32(valueRow["ArticleNodeId"]),
                                        (valueRow[valueColumnName] ?? string.Empty).ToString()));
            }
            _foundIds = _completeList.ConvertAll<int>(GetKey);
            IsInitialized = true;
        }

        public void Reset()
        {
            // Hands out a copy, so handlers changing FoundIds leave the stored full list intact.
            FoundIds = new List<int>(_foundIds);
            InvokeItemChanged(new SelectedItemChangedArgs(Value, ProductPart, Category, CategoryType, FoundIds, ResetAllOthers));
        }
        /// <summary>
        /// Has no effect for this control.
        /// </summary>
        public void Restrict(ICollection<int> remainingIds)
        {
        }

        private bool MatchValue(KeyValuePair<int, string> kvp)
        {
            // Compares with ignoreCase set when case sensitivity is off, so a Value of "abc"
            // matches "ABC" by default.
            return string.Compare(Value, kvp.Value, !ValueCompareCaseSensitive) == 0;
        }

        private static int GetKey(KeyValuePair<int, string> a)
        {
            return a.Key;
        }
    }
}
