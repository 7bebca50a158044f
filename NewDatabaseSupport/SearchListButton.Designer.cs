using System;
using System.Collections.Generic;
using SearchTableWorksEnums;

namespace NewDatabaseSupport
{
    public partial class SearchListButton
    {
        public SearchListButton(ProductParts part, SearchCategories cat, CategoryType type)
            : this()
        {
            ProductPart = part;
            Category = cat;
            CategoryType = type;
        }

        public SearchListButton()
        {
            ResetItem = "*";
            AutoSetDropDownWidth = true;
            _completeList = new List<KeyValuePair<int, string>>();
        }

        protected override void OnClick(EventArgs e)
        {
            IsSelected = true;
            FoundIds = _completeList.FindAll(MatchValue).ConvertAll(GetKey);
            InvokeItemChanged(new SelectedItemChangedArgs(Value, ProductPart, Category, CategoryType, FoundIds, ResetAllOthers));
            base.OnClick(e);
        }
    }
}
