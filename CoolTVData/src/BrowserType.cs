/*
 * Data holder for one browser type, filled in from the server's JSON items.
 */
namespace CoolTVData
{
  public class BrowserType
  {
    public int Id { get; set; }
    public string Name { get; set; }
    public bool IsActive { get; set; }
    public string Alias { get; set; }
  }
}
