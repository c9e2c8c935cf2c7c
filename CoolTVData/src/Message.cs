using System;

namespace CoolTVData
{
  /// <summary>
  /// A message tied to a programme, with the time span it applies to.
  /// </summary>
  public class Message
  {
    public int Id { get; set; }//ID
    public string Content { get; set; }//消息内容
    public string Title { get; set; }//消息关键词
    /// <summary>
    /// 消息对应的节目ID
    /// </summary>
    public int ResId { get; set; }
    /// <summary>
    /// StartOn and EndOn bound the period the message is meant to be shown.
    /// </summary>
    public DateTime StartOn { get; set; }
    public DateTime EndOn { get; set; }
    /// <summary>
    /// 消息对应的节目title
    /// </summary>
    public string ResTitle { get; set; }
    /// <summary>
    /// 消息对应的节目thumbnail
    /// </summary>
    public string ResThumbnail { get; set; }
    public DateTime CreatedOn { get; set; }
  }
}
