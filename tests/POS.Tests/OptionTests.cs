/*
 * Tests the POSOption dialog against the install folder's POSOption.xml: what it loads, and what
 * its Save button writes after a customer is browsed and Print unticked. It also checks that
 * ticked storehouses are stored and shown again as a quoted list. The constructor snapshots the
 * file's bytes after a fresh database and install, and Dispose writes them back.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Business.BusinessPOS;
using C1.Win.C1TrueDBGrid;
using Xunit;

namespace POS.Tests
{
	/// <summary>
	/// The options dialog on the POSOption.xml of the install folder, which each test puts back as it was
	/// </summary>
	public class OptionTests : IDisposable
	{
		private readonly string file = Path.Combine(Till.Dir, "POSOption.xml");
		private readonly byte[] original;

		public OptionTests()
		{
			Till.NewDatabase();
			Till.Install();
			original = File.ReadAllBytes(file);
		}

		public void Dispose()
		{
			File.WriteAllBytes(file, original);
		}

		private static string Text(Form form, string name)
		{
			// Searches the whole control tree by name and takes the first match.
			return form.Controls.Find(name, true)[0].Text;
		}

		/// <summary>The browse dialog answered: its grid and the table behind it</summary>
		private static Dialogs Browse(Action<C1TrueDBGrid, DataTable> choose)
		{
			// On<Form> is keyed on the exact type Form, so the handler answers only modal windows
			// that are plain Form instances. The callback makes the choice in the grid, and the
			// window then closes with OK.
			return new Dialogs().On<Form>(browse =>
			{
				C1TrueDBGrid grid = browse.Controls.OfType<C1TrueDBGrid>().First();
				choose(grid, (DataTable)grid.DataSource);
				browse.DialogResult = DialogResult.OK;
			});
		}

		[Fact]
		public void The_dialog_loads_the_file_and_its_Save_button_writes_a_browsed_customer_and_Print()
		{
			// Row 1 is the second customer in the grid, which is saved as CustomerID 0002.
			using (Dialogs dialogs = Browse((grid, table) => grid.Row = 1))
			{
				POSOption form = new POSOption();
				form.Show();
				Assert.Equal("Business", Text(form, "tBAccountName"));
				Assert.Equal("零售客户", Text(form, "CustomerName"));
				Assert.Equal("张三", Text(form, "EmployeeName"));
				CheckBox print = (CheckBox)Dialogs.Field(form, "cBPrint");
				Assert.True(print.Checked);

				Dialogs.Call(form, "buttonCustomer_Click", form, EventArgs.Empty);
				Assert.Equal("华联超市", Text(form, "CustomerName"));
				print.Checked = false;
				Dialogs.Call(form, "button1_Click", form, EventArgs.Empty);
				Assert.Empty(dialogs.Messages);
			}
			DataSet ds = new DataSet();
			ds.ReadXml(file, XmlReadMode.ReadSchema);
			Assert.Equal("0002", POSOption.GetPOSOptionString(ds, "CustomerID", ""));
			Assert.False(POSOption.GetPOSOptionBool(ds, "Print", true));
			// Values the test leaves alone keep them through the save: DisplayID stays true and
			// DataBaseName stays Business.
			Assert.True(POSOption.GetPOSOptionBool(ds, "DisplayID", false));
			Assert.Equal("Business", POSOption.GetPOSOptionString(ds, "DataBaseName", ""));
		}

		[Fact]
		public void Ticked_storehouses_are_saved_as_a_quoted_list_and_shown_again()
		{
			using (Dialogs dialogs = Browse((grid, table) =>
			{
				// Storehouse 01 arrives ticked and 02 unticked; ticking 02 makes the list
				// '01','02'.
				Assert.Equal(new object[] { true, false }, table.Rows.Cast<DataRow>().Select(row => row["IsSelected"]));
				table.Rows[1]["IsSelected"] = true;
			}))
			{
				POSOption form = new POSOption();
				form.Show();
				Dialogs.Call(form, "buttonStorehouse_Click", form, EventArgs.Empty);
				Assert.Equal("'01','02'", Text(form, "StorehouseID"));
				Dialogs.Call(form, "button1_Click", form, EventArgs.Empty);

				// A second dialog reads the saved file back and shows the matching names as a
				// quoted list too.
				form = new POSOption();
				form.Show();
				Assert.Equal("'01','02'", Text(form, "StorehouseID"));
				Assert.Equal("'主仓库','门市仓库'", Text(form, "StorehouseName"));
				form.Close();
				Assert.Empty(dialogs.Messages);
			}
		}
	}
}
