using System.Data;
using System.Windows.Forms;

namespace NewDatabaseSupport
{
		/// <summary>
		/// General interface for SearchContainer.
		/// </summary>
		internal interface ISearchContainer
		{
			/// <summary>
			/// Occurs when selection changed.
			/// </summary>
			event SelectionChangedHandler SelectionChanged;

			/// <summary>
			/// Gets or sets the <see cref="DataTable"/> instance to use.
			/// </summary>
			DataTable SearchTable { get; set; }

			/// <summary>
			/// Fills all searchboxes in the container.
			/// </summary>
			void FillSearchBoxes();

			/// <summary>
			/// Clears all searchboxes in the container.
			/// </summary>
			void Reset();

			/// <summary>
			/// releases child controls of the container.
			/// </summary>
			/// <param name="disposing">True to release internally used managed resources, else false.</param>
			new void Dispose(bool disposing);
		}//ISearchContainer
}//namespace NewDatabaseSupport
