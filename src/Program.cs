/*
 * Entry point: the argument option (any case) opens the POS settings and exits; otherwise it logs
 * in, shows a splash, picks the sheet type from Run.ini, runs the POS form until it closes, then
 * logs out.
 */
using System;
using System.IO;
using System.Windows.Forms;
using User = Business.Sys.User;

namespace Business.BusinessPOS
{
	public static class Program
	{
		/// <summary>
		/// POS.exe 登录后进入前台收款（Run.ini 为 recipesheet 时进入处方划价）；POS.exe option 打开前台参数设置
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			POSInit init = new POSInit();
			if (args.Length > 0 && args[0].ToLower() == "option")
			{
				init.OpenPOSOption();
				return;
			}
			if (!init.Login())
				return;
			POSBack back = new POSBack();
			back.Show();
			back.SetBackText("正在进入前台收款，请稍侯...");
			string ini = Path.Combine(Application.StartupPath, "Run.ini");
			// A missing file or any other text selects OutSheet.
			bool recipe = File.Exists(ini) && File.ReadAllText(ini).Trim().ToLower().StartsWith("recipesheet");
			POS pos = recipe
				? new POS(null, "RecipeSheet", User.DataBaseName, "POS.xsd", "recipesheet.xml", back)
				: new POS(null, "OutSheet", User.DataBaseName, "POS.xsd", "POS.xml", back);
			Application.Run(pos);
			init.Logout();
		}
	}
}
