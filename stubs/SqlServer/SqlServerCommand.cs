// Stand-in for Microsoft SQL Server (which cannot run here): runs the program's T-SQL on SQLite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// A T-SQL command. The text is rewritten for SQLite statement by statement (see TSql.Translate);
    /// @name parameters come from <see cref="Parameters"/>. CommandType.StoredProcedure runs a procedure
    /// stored by a script.
    /// </summary>
    public sealed class SqlServerCommand : DbCommand
    {
        SqlServerConnection connection;
        readonly SqliteCommand parameterHolder = new SqliteCommand();
        string commandText = "";

        public SqlServerCommand() { CommandTimeout = 30; CommandType = CommandType.Text; }
        public SqlServerCommand(string commandText, SqlServerConnection connection) : this()
        {
            CommandText = commandText;
            Connection = connection;
        }

        public override string CommandText { get { return commandText; } set { commandText = value ?? ""; } }
        /// <summary>
        /// The timeout is stored but never applied while the SQLite statements run, whereas
        /// SqlCommand aborts a command that runs longer than CommandTimeout.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public override bool DesignTimeVisible { get; set; }
        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (SqlServerConnection)value; }
        }
        protected override DbParameterCollection DbParameterCollection { get { return parameterHolder.Parameters; } }
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Cancel and Prepare do nothing in this stub; SqlCommand.Cancel tries to stop a running
        /// command.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new SqliteParameter(); }

        SqlServerConnection Conn
        {
            get
            {
                if (connection == null || connection.State != ConnectionState.Open)
                    throw new InvalidOperationException("ExecuteReader requires an open and available Connection.");
                return connection;
            }
        }

        SqliteTransaction Tx { get { return DbTransaction as SqliteTransaction; } }

        object ParameterValue(string name)
        {
            string bare = name.TrimStart('@', ':', '$');
            foreach (DbParameter p in parameterHolder.Parameters)
                if (string.Equals((p.ParameterName ?? "").TrimStart('@', ':', '$'), bare, StringComparison.OrdinalIgnoreCase))
                    return p.Value ?? DBNull.Value;
            return null;
        }

        List<string> Statements(List<string> lits)
        {
            var list = new List<string>();
            foreach (string s in TSql.Split(TSql.Hide(CommandText, lits)))
            {
                string t = TSql.Translate(s, Conn);
                if (t.Trim().Length > 0) list.Add(t);
            }
            return list;
        }

        int RunProcedure()
        {
            return TSql.ExecuteProcedure(Conn, Tx, CommandText, ParameterValue);
        }

        public override int ExecuteNonQuery()
        {
            if (CommandType == CommandType.StoredProcedure) return RunProcedure();
            var lits = new List<string>();
            int total = 0;
            bool any = false;
            foreach (string s in Statements(lits))
            {
                try
                {
                    using (var cmd = TSql.Command(Conn, Tx, s, lits, ParameterValue))
                    {
                        int n = cmd.ExecuteNonQuery();
                        if (n >= 0) { total += n; any = true; }
                    }
                }
                catch (SqliteException e) { throw TSql.Error(e); }
            }
            return any ? total : -1;
        }

        public override object ExecuteScalar()
        {
            using (var r = ExecuteDbDataReader(CommandBehavior.Default))
                return r.Read() && r.FieldCount > 0 ? r.GetValue(0) : null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var lits = new List<string>();
            List<string> statements;
            if (CommandType == CommandType.StoredProcedure)
            {
                RunProcedure();
                statements = new List<string> { "SELECT NULL WHERE 0" };
            }
            else statements = Statements(lits);
            if (statements.Count == 0) statements.Add("SELECT NULL WHERE 0");
            SqliteCommand cmd = null;
            try
            {
                // Every statement but the last runs as a non-query and its rows are dropped, so
                // the reader sees only the last result, unlike SqlCommand, whose reader steps
                // through each result set of a batch.
                for (int i = 0; i < statements.Count - 1; i++)
                    using (var c = TSql.Command(Conn, Tx, statements[i], lits, ParameterValue)) c.ExecuteNonQuery();
                cmd = TSql.Command(Conn, Tx, statements[statements.Count - 1], lits, ParameterValue);
                return new SqlServerDataReader(cmd, cmd.ExecuteReader(),
                    (behavior & CommandBehavior.CloseConnection) != 0 ? connection : null);
            }
            catch (SqliteException e)
            {
                if (cmd != null) cmd.Dispose();
                throw TSql.Error(e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) parameterHolder.Dispose();
            base.Dispose(disposing);
        }
    }
}
