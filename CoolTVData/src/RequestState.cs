/*
 * Bundles the pieces of one HTTP call: the owning agent, the request and response objects, the
 * response stream, a 1024-byte read buffer and a builder for the accumulated text.
 */
using System.Text;
using System.Net;
using System.IO;

namespace CoolTVData
{
  /// <summary>
  /// 请求
  /// </summary>
  public class RequestState
  {
    public RequestAgent Agent { get; private set; }
    const int BUFFER_SIZE = 1024;
    public StringBuilder requestData;
    public byte[] BufferRead;
    public HttpWebRequest request;
    public HttpWebResponse response;
    public Stream streamResponse;

    public RequestState(RequestAgent agent)
    {
      this.Agent = agent;
      BufferRead = new byte[BUFFER_SIZE];
      requestData = new StringBuilder("");
      request = null;
      streamResponse = null;
    }
  }
}
