/*
 * Fetches resources and episodes from a JSON HTTP API and hands the results back through events.
 * Each public Get or Search method builds a URL on HostHelper.HOST, creates its own RequestAgent,
 * attaches an anonymous handler and then calls Request. When the reply arrives, the handler parses
 * the JSON with a private static builder and raises the matching Completed event. A caller must
 * subscribe to that event before the reply comes back, because a reply with no subscriber is
 * dropped without being parsed. The builders return GetListEventArgs, which carry a PageInfo from
 * ServiceHelper for paged replies and a null PageInfo for the URL and single-item calls.
 * Timestamps arrive as milliseconds and are converted by ConvertIntDateTime.
 */
using System;
using System.Collections.Generic;
using System.Json;

namespace CoolTVData
{
    public class ResourceService
    {
        /// <summary>
        /// This is the base for ConvertIntDateTime, the Unix epoch, built with an unspecified
        /// DateTimeKind, so results are marked neither UTC nor local.
        /// </summary>
        private static readonly DateTime startTime = new DateTime(1970, 1, 1);
        /// <summary>
        /// Turns a millisecond count since the epoch into a DateTime. For example, 90,000 gives the
        /// epoch plus 1 minute 30 seconds, and 0 gives the epoch itself, which the builders use
        /// when a timestamp is null.
        /// </summary>
        public static DateTime ConvertIntDateTime(double d)
        {
            return startTime.AddMilliseconds(d);
        }

        #region GetResourcesByDirId

        /// <summary>
        /// Raised once per GetResourcesByDirId reply. The same Resource list builder also serves
        /// SearchResourcesCompleted.
        /// </summary>
        public event EventHandler<GetListEventArgs<Resource>> GetResourcesByDirIdCompleted;

        /// <summary>
        /// Requests one page of resources in a directory and returns at once. The order_by value
        /// joins the sort column and its direction with an encoded space, then adds updated_on DESC
        /// as a tie-breaker. With the defaults the query reads
        /// order_by=released_on%20DESC,updated_on DESC.
        /// </summary>
        public void GetResourcesByDirId(int dirId, int pageNo = 1, int pageSize = 30, string orderBy = "released_on", string descOrAsc = "DESC")
        {
            // A new agent per call ties each anonymous handler to one request, so overlapping
            // calls don't share a callback.
            RequestAgent request = new RequestAgent();
            request.RequestCompleted += delegate(object obj, RequestCompletedEventArgs arg)
            {
                // Copying the event to a local before the null check keeps a handler removed on
                // another thread from becoming a null call between the check and the invoke.
                var LocalHandler = GetResourcesByDirIdCompleted;
                // With no subscriber the reply is never handed to a builder.
                if (LocalHandler == null)
                {
                    return;
                }
                // Only Succeed is parsed; any other status raises the event with null args, so
                // handlers must check for null before reading Status or Result.
                if (arg.Status == RequestResultStatus.Succeed)
                    LocalHandler(this, GetResourceResult(arg));
                else
                    LocalHandler(this, null);
            };
            request.Request(
                    string.Format(
                    HostHelper.HOST + "/gaea/api/dirs/{0}/resources?page_no={1}&page_size={2}&order_by={3}%20{4},updated_on DESC",
                    dirId,
                    pageNo,
                    pageSize,
                    orderBy,
                    descOrAsc),
                    "GET"
                    );
        }

