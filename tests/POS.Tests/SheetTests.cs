/*
 * Checks the sheet that F1 creates, the placeholder filling of SQL templates, and how a new line
 * takes its values from the selected product and recomputes its amounts. The first and third tests
 * run against the window from Till.Open; the second fills a template from both the form's controls
 * and the logged-in user.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Xunit;
using XmlForm.XForm;

namespace POS.Tests
{
	/// <summary>
	/// Sheet creation, SQL placeholder filling and line arithmetic.
	/// </summary>
	public class SheetTests
	{
		[Fact]
		public void F1_makes_a_sheet_with_the_option_defaults_and_no_second_while_it_is_open()
		{
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Till.Open(dialogs))
			{
				// A quantity key with no open sheet only records the message to press F1.
				Till.Type(pos, "2", Keys.F2);
				Assert.Contains("没有单据可供处理，请按'F1'键新建单据", dialogs.Messages);
				Till.Key(pos, Keys.F1);
				DataRow sheet = pos.DataSet.Tables["OutSheet"].Rows[0];
				// The first number of the day is BJ, the date as yyyyMMdd, and 0001.
				Assert.Equal("BJ" + DateTime.Today.ToString("yyyyMMdd") + "0001", sheet["SheetID"]);
				Assert.Equal(new object[] { "01", "0001", "001", "系统管理员" }, new[] { sheet["StorehouseID"], sheet["CustomerID"], sheet["EmployeeID"], sheet["Operator"] });
				Assert.Equal(new[] { "主仓库", "零售客户", "张三" }, new[] { pos.LStorehouse.Text, pos.LCustomer.Text, pos.LEmployee.Text });
				Till.Key(pos, Keys.F1);
				// A second F1 while the sheet is open is refused and leaves a single sheet row.
				Assert.Contains("不能执行新建单据操作: 当前记录中存在未处理完的单据", dialogs.Messages);
				Assert.Equal(1, pos.DataSet.Tables["OutSheet"].Rows.Count);
			}
		}

		[Fact]
		public void RegexSql_fills_placeholders_from_the_form_and_from_Business_Sys()
		{
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Till.Open(dialogs))
			{
				pos.TProductCode.Text = "O'K";
				Business.Sys.Sheet.SheetID = "BJ1";
				// The quote in the typed text comes back doubled, and the other placeholders take
				// the user code, the option value, the sheet number and the price field name.
				Assert.Equal("O''K|admin|0001|BJ1|Price3",
					XFormYaccClass.RegexSql("{TProductCode.Text}|{User.Code}|{GetPOSOptionString(CustomerID,)}|{Sheet.SheetID}|{SelectPrice}", pos));
			}
		}

		[Fact]
		public void A_new_line_takes_the_product_row_and_its_amounts_follow_quantity_price_and_discount()
		{
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Till.Open(dialogs))
			{
				Till.Key(pos, Keys.F1);
				pos.SelectPrice = "Price2";
				pos.TProductCode.Text = "1003";
				// Refreshing the product view with the typed code makes the product row that the
				// new line copies from available.
				pos.RefreshDataView("Product");
				DataTable lines = pos.DataSet.Tables["OutSheetDetail"];
				DataRow line = lines.NewRow();
				line["SheetDetailID"] = Guid.NewGuid();
				line["SheetID"] = pos.DataSet.Tables["OutSheet"].Rows[0]["SheetID"];
				lines.Rows.Add(line);
				// Assigning the column to itself raises the column change that fills the line from
				// the product row, taking the Price2 field as its price.
				line[0] = line[0];
				DataRow product = pos.DataSet.Tables["Product"].Select("Code = '1003'")[0];
				Assert.Equal(new[] { product["ProductID"], product["Name"], product["Price2"], product["StorehouseID"] },
					new[] { line["ProductID"], line["Name"], line["TaxPrice"], line["StorehouseID"] });
				line["Quantity"] = 3m;
				Assert.Equal((decimal)product["Price2"] * 3, (decimal)line["PTAmount"]);
				line["Discount"] = 0.5m;
				line["TaxPrice"] = 4m;
				// With quantity 3, price 4 and discount 0.5, the amount is 4 × 3 × 0.5 = 6, and
				// the tax amount stays 0.
				Assert.Equal(new object[] { 6m, 6m, 0m }, new[] { line["PTAmount"], line["Amount"], line["TaxAmount"] });
			}
		}
	}
}
