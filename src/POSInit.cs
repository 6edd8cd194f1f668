/*
 * Starts the standalone front end. Login uses the product version read from Version.txt to find
 * the install directory in the registry, loads POSOption.xml into POS.OptionDS, and checks that
 * database, storehouse, employee and customer options are set. It then tests the database and
 * administrator, shows the login dialog and marks initialisation done. Any failed step returns
 * false, and failures after the dialog also call Logout. If the directory or option file is
 * missing, SetSingleDir lets the user browse to the executable and stores its folder for the next
 * attempt.
 */
namespace Business.BusinessPOS
{
	using System;
	using XmlForm.DataAccessProxy;
	using Business.Sys;
	using System.IO;
	using System.Data ;
	using Microsoft.Win32;
	using Business.Sheets;
	using System.Runtime.InteropServices ;
	using System.Windows.Forms ;
	using User = Business.Sys.User;

	/// <summary>
	/// POSInit 单机版初始化
	/// </summary>
	public class POSInit
	{
		public POSInit()
		{
		}

		/// <summary>
		/// The field order matches the Win32 SYSTEMTIME layout that SetLocalTime reads by
		/// reference, so reordering the fields would corrupt the call.
		/// </summary>
		public struct SYSTEMTIME_INFO // system time 
		{
			public ushort wYear;
			public ushort wMonth;
			public ushort wDayOfWeek;
			public ushort wDay;
			public ushort wHour;
			public ushort wMinute;
			public ushort wSecond;
			public ushort wMilliseconds;
		}

		[DllImport("kernel32")]
		public static extern void SetLocalTime(ref SYSTEMTIME_INFO stinfo) ;

