/*
 * Shift handover dialog. On opening it reads the current run's carried-over cash and its sales
 * from PosLog, shows them with the cashier, and proposes their sum as the cash handed on.
 * Confirming parses the entered cash, closes the run in PosLog, may print a handover slip through
 * a batch file, and ends the dialog with OK; Esc ends it with Cancel.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using XmlForm.DataAccessProxy;
using User = Business.Sys.User;

namespace Business.BusinessPOS
{
	/// <summary>
	/// 交接班：本班次的上班留存现金与销售金额，输入交下一班的现金；确定时结束班次，按参数打印交班报告
	/// </summary>
	public class PosLogOut : Form
	{
		private readonly DataAccess da = new DataAccess();
		private readonly TextBox textResAmount = new TextBox();
		/// <summary>
		/// Kept from the constructor's reads so the printed slip shows the same figures as the
		/// dialog.
		/// </summary>
		private readonly decimal prevAmount;
		private readonly decimal amount;

		public PosLogOut()
		{
			// Each figure is its own single-value query keyed by RunID; with no matching row
			// GetDBFieldValue returns null, which Convert.ToDecimal turns into 0.
			prevAmount = Convert.ToDecimal(da.GetDBFieldValue(User.DataBaseName, "Select PrevAmount From PosLog Where RunID = @RunID", "@RunID", User.RunID));
			amount = Convert.ToDecimal(da.GetDBFieldValue(User.DataBaseName, "Select Amount From PosLog Where RunID = @RunID", "@RunID", User.RunID));
			Text = "交接班";
			Font = new Font("宋体", 12F);
			ClientSize = new Size(380, 230);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = false;
			MinimizeBox = false;
			// Row i sits at y = 15 + 32*i, so the four rows land at 15, 47, 79 and 111, leaving
			// 143 for the cash entry.
			string[,] lines = { { "班次：", User.RunID }, { "收款员：", User.Name }, { "上班留存：", prevAmount.ToString("0.00") }, { "本班销售：", amount.ToString("0.00") } };
			for (int i = 0; i < lines.GetLength(0); i++)
			{
				Controls.Add(new Label { Text = lines[i, 0], Bounds = new Rectangle(20, 15 + i * 32, 100, 24) });
				Controls.Add(new Label { Text = lines[i, 1], Bounds = new Rectangle(120, 15 + i * 32, 250, 24) });
			}
			Controls.Add(new Label { Text = "交班现金：", Bounds = new Rectangle(20, 143, 100, 24) });
			textResAmount.SetBounds(120, 140, 150, 26);
			// The default is carried-over cash plus sales, e.g. 200.00 + 1350.50 gives 1550.50, so
			// pressing Enter alone accepts the expected total.
			textResAmount.Text = (prevAmount + amount).ToString("0.00");
			Controls.Add(textResAmount);
			Button ok = new Button { Text = "确定(Enter)", Bounds = new Rectangle(100, 185, 120, 32) };
			ok.Click += OK_Click;
			Button cancel = new Button { Text = "取消(Esc)", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(235, 185, 120, 32) };
			Controls.AddRange(new Control[] { ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		private void OK_Click(object sender, EventArgs e)
		{
			decimal resAmount;
			if (!decimal.TryParse(textResAmount.Text, out resAmount))
			{
				MessageBox.Show("请输入正确的交班现金", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			// One statement marks the run summed and stores the cash and logout time; ExecSQL
			// turns any exception into false, which keeps the dialog open.
			if (!da.ExecSQL(User.DataBaseName, "Update PosLog Set IsSum = 1, ResAmount = @ResAmount, LogOutTime = @LogOutTime Where RunID = @RunID",
				"@ResAmount", resAmount, "@LogOutTime", DateTime.Now, "@RunID", User.RunID))
			{
				MessageBox.Show("交接班失败", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			// The run is already closed here; EndReport, true when absent, only decides whether a
			// slip is printed.
			if (POSOption.GetPOSOptionBool(POS.OptionDS, "EndReport", true))
				PrintReport(resAmount);
			DialogResult = DialogResult.OK;
		}

		/// <summary>交班报告经收款打印机打印（PrintBill.txt 与 Print.bat）</summary>
		private void PrintReport(decimal resAmount)
		{
			string path = Path.Combine(Application.StartupPath, "PrintBill.txt");
			File.WriteAllLines(path, new string[] {
				"交班报告", "班次:" + User.RunID, "收款员:" + User.Name, "时间:" + DateTime.Now,
				"上班留存:" + prevAmount.ToString("0.00"), "本班销售:" + amount.ToString("0.00"),
				"交班现金:" + resAmount.ToString("0.00"), "--------------------------------", "", "" }, Encoding.Default);
			// Waits at most five seconds for the batch, so a stuck printer can't hold up the
			// handover.
			using (Process print = Process.Start(Path.Combine(Application.StartupPath, "Print.bat")))
				print.WaitForExit(5000);
		}
	}
}
