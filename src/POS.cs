/*
 * A point-of-sale sales sheet form built on XSheet: it creates a new sheet, writes it and its
 * detail rows to OutSheet and OutSheetDetail, and exposes its grids, labels and text boxes through
 * properties. The main constructor reads POS options, may load a print format, picks the sheet
 * name from Run.ini and starts a one-second timer. New clears the main and child tables, asks DAP
 * for a sheet ID and moves the binding to the new row. Save runs UpdateData, checks IsAcc and
 * calls SaveSheet, which writes row 0 of the main table and every child row in one transaction.
 * Save then may adjust PosLog and call POSAcc.
 */
using System;
using System.IO;
using System.Drawing;
using System.Data;
using System.ComponentModel;
using System.Windows.Forms;
using C1.Win.C1TrueDBGrid;
using XmlForm.DataAccessProxy;
using XmlForm.XForm;
using XmlForm.XReport;
using XmlForm.XSheet;
using Business.Sys;
using Business.BusinessPOS;
using User = Business.Sys.User;
using Version = Business.Sys.Version;

namespace Business.BusinessPOS
{
	public partial class POS : XSheet
	{
		/// <summary>
		/// Only builds the designer layout; the timer, print format, child table choice and sheet
		/// name set by the other constructor are left at their field defaults here.
		/// </summary>
		public POS()
		{
			InitializeComponent();
		}

		#region Construct
		public POS(XForm ParentSheet,string SheetName,string DatabaseName,
			string XsdName,string XmlName,Form FormBack):base(ParentSheet,
			SheetName,DatabaseName,XsdName,XmlName)
		{
			components = new System.ComponentModel.Container();
			// The timer is created inside components, so Dispose disposes it with them; ShowTime
			// is called once every 1000 ms.
			timer1 = new System.Windows.Forms.Timer(this.components);
			this.timer1.Enabled=true;
			this.timer1.Interval=1000;
			this.timer1.Tick+=new EventHandler(ShowTime);
			// The print format is loaded only when Print is on and PrintCustom is off, and
			// PrintFormat.txt must then exist under the startup path or StreamReader throws. Each
			// line is joined with a trailing '+', then the whole text is split on '+': lines "A"
			// and "B" give "A+B+", which becomes {"A","B",""}. The array therefore ends with an
			// empty element, and a line that itself contains '+' becomes several elements.
			if(GetPOSOptionBool("Print",false)&&!GetPOSOptionBool("PrintCustom",false))
			{
				StreamReader sr=new StreamReader(Application.StartupPath+"\\PrintFormat.txt",
					System.Text.Encoding.Default);
				string strValue="";
				string strLine;
				while((strLine=sr.ReadLine())!=null)
					strValue=strValue+strLine+"+";
				// sPrintFormat is static, so every POS instance shares it and the last constructor
				// to load it wins.
				POS.sPrintFormat=strValue.Split(new char[]{'+'});			
				sr.Close();
			}
			bAllowRecipe=GetPOSOptionBool("AllowRecipe",false);
			// Only an XML name of recipesheet.xml (trimmed, any case) switches the child table to
			// RecipeSheetDetail; any other name keeps OutSheetDetail.
			if(XmlName.Trim().ToLower()=="recipesheet.xml")
				strChildTableName="RecipeSheetDetail";
			// Pending window messages are processed before the form passed in as FormBack is
			// closed.
			Application.DoEvents();
			FormBack.Close();

			//判断是否按开药程序启动
			if(File.Exists(Application.StartupPath+ "\\Run.ini"))
			{
				// Only the first line of Run.ini is read; if it is "recipesheet" after trimming
				// and lowering, the form runs as a recipe sheet. A missing file or an empty first
				// line leaves bIsRecipeSheet false.
				StreamReader readIni=new StreamReader(Application.StartupPath+ "\\Run.ini",System.Text.Encoding.Default);		
				string StartIni=readIni.ReadLine();
				if(StartIni!=null)
				{
					if(StartIni.Trim().ToLower()=="recipesheet")
						bIsRecipeSheet = true;
				}
				readIni.Close();
			}
			// SheetName must be settled here because New uses it for the Edit permission check and
			// for GetTableName, and IsAcc also branches on bIsRecipeSheet.
			if(bIsRecipeSheet)
				base.SheetName="RecipeSheet";
			else base.SheetName="OutSheet";
		}
		#endregion

