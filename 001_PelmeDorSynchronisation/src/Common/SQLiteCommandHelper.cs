using System;
using System.Linq;

namespace PelmeDor.Synchronisation.Common
{
    /// <summary>
    /// Builds the SQL that a table synchroniser runs. Values travel as parameters named "@" plus
    /// the column name; table and column names come from the synchroniser's own settings.
    /// </summary>
    public static class SQLiteCommandHelper
    {
        /// <summary>
        /// Selects the id and the given columns of at most maxResults dirty rows.
        /// </summary>
        public static string GetSelectStatement(string tableName, string idColumnName, string dirtyColumnName, string[] columnNames, int maxResults)
        {
            return string.Format("SELECT [{0}], {1} FROM [{2}] WHERE [{3}] <> 0 ORDER BY [{0}] LIMIT {4}",
                idColumnName, ColumnList(columnNames, idColumnName, "[{0}]"), tableName, dirtyColumnName, maxResults);
        }

        public static string GetInsertStatement(string tableName, string[] columnNames, string idColumnName)
        {
            return string.Format("INSERT INTO [{0}] ([{1}], {2}) VALUES (@{1}, {3})",
                tableName, idColumnName, ColumnList(columnNames, idColumnName, "[{0}]"), ColumnList(columnNames, idColumnName, "@{0}"));
        }

        public static string GetUpdateStatement(string tableName, string[] columnNames, string idColumnName)
        {
            return string.Format("UPDATE [{0}] SET {1} WHERE [{2}] = @{2}",
                tableName, ColumnList(columnNames, idColumnName, "[{0}] = @{0}"), idColumnName);
        }

        private static string ColumnList(string[] columnNames, string idColumnName, string format)
        {
            return string.Join(", ", columnNames.Where(c => c != idColumnName).Select(c => string.Format(format, c)).ToArray());
        }
    }
}
