using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Services.ConfigStorage;

namespace PellaRa.BridaRa.Services
{
    /// <summary>A sample column whose cells offer earlier entries to pick from.</summary>
    public class SelectableColumn
    {
        public string ColumnName { get; set; }
    }

    public static class SelectableColumnHelper
    {
        /// <summary>The auto-complete columns, stored as the user setting "selectable_columns" (names, comma separated).</summary>
        public static List<SelectableColumn> Load()
        {
            return (AppHelper.UserConfig.GetValue("selectable_columns") ?? "")
                .Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(name => new SelectableColumn { ColumnName = name.Trim() })
                .ToList();
        }

        public static void Save(IEnumerable<string> columnNames)
        {
            ((GenericUserConfig)AppHelper.UserConfig).Set("selectable_columns", string.Join(",", columnNames));
        }
    }
}