		#region Dispose
		/// <summary> 
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// components is null only when the parameterless constructor was used, since only
				// the main constructor creates it.
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Designer generated code
		/// <summary> 
		/// 设计器支持所需的方法 - 不要使用代码编辑器 
		/// 修改此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(648, 445);
			this.FormBorderStyle=System.Windows.Forms.FormBorderStyle .FixedSingle;
			this.ImeMode =System.Windows.Forms.ImeMode .Off ;
			this.MaximizeBox=false;
			this.Name = "POS";
			this.Text = "ralsavia.NET--前台收款";
		}
		#endregion

		#region Option Properties
		[Browsable(false)]
		public bool HasICCard
		{
			get
			{
				return bHasICCard;
			}
			set
			{
				bHasICCard=value;
			}		
		}
		
		/// <summary>
		/// This and the following control properties hand out the form's own control fields; a
		/// setter only replaces the field reference and does not place the new control on the form.
		/// </summary>
		[Browsable(false)]		
		public Label LStorehouse
		{
			get
			{return dlb_Storehouse;}		
			set
			{
				try{dlb_Storehouse=value;}
				catch{;}
			}		
		}

		[Browsable(false)]
		public Label LCustomer
		{
			get
			{return dlb_Customer;}		
			set
			{
				try{dlb_Customer=value;}
				catch{;}
			}		
		}
		[Browsable(false)]
		public Label LLeaguer
		{
			get
			{return dlb_Leaguer;}		
			set
			{
				try{dlb_Leaguer=value;}
				catch{;}
			}		
		}

		[Browsable(false)]
		public Label LEmployee
		{
			get
			{return dlb_Employee;}		
			set
			{
				try{dlb_Employee=value;}
				catch{;}
			}		
		}

		[Browsable(false)]
		public TextBox TProductCode
		{
			get
			{return tBProductCode;}		
			set
			{
				try{tBProductCode=value;}
				catch{;}
			}		
		}

		[Browsable(false)]
		public TextBox TParentQuantity
		{
			get
			{return tBParentQuantity;}		
			set
			{
				try{tBParentQuantity=value;}
				catch{;}
			}		
		}

		[Browsable(false)]
		public TextBox TParentFee
		{
			get
			{return tBParentFee;}		
			set
			{
				try{tBParentFee=value;}
				catch{;}
			}		
		}
		[Browsable(false)]
		public Label LLeaveRecords
		{
			get
			{return dlb_leaveRecords;}		
			set
			{
				try{dlb_leaveRecords=value;}
				catch{;}
			}		
		}

		[Browsable(false)]
		public Label LNetState
		{
			get
			{return dlb_NetState;}		
			set
			{
				try{dlb_NetState=value;}
				catch{;}
			}		
		}

		[Browsable(false)]
		public Label LShowTime
		{
			get
			{return dlb_Time;}		
			set
			{
				try{dlb_Time=value;}
				catch{;}
			}		
		}

		[Browsable(false)]
		public Label LPTAmount
		{
			get
			{return dlb_PTAmount;}		
			set
			{
				try{dlb_PTAmount=value;}
				catch{;}
			}		
		}

		[Browsable(false)]
		public C1TrueDBGrid TDBGridSale
		{
			get
			{return tdb;}		
			set
			{
				try{tdb=value;}
				catch{;}
			}		
		}

		[Browsable(false)]
		public C1TrueDBGrid TDBGridSelectProduct
		{
			get
			{return TDBGridSP;}		
			set
			{
				try{TDBGridSP=value;}
				catch{;}
			}		
		}

