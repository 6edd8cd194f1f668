using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Business.Sheets
{
	public enum OPType
	{
		Local,
		Choice
	}

	/// <summary>
	/// 选择文件：选中的文件名与所在目录放在 FileName、FilePath
	/// </summary>
	public class FileBrowser : Form
	{
		public static string FileName { get; private set; }
		public static string FilePath { get; private set; }
		public string Extension { get; set; }
		public string ExtensionText { set { label.Text = value + "（" + Extension + "）："; } }

		private readonly Label label = new Label();
		private readonly TextBox textPath = new TextBox();

		public FileBrowser(OPType type)
		{
			FileName = null;
			FilePath = null;
			Text = "选择文件";
			ClientSize = new Size(420, 100);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			label.SetBounds(10, 10, 400, 20);
			textPath.SetBounds(10, 35, 320, 22);
			Button browse = new Button { Text = "浏览..." };
			browse.SetBounds(335, 34, 75, 24);
			browse.Click += (s, e) =>
			{
				OpenFileDialog dialog = new OpenFileDialog { Filter = Extension + "|" + Extension };
				if (dialog.ShowDialog() == DialogResult.OK)
					textPath.Text = dialog.FileName;
			};
			Button ok = new Button { Text = "确定" };
			ok.SetBounds(255, 68, 75, 24);
			ok.Click += (s, e) =>
			{
				if (File.Exists(textPath.Text) && string.Equals(Path.GetFileName(textPath.Text), Extension, StringComparison.OrdinalIgnoreCase))
				{
					FileName = Path.GetFileName(textPath.Text);
					FilePath = Path.GetDirectoryName(Path.GetFullPath(textPath.Text));
					Close();
				}
				else
					MessageBox.Show("请选择 " + Extension);
			};
			Button cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel };
			cancel.SetBounds(335, 68, 75, 24);
			Controls.AddRange(new Control[] { label, textPath, browse, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}
	}

	public static class BasicSheet
	{
		public static void Open(string browseName, XmlForm.XForm.XForm owner)
		{
			throw new NotImplementedException("BasicSheet.Open: options dialog issue");
		}
	}
}
