namespace CoolTVData
{
    using System;

    /// <summary>
    /// A notification with the time span it applies to; unlike Message it names no programme.
    /// </summary>
    public class Notify
    {
        public int Id { get; set; }
        public string Content { get; set; }
        public string Title { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime StartOn { get; set; }
        public DateTime EndOn { get; set; }
    }
}