		[Browsable(false)]
		public C1TrueDBGrid TDBGridSelectUnit
		{
			get
			{return TDBGridU;}		
			set
			{
				try{TDBGridU=value;}
				catch{;}
			}		
		}

		[Browsable(false)]
		public C1TrueDBGrid TDBGridEmployee
		{
			get
			{return TDBGridE;}		
			set
			{
				try{TDBGridE=value;}
				catch{;}
			}		
		}

		[Browsable(false)]
		public C1TrueDBGrid TDBGridCustomer
		{
			get
			{return TDBGridC;}		
			set
			{
				try{TDBGridC=value;}
				catch{;}
			}		
		}

		[Browsable(false)]
		public C1TrueDBGrid TDBGridLeaguer
		{
			get
			{return TDBGridL;}		
			set
			{
				try{TDBGridL=value;}
				catch{;}
			}		
		}

		[Browsable(false)]
		public C1TrueDBGrid TDBGridRecipe
		{
			get
			{return TDBGridR;}		
			set
			{
				try{TDBGridR=value;}
				catch{;}
			}		
		}

		[Browsable(false)]
		public C1TrueDBGrid TDBGridRecipeList
		{
			get
			{return TDBGridRL;}		
			set
			{
				try{TDBGridRL=value;}
				catch{;}
			}		
		}

		[Browsable(false)]
		public Panel PanelRecipe
		{
			get
			{return panelRecipe;}		
			set
			{
				try{panelRecipe=value;}
				catch{;}
			}		
		}

		[Browsable(false)]
		public Panel PanelOutSheet
		{
			get
			{return panelOutSheet;}		
			set
			{
				try{panelOutSheet=value;}
				catch{;}
			}		
		}
		#endregion

		#region Load Table
		private XmlForm.DataAccessProxy.User user=new XmlForm.DataAccessProxy.User();
		/// <summary>
		/// Public and read by both New and SaveSheet as the detail table name; SaveSheet still
		/// writes the child rows to OutSheetDetail whatever this name is.
		/// </summary>
		public string strChildTableName="OutSheetDetail";
		private string strProductTableName="Product";
		private string strProductUnitTableName="ProductUnit";
		private string strCustomerTableName="Customer";
		private string strLeaguerTableName="Leaguer";
		private string strEmployeeTableName="Employee";
		
		[Browsable(false)]
		public string TableProduct
		{
			set{strProductTableName=value;}
			get{return strProductTableName;}		
		}
		[Browsable(false)]
		public string TableProductUnit
		{
			set{strProductUnitTableName=value;}
			get{return strProductUnitTableName;}		
		}
		[Browsable(false)]
		public string TableCustomer
		{
			set{strCustomerTableName=value;}
			get{return strCustomerTableName;}		
		}
		[Browsable(false)]
		public string TableLeaguer
		{
			set{strLeaguerTableName=value;}
			get{return strLeaguerTableName;}		
		}
		[Browsable(false)]
		public string TableEmployee
		{
			set{strEmployeeTableName=value;}
			get{return strEmployeeTableName;}		
		}
		#endregion

		#region Properties
		/// <summary>
		/// Static, so one options data set is shared by every POS instance.
		/// </summary>
		public static DataSet OptionDS;
		private string oldsFilter="";
		private bool bAllowRecipe=false;	//是否允许开处方
		private string sTempSheetIDReturn="";
		[Browsable(false)]
		public string SelectPrice
		{
			get{return sSelectPrice;}
			set{sSelectPrice=value;}
		}
		/// <summary>
		/// Name of the price column to use; it defaults to Price3.
		/// </summary>
		private string sSelectPrice="Price3";
		private IContainer components;

		private TextBox tBProductCode;	
		private TextBox tBParentQuantity;
		private TextBox tBParentFee;

		private C1TrueDBGrid tdb;
		private Label dlb_PTAmount;
		private Label dlb_Time;
		private Label dlb_NetState;
		private Label dlb_leaveRecords;
		private Label dlb_Employee;
		private Label dlb_Storehouse;
		private Label dlb_Customer;
		private Label dlb_Leaguer;
		private Timer timer1;
		public static string[] sPrintFormat;

