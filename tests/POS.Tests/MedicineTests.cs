/*
 * Exercises the medicine edition of the till: batch-aware sales, pricing a prescription in the
 * pricing window, selling and posting it, the dose limit, card settlement through the Save dialog,
 * and the insurer wrapper calls. The constructor points the edition at its own folder and option
 * file. Open then builds the Medicine database, logs in and shows either the till or, with
 * Run.ini, the pricing window. Db always queries the Medicine account, whatever account User
 * currently names.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Business.BusinessPOS;
using Microsoft.Win32;
using Xunit;
using DataAccess = XmlForm.DataAccessProxy.DataAccess;
using User = Business.Sys.User;

namespace POS.Tests
{
	/// <summary>
	/// The medicine edition on the sample account Medicine: batches, prescriptions (pricing and sale) and the
	/// insurance card. Each test runs with Version.txt saying medicine and the edition's own install folder,
	/// and puts Version.txt, Run.ini, the card files and the account name back afterwards.
	/// </summary>
	public class MedicineTests : IDisposable
	{
		/// <summary>
		/// These are files a test may create in the install folder; both the constructor and
		/// Dispose delete them, so no card file or Run.ini carries over into the next test.
		/// </summary>
		private static readonly string[] Files = { "Run.ini", "SiCard.ini", "SiTrades.txt" };
		/// <summary>
		/// Captured when xunit builds the instance, before Open switches the user to Medicine, and
		/// put back in Dispose.
		/// </summary>
		private readonly string dataBaseName = User.DataBaseName;

		/// <summary>
		/// Written to SiCard.ini by the card tests. The card test expects the Balance of 100.00 to
		/// drop to 85.00, and the wrapper test reads its Item lines.
		/// </summary>
		private const string Card = "CardNO=YB0001\nName=张三\nSex=男\nBalance=100.00\nOrgName=示例药店\n"
			+ "Item=YB2001|1|0|1|GMQR|感冒清热颗粒\nItem=YB3001|1|1|1|DG|当归\nItem=YB9009|3|0|2|QT|自费药\n";

		/// <summary>
		/// xunit runs a shadow copy of POS.exe: the insurer's library goes beside it, as beside POS.exe (mono
		/// looks for it when it first compiles a call into it, which no test before these makes)
		/// </summary>
		static MedicineTests()
		{
			string lib = Path.Combine(Path.GetDirectoryName(typeof(Medicare).Assembly.Location), "libSiInterface.so");
			// The library is copied only when it is absent; a file already beside the shadow copy
			// is left as it is.
			if (!File.Exists(lib))
				File.Copy(Path.Combine(Till.Dir, "libSiInterface.so"), lib);
		}

		public MedicineTests()
		{
			string folder = Path.Combine(Till.Dir, "medicine");
			Directory.CreateDirectory(folder);
			// The copied POSOption.xml has the Business account value replaced by Medicine, which
			// Open checks through User.DataBaseName after login.
			File.WriteAllText(Path.Combine(folder, "POSOption.xml"), File.ReadAllText(Path.Combine(Till.Dir, "POSOption.xml"))
				.Replace("<StringValue>Business</StringValue>", "<StringValue>Medicine</StringValue>"));
			Registry.LocalMachine.CreateSubKey("SOFTWARE\\Business").SetValue("MedicineSingleDir", folder);
			File.WriteAllText(Path.Combine(Till.Dir, "Version.txt"), "medicine");
			foreach (string file in Files)
				File.Delete(Path.Combine(Till.Dir, file));
		}

		public void Dispose()
		{
			File.WriteAllText(Path.Combine(Till.Dir, "Version.txt"), "");
			User.DataBaseName = dataBaseName;
			foreach (string file in Files)
				File.Delete(Path.Combine(Till.Dir, file));
		}

		/// <summary>A new Medicine database, the administrator logged in, and the till (or with Run.ini the pricing window)</summary>
		private static Business.BusinessPOS.POS Open(Dialogs dialogs, bool recipe = false)
		{
			// Run.ini holding recipesheet is written before the database is created and the user
			// logs in; only then is the pricing window wanted.
			if (recipe)
				File.WriteAllText(Path.Combine(Till.Dir, "Run.ini"), "recipesheet");
			Till.NewDatabase();
			Assert.True(Till.Login(dialogs));
			Assert.Equal("Medicine", User.DataBaseName);
			// The pricing window is built on the RecipeSheet table with recipesheet.xml, the till
			// on OutSheet with POS.xml, both with a new POSBack.
			Business.BusinessPOS.POS pos = recipe
				? new Business.BusinessPOS.POS(null, "RecipeSheet", User.DataBaseName, "POS.xsd", "recipesheet.xml", new POSBack())
				: new Business.BusinessPOS.POS(null, "OutSheet", User.DataBaseName, "POS.xsd", "POS.xml", new POSBack());
			pos.Show();
			return pos;
		}

		private static object Db(string sql)
		{
			return new DataAccess().GetDBFieldValue("Medicine", sql);
		}

		private static void PayCash(Dialogs dialogs, string cash)
		{
			dialogs.On<Save>(form =>
			{
				((TextBox)Dialogs.Field(form, "textCash")).Text = cash;
				Dialogs.Call(form, "OK_Click", form, EventArgs.Empty);
			});
		}

		/// <summary>Enter in the pricing window, whose code, doses and fee boxes act only when they have the focus</summary>
		private static void Press(TextBox box)
		{
			box.Focus();
			// DoEvents lets the focus change be processed before Enter is sent.
			Application.DoEvents();
			Till.Key(box, Keys.Return);
		}

		/// <summary>Text typed into a box of the pricing window, then Enter</summary>
		private static void Enter(TextBox box, string text)
		{
			box.Text = text;
			// After the text is set, a key-up with D0 goes through the box's OnKeyUp, as a typed
			// key would, before Enter is pressed.
			Dialogs.Call(box, "OnKeyUp", new KeyEventArgs(Keys.D0));
			Press(box);
		}

		[Fact]
		public void A_batch_sale_posts_against_that_batch_and_medicines_without_stock_batch_or_expiry_are_refused()
		{
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Open(dialogs))
			{
				Till.Key(pos, Keys.F1);
				Till.Type(pos, "2001");
				// Product 2001 has two batches, so the selection grid shows two rows; Down and
				// Enter take the second one, batch B2409.
				Assert.Equal(2, pos.TDBGridSelectProduct.Splits[0].Rows.Count);
				Till.Key(pos, Keys.Down);
				Till.Key(pos.TProductCode, Keys.Return);
				DataRow line = pos.DataSet.Tables["OutSheetDetail"].Rows[0];
				Assert.Equal(new object[] { "B2409", new DateTime(2027, 9, 30), "YB2001" }, new[] { line["BatNo"], line["ExpiryDate"], line["MedID"] });
				// Each of the next three codes is refused with one message (no remaining stock, no
				// batch number, no expiry date) and adds no line.
				Till.Type(pos, "2003");
				Till.Type(pos, "2004");
				Till.Type(pos, "2005");
				Assert.Equal(new[]
				{
					"在中心药房中， 编号为：2003批号为：F2311的药品，库存数量为：0  已开票数量为：0  剩余数量为：0",
					"药品2004 : 板蓝根颗粒 批号不存在，不能销售",
					"药品2005 : 藿香正气水 有效期不存在，不能销售"
				}, dialogs.Messages);
				Assert.Equal(1, pos.DataSet.Tables["OutSheetDetail"].Rows.Count);
				string sheetID = (string)pos.DataSet.Tables["OutSheet"].Rows[0]["SheetID"];
				PayCash(dialogs, "20");
				Till.Key(pos, Keys.F11);
				Assert.Equal(true, Db("Select IsAcc From OutSheet Where SheetID = '" + sheetID + "'"));
				Assert.Equal("B2409", Db("Select BatNo From OutSheetDetail Where SheetID = '" + sheetID + "'"));
				// The one unit sold came off B2409 only: 59 remain there, 40 on B2406, and the
				// storehouse total is 59 + 40 = 99.
				Assert.Equal(59m, Db("Select BalQuantity From StorehouseBatNoBalance Where ProductID = '2001' And BatNo = 'B2409'"));
				Assert.Equal(40m, Db("Select BalQuantity From StorehouseBatNoBalance Where ProductID = '2001' And BatNo = 'B2406'"));
				Assert.Equal(99m, Db("Select BalQuantity From StorehouseBalance Where ProductID = '2001'"));
			}
		}

		[Fact]
		public void A_prescription_priced_in_the_pricing_window_is_saved_and_loaded_again_by_number()
		{
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Open(dialogs, true))
			{
				// Only the question starting with this text, shown on Ctrl+D below, is answered
				// No; every other box gets the default Yes or OK.
				dialogs.Answer = text => text.StartsWith("删除单据的同时") ? DialogResult.No : DialogResult.None;
				Till.Key(pos, Keys.F1);
				string sheetID = (string)pos.DataSet.Tables["RecipeSheet"].Rows[0]["SheetID"];
				// The Name box is searched among the children of the form's controls and picked by
				// its data binding to the Name column.
				pos.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).OfType<TextBox>()
					.Single(b => b.DataBindings.Count > 0 && b.DataBindings[0].BindingMemberInfo.BindingField == "Name").Text = "赵六";
				Enter(pos.TProductCode, "3001");
				Till.Type(pos, "10", Keys.F2);
				Enter(pos.TProductCode, "3002");
				Till.Type(pos, "15", Keys.F2);
				// Typing 300 lists several matches; two Down presses and Enter put 3003 on the
				// third line.
				Enter(pos.TProductCode, "300");
				Till.Key(pos, Keys.Down);
				Till.Key(pos, Keys.Down);
				Press(pos.TProductCode);
				Assert.Equal("3003", pos.DataSet.Tables["RecipeSheetDetail"].Rows[2]["ProductID"]);
				Till.Key(pos, Keys.F6);
				// F6, then 3 doses and a fee of 1; after F9, code 002 is entered, and Ctrl+S saves
				// with no message.
				Enter(pos.TParentQuantity, "3");
				Enter(pos.TParentFee, "1");
				Till.Key(pos, Keys.F9);
				Enter(pos.TProductCode, "002");
				Till.Key(pos, Keys.Control | Keys.S);
				Assert.Empty(dialogs.Messages);
				// The weights give 10 + 15 = 25 per dose and 25 × 3 = 75 in all. The price of 5.25
				// per dose times 3 doses gives 15.75. PayQuantity is still 0, since nothing has
				// been sold yet.
				Assert.Equal(new object[] { "赵六", "王医生", 3m, 0m, 1m, 5.25m, 15.75m, 25m, 75m },
					new[] { "Name", "Doctor", "Quantity", "PayQuantity", "Fee", "Price", "Amount", "Weight", "SumWeight" }
						.Select(c => Db("Select " + c + " From RecipeSheet Where SheetID = '" + sheetID + "'")).ToArray());
				// Only two detail lines are saved; the 3003 line added above is not among them.
				Assert.Equal(2, Db("Select Count(*) From RecipeSheetDetail Where SheetID = '" + sheetID + "'"));

				// Ctrl+D clears the form. The sheet is still in the database, since Ctrl+F with
				// its number loads the sheet, its lines and the dose box again.
				Till.Key(pos, Keys.Control | Keys.D);
				Assert.Equal(0, pos.DataSet.Tables["RecipeSheet"].Rows.Count);
				Till.Type(pos, sheetID, Keys.Control | Keys.F);
				DataRow sheet = pos.DataSet.Tables["RecipeSheet"].Rows[0];
				Assert.Equal(new object[] { sheetID, 3m, 1m, 15.75m }, new[] { sheet["SheetID"], sheet["Quantity"], sheet["Fee"], sheet["Amount"] });
				Assert.Equal(new object[] { "3001", 10m, "3002", 15m },
					pos.DataSet.Tables["RecipeSheetDetail"].Rows.Cast<DataRow>().SelectMany(r => new[] { r["ProductID"], r["Weight"] }).ToArray());
				Assert.Equal("3", pos.TParentQuantity.Text);
			}
		}

		[Fact]
		public void A_prescription_is_sold_at_the_till_with_its_lines_and_fee_and_posted()
		{
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Open(dialogs))
			{
				// Ctrl+E with the prescription number loads YD202512010001 into the till with its
				// 3 doses.
				Till.Type(pos, "202512010001", Keys.Control | Keys.E);
				DataRow sheet = pos.DataSet.Tables["OutSheet"].Rows[0];
				Assert.Equal(new object[] { true, "YD202512010001", 3, 3m, 15.75m },
					new[] { sheet["IsRecipe"], sheet["RecipeSheetID"], sheet["RecipeQuantity"], sheet["Fee"], sheet["PTAmount"] });
				// Each line quantity is the weight times 3 doses (10 × 3 = 30, 15 × 3 = 45). The
				// line amounts 6 + 6.75 = 12.75, plus the fee of 3, give the 15.75 total.
				Assert.Equal(new object[] { "3001", "D2401", 30m, 6m, "3002", "D2402", 45m, 6.75m },
					pos.DataSet.Tables["OutSheetDetail"].Rows.Cast<DataRow>()
						.SelectMany(r => new[] { r["ProductID"], r["BatNo"], r["Quantity"], r["PTAmount"] }).ToArray());
				string sheetID = (string)sheet["SheetID"];
				PayCash(dialogs, "20");
				Till.Key(pos, Keys.F11);
				Assert.Contains("销售单: " + sheetID + " 保存成功，金额: 15.75，共 1 张单据", dialogs.Messages);
				Assert.Equal(new object[] { true, true, "YD202512010001", 3m, 3m, 15.75m },
					new[] { "IsAcc", "IsRecipe", "RecipeSheetID", "RecipeQuantity", "Fee", "PTAmount" }
						.Select(c => Db("Select " + c + " From OutSheet Where SheetID = '" + sheetID + "'")).ToArray());
				// Posting took the 30 units from batch D2401, and the prescription now records 3
				// doses paid.
				Assert.Equal(4970m, Db("Select BalQuantity From StorehouseBatNoBalance Where ProductID = '3001' And BatNo = 'D2401'"));
				Assert.Equal(3m, Db("Select PayQuantity From RecipeSheet Where SheetID = 'YD202512010001'"));
			}
		}

		[Fact]
		public void More_doses_than_the_prescription_has_left_are_refused()
		{
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Open(dialogs))
			{
				Till.Type(pos, "202512010001", Keys.Control | Keys.E);
				DataTable lines = pos.DataSet.Tables["OutSheetDetail"];
				// 5 doses exceed the 3 left, so the message appears and the doses and line
				// quantities stay at 3, 30 and 45.
				Till.Type(pos, "5", Keys.F2);
				Assert.Equal(new[] { "方数应小于处方单的剩余方数" }, dialogs.Messages);
				Assert.Equal(new object[] { 3, 30m, 45m }, new[] { pos.DataSet.Tables["OutSheet"].Rows[0]["RecipeQuantity"], lines.Rows[0]["Quantity"], lines.Rows[1]["Quantity"] });
				// 2 doses pass with no new message and rescale the lines to 10 × 2 = 20 and 15 × 2
				// = 30.
				Till.Type(pos, "2", Keys.F2);
				Assert.Single(dialogs.Messages);
				Assert.Equal(new object[] { 2, 20m, 30m }, new[] { pos.DataSet.Tables["OutSheet"].Rows[0]["RecipeQuantity"], lines.Rows[0]["Quantity"], lines.Rows[1]["Quantity"] });
			}
		}

		[Fact]
		public void With_a_card_the_Save_dialog_splits_and_settles_the_insured_sale_and_without_one_it_takes_cash()
		{
			// With SiCard.ini present, the handler below reads the Save dialog's private balance,
			// cardPay and cashDue fields before paying 10 in cash.
			File.WriteAllText(Path.Combine(Till.Dir, "SiCard.ini"), Card);
			using (Dialogs dialogs = new Dialogs())
			using (Business.BusinessPOS.POS pos = Open(dialogs))
			{
				Till.Key(pos, Keys.F1);
				Till.Type(pos, "2001");
				Till.Key(pos.TProductCode, Keys.Return);
				Till.Type(pos, "2002");
				Till.Type(pos, "2", Keys.F2);
				string sheetID = (string)pos.DataSet.Tables["OutSheet"].Rows[0]["SheetID"];
				decimal[] split = null;
				dialogs.On<Save>(form =>
				{
					split = new[] { "balance", "cardPay", "cashDue" }.Select(f => (decimal)Dialogs.Field(form, f)).ToArray();
					((TextBox)Dialogs.Field(form, "textCash")).Text = "10";
					Dialogs.Call(form, "OK_Click", form, EventArgs.Empty);
				});
				Till.Key(pos, Keys.F11);
				// The split is 15 on the card and 9 in cash, from a balance of 100. The remaining
				// 100 − 15 = 85 is written to OutSheet and to the card file.
				Assert.Equal(new[] { 100m, 15m, 9m }, split);
				Assert.Equal(new object[] { true, "YB0001", 15m, 9m, 85m },
					new[] { "IsAcc", "MedICCardNO", "MedICCardPay", "MedCashPay", "MedAccRemain" }
						.Select(c => Db("Select " + c + " From OutSheet Where SheetID = '" + sheetID + "'")).ToArray());
				Assert.Contains("Balance=85.00", File.ReadAllText(Path.Combine(Till.Dir, "SiCard.ini")));

				// Without the card file, the next sale is typed straight onto the sheet the
				// checkout opened; it is a plain cash sale, and its card columns stay NULL.
				File.Delete(Path.Combine(Till.Dir, "SiCard.ini"));
				Till.Type(pos, "2001");
				Till.Key(pos.TProductCode, Keys.Return);
				sheetID = (string)pos.DataSet.Tables["OutSheet"].Rows[0]["SheetID"];
				PayCash(dialogs, "15");
				Till.Key(pos, Keys.F11);
				Assert.Equal(new object[] { true, DBNull.Value, DBNull.Value },
					new[] { "IsAcc", "MedICCardNO", "MedICCardPay" }
						.Select(c => Db("Select " + c + " From OutSheet Where SheetID = '" + sheetID + "'")).ToArray());
			}
		}

		[Fact]
		public void The_insurer_wrappers_answer_from_the_item_list_and_the_held_and_settled_trades()
		{
			File.WriteAllText(Path.Combine(Till.Dir, "SiCard.ini"), Card);
			string apply, recipe, mes, orgCode, orgName, bank, account, stater, date;
			double own, amount, card, cash;
			int times;
			// Init comes first; the wrappers then answer from the card file's Item lines and from
			// the trade inserted below.
			Medicare.Init();
			Assert.Equal(0, Medicare._GetApplyFlag("YB3001", 0, out apply, out recipe));
			Assert.Equal(new[] { "1", "1" }, new[] { apply, recipe });
			// A code that is not in the item list returns 1.
			Assert.Equal(1, Medicare._GetApplyFlag("YB0000", 0, out apply, out recipe));
			Assert.Equal(0, Medicare._FetchMedicineMes("1", "DG", out mes));
			Assert.Equal("当归", mes);
			Assert.Equal(0, Medicare._InsertMedicineItem("T0001", "1", "YB2001", "感冒清热颗粒", "1", 15, 4, "盒", 60, "颗粒剂", "张三", ""));
			Assert.Equal(0, Medicare._InsertMedicineItem("T0001", "2", "YB9009", "自费药", "3", 8, 1, "盒", 8, "片剂", "张三", ""));
			// Trade T0001 holds 15 × 4 = 60 and 8 × 1 = 8, which make 68. Pre-settling reports 60
			// on the card and 8 in cash, and also 8 as the own part.
			Assert.Equal(0, Medicare._PreSettle("T0001", 0, "", out own, out amount, out card, out cash));
			Assert.Equal(new[] { 8d, 68d, 60d, 8d }, new[] { own, amount, card, cash });
			Assert.Equal(0, Medicare._Settle("T0001", 0, "T0001", "", "张三", out own, out amount, out card, out cash));
			// Once the trade is settled, pre-settling it again returns 2.
			Assert.Equal(2, Medicare._PreSettle("T0001", 0, "", out own, out amount, out card, out cash));
			// The statistics for the current month count the one settled trade with its 68, 60 and
			// 8.
			Assert.Equal(0, Medicare._MonthCostStat(0, DateTime.Now.ToString("yyyyMM"), "张三", out orgCode, out orgName, out bank, out account,
				out times, out amount, out card, out cash, out stater, out date));
			Assert.Equal(new object[] { "示例药店", 1, 68d, 60d, 8d, "张三" }, new object[] { orgName, times, amount, card, cash, stater });
		}
	}
}
