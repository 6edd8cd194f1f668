// Stand-in for Microsoft SQL Server (which cannot run here): runs the program's T-SQL on SQLite.
using System;
using System.Data.Common;

namespace SqlServer
{
    /// <summary>An error reported by the database (a failed statement, a RAISERROR, a missing database).</summary>
    [Serializable]
    public class SqlServerException : DbException
    {
        public SqlServerException(string message) : base(message) { }
        public SqlServerException(string message, Exception inner) : base(message, inner) { }
    }
}