        /// <summary>
        /// Turns a paged reply into Resource objects. The reply must be a JSON object whose paging
        /// keys feed ServiceHelper.GetPageInfo and whose items array holds one object per resource.
        /// Unlike GetResource, there is no try/catch here, so a failed cast propagates out of the
        /// completion handler instead of being reported in the event args.
        /// </summary>
        private static GetListEventArgs<Resource> GetResourceResult(RequestCompletedEventArgs arg)
        {
            JsonObject j = (JsonObject)arg.Result;
            PageInfo pi = ServiceHelper.GetPageInfo(j);
            List<Resource> data = new List<Resource>();
            Resource r;
            // Each element of items is cast to JsonObject as the loop reaches it, and the list
            // keeps the reply's order.
            foreach (JsonObject jo in j["items"])
            {
                r = new Resource();
                r.Id = (int)jo["id"];
                r.Description = (string)jo["description"];
                r.Actors = (string)jo["actors"];
                r.AreaTypeId = (int)jo["areaTypeId"];
                r.ContentTypeId = (int)jo["contentTypeId"];
                r.Director = (string)jo["director"];
                r.Duration = (double)jo["duration"];
                r.IsActive = (bool)jo["isActive"];
                r.Pinyin = (string)jo["pinyin"];
                r.ProducedBy = (string)jo["producedBy"];
                r.QualityTypeId = (int)jo["qualityTypeId"];
                r.ReleasedEpisodes = (int)jo["releasedEpisodes"];
                // A null releasedOn leaves date at 0, so ReleasedOn becomes the epoch instead of
                // failing the double cast.
                double date = 0;
                if (jo["releasedOn"] != null)
                {
                    date = (double)jo["releasedOn"];
                }

                r.ReleasedOn = ConvertIntDateTime(date);
                r.Roles = (string)jo["roles"];
                r.Thumbnail = (string)jo["thumbnail"];
                r.Title = (string)jo["title"];
                r.TotalEpisodes = (int)jo["totalEpisodes"];

                // Resetting date keeps a null updatedOn from inheriting the releasedOn value.
                date = 0;
                if (jo["updatedOn"] != null)
                {
                    date = (double)jo["updatedOn"];
                }
                r.UpdatedOn = ConvertIntDateTime(date);

                data.Add(r);
            }
            // The three-argument constructor copies status, error, message and request id from the
            // transport result.
            return new GetListEventArgs<Resource>(pi, data, arg);
        }

        #endregion

        #region GetEpisodeByResourceId

        /// <summary>
        /// Raised once per GetEpisodeByResourceId reply, with null args when the request did not
        /// succeed.
        /// </summary>
        public event EventHandler<GetListEventArgs<Episode>> GetEpisodeByResourceIdCompleted;

        /// <summary>
        /// Asks for one page of a resource's episodes, 50 per page by default. For resId 12 and the
        /// defaults, the path ends resources/12/episodes?page_no=1&amp;page_size=50.
        /// </summary>
        public void GetEpisodeByResourceId(int resId, int pageNo = 1, int pageSize = 50)
        {
            RequestAgent request = new RequestAgent();
            request.RequestCompleted += delegate(object obj, RequestCompletedEventArgs arg)
            {
                var LocalHandler = GetEpisodeByResourceIdCompleted;
                if (LocalHandler == null)
                {
                    return;
                }
                if (arg.Status == RequestResultStatus.Succeed)
                    LocalHandler(this, GetEpisodeResult(arg));
                else
                    LocalHandler(this, null);
            };
            request.Request(
                    string.Format(HostHelper.HOST + "/gaea/api/resources/{0}/episodes?page_no={1}&page_size={2}", resId, pageNo, pageSize),
                    "GET"
                    );
        }

        /// <summary>
        /// Works like GetResourceResult but for episodes: paging comes from ServiceHelper and there
        /// is one Episode per entry in items. PlayUrl stays the single string the reply sends.
        /// </summary>
        private static GetListEventArgs<Episode> GetEpisodeResult(RequestCompletedEventArgs arg)
        {
            JsonObject j = (JsonObject)arg.Result;
            PageInfo pi = ServiceHelper.GetPageInfo(j);
            List<Episode> data = new List<Episode>();
            Episode e;
            foreach (JsonObject jo in j["items"])
            {
                e = new Episode();
                e.Description = (string)jo["description"];
                e.Duration = (double)jo["duration"];
                e.Guest = (string)jo["guest"];
                e.Id = (int)jo["id"];
                e.IsActive = (bool)jo["isActive"];
                e.Master = (string)jo["master"];
                e.PartNo = (int)jo["partNo"];
                e.PlayUrl = (string)jo["playUrl"];
                e.QualityTypeId = (int)jo["qualityTypeId"];
                e.ResId = (int)jo["resId"];
                e.Thumbnail = (string)jo["thumbnail"];
                e.Title = (string)jo["title"];

                data.Add(e);
            }
            return new GetListEventArgs<Episode>(pi, data, arg);
        }

        #endregion

        #region GetEpisodeUrl

        /// <summary>
        /// Raised once per GetEpisodeUrl reply. The list has one entry per object in the reply, and
        /// PageInfo is null.
        /// </summary>
        public event EventHandler<GetListEventArgs<EpisodeUrl>> GetEpisodeUrlCompleted;

