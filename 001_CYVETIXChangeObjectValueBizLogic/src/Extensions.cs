namespace CYVETIX.ChangeObjectValue.BizLogic.Extensions
{
    using System;
    using System.Data;
    using System.Linq;

    /// <summary>
    /// Helpers on strings and tables used when cleaning up a wizard.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Whether <paramref name="value"/> starts with none of <paramref name="prefixes"/>.
        /// </summary>
        public static bool StartsWithNone(this string value, string[] prefixes)
        {
            return !prefixes.Any(prefix => value.StartsWith(prefix, StringComparison.Ordinal));
        }

        /// <summary>
        /// Whether <paramref name="value"/> equals none of <paramref name="values"/>.
        /// </summary>
        public static bool EqualsNone(this string value, string[] values)
        {
            return !values.Contains(value, StringComparer.Ordinal);
        }

        /// <summary>
        /// Whether <paramref name="table"/> has all of the <paramref name="columns"/>.
        /// </summary>
        public static bool HasColumns(this DataTable table, params string[] columns)
        {
            return columns.All(table.Columns.Contains);
        }
    }
}
