/*
 * Indexes AppInfoItem entries by InfoName and shares one instance through Currunt, which only
 * assembly code can assign.
 */
namespace CoolTVData.Model
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public class CBoxInfo : Dictionary<string, AppInfoItem>
    {
        internal CBoxInfo(List<AppInfoItem> list)
        {
            foreach (AppInfoItem item in list)
            {
                // Dictionary.Add throws on a repeated InfoName, so the names in the list must be
                // unique.
                base.Add(item.InfoName, item);
            }
        }

        public static CBoxInfo Currunt { get; internal set; }
    }
}
