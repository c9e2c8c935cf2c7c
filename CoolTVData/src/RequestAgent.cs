/*
 * Sends one HTTP request asynchronously and turns the JSON reply into one RequestCompleted event.
 * Request starts BeginGetResponse. ResponseCallback opens the response stream and starts the first
 * read. ReadCallback decodes each chunk into RequestState's text and reads again until a read
 * returns zero bytes. It then closes the stream and response and parses the whole text as the
 * envelope. Any exception on the way goes to Fail, which closes whatever was opened and reports
 * status 0 with the exception's message.
 */
using System;
using System.IO;
using System.Json;
using System.Net;
using System.Text;

namespace CoolTVData
{
  /// <summary>
  /// Sends one request to the back end and raises RequestCompleted once with the reply's envelope
  /// {"status", "error", "message", "reqId", "result"}. Any failure raises it with status 0, the
  /// exception's message as Error and a null Result; Request never throws to its caller.
  /// </summary>
  public class RequestAgent
  {
    public event EventHandler<RequestCompletedEventArgs> RequestCompleted;

    /// <summary>
    /// Kept across the reads, so a character split between two reads survives.
    /// </summary>
    private readonly Decoder decoder = Encoding.UTF8.GetDecoder();

    /// <summary>
    /// Set by the first report and never cleared, so a second Request on the same agent raises no
    /// event and each agent reports one request only.
    /// </summary>
    private bool completed;

    public void Request(string address, string method)
    {
      RequestState state = new RequestState(this);
      try
      {
        state.request = (HttpWebRequest)WebRequest.Create(address);
        state.request.Method = method;
        state.request.BeginGetResponse(ResponseCallback, state);
      }
      catch (Exception e)
      {
        Fail(state, e);
      }
    }

    private void ResponseCallback(IAsyncResult result)
    {
      RequestState state = (RequestState)result.AsyncState;
      try
      {
        state.response = (HttpWebResponse)state.request.EndGetResponse(result);
        state.streamResponse = state.response.GetResponseStream();
        state.streamResponse.BeginRead(state.BufferRead, 0, state.BufferRead.Length, ReadCallback, state);
      }
      catch (Exception e)
      {
        Fail(state, e);
      }
    }

    private void ReadCallback(IAsyncResult result)
    {
      RequestState state = (RequestState)result.AsyncState;
      RequestCompletedEventArgs args;
      try
      {
        int read = state.streamResponse.EndRead(result);
        // Sized for the worst case: one char per byte, plus one the decoder may have held back
        // from the previous read.
        char[] chars = new char[Encoding.UTF8.GetMaxCharCount(read)];
        // On the last pass read is 0, and passing true flushes the decoder, so the bytes of an
        // unfinished character are not left behind.
        state.requestData.Append(chars, 0, decoder.GetChars(state.BufferRead, 0, read, chars, 0, read == 0));
        if (read > 0)
        {
          state.streamResponse.BeginRead(state.BufferRead, 0, state.BufferRead.Length, ReadCallback, state);
          return;
        }
        // Stream and response are closed before parsing, so a parse failure below finds them
        // already closed when Fail closes them again.
        Close(state);
        // A body that is not JSON, is not an object, or has fields of other types throws here, and
        // the request is reported through Fail as status 0.
        JsonObject envelope = (JsonObject)JsonValue.Parse(state.requestData.ToString());
        args = new RequestCompletedEventArgs((int)envelope["status"], (string)envelope["error"],
          (string)envelope["message"], (string)envelope["reqId"], envelope["result"]);
      }
      catch (Exception e)
      {
        Fail(state, e);
        return;
      }
      // Raised outside the try, so an exception thrown by a handler is not turned into a second,
      // failed report.
      OnRequestCompleted(args);
    }

    private void Fail(RequestState state, Exception e)
    {
      Close(state);
      OnRequestCompleted(new RequestCompletedEventArgs(0, e.Message, null, null, null));
    }

    private static void Close(RequestState state)
    {
      if (state.streamResponse != null)
        state.streamResponse.Close();
      if (state.response != null)
        state.response.Close();
    }

    private void OnRequestCompleted(RequestCompletedEventArgs args)
    {
      if (completed)
        return;
      completed = true;
      EventHandler<RequestCompletedEventArgs> handler = RequestCompleted;
      if (handler != null)
        handler(this, args);
    }
  }
}
