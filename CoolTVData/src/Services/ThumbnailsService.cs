/*
 * Requests count thumbnail addresses from the server. It raises GetThumbnailsCompleted with the
 * entries that parse as absolute URIs, or with null args when the request fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Json;

namespace CoolTVData.Services
{
  public class ThumbnailsService
  {
    public event EventHandler<GetListEventArgs<System.Uri>> GetThumbnailsCompleted;
    public void GetThumbnails(int count = 20)
    {
      RequestAgent request = new RequestAgent();
      request.RequestCompleted += (obj, arg) =>
      {
        if (GetThumbnailsCompleted == null)
        {
          return;
        }

        if (arg.Status == RequestResultStatus.Succeed)
        {
          GetThumbnailsCompleted(this, GetResult(arg));
        }
        else
        {
          GetThumbnailsCompleted(this, null);
        }
      };
      // The placeholders are out of order, and {1} is the host: count 20 gives HOST +
      // "/gaea/api/resources/thumbnails?number=20".
      string address = string.Format("{1}/gaea/api/resources/thumbnails?number={0}", count, HostHelper.HOST);
      request.Request(address, "GET");
    }
    /// <summary>
    /// Get thumbnail uris from result.
    /// </summary>
    private static GetListEventArgs<System.Uri> GetResult(RequestCompletedEventArgs arg)
    {
      JsonArray array = arg.Result as JsonArray;
      List<Uri> thumbnails = new List<Uri>();
      foreach (JsonValue item in array)
      {
        string url = (string)item;
        try
        {
          // A string that is not an absolute URI throws here and is left out, so the list can hold
          // fewer entries than were requested.
          Uri uri = new Uri(url, UriKind.Absolute);
          thumbnails.Add(uri);
        }
        catch
        {
          
        }
        
      }
      // This list carries no page info, so null is passed for it.
      return new GetListEventArgs<Uri>(null, thumbnails, arg);
    }
  }
}
