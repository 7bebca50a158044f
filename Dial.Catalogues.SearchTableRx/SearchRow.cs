using System;
using System.Globalization;
using SearchTableWorksEnums;

namespace Dial.Catalogues.SearchTableRx
{
    [Serializable]
    public class SearchRow : IComparable
    {
        /// <summary>
        /// -1 marks a row not yet tied to an article node. ResetValue restores this same empty
        /// state.
        /// </summary>
        public SearchRow()
        {
            ArticleNodeId = -1;
            Value = Option<string>.None;
            Numeric = Option<double>.None;
            NodeId = Option<int>.None;
        }

        /// <summary>
        /// Der Knoten aus dem SearchRow stammt.
        /// </summary>
        public int ArticleNodeId { get; set; }

        /// <summary>
        /// Der erste Level der Suchkriterien. Beispielsweise "Identifikation", "Abtastsystem", "Technische Daten"
        /// </summary>
        public ProductParts ProductPart { get; set; }

        /// <summary>
        /// Der zweite Level der Suchkriterien. Beispielsweise "Typ", "Artikelbezeichnung", "Abmessungen"
        /// </summary>
        public SearchCategories Category { get; set; }

        /// <summary>
        /// Falls der Wert vom Typ <see cref="SearchCategories.AdditionalText"/> ist enthält CategoryString den freien Text,
        /// welcher aus der Dictionary stammt.
        /// </summary>
        public string CategoryString { get; set; }

        /// <summary>
        /// Legt fest in welchem Feld die Information gespeichert ist.
        /// </summary>
        public CategoryType CategoryType { get; set; }


        /// <summary>
        /// Das Suchkriterium, falls es sich um Text handelt.
        /// </summary>
        public Option<string> Value { get; set; }

        /// <summary>
        /// Das Suchkriterium, falls es sich um eine Zahl handelt.
        /// </summary>
        public Option<double> Numeric { get; set; }

        /// <summary>
        /// Das Suchkriterium, falls es sich um einen Verweis auf ein anderes Objekt handelt.
        /// </summary>
        public Option<int> NodeId { get; set; }

        /// <summary>
        /// Die Id des übergeordneten Elements.
        /// </summary>
        public int ParentId { get; set; }

        /// <summary>
        /// Das Suchkriterium als beliebiger Typ gebrochen durch den zugehörigen Value in CategoryType
        /// </summary>
        public string StringValue => GetStringValue();

        /// <summary>
        /// Reads only the field chosen by CategoryType. A missing value gives an empty string, so
        /// None and empty text look the same here and in CompareTo.
        /// </summary>
        public string GetStringValue()
        {
            switch (CategoryType)
            {
                case CategoryType.Value:
                    return Value.HasValue ? Value.Value : string.Empty;

                case CategoryType.Numeric:
                    // Invariant culture keeps the decimal point independent of the machine's
                    // settings, e.g. 2.5 gives "2.5".
                    return Numeric.HasValue ? Numeric.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;

                case CategoryType.NodeId:
                    return NodeId.HasValue ? NodeId.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;

                default:
                    return string.Empty;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}_{1}: {2}", ProductPart, Category, this.StringValue);
        }

        /// <summary>
        /// Tests equality only, not order. It returns 0 when all compared fields match, 1
        /// otherwise, and -1 for null or a non-SearchRow. ArticleNodeId and ParentId are not
        /// compared.
        /// </summary>
        public int CompareTo(object obj)
        {
            var newSearchRow = obj as SearchRow;
            if (newSearchRow == null)
            {
                return -1;
            }

            if (ProductPart != newSearchRow.ProductPart || Category != newSearchRow.Category ||
                CategoryString != newSearchRow.CategoryString || CategoryType != newSearchRow.CategoryType
                || StringValue != newSearchRow.StringValue || NodeId != newSearchRow.NodeId)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Present values get fresh Option instances, while empty ones keep the shared None.
        /// </summary>
        public SearchRow Clone()
        {
            return new SearchRow()
                   {
                       ArticleNodeId = this.ArticleNodeId,
                       ProductPart = this.ProductPart,
                       Category = this.Category,
                       CategoryString = this.CategoryString,
                       CategoryType = this.CategoryType,
                       Value = this.Value.HasValue ? new Option<string>(this.Value.Value) : this.Value,
                       Numeric = this.Numeric.HasValue ? new Option<double>(this.Numeric.Value) : this.Numeric,
                       NodeId = this.NodeId.HasValue ? new Option<Int32>(this.NodeId.Value) : this.NodeId,
                       ParentId = this.ParentId
                   };
        }

        /// <summary>
        /// Copies only the field selected by this row's CategoryType, not by the other row's. The
        /// Option instance itself is shared, not copied.
        /// </summary>
        public void SetValue(SearchRow updatedSearchRow)
        {
            if (CategoryType == CategoryType.Value)
            {
                Value = updatedSearchRow.Value;
            }
            if (CategoryType == CategoryType.Numeric)
            {
                Numeric = updatedSearchRow.Numeric;
            }
            if (CategoryType == CategoryType.NodeId)
            {
                NodeId = updatedSearchRow.NodeId;
            }
        }

        /// <summary>
        /// Text is stored in the field matching CategoryType. Unparsable numeric or id text sets
        /// that field to None instead of keeping the old value.
        /// </summary>
        public void SetValue(string newValue)
        {
            if (CategoryType == CategoryType.Value)
            {
                Value = new Option<string>(newValue);
            }
            if (CategoryType == CategoryType.Numeric)
            {
                Double numVal;
                // This overload parses with the current culture.
                bool success = Double.TryParse(newValue, out numVal);
                Numeric = success ? new Option<double>(numVal) : Option<double>.None;
            }
            if (CategoryType == CategoryType.NodeId)
            {
                Int32 nodeIdVal;
                bool success = Int32.TryParse(newValue, out nodeIdVal);
                NodeId = success ? new Option<Int32>(nodeIdVal) : Option<Int32>.None;
            }
        }

        /// <summary>
        /// Clears the article link and all three values. ProductPart, Category, CategoryType and
        /// ParentId stay unchanged.
        /// </summary>
        public void ResetValue()
        {
            ArticleNodeId = -1;
            Value = Option<string>.None;
            Numeric = Option<double>.None;
            NodeId = Option<int>.None;
        }
    }
}
