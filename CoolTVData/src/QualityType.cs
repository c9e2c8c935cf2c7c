namespace CoolTVData
{
    /// <summary>
    /// Lookup entry for a playback quality.
    /// </summary>
    public class QualityType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public string Alias { get; set; }
    }
}