        /// <summary>
        /// Fetches the play addresses of one episode, with both the resource and the episode named
        /// in the path.
        /// </summary>
        public void GetEpisodeUrl(int resId, int episodeId)
        {
            RequestAgent request = new RequestAgent();
            request.RequestCompleted += delegate(object obj, RequestCompletedEventArgs arg)
            {
                var LocalHandler = GetEpisodeUrlCompleted;
                if (LocalHandler == null)
                {
                    return;
                }
                if (arg.Status == RequestResultStatus.Succeed)
                    LocalHandler(this, GetEpisodeUrlResult(arg));
                else
                    LocalHandler(this, null);
            };
            request.Request(
                    string.Format(HostHelper.HOST + "/gaea/api/resources/{0}/episodes/{1}/urls", resId, episodeId),
                    "GET"
                    );
        }

        /// <summary>
        /// Unlike the paged builders, this one expects the reply itself to be a JSON array, so it
        /// iterates arg.Result directly and passes null for PageInfo.
        /// </summary>
        private static GetListEventArgs<EpisodeUrl> GetEpisodeUrlResult(RequestCompletedEventArgs arg)
        {
            JsonValue j = arg.Result;
            List<EpisodeUrl> data = new List<EpisodeUrl>();
            EpisodeUrl e;
            string playUrl;
            foreach (JsonObject jo in j)
            {
                e = new EpisodeUrl();
                e.EpisodeId = (int)jo["episodeId"];
                e.Id = (int)jo["id"];
                e.QualityTypeId = (int)jo["qualityTypeId"];
                e.ResId = (int)jo["resId"];
                playUrl = (string)jo["playUrl"];
                e.PlayUrl = new List<string>();
                // playUrl packs several addresses separated by commas. "a,b" yields two entries, a
                // value with no comma yields one, and an empty string yields one empty entry. A
                // null playUrl makes Split throw.
                string[] urlArr = playUrl.Split(',');
                foreach (string url in urlArr)
                {
                    e.PlayUrl.Add(url);
                }

                data.Add(e);
            }
            return new GetListEventArgs<EpisodeUrl>(null, data, arg);
        }

        #endregion

        #region SearchResources

        /// <summary>
        /// Shares GetResourceResult with GetResourcesByDirId, so search hits arrive in the same
        /// paged form.
        /// </summary>
        public event EventHandler<GetListEventArgs<Resource>> SearchResourcesCompleted;

        /// <summary>
        /// Searches a directory by keyword. An area_type_id of -1 and a year_to of "-1" mean no
        /// filter. The key goes through Uri.EscapeDataString because it sits in the path, so a
        /// space or a slash becomes %20 or %2F and the key stays one segment.
        /// </summary>
        public void SearchResources(int dirId, string key, int area_type_id = -1, int pageNo = 1, int pageSize = 30, string year_from = "1970", string year_to = "-1", string descOrAsc = "DESC")
        {
            RequestAgent request = new RequestAgent();
            request.RequestCompleted += delegate(object obj, RequestCompletedEventArgs arg)
            {
                var LocalHandler = SearchResourcesCompleted;
                if (LocalHandler == null)
                {
                    return;
                }
                if (arg.Status == RequestResultStatus.Succeed)
                    LocalHandler(this, GetResourceResult(arg));
                else
                    LocalHandler(this, null);
            };

            // There are three URL shapes. With no area and no year_to, only page_no is sent. With
            // no area but a year_to, year_from and year_to are sent too. With any area,
            // area_type_id and page_no are sent without the years, so area_type_id 3 and pageNo 2
            // give search/{key}?area_type_id=3&page_no=2.
            if (area_type_id == -1)
            {
                if (year_to == "-1")
                    request.Request(
                            string.Format(
                            HostHelper.HOST + "/gaea/api/dirs/{0}/search/{1}?page_no={2}",
                            dirId,
                            Uri.EscapeDataString(key),
                            pageNo,
                            pageSize,
                            year_from,
                            year_to,
                            descOrAsc),
                            "GET"
                            );
                else
                    request.Request(
                            string.Format(
                            HostHelper.HOST + "/gaea/api/dirs/{0}/search/{1}?page_no={2}&year_from={4}&year_to={5}",
                            dirId,
                            Uri.EscapeDataString(key),
                            pageNo,
                            pageSize,
                            year_from,
                            year_to,
                            descOrAsc),
                            "GET"
                            );
            }
            else
            {
                request.Request(
                            string.Format(
                            HostHelper.HOST + "/gaea/api/dirs/{0}/search/{1}?area_type_id={2}&page_no={3}",
                            dirId,
                            Uri.EscapeDataString(key),
                            area_type_id,
                            pageNo,
                            pageSize,
                            year_from,
                            year_to,
                            descOrAsc),
                            "GET"
                            );
            }
        }

