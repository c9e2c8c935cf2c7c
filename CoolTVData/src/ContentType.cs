/*
 * Holds a content type record: numeric id, display name, active flag and alias.
 */
namespace CoolTVData
{
    public class ContentType
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; }

        public string Alias { get; set; }
    }
}