		private int iTotalPageCurrent=1;
		private bool bPrintOrAcc=false;
		#endregion

		#region New
		private bool bIsRecipeSheet=false;
		private bool bHasICCard=false;
		
		private C1TrueDBGrid TDBGridSP;
		private C1TrueDBGrid TDBGridU;
		private C1TrueDBGrid TDBGridC;
		private C1TrueDBGrid TDBGridL;
		private C1TrueDBGrid TDBGridE;
		private C1TrueDBGrid TDBGridR;
		private C1TrueDBGrid TDBGridRL;
		private Panel panelRecipe;
		private Panel panelOutSheet;
		private int iPaginationCount;
		private int iPartID;
		/// <summary>
		/// Sheet number used when SheetGroup is split into parts.
		/// </summary>
		private int iStorehouseSheetCount;	//SheetGroup 分段时的小票号
		private int iTotalPageCount;
		private bool bNewSheet;
		private bool bReturnOutSheet;		//是否处方退药
		private string sInputSheetID;

		private bool bRecipe;
		#endregion

		#region New
		/// <summary>
		/// Returns false without touching data when the user lacks Edit permission on SheetName,
		/// when MainTableName is null, when either table is missing from the data set, or when no
		/// sheet ID can be obtained. Customer and Leaguer are requeried first, but only if those
		/// tables are loaded.
		/// </summary>
		public bool New(string SheetIdName)
		{
			if(!User.Permission(SheetName,"Edit"))
			{ 
				MessageBox.Show("对不起,您无此权限不能新建","提示",
					MessageBoxButtons.OK,MessageBoxIcon.Information);	
				return false;
			}
			
			bool bSuccess=true;
			if(this.DataSet.Tables.Contains("Customer"))
				Requery("Customer");
			if(this.DataSet.Tables.Contains("Leaguer"))
				Requery("Leaguer");

			if(this.MainTableName!=null)
			{				
				try
				{
					if(!this.DataSet.Tables.Contains(MainTableName))
					{
						MessageBox.Show("销售单主表 "+MainTableName+" 定义错误,无法新建单据","提示",
							MessageBoxButtons.OK,MessageBoxIcon.Information);	
						return false;	
					}					
					if(!this.DataSet.Tables.Contains(strChildTableName))
					{
						MessageBox.Show("销售单子表 "+strChildTableName+" 定义错误,无法新建单据","提示",
							MessageBoxButtons.OK,MessageBoxIcon.Information);	
						return false;	
					}					 
					// The child table is cleared before the main table, so no detail rows remain
					// for a main row once it is removed.
					DataSet.Tables[strChildTableName].Clear();
					DataSet.Tables[MainTableName].Clear();
					// If the main table is not bound to this form, both tables are left empty and
					// New still returns true without adding a row.
					if(this.BindingContext.Contains(DataSet,MainTableName))
					{
						object sID=null;
						string tableName=GetTableName(SheetName);
						// The new sheet ID comes from DAP for this host, the table name mapped
						// from SheetName, and the user's date; a null result aborts New.
						sID=DAP.GetSheetID(User.HostName,tableName,User.Date);
						if(sID==null)
						{
							MessageBox.Show("新建单据失败：获取新单据号错误","提示",
								MessageBoxButtons.OK,MessageBoxIcon.Information);	
							return false;
						}
						DataRow newRow=DataSet.Tables[MainTableName].NewRow();
						newRow[SheetIdName]=sID.ToString();
						// IsRed is set to false only when the column exists and is boolean;
						// otherwise it keeps its default.
						if(DataSet.Tables[MainTableName].Columns.Contains("IsRed")&&
							DataSet.Tables[MainTableName].Columns["IsRed"].DataType==typeof(bool))
						{					
							newRow["IsRed"] = false;
						}
						DataSet.Tables[MainTableName].Rows.Add(newRow);						
						CurrencyManager cm=(CurrencyManager)this.BindingContext[DataSet,MainTableName];
						DataView dv=(DataView)cm.List;
						// ApplyDefaultSort sorts the view by the table's primary key, so Find(sID)
						// can look the new row up by sheet ID; a result below zero means the key
						// did not match.
						dv.ApplyDefaultSort=true;
						int index=dv.Find(sID);
						if(index<0)
						{
							// On a failed lookup RejectChanges undoes every pending change in the
							// whole data set, not only the added row.
							DataSet.RejectChanges();
							MessageBox.Show("无法定位到新单据或记录","提示",
								MessageBoxButtons.OK,MessageBoxIcon.Information);	
							return false;
						}
						this.BindingContext[DataSet,MainTableName].Position =index;
					}
				}
				catch(System.Data.SqlClient.SqlException SqlEx)
				{	
					MessageBox.Show(SqlEx.Message,"提示",
						MessageBoxButtons.OK,MessageBoxIcon.Information);					
					bSuccess=false;
				}
				catch(System.Net.Sockets.SocketException SokEx)		//数据通讯异常
				{
					MessageBox.Show(SokEx.Message,"提示",
						MessageBoxButtons.OK,MessageBoxIcon.Information);							
					bSuccess=false;
				}
				catch(Exception err)
				{
					MessageBox.Show(err.Message,"提示",
						MessageBoxButtons.OK,MessageBoxIcon.Information);							
					bSuccess=false;
				}
				// All three catch blocks just show the message and set bSuccess to false; the
				// cursor is reset either way.
				this.Cursor=Cursors.Default;
			}
			else bSuccess=false;
			return bSuccess;
		}

