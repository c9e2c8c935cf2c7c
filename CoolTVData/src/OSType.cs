namespace CoolTVData
{
    /// <summary>
    /// An operating system record, named as EnvironmentHelper names the running system.
    /// </summary>
    public class OSType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public string Alias { get; set; }
    }
}
