namespace CoolTVData
{
    /// <summary>
    /// The back end's status codes, compared with RequestCompletedEventArgs.Status.
    /// </summary>
    public static class RequestResultStatus
    {
        public const int Succeed = 1;
    }
}
