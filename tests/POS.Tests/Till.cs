using System;
using System.IO;
using System.Windows.Forms;
using Business.BusinessPOS;
using Microsoft.Win32;
using Xunit;
using User = Business.Sys.User;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace POS.Tests
{
	/// <summary>
	/// The till as POS.exe runs it, in the test output folder: a registry of its own that records
	/// the install folder, a new sample database, and login through POSInit and LoginForm.
	/// </summary>
	public static class Till
	{
		public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

		/// <summary>Mono's own: sets the command line, whose first item Application.StartupPath reads</summary>
		[System.Runtime.InteropServices.DllImport("__Internal")]
		private static extern int mono_runtime_set_main_args(int argc, string[] argv);

		static Till()
		{
			mono_runtime_set_main_args(1, new[] { Path.Combine(Dir, "POS.exe") });
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Dir, "registry"));
			Environment.CurrentDirectory = Dir;
		}

		public static void Install(bool recorded = true)
		{
			RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Business");
			if (recorded)
				key.SetValue("SingleDir", Dir);
			else
				key.DeleteValue("SingleDir", false);
		}

		public static void NewDatabase()
		{
			if (Directory.Exists(Path.Combine(Dir, "Data")))
				Directory.Delete(Path.Combine(Dir, "Data"), true);
		}

		/// <summary>POSInit.Login with the login dialog answered by code and password</summary>
		public static bool Login(Dialogs dialogs, string code = "admin", string password = "")
		{
			Install();
			dialogs.On<LoginForm>(form =>
			{
				((TextBox)Dialogs.Field(form, "textBox1")).Text = code;
				((TextBox)Dialogs.Field(form, "txbPwd")).Text = password;
				Dialogs.Call(form, "Save");
				if (form.DialogResult == DialogResult.None)
					form.DialogResult = DialogResult.Cancel;
			});
			return new POSInit().Login();
		}

		/// <summary>First column of the first row of a query on the sample account</summary>
		public static object Db(string sql)
		{
			return new XmlForm.DataAccessProxy.DataAccess().GetDBFieldValue("Business", sql);
		}

		/// <summary>A key pressed on a control (the form: its function keys; the code box: Enter, Esc)</summary>
		public static void Key(Control control, Keys key)
		{
			Dialogs.Call(control, "OnKeyDown", new KeyEventArgs(key));
		}

		/// <summary>Text typed into the code box, then a key on it</summary>
		public static void Type(Business.BusinessPOS.POS pos, string text, Keys key = Keys.Return)
		{
			pos.TProductCode.Text = text;
			Dialogs.Call(pos.TProductCode, "OnKeyUp", new KeyEventArgs(Keys.D0));
			if (key == Keys.Return || key == Keys.Escape)
				Key(pos.TProductCode, key);
			else
				Key(pos, key);
		}

		/// <summary>Sets an option of the loaded POSOption.xml, as the options dialog would have saved it</summary>
		public static void Option(string name, object value)
		{
			System.Data.DataTable options = Business.BusinessPOS.POS.OptionDS.Tables["POSOption"];
			System.Data.DataRow[] rows = options.Select("Name = '" + name + "'");
			System.Data.DataRow row = rows.Length > 0 ? rows[0] : options.Rows.Add();
			row["Name"] = name;
			row[value is bool ? "BoolValue" : value is int ? "IntValue" : "StringValue"] = value;
		}

		/// <summary>A new database, the administrator logged in, options (name, value, ...) set, and the till window as Program opens it</summary>
		public static Business.BusinessPOS.POS Open(Dialogs dialogs, params object[] options)
		{
			NewDatabase();
			Assert.True(Login(dialogs));
			for (int i = 0; i + 1 < options.Length; i += 2)
				Option((string)options[i], options[i + 1]);
			Business.BusinessPOS.POS pos = new Business.BusinessPOS.POS(null, "OutSheet", User.DataBaseName, "POS.xsd", "POS.xml", new POSBack());
			pos.Show();
			return pos;
		}
	}
}