		/// <summary>
		/// Saves only when the named column of the main table row with this SheetID is not true; a
		/// null lookup counts as not posted. Single quotes in the ID are doubled, and a null ID
		/// becomes SheetID = ''.
		/// </summary>
		public void SaveData(string strColumnName,string strSheetID)
		{
			string strSQL="SELECT "+strColumnName+" FROM ["+this.MainTableName+"] Where SheetID = '"+(strSheetID==null?null:strSheetID.Replace("'","''"))+"'";
			object obj=this.DAP.GetFieldValue(User.HostName,strSQL);
			bool bIsAcc;
			if(obj==null)	bIsAcc=false;
			else bIsAcc=(bool)obj;
			if(!bIsAcc)
			{
				// Any exception from SaveData is rethrown to the caller, so the caller must handle
				// database and socket failures.
				try
				{
					SaveData();
				}
				catch(System.Data.SqlClient.SqlException SqlEx)
				{
					throw SqlEx;
				}
				catch(System.Net.Sockets.SocketException SokEx)		//数据通讯异常
				{
					throw SokEx;								
				}
				catch(Exception err)
				{
					throw err;	
				}
			}
			else MessageBox.Show("该单据已入账或生效，无法保存","警告",
				MessageBoxButtons.OK,MessageBoxIcon.Warning);			
		}
		#endregion

