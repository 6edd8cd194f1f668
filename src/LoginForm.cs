/*
 * A modal Windows Forms dialog that signs a POS operator in against the Users table of the chosen
 * database. When the DisplayID POS option is true, it also opens or resumes a shift row in PosLog,
 * then closes with OK. The constructor first probes the database. Enter on the code box moves to
 * the password box, and Enter anywhere else runs Save. Save calls Login, which fills ds and
 * exposes the matching rows through dv. Save then copies dv[0] into the static User fields, reads
 * the domain name, blocks operators whose shift is still open on another computer, and gets a run
 * ID from GetNewRunID.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.DirectoryServices;
using System.Net;
using System.IO;
using Business.Sys;
using Business.Sheets;
using C1.Win.C1TrueDBGrid;
using Microsoft.Win32;

namespace Business.BusinessPOS
{
	public class LoginForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox txbPwd;
		/// <summary>
		/// Index of the first row whose password matched; -1 means none. Login puts it back to -1
		/// after a success so the next attempt starts clean.
		/// </summary>
		private int intLogin=-1;
		/// <summary>
		/// Static, so the result of the last Login call is visible to any code that reads
		/// LoginForm.bolPd.
		/// </summary>
		public static bool bolPd=false;
		private string strName;
		private System.Data.DataView dv;
		/// <summary>
		/// Default database name, replaced in the constructor by any non-empty name passed in.
		/// </summary>
		private string DataBaseName="Business";
		private System.Data.DataSet ds = new System.Data.DataSet();
		private XmlForm.DataAccessProxy.DataAccess da = new XmlForm.DataAccessProxy.DataAccess();
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public LoginForm(string strDataBaseName)
		{
			//
			// Required for Windows Form Designer support
			//

			if (strDataBaseName !=null && strDataBaseName !="")  DataBaseName = strDataBaseName;
			InitializeComponent();

			//
			//检查账套的连接；用户与口令在登录时按输入的代码和口令到数据库中查找（Login）
			//
			ds.Reset();
			try
			{
				// "top 0" returns no rows, only the table shape, so this call just proves the
				// database can be reached. On failure the message is shown and DialogResult is set
				// to Cancel.
				ds.Merge(da.GetUsersDataSet (DataBaseName,"select top 0 * from Users Where IsPos = 1 "));
			}
			catch(System.Net.Sockets.SocketException ex1)
			{
				MessageBox.Show(ex1.Message);
				this.DialogResult = DialogResult.Cancel;
			}
			catch(System.Data.SqlClient.SqlException ex2)
			{
				MessageBox.Show(ex2.Message);
				this.DialogResult = DialogResult.Cancel;
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
				this.DialogResult = DialogResult.Cancel;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.txbPwd = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// txbPwd
			// 
			this.txbPwd.BackColor = System.Drawing.SystemColors.Window;
			this.txbPwd.Font = new System.Drawing.Font("宋体", 9F);
			this.txbPwd.ForeColor = System.Drawing.SystemColors.WindowText;
			this.txbPwd.Location = new System.Drawing.Point(147, 118);
			this.txbPwd.MaxLength = 30;
			this.txbPwd.Name = "txbPwd";
			this.txbPwd.PasswordChar = '*';
			this.txbPwd.Size = new System.Drawing.Size(189, 21);
			this.txbPwd.TabIndex = 2;
			this.txbPwd.Text = "";
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.SystemColors.Control;
			this.label1.Font = new System.Drawing.Font("宋体", 9F);
			this.label1.ForeColor = System.Drawing.SystemColors.WindowText;
			this.label1.Location = new System.Drawing.Point(44, 119);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(86, 21);
			this.label1.TabIndex = 21;
			this.label1.Text = "口  \u3000令：";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.SystemColors.Control;
			this.label2.Font = new System.Drawing.Font("宋体", 9F);
			this.label2.ForeColor = System.Drawing.SystemColors.WindowText;
			this.label2.Location = new System.Drawing.Point(44, 89);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(86, 21);
			this.label2.TabIndex = 20;
			this.label2.Text = "操 作 员：";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBox1
			// 
			this.textBox1.BackColor = System.Drawing.SystemColors.Window;
			this.textBox1.Font = new System.Drawing.Font("宋体", 9F);
			this.textBox1.ForeColor = System.Drawing.SystemColors.WindowText;
			this.textBox1.ImeMode = System.Windows.Forms.ImeMode.Disable;
			this.textBox1.Location = new System.Drawing.Point(147, 88);
			this.textBox1.MaxLength = 30;
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(189, 21);
			this.textBox1.TabIndex = 1;
			this.textBox1.Text = "";
			// 
			// label4
			// 
			this.label4.BackColor = System.Drawing.SystemColors.Control;
			this.label4.Font = new System.Drawing.Font("楷体_GB2312", 13F, System.Drawing.FontStyle.Bold);
			this.label4.ForeColor = System.Drawing.SystemColors.WindowText;
			this.label4.Location = new System.Drawing.Point(2, 8);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(393, 24);
			this.label4.TabIndex = 24;
			this.label4.Text = "商务之星.NET--前台收款";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label5
			// 
			this.label5.BackColor = System.Drawing.SystemColors.Control;
			this.label5.Font = new System.Drawing.Font("楷体_GB2312", 13F, System.Drawing.FontStyle.Bold);
			this.label5.ForeColor = System.Drawing.SystemColors.WindowText;
			this.label5.Location = new System.Drawing.Point(2, 38);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(393, 24);
			this.label5.TabIndex = 25;
			this.label5.Text = "--系统登录--";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// LoginForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(402, 169);
			this.ControlBox = false;
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.txbPwd);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.ImeMode = System.Windows.Forms.ImeMode.Disable;
			this.KeyPreview = true;
			this.Name = "LoginForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "操作员注册";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.LoginForm_KeyDown);
			this.ResumeLayout(false);

		}
		
		#endregion
		
		private static string SqlEscape(string strValue)
		{
			// A null value becomes an empty string, so the surrounding SQL literal becomes ''.
			if(strValue == null) return "";
			// Doubles each single quote so the value stays inside a single-quoted SQL literal,
			// e.g. O'Neil becomes O''Neil.
			return strValue.Replace("'","''");
		}
		
		private void Save()
		{
			
			bool loggedIn = false;
			try
			{
				// On bad credentials Login shows its own message and returns false, and the dialog
				// stays open for another try.
				loggedIn=Login();
			}
			catch(System.Net.Sockets.SocketException ex1)
			{
				MessageBox.Show(ex1.Message);
				this.DialogResult = DialogResult.OK;
				return;
			}
			catch(System.Data.SqlClient.SqlException ex2)
			{
				MessageBox.Show(ex2.Message);
				this.DialogResult = DialogResult.OK;
				return;
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
				this.DialogResult = DialogResult.OK;
				return;
			}
			if(loggedIn==false)return;

			String host;
			host=System.Net.Dns.GetHostName();
			IPHostEntry ipHostEntry;
			ipHostEntry = System.Net.Dns.GetHostByName(host);
			IPAddress[] addArr = ipHostEntry.AddressList;
			
			// Login sets dv to the rows filtered by the entered code, so row 0 is the signed-in
			// operator.
			User.Id = dv[0]["UserID"].ToString();
			User.HostName = host;
			User.Code = dv[0]["Code"].ToString().Trim() ;
			User.Name = dv[0]["Name"].ToString().Trim() ;		
			User.IsSys = Convert.ToBoolean(dv[0]["IsSys"]);
			User.IsPos = Convert.ToBoolean(dv[0]["IsPos"]);
			// Only the first address of the host is recorded.
			User.IPAddress = addArr[0].ToString();

			try
			{
				XmlForm.DataAccessProxy.User U = new XmlForm.DataAccessProxy.User ();				
				User.DataBaseName = this.DataBaseName;
				User.DataBaseRemark = U.GetDatabaseRemark(this.DataBaseName);

				// A null result means no domain name could be read, so the login is cancelled.
				object objDomainName = da.GetDBFieldValue(this.DataBaseName,"select top 1 DomainName from Version");
				if(objDomainName == null)
				{
					MessageBox.Show("取域名错误，系统登录失败");
					this.DialogResult = DialogResult.Cancel;
					return;
				}
				Domain.Name = objDomainName.ToString();

				// 检查是否在其他前台已登录
				if(POSOption.GetPOSOptionBool(POS.OptionDS, "DisplayID", true))
				{
					//
					//检查是否在其它前台已登录
					//
					object objOtherComputer = da.GetDBFieldValue(this.DataBaseName,"select Count(*) from PosLog Where Computer <> '" + SqlEscape(User.HostName) + "' And IsSum = 0 And UserCode = '" + SqlEscape(User.Code) + "'");
					// Counts open shifts (IsSum = 0) for this operator on any other computer. A
					// nonzero count blocks the login, and the second query fetches a computer name
					// to show in the message.
					if(Convert.ToInt32(objOtherComputer) !=0)
					{
						objOtherComputer = da.GetDBFieldValue(this.DataBaseName,"select Computer from PosLog Where Computer <> '" + SqlEscape(User.HostName) + "' And IsSum = 0 And UserCode = '" + SqlEscape(User.Code) + "'");

						
						MessageBox.Show("您在前台：" + objOtherComputer.ToString() + "的班次还没有交接，请先进行交接班操作，然后登录");
						return;
					}
					else
					{
						// Run ID prefix made of domain name, date as yyyyMMdd, "-", host name,
						// "-". GetNewRunID appends a sequence number to it.
						string strMainCode = objDomainName.ToString() + User.DDate.ToString("yyyyMMdd") + "-" + User.HostName + "-";
						string strNewCode = this.GetNewRunID(strMainCode,this.DataBaseName);
						if(strNewCode == null || strNewCode == "") 
						{
							MessageBox.Show("取班次编号错误，系统登录失败");
							this.DialogResult = DialogResult.Cancel;
							return;
						}
						User.RunID = strNewCode;

						//
						//增加班次数据
						//
						object objLastUser = da.GetDBFieldValue(this.DataBaseName,"Select UserCode From PosLog Where RunID = '" + SqlEscape(strNewCode) + "'");
						// Null means no PosLog row has this run ID yet, so a new shift row is
						// inserted. Otherwise the open shift is resumed, but only by the operator
						// who owns it.
						if(objLastUser == null)
						{
							// The latest run ID on this computer, ordered by Sequence, is used to
							// carry its ResAmount forward as the new shift's PrevAmount. When
							// there is none, PrevAmount is 0.
							string strSQL = "Select top 1 RunID From PosLog Where Computer = '" + SqlEscape(User.HostName) + "' Order By Sequence DESC ";
							object objLastRunID = da.GetDBFieldValue(this.DataBaseName,strSQL);

							string strInsert = "";
							if(objLastRunID == null || objLastRunID.GetType() == typeof(System.DBNull))
							{
								strInsert = "INSERT INTO PosLog(DomainName,Computer,RunID,IsSum,UserCode,UserName,PrevAmount)"
									+ "VALUES('" + SqlEscape(objDomainName.ToString()) + "', '" + SqlEscape(User.HostName) + "', '"
									+ SqlEscape(strNewCode) + "','0','"
									+ SqlEscape(User.Code) + "','" + SqlEscape(User.Name) + "',0)";
							}
							else
							{
								//取上一班次的剩余现金
								object objPrevAmount = da.GetDBFieldValue(this.DataBaseName,"Select ResAmount From PosLog Where RunID = '" + SqlEscape(objLastRunID.ToString()) + "'");
								// The previous amount is written unquoted, as a number.
								strInsert = "INSERT INTO PosLog(DomainName,Computer,RunID,IsSum,UserCode,UserName,PrevAmount)"
									+ "VALUES('" + SqlEscape(objDomainName.ToString()) + "', '" + SqlEscape(User.HostName) + "', '"
									+ SqlEscape(strNewCode) + "','0','"
									+ SqlEscape(User.Code) + "','" + SqlEscape(User.Name) + "'," + objPrevAmount.ToString() + ")";
							}
							//
							//插入班次记录
							//
							if(!da.ExecSQL(this.DataBaseName,strInsert)) 
							{
								MessageBox.Show("系统登录失败");
								this.DialogResult = DialogResult.Cancel;
								return;
							}
						}
						else if(textBox1.Text.Trim() != objLastUser.ToString())
						{
							MessageBox.Show("您没有该班次的操作权限，请上一班操作员进行交接班操作，然后登录");
							return;
						}

					}
				}

				// Runs only after every check above has passed. Any exception in this block shows
				// its message and leaves the dialog open.
				U.ServerLogin(User.Id, 
					              User.Code, 
					              User.Name, 
					              User.HostName, 
					              User.IPAddress, 
					              this.DataBaseName,
					              false);
			}
			catch(System.Exception ex)
			{
				MessageBox.Show(ex.Message);
				return;
			}
			
			// The dialog closes with OK only when all the steps above succeeded.
			this.DialogResult = DialogResult.OK;
		}

		public string GetNewRunID(string MainCode,string dataBaseName)
		{
			// Empty or null arguments give an empty string, which Save treats as a failure.
			if(MainCode == null || MainCode == "" || dataBaseName == null || dataBaseName == "") return "";
			//
			//该机器已有未交接的班次时，提示重登录使用以前的班次编号
			//
			string strSQL = "Select Count(*) From PosLog Where Computer = '" + SqlEscape(User.HostName) + "' And IsSum = 0";
			object objResult = da.GetDBFieldValue(dataBaseName,strSQL);
			
			// With no open shift on this host, the next number for the prefix is chosen. Otherwise
			// the existing open run ID is returned, so signing in again resumes the unclosed
			// shift.
			if(Convert.ToInt32(objResult) == 0)
			{
				string strMainCode = SqlEscape(MainCode);
				// For each RunID that starts with the prefix, strips the prefix, casts the rest to
				// int and takes the maximum. Example: with prefix "P-" and rows "P-1" and "P-2",
				// the maximum is 2 and the result is "P-3". With no rows, the result is DBNull and
				// "P-1" is returned.
				strSQL = "Select Max(Cast(right(RunID , len(RunID) - len('" + strMainCode + "')) As int)) From PosLog Where Left(RunID,len('" + strMainCode + "')) = '" + strMainCode + "'";
				objResult = da.GetDBFieldValue(dataBaseName,strSQL);
				if(objResult.GetType() == typeof(System.DBNull))
					return MainCode + "1";
				else
					return MainCode + Convert.ToString((int)objResult + 1);
			}
			else
			{
				strSQL = "Select RunID From PosLog Where Computer = '" + SqlEscape(User.HostName) + "' And IsSum = 0"; 
				objResult = da.GetDBFieldValue(dataBaseName,strSQL);
				return objResult.ToString();
			}
			
		}

		
		public bool Login()
		{
			ds.Reset();
			// The parameterized query already matches code and password. IsNull turns a null
			// Password into '', so an empty password box matches a user with no password.
			ds.Merge(da.GetUsersDataSet(DataBaseName, "select * from Users Where IsPos = 1 And Code = @Code And IsNull(Password, '') = @Password", "@Code", textBox1.Text.Trim(), "@Password", txbPwd.Text));
			try
			{
				strName = textBox1.Text.Trim();

				dv = new System.Data.DataView(ds.Tables["Users"]);
				dv.Sort = "Name";
				// Filters the view again to the entered code. The loop then compares passwords
				// exactly and stops at the first match.
				dv.RowFilter = "Code = '" + SqlEscape(textBox1.Text.Trim()) + "'";
				for (int i=0;i<dv.Count ;i++)
					if(dv[i]["Password"].ToString() == txbPwd.Text )
					{
						intLogin = i;
						break;
					}

				if (intLogin != -1) 
				{
					bolPd = true;
					intLogin = -1;
				}
				else
				{
					bolPd = false;
					MessageBox.Show("用户或口令不正确！请重新输入");
					textBox1.Focus();
				}
			}
			catch {}
			// Returns the static flag, which Save uses to decide whether to continue.
			return bolPd;
		}

		private void LoginForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch(e.KeyData)
			{
				case Keys.Return :
					// Enter in the code box requires a non-blank code and then tabs to the
					// password box. Enter with focus anywhere else submits.
					if (textBox1.Focused)
					{
						if (textBox1.Text.Trim() == "")
						{
							MessageBox.Show("请填写操作员代码");
							textBox1.Focus();
							return;
						}				
						SendKeys.Send("{TAB}");

					}
					else
					{				
						Save();
					}
					break;
				case Keys.Escape:
					// Escape cancels the dialog only after the user confirms.
					DialogResult R=MessageBox.Show("您真的要放弃登录商务之星.NET--前台收款吗？","提示",MessageBoxButtons.OKCancel);
					if(R==DialogResult.OK)
						DialogResult = DialogResult.Cancel;
					break ;
			}
			// These checks run for every key after the switch. KeyPreview lets the form see keys
			// before the text boxes, so Down and Up act as Tab and Shift+Tab.
			if (e.KeyCode == Keys.Down) SendKeys.Send("{TAB}");
			if (e.KeyCode == Keys.Up) SendKeys.Send("+{TAB}");
		}


		private void SetSingleDir(string sValueName)
		{
			// Shows a file chooser limited to Business.exe. If a path was chosen, it stores that
			// path under LocalMachine\SOFTWARE\Business with the given value name. Any exception,
			// such as lacking rights to write there, is ignored.
			if(sValueName == "" || sValueName == null)return;
			try
			{
				
				FileBrowser FB = new FileBrowser(OPType.Choice);
				FB.Extension = "Business.exe";
				FB.ExtensionText = "单机版运行文件";
				FB.ShowDialog();
				FB.Dispose();
				if(FileBrowser.FileName == null || FileBrowser.FileName == "" || FileBrowser.FilePath == null || FileBrowser.FilePath == "")
					return;
				string strValue = FileBrowser.FilePath;
				
				RegistryKey regkey = Microsoft.Win32.Registry.LocalMachine 
				   .CreateSubKey("SOFTWARE\\Business");				 
				 regkey.SetValue(sValueName,strValue);
				 regkey.Close();
						
			}
			catch{}
			
		}
		private object GetVersion()
		{
			// OpenOrCreate creates an empty Version.txt in the current directory when it is
			// missing. ReadLine then returns null, and the method falls back to "standard".
			StreamReader SR=new StreamReader(new FileStream("Version.txt",FileMode.OpenOrCreate));	
			object strValue = SR.ReadLine();
			SR.Close();

			if(strValue != null)
			{
				// Returns the first comma-separated field, trimmed, e.g. "pro, x" gives "pro".
				// Split always yields at least one element.
				string[] strRet = strValue.ToString().Split(',');
				if(strRet.Length > 0)
					return strRet[0].Trim();
			}
			return "standard";
		}
	}
}