        #endregion

        #region GetResourcesById

        /// <summary>
        /// Raised once per GetResourcesById reply, with a list of at most one resource.
        /// </summary>
        public event EventHandler<GetListEventArgs<Resource>> GetResourcesByIdCompleted;

        /// <summary>
        /// Fetches a single resource from resources/{resid}. The reply is one object, so no page
        /// info is produced.
        /// </summary>
        public void GetResourcesById(int resid)
        {
            RequestAgent request = new RequestAgent();
            request.RequestCompleted += delegate(object obj, RequestCompletedEventArgs arg)
            {
                var LocalHandler = GetResourcesByIdCompleted;
                if (LocalHandler == null)
                {
                    return;
                }
                if (arg.Status == RequestResultStatus.Succeed)
                    LocalHandler(this, GetResource(arg));
                else
                    LocalHandler(this, null);
            };
            request.Request(
                    string.Format(HostHelper.HOST + "/gaea/api/resources/{0}",resid),
                    "GET"
                    );
        }

        /// <summary>
        /// Builds a one-item list from a single-object reply. If any field fails to parse, the list
        /// comes back empty with status 0 and the exception's message as Error.
        /// </summary>
        private static GetListEventArgs<Resource> GetResource(RequestCompletedEventArgs arg)
        {
            // This cast sits outside the try, so a reply that is not a JSON object throws out of
            // the handler instead of becoming an error result.
            JsonObject j = (JsonObject)arg.Result;
            List<Resource> data = new List<Resource>();
            try
            {
                Resource r = new Resource();
                r.Id = (int)j["id"];
                r.Description = (string)j["description"];
                r.Actors = (string)j["actors"];
                r.AreaTypeId = (int)j["areaTypeId"];
                r.ContentTypeId = (int)j["contentTypeId"];
                r.Director = (string)j["director"];
                r.Duration = (double)j["duration"];
                r.IsActive = (bool)j["isActive"];
                r.Pinyin = (string)j["pinyin"];
                r.ProducedBy = (string)j["producedBy"];
                r.QualityTypeId = (int)j["qualityTypeId"];
                r.ReleasedEpisodes = (int)j["releasedEpisodes"];
                double date = 0;
                if (j["releasedOn"] != null)
                {
                    date = (double)j["releasedOn"];
                }

                r.ReleasedOn = ConvertIntDateTime(date);
                r.Roles = (string)j["roles"];
                r.Thumbnail = (string)j["thumbnail"];
                r.Title = (string)j["title"];
                r.TotalEpisodes = (int)j["totalEpisodes"];

                date = 0;
                if (j["updatedOn"] != null)
                {
                    date = (double)j["updatedOn"];
                }
                r.UpdatedOn = ConvertIntDateTime(date);

                data.Add(r);
            }
            catch (Exception e)
            {
                // The list is empty at this point because Add is the last step of the try. Message
                // and ReqId still come from the request.
                return new GetListEventArgs<Resource>(null, data, 0, e.Message, arg.Message, arg.ReqId);
            }
            return new GetListEventArgs<Resource>(null, data, arg);
        }

        #endregion GetResourcesById

        #region GetEpisodeById

        /// <summary>
        /// Raised once per GetEpisodeById reply, carrying at most one episode.
        /// </summary>
        public event EventHandler<GetListEventArgs<Episode>> GetEpisodeByIdCompleted;

        public void GetEpisodeById(int resid,int episodeid)
        {
            RequestAgent request = new RequestAgent();
            request.RequestCompleted += delegate(object obj, RequestCompletedEventArgs arg)
            {
                var LocalHandler = GetEpisodeByIdCompleted;
                if (LocalHandler == null)
                {
                    return;
                }
                if (arg.Status == RequestResultStatus.Succeed)
                    LocalHandler(this, GetEpisode(arg));
                else
                    LocalHandler(this, null);
            };
            // The placeholders are not in argument order: {1} is resid and {0} is episodeid, so
            // resid 12 and episodeid 5 give resources/12/episodes/5.
            request.Request(
                    string.Format(HostHelper.HOST + "/gaea/api/resources/{1}/episodes/{0}", episodeid,resid),
                    "GET"
                    );
        }

