/*
 * Builds a plain-text print of the open sheet from a template with Head, Line and Foot elements.
 * Head and Foot are filled from the first main-table row and Line once per child row, page by
 * page. The text goes to PrintBill.txt and Print.bat is started. PrintCustom puts all child rows
 * on one page, POSPrint groups them by PartID, and the static Report counters carry page numbers
 * across calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace XmlForm.XReport
{
	/// <summary>
	/// 自定义打印：xml\报表名.rpt.xml 是文本模板，Head 与 Foot 取单据主表当前行的列，Line 为子表每行一行；
	/// {列名[,宽度][:格式]}，{Page}/{Pages} 为页号（分张号）与页数。打印内容写入 PrintBill.txt，由 Print.bat 送往打印机
	/// </summary>
	public class Prints
	{
		/// <summary>
		/// Group 2 keeps everything after the name, such as ,8 or :N2, and Fill copies it unchanged
		/// into the composite format item.
		/// </summary>
		private static readonly Regex Field = new Regex(@"\{(\w+)([^}]*)\}");

		/// <summary>子表全部行打印在一张上</summary>
		public void PrintCustom(XmlForm.XForm.XForm form, string reportName)
		{
			XmlForm.XSheet.XSheet sheet = (XmlForm.XSheet.XSheet)form;
			Print(sheet, reportName, new[] { sheet.DataSet.Tables[sheet.MainTableName].ChildRelations[0].ChildTable.Rows.Cast<DataRow>() });
		}

		/// <summary>按子表行的分张号（PartID）每张打印一张</summary>
		public void POSPrint(XmlForm.XForm.XForm form, string reportName)
		{
			XmlForm.XSheet.XSheet sheet = (XmlForm.XSheet.XSheet)form;
			DataTable lines = sheet.DataSet.Tables[sheet.MainTableName].ChildRelations[0].ChildTable;
			// GroupBy keeps the order in which each PartID first appears, so pages print in that
			// order.
			Print(sheet, reportName, lines.Rows.Cast<DataRow>().GroupBy(row => row["PartID"].ToString()).Select(page => page.AsEnumerable()));
		}

		private static void Print(XmlForm.XSheet.XSheet sheet, string reportName, IEnumerable<IEnumerable<DataRow>> pages)
		{
			XmlDocument template = new XmlDocument();
			template.Load(Path.Combine(Application.StartupPath, "xml", reportName + ".rpt.xml"));
			DataRow main = sheet.DataSet.Tables[sheet.MainTableName].Rows[0];
			StringBuilder text = new StringBuilder();
			// {Pages} is the larger of the stored total and the highest PartID among all child
			// rows.
			int pageCount = Report.TotalPageCount;
			foreach (DataRow line in main.Table.ChildRelations[0].ChildTable.Rows)
				pageCount = Math.Max(pageCount, Convert.ToInt32(line["PartID"]));
			foreach (IEnumerable<DataRow> page in pages)
			{
				// The page number is the PartID of the page's first row, in PrintCustom as well; a
				// page with no rows makes First throw.
				int pageNumber = Convert.ToInt32(page.First()["PartID"]);
				text.AppendLine(Fill(template.DocumentElement["Head"].InnerText, main, pageNumber, pageCount));
				foreach (DataRow line in page)
					text.AppendLine(Fill(template.DocumentElement["Line"].InnerText, line, pageNumber, pageCount));
				text.AppendLine(Fill(template.DocumentElement["Foot"].InnerText, main, pageNumber, pageCount));
				// Counts printed pages across calls; nothing here resets it.
				Report.TotalPageCurrent++;
			}
			File.WriteAllText(Path.Combine(Application.StartupPath, "PrintBill.txt"), text.ToString(), Encoding.Default);
			// Waits at most five seconds for the batch file, then returns whether or not it has
			// finished.
			using (Process print = Process.Start(Path.Combine(Application.StartupPath, "Print.bat")))
				print.WaitForExit(5000);
		}

		private static string Fill(string format, DataRow row, int page, int pages)
		{
			List<object> values = new List<object>();
			// Each {Name...} becomes a numbered item. For example "{Qty,6:N2} p{Page}" turns into
			// "{0,6:N2} p{1}" with the values row["Qty"] and the page number. Names that are
			// neither Page, Pages nor a column print as empty text.
			string composite = Field.Replace(format.Trim('\r', '\n'), m =>
			{
				string name = m.Groups[1].Value;
				values.Add(name == "Page" ? page : name == "Pages" ? pages : row.Table.Columns.Contains(name) ? row[name] : "");
				return "{" + (values.Count - 1) + m.Groups[2].Value + "}";
			});
			return string.Format(composite, values.ToArray());
		}
	}

	public static class Report
	{
		public static int TotalPageCurrent { get; set; }
		public static int TotalPageCount { get; set; }
	}
}
