using System;
using XmlForm.XForm;

namespace XmlForm.XReport
{
	/// <summary>
	/// 自定义打印：xml\报表名.rpt.xml 的文本模板
	/// </summary>
	public class Prints
	{
		public void PrintCustom(XmlForm.XForm.XForm form, string reportName)
		{
			throw new NotImplementedException("Prints.PrintCustom: checkout issue");
		}

		public void POSPrint(XmlForm.XForm.XForm form, string reportName)
		{
			throw new NotImplementedException("Prints.POSPrint: checkout issue");
		}
	}

	public static class Report
	{
		public static int TotalPageCurrent { get; set; }
		public static int TotalPageCount { get; set; }
	}
}
