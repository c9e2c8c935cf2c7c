using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Json;

namespace CoolTVData.Services
{
  /// <summary>
  /// Fetches thumbnail links for programmes and reports them once through GetThumbnailsCompleted;
  /// each call makes its own request.
  /// </summary>
  public class ThumbnailsService
  {
    private EventHandler<GetListEventArgs<System.Uri>> mGetThumbnailsCompleted;
    /// <summary>
    /// count is sent as the number query parameter and is not checked here.
    /// </summary>
    public void GetThumbnails(int count = 20)
    {
      RequestAgent request = new RequestAgent();
      request.RequestCompleted += (obj, arg) =>
      {
        // Nobody subscribed at completion time, so the reply is dropped, even if handlers are
        // attached later.
        if (mGetThumbnailsCompleted == null)
        {
          return;
        }

        if (arg.Status == RequestResultStatus.Succeed)
        {
          mGetThumbnailsCompleted(this, GetResult(arg));
        }
        else
        {
          // On any status other than Succeed, subscribers get null event args, so handlers must
          // test for null before reading the list.
          mGetThumbnailsCompleted(this, null);
        }
      };
      // Placeholder {1} is the host and {0} the count, so the host leads the path even though it
      // is the second argument.
      string address = string.Format("{1}/gaea/api/resources/thumbnails?number={0}", count, HostHelper.HOST);
      request.Request(address, "GET");
    }
    /// <summary>
    /// Custom accessors update the handler field with a compare-and-swap loop so concurrent add or
    /// remove calls never lose a subscription.
    /// </summary>
    public event EventHandler<GetListEventArgs<System.Uri>> GetThumbnailsCompleted
    {
      add
      {
        EventHandler<GetListEventArgs<System.Uri>> handler = this.mGetThumbnailsCompleted;
        EventHandler<GetListEventArgs<System.Uri>> comparand;
        do
        {
          comparand = handler;
          EventHandler<GetListEventArgs<System.Uri>> value2 = (EventHandler<GetListEventArgs<System.Uri>>)Delegate.Combine(comparand, value);
          // If another thread changed the field after it was read, the exchange fails and the loop
          // retries with the newer delegate.
          handler = System.Threading.Interlocked.CompareExchange<EventHandler<GetListEventArgs<System.Uri>>>(ref this.mGetThumbnailsCompleted, value2, comparand);
        }
        while (handler != comparand);
      }
      remove
      {
        EventHandler<GetListEventArgs<System.Uri>> handler = this.mGetThumbnailsCompleted;
        EventHandler<GetListEventArgs<System.Uri>> comparand;
        do
        {
          comparand = handler;
          EventHandler<GetListEventArgs<System.Uri>> value2 = (EventHandler<GetListEventArgs<System.Uri>>)Delegate.Remove(comparand, value);
          handler = System.Threading.Interlocked.CompareExchange<EventHandler<GetListEventArgs<System.Uri>>>(ref this.mGetThumbnailsCompleted, value2, comparand);
        }
        while (handler != comparand);
      }
    }
    /// <summary>
    /// Get thumbnail uris from result.
    /// </summary>
    private static GetListEventArgs<System.Uri> GetResult(RequestCompletedEventArgs arg)
    {
      // The reply must be a JSON array of strings; any other shape leaves array null and the loop
      // throws.
      JsonArray array = arg.Result as JsonArray;
      List<Uri> thumbnails = new List<Uri>();
      foreach (JsonValue item in array)
      {
        // Each item is cast to string; an item that is not a string fails here, outside the try.
        string url = (string)item;
        try
        {
          // Only absolute URLs are kept; relative or malformed entries are skipped silently, so
          // the list may be shorter than requested.
          Uri uri = new Uri(url, UriKind.Absolute);
          thumbnails.Add(uri);
        }
        catch
        {
          
        }
        
      }
      // Thumbnails carry no paging, so page info is null.
      return new GetListEventArgs<Uri>(null, thumbnails, arg);
    }
  }
}
