/*
 * Carries the outcome of one request to RequestCompleted handlers, and every value is fixed by the
 * constructor.
 */
namespace CoolTVData
{
    using System;
    using System.Json;
    using System.Runtime.CompilerServices;

    public class RequestCompletedEventArgs : EventArgs
    {
        public RequestCompletedEventArgs(int status, string error, string message, string reqId, JsonValue result)
        {
            this.Status = status;
            this.Error = error;
            this.Message = message;
            this.ReqId = reqId;
            this.Result = result;
        }

        public string Error { get; private set; }

        public string Message { get; private set; }

        public string ReqId { get; private set; }

        /// <summary>
        /// The parsed JSON body; MessageService casts it to JsonObject only when Status equals
        /// RequestResultStatus.Succeed.
        /// </summary>
        public JsonValue Result { get; private set; }

        public int Status { get; private set; }
    }
}
