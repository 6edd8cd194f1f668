/*
 * Drives the till window through its function keys and product-code box, then checks the in-memory
 * sheet tables, the labels, the database rows and the messages the dialogs recorded. Each test
 * gets a fresh database and a logged-in till from Till.Open, except the quote test, which logs in
 * with its own user. Dialogs must wrap the form so that message boxes and child dialogs are
 * answered and recorded instead of blocking. Keys arrive in the cashier's order: F1 opens a sheet
 * before any code is typed, and a dialog handler is registered before the key that opens its
 * dialog.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Xunit;
using DataAccess = XmlForm.DataAccessProxy.DataAccess;

namespace POS.Tests
{
	/// <summary>Selling at the till: each job through the keys and the code box, as the cashier runs it</summary>
	public class SaleTests
	{
		/// <summary>
		/// Returns the line table the tests count and read; rows are in the order the products were
		/// added.
		/// </summary>
		private static DataTable Lines(Business.BusinessPOS.POS pos)
		{
			return pos.DataSet.Tables["OutSheetDetail"];
		}

		[Fact]
		public void Sell_by_code_from_one_match_or_from_the_list()
		{
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Till.Open(dialogs))
			{
				// F1 opens the sheet first; typing a code without an open sheet is refused.
				Till.Key(pos, Keys.F1);
				Till.Type(pos, "1002");
				// 1001 matches more than one product, so no line is added yet and the selection
				// grid is shown.
				Till.Type(pos, "1001");
				Assert.True(pos.TDBGridSelectProduct.Visible);
				// Down then Enter on the code box takes a grid row, here the one for 10011.
				Till.Key(pos, Keys.Down);
				Till.Key(pos.TProductCode, Keys.Return);
				Assert.Equal(new object[] { "1002", "10011" }, new[] { Lines(pos).Rows[0]["ProductID"], Lines(pos).Rows[1]["ProductID"] });
				// The total is the sum of the two lines: 3 for 1002 plus 6.5 for 10011 gives 9.5,
				// also shown with two decimals on the label.
				Assert.Equal(9.5m, pos.DataSet.Tables["OutSheet"].Rows[0]["PTAmount"]);
				Assert.Equal("9.50", pos.LPTAmount.Text);
				string sheetID = (string)pos.DataSet.Tables["OutSheet"].Rows[0]["SheetID"];
				// The lines and the total are already written to the database while the sheet is
				// still open, before any checkout.
				Assert.Equal(2, Till.Db("Select Count(*) From OutSheetDetail Where SheetID = '" + sheetID + "'"));
				Assert.Equal(9.5m, Till.Db("Select PTAmount From OutSheet Where SheetID = '" + sheetID + "'"));
				Assert.Empty(dialogs.Messages);

				// An unknown code and a code already on the sheet are each refused with a message,
				// and neither adds a line.
				Till.Type(pos, "9999");
				Till.Type(pos, "1002");
				Assert.Equal(new[] { "编码为: 9999 的商品不存在", "编号:1002 的商品已在单据列表中，请修改数量" }, dialogs.Messages);
				Assert.Equal(2, Lines(pos).Rows.Count);
			}
		}

		[Fact]
		public void A_quote_in_the_cashier_or_unit_name_is_saved_as_it_stands()
		{
			// This test builds its own database and login, because Till.Open would log in as the
			// administrator and the cashier here must be user 001.
			Till.NewDatabase();
			DataAccess da = new DataAccess();
			// The apostrophes are set through a parameter, so the stored names contain the quote
			// character exactly.
			da.ExecSQL("Business", "Update Users Set Name = @Name Where Code = '001'", "@Name", "O'Neil");
			da.ExecSQL("Business", "Update Product Set Unit = @Unit Where ProductID = '1002'", "@Unit", "6's");
			using (Dialogs dialogs = new Dialogs())
			{
				Assert.True(Till.Login(dialogs, "001", "123"));
				using (Business.BusinessPOS.POS pos = new Business.BusinessPOS.POS(null, "OutSheet", "Business", "POS.xsd", "POS.xml", new Business.BusinessPOS.POSBack()))
				{
					pos.Show();
					Till.Key(pos, Keys.F1);
					Till.Type(pos, "1002");
					Assert.Empty(dialogs.Messages);
					string sheetID = (string)pos.DataSet.Tables["OutSheet"].Rows[0]["SheetID"];
					// Selling one line writes the cashier's name into the sheet and the unit name
					// into the line, and both read back unchanged.
					Assert.Equal("O'Neil", Till.Db("Select Operator From OutSheet Where SheetID = '" + sheetID + "'"));
					Assert.Equal("6's", Till.Db("Select UnitName From OutSheetDetail Where SheetID = '" + sheetID + "'"));
				}
			}
		}

		[Fact]
		public void A_line_the_database_refuses_leaves_no_line_and_no_sheet_behind_and_later_lines_still_compute()
		{
			DataAccess da = new DataAccess();
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Till.Open(dialogs))
			{
				Till.Key(pos, Keys.F1);
				string sheetID = (string)pos.DataSet.Tables["OutSheet"].Rows[0]["SheetID"];
				// Renaming a column makes the line insert fail inside the database while the form
				// still runs.
				da.ExecSQL("Business", "Alter Table OutSheetDetail Rename Column UnitQuantity To UnitCount");
				Till.Type(pos, "1002");
				// The failed first line is rolled back completely: no line in memory, and no sheet
				// row in the database either, since the sheet is stored along with its first line.
				Assert.StartsWith("新建单据明细条目错误", dialogs.Messages[0]);
				Assert.Equal(0, Lines(pos).Rows.Count);
				Assert.Equal(0, Till.Db("Select Count(*) From OutSheet"));

				da.ExecSQL("Business", "Alter Table OutSheetDetail Rename Column UnitCount To UnitQuantity");
				// After the column is restored the same code succeeds under the same sheet number,
				// with a total of 3.
				Till.Type(pos, "1002");
				Assert.Equal(1, Lines(pos).Rows.Count);
				Assert.Equal(1, Till.Db("Select Count(*) From OutSheetDetail Where SheetID = '" + sheetID + "'"));
				Assert.Equal(3m, Till.Db("Select PTAmount From OutSheet Where SheetID = '" + sheetID + "'"));

				// With the Counters table gone, adding 1003 fails too and records the second
				// message, so the sheet keeps only the 1002 line.
				da.ExecSQL("Business", "Alter Table Counters Rename To CountersAway");
				Till.Type(pos, "1003");
				da.ExecSQL("Business", "Alter Table CountersAway Rename To Counters");
				Assert.Equal(2, dialogs.Messages.Count);
				// Quantity 2 on the remaining line gives 3 × 2 = 6 in memory and in the database,
				// so the failed line left no amount behind.
				Till.Type(pos, "2", Keys.F2);
				Assert.Equal(6m, Lines(pos).Rows[0]["PTAmount"]);
				Assert.Equal(6m, Till.Db("Select PTAmount From OutSheet Where SheetID = '" + sheetID + "'"));
			}
		}

		[Fact]
		public void Quantity_price_discount_unit_and_delete_change_the_line_and_the_totals()
		{
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Till.Open(dialogs, "RepairPrice", true, "AllowDiscount", true, "DisCount", 30))
			{
				Till.Key(pos, Keys.F1);
				Till.Type(pos, "1003");
				Till.Type(pos, "1001");
				// Enter takes the first row of the 1001 list, so this line is row 1, after 1003.
				Till.Key(pos.TProductCode, Keys.Return);
				DataRow line = Lines(pos).Rows[1];
				Till.Type(pos, "2", Keys.F2);
				// Quantity 2 at price 2.8 gives 5.6.
				Till.Type(pos, "2.8", Keys.F3);
				Assert.Equal(5.6m, line["PTAmount"]);
				// F5 opens the unit list; Down and Enter choose the box unit of 24 pieces, and the
				// unit price becomes 2.8 × 24 = 67.2 while the amount stays 5.6.
				Till.Key(pos, Keys.F5);
				Till.Key(pos, Keys.Down);
				Till.Key(pos.TProductCode, Keys.Return);
				Assert.Equal(new object[] { "箱", 24m }, new[] { line["UnitName"], line["UnitRef"] });
				Assert.Equal(2.8m * 24, line["UnitPrice"]);
				// A discount of 10 takes 10 percent off: 5.6 × 0.9 = 5.04, stored on the line and
				// added to 1.35 for 1003 in the sheet total.
				Till.Type(pos, "10", Keys.F4);
				Assert.Equal(5.04m, line["PTAmount"]);
				Assert.Equal(1.35m + 5.04m, pos.DataSet.Tables["OutSheet"].Rows[0]["PTAmount"]);
				Assert.Equal(5.04m, Till.Db("Select PTAmount From OutSheetDetail Where SheetDetailID = '" + line["SheetDetailID"] + "'"));
				// A box price of 72 is 3 per piece, so 2 × 3 × 0.9 = 5.4.
				Till.Type(pos, "72", Keys.F3);
				Assert.Equal(5.4m, line["PTAmount"]);
				Assert.Equal(1.35m + 5.4m, pos.DataSet.Tables["OutSheet"].Rows[0]["PTAmount"]);
				Till.Key(pos, Keys.Up);
				// Up selects the 1003 line and F6 deletes it, leaving 5.4 as the total and one
				// line in the database.
				Till.Key(pos, Keys.F6);
				Assert.Equal(1, Lines(pos).Rows.Count);
				Assert.Equal(5.4m, pos.DataSet.Tables["OutSheet"].Rows[0]["PTAmount"]);
				Assert.Equal(line["Amount"], Till.Db("Select Amount From OutSheet Where SheetID = '" + pos.DataSet.Tables["OutSheet"].Rows[0]["SheetID"] + "'"));
				Assert.Equal(1, Till.Db("Select Count(*) From OutSheetDetail Where SheetID = '" + pos.DataSet.Tables["OutSheet"].Rows[0]["SheetID"] + "'"));
			}
		}

		[Fact]
		public void Stock_quantity_and_price_limits_refuse_with_the_code_messages()
		{
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Till.Open(dialogs, "RepairPrice", true, "AllowDiscount", true, "DisCount", 30))
			{
				Till.Key(pos, Keys.F1);
				Till.Type(pos, "10011");
				// Each refused entry records one message and changes nothing: a quantity of 61
				// against a stock of 60, a quantity that is not a number, a price of 5 below the
				// product's limit, and a discount of 40 over the limit of 30.
				Till.Type(pos, "61", Keys.F2);
				Till.Type(pos, "x", Keys.F2);
				Till.Type(pos, "5", Keys.F3);
				Till.Type(pos, "40", Keys.F4);
				Assert.Equal(4, dialogs.Messages.Count);
				Assert.StartsWith("在主仓库中， 编号为：10011的商品，库存数量为：60", dialogs.Messages[0]);
				Assert.StartsWith("在使用“数量”键前应输入正确数量", dialogs.Messages[1]);
				Assert.StartsWith("修改后的单价小于药品：可口可乐(大瓶)", dialogs.Messages[2]);
				Assert.Equal("输入的商品折扣应是小于最低折扣限制: 30 的整数", dialogs.Messages[3]);
				// The line still has its first amount of 6.5, so none of the four refused entries
				// was applied.
				Assert.Equal(6.5m, Lines(pos).Rows[0]["PTAmount"]);
			}
		}

		[Fact]
		public void Customer_member_and_clerk_come_from_their_lists_or_are_made_from_the_typed_name()
		{
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Till.Open(dialogs, "NewCustomer", true))
			{
				Till.Key(pos, Keys.F1);
				DataRow sheet = pos.DataSet.Tables["OutSheet"].Rows[0];
				Till.Key(pos, Keys.F8);
				// After F8 the typed text is looked up as a member, and a partial name that
				// matches one member selects it.
				Till.Type(pos, "李");
				Assert.Equal("L001", sheet["LeaguerID"]);
				Assert.Equal("李四", pos.LLeaguer.Text);
				Till.Key(pos, Keys.F9);
				Till.Type(pos, "001");
				Assert.Equal("张三", pos.LEmployee.Text);
				// With NewCustomer on, Ctrl+N searches the typed name; when Enter is pressed on
				// the grid, the one recorded message is the question whether to add it, and the
				// sheet's customer is then a new Customer row with that name.
				Till.Type(pos, "新顾客", Keys.Control | Keys.N);
				Assert.True(pos.TDBGridCustomer.Visible);
				Till.Key(pos.TProductCode, Keys.Return);
				Assert.Equal("新顾客", pos.LCustomer.Text);
				Assert.Equal("新顾客", Till.Db("Select Name From Customer Where CustomerID = '" + sheet["CustomerID"] + "'"));
				Assert.Equal(new[] { "是否按输入名称添加新用户" }, dialogs.Messages);
			}
		}

		[Fact]
		public void Storehouse_dialog_price_choice_and_split_display_follow_their_options()
		{
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Till.Open(dialogs, "CheckStorehouse", true, "SelectPrice", true, "DispartDisplay", true))
			{
				// The handlers are registered before F10 and before the first product, since those
				// are what open the two dialogs; row 1 is the second storehouse, 02.
				dialogs.On<Business.BusinessPOS.SelectStorehouse>(form =>
				{
					C1.Win.C1TrueDBGrid.C1TrueDBGrid grid = (C1.Win.C1TrueDBGrid.C1TrueDBGrid)Dialogs.Field(form, "tdb");
					grid.Row = 1;
					Till.Key(grid, Keys.Return);
				});
				dialogs.On<Business.BusinessPOS.SelectPrice>(form =>
				{
					((RadioButton)form.Controls.Find("Price2", true)[0]).Checked = true;
					Dialogs.Call(form, "button1_Click", form, EventArgs.Empty);
				});
				Till.Key(pos, Keys.F1);
				Till.Key(pos, Keys.F10);
				Assert.Equal("02", pos.DataSet.Tables["OutSheet"].Rows[0]["StorehouseID"]);
				Assert.Equal("门市仓库", pos.LStorehouse.Text);
				Till.Type(pos, "1003");
				// The Price2 choice sets the line price for 1003 to 1.4.
				Assert.Equal(1.4m, Lines(pos).Rows[0]["TaxPrice"]);
				Till.Key(pos, Keys.F7);
				// With DispartDisplay on, F7 shows the customer and sale grids together.
				Assert.True(pos.TDBGridCustomer.Visible && pos.TDBGridSale.Visible);
				Assert.Empty(dialogs.Messages);
			}
		}
	}
}
