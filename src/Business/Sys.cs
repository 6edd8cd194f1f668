/*
 * Keeps the logged-in operator's session in static properties that other code reads, notably
 * DataBaseName as the current account. Permission and Version query that account through
 * DataAccess, Version caching its answer until the account changes. Init creates the admin user of
 * an account when none exists and sets its initialisation flag, and SelectedDataBaseName is a
 * dialog that picks an account name from a list.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using XmlForm.DataAccessProxy;

namespace Business.Sys
{
	/// <summary>
	/// 当前登录的操作员与会话
	/// </summary>
	public static class User
	{
		public static string Id { get; set; }
		public static string HostName { get; set; }
		public static string Code { get; set; }
		public static string Name { get; set; }
		public static bool IsSys { get; set; }
		public static bool IsPos { get; set; }
		public static string IPAddress { get; set; }
		public static string DataBaseName { get; set; }
		public static string DataBaseRemark { get; set; }
		public static string RunID { get; set; }
		public static DateTime DDate { get; set; }
		public static string Date { get; set; }

		/// <summary>
		/// 系统管理员拥有全部权限，其他操作员按权限表 UserRight
		/// </summary>
		public static bool Permission(string sheetName, string right)
		{
			// Administrators skip the query and pass every check.
			if (IsSys)
				return true;
			// Granted when at least one UserRight row matches operator, sheet and right; the
			// values go in as parameters.
			return Convert.ToInt32(new DataAccess().GetDBFieldValue(DataBaseName,
				"Select Count(*) From UserRight Where UserID = @UserID And SheetName = @SheetName And RightName = @RightName",
				"@UserID", Id, "@SheetName", sheetName, "@RightName", right)) > 0;
		}
	}

	/// <summary>
	/// 账套版本，取自当前账套的 Version 表
	/// </summary>
	public static class Version
	{
		private static string dataBaseName;
		private static string dbVerName;

		public static string DBVerName
		{
			get
			{
				// Reloads when nothing is cached yet or when User.DataBaseName has changed since
				// the last read, so switching accounts picks up the new account's version.
				if (dbVerName == null || dataBaseName != User.DataBaseName)
				{
					object o = new DataAccess().GetDBFieldValue(User.DataBaseName, "select top 1 VerName from Version");
					// No Version row or a null VerName yields "standard"; otherwise the value is
					// trimmed, e.g. "medicine " becomes "medicine".
					dbVerName = o == null || o == DBNull.Value ? "standard" : o.ToString().Trim();
					dataBaseName = User.DataBaseName;
				}
				return dbVerName;
			}
		}
	}

	public static class Domain
	{
		public static string Name { get; set; }
	}

	/// <summary>
	/// 当前要打开的单据号，单据定义的 SQL 以 {Sheet.SheetID} 读取
	/// </summary>
	public static class Sheet
	{
		public static string SheetID { get; set; }
	}

	public static class SysOption
	{
		public static string GetFormatValue(string formatName, decimal value)
		{
			// Quantities show up to four decimals without trailing zeros, everything else exactly
			// two; 1.5 gives "1.5" as Quantity and "1.50" otherwise.
			return value.ToString(formatName == "Quantity" ? "0.####" : "0.00");
		}
	}

	/// <summary>
	/// 账套初始化
	/// </summary>
	public class Init
	{
		/// <summary>
		/// 账套中没有系统管理员时建立一个（代码 admin）
		/// </summary>
		public bool CheckSystemAdministrator(string dataBaseName, string password)
		{
			try
			{
				DataAccess da = new DataAccess();
				// An account that already has an administrator returns true without inserting.
				if (Convert.ToInt32(da.GetDBFieldValue(dataBaseName, "Select Count(*) From Users Where IsSys = 1")) > 0)
					return true;
				// The new administrator gets a fresh GUID as UserID, code admin, the given
				// password and both IsSys and IsPos set to 1.
				return da.ExecSQL(dataBaseName,
					"Insert Into Users (UserID, Code, Name, Password, IsSys, IsPos) Values (@UserID, 'admin', @Name, @Password, 1, 1)",
					"@UserID", Guid.NewGuid().ToString(), "@Name", "系统管理员", "@Password", password);
			}
			catch
			{
				// Any failure, such as an unreachable account, is reported only as false.
				return false;
			}
		}

		public bool SetInit(string dataBaseName, bool value)
		{
			// Updates every row of Version, as the statement has no Where clause.
			return new DataAccess().ExecSQL(dataBaseName, "Update Version Set IsInit = @IsInit", "@IsInit", value);
		}
	}
}

namespace Business.Sys
{
	/// <summary>
	/// 选择账套：列出账套名，确定时 AccountName 为选中的账套
	/// </summary>
	public class SelectedDataBaseName : Form
	{
		public string AccountName { get; private set; }

		private readonly ListBox listBox = new ListBox();

		public SelectedDataBaseName(ArrayList names, string current)
		{
			Text = "选择账套";
			ClientSize = new System.Drawing.Size(260, 240);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			listBox.SetBounds(10, 10, 240, 184);
			foreach (object name in names)
				listBox.Items.Add(name);
			// Preselects the current account when listed, otherwise the first entry (IndexOf gives
			// -1, raised to 0); an empty list selects nothing.
			listBox.SelectedIndex = listBox.Items.Count == 0 ? -1 : Math.Max(0, listBox.Items.IndexOf(current));
			listBox.DoubleClick += (s, e) => Choose();
			Button ok = new Button { Text = "确定" };
			ok.SetBounds(94, 204, 75, 24);
			ok.Click += (s, e) => Choose();
			Button cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel };
			cancel.SetBounds(175, 204, 75, 24);
			Controls.AddRange(new Control[] { listBox, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		/// Shared by OK and double-click; with no selection the dialog stays open, since the OK
		/// button carries no DialogResult of its own.
		/// </summary>
		private void Choose()
		{
			if (listBox.SelectedItem == null)
				return;
			AccountName = listBox.SelectedItem.ToString();
			DialogResult = DialogResult.OK;
		}
	}
}
