using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace NewDatabaseSupport
{
		/// <summary>
		/// TextBox derivative for use as numeric search control.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed")]
        public class NumericSearchTextBox : TextBox, ISearchControl
		{
		#region Events
			/// <summary>
			/// Raised from ValueChanged with an empty Value string; the matching ids travel in
			/// ArticleIds.
			/// </summary>
			public event SelectedItemChangeHandler ItemChanged;
		#endregion Events

		#region constructor
			public NumericSearchTextBox()
				: base()
			{
				this.CategoryType = SearchTableWorksEnums.CategoryType.Numeric;
				// Every text change comes here, including Reset setting Text to empty, so Reset
				// can re-enter ValueChanged through this handler.
				this.TextChanged += (sender, args) => { ValueChanged(); };
			}
		#endregion constructor

		#region properties
			/// <summary>
			/// Gets a value indicating whether searching in restricted lists should be done.
			/// </summary>
			public bool SuppressRestriction { get; set; }

			/// <summary>
			/// Gets a value indicating whether this box is filled by the FillBox function.
			/// </summary>
			public bool IsInitialized { get; private set; }
			/// <summary>
			/// Stays null until FillBox, so FillBox must run before Reset or Restrict.
			/// </summary>
			private DataTable _searchTable;
			/// <summary>
			/// Keeps the last value that parsed; text that fails to parse leaves it unchanged.
			/// </summary>
			private double _value;

			private bool _useSearchTableAutocomplete = false;
			/// <summary>
			/// Gets or sets a value indicating whether to use a default search table autocomplete source.
			/// </summary>
			public bool UseSearchTableAutocomplete
			{
				get
				{
					return this._useSearchTableAutocomplete;
				}
				set
				{
					this._useSearchTableAutocomplete = value;
					// Rebuilds suggestions at once, but InitAutocomplete does nothing before
					// FillBox has run.
					this.InitAutocomplete();
				}
			}

			/// <summary>
			/// Gets or sets a value indicating whether all other SearchControls should be reset to default setting when this control is unset.
			/// </summary>
			public bool ResetAllOthers { get; set; }

			/// <summary>
			/// Gets or sets the <see cref="SearchTableWorksEnums.ProductParts"/> instance for the control.
			/// </summary>
			public SearchTableWorksEnums.ProductParts ProductPart { get; set; }

			/// <summary>
			/// Gets or sets the <see cref="SearchTableWorksEnums.SearchCategories"/> instance for the control.
			/// </summary>
			public SearchTableWorksEnums.SearchCategories Category { get; set; }

			/// <summary>
			/// Gets or sets the <see cref="SearchTableWorksEnums.CategoryType"/> instance for the control.
			/// </summary>
			public SearchTableWorksEnums.CategoryType CategoryType
			{
				get
				{
					// Always Numeric; the setter only checks the value and stores nothing.
					return SearchTableWorksEnums.CategoryType.Numeric;
				}
				set
				{
					if (value != SearchTableWorksEnums.CategoryType.Numeric)
					{
						throw new NotSupportedException("The category type of this control must be numeric");
					}
				}
			}

			/// <summary>
			/// Gets or sets the reset item for the control.
			/// </summary>
			public string ResetItem { get; set; }

			/// <summary>
			/// Gets or sets a value indicating whether to adjust the drop down list according to content.
			/// </summary>
			public bool AutoSetDropDownWidth { get; set; }

			/// <summary>
			/// Gets a list of Ids remaining to be connected for searching.
			/// </summary>
			public List<int> FoundIds
			{
				get
				{
					return this._foundIds;
				}
				private set
				{
					this._foundIds = value;
				}
			}
			/// <summary>
			/// Null until Reset or a parsed value assigns a list.
			/// </summary>
			private List<int> _foundIds = null;

			/// <summary>
			/// Gets or sets a value indicating whether this SearchControl is in non standard state.
			/// </summary>
			public bool IsSelected { get; set; }
		#endregion properties

		#region functions
			/// <summary>
			/// Fills the box from the specified table.
			/// </summary>
			/// <param name="table">The SearchTable instance.</param>
			public void FillBox(DataTable table)
			{
				// A copy, so later changes to the caller's table do not reach this box.
				this._searchTable = table.Copy();
				// Must be set before InitAutocomplete, which does nothing while uninitialized.
				this.IsInitialized = true;
				this.InitAutocomplete();
			}

			/// <summary>
			/// A null remainingIds means suggestions are not narrowed by ArticleNodeId.
			/// </summary>
			private void InitAutocomplete(ICollection<int> remainingIds = null)
			{
				if (this.UseSearchTableAutocomplete && this.IsInitialized)
				{
                    // The enum values are written as their names; LIKE without wildcards then
                    // matches the whole name only.
                    string filter = String.Format("ProductPart LIKE '{0}' AND Category LIKE '{1}'", ProductPart, Category);
                    DataRow[] vals = this._searchTable.Select(filter);
                    List<string> ac = new List<string>();
                    int artId;
                    string valVal;
                    foreach (DataRow value in vals)
                    {
                        if (remainingIds != null)
                        {
                            artId = Convert.ToInt32(value["ArticleNodeId"]);
                            if (!remainingIds.Contains(artId))
                            {
                                continue;
                            }
                        }
                        valVal = Convert.ToString(value["NumericValue"]);
                        // Each distinct value is suggested once, however many articles share it.
                        if (!ac.Contains(valVal))
                        {
                            ac.Add(valVal);
                        }
                    }
                    // Cleared first, so suggestions from an earlier restriction do not remain.
                    this.AutoCompleteCustomSource.Clear();
                    this.AutoCompleteCustomSource.AddRange(ac.ToArray());
                    this.AutoCompleteSource = AutoCompleteSource.CustomSource;
                }
			}

			/// <summary>
			/// Resets the search control to unselected state.
			/// </summary>
			public void Reset()
			{
                this.Text = string.Empty;

                // The unfiltered Select returns rows of every product part and category. FoundIds
                // therefore becomes every distinct ArticleNodeId in the table.
                DataRow[] rows = this._searchTable.Select();
                List<int> artIds = new List<int>();
                int artId;
                foreach (DataRow value in rows)
                {
                    artId = Convert.ToInt32(value["ArticleNodeId"]);
                    if (!artIds.Contains(artId))
                    {
                        artIds.Add(artId);
                    }
                }

                this.FoundIds = artIds;
                this.IsSelected = false;
                this.InitAutocomplete();
			}

			/// <summary>
			/// Restricts the source list to the given range of IDs.
			/// </summary>
			/// <param name="remainingIds">Ids of products which will be in range.</param>
			public void Restrict(ICollection<int> remainingIds)
			{
                // Only the suggestions are narrowed; Text, FoundIds and IsSelected stay as they
                // are.
                this.InitAutocomplete(remainingIds);
			}

            private void ValueChanged()
            {
                // Text changes before FillBox, such as the initial text, raise no event.
                if (!this.IsInitialized)
                {
                    return;
                }
                // Empty text means reset. The event then carries every id in the table.
                if (this.Text == string.Empty)
                {
                    this.Reset();
                    if (this.ItemChanged != null)
                    {
                        this.ItemChanged(this, new SelectedItemChangedArgs(string.Empty, this.ProductPart, this.Category, this.CategoryType, this.FoundIds));
                    }
                    return;
                }
                else
                {
                    // Set before parsing, so text that does not parse still counts as selected. In
                    // that case no event is raised and FoundIds keeps its previous list.
                    this.IsSelected = true;
                }
                double value;
                // Parsing uses the current culture. For example, "1,5" under a comma-decimal
                // culture gives 1.5.
                if (double.TryParse(this.Text, out value))
                {
                    this._value = value;
                }
                else
                {
                    return;
                }

                // The DataTable expression syntax needs '.' as decimal separator, hence invariant
                // culture; 1.5 becomes "NumericValue=1.5". The comparison is exact equality.
                string filter = String.Format("ProductPart LIKE '{0}' AND Category LIKE '{1}' AND NumericValue={2}", ProductPart, Category, this._value.ToString(CultureInfo.InvariantCulture));

                DataRow[] rows = this._searchTable.Select(filter);
                List<int> artIds = new List<int>();
                int artId;
                foreach (DataRow row in rows)
                {
                    artId = Convert.ToInt32(row["ArticleNodeId"]);
                    if (!artIds.Contains(artId))
                    {
                        artIds.Add(artId);
                    }
                }

                // No matching rows gives an empty list, not null.
                this.FoundIds = artIds;
                if (this.ItemChanged != null)
                {
                    this.ItemChanged(this, new SelectedItemChangedArgs(string.Empty, this.ProductPart, this.Category, this.CategoryType, this.FoundIds));
                }
            }
		#endregion functions
		}//class NumericSearchTextBox
}//namespace NewDatabaseSupport
