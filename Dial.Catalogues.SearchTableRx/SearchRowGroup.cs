/*
 * Collects the search rows of one article; ArticleNodeId stays -1 until a reader assigns it.
 */
using System.Collections.Generic;

namespace Dial.Catalogues.SearchTableRx
{
    public class SearchRowGroup
    {
        public SearchRowGroup()
        {
            this.ArticleNodeId = -1;
            ArticleSearchRows = new List<SearchRow>();
        }

        public int ArticleNodeId { get; set; }

        public List<SearchRow> ArticleSearchRows { get; set; }
    }
}
