/*
 * Plain data carrier for one episode: every field is a settable auto-property with no checks, so a
 * field never set keeps its default of 0, null or false.
 */
namespace CoolTVData
{
    /// <summary>
    /// One episode of a programme, as ResourceService reads it.
    /// </summary>
    public class Episode
    {
        public int Id { get; set; }
        public int ResId { get; set; }
        public int PartNo { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Master { get; set; }
        public string Guest { get; set; }
        public string Thumbnail { get; set; }
        public string PlayUrl { get; set; }
        public int QualityTypeId { get; set; }
        public double Duration { get; set; }
        public bool IsActive { get; set; }
    }
}
