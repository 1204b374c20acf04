/*
 * Describes which page of search results to return and how to sort it.
 */
namespace Telsatra.AgiliProve.Core.API.Models
{
    public class PagedSearchDefinition
    {
        public int Page { get; set; }

        public int PerPage { get; set; }

        public string Sort { get; set; }

        public string SortDir { get; set; }

        public override string ToString()
        {
            // For example, Page 2, PerPage 25, Sort "name" and SortDir "asc" give
            // "Page[2],PerPath[25],Sort[name],SortDir[asc]".
            return string.Format("Page[{0}],PerPath[{1}],Sort[{2}],SortDir[{3}]", Page.ToString(), PerPage.ToString(), Sort, SortDir);
        }
    }
}
