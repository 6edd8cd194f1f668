/*
 * Covers login and logout on a fresh database, refused logins, the FileBrowser offered when the
 * install folder is missing, and how the data access proxy answers. The proxy cases are a missing
 * row, a NULL value, a failed statement and a session bound to a host. Each test starts from
 * Till.NewDatabase and records message boxes through Dialogs.
 */
using System;
using System.Data;
using Business.BusinessPOS;
using Xunit;
using DataAccess = XmlForm.DataAccessProxy.DataAccess;
using User = Business.Sys.User;

namespace POS.Tests
{
	public class LoginTests
	{
		private readonly DataAccess da = new DataAccess();

		[Fact]
		public void Administrator_logs_in_and_a_shift_opens()
		{
			Till.NewDatabase();
			using (Dialogs dialogs = new Dialogs())
			{
				// If login fails, the recorded messages joined with | become the failure text.
				Assert.True(Till.Login(dialogs), string.Join("|", dialogs.Messages));
			}
			Assert.Equal("admin", User.Code);
			// RunID begins with BJ, today's date as yyyyMMdd and a dash.
			Assert.StartsWith("BJ" + DateTime.Today.ToString("yyyyMMdd") + "-", User.RunID);
			// Login leaves exactly one unsummed PosLog row (IsSum = 0) for the new shift.
			Assert.Equal(1, da.GetDBFieldValue("Business", "Select Count(*) From PosLog Where IsSum = 0 And RunID = '" + User.RunID + "'"));
			Assert.True(new POSInit().Logout());
		}

		[Fact]
		public void Wrong_password_and_empty_code_are_refused()
		{
			Till.NewDatabase();
			using (Dialogs dialogs = new Dialogs())
			{
				Assert.False(Till.Login(dialogs, "001", "999"));
				Assert.Contains("用户或口令不正确！请重新输入", dialogs.Messages);
			}
			LoginForm form = new LoginForm("Business");
			// A LoginForm that has just been built has no rows in its Users table.
			Assert.Empty(((DataSet)Dialogs.Field(form, "ds")).Tables["Users"].Rows);
			using (Dialogs dialogs = new Dialogs())
			{
				form.Show();
				((System.Windows.Forms.TextBox)Dialogs.Field(form, "textBox1")).Focus();
				// Return pressed with textBox1 focused and nothing typed must produce the message
				// asking for the operator code.
				Dialogs.Call(form, "LoginForm_KeyDown", form, new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.Return));
				Assert.Contains("请填写操作员代码", dialogs.Messages);
				form.Close();
			}
		}

		[Fact]
		public void Without_the_install_folder_the_file_browser_is_offered()
		{
			Till.NewDatabase();
			// With Till.Install(false), Login opens a FileBrowser; the handler notes it and closes
			// it, and Login returns false.
			Till.Install(false);
			bool offered = false;
			using (Dialogs dialogs = new Dialogs().On<Business.Sheets.FileBrowser>(form => { offered = true; form.Close(); }))
				Assert.False(new POSInit().Login());
			Assert.True(offered);
			Till.Install();
		}

		[Fact]
		public void Data_access_answers_null_for_no_row_DBNull_for_NULL_and_false_for_a_failed_statement()
		{
			Till.NewDatabase();
			Assert.Null(da.GetDBFieldValue("Business", "Select Name From Customer Where CustomerID = 'none'"));
			// Max returns a row even when there is nothing to aggregate, so its NULL comes back as
			// DBNull.Value, unlike the missing row above, which gives null.
			Assert.Equal(DBNull.Value, da.GetDBFieldValue("Business", "Select Max(Quantity) From OutSheetDetail"));
			Assert.False(da.ExecSQL("Business", "Update NoSuchTable Set x = 1"));
			Assert.Equal(0, da.TestDatabaseConnect("NoSuchAccount"));
		}

		[Fact]
		public void Host_calls_use_the_database_of_that_hosts_session()
		{
			Till.NewDatabase();
			XmlForm.DataAccessProxy.User session = new XmlForm.DataAccessProxy.User();
			// ServerLogin binds host till-a to the Business account, so GetFieldValue with that
			// host name reads that database. After ServerLogout the host is unknown and the same
			// call throws InvalidOperationException.
			session.ServerLogin("1", "admin", "admin", "till-a", "127.0.0.1", "Business", false);
			Assert.Equal("主仓库", da.GetFieldValue("till-a", "Select Name From Storehouse Where StorehouseID = '01'"));
			Assert.True(session.ServerLogout("till-a"));
			Assert.Throws<InvalidOperationException>(() => da.GetFieldValue("till-a", "Select Name From Storehouse"));
		}
	}
}