        /// <summary>
        /// Single-episode counterpart of GetResource; a parse failure also yields an empty list
        /// with status 0 and an error.
        /// </summary>
        private static GetListEventArgs<Episode> GetEpisode(RequestCompletedEventArgs arg)
        {
            // As in GetResource, this cast sits outside the try.
            JsonObject j = (JsonObject)arg.Result;
            List<Episode> data = new List<Episode>();
            try
            {
                Episode ep = new Episode();
                ep.Id = (int)j["id"];
                ep.Description = (string)j["description"];
                ep.Duration = (double)j["duration"];
                ep.Title = (string)j["title"];
                ep.ResId = (int)j["resId"];
                ep.IsActive = (bool)j["isActive"];
                ep.Thumbnail = (string)j["thumbnail"];
                ep.QualityTypeId = (int)j["qualityTypeId"];
                ep.PartNo = (int)j["partNo"];
                ep.Master = (string)j["master"];
                ep.Guest = (string)j["guest"];
                ep.PlayUrl = (string)j["playUrl"];
         

                // Adding only after every field is read is what keeps the list empty when parsing
                // fails.
                data.Add(ep);
            }
            catch (Exception e)
            {
                return new GetListEventArgs<Episode>(null, data, 0, e.Message, arg.Message, arg.ReqId);
            }
            return new GetListEventArgs<Episode>(null, data, arg);
        }

        #endregion
    }

    /// <summary>
    /// 查询事件参数
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class GetListEventArgs<T> : EventArgs
    {
        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; private set; }
        /// <summary>
        /// 错误
        /// </summary>
        public string Error { get; private set; }
        /// <summary>
        /// 错误信息
        /// </summary>
        public string Message { get; private set; }
        /// <summary>
        /// 请求唯一标识
        /// </summary>
        public string ReqId { get; private set; }
        /// <summary>
        /// Unlike the other properties it has a public setter, and neither constructor sets it, so
        /// it stays 0 unless a caller assigns it.
        /// </summary>
        public int CacheID {get;set;}
        /// <summary>
        /// 分页信息
        /// </summary>
        public PageInfo PageInfo { get; private set; }
        /// <summary>
        /// 结果
        /// </summary>
        public List<T> Result { get; private set; }

        /// <summary>
        /// Used by the builders on the success path. It copies status, error, message and request
        /// id from the transport result.
        /// </summary>
        public GetListEventArgs(PageInfo pageInfo, List<T> result, RequestCompletedEventArgs arg)
            : this(pageInfo, result, arg.Status, arg.Error, arg.Message, arg.ReqId)
        { }

        /// <summary>
        /// The full form, which GetResource and GetEpisode call directly to report a parse failure
        /// with status 0.
        /// </summary>
        public GetListEventArgs(PageInfo pageInfo, List<T> result, int status, string error, string message, string reqId)
        {
            this.PageInfo = pageInfo;
            this.Result = result;
            this.Status = status;
            this.Error = error;
            this.Message = message;
            this.ReqId = reqId;
        }
    }

    /// <summary>
    /// One row built by GetEpisodeUrlResult for an episode's play addresses.
    /// </summary>
    public class EpisodeUrl
    {
        public int Id { get; set; }

        public int ResId { get; set; }

        public int QualityTypeId { get; set; }

        /// <summary>
        /// Holds the comma-separated playUrl split into separate entries, in reply order.
        /// </summary>
        public List<string> PlayUrl { get; set; }

        public int EpisodeId { get; set; }
    }

    /// <summary>
    /// 提交事件参数
    /// </summary>
    public class PostEventArgs : EventArgs
    {
        public int Status { get; private set; }
        public string Error { get; private set; }
        public string Message { get; private set; }
        public string ReqId { get; private set; }
        /// <summary>
        /// A count passed in by the caller, next to the same status fields that GetListEventArgs
        /// carries.
        /// </summary>
        public int Affected { get; private set; }

        /// <summary>
        /// Takes status, error, message and request id from the transport result and adds the given
        /// affected count.
        /// </summary>
        public PostEventArgs(int affect, RequestCompletedEventArgs arg)
            : this(affect, arg.Status, arg.Error, arg.Message, arg.ReqId)
        { }

        public PostEventArgs(int affected, int status, string error, string message, string reqId)
        {
            this.Affected = affected;
            this.Status = status;
            this.Error = error;
            this.Message = message;
            this.ReqId = reqId;
        }
    }

}
