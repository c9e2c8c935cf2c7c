/*
 * Carries the paging state that comes with a list, such as page number and size, totals, previous
 * and next pages, and ordering. MessageService gets one from ServiceHelper.GetPageInfo for each
 * parsed response.
 */
namespace CoolTVData
{
    using System.Runtime.CompilerServices;

    public class PageInfo
    {
        public string Order { get; set; }

        public long TotalCount { get; set; }

        public int NextPage { get; set; }

        public bool HasNext { get; set; }

        public string OrderBy { get; set; }

        public int PageNo { get; set; }

        public int PageSize { get; set; }

        public int PrePage { get; set; }

        public bool HasPre { get; set; }

        public int TotalPages { get; set; }

        public bool AutoCount { get; set; }

        public bool OrderBySetted { get; set; }

        public int First { get; set; }
    }
}
