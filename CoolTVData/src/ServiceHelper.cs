/*
 * Reads the paging block of a list reply into a PageInfo. ResourceService calls it before walking
 * the items array, so each list event carries page position, neighbours and totals.
 */
using System.Json;

namespace CoolTVData
{
    public class ServiceHelper
    {
        public static PageInfo GetPageInfo(JsonObject json)
        {
            // totalCount is read as long, while the other counts are int, so a total beyond int
            // range still converts.
            return new PageInfo
            {
                AutoCount = (bool)json["autoCount"],
                First = (int)json["first"],
                HasNext = (bool)json["hasNext"],
                HasPre = (bool)json["hasPre"],
                NextPage = (int)json["nextPage"],
                Order = (string)json["order"],
                OrderBy = (string)json["orderBy"],
                OrderBySetted = (bool)json["orderBySetted"],
                PageNo = (int)json["pageNo"],
                PageSize = (int)json["pageSize"],
                PrePage = (int)json["prePage"],
                TotalCount = (long)json["totalCount"],
                TotalPages = (int)json["totalPages"],
            };
        }
    }
}
