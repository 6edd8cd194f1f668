/*
 * Checkout dialog. It takes the amount due; in the medicine edition it recomputes that amount from
 * the sheet and, when a medical insurance card is read, pre-settles to split it into a card share
 * and a cash share. The cashier enters cash and sees the change. Confirming checks the cash covers
 * the cash share, settles the insurance for real, writes RealAmount and saves the sheet through
 * the POS form. The fields balance, cardPay and cashDue carry the pre-settlement figures from
 * ReadMedicareCard to SettleMedicare and OK_Click.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using User = Business.Sys.User;

namespace Business.BusinessPOS
{
	/// <summary>
	/// 收款：应收金额、实收现金与找零；确定时把实收金额记入单据并结账（OperateSaveSheet），Esc 取消。
	/// 医药版先读医保卡：卡号、姓名、性别、余额，医保药品金额，预结算得出医保卡支付与现金支付；
	/// 确定时向医保中心提交医保药品并结算（InsertMedicareItems），把支付拆分记入单据（SaveMedData）后结账。
	/// 没有医保卡时按现金收款。
	/// </summary>
	public class Save : Form
	{
		private readonly POS pos;
		private readonly decimal amount;
		private readonly bool medicine;
		private readonly TextBox textCash = new TextBox();
		private readonly Label labelChange = new Label();
		private decimal balance;		//卡内余额
		private decimal cardPay;		//医保卡支付
		private decimal cashDue;		//应付现金

		public Save(POS pos, string amountText)
		{
			this.pos = pos;
			// Text that doesn't parse leaves amount at 0.
			decimal.TryParse(amountText, out amount);
			medicine = Business.Sys.Version.DBVerName.ToLower() == "medicine";
			if (medicine)
			{
				//处方销售改过剂数后，合计按明细与调剂费重算
				pos.SumPTAmount();
				amount = Convert.ToDecimal(pos.DataSet.Tables[pos.MainTableName].Rows[0]["PTAmount"]);
			}
			// cashDue falls below the full amount only after a successful pre-settlement in
			// ReadMedicareCard.
			cashDue = amount;
			Text = "收款";
			Font = new Font("宋体", 12F);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = false;
			MinimizeBox = false;
			AddLabel("应收金额：", 20, 20);
			AddLabel(amount.ToString("0.00"), 130, 20).ForeColor = Color.Red;
			// y is the top of the last row drawn: 20 without the medicine block, 55 when no card
			// is read, 230 with card details. Later rows follow from y+30 to y+105, and the window
			// is y+150 tall.
			int y = medicine ? ReadMedicareCard(20) : 20;
			AddLabel("实收现金：", 20, y + 35);
			textCash.SetBounds(130, y + 30, 170, 26);
			textCash.TextChanged += (s, e) => ShowChange();
			Controls.Add(textCash);
			AddLabel("找    零：", 20, y + 70);
			labelChange.SetBounds(130, y + 70, 170, 24);
			Controls.Add(labelChange);
			Button ok = new Button { Text = "确定(Enter)" };
			ok.SetBounds(60, y + 105, 110, 32);
			ok.Click += OK_Click;
			Button cancel = new Button { Text = "取消(Esc)", DialogResult = DialogResult.Cancel };
			cancel.SetBounds(190, y + 105, 110, 32);
			Controls.AddRange(new Control[] { ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
			ClientSize = new Size(330, y + 150);
			// This is set after TextChanged is attached, so the change shows 0.00 at once, and
			// typing replaces the selected text.
			textCash.Text = cashDue.ToString("0.00");
			textCash.SelectAll();
		}

		private Label AddLabel(string text, int x, int y)
		{
			Label label = new Label { Text = text };
			// The caption column (x = 20) is 110 wide; the value column is 190.
			label.SetBounds(x, y, x == 20 ? 110 : 190, 24);
			Controls.Add(label);
			return label;
		}

		/// <summary>医药版：读卡并预结算，在应收金额下列出；返回最后一行的位置</summary>
		private int ReadMedicareCard(int y)
		{
			DataRow sheet = pos.DataSet.Tables[pos.MainTableName].Rows[0];
			string sheetID = sheet["SheetID"].ToString();
			Medicare.Init();
			decimal insured = Convert.ToDecimal(pos.SumICCardAmount());
			if (!pos.HasICCard)
			{
				AddLabel("医保卡：", 20, y + 35);
				AddLabel("未读到医保卡，现金收款", 130, y + 35);
				return y + 35;
			}
			pos.DisplayCardInfo(sheetID, User.Name, "", "MedICCardNO", "MedName", "MedSex", "MedAccRemain");
			balance = Convert.ToDecimal(sheet["MedAccRemain"]);
			double ownPay, total, icCardPay, cashPay;
			// If sending the items fails or pre-settlement returns non-zero, cardPay stays 0 and
			// the whole amount is due in cash. Example: amount 100.00 with a card share of 63.456
			// rounds to 63.46, leaving cashDue at 36.54.
			if (SendMedicareItems(sheetID) && Medicare._PreSettle(sheetID, 0, "", out ownPay, out total, out icCardPay, out cashPay) == 0)
				cardPay = Math.Round(Convert.ToDecimal(icCardPay), 2);
			cashDue = amount - cardPay;
			AddLabel("医保卡号：", 20, y + 35);
			AddLabel(sheet["MedICCardNO"].ToString(), 130, y + 35);
			AddLabel("姓名性别：", 20, y + 70);
			AddLabel(sheet["MedName"] + "  " + sheet["MedSex"], 130, y + 70);
			AddLabel("卡内余额：", 20, y + 105);
			AddLabel(balance.ToString("0.00"), 130, y + 105);
			AddLabel("医保金额：", 20, y + 140);
			AddLabel(insured.ToString("0.00"), 130, y + 140);
			AddLabel("医保支付：", 20, y + 175);
			AddLabel(cardPay.ToString("0.00"), 130, y + 175);
			AddLabel("现金支付：", 20, y + 210);
			AddLabel(cashDue.ToString("0.00"), 130, y + 210).ForeColor = Color.Red;
			return y + 210;
		}

		/// <summary>医保药品（有 MedID 且在医保项目表中）按单号送医保中心，供预结算</summary>
		private bool SendMedicareItems(string sheetID)
		{
			foreach (DataRow line in pos.DataSet.Tables[pos.strChildTableName].Rows)
			{
				string medID = line["MedID"].ToString();
				if (medID == "")
					continue;
				// Quotes in MedID are doubled so the DataTable filter stays well formed.
				DataRow[] items = pos.DataSet.Tables["Medicare"].Select("MedID = '" + medID.Replace("'", "''") + "'");
				if (items.Length == 0)
					continue;
				DataRow item = items[0];
				int ret = Medicare._InsertMedicineItem(sheetID, Value(item["MedFeeClass"], "1"), medID,
					Value(item["MedName"], line["Name"].ToString()), Value(item["MedApplyClass"], "3"),
					Convert.ToDouble(line["TaxPrice"]), Convert.ToDouble(line["Quantity"]), Value(item["MedUnit"], ""),
					Convert.ToDouble(line["PTAmount"]), Value(item["MediType"], line["MediType"].ToString()), User.Name,
					Value(item["MedRecipe"], ""));
				// The first rejected item stops the loop, so pre-settlement is skipped.
				if (ret != 0)
					return false;
			}
			return true;
		}

		private static string Value(object value, string otherwise)
		{
			// A NULL catalogue column falls back to the given default or to the sale line's own
			// value.
			return value == DBNull.Value ? otherwise : value.ToString();
		}

		/// <summary>医药版：向医保中心提交医保药品并结算，把支付拆分记入单据并保存；结算失败时返回 false</summary>
		private bool SettleMedicare(DataRow sheet)
		{
			//预结算送去的药品作废，重新提交并结算
			Medicare.Init();
			if (!pos.InsertMedicareItems())
			{
				MessageBox.Show("医保结算失败，不能收款", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return false;
			}
			if (pos.HasICCard)
			{
				sheet["MedICCardPay"] = cardPay;
				sheet["MedCashPay"] = cashDue;
				// The remaining balance is the card balance minus the card share, e.g. 500.00 −
				// 63.46 = 436.54.
				sheet["MedAccRemain"] = balance - cardPay;
			}
			return pos.SaveMedData();
		}

		private void ShowChange()
		{
			decimal cash;
			// Change is cash minus the cash share, e.g. 50.00 − 36.54 = 13.46; text that doesn't
			// parse blanks it.
			labelChange.Text = decimal.TryParse(textCash.Text, out cash) ? (cash - cashDue).ToString("0.00") : "";
		}

		private void OK_Click(object sender, EventArgs e)
		{
			decimal cash;
			if (!decimal.TryParse(textCash.Text, out cash) || cash < cashDue)
			{
				MessageBox.Show("实收金额不足或输入错误", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				textCash.Focus();
				return;
			}
			DataRow sheet = pos.DataSet.Tables[pos.MainTableName].Rows[0];
			if (medicine && !SettleMedicare(sheet))
				return;
			// RealAmount is the cash tendered plus the card share, e.g. 50.00 + 63.46 = 113.46.
			sheet["RealAmount"] = cash + cardPay;
			DialogResult = DialogResult.OK;
			// Setting DialogResult closes the modal form once the handler returns. Hiding it first
			// keeps it off screen while the sheet saves. A save exception only shows a message,
			// and the result stays OK.
			Hide();
			try
			{
				pos.OperateSaveSheet();
			}
			catch
			{
				MessageBox.Show("销售单据保存出错", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}
	}
}
