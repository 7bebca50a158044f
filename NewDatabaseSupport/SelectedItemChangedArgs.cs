using System.Collections.Generic;


namespace NewDatabaseSupport
{
		/// <summary>
		/// Event arguments for SelectedItemChanged event.
		/// </summary>
		public class SelectedItemChangedArgs
		{
			/// <summary>
			/// Constructs a new instance.
			/// </summary>
			/// <param name="value">The display value of the item.</param>
			/// <param name="part">The product part containing this instance.</param>
			/// <param name="cat">The category in which this instance has been found.</param>
			/// <param name="type">The type of this information.</param>
			/// <param name="artIds">List of products which contain this information.</param>
			public SelectedItemChangedArgs(string value, SearchTableWorksEnums.ProductParts part, SearchTableWorksEnums.SearchCategories cat, SearchTableWorksEnums.CategoryType type, IEnumerable<int> artIds)
			{
				this.Value = value;
				this.ProdPart = part;
				this.Category = cat;
				this.CategoryType = type;
				// The ids are copied, so later changes to the caller's collection do not show
				// here. A null artIds throws. ArticleStrings stays null with this constructor.
				this.ArticleIds = new List<int>(artIds);
			}

			/// <summary>
			/// Constructs a new instance.
			/// </summary>
			/// <param name="value">The display value of the item.</param>
			/// <param name="part">The product part containing this instance.</param>
			/// <param name="cat">The category in which this instance has been found.</param>
			/// <param name="type">The type of this information.</param>
			/// <param name="artIds">List of products which contain this information.</param>
			public SelectedItemChangedArgs(string value, SearchTableWorksEnums.ProductParts part, SearchTableWorksEnums.SearchCategories cat, SearchTableWorksEnums.CategoryType type, IEnumerable<string> artIds)
			{
				this.Value = value;
				this.ProdPart = part;
				this.Category = cat;
				this.CategoryType = type;
				// The strings are copied. ArticleIds stays null with this constructor, so only one
				// of the two lists is ever set.
				this.ArticleStrings = new List<string>(artIds);
			}

			/// <summary>
			/// Constructs a new instance.
			/// </summary>
			/// <param name="value">The display value of the item.</param>
			/// <param name="part">The product part containing this instance.</param>
			/// <param name="cat">The category in which this instance has been found.</param>
			/// <param name="type">The type of this information.</param>
			/// <param name="artIds">List of products which contain this information.</param>
			/// <param name="resetAllOthers">True, if all other SearchControls shall be cleard.</param>
			public SelectedItemChangedArgs(string value, SearchTableWorksEnums.ProductParts part, SearchTableWorksEnums.SearchCategories cat, SearchTableWorksEnums.CategoryType type, IEnumerable<int> artIds, bool resetAllOthers)
				: this(value, part, cat, type, artIds)
			{
				// The chained constructor sets everything else. The five-argument constructors
				// leave ResetAllOthers false.
				this.ResetAllOthers = resetAllOthers;
			}

			/// <summary>
			/// Constructs a new instance.
			/// </summary>
			/// <param name="value">The display value of the item.</param>
			/// <param name="part">The product part containing this instance.</param>
			/// <param name="cat">The category in which this instance has been found.</param>
			/// <param name="type">The type of this information.</param>
			/// <param name="artIds">List of products which contain this information.</param>
			/// <param name="resetAllOthers">True, if all other SearchControls shall be cleard.</param>
			public SelectedItemChangedArgs(string value, SearchTableWorksEnums.ProductParts part, SearchTableWorksEnums.SearchCategories cat, SearchTableWorksEnums.CategoryType type, IEnumerable<string> artIds, bool resetAllOthers)
				: this(value, part, cat, type, artIds)
			{
				// Same as the int overload: only ResetAllOthers is added after the chained
				// constructor.
				this.ResetAllOthers = resetAllOthers;
			}

			#region properties
			/// <summary>
			/// Gets a value indicating the display value of the changed item.
			/// </summary>
			public string Value { get; private set; }

			/// <summary>
			/// Gets a value indicating for which product the change has been made.
			/// </summary>
			public SearchTableWorksEnums.ProductParts ProdPart { get; private set; }

			/// <summary>
			/// Gets a value indicating in which category the change occured.
			/// </summary>
			public SearchTableWorksEnums.SearchCategories Category { get; private set; }

			/// <summary>
			/// Gets a value indicating the type of the new item.
			/// </summary>
			public SearchTableWorksEnums.CategoryType CategoryType { get; private set; }

			/// <summary>
			/// Gets a list of ArticleNodeId values which are left after selecting new item.
			/// </summary>
			public List<int> ArticleIds { get; private set; }

			/// <summary>
			/// Gets a list of ArticleNumber values which are left after selecting new item.
			/// </summary>
			public List<string> ArticleStrings { get; private set; }
			/// <summary>
			/// Gets a value indicating whether to reset all other SearchControls.
			/// </summary>
			public bool ResetAllOthers { get; private set; }
			#endregion properties

		}//class SelectedItemChangedArgs
}//namespace NewDatabaseSupport
