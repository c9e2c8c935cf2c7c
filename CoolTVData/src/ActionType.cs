/*
 * Holds four settable values for an action type: an integer id, a name, an alias and an active
 * flag.
 */
namespace CoolTVData
{
    using System.Runtime.CompilerServices;

    public class ActionType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public string Alias { get; set; }
    }
}
