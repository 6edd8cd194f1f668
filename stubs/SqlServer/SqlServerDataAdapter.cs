// Stand-in for Microsoft SQL Server (which cannot run here): runs the program's T-SQL on SQLite.
using System.Data.Common;

namespace SqlServer
{
    /// <summary>Data adapter; Fill runs the select command through <see cref="SqlServerDataReader"/>.</summary>
    public sealed class SqlServerDataAdapter : DbDataAdapter
    {
        public SqlServerDataAdapter() { }
        public SqlServerDataAdapter(SqlServerCommand selectCommand) { SelectCommand = selectCommand; }
    }
}
