/*
 * Drives the till through cash checkouts and checks the recorded messages, the posted database
 * rows and the receipt text that lands in Printer.txt in the install folder. Each test deletes
 * Printer.txt, opens the till with print options through Till.Open, and lets Dialogs answer the
 * modal Save dialog and the message boxes. PayCash has to be registered before F11 is pressed,
 * because F11 stays in the modal Save dialog until the handler fills in the cash and clicks OK.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace POS.Tests
{
	public class CheckoutTests
	{
		/// <summary>
		/// Sets up the answer for the next Save dialog: the cash goes into textCash and OK_Click is
		/// invoked by reflection. A later call replaces this handler, since Dialogs keys its
		/// handlers by form type.
		/// </summary>
		private static void PayCash(Dialogs dialogs, string cash)
		{
			dialogs.On<Business.BusinessPOS.Save>(form =>
			{
				((TextBox)Dialogs.Field(form, "textCash")).Text = cash;
				Dialogs.Call(form, "OK_Click", form, EventArgs.Empty);
			});
		}

		/// <summary>A new sheet of the products, paid in cash with F11; returns its number</summary>
		private static string Sell(Business.BusinessPOS.POS pos, Dialogs dialogs, string cash, params string[] codes)
		{
			Till.Key(pos, Keys.F1);
			foreach (string code in codes)
				Till.Type(pos, code);
			// The sheet number is read before F11 because a successful checkout replaces the
			// OutSheet row with a new sheet.
			string sheetID = (string)pos.DataSet.Tables["OutSheet"].Rows[0]["SheetID"];
			PayCash(dialogs, cash);
			Till.Key(pos, Keys.F11);
			return sheetID;
		}

		[Fact]
		public void Cash_checkout_posts_the_sheet_prints_the_receipt_and_opens_a_new_one()
		{
			string printer = Path.Combine(Till.Dir, "Printer.txt");
			File.Delete(printer);
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Till.Open(dialogs, "Print", true, "Title", "示例商店"))
			{
				// F11 on an empty sheet produces only the first expected message, that there is no
				// sales data.
				Till.Key(pos, Keys.F11);
				Till.Key(pos, Keys.F1);
				Till.Type(pos, "1002");
				Till.Type(pos, "1003");
				// Quantity 2 applies to the last product, and the receipt shows 1.50 × 2 = 3.00
				// for it. That leaves 3.00 for 1002 in the 6.00 total.
				Till.Type(pos, "2", Keys.F2);
				string sheetID = (string)pos.DataSet.Tables["OutSheet"].Rows[0]["SheetID"];
				PayCash(dialogs, "10");
				Till.Key(pos, Keys.F11);
				Assert.Equal(new[] { "没有销售数据可供处理", "您确定要保存吗？", "销售单: " + sheetID + " 保存成功，金额: 6.00，共 1 张单据", "打印完毕" }, dialogs.Messages);
				Assert.Equal(true, Till.Db("Select IsAcc From OutSheet Where SheetID = '" + sheetID + "'"));
				Assert.Equal(119m, Till.Db("Select BalQuantity From StorehouseBalance Where ProductID = '1002' And StorehouseID = '01'"));
				Assert.Equal(6m, Till.Db("Select Amount From PosLog Where RunID = '" + Business.Sys.User.RunID + "'"));
				Assert.Equal(1, pos.DataSet.Tables["OutSheet"].Rows.Count);
				Assert.NotEqual(sheetID, pos.DataSet.Tables["OutSheet"].Rows[0]["SheetID"]);
				Assert.Equal(0, pos.DataSet.Tables["OutSheetDetail"].Rows.Count);
			}
			string receipt = File.ReadAllText(printer);
			Assert.Contains("示例商店", receipt);
			Assert.Contains("雪碧", receipt);
			Assert.Matches(@"矿泉水\s+1\.50\s+2\s+3\.00", receipt);
			// Paying 10.00 against 6.00 leaves 4.00 change on the receipt.
			Assert.Contains("实收金额:     10.00  找零:  4.00", receipt);
		}

		[Fact]
		public void Grouping_by_storehouse_and_location_gives_each_of_them_its_own_receipt()
		{
			string printer = Path.Combine(Till.Dir, "Printer.txt");
			File.Delete(printer);
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Till.Open(dialogs, "Print", true, "PrintCustom", true, "PrintInOnePage", true, "PrintGroupStorehouse", true, "PrintGroupLocation", true))
			{
				XmlForm.DataAccessProxy.DataAccess da = new XmlForm.DataAccessProxy.DataAccess();
				// These updates put 1002 in storehouse 01 at location A, 1003 in 02 at A and 1004
				// in 02 at B. Each product is then in its own group, so the sale is saved as three
				// sheets, each with its own page.
				da.ExecSQL("Business", "Update StorehouseBalance Set StorehouseID = '02' Where ProductID In ('1003', '1004')");
				da.ExecSQL("Business", "Update Product Set Location = 'A' Where ProductID In ('1002', '1003')");
				da.ExecSQL("Business", "Update Product Set Location = 'B' Where ProductID = '1004'");
				string sheetID = Sell(pos, dialogs, "10", "1002", "1003", "1004");
				Assert.Contains("销售单: " + sheetID + " 保存成功，金额: 9.00，共 3 张单据", dialogs.Messages);
			}
			// (?s) lets .* cross line breaks, so the three pages must appear in this order.
			Assert.Matches("(?s)第 1/3 张.*雪碧.*第 2/3 张.*矿泉水.*第 3/3 张.*方便面", File.ReadAllText(printer));
		}

		[Fact]
		public void Custom_print_fills_the_template_page_by_page_and_a_posted_sheet_is_reprinted_but_not_posted_again()
		{
			string printer = Path.Combine(Till.Dir, "Printer.txt");
			File.Delete(printer);
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Till.Open(dialogs, "Print", true, "PrintCustom", true, "PrintGroupStorehouse", true, "Pagination", 1))
			{
				string sheetID = Sell(pos, dialogs, "7.50", "1002", "1004");
				Assert.Contains("销售单: " + sheetID + " 保存成功，金额: 7.50，共 2 张单据", dialogs.Messages);
				string receipt = File.ReadAllText(printer);
				Assert.Matches("(?s)第 1/2 张.*雪碧.*实收:\\s+7\\.50.*第 2/2 张.*方便面", receipt);

				// Ctrl+D clears the form, and the number typed with Ctrl+F loads the posted sheet
				// with its two lines.
				Till.Key(pos, Keys.Control | Keys.D);
				Till.Type(pos, sheetID, Keys.Control | Keys.F);
				Assert.Equal(2, pos.DataSet.Tables["OutSheetDetail"].Rows.Count);
				// Posting the reloaded sheet again is refused: POSAcc returns false and the
				// message is recorded.
				Assert.False(pos.POSAcc());
				Assert.Contains("有人正在入账，请稍后再入账", dialogs.Messages);
				Till.Type(pos, "", Keys.Control | Keys.P);
				// PrintCount 2 counts the checkout print and the Ctrl+P reprint, so the printer
				// file ends with the last product's name twice.
				Assert.Equal(2, Till.Db("Select PrintCount From OutSheet Where SheetID = '" + sheetID + "'"));
			}
			Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(printer), "方便面").Count);
		}
	}
}
