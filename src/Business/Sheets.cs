/*
 * Holds two pickers used by forms. FileBrowser is a dialog that takes a path, typed or chosen with
 * OpenFileDialog, and publishes the accepted file's name and directory through static properties.
 * BasicSheet.Open lists customers, storehouses or employees in a grid dialog and writes the chosen
 * IDs and names back into the calling form. It finds the owner's controls by name: tBAccountName
 * picks the account, the ID box marks the current choice, and after OK it writes the '<Table>ID'
 * and '<Table>Name' controls. The connection is closed before the dialog opens, so the grid works
 * on an in-memory DataTable.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using C1.Win.C1TrueDBGrid;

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
		/// <summary>
		/// Static, so the result outlives the dialog and is shared by every instance; the
		/// constructor resets both to null, so a null FileName after the dialog closes means no
		/// file was accepted.
		/// </summary>
		public static string FileName { get; private set; }
		public static string FilePath { get; private set; }
		public string Extension { get; set; }
		/// <summary>
		/// Builds the label from the given text and the current Extension, so Extension must be set
		/// before this; e.g. Extension "data.xml" and value "文件" give "文件（data.xml）：".
		/// </summary>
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
				// Extension serves as both the filter description and the pattern, so the open
				// dialog lists only files matching it.
				using (OpenFileDialog dialog = new OpenFileDialog { Filter = Extension + "|" + Extension })
					if (dialog.ShowDialog() == DialogResult.OK)
						textPath.Text = dialog.FileName;
			};
			Button ok = new Button { Text = "确定" };
			ok.SetBounds(255, 68, 75, 24);
			ok.Click += (s, e) =>
			{
				// A path is accepted only if the file exists and its name without the directory
				// equals Extension, ignoring case; e.g. Extension "Data.xml" accepts
				// "...\data.xml" but rejects "...\data2.xml".
				if (File.Exists(textPath.Text) && string.Equals(Path.GetFileName(textPath.Text), Extension, StringComparison.OrdinalIgnoreCase))
				{
					FileName = Path.GetFileName(textPath.Text);
					// GetFullPath runs first so a relative path typed into the box still yields an
					// absolute directory.
					FilePath = Path.GetDirectoryName(Path.GetFullPath(textPath.Text));
					// Close is called without setting DialogResult, so a modal caller sees Cancel
					// even on success; callers have to test FileName rather than the dialog
					// result.
					Close();
				}
				else
					MessageBox.Show("请选择 " + Extension);
			};
			// Cancel closes the dialog through its DialogResult and leaves FileName and FilePath
			// null.
			Button cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel };
			cancel.SetBounds(335, 68, 75, 24);
			Controls.AddRange(new Control[] { label, textPath, browse, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}
	}

	/// <summary>
	/// 基础档案浏览：在表格中列出客户、仓库或经手人（所在窗体账套框 tBAccountName 的账套，没有时为当前账套），
	/// 确定（Enter）把选中的编号与名称写回所在窗体同名的输入框；仓库可勾选多个，写成 'a','b'
	/// </summary>
	public static class BasicSheet
	{
		public static void Open(string browseName, XmlForm.XForm.XForm owner)
		{
			string table, title;
			switch (browseName)
			{
				case "POSCustomerBrowse":
					table = "Customer";
					title = "选择客户";
					break;
				case "StorehouseBrowse":
					table = "Storehouse";
					title = "选择仓库";
					break;
				case "POSEmployeeBrowse":
					table = "Employee";
					title = "选择经手人";
					break;
				default:
					// Thrown before the try block, so an unknown browse name reaches the caller
					// instead of the message box.
					throw new ArgumentException("没有基础档案浏览 " + browseName);
			}
			// The ID column and owner control are named from the table, e.g. "Storehouse" gives
			// "StorehouseID" and, later, "StorehouseName"; only storehouses allow ticking several
			// rows.
			string idName = table + "ID";
			bool multi = table == "Storehouse";
			try
			{
				// OwnerText returns "" when the owner has no such box, so a missing or blank
				// account box falls back to the logged-in account.
				string account = OwnerText(owner, "tBAccountName").Trim();
				if (account == "")
					account = Business.Sys.User.DataBaseName;
				DataTable dt = new DataTable(table);
				using (DbConnection conn = XmlForm.DataAccessProxy.DataAccess.Open(account))
				{
					DbCommand cmd = conn.CreateCommand();
					// Only the fixed table names from the switch enter this statement; rows come
					// back ordered by ID.
					cmd.CommandText = "Select " + idName + ", Name From " + table + " Order By " + idName;
					using (DbDataReader reader = cmd.ExecuteReader())
						dt.Load(reader);
				}
				string current = OwnerText(owner, idName);
				// ID and Name are locked so that, when AllowUpdate is on for storehouses, the tick
				// column is the only editable one.
				dt.Columns[idName].ReadOnly = true;
				dt.Columns["Name"].ReadOnly = true;
				if (multi)
				{
					//已选的仓库打勾
					dt.Columns.Add("IsSelected", typeof(bool)).SetOrdinal(0);
					// Ticks rows already in the owner's ID box: "'01','03'" loses its quotes to
					// "01,03", is wrapped as ",01,03," and tested for ",03,"; the surrounding
					// commas stop "1" from matching "01".
					foreach (DataRow row in dt.Rows)
						row["IsSelected"] = ("," + current.Replace("'", "") + ",").Contains("," + row[idName] + ",");
				}

				Form form = new Form();
				form.Text = title;
				form.ClientSize = new Size(400, 300);
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MaximizeBox = false;
				form.MinimizeBox = false;
				form.StartPosition = FormStartPosition.CenterParent;
				C1TrueDBGrid tdb = new C1TrueDBGrid();
				tdb.SetBounds(8, 8, 384, 250);
				tdb.RecordSelectors = false;
				tdb.AllowAddNew = false;
				tdb.AllowDelete = false;
				tdb.AllowUpdate = multi;
				form.Controls.Add(tdb);
				tdb.DataSource = dt;
				tdb.Columns[idName].Caption = "编号";
				tdb.Columns["Name"].Caption = "名称";
				// Display column index of the ID column: the tick column is inserted at ordinal 0
				// for storehouses, shifting ID and Name one place right.
				int first = multi ? 1 : 0;
				if (multi)
				{
					tdb.Columns["IsSelected"].Caption = "选择";
					tdb.Splits[0].DisplayColumns[0].Width = 40;
				}
				tdb.Splits[0].DisplayColumns[first].Width = 100;
				tdb.Splits[0].DisplayColumns[first + 1].Width = 220;
				//定位到当前的客户、经手人
				for (int i = 0; i < dt.Rows.Count; i++)
					if (!multi && dt.Rows[i][idName].ToString() == current)
						tdb.Row = i;
				Button ok = new Button { Text = "确定", DialogResult = DialogResult.OK };
				ok.SetBounds(236, 266, 75, 24);
				Button cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel };
				cancel.SetBounds(317, 266, 75, 24);
				form.Controls.AddRange(new Control[] { ok, cancel });
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				// Enter and Escape close the dialog; Space flips the tick of the current row,
				// found by using the grid row as an index into DefaultView. Every other key
				// returns early so it is not marked handled.
				tdb.KeyDown += (s, e) =>
				{
					if (e.KeyCode == Keys.Enter)
						form.DialogResult = DialogResult.OK;
					else if (e.KeyCode == Keys.Escape)
						form.DialogResult = DialogResult.Cancel;
					else if (e.KeyCode == Keys.Space && multi && tdb.Splits[0].Rows.Count > 0)
						dt.DefaultView[tdb.Row]["IsSelected"] = !(bool)dt.DefaultView[tdb.Row]["IsSelected"];
					else
						return;
					e.Handled = true;
				};
				// Nothing is written back when the dialog is cancelled or the list is empty.
				if (form.ShowDialog(owner) != DialogResult.OK || tdb.Splits[0].Rows.Count == 0)
				{
					form.Dispose();
					return;
				}
				// Commits any tick still being edited in the grid, so the Select calls below see
				// it.
				form.BindingContext[dt].EndCurrentEdit();

				// With no row ticked, the current grid row is ticked so at least one value is
				// written.
				if (multi)
				{
					//没有勾选时取当前行
					if (dt.Select("IsSelected = true").Length == 0)
						dt.DefaultView[tdb.Row]["IsSelected"] = true;
					// Builds quoted, comma-joined lists; ticking 01 and 03 gives "'01','03'" once
					// the trailing comma is trimmed, the same format the tick restore above
					// parses.
					string ids = "", names = "";
					foreach (DataRow row in dt.Select("IsSelected = true"))
					{
						ids += "'" + row[idName] + "',";
						names += "'" + row["Name"] + "',";
					}
					SetOwnerText(owner, idName, ids.TrimEnd(','));
					SetOwnerText(owner, table + "Name", names.TrimEnd(','));
				}
				else
				{
					// Single choice takes the displayed cell text of the current grid row.
					SetOwnerText(owner, idName, tdb.Columns[idName].CellText(tdb.Row));
					SetOwnerText(owner, table + "Name", tdb.Columns["Name"].CellText(tdb.Row));
				}
				form.Dispose();
			}
			catch (Exception err)
			{
				// Failures while loading or showing the list are reported in a message box titled
				// after the picker, not rethrown.
				MessageBox.Show(title + "出错--" + err.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private static string OwnerText(Control owner, string name)
		{
			// Searches nested controls too; when several match, only the first is read, while
			// SetOwnerText writes to all of them.
			Control[] found = owner.Controls.Find(name, true);
			return found.Length == 0 ? "" : found[0].Text;
		}

		private static void SetOwnerText(Control owner, string name, string text)
		{
			foreach (Control control in owner.Controls.Find(name, true))
				control.Text = text;
		}
	}
}
