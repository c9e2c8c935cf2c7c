/*
 * Plain data carrier with eighteen settable auto-properties and no logic. A field never set keeps
 * its default, such as 0, null, false or DateTime.MinValue, and nothing ties ReleasedEpisodes to
 * TotalEpisodes.
 */
namespace CoolTVData
{
    using System;

    /// <summary>
    /// A programme as ResourceService reads it from a list or a single-object reply.
    /// </summary>
    public class Resource
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Pinyin { get; set; }
        public string Description { get; set; }
        public string Actors { get; set; }
        public string Director { get; set; }
        public string Roles { get; set; }
        public string ProducedBy { get; set; }
        public string Thumbnail { get; set; }
        public int AreaTypeId { get; set; }
        public int ContentTypeId { get; set; }
        public int QualityTypeId { get; set; }
        public double Duration { get; set; }
        public bool IsActive { get; set; }
        public int ReleasedEpisodes { get; set; }
        public int TotalEpisodes { get; set; }
        public DateTime ReleasedOn { get; set; }
        public DateTime UpdatedOn { get; set; }
    }
}
