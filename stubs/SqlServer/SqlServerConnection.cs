// Stand-in for Microsoft SQL Server (which cannot run here): runs the program's T-SQL on SQLite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// A connection to one database, i.e. one SQLite file.
    /// Connection string: <c>Data Source=Data/Business.db;Scripts=Database/Business.sql|SampleBusiness.sql</c>.
    /// Relative paths resolve against the application base directory. When the database file is missing
    /// it is created from the scripts (run in order); a missing script makes Open fail.
    /// </summary>
    public sealed class SqlServerConnection : DbConnection
    {
        string connectionString = "";
        string dbPath = "";
        string[] scripts = new string[0];
        SqliteConnection inner;
        readonly HashSet<string> attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public SqlServerConnection() { }
        public SqlServerConnection(string connectionString) { ConnectionString = connectionString; }

        internal SqliteConnection Inner
        {
            get
            {
                if (inner == null) throw new InvalidOperationException("The connection is not open.");
                return inner;
            }
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                if (inner != null) throw new InvalidOperationException("The connection is open.");
                connectionString = value ?? "";
                var b = new DbConnectionStringBuilder { ConnectionString = connectionString };
                object v;
                dbPath = b.TryGetValue("Data Source", out v) ? Resolve(Convert.ToString(v)) : "";
                scripts = b.TryGetValue("Scripts", out v)
                    ? Array.ConvertAll(Convert.ToString(v).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries), s => Resolve(s.Trim()))
                    : new string[0];
            }
        }

        static string Resolve(string path)
        {
            if (string.IsNullOrEmpty(path)) return "";
            return Path.GetFullPath(Path.IsPathRooted(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
        }

        /// <summary>The database name: the file name without extension.</summary>
        public override string Database { get { return Path.GetFileNameWithoutExtension(dbPath); } }
        public override string DataSource { get { return dbPath; } }
        /// <summary>
        /// This reports the SQLite library version, not a SQL Server version number as
        /// SqlConnection.ServerVersion does.
        /// </summary>
        public override string ServerVersion { get { return "SQLite " + Inner.ServerVersion; } }
        public override ConnectionState State { get { return inner == null ? ConnectionState.Closed : ConnectionState.Open; } }
        internal string DataFolder { get { return Path.GetDirectoryName(dbPath); } }

        public override void Open()
        {
            if (inner != null) throw new InvalidOperationException("The connection is already open.");
            if (dbPath == "") throw new SqlServerException("The connection string has no Data Source.");
            if (!File.Exists(dbPath)) CreateDatabase();
            inner = OpenFile(dbPath);
        }

        static SqliteConnection OpenFile(string path)
        {
            TSql.Register();
            var c = new SqliteConnection("Data Source=" + path + ";Version=3");
            try
            {
                c.Open();
                using (var cmd = c.CreateCommand())
                {
                    cmd.CommandText = "PRAGMA foreign_keys = ON; PRAGMA busy_timeout = 10000;";
                    cmd.ExecuteNonQuery();
                }
                return c;
            }
            catch (SqliteException e)
            {
                c.Dispose();
                throw new SqlServerException("Cannot open database \"" + Path.GetFileNameWithoutExtension(path) + "\": " + e.Message, e);
            }
        }

        void CreateDatabase()
        {
            foreach (string s in scripts)
                if (!File.Exists(s))
                    throw new SqlServerException("Cannot open database \"" + Database + "\" requested by the login: it does not exist and the script " + s + " is missing.");
            if (scripts.Length == 0)
                throw new SqlServerException("Cannot open database \"" + Database + "\" requested by the login: it does not exist.");
            Directory.CreateDirectory(DataFolder);
            string temp = dbPath + ".new";
            if (File.Exists(temp)) File.Delete(temp);
            try
            {
                using (var c = OpenFile(temp))
                {
                    inner = c;
                    using (var tx = c.BeginTransaction())
                    {
                        foreach (string s in scripts) TSql.RunScript(this, File.ReadAllText(s));
                        tx.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                if (File.Exists(temp)) File.Delete(temp);
                if (e is SqlServerException) throw;
                throw new SqlServerException("Cannot create database \"" + Database + "\": " + e.Message, e);
            }
            finally { inner = null; }
            File.Move(temp, dbPath);
        }

        /// <summary>Makes <c>[db]..table</c> usable: ATTACHes Data/&lt;db&gt;.db under the name db.</summary>
        internal void Attach(string db)
        {
            if (attached.Contains(db)) return;
            string path = Path.Combine(DataFolder, db + ".db");
            if (!File.Exists(path)) throw new SqlServerException("Database '" + db + "' does not exist. Make sure that the name is entered correctly.");
            using (var cmd = Inner.CreateCommand())
            {
                cmd.CommandText = "ATTACH DATABASE '" + path.Replace("'", "''") + "' AS [" + db.Replace("]", "]]") + "]";
                cmd.ExecuteNonQuery();
            }
            attached.Add(db);
        }

        public override void Close()
        {
            if (inner == null) return;
            inner.Dispose();
            inner = null;
            attached.Clear();
        }

        public override void ChangeDatabase(string databaseName)
        {
            string path = Path.Combine(DataFolder, databaseName + ".db");
            if (!File.Exists(path)) throw new SqlServerException("Database '" + databaseName + "' does not exist.");
            bool open = inner != null;
            Close();
            dbPath = path;
            if (open) inner = OpenFile(dbPath);
        }

        /// <summary>
        /// The isolation level is ignored here, while SqlConnection.BeginTransaction starts the
        /// transaction at the level asked for.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return Inner.BeginTransaction();
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlServerCommand { Connection = this };
        }

        /// <summary>
        /// Only the Databases collection exists here, listed from the .db files in the data folder;
        /// SqlConnection.GetSchema also serves collections such as Tables and Columns.
        /// </summary>
        public override DataTable GetSchema(string collectionName)
        {
            if (!string.Equals(collectionName, "Databases", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Schema collection " + collectionName + " is not supported.");
            var t = new DataTable("Databases");
            t.Columns.Add("database_name", typeof(string));
            if (Directory.Exists(DataFolder))
            {
                var names = new List<string>();
                foreach (string f in Directory.GetFiles(DataFolder, "*.db")) names.Add(Path.GetFileNameWithoutExtension(f));
                names.Sort(StringComparer.OrdinalIgnoreCase);
                foreach (string n in names) t.Rows.Add(n);
            }
            return t;
        }

        /// <summary>
        /// With no argument this stub returns the Databases list, whereas the no-argument GetSchema
        /// of SqlConnection returns the MetaDataCollections list.
        /// </summary>
        public override DataTable GetSchema() { return GetSchema("Databases"); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }
}
