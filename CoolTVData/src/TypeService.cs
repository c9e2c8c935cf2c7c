/*
 * Builds GET requests for six paged type lists and turns each JSON reply into a GetListEventArgs
 * of typed items, raised through that list's own event. The action, area, content and quality
 * lists each repeat the same steps inline and parse only when someone is subscribed. The browser
 * and OS lists share GetTypes, which parses any successful reply and writes it into the shared
 * EnvironmentHelper lists before raising the event. Subscribers should attach before calling and
 * must expect null args, which mean the request failed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Json;

namespace CoolTVData
{
  /// <summary>
  /// Fetches paged lists of action, area, content, quality, browser and OS types; every call starts its own
  /// request and answers through the matching completion event.
  /// </summary>
  public class TypeService
  {
    #region QueryActionType
    public event EventHandler<GetListEventArgs<ActionType>> GetActionTypesCompleted;
    /// <summary>
    /// Each call makes a fresh RequestAgent, so overlapping calls keep separate state; the defaults
    /// ask for page 1 with 30 items.
    /// </summary>
    public void GetActionTypes(int pageNo = 1, int pageSize = 30)
    {
      RequestAgent request = new RequestAgent();
      // The handler is attached before Request is called, so a completion raised at any point
      // after the request starts still reaches it.
      request.RequestCompleted += (obj, arg) =>
      {
        // With no subscriber the reply is dropped unparsed, so a malformed body cannot throw here.
        if (GetActionTypesCompleted == null)
        {
          return;
        }

        if (arg.Status == RequestResultStatus.Succeed)
        {
          GetActionTypesCompleted(this, GetActionTypeResult(arg));
        }
        else
        {
          // Failure is reported as null args rather than as args carrying the status, so
          // subscribers must test for null before reading the list.
          GetActionTypesCompleted(this, null);
        }
      };
      // The placeholders are filled out of order: pageNo 2 and pageSize 10 give HOST +
      // "/gaea/api/action_types?page_no=2&page_size=10".
      string address = string.Format("{2}/gaea/api/action_types?page_no={0}&page_size={1}", pageNo, pageSize, HostHelper.HOST);
      request.Request(address, "GET");
    }
    /// <summary>
    /// Expects a JSON object whose "items" array holds the entries; ServiceHelper.GetPageInfo reads
    /// the paging fields from the same object.
    /// </summary>
    private static GetListEventArgs<ActionType> GetActionTypeResult(RequestCompletedEventArgs arg)
    {
      JsonObject json = arg.Result as JsonObject;
      PageInfo pageInfo = ServiceHelper.GetPageInfo(json);
      List<ActionType> types = new List<ActionType>();

      // The foreach casts each element to JsonObject, so every entry of "items" must be an object;
      // any other entry makes the cast throw.
      foreach (JsonObject item in json["items"])
      {
        ActionType info = new ActionType();
        info.Id = (int)item["id"];
        info.Name = (string)item["name"];
        info.IsActive = (bool)item["isActive"];
        info.Alias = (string)item["alias"];
        types.Add(info);
      }

      // Copies status, error, message and request id from arg one by one, whereas the content and
      // quality parsers pass arg itself.
      return new GetListEventArgs<ActionType>(pageInfo, types, arg.Status, arg.Error, arg.Message, arg.ReqId);
    }
    #endregion QueryActionType

    #region QueryAreaType
    public event EventHandler<GetListEventArgs<AreaType>> GetAreaTypesCompleted;
    /// <summary>
    /// Same request, null-on-failure and parse steps as GetActionTypes, aimed at area_types.
    /// </summary>
    public void GetAreaTypes(int pageNo = 1, int pageSize = 30)
    {
      RequestAgent request = new RequestAgent();
      request.RequestCompleted += (obj, arg) =>
      {
        if (GetAreaTypesCompleted == null)
        {
          return;
        }

        if (arg.Status == RequestResultStatus.Succeed)
        {
          GetAreaTypesCompleted(this, GetAreaTypeResult(arg));
        }
        else
        {
          GetAreaTypesCompleted(this, null);
        }
      };
      string address = string.Format("{2}/gaea/api/area_types?page_no={0}&page_size={1}", pageNo, pageSize, HostHelper.HOST);
      request.Request(address, "GET");
    }
    private static GetListEventArgs<AreaType> GetAreaTypeResult(RequestCompletedEventArgs arg)
    {
      JsonObject json = arg.Result as JsonObject;
      PageInfo pageInfo = ServiceHelper.GetPageInfo(json);
      List<AreaType> types = new List<AreaType>();

      // Entries keep the server's order and none are filtered out, so inactive types stay in the
      // list with IsActive false.
      foreach (JsonObject item in json["items"])
      {
        AreaType info = new AreaType();
        info.Id = (int)item["id"];
        info.Name = (string)item["name"];
        info.IsActive = (bool)item["isActive"];
        info.Alias = (string)item["alias"];
        types.Add(info);
      }

      return new GetListEventArgs<AreaType>(pageInfo, types, arg.Status, arg.Error, arg.Message, arg.ReqId);
    }
    #endregion QueryAreaType

    #region QueryContentType
    public event EventHandler<GetListEventArgs<ContentType>> GetContentTypesCompleted;
    /// <summary>
    /// Follows the GetActionTypes pattern against content_types.
    /// </summary>
    public void GetContentTypes(int pageNo = 1, int pageSize = 30)
    {
      RequestAgent request = new RequestAgent();
      request.RequestCompleted += (obj, arg) =>
      {
        if (GetContentTypesCompleted == null)
        {
          return;
        }

        if (arg.Status == RequestResultStatus.Succeed)
        {
          GetContentTypesCompleted(this, GetContentTypesResult(arg));
        }
        else
        {
          GetContentTypesCompleted(this, null);
        }
      };
      string address = string.Format("{2}/gaea/api/content_types?page_no={0}&page_size={1}", pageNo, pageSize, HostHelper.HOST);
      request.Request(address, "GET");
    }
    private static GetListEventArgs<ContentType> GetContentTypesResult(RequestCompletedEventArgs arg)
    {
      JsonObject json = arg.Result as JsonObject;
      PageInfo pageInfo = ServiceHelper.GetPageInfo(json);
      List<ContentType> types = new List<ContentType>();

      foreach (JsonObject item in json["items"])
      {
        ContentType info = new ContentType();
        info.Id = (int)item["id"];
        info.Name = (string)item["name"];
        info.IsActive = (bool)item["isActive"];
        info.Alias = (string)item["alias"];
        types.Add(info);
      }

      // This overload takes the whole RequestCompletedEventArgs instead of its fields one by one.
      return new GetListEventArgs<ContentType>(pageInfo, types, arg);
    }
    #endregion QueryContentType

    #region QueryQualityType
    public event EventHandler<GetListEventArgs<QualityType>> GetQualityTypesCompleted;
    /// <summary>
    /// Follows the GetActionTypes pattern against quality_types.
    /// </summary>
    public void GetQualityTypes(int pageNo = 1, int pageSize = 30)
    {
      RequestAgent request = new RequestAgent();
      request.RequestCompleted += (obj, arg) =>
      {
        if (GetQualityTypesCompleted == null)
        {
          return;
        }

        if (arg.Status == RequestResultStatus.Succeed)
        {
          GetQualityTypesCompleted(this, GetQualityTypesResult(arg));
        }
        else
        {
          GetQualityTypesCompleted(this, null);
        }
      };
      string address = string.Format("{2}/gaea/api/quality_types?page_no={0}&page_size={1}", pageNo, pageSize, HostHelper.HOST);
      request.Request(address, "GET");
    }
    private static GetListEventArgs<QualityType> GetQualityTypesResult(RequestCompletedEventArgs arg)
    {
      JsonObject json = arg.Result as JsonObject;
      PageInfo pageInfo = ServiceHelper.GetPageInfo(json);
      List<QualityType> types = new List<QualityType>();

      foreach (JsonObject item in json["items"])
      {
        QualityType info = new QualityType();
        info.Id = (int)item["id"];
        info.Name = (string)item["name"];
        info.IsActive = (bool)item["isActive"];
        info.Alias = (string)item["alias"];
        types.Add(info);
      }

      return new GetListEventArgs<QualityType>(pageInfo, types, arg);
    }
    #endregion QueryQualityType

    #region QueryBrowserType and QueryOSType
    public event EventHandler<GetListEventArgs<BrowserType>> GetBrowserTypesCompleted;
    /// <summary>
    /// On success fills EnvironmentHelper.BrowserTypes, whether or not anyone subscribed.
    /// </summary>
    public void GetBrowserTypes(int pageNo = 1, int pageSize = 30)
    {
      // The name string becomes the path segment, and the lambda given as completed reads the
      // event field only when the reply arrives.
      GetTypes("browser_types", pageNo, pageSize,
        item => new BrowserType { Id = (int)item["id"], Name = (string)item["name"], IsActive = (bool)item["isActive"], Alias = (string)item["alias"] },
        list => EnvironmentHelper.BrowserTypes = list,
        () => GetBrowserTypesCompleted);
    }

    public event EventHandler<GetListEventArgs<OSType>> GetOSTypesCompleted;
    /// <summary>
    /// On success fills EnvironmentHelper.OSTypes, whether or not anyone subscribed.
    /// </summary>
    public void GetOSTypes(int pageNo = 1, int pageSize = 30)
    {
      // Same shape as GetBrowserTypes; only the path segment, the item type and the target list
      // differ.
      GetTypes("os_types", pageNo, pageSize,
        item => new OSType { Id = (int)item["id"], Name = (string)item["name"], IsActive = (bool)item["isActive"], Alias = (string)item["alias"] },
        list => EnvironmentHelper.OSTypes = list,
        () => GetOSTypesCompleted);
    }

    /// <summary>
    /// Requests one type list, keeps it with store, then raises the event that completed gives, with
    /// null args on failure.
    /// </summary>
    private void GetTypes<T>(string name, int pageNo, int pageSize, Func<JsonObject, T> create, Action<List<T>> store, Func<EventHandler<GetListEventArgs<T>>> completed)
    {
      RequestAgent request = new RequestAgent();
      request.RequestCompleted += (obj, arg) =>
      {
        // Stays null unless the request succeeded, which is how handlers learn of a failure.
        GetListEventArgs<T> result = null;
        if (arg.Status == RequestResultStatus.Succeed)
        {
          JsonObject json = arg.Result as JsonObject;
          List<T> types = new List<T>();
          // Unlike the four inline variants, an entry that is not a JSON object throws here even
          // when nobody is listening.
          foreach (JsonObject item in json["items"])
          {
            types.Add(create(item));
          }
          // store runs before the event, so a handler can already read the new list through
          // EnvironmentHelper.
          store(types);
          result = new GetListEventArgs<T>(ServiceHelper.GetPageInfo(json), types, arg);
        }
        // Reading the event through completed at this point picks up handlers attached after
        // GetTypes was called; passing the delegate value itself would freeze the subscriber list
        // as it stood at call time.
        EventHandler<GetListEventArgs<T>> handler = completed();
        if (handler != null)
        {
          handler(this, result);
        }
      };
      // Here {3} carries the list name: os_types with the defaults gives HOST +
      // "/gaea/api/os_types?page_no=1&page_size=30".
      string address = string.Format("{2}/gaea/api/{3}?page_no={0}&page_size={1}", pageNo, pageSize, HostHelper.HOST, name);
      request.Request(address, "GET");
    }
    #endregion QueryBrowserType and QueryOSType
  }
}
