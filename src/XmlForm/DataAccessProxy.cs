/*
 * ADO.NET access. Every call opens its own connection from the configured provider and a
 * connection-string template, and takes parameters as flat name/value pairs. Methods that take a
 * host name resolve it through User's static session map, which ServerLogin fills, so they need
 * that host logged in. A per-host transaction map lets ExecuteSQL join a transaction opened by
 * BeginTransaction until commit or rollback removes it. A Counters table supplies sheet numbers,
 * IDs and serial numbers. User also locates, reads and writes the option file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace XmlForm.DataAccessProxy
{
	/// <summary>
	/// 数据访问：ADO.NET，提供者与连接串取自 POS.exe.config 的连接串 Business，其中 {0} 为账套（数据库）名。
	/// 以数据库名调用的方法用该数据库；以主机名调用的方法用该主机登录会话（User.ServerLogin）的数据库。
	/// </summary>
	public class DataAccess
	{
		/// <summary>主机会话进行中的事务（BeginTransaction）</summary>
		private static readonly Dictionary<string, KeyValuePair<DbConnection, DbTransaction>> transactions = new Dictionary<string, KeyValuePair<DbConnection, DbTransaction>>();

		/// <summary>
		/// The factory is looked up from the configured provider name on every access.
		/// </summary>
		private static DbProviderFactory Factory
		{
			get { return DbProviderFactories.GetFactory(ConfigurationManager.ConnectionStrings["Business"].ProviderName); }
		}

		internal static DbConnection Open(string dataBaseName)
		{
			DbConnection conn = Factory.CreateConnection();
			// {0} in the template takes the database name, so one configuration entry serves every
			// database.
			conn.ConnectionString = string.Format(ConfigurationManager.ConnectionStrings["Business"].ConnectionString, dataBaseName);
			conn.Open();
			return conn;
		}

		private static DbCommand Command(DbConnection conn, string sql, object[] parameters)
		{
			DbCommand cmd = conn.CreateCommand();
			cmd.CommandText = sql;
			// Pairs are read two at a time, so {"@RunID", id} gives one parameter and a trailing
			// name with no value is ignored. A null value is bound as DBNull.
			for (int i = 0; i + 1 < parameters.Length; i += 2)
			{
				DbParameter p = cmd.CreateParameter();
				p.ParameterName = (string)parameters[i];
				p.Value = parameters[i + 1] ?? DBNull.Value;
				cmd.Parameters.Add(p);
			}
			return cmd;
		}

		/// <summary>第一行第一列；无行为 null，NULL 为 DBNull.Value</summary>
		public object GetDBFieldValue(string dataBaseName, string sql, params object[] parameters)
		{
			// Only the first column of the first row is read, and the connection and reader are
			// disposed before returning.
			using (DbConnection conn = Open(dataBaseName))
			using (DbDataReader reader = Command(conn, sql, parameters).ExecuteReader())
				return reader.Read() ? reader.GetValue(0) : null;
		}

		public object GetFieldValue(string hostName, string sql)
		{
			return GetDBFieldValue(User.DataBaseOf(hostName), sql);
		}

		/// <summary>执行失败返回 false</summary>
		public bool ExecSQL(string dataBaseName, string sql, params object[] parameters)
		{
			// Any exception, whether from opening or from executing, becomes false, so the caller
			// gets no detail.
			try
			{
				using (DbConnection conn = Open(dataBaseName))
					Command(conn, sql, parameters).ExecuteNonQuery();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>主机会话有事务时（BeginTransaction）在该事务中执行</summary>
		public void ExecuteSQL(string hostName, string sql, params object[] parameters)
		{
			KeyValuePair<DbConnection, DbTransaction> tran;
			// With an open transaction the command runs on that transaction's connection and stays
			// uncommitted. Errors propagate here, unlike in ExecSQL.
			if (hostName != null && transactions.TryGetValue(hostName, out tran))
			{
				DbCommand cmd = Command(tran.Key, sql, parameters);
				cmd.Transaction = tran.Value;
				cmd.ExecuteNonQuery();
				return;
			}
			// Without a transaction, a null host or one that hasn't logged in throws from
			// DataBaseOf.
			using (DbConnection conn = Open(User.DataBaseOf(hostName)))
				Command(conn, sql, parameters).ExecuteNonQuery();
		}

		/// <summary>开始主机会话的事务：此后该主机的 ExecuteSQL 都在其中，直到 CommitTransaction 或 RollbackTransaction</summary>
		public void BeginTransaction(string hostName)
		{
			// The connection stays open, held by the map entry, until EndTransaction disposes of
			// it.
			DbConnection conn = Open(User.DataBaseOf(hostName));
			transactions[hostName] = new KeyValuePair<DbConnection, DbTransaction>(conn, conn.BeginTransaction());
		}

		public void CommitTransaction(string hostName)
		{
			EndTransaction(hostName, true);
		}

		/// <summary>撤销主机会话的事务；没有进行中的事务时返回 false</summary>
		public bool RollbackTransaction(string hostName)
		{
			return EndTransaction(hostName, false);
		}

		private static bool EndTransaction(string hostName, bool commit)
		{
			KeyValuePair<DbConnection, DbTransaction> tran;
			if (hostName == null || !transactions.TryGetValue(hostName, out tran))
				return false;
			// The entry is removed before committing, so even if the commit or rollback throws,
			// the host is left without a transaction and the using disposes of the connection.
			transactions.Remove(hostName);
			using (tran.Key)
				if (commit)
					tran.Value.Commit();
				else
					tran.Value.Rollback();
			return true;
		}

		private static DataSet Load(string dataBaseName, string tableName, string sql, params object[] parameters)
		{
			DataSet ds = new DataSet();
			using (DbConnection conn = Open(dataBaseName))
			{
				DbDataAdapter adapter = Factory.CreateDataAdapter();
				adapter.SelectCommand = Command(conn, sql, parameters);
				// The filled table takes the given name, e.g. Users for GetUsersDataSet.
				adapter.Fill(ds, tableName);
			}
			return ds;
		}

		public DataSet GetUsersDataSet(string dataBaseName, string sql, params object[] parameters)
		{
			return Load(dataBaseName, "Users", sql, parameters);
		}

		public DataSet DataSetLoad(string hostName, string tableName, string sql)
		{
			return Load(User.DataBaseOf(hostName), tableName, sql);
		}

		public int TestDatabaseConnect(string dataBaseName)
		{
			try
			{
				// Returns 1 when a connection opens and 0 on any error.
				using (Open(dataBaseName))
					return 1;
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>计数器 Counters 加一并返回新值</summary>
		private static int NextNumber(string dataBaseName, string counterName)
		{
			using (DbConnection conn = Open(dataBaseName))
			using (DbTransaction tran = conn.BeginTransaction())
			{
				// The update, the insert and the read-back run in one transaction. A new counter
				// starts at 1; an existing one advances by one, so LastNumber 6 becomes 7 and 7 is
				// returned.
				DbCommand cmd = Command(conn, "Update Counters Set LastNumber = LastNumber + 1 Where CounterName = @Name", new object[] { "@Name", counterName });
				cmd.Transaction = tran;
				// Zero rows updated means the counter doesn't exist yet.
				if (cmd.ExecuteNonQuery() == 0)
				{
					cmd.CommandText = "Insert Into Counters (CounterName, LastNumber) Values (@Name, 1)";
					cmd.ExecuteNonQuery();
				}
				cmd.CommandText = "Select LastNumber From Counters Where CounterName = @Name";
				int number = Convert.ToInt32(cmd.ExecuteScalar());
				tran.Commit();
				return number;
			}
		}

		/// <summary>新单据号：域名 + 日期(yyyyMMdd) + 4 位流水号</summary>
		public object GetSheetID(string hostName, string tableName, string date)
		{
			string day = Convert.ToDateTime(date).ToString("yyyyMMdd");
			// The counter name holds the table and the day, so numbering restarts daily for each
			// table. The number is padded to four digits, so 7 becomes 0007, after the domain name
			// and yyyyMMdd.
			return Business.Sys.Domain.Name + day + NextNumber(User.DataBaseOf(hostName), "SheetID:" + tableName + ":" + day).ToString("0000");
		}

		/// <summary>作废的单据号是最后发出的一个时，退回该号</summary>
		public void UndoSheetID(string hostName, string tableName, string sheetID)
		{
			if (sheetID == null || sheetID.Length < 12)
				return;
			// The last twelve characters are the eight date digits and four number digits that
			// GetSheetID appended.
			string day = sheetID.Substring(sheetID.Length - 12, 8);
			int number;
			// The counter is lowered only if LastNumber still equals this number, so only the
			// latest ID is given back. With LastNumber 8, undoing ...0008 sets it to 7; undoing
			// ...0007 changes nothing.
			if (int.TryParse(sheetID.Substring(sheetID.Length - 4), out number))
				ExecSQL(User.DataBaseOf(hostName), "Update Counters Set LastNumber = LastNumber - 1 Where CounterName = @Name And LastNumber = @Number",
					"@Name", "SheetID:" + tableName + ":" + day, "@Number", number);
		}

		public long GetSerialNumber(string hostName, string tableName)
		{
			return NextNumber(User.DataBaseOf(hostName), "SN:" + tableName);
		}

		public string GetTableID(string hostName, string tableName)
		{
			// GetTableID and GetDBTableID share the ID:table counter, so on the same database they
			// draw from one sequence.
			return NextNumber(User.DataBaseOf(hostName), "ID:" + tableName).ToString("0000");
		}

		public object GetDBTableID(string dataBaseName, string tableName)
		{
			return NextNumber(dataBaseName, "ID:" + tableName).ToString("0000");
		}

		/// <summary>执行存储过程，失败返回 false</summary>
		public bool ExecuteSP(string hostName, string procName, string paramNames, object[] values)
		{
			try
			{
				// Names are split on commas, trimmed, and paired with values by position. Fewer
				// values than names throws inside the try, which returns false.
				string[] names = paramNames.Split(',');
				object[] parameters = new object[names.Length * 2];
				for (int i = 0; i < names.Length; i++)
				{
					parameters[2 * i] = names[i].Trim();
					parameters[2 * i + 1] = values[i];
				}
				using (DbConnection conn = Open(User.DataBaseOf(hostName)))
				{
					DbCommand cmd = Command(conn, procName, parameters);
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.ExecuteNonQuery();
				}
				return true;
			}
			catch
			{
				return false;
			}
		}
	}

	/// <summary>
	/// 服务器会话：登录后主机名对应的账套
	/// </summary>
	public class User
	{
		/// <summary>
		/// This static map from host to database is shared by every instance; logging in again from
		/// the same host replaces the entry.
		/// </summary>
		private static readonly Dictionary<string, string> sessions = new Dictionary<string, string>();

		internal static string DataBaseOf(string hostName)
		{
			string dataBaseName;
			if (hostName == null || !sessions.TryGetValue(hostName, out dataBaseName))
				throw new InvalidOperationException("主机 " + hostName + " 没有登录");
			return dataBaseName;
		}

		public void ServerLogin(string userId, string code, string name, string hostName, string ipAddress, string dataBaseName, bool flag)
		{
			sessions[hostName] = dataBaseName;
		}

		public bool ServerLogout(string hostName)
		{
			// True only when the host had a session.
			return hostName != null && sessions.Remove(hostName);
		}

		/// <summary>连接会话的数据库，无法连接时抛出异常</summary>
		public void UserRenewal(string hostName)
		{
			// Running a query forces a real connection, so an unreachable database surfaces as an
			// exception.
			new DataAccess().GetDBFieldValue(DataBaseOf(hostName), "Select Count(*) From Version");
		}

		public string GetDatabaseRemark(string dataBaseName)
		{
			object o = new DataAccess().GetDBFieldValue(dataBaseName, "select top 1 Remark from Version");
			// A missing row gives empty text, and so does a NULL remark, since DBNull converts to
			// an empty string.
			return o == null ? "" : o.ToString();
		}

		/// <summary>账套（数据库）名称列表：连接一个已有账套（当前账套，否则 Business）后取 GetSchema("Databases")</summary>
		public ArrayList GetDatabaseNameList()
		{
			ArrayList names = new ArrayList();
			string dataBaseName = string.IsNullOrEmpty(Business.Sys.User.DataBaseName) ? "Business" : Business.Sys.User.DataBaseName;
			DbConnection conn;
			try
			{
				// If the current database can't be opened, this falls back to Business; a failure
				// there propagates.
				conn = DataAccess.Open(dataBaseName);
			}
			catch
			{
				conn = DataAccess.Open("Business");
			}
			using (conn)
				foreach (DataRow row in conn.GetSchema("Databases").Rows)
					names.Add(row["database_name"].ToString());
			return names;
		}

		/// <summary>
		/// 读前台参数文件（含架构），与 POSInit.Login 读的是同一个文件。
		/// 登录前（POS.exe option）当前账套取参数文件中的默认账套，没有时为 Business
		/// </summary>
		public DataSet GetOption(string fileName)
		{
			DataSet ds = new DataSet();
			ds.ReadXml(OptionPath(fileName), XmlReadMode.ReadSchema);
			// Before login the current database is empty, so this read sets it, and a blank value
			// falls back to Business.
			if (string.IsNullOrEmpty(Business.Sys.User.DataBaseName))
			{
				DataRow[] rows = ds.Tables.Contains("POSOption") ? ds.Tables["POSOption"].Select("Name = 'DataBaseName'") : new DataRow[0];
				string dataBaseName = rows.Length == 0 ? "" : rows[0]["StringValue"].ToString().Trim();
				Business.Sys.User.DataBaseName = dataBaseName == "" ? "Business" : dataBaseName;
			}
			return ds;
		}

		/// <summary>写前台参数文件（含架构）</summary>
		public void SetOption(DataSet ds, string fileName)
		{
			ds.WriteXml(OptionPath(fileName), XmlWriteMode.WriteSchema);
		}

		/// <summary>
		/// 单机版运行目录下的参数文件：目录取自 HKLM\SOFTWARE\Business 中按 Version.txt 的版本命名的值（同 POSInit.Login），
		/// 没有时为程序所在目录
		/// </summary>
		private static string OptionPath(string fileName)
		{
			string version = "standard";
			// Version.txt is looked up in the working directory. Its first comma-separated field,
			// lowercased, picks the registry value name; a missing file or an unknown version uses
			// SingleDir.
			if (File.Exists("Version.txt"))
				using (StreamReader sr = new StreamReader("Version.txt"))
				{
					string line = sr.ReadLine();
					if (line != null)
						version = line.Split(',')[0].Trim().ToLower();
				}
			string valueName;
			switch (version)
			{
				case "dress":
					valueName = "DressSingleDir";
					break;
				case "medicine":
					valueName = "MedicineSingleDir";
					break;
				case "carservice":
					valueName = "CarServiceSingleDir";
					break;
				default:
					valueName = "SingleDir";
					break;
			}
			string folder = null;
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Business"))
				if (key != null)
					folder = key.GetValue(valueName) as string;
			// A missing key, an empty value or a folder that doesn't exist falls back to the
			// executable's directory.
			if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
				folder = Application.StartupPath;
			return Path.Combine(folder, fileName);
		}
	}
}
