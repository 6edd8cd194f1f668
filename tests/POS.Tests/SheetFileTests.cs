/*
 * Tests opening, returning, holding, clearing and re-dating sheets by keying sheet numbers into
 * the code box with control keys, then checking the messages, the loaded rows and the database.
 * Sheets to work on are made by Sell, which checks one out by answering the Save dialog. Ctrl+K
 * holds the current sheet and Ctrl+D clears the display, and a number can only be typed once the
 * display is empty. The last test calls the method that splits a typed number into its sheet and
 * part pieces.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using DataAccess = XmlForm.DataAccessProxy.DataAccess;

namespace POS.Tests
{
	/// <summary>Retrieving, returning, holding, deleting and re-dating sheets</summary>
	public class SheetFileTests
	{
		/// <summary>
		/// Number of the sheet now loaded; there is at most one sheet row at a time.
		/// </summary>
		private static string SheetID(Business.BusinessPOS.POS pos)
		{
			return (string)pos.DataSet.Tables["OutSheet"].Rows[0]["SheetID"];
		}

		/// <summary>A sale of the products checked out in cash; returns its number</summary>
		private static string Sell(Business.BusinessPOS.POS pos, Dialogs dialogs, params string[] codes)
		{
			// A sheet that is already open, such as a retrieved one, is checked out as it stands;
			// otherwise F1 starts a new one.
			if (pos.DataSet.Tables["OutSheet"].Rows.Count == 0)
				Till.Key(pos, Keys.F1);
			foreach (string code in codes)
				Till.Type(pos, code);
			// The number is read before F11, since checkout leaves the window ready for the next
			// sale.
			string sheetID = SheetID(pos);
			// Clicking OK in the Save dialog accepts the checkout.
			dialogs.On<Business.BusinessPOS.Save>(form => Dialogs.Call(form, "OK_Click", form, EventArgs.Empty));
			Till.Key(pos, Keys.F11);
			return sheetID;
		}

		[Fact]
		public void A_typed_number_retrieves_the_sheet_and_its_lines_and_the_checks_refuse()
		{
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Till.Open(dialogs))
			{
				Till.Key(pos, Keys.F1);
				Till.Type(pos, "1002");
				Till.Type(pos, "1004");
				string held = SheetID(pos);
				Till.Key(pos, Keys.Control | Keys.K);
				Till.Key(pos, Keys.Control | Keys.D);
				// A part number on an unposted sheet, an unknown number and the held sheet are
				// tried in that order; only the last one loads.
				Till.Type(pos, held + "-2", Keys.Control | Keys.F);
				Till.Type(pos, "BJ404", Keys.Control | Keys.F);
				Till.Type(pos, held, Keys.Control | Keys.F);
				Assert.Equal(held, SheetID(pos));
				Assert.Equal(2, pos.DataSet.Tables["OutSheetDetail"].Rows.Count);
				// The retrieved lines keep the prices of 3 for 1002 and 4.5 for 1004 and come back
				// in the order they were sold.
				Assert.Equal(3m, pos.DataSet.Tables["OutSheetDetail"].Rows[0]["UnitPrice"]);
				Assert.Equal(4.5m, pos.DataSet.Tables["OutSheetDetail"].Rows[1]["UnitPrice"]);
				Assert.Equal("张三", pos.LEmployee.Text);
				Assert.Equal(new[] { "[" + held + "]号单据没入账，请去掉分单据号", "[BJ404]号单据不存在, 请重新输入单号" }, dialogs.Messages);

				// Sell with no codes posts the retrieved held sheet as it is.
				string posted = Sell(pos, dialogs);
				Till.Key(pos, Keys.Control | Keys.D);
				// A posted sheet has parts, and asking for part 3 reports that the highest part is
				// 1.
				Till.Type(pos, posted + "-3", Keys.Control | Keys.F);
				Assert.Contains("[" + posted + "]号单据的最大分单据号为:1, 请重新输入分单据号", dialogs.Messages);
				// Giving the sheet another operator makes retrieval refuse it for the logged-in
				// user, and nothing is loaded.
				new DataAccess().ExecSQL("Business", "Update OutSheet Set Operator = '李会计' Where SheetID = '" + posted + "'");
				Till.Type(pos, posted, Keys.Control | Keys.F);
				Assert.Contains("[" + posted + "]号单据是操作员[李会计]开出的，您无权操作", dialogs.Messages);
				Assert.Equal(0, pos.DataSet.Tables["OutSheet"].Rows.Count);
			}
		}

		[Fact]
		public void A_posted_sheet_is_returned_once_and_its_stock_comes_back()
		{
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Till.Open(dialogs))
			{
				string sold = Sell(pos, dialogs, "1002", "1003");
				// Selling one 1002 takes the main storehouse stock from 120 to 119.
				Assert.Equal(119m, Till.Db("Select BalQuantity From StorehouseBalance Where ProductID = '1002' And StorehouseID = '01'"));
				Till.Key(pos, Keys.Control | Keys.D);
				// Ctrl+R with a posted number builds a red sheet that points back to it and copies
				// both of its lines.
				Till.Type(pos, sold, Keys.Control | Keys.R);
				DataRow red = pos.DataSet.Tables["OutSheet"].Rows[0];
				Assert.Equal(new object[] { true, sold, 2 }, new[] { red["IsRed"], red["OutSheetID"], pos.DataSet.Tables["OutSheetDetail"].Rows.Count });
				Assert.Equal(sold, pos.DataSet.Tables["OutSheetDetail"].Rows[0]["OutSheetID"]);
				string redID = SheetID(pos);
				Till.Key(pos, Keys.F11);
				// Posting the red sheet puts the stock back to 120.
				Assert.Equal(true, Till.Db("Select IsAcc From OutSheet Where SheetID = '" + redID + "' And IsRed = 1"));
				Assert.Equal(120m, Till.Db("Select BalQuantity From StorehouseBalance Where ProductID = '1002' And StorehouseID = '01'"));

				dialogs.Messages.Clear();
				Till.Key(pos, Keys.Control | Keys.D);
				// A second return of the same sheet, a return of the red sheet itself, and a
				// return of a held unposted sheet are all refused.
				Till.Type(pos, sold, Keys.Control | Keys.R);
				Till.Type(pos, redID, Keys.Control | Keys.R);
				Till.Key(pos, Keys.F1);
				Till.Type(pos, "1004");
				string open = SheetID(pos);
				Till.Key(pos, Keys.Control | Keys.K);
				Till.Key(pos, Keys.Control | Keys.D);
				Till.Type(pos, open, Keys.Control | Keys.R);
				Assert.Equal(new[] { "[" + sold + "]号单据已退过，请重新输入单号", "[" + redID + "]号单据不存在, 请重新输入单号", "[" + open + "]号单据不存在, 请重新输入单号" }, dialogs.Messages);

				string second = Sell(pos, dialogs, "1002");
				Till.Key(pos, Keys.Control | Keys.D);
				// With a column renamed, building the return fails and no red sheet for the second
				// sale reaches the database.
				new DataAccess().ExecSQL("Business", "Alter Table OutSheetDetail Rename Column RefPrice To RefPriceAway");
				Till.Type(pos, second, Keys.Control | Keys.R);
				Assert.StartsWith("退货操作错误", dialogs.Messages[dialogs.Messages.Count - 1]);
				Assert.Equal(0, Till.Db("Select Count(*) From OutSheet Where OutSheetID = '" + second + "'"));
			}
		}

		[Fact]
		public void Hold_delete_and_date_change_keep_the_sheet_numbers_and_rows_right()
		{
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Till.Open(dialogs))
			{
				Till.Key(pos, Keys.F1);
				// Holding an empty sheet is refused; it can only be cleared.
				Till.Key(pos, Keys.Control | Keys.K);
				Assert.Equal(new[] { "空单据不能挂单，只能清除" }, dialogs.Messages);
				Till.Type(pos, "1002");
				string held = SheetID(pos);
				// Holding saves the sheet and opens the next number at once, with no lines.
				Till.Key(pos, Keys.Control | Keys.K);
				string next = SheetID(pos);
				Assert.NotEqual(held, next);
				Assert.Equal(0, pos.DataSet.Tables["OutSheetDetail"].Rows.Count);
				Assert.Equal(1, Till.Db("Select Count(*) From OutSheet Where SheetID = '" + held + "'"));
				// Finds the label bound to SheetID, one level inside the form's controls, to check
				// what the cashier sees.
				Label number = pos.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).OfType<Label>()
					.Single(l => l.DataBindings.Count > 0 && l.DataBindings[0].BindingMemberInfo.BindingField == "SheetID");
				Till.Key(pos, Keys.Control | Keys.D);
				Assert.Equal("", number.Text);
				// Clearing an unsaved sheet gives its number up, so F1 reuses the same number and
				// the label shows it again.
				Till.Key(pos, Keys.F1);
				Assert.Equal(next, SheetID(pos));
				Assert.Equal(next, number.Text);

				// An empty date is refused; the earlier messages include the empty-hold refusal,
				// so this is the second message.
				Till.Type(pos, "", Keys.Control | Keys.T);
				Assert.Equal("日期输入为空", dialogs.Messages[1]);
				Till.Type(pos, "1003");
				// Once the sheet has a line, Ctrl+T sets the date both in memory and in the stored
				// sheet.
				Till.Type(pos, "2026-12-01", Keys.Control | Keys.T);
				Assert.Equal(new DateTime(2026, 12, 1), pos.DataSet.Tables["OutSheet"].Rows[0]["SheetDate"]);
				Assert.Equal(new DateTime(2026, 12, 1), Till.Db("Select SheetDate From OutSheet Where SheetID = '" + next + "'"));
			}
		}

		[Fact]
		public void A_typed_number_splits_into_sheet_and_part()
		{
			Business.BusinessPOS.POS pos = new Business.BusinessPOS.POS();
			// Index 1 gives the trimmed sheet number, index 2 the part after the dash, and a
			// number with no dash gives an empty part.
			Assert.Equal(new[] { "BJ202612180001", "2", "" }, new[] { pos.GetPartSheetID(" BJ202612180001-2 ", 1), pos.GetPartSheetID("BJ202612180001-2", 2), pos.GetPartSheetID("BJ202612180001", 2) });
		}
	}
}
