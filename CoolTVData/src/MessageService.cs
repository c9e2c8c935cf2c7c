/*
 * Fetches paged messages and notifications from the server and reports the results through events.
 * Each Get call builds a URL from HostHelper.HOST and sends a GET through a new RequestAgent. When
 * it completes, the JSON is parsed into a typed list with paging info, or null is passed on if the
 * request did not succeed. Both parsers read the same three timestamp fields as milliseconds after
 * the epoch below.
 */
namespace CoolTVData
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public class MessageService
    {
        /// <summary>
        /// Epoch for server timestamps: 1 Jan 1970 with DateTimeKind unspecified, not UTC.
        /// </summary>
        private static DateTime startTime = new DateTime(1970, 1, 1);

        /// <summary>
        /// Raised once for each GetMessages call, and only if a handler is attached when the
        /// response arrives; on failure the args are null.
        /// </summary>
        public event EventHandler<GetListEventArgs<Message>> GetMessagesCompleted;

        /// <summary>
        /// Raised once for each GetNotification call under the same rules, with null args when
        /// Status is not Succeed.
        /// </summary>
        public event EventHandler<GetListEventArgs<Notify>> GetNotificationCompleted;

        /// <summary>
        /// Adds d milliseconds to the epoch, so 86400000 gives 2 Jan 1970 00:00 and 0 gives the
        /// epoch itself.
        /// </summary>
        public static DateTime ConvertIntDateTime(double d)
        {
            return startTime.AddMilliseconds(d);
        }

        public void GetMessages(int pageNo = 1, int pageSize = 30)
        {
            RequestAgent ag = new RequestAgent();
            ag.RequestCompleted += (obj, arg) =>
            {
                // Subscribers are checked when the response arrives, not when the request is sent,
                // so a handler attached in between still gets the result.
                if (this.GetMessagesCompleted != null)
                {
                    if (arg.Status == RequestResultStatus.Succeed)
                    {
                        this.GetMessagesCompleted(this, GetMessageResult(arg));
                    }
                    else
                    {
                        this.GetMessagesCompleted(this, null);
                    }
                }
            };
            // HOST fills {2}, so pageNo 2 with the default size gives
            // HOST/gaea/api/messages?page_no=2&page_size=30.
            ag.Request(string.Format("{2}/gaea/api/messages?page_no={0}&page_size={1}", pageNo, pageSize, HostHelper.HOST), "GET");

        }

        /// <summary>
        /// Follows the same flow as GetMessages, but against the notifies endpoint and with a
        /// default page size of 100.
        /// </summary>
        public void GetNotification(int pageNo = 1, int pageSize = 100)
        {
            RequestAgent ag = new RequestAgent();
            ag.RequestCompleted += delegate(object obj, RequestCompletedEventArgs arg)
            {
                if (this.GetNotificationCompleted != null)
                {
                    if (arg.Status == RequestResultStatus.Succeed)
                    {
                        this.GetNotificationCompleted(this, GetNotifyResult(arg));
                    }
                    else
                    {
                        this.GetNotificationCompleted(this, null);
                    }
                }
            };
            ag.Request(string.Format("{2}/gaea/api/notifies?page_no={0}&page_size={1}", pageNo, pageSize, HostHelper.HOST), "GET");
        }

        /// <summary>
        /// Expects arg.Result to be a JSON object with paging fields and an "items" array. Each
        /// item becomes one Message, with its id, resId and text fields cast directly from the
        /// JSON.
        /// </summary>
        private static GetListEventArgs<Message> GetMessageResult(RequestCompletedEventArgs arg)
        {
            var result = (System.Json.JsonObject)arg.Result;

            PageInfo pageInfo = ServiceHelper.GetPageInfo(result);
            List<Message> list = new List<Message>();
            foreach (System.Json.JsonObject item in result["items"])
            {
                Message message = new Message();
                message.Id = (int)item["id"];
                message.Content = (string)item["content"];
                message.ResThumbnail = (string)item["resThumbnail"];
                message.ResId = (int)item["resId"];
                message.ResTitle = (string)item["resTitle"];
                message.Title = (string)item["title"];
                // A null createdOn falls back to 0, so the date becomes 1 Jan 1970 instead of the
                // cast failing; endOn and startOn below work the same way.
                double createdOn = 0;
                if (item["createdOn"] != null)
                {
                    createdOn = (double)item["createdOn"];
                }
                message.CreatedOn = MessageService.ConvertIntDateTime(createdOn);

                double endOn = 0;
                if (item["endOn"] != null)
                {
                    endOn = (double)item["endOn"];
                }
                message.EndOn = MessageService.ConvertIntDateTime(endOn);

                double startOn = 0;
                if (item["startOn"] != null)
                {
                    startOn = (double)item["startOn"];
                }
                message.StartOn = MessageService.ConvertIntDateTime(startOn);
                list.Add(message);
            }
            return new GetListEventArgs<Message>(pageInfo, list, arg);
        }

        /// <summary>
        /// Mirrors GetMessageResult, but fills only id, content, title and the three dates, with no
        /// resource fields.
        /// </summary>
        private static GetListEventArgs<Notify> GetNotifyResult(RequestCompletedEventArgs arg)
        {
            var result = (System.Json.JsonObject)arg.Result;

            PageInfo pageInfo = ServiceHelper.GetPageInfo(result);
            List<Notify> list = new List<Notify>();
            foreach (System.Json.JsonObject item in result["items"])
            {
                Notify message = new Notify();
                message.Id = (int)item["id"];
                message.Content = (string)item["content"];
                message.Title = (string)item["title"];
                double createdOn = 0;
                if (item["createdOn"] != null)
                {
                    createdOn = (double)item["createdOn"];
                }
                message.CreatedOn = MessageService.ConvertIntDateTime(createdOn);

                double endOn = 0;
                if (item["endOn"] != null)
                {
                    endOn = (double)item["endOn"];
                }
                message.EndOn = MessageService.ConvertIntDateTime(endOn);

                double startOn = 0;
                if (item["startOn"] != null)
                {
                    startOn = (double)item["startOn"];
                }
                message.StartOn = MessageService.ConvertIntDateTime(startOn);
                list.Add(message);
            }
            return new GetListEventArgs<Notify>(pageInfo, list, arg);
        }
    }
}
