/*
 * Declares an empty class with no members or behaviour.
 */
namespace CoolTVData
{
    public class Thumbnail_Item
    {
    }
}
