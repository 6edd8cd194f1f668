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

		static Till()
		{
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

		/// <summary>A new database, the administrator logged in, and the till window as Program opens it</summary>
		public static Business.BusinessPOS.POS Open(Dialogs dialogs)
		{
			NewDatabase();
			Assert.True(Login(dialogs));
			Business.BusinessPOS.POS pos = new Business.BusinessPOS.POS(null, "OutSheet", User.DataBaseName, "POS.xsd", "POS.xml", new POSBack());
			pos.Show();
			return pos;
		}
	}
}