		public bool  Login()
		{
			try
			{
				XmlForm.DataAccessProxy.User u=new XmlForm.DataAccessProxy.User();
				User.DDate=DateTime.Today;
				User.Date=DateTime.Today.ToString("yyyy-MM-dd");
						
				DataSet ds=new DataSet();

				object objSingledir;
				// Opens HKLM\SOFTWARE\Business read-only. If the key is absent it is created
				// first, which needs write access to HKLM.
				RegistryKey regkey =Registry.LocalMachine.OpenSubKey("SOFTWARE\\Business") ;
				//如果没有key，创建一个
				if(regkey == null)
				{
					Registry.LocalMachine.CreateSubKey("SOFTWARE").Close();
					regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE" , true);
					regkey.CreateSubKey("Business").Close();
					regkey.Close();
					regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Business");
				}
				
				string strVersionName="";
				object version=GetVersion();
				if(version==null)
					version="standard";
				// Maps the version to the registry value name; for example, "Medicine" becomes
				// "MedicineSingleDir", and an unknown or missing version uses "SingleDir".
				switch (version.ToString().Trim().ToLower())
				{
					case "standard":
						strVersionName="SingleDir";
						break;
					case "dress":
						strVersionName="DressSingleDir";
						break;
					case "medicine":
						strVersionName="MedicineSingleDir";
						break;
					case "carservice":
						strVersionName="CarServiceSingleDir";
						break;
					default:
						strVersionName="SingleDir";
						break;
				}
				
				//取正在使用的单机版路径
				objSingledir=regkey.GetValue(strVersionName);
				regkey.Close();
				// Each missing-path case offers SetSingleDir and still returns false, so the
				// stored folder is only used on the next login.
				if(objSingledir!=null)
				{
					string strSingleDir=Convert.ToString(objSingledir);
					if(Directory.Exists(strSingleDir))
					{
						//打开前台参数文件
						if(File.Exists(strSingleDir+@"\POSOption.xml"))
							ds.ReadXml(strSingleDir+@"\POSOption.xml",XmlReadMode.ReadSchema);
						else
						{
							MessageBox.Show("系统没有找到前台参数设置文件，请确认已经安装单机版程序并选择单机版程序路径");
							SetSingleDir(strVersionName);
							return false;
						}
					}
					else
					{
						MessageBox.Show("系统没有找到单机版运行路径，请确认已经安装单机版程序并选择路径");
						SetSingleDir(strVersionName);
						return false;
					}
				}
				else
				{
					MessageBox.Show("系统没有找到单机版运行路径，请确认已经安装单机版程序并选择路径");
					SetSingleDir(strVersionName);
					return false;
				}

				// OptionDS is assigned before the table check, so the loaded options stay on POS
				// even when the check fails.
				POS.OptionDS=ds;
				if (!ds.Tables.Contains("POSOption"))
				{
					MessageBox.Show("取前台参数设置错误", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return false;
				}
				//账套
				DataRow[] rows=POS.OptionDS.Tables["POSOption"].Select("Name = 'DataBaseName'");
				if (rows.Length == 0)
				{
					MessageBox.Show("取前台参数设置错误--没有设置默认POS账套", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return false;
				}
				if (rows[0]["StringValue"] == null || rows[0]["StringValue"].GetType() == typeof(System.DBNull))
				{
					MessageBox.Show("取前台参数设置错误--没有设置默认POS账套", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return false;
				}
				User.DataBaseName = rows[0]["StringValue"].ToString().Trim();
				if (User.DataBaseName == "")
				{
					MessageBox.Show("取前台参数设置错误--没有设置默认POS账套", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return false;
				}
				//仓库
				rows=POS.OptionDS.Tables["POSOption"].Select("Name = 'StorehouseID'");
				if (rows.Length == 0)
					return false;
				if (rows[0]["StringValue"] == null || rows[0]["StringValue"].GetType() == typeof(System.DBNull))
				{
					MessageBox.Show("取前台参数设置错误--没有设置默认仓库", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return false;
				}
				string strStorehouseID=rows[0]["StringValue"].ToString().Trim();
				if (strStorehouseID == "")
				{
					MessageBox.Show("取前台参数设置错误--没有设置默认仓库", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return false;
				}
				//经手人
				rows=POS.OptionDS.Tables["POSOption"].Select("Name = 'EmployeeID'");
				if (rows.Length == 0)
				{
					MessageBox.Show("取前台参数设置错误--没有设置默认经手人", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return false;
				}
				if (rows[0]["StringValue"] == null || rows[0]["StringValue"].GetType() == typeof(System.DBNull))
				{
					MessageBox.Show("取前台参数设置错误--没有设置默认经手人", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return false;
				}
				string strEmployeeID=rows[0]["StringValue"].ToString().Trim();
				if (strEmployeeID == "")
				{
					MessageBox.Show("取前台参数设置错误--没有设置默认经手人", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return false;
				}
				//客户
				rows=POS.OptionDS.Tables["POSOption"].Select("Name = 'CustomerID'");
				if (rows.Length == 0)
				{
					MessageBox.Show("取前台参数设置错误--没有设置默认客户", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return false;
				}
				if (rows[0]["StringValue"] == null || rows[0]["StringValue"].GetType() == typeof(System.DBNull))
				{
					MessageBox.Show("取前台参数设置错误--没有设置默认客户", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return false;
				}
				string strCustomerID=rows[0]["StringValue"].ToString().Trim();
				if (strCustomerID == "")
				{
					MessageBox.Show("取前台参数设置错误--没有设置默认客户", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return false;
				}

				User.DataBaseRemark = "";
				//判断该账套是否存在
				DataAccess dap = new DataAccess();
				// A result below 1 from TestDatabaseConnect is treated as a missing database.
				// DataBaseRemark was blanked just above, so the message shows only the name.
				if (dap.TestDatabaseConnect(User.DataBaseName) < 1)
				{
					MessageBox.Show("账套("+User.DataBaseName+")"+User.DataBaseRemark+"不存在", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return false;
				}
				//检测系统管理员
				Init init = new Init();
				if (!init.CheckSystemAdministrator(User.DataBaseName, ""))
				{
					MessageBox.Show("建立系统管理员错误", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return false;
				}
				//初始化

				LoginForm dlg = new LoginForm(User.DataBaseName);
				dlg.ShowDialog();
				dlg.Dispose();
                // Both the dialog result and LoginForm.bolPd must pass; otherwise Logout is called
                // before returning false.
                if (dlg.DialogResult != DialogResult.OK || ! LoginForm.bolPd)
				{
					Logout();
					return false;
				}

				//设置初始化完成
				if (!init.SetInit(User.DataBaseName,true))
				{
					Logout();
					return false;
				}

				return true; 
			}
			catch (Exception Error)
			{
				MessageBox.Show(Error.Message);
				return false;
			}
		}

		/// <summary>
		/// 返回某个数据表对应的SheetID值
		/// </summary>
		private object GetDBTableID(string DatabaseName, string TableName)
		{
			// A null or blank name returns null without any call, and any exception from the data
			// access layer also gives null.
			if (TableName == null)
				return null;
			TableName = TableName.Trim();
			if (TableName == "")
				return null;

			try
			{
				XmlForm.DataAccessProxy.DataAccess DAP = new XmlForm.DataAccessProxy.DataAccess();
				if (DAP != null)
					return DAP.GetDBTableID(DatabaseName, TableName);
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Stamps LogOutTime on the PosLog row for User.RunID with User.Date, which holds only the
		/// day in yyyy-MM-dd form, and then ends the server session. Any exception returns false,
		/// so a failed update also skips ServerLogout.
		/// </summary>
		public bool Logout()
		{
			try
			{
				XmlForm.DataAccessProxy.DataAccess DAP = new XmlForm.DataAccessProxy.DataAccess();
				DAP.ExecSQL(User.DataBaseName, "Update PosLog Set LogOutTime = '" + User.Date.Replace("'", "''") + "' Where RunID = '" + User.RunID.Replace("'", "''") + "'");

				XmlForm.DataAccessProxy.User U = new XmlForm.DataAccessProxy.User();
				return U.ServerLogout(User.HostName);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Shows the option dialog modally; an error only displays its message.
		/// </summary>
		public void OpenPOSOption()
		{
			try
			{
				POSOption frmPOSOption = new POSOption();
				frmPOSOption.ShowDialog();
				frmPOSOption.Dispose();
			}
			catch(Exception error)
			{
				MessageBox.Show(error.Message);
			}
		}

		#region 取版本名
		private object GetVersion()
		{
			// OpenOrCreate makes an empty Version.txt in the working directory if none exists. An
			// empty file gives a null first line and therefore "standard".
			StreamReader sr=new StreamReader(new FileStream("Version.txt",FileMode.OpenOrCreate)) ;
			object obj=sr.ReadLine() ;
			sr.Close() ;
			if(obj!=null)
			{
				// Only the text before the first comma is used; for example, "medicine,x" gives
				// "medicine".
				string[]arr=obj.ToString().Split(',');
				if(arr.Length>0)
					return arr[0].Trim();
				else
					return "standard";
			}
			else
			return "standard";
		}
		#endregion

		#region 设置运行目录
		/// <summary>
		/// Lets the user pick Business.exe and stores its folder in HKLM\SOFTWARE\Business under
		/// the given value name, which is the value Login reads. Cancelling or picking nothing
		/// leaves the registry unchanged, and any error, such as missing write rights, is
		/// swallowed.
		/// </summary>
		private void SetSingleDir(string sValueName)
		{
			if (sValueName == "" || sValueName == null)
				return;
			try
			{
				FileBrowser fBrowser = new FileBrowser(OPType.Local);
				fBrowser.Extension = "Business.exe";
				fBrowser.ExtensionText = "单机版运行文件";
				fBrowser.ShowDialog();
				fBrowser.Dispose();
				if (FileBrowser.FileName == null ||FileBrowser.FileName == "" || FileBrowser.FilePath == null || FileBrowser.FilePath == "")
					return;
				string strpath=FileBrowser.FilePath;
				RegistryKey regkey =Registry.LocalMachine.OpenSubKey("SOFTWARE\\Business",true) ;	
				regkey.SetValue(sValueName,strpath);
				regkey.Close();
				
			}
			catch
			{
			}
		}
		#endregion
	}
}
