namespace CoolTVData
{
    using System;
    using System.Collections.Generic;
    using System.Json;
    using CoolTVData.Model;

    /// <summary>
    /// Loads the app settings; on success they become CBoxInfo.Currunt.
    /// </summary>
    public class AppInfoService
    {
        public event EventHandler<GetListEventArgs<AppInfoItem>> GetAppInfoCompleted;

        /// <summary>
        /// The reply is a bare array, so the event args carry no PageInfo; a failed request raises
        /// the event with null args and leaves CBoxInfo.Currunt as it was.
        /// </summary>
        public void GetAppInfo()
        {
            RequestAgent request = new RequestAgent();
            request.RequestCompleted += (obj, arg) =>
            {
                GetListEventArgs<AppInfoItem> result = null;
                if (arg.Status == RequestResultStatus.Succeed)
                {
                    List<AppInfoItem> list = new List<AppInfoItem>();
                    foreach (JsonObject item in arg.Result)
                    {
                        list.Add(new AppInfoItem
                        {
                            InfoID = (int)item["infoId"],
                            InfoName = (string)item["infoName"],
                            InfoValue = (string)item["infoValue"],
                            InfoDescription = (string)item["infoDescription"],
                            InfoDefValue = (string)item["infoDefValue"],
                            InfoGroupNo = (int)item["infoGroupNo"],
                        });
                    }
                    CBoxInfo.Currunt = new CBoxInfo(list);
                    result = new GetListEventArgs<AppInfoItem>(null, list, arg);
                }
                var handler = GetAppInfoCompleted;
                if (handler != null)
                {
                    handler(this, result);
                }
            };
            request.Request(HostHelper.HOST + "/gaea/api/app_infos", "GET");
        }
    }
}
