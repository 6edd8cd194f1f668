using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Business.BusinessPOS
{
	/// <summary>
	/// 收款：应收金额、实收现金与找零；确定时把实收金额记入单据并结账（OperateSaveSheet），Esc 取消
	/// </summary>
	public class Save : Form
	{
		private readonly POS pos;
		private readonly decimal amount;
		private readonly TextBox textCash = new TextBox();
		private readonly Label labelChange = new Label();

		public Save(POS pos, string amountText)
		{
			this.pos = pos;
			decimal.TryParse(amountText, out amount);
			Text = "收款";
			Font = new Font("宋体", 12F);
			ClientSize = new Size(330, 170);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = false;
			MinimizeBox = false;
			AddLabel("应收金额：", 20, 20);
			AddLabel(amount.ToString("0.00"), 130, 20).ForeColor = Color.Red;
			AddLabel("实收现金：", 20, 55);
			textCash.SetBounds(130, 50, 170, 26);
			textCash.TextChanged += (s, e) => ShowChange();
			Controls.Add(textCash);
			AddLabel("找    零：", 20, 90);
			labelChange.SetBounds(130, 90, 170, 24);
			Controls.Add(labelChange);
			Button ok = new Button { Text = "确定(Enter)" };
			ok.SetBounds(60, 125, 110, 32);
			ok.Click += OK_Click;
			Button cancel = new Button { Text = "取消(Esc)", DialogResult = DialogResult.Cancel };
			cancel.SetBounds(190, 125, 110, 32);
			Controls.AddRange(new Control[] { ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
			textCash.Text = amount.ToString("0.00");
			textCash.SelectAll();
		}

		private Label AddLabel(string text, int x, int y)
		{
			Label label = new Label { Text = text };
			label.SetBounds(x, y, 110, 24);
			Controls.Add(label);
			return label;
		}

		private void ShowChange()
		{
			decimal cash;
			labelChange.Text = decimal.TryParse(textCash.Text, out cash) ? (cash - amount).ToString("0.00") : "";
		}

		private void OK_Click(object sender, EventArgs e)
		{
			decimal cash;
			if (!decimal.TryParse(textCash.Text, out cash) || cash < amount)
			{
				MessageBox.Show("实收金额不足或输入错误", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				textCash.Focus();
				return;
			}
			pos.DataSet.Tables[pos.MainTableName].Rows[0]["RealAmount"] = cash;
			DialogResult = DialogResult.OK;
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
