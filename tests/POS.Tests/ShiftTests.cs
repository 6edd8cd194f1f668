/*
 * Covers the end of a shift and the start of the next: handover with F12, logout, login refused
 * while another computer's shift is open, the connection label updated by the renewal timer, and a
 * sheet saved to SaveData.xml and loaded back on the next start. The user's run number in
 * User.RunID links each test to its PosLog row, and the checks read that row after the window is
 * closed. Printer output and the saved XML are files in the till folder.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Business.BusinessPOS;
using Xunit;
using DataAccess = XmlForm.DataAccessProxy.DataAccess;
using User = Business.Sys.User;

namespace POS.Tests
{
	/// <summary>Shift handover, login and logout, the network label and the offline store</summary>
	public class ShiftTests
	{
		[Fact]
		public void Handover_closes_the_shift_prints_its_report_and_the_next_login_carries_the_cash_over()
		{
			// The printed report is appended to this file, so it is removed first to check this
			// run's text only.
			File.Delete(Path.Combine(Till.Dir, "Printer.txt"));
			string runID;
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Till.Open(dialogs))
			{
				// The run number is taken before handover, since the next login replaces it.
				runID = User.RunID;
				// Questions containing 退出 are cancelled, so the handover does not exit the
				// program.
				dialogs.Answer = text => text.Contains("退出") ? DialogResult.Cancel : DialogResult.None;
				dialogs.On<PosLogOut>(form =>
				{
					((TextBox)Dialogs.Field(form, "textResAmount")).Text = "88.50";
					Dialogs.Call(form, "OK_Click", form, EventArgs.Empty);
				});
				Till.Key(pos, Keys.F1);
				// Handover is refused while a sheet is open; Ctrl+D clears it and F12 is pressed
				// again.
				Till.Key(pos, Keys.F12);
				Assert.Equal("存在未处理完的销售单据，不能执行交接班操作", dialogs.Messages[0]);
				Till.Key(pos, Keys.Control | Keys.D);
				Till.Key(pos, Keys.F12);
			}
			// Handover marks the shift as summed and stores the cash left and the logout time.
			Assert.Equal(true, Till.Db("Select IsSum From PosLog Where RunID = '" + runID + "'"));
			Assert.Equal(88.5m, Till.Db("Select ResAmount From PosLog Where RunID = '" + runID + "'"));
			Assert.NotEqual(DBNull.Value, Till.Db("Select LogOutTime From PosLog Where RunID = '" + runID + "'"));
			Assert.Contains("交班现金:88.50", File.ReadAllText(Path.Combine(Till.Dir, "Printer.txt")));
			using (Dialogs dialogs = new Dialogs())
				Assert.True(Till.Login(dialogs));
			Assert.NotEqual(runID, User.RunID);
			// The new run starts with the previous shift's cash left as its carried-over amount.
			Assert.Equal(88.5m, Till.Db("Select PrevAmount From PosLog Where RunID = '" + User.RunID + "'"));
		}

		[Fact]
		public void A_shift_open_on_another_computer_refuses_the_login_and_logout_ends_the_session()
		{
			Till.NewDatabase();
			using (Dialogs dialogs = new Dialogs())
				Assert.True(Till.Login(dialogs));
			Assert.True(new POSInit().Logout());
			Assert.NotEqual(DBNull.Value, Till.Db("Select LogOutTime From PosLog Where RunID = '" + User.RunID + "'"));
			// After logout, queries on the user's host throw.
			Assert.Throws<InvalidOperationException>(() => new DataAccess().GetFieldValue(User.HostName, "Select Count(*) From Users"));

			// Marking every shift as opened on another computer makes the next login fail with the
			// message naming it.
			new DataAccess().ExecSQL("Business", "Update PosLog Set Computer = 'till-2'");
			using (Dialogs dialogs = new Dialogs())
			{
				Assert.False(Till.Login(dialogs));
				Assert.Contains("您在前台：till-2的班次还没有交接，请先进行交接班操作，然后登录", dialogs.Messages);
			}
		}

		[Fact]
		public void The_network_label_follows_the_database_and_an_offline_store_is_saved_when_the_till_opens()
		{
			string data = Path.Combine(Till.Dir, "Data", "Business.db");
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Till.Open(dialogs))
			{
				// The label is updated by calling the timer handler directly with a timer the test
				// makes.
				Timer renewal = new Timer();
				pos.UserRenewalPos(renewal, EventArgs.Empty);
				Assert.Equal("连接", pos.LNetState.Text);
				File.Move(data, data + ".away");
				// A folder in place of the database file makes the next check fail, so the label
				// turns to disconnected; putting the file back restores it.
				Directory.CreateDirectory(data);
				pos.UserRenewalPos(renewal, EventArgs.Empty);
				Assert.Equal("断开", pos.LNetState.Text);
				Directory.Delete(data);
				File.Move(data + ".away", data);
				pos.UserRenewalPos(renewal, EventArgs.Empty);
				Assert.Equal("连接", pos.LNetState.Text);

				Till.Key(pos, Keys.F1);
				Till.Type(pos, "1003");
				Till.Type(pos, "1004");
				Environment.CurrentDirectory = Path.GetTempPath();
				// The current directory is moved away, and the file is still written to the till
				// folder.
				Dialogs.Call(pos, "SaveDataToXML");
				Environment.CurrentDirectory = Till.Dir;
			}
			Assert.True(File.Exists(Path.Combine(Till.Dir, "SaveData.xml")));
			// Deleting the sheets in the database and resetting the static SaveDS leaves the XML
			// file as the only copy of the sheet.
			new DataAccess().ExecSQL("Business", "Delete From OutSheet");
			Business.BusinessPOS.POS.SaveDS = new System.Data.DataSet();	// as in a new run of the program
			using (Dialogs dialogs = new Dialogs())
			{
				Assert.True(Till.Login(dialogs));
				using (Business.BusinessPOS.POS pos = new Business.BusinessPOS.POS(null, "OutSheet", User.DataBaseName, "POS.xsd", "POS.xml", new POSBack()))
				{
					pos.Show();
					// Lets the window's start-up work run, which loads the file without any
					// message.
					Application.DoEvents();
					Assert.Empty(dialogs.Messages);
				}
			}
			// The file is removed after loading, and its one sheet with two lines is back in the
			// database.
			Assert.False(File.Exists(Path.Combine(Till.Dir, "SaveData.xml")));
			Assert.Equal(1, Till.Db("Select Count(*) From OutSheet"));
			Assert.Equal(2, Till.Db("Select Count(*) From OutSheetDetail"));
		}
	}
}
