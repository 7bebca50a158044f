using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace NewDatabaseSupport
{
		/// <summary>
		/// General interface for search controls.
		/// </summary>
		public interface ISearchControl
		{
			/// <summary>
			/// Occurs when item selection has changed.
			/// </summary>
			[Category("Own Events")]
			event SelectedItemChangeHandler ItemChanged;

            /// <summary>
            /// DefaultValue only tells the designer which value it can leave out when writing code.
            /// It does not set the property; implementations start at the type default, false. Per
            /// the description, false means the list is restricted to the selected item and the
            /// item is reset when the selection changes. Set true to keep the full list. The same
            /// rules apply to the other DefaultValue attributes in this interface, whose string
            /// forms name an enum member or a reset text.
            /// </summary>
            [DefaultValue(false),
            Category("Own Properties"),
            Description("False (default) for restricting the list to selected item and reset item when selection changes, else true")]
			bool SuppressRestriction { get; set; }
            
            /// <summary>
			/// Gets a value indicating whether this instance is initialized (content classes are filled).
			/// </summary>
            bool IsInitialized { get; }

			/// <summary>
			/// Gets or sets a value indicating whether on selection of a non standard item, SearchControls of all other ProductParts shall be reset to default state. <p />
			/// Default false.
			/// </summary>
			[DefaultValue(false),
			Category("Own Properties"),
			Description("True for resetting all other SearchControls in the same container, else false (default)")]
			bool ResetAllOthers { get; set; }

			/// <summary>
			/// Gets or sets the product part represented by this control.
			/// </summary>
			[DefaultValue(typeof(SearchTableWorksEnums.ProductParts), "ProductParts.None"),
			Category("Own Properties"),
			Description("ProductPart of the Box")]
			SearchTableWorksEnums.ProductParts ProductPart { get; set; }

			/// <summary>
			/// Gets or sets the class of information represented by this control.
			/// </summary>
			[DefaultValue(typeof(SearchTableWorksEnums.SearchCategories), "SearchCategories.None"),
			Category("Own Properties"),
			Description("Category of the Box")]
			SearchTableWorksEnums.SearchCategories Category { get; set; }

			/// <summary>
			/// Gets or sets the type of information represented by this control.
			/// </summary>
			[DefaultValue(typeof(SearchTableWorksEnums.CategoryType), "CategoryType.Text"),
			Category("Own Properties"),
			Description("CategoryType enum of the Box")]
			SearchTableWorksEnums.CategoryType CategoryType { get; set; }

			/// <summary>
			/// Gets or sets the item (of the drop down list), which is used for selecting the default information.
			/// </summary>
			[DefaultValue("*"),
			Category("Own Properties"),
			Description("The * item text for resetting this box")]
			string ResetItem { get; set; }

			/// <summary>
			/// Gets or sets a value indicating whether to adjust the drop down list according to its content value.
			/// </summary>
			[DefaultValue(true),
			Category("Own Properties"),
			Description("True for self adjusting behavior, else false")]
			bool AutoSetDropDownWidth { get; set; }

			/// <summary>
			/// Gets a list of ids which are remaining for filtering.
			/// </summary>
			[Browsable(false)]
			List<int> FoundIds { get; }

			/// <summary>
			/// Gets or sets a value indicating whether this control is set to default state.
			/// </summary>
			[Browsable(false)]
			bool IsSelected { get; set; }

			/// <summary>
			/// Fills the control from the specified table.
			/// </summary>
			/// <param name="table">The SearchTable instance.</param>
			void FillBox(DataTable table);

			/// <summary>
			/// Reset the control.
			/// </summary>
			void Reset();

			/// <summary>
			/// Restrict the selectionable list to the given ids.
			/// </summary>
			/// <param name="remainingIds">List of remaining ids.</param>
			void Restrict(ICollection<int> remainingIds);
		}//ISearchControl 
}//namespace NewDatabaseSupport
