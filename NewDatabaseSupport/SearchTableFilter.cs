/*
 * Narrows a search table step by step to the products matching one criterion. Each private filter
 * scans the rows of one product part and category, collects the matching ArticleNodeId values with
 * their DbType, and passes them to RemoveUnusedProducts. That method builds a new table holding
 * only the rows whose ArticleNodeId and DbType match a collected pair, so every row of a kept
 * product survives, not only the matching rows. Each filter replaces _searchTable with this
 * smaller table, so successive filters combine as a logical AND. Part and category are matched by
 * comparing the enum names with the row's column values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace NewDatabaseSupport
{
		#region SearchTableFilter Class
		public class SearchTableFilter
		{
			/// <summary>
			/// Holds the caller's table until the first filter runs. After that it holds a new
			/// table, so filtering never removes rows from the caller's table.
			/// </summary>
			private DataTable _searchTable = null;

			/// <summary>
			/// Constructs a new instance of the SearchTableFilter class.
			/// </summary>
			/// <param name="container">Container holding a search table.</param>
			/// <exception cref="ArgumentNullException">The search table of <paramref name="container" /> is null</exception>
			public SearchTableFilter(SearchTableContainer container)
			{
				// Only the table is checked. A null container makes the SearchTable access itself
				// throw a NullReferenceException.
				if(container.SearchTable == null)
				{
					throw new ArgumentNullException("container");
				}
				this._searchTable = container.SearchTable;
			}

			/// <summary>
			/// Constructs a new instance of the SearchTableFilter class.
			/// </summary>
			/// <param name="searchTable">Table containing a search table.</param>
			/// <exception cref="ArgumentNullException"><paramref name="searchTable" /> is null</exception>
			public SearchTableFilter(DataTable searchTable)
			{
				if (searchTable == null)
				{
					throw new ArgumentNullException("searchTable");
				}
				this._searchTable = searchTable;
			}

			private void PrFilterById(SearchTableWorksEnums.ProductParts part, SearchTableWorksEnums.SearchCategories category, int id)
			{
				string searchedPart = part.ToString();
				string searchedCat = category.ToString();
				Hashtable usedHsh = new Hashtable();
				foreach (DataRow row in this._searchTable.Rows)
				{
					// Rows with a DBNull Id are skipped before Convert.ToInt32, which would throw
					// on DBNull.
					if (!(row["Id"] is System.DBNull)
						&& searchedPart.Equals(row["ProductPart"])
						&& searchedCat.Equals(row["Category"])
						)
					{
						int rowId = Convert.ToInt32(row["Id"]);
						if (id == rowId)
						{
							int artId = Convert.ToInt32(row["ArticleNodeId"]);
							// Hashtable.Add throws on a duplicate key, so only the first DbType
							// seen for an article is kept. Rows of that article with another
							// DbType are then dropped by RemoveUnusedProducts.
							if (!usedHsh.Contains(artId))
							{
								usedHsh.Add(artId, row["DbType"]);
							}
						}
					}
				}
				this.RemoveUnusedProducts(usedHsh);
			}

			private void PrFilterByIds(SearchTableWorksEnums.ProductParts part, SearchTableWorksEnums.SearchCategories category, List<int> ids)
			{
				string searchedPart = part.ToString();
				string searchedCat = category.ToString();
				Hashtable usedHsh = new Hashtable();
				foreach (DataRow row in this._searchTable.Rows)
				{
					if (
						searchedPart.Equals(row["ProductPart"])
						&& searchedCat.Equals(row["Category"])
						)
					{
						int artId = Convert.ToInt32(row["ArticleNodeId"]);
						// ids is searched linearly, so the cost grows with rows times ids.
						if (ids.Contains(artId) && !usedHsh.Contains(artId))
						{
							usedHsh.Add(artId, row["DbType"]);
						}
					}
				}
				this.RemoveUnusedProducts(usedHsh);
			}

			private void PrFilterByValue(SearchTableWorksEnums.ProductParts part, SearchTableWorksEnums.SearchCategories category, string value)
			{
				string searchedPart = part.ToString();
				string searchedCat = category.ToString();
				Hashtable usedHsh = new Hashtable();
				foreach (DataRow row in this._searchTable.Rows)
				{
					// string.Equals with an object argument is true only when the cell holds a
					// string with the same ordinal, case-sensitive text.
					if (!(row["Value"] is System.DBNull)
						&& searchedPart.Equals(row["ProductPart"])
						&& searchedCat.Equals(row["Category"])
						&& value.Equals(row["Value"])
						)
					{
						// The raw cell object is used as the key. RemoveUnusedProducts compares
						// keys by their ToString(), so the boxed type does not matter there.
						object artId = row["ArticleNodeId"];
						if (!usedHsh.ContainsKey(artId))
						{
							usedHsh.Add(artId, row["DbType"]);
						}
					}
				}
				this.RemoveUnusedProducts(usedHsh);
			}

			private void PrFilterByNumeric(SearchTableWorksEnums.ProductParts part, SearchTableWorksEnums.SearchCategories category, double numeric)
			{
				string searchedPart = part.ToString();
				string searchedCat = category.ToString();
				Hashtable usedHsh = new Hashtable();
				foreach (DataRow row in this._searchTable.Rows)
				{
					if (!(row["NumericValue"] is System.DBNull)
						&& searchedPart.Equals(row["ProductPart"])
						&& searchedCat.Equals(row["Category"])
						)
					{
						double rowNumeric = Convert.ToDouble(row["NumericValue"]);
						// Exact double equality: 2.5 matches a stored 2.5, but 0.30000000000000004
						// does not match 0.3.
						if (numeric == rowNumeric)
						{
							int artId = Convert.ToInt32(row["ArticleNodeId"]);
							if (!usedHsh.Contains(artId))
							{
								usedHsh.Add(artId, row["DbType"]);
							}
						}
					}
				}
				this.RemoveUnusedProducts(usedHsh);
			}

			private void PrFilterByParent(SearchTableWorksEnums.ProductParts part, SearchTableWorksEnums.SearchCategories category, int id)
			{
				string searchedPart = part.ToString();
				string searchedCat = category.ToString();
				Hashtable usedHsh = new Hashtable();
				foreach (DataRow row in this._searchTable.Rows)
				{
					if (
						searchedPart.Equals(row["ProductPart"])
						&& searchedCat.Equals(row["Category"])
						)
					{
						int rowId = Convert.ToInt32(row["ParentId"]);
						if (id == rowId)
						{
							int artId = Convert.ToInt32(row["ArticleNodeId"]);
							if (!usedHsh.Contains(artId))
							{
								usedHsh.Add(artId, row["DbType"]);
							}
						}
					}
				}
				this.RemoveUnusedProducts(usedHsh);
			}

			private void RemoveUnusedProducts(Hashtable used)
			{
				// Clone copies only the schema. Copying ItemArray into a NewRow is needed because
				// a DataRow can belong to only one table.
				DataTable newTable = this._searchTable.Clone();
				foreach (DataRow row in this._searchTable.Rows)
				{
					// Keys are unique per ArticleNodeId, so each row is copied at most once. An
					// empty hashtable yields an empty table.
					foreach (DictionaryEntry entry in used)
					{
						if (entry.Value.Equals(row["DbType"])
							&& entry.Key.ToString().Equals(row["ArticleNodeId"].ToString())
							)
						{
							DataRow newRow = newTable.NewRow();
							newRow.ItemArray = row.ItemArray;
							newTable.Rows.Add(newRow);
						}
					}
				}
				this._searchTable = newTable;
			}
		}//class SearchTableFilter
		#endregion SearchTableFilter Class
}//namespace NewDatabaseSupport