		#region Save
		/// <summary>
		/// Returns true without any database work when UpdateData leaves the data set with no
		/// changes. Otherwise it returns false if the sheet is already posted, if the PosLog update
		/// fails or if POSAcc fails, and any exception rolls back the transaction.
		/// </summary>
		public bool Save()
		{
			UpdateData();
			if(this.DataSet.HasChanges())
			{				
				try
				{
					if(IsAcc())
					{
						MessageBox.Show("该单据已经被别人入账，不能再入账","提示",
							MessageBoxButtons.OK,MessageBoxIcon.Information);							
						return false;
					}

					DataRowView row=(DataRowView)this.BindingContext[DataSet,MainTableName].Current;
					// Clearing this flag makes SaveSheet take the full update branch, which also
					// writes PTAmount, Amount, Quantity and TaxAmount.
					bReturnOutSheet=false;
					SaveSheet();
					if(GetPOSOptionBool("DisplayID",true))
					{
						// PTAmount is signed by IsRed before it is added to PosLog for this RunID:
						// a PTAmount of 25.5 on a red sheet gives "-25.50".
						int iRed=1;
						if(Convert.ToBoolean(row["IsRed"]))
							iRed=-1;
						decimal dcAmount=Convert.ToDecimal(row["PTAmount"])*iRed;
						string strSQL="Update PosLog Set Amount = Amount + "+
							dcAmount.ToString("0.00")+" Where RunID = '"+Business.Sys.User.RunID+"'";
						// SettleID of row 0 has just been set to 1 by SaveSheet, so this test
						// passes and the PosLog update runs; by then the sheet has already been
						// committed.
						if(Convert.ToInt16(DataSet.Tables[MainTableName].Rows[0]["SettleID"])==1 && !DAP.ExecSQL(User.DataBaseName,strSQL))
							return false;
					}

					// AutoIsAcc defaults to true, so POSAcc runs after every save unless the
					// option turns it off.
					if(GetPOSOptionBool("AutoIsAcc",true))
					{
						//自动应收流水账入账
						if(!POSAcc())
							return false;
					}
					return true;
				}
				catch(Exception err)
				{
					// Rolls back the transaction on the host and reports the error; the data set
					// keeps its pending changes.
					DAP.RollbackTransaction(User.HostName);
					MessageBox.Show("数据保存出错："+err.Message,"提示",
						MessageBoxButtons.OK,MessageBoxIcon.Information);
					return false;
				}
			} 
			else return true;
		}
		
		/// <summary>
		/// Looks up IsAcc of row 0's SheetID in RecipeSheet or OutSheet depending on
		/// bIsRecipeSheet; a null result counts as not posted, any other value is converted to
		/// bool.
		/// </summary>
		private bool IsAcc()
		{
			string strSQL="";
			if(bIsRecipeSheet)
				strSQL="Select IsAcc from RecipeSheet Where SheetID = '"+DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString().Replace("'","''")+"'";
			else strSQL="Select IsAcc from OutSheet Where SheetID = '"+DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString().Replace("'","''")+"'";
			object obj=DAP.GetFieldValue(User.HostName,strSQL);
			if(obj==null) return false;
			else return Convert.ToBoolean(obj);			
		}
		
