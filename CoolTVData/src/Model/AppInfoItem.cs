/*
 * Holds one named configuration entry: its name, value, id, description, default value and group
 * number, all settable only within this assembly.
 */
namespace CoolTVData.Model
{
    using System.Runtime.CompilerServices;

    public class AppInfoItem
    {
        public string InfoName { get; internal set; }

        public string InfoValue { get; internal set; }

        public int InfoID { get; internal set; }

        public string InfoDescription { get; internal set; }

        public string InfoDefValue { get; internal set; }

        public int InfoGroupNo { get; internal set; }
    }
}