		/// <summary>
		/// Reads only row 0 of the main table. Text values are quoted with single quotes doubled,
		/// while numeric fields and IDs such as CurrencyID and TypeID go into the SQL as their
		/// ToString text. IsRed must hold True or False, because Convert.ToBoolean throws on an
		/// empty string.
		/// </summary>
		private void SaveSheet()
		{
			string		
				sSheetID=DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString(),
				sStorehouse=DataSet.Tables[MainTableName].Rows[0]["StorehouseID"].ToString().Replace("'","''"),
				sCustomer=DataSet.Tables[MainTableName].Rows[0]["CustomerID"].ToString().Replace("'","''"),
				sLeaguer=DataSet.Tables[MainTableName].Rows[0]["LeaguerID"].ToString(),
				sEmployee=DataSet.Tables[MainTableName].Rows[0]["EmployeeID"].ToString().Replace("'","''"),
				sCurrency=DataSet.Tables[MainTableName].Rows[0]["CurrencyID"].ToString(),
				sType=DataSet.Tables[MainTableName].Rows[0]["TypeID"].ToString(),
				sSettle="1",
				sPTAmount=DataSet.Tables[MainTableName].Rows[0]["PTAmount"].ToString(),
				sAccDate=DataSet.Tables[MainTableName].Rows[0]["AccDate"].ToString().Replace("'","''"),
				sAmount=DataSet.Tables[MainTableName].Rows[0]["Amount"].ToString(),
				sQuantity=DataSet.Tables[MainTableName].Rows[0]["Quantity"].ToString(),
				sComputer=DataSet.Tables[MainTableName].Rows[0]["Computer"].ToString().Replace("'","''"),
				sOperator=DataSet.Tables[MainTableName].Rows[0]["Operator"].ToString().Replace("'","''"),
				sRemark=DataSet.Tables[MainTableName].Rows[0]["Remark"].ToString().Replace("'","''"),
				sIsRed=Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsRed"].ToString())?"1":"0",
				sTaxAmount=DataSet.Tables[MainTableName].Rows[0]["TaxAmount"].ToString(),
				sRecipeQuantity,sFee,sIsRecipe,sRecipeSheetID,strSQL,sDiscount;
			// An empty LeaguerID is written as SQL null rather than an empty string.
			if(sLeaguer=="")
				sLeaguer="null";
			else sLeaguer="'"+sLeaguer.Replace("'","''")+"'";
			// SettleID is set to 1 in the data set as well as in the SQL, which is what Save's
			// PosLog check then reads.
			DataSet.Tables[MainTableName].Rows[0]["SettleID"]=1;
			// The medicine database adds the recipe columns; the return-sheet branch leaves
			// PTAmount, Amount, Quantity and TaxAmount out of the update. Other databases write
			// Discount instead of the recipe columns.
			if(Version.DBVerName.ToLower()=="medicine")
			{
				sRecipeQuantity=DataSet.Tables[MainTableName].Rows[0]["RecipeQuantity"].ToString();
				sFee=DataSet.Tables[MainTableName].Rows[0]["Fee"].ToString();
				// IsRecipe becomes 1 only when its text is exactly "True", otherwise 0.
				sIsRecipe=DataSet.Tables[MainTableName].Rows[0]["IsRecipe"].ToString()=="True"?"1":"0";
				sRecipeSheetID=DataSet.Tables[MainTableName].Rows[0]["RecipeSheetID"].ToString().Replace("'","''");
				if(bReturnOutSheet)
				{
					strSQL="Update OutSheet Set IsPos = 1"+
						", StorehouseID = '"+sStorehouse+"'"+
						", CustomerID = '"+sCustomer+"'"+
						", LeaguerID = "+sLeaguer+
						", EmployeeID = '"+sEmployee+"'"+
						", CurrencyID = "+sCurrency+
						", TypeID = "+sType+
						", SettleID = "+sSettle+
						", AccDate = '"+sAccDate+"'"+
						", Computer = '"+sComputer+"'"+
						", Operator = '"+sOperator+"'"+
						", Remark = '"+sRemark+"'"+
						", IsRed = "+sIsRed+
						", RecipeQuantity = "+sRecipeQuantity+
						", Fee = "+sFee+
						", IsRecipe = "+sIsRecipe+
						", RecipeSheetID = '"+sRecipeSheetID+"'";
				}
				else
				{
					strSQL="Update OutSheet Set IsPos = 1"+
						", StorehouseID = '"+sStorehouse+"'"+
						", CustomerID = '"+sCustomer+"'"+
						", LeaguerID = "+sLeaguer+
						", EmployeeID = '"+sEmployee+"'"+
						", CurrencyID = "+sCurrency+
						", TypeID = "+sType+
						", SettleID = "+sSettle+
						", PTAmount = "+sPTAmount+
						", AccDate = '"+sAccDate+"'"+
						", Amount = "+sAmount+
						", Quantity = "+sQuantity+
						", Computer = '"+sComputer+"'"+
						", Operator = '"+sOperator+"'"+
						", Remark = '"+sRemark+"'"+
						", IsRed = "+sIsRed+
						", RecipeQuantity = "+sRecipeQuantity+
						", Fee = "+sFee+
						", IsRecipe = "+sIsRecipe+
						", RecipeSheetID = '"+sRecipeSheetID+"'"+
						", TaxAmount = "+sTaxAmount;
				}
			}
			else
			{
				sDiscount=DataSet.Tables[MainTableName].Rows[0]["Discount"].ToString();
				strSQL="Update OutSheet Set IsPos = 1"+
					", StorehouseID = '"+sStorehouse+"'"+
					", CustomerID = '"+sCustomer+"'"+
					", LeaguerID = "+sLeaguer+
					", EmployeeID = '"+sEmployee+"'"+
					", CurrencyID = "+sCurrency+
					", TypeID = "+sType+
					", SettleID = "+sSettle+
					", PTAmount = "+sPTAmount+
					", AccDate = '"+sAccDate+"'"+
					", Amount = "+sAmount+
					", Quantity = "+sQuantity+
					", Computer = '"+sComputer+"'"+
					", Operator = '"+sOperator+"'"+
					", Remark = '"+sRemark+"'"+
					", IsRed = "+sIsRed+
					", Discount = "+sDiscount+
					", TaxAmount = "+sTaxAmount;
			}
			// Every branch ends with the current RunID and a SheetID filter. These are UPDATE
			// statements, so they change nothing unless matching OutSheet rows already exist.
			strSQL=strSQL+", RunID ='"+Business.Sys.User.RunID+"'";
			strSQL=strSQL+" Where SheetID = '"+DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString().Replace("'","''")+"'";
			//单据和明细在一个事务中更新；失败时由 Save 的 catch 撤销，数据集的修改也留待重试
			DAP.BeginTransaction(User.HostName);
			DAP.ExecuteSQL(User.HostName,strSQL);

			string sDetailID,sPartID,sQty,sPrice,sRefPrice,sAmt,sPTAmt,sTAmt,sTPrice,sOutSheetID,sBatNo,sExpDate,sDiscountSingle;
			// Each child row is written by its SheetDetailID; a row in Deleted state would throw
			// when its fields are read. Only the medicine database also writes BatNo and
			// ExpiryDate.
			foreach(DataRow row in DataSet.Tables[strChildTableName].Rows)
			{
				sDetailID=row["SheetDetailID"].ToString().Replace("'","''");
				sPartID=row["PartID"].ToString().Replace("'","''");
				sQty=row["Quantity"].ToString();
				sPrice=row["Price"].ToString();
				sRefPrice=row["RefPrice"].ToString();
				sAmt=row["Amount"].ToString();
				sPTAmt=row["PTAmount"].ToString();
				sTPrice=row["TaxPrice"].ToString();
				sDiscountSingle=row["Discount"].ToString();
				sOutSheetID=row["OutSheetID"].ToString().Replace("'","''");
				sTAmt=row["TaxAmount"].ToString();
				if(Version.DBVerName.ToLower()=="medicine")
				{
					sBatNo=row["BatNo"].ToString().Replace("'","''");
					sExpDate=row["ExpiryDate"].ToString().Replace("'","''");
					strSQL="Update OutSheetDetail Set PartID = '"+sPartID+"'"+
						",Quantity = "+sQty+
						",Price = "+sPrice+
						" ,RefPrice = "+sRefPrice+
						",Amount = "+sAmt+
						", PTAmount = "+sPTAmt+
						", TaxPrice = "+sTPrice+
						", Discount = "+sDiscountSingle+
						",OutSheetID = '"+sOutSheetID+"'"+
						", TaxAmount = "+sTAmt+
						", BatNo = '"+sBatNo+"'"+
						", ExpiryDate = '"+sExpDate+"'"+
						" Where SheetDetailID = '"+sDetailID+"'";
					DAP.ExecuteSQL(User.HostName,strSQL);
				}
				else
				{
					strSQL="Update OutSheetDetail Set PartID = '"+sPartID+"'"+
						",Quantity = "+sQty+
						",Price = "+sPrice+
						",RefPrice = "+sRefPrice+
						",Amount = "+sAmt+
						", PTAmount = "+sPTAmt+
						", TaxPrice = "+sTPrice+
						", Discount = "+sDiscountSingle+
						",OutSheetID = '"+sOutSheetID+"'"+
						", TaxAmount = "+sTAmt+
						" Where SheetDetailID = '"+sDetailID+"'";
					DAP.ExecuteSQL(User.HostName,strSQL);
				}
			}
			// AcceptChanges runs only after a successful commit, so HasChanges becomes false and a
			// second Save returns true at once.
			DAP.CommitTransaction(User.HostName);
			DataSet.Tables[MainTableName].AcceptChanges();
			DataSet.Tables[strChildTableName].AcceptChanges();
		}
		#endregion

	}
}
