/*
 * Shows and edits the front-counter cash register settings kept in POSOption.xml. On load, the
 * form reads that file through a User proxy into the DataSet newDS. It copies each named option
 * into a check box, text box or InputTextBox, and looks up display names for the stored
 * storehouse, customer and employee IDs in the chosen account database. The static GetPOSOption*
 * readers fall back to the caller's default whenever the DataSet, the POSOption table, the row or
 * the typed value is missing. On confirm, SaveOption pushes every control back into newDS through
 * the SetPOSOption* writers, which match rows by numeric POSOptionID. Only if every write succeeds
 * is the whole DataSet written to the file.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Windows.Forms;
using Business.Sys;
using Business.Sheets;
using Business.Controls;

namespace Business.BusinessPOS
{
    /// <summary>
    /// 前台收款参数设置窗口。
    /// </summary>
    public class POSOption : XmlForm.XForm.XForm
	{
        #region Windows 窗体设计器生成的代码
		/// <summary>
		/// InitializeComponent must run first, because CreateInputBox places the extra input boxes
		/// on tab pages that it creates.
		/// </summary>
		public POSOption()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
            //创建输入控件
            CreateInputBox();
		}
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.TabPage tabPageSheet;
		private System.Windows.Forms.TabPage tabPagePrint;
		private System.Windows.Forms.TabPage tabPageElec;
		private System.Windows.Forms.TabPage tabPageOther;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.TextBox StorehouseName;
		private System.Windows.Forms.TextBox tBAccountName;
		private System.Windows.Forms.TextBox CustomerName;
        /// <summary>
        /// Hidden holder for the single customer ID whose looked-up name is shown in CustomerName
        /// and which SaveOption stores as the CustomerID option.
        /// </summary>
        private System.Windows.Forms.TextBox CustomerID;
        private System.Windows.Forms.TextBox EmployeeName;
        /// <summary>
        /// Hidden holder for the single employee ID whose looked-up name is shown in EmployeeName
        /// and which SaveOption stores as the EmployeeID option.
        /// </summary>
        private System.Windows.Forms.TextBox EmployeeID;
        private System.Windows.Forms.Button buttonStorehouse;
        private System.Windows.Forms.Button buttonCustomer;
        private System.Windows.Forms.Button buttonEmployee;
		private System.Windows.Forms.CheckBox checkBoxAllowElec;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox checkBoxDispartDisplay;
		private System.Windows.Forms.CheckBox checkBoxDisplayNegative;
		private System.Windows.Forms.CheckBox checkBoxDisplayID;
		private System.Windows.Forms.CheckBox checkBoxSelectPrice;
		private System.Windows.Forms.CheckBox checkBoxDeleteID;
		private System.Windows.Forms.CheckBox checkBoxEndReport;
		private System.Windows.Forms.CheckBox checkAllowDiscount;
		private System.Windows.Forms.Button buttonAccount;
		/// <summary>
		/// Hidden holder for a comma-separated list of storehouse IDs; SetControlValue drops IDs
		/// that have no match, and StorehouseName shows the quoted names of those that remain.
		/// </summary>
		private System.Windows.Forms.TextBox StorehouseID;
		/// <summary>
		/// Option DataSet loaded by InitPOSOption; every SetPOSOption* call edits it in memory, and
		/// button1_Click writes it out as a whole.
		/// </summary>
		private System.Data.DataSet newDS;
        private System.Windows.Forms.CheckBox checkAutoIsAcc;
        private System.Windows.Forms.CheckBox cBStorehouse;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private CheckBox cBEmployee;
        private CheckBox cBCustomer;
        private CheckBox cBPrintRePrint;
        private CheckBox cBPrintStorehouse;
        private CheckBox cBPrintEmployee;
        private RichTextBox richTextBoxTitle;
        private RichTextBox richTextBoxTrail;
        private CheckBox cBPrint;
        /// <summary>
        /// When checked, enables the grouping and one-page choices and disables the header, trailer
        /// and print-storehouse/print-employee choices; both cBPrintCustom_CheckedChanged and
        /// SetControlValue apply this pairing.
        /// </summary>
        private CheckBox cBPrintCustom;
        private CheckBox checkBoxRepairPrice;
        private CheckBox cBGroupStorehouse;
        private CheckBox cBGroupLocation;
        private CheckBox cBPrintInOnePage;
        private CheckBox checkBoxProductRepeatAlarm;
        private CheckBox cBAllowRecipe;
        private Label label2;
        private CheckBox NewCustomer;
        private Label label16;
        private CheckBox NewLeaguer;

		#endregion
		//分页
		InputTextBox iTBPagination = new InputTextBox();
		//电子称条码标识
        InputTextBox iTBElecID = new InputTextBox();
        //金额编码起始位
        InputTextBox iTBElecMoneyBegin = new InputTextBox();
        //金额编码结束位
		InputTextBox iTBElecMoneyEnd = new InputTextBox();
        //商品编码起始位
		InputTextBox iTBElecProductBegin = new InputTextBox();
		//商品编码结束位
		InputTextBox iTBElecProductEnd = new InputTextBox();
		//重量编码起始位
		InputTextBox iTBElecWeightBegin = new InputTextBox();
        //重量小数位数
        InputTextBox iTBElecWeightDigit = new InputTextBox();
        //重量编码结束位
        InputTextBox iTBElecWeightEnd = new InputTextBox();
		//折扣限度
		InputTextBox iTBDiscount = new InputTextBox();

        /// <summary>
        /// Runs the name lookups in SetControlValue, always against the database named by
        /// Sys.User.DataBaseName, with the account database named inside the query.
        /// </summary>
        XmlForm.DataAccessProxy.DataAccess da = new XmlForm.DataAccessProxy.DataAccess();
        /// <summary>
        /// Reads and writes POSOption.xml for this form; SelectDefaultAccount creates its own local
        /// User instead of using this one.
        /// </summary>
        XmlForm.DataAccessProxy.User user = new XmlForm.DataAccessProxy.User();

		private System.ComponentModel.Container components = null;
		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Child components are released only on an explicit Dispose call, not when the
			// finalizer passes false.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			// The base form still disposes itself and the controls it contains in both cases.
			base.Dispose( disposing );
		}
        #region 页面及属性的初始化
        /// <summary>
        /// Builds the four tab pages (sheet defaults, scale, printing, miscellaneous) with layout
        /// suspended, so everything is laid out once at the end. Several check boxes start checked
        /// here, and this matters later because CheckedChanged fires only when SetControlValue
        /// actually changes a value.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(POSOption));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageSheet = new System.Windows.Forms.TabPage();
            this.cBAllowRecipe = new System.Windows.Forms.CheckBox();
            this.cBEmployee = new System.Windows.Forms.CheckBox();
            this.cBCustomer = new System.Windows.Forms.CheckBox();
            this.cBStorehouse = new System.Windows.Forms.CheckBox();
            this.StorehouseName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.CustomerName = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.EmployeeName = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.tBAccountName = new System.Windows.Forms.TextBox();
            this.EmployeeID = new System.Windows.Forms.TextBox();
            this.CustomerID = new System.Windows.Forms.TextBox();
            this.buttonStorehouse = new System.Windows.Forms.Button();
            this.buttonCustomer = new System.Windows.Forms.Button();
            this.buttonEmployee = new System.Windows.Forms.Button();
            this.buttonAccount = new System.Windows.Forms.Button();
            this.StorehouseID = new System.Windows.Forms.TextBox();
            this.tabPageElec = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label15 = new System.Windows.Forms.Label();
            this.checkBoxAllowElec = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.tabPagePrint = new System.Windows.Forms.TabPage();
            this.cBGroupLocation = new System.Windows.Forms.CheckBox();
            this.cBGroupStorehouse = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.richTextBoxTitle = new System.Windows.Forms.RichTextBox();
            this.cBPrintRePrint = new System.Windows.Forms.CheckBox();
            this.cBPrintStorehouse = new System.Windows.Forms.CheckBox();
            this.cBPrintEmployee = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.richTextBoxTrail = new System.Windows.Forms.RichTextBox();
            this.cBPrint = new System.Windows.Forms.CheckBox();
            this.cBPrintCustom = new System.Windows.Forms.CheckBox();
            this.cBPrintInOnePage = new System.Windows.Forms.CheckBox();
            this.tabPageOther = new System.Windows.Forms.TabPage();
            this.label16 = new System.Windows.Forms.Label();
            this.NewCustomer = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.checkBoxDispartDisplay = new System.Windows.Forms.CheckBox();
            this.checkBoxProductRepeatAlarm = new System.Windows.Forms.CheckBox();
            this.checkBoxDisplayNegative = new System.Windows.Forms.CheckBox();
            this.checkBoxDisplayID = new System.Windows.Forms.CheckBox();
            this.checkBoxSelectPrice = new System.Windows.Forms.CheckBox();
            this.checkBoxDeleteID = new System.Windows.Forms.CheckBox();
            this.checkBoxEndReport = new System.Windows.Forms.CheckBox();
            this.checkAllowDiscount = new System.Windows.Forms.CheckBox();
            this.checkAutoIsAcc = new System.Windows.Forms.CheckBox();
            this.checkBoxRepairPrice = new System.Windows.Forms.CheckBox();
            this.NewLeaguer = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.tabPageSheet.SuspendLayout();
            this.tabPageElec.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabPagePrint.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.tabPageOther.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageSheet);
            this.tabControl1.Controls.Add(this.tabPageElec);
            this.tabControl1.Controls.Add(this.tabPagePrint);
            this.tabControl1.Controls.Add(this.tabPageOther);
            this.tabControl1.Location = new System.Drawing.Point(8, 8);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(544, 296);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPageSheet
            // 
            this.tabPageSheet.Controls.Add(this.cBAllowRecipe);
            this.tabPageSheet.Controls.Add(this.cBEmployee);
            this.tabPageSheet.Controls.Add(this.cBCustomer);
            this.tabPageSheet.Controls.Add(this.cBStorehouse);
            this.tabPageSheet.Controls.Add(this.StorehouseName);
            this.tabPageSheet.Controls.Add(this.label3);
            this.tabPageSheet.Controls.Add(this.CustomerName);
            this.tabPageSheet.Controls.Add(this.label6);
            this.tabPageSheet.Controls.Add(this.EmployeeName);
            this.tabPageSheet.Controls.Add(this.label7);
            this.tabPageSheet.Controls.Add(this.label1);
            this.tabPageSheet.Controls.Add(this.label4);
            this.tabPageSheet.Controls.Add(this.tBAccountName);
            this.tabPageSheet.Controls.Add(this.EmployeeID);
            this.tabPageSheet.Controls.Add(this.CustomerID);
            this.tabPageSheet.Controls.Add(this.buttonStorehouse);
            this.tabPageSheet.Controls.Add(this.buttonCustomer);
            this.tabPageSheet.Controls.Add(this.buttonEmployee);
            this.tabPageSheet.Controls.Add(this.buttonAccount);
            this.tabPageSheet.Controls.Add(this.StorehouseID);
            this.tabPageSheet.Location = new System.Drawing.Point(4, 21);
            this.tabPageSheet.Name = "tabPageSheet";
            this.tabPageSheet.Size = new System.Drawing.Size(536, 271);
            this.tabPageSheet.TabIndex = 0;
            this.tabPageSheet.Text = "单据默认值";
            // 
            // cBAllowRecipe
            // 
            this.cBAllowRecipe.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cBAllowRecipe.Location = new System.Drawing.Point(360, 168);
            this.cBAllowRecipe.Name = "cBAllowRecipe";
            this.cBAllowRecipe.Size = new System.Drawing.Size(112, 24);
            this.cBAllowRecipe.TabIndex = 8;
            this.cBAllowRecipe.Text = "允许使用划价单";
            // 
            // cBEmployee
            // 
            this.cBEmployee.Location = new System.Drawing.Point(384, 136);
            this.cBEmployee.Name = "cBEmployee";
            this.cBEmployee.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cBEmployee.Size = new System.Drawing.Size(88, 24);
            this.cBEmployee.TabIndex = 7;
            this.cBEmployee.Text = "选择经手人";
            // 
            // cBCustomer
            // 
            this.cBCustomer.Location = new System.Drawing.Point(384, 104);
            this.cBCustomer.Name = "cBCustomer";
            this.cBCustomer.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cBCustomer.Size = new System.Drawing.Size(88, 24);
            this.cBCustomer.TabIndex = 6;
            this.cBCustomer.Text = "..选择客户";
            // 
            // cBStorehouse
            // 
            this.cBStorehouse.Location = new System.Drawing.Point(384, 72);
            this.cBStorehouse.Name = "cBStorehouse";
            this.cBStorehouse.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cBStorehouse.Size = new System.Drawing.Size(88, 24);
            this.cBStorehouse.TabIndex = 5;
            this.cBStorehouse.Text = "..选择仓库";
            // 
            // StorehouseName
            // 
            this.StorehouseName.Enabled = false;
            this.StorehouseName.Location = new System.Drawing.Point(168, 72);
            this.StorehouseName.MaxLength = 128;
            this.StorehouseName.Name = "StorehouseName";
            this.StorehouseName.Size = new System.Drawing.Size(184, 21);
            this.StorehouseName.TabIndex = 1;
            this.StorehouseName.Text = "";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(64, 72);
            this.label3.Name = "label3";
            this.label3.TabIndex = 0;
            this.label3.Text = "默认销售仓库：";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CustomerName
            // 
            this.CustomerName.Enabled = false;
            this.CustomerName.Location = new System.Drawing.Point(168, 104);
            this.CustomerName.MaxLength = 128;
            this.CustomerName.Name = "CustomerName";
            this.CustomerName.Size = new System.Drawing.Size(184, 21);
            this.CustomerName.TabIndex = 1;
            this.CustomerName.Text = "";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(64, 104);
            this.label6.Name = "label6";
            this.label6.TabIndex = 0;
            this.label6.Text = "默认客户....：";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // EmployeeName
            // 
            this.EmployeeName.Enabled = false;
            this.EmployeeName.Location = new System.Drawing.Point(168, 136);
            this.EmployeeName.MaxLength = 128;
            this.EmployeeName.Name = "EmployeeName";
            this.EmployeeName.Size = new System.Drawing.Size(184, 21);
            this.EmployeeName.TabIndex = 1;
            this.EmployeeName.Text = "";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(64, 136);
            this.label7.Name = "label7";
            this.label7.TabIndex = 0;
            this.label7.Text = "默认经手人..：";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(56, 192);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(432, 48);
            this.label1.TabIndex = 0;
            this.label1.Text = "      以上数值值设置将作为销售单据的默认值被保存到单据中，并在入账后加以统计，为了方便统计，请在相应档案中设置独立的数据供前台销售使用。";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(64, 40);
            this.label4.Name = "label4";
            this.label4.TabIndex = 0;
            this.label4.Text = "默认账套....：";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tBAccountName
            // 
            this.tBAccountName.Enabled = false;
            this.tBAccountName.Location = new System.Drawing.Point(168, 40);
            this.tBAccountName.MaxLength = 128;
            this.tBAccountName.Name = "tBAccountName";
            this.tBAccountName.Size = new System.Drawing.Size(184, 21);
            this.tBAccountName.TabIndex = 1;
            this.tBAccountName.Text = "";
            // 
            // EmployeeID
            // 
            this.EmployeeID.Enabled = false;
            this.EmployeeID.Location = new System.Drawing.Point(464, 136);
            this.EmployeeID.MaxLength = 128;
            this.EmployeeID.Name = "EmployeeID";
            this.EmployeeID.Size = new System.Drawing.Size(240, 21);
            this.EmployeeID.TabIndex = 1;
            this.EmployeeID.TabStop = false;
            this.EmployeeID.Text = "";
            this.EmployeeID.Visible = false;
            // 
            // CustomerID
            // 
            this.CustomerID.Enabled = false;
            this.CustomerID.Location = new System.Drawing.Point(464, 104);
            this.CustomerID.MaxLength = 128;
            this.CustomerID.Name = "CustomerID";
            this.CustomerID.Size = new System.Drawing.Size(240, 21);
            this.CustomerID.TabIndex = 1;
            this.CustomerID.TabStop = false;
            this.CustomerID.Text = "";
            this.CustomerID.Visible = false;
            // 
            // buttonStorehouse
            // 
            this.buttonStorehouse.Location = new System.Drawing.Point(352, 72);
            this.buttonStorehouse.Name = "buttonStorehouse";
            this.buttonStorehouse.Size = new System.Drawing.Size(24, 21);
            this.buttonStorehouse.TabIndex = 2;
            this.buttonStorehouse.Text = ">";
            this.buttonStorehouse.Click += new System.EventHandler(this.buttonStorehouse_Click);
            // 
            // buttonCustomer
            // 
            this.buttonCustomer.Location = new System.Drawing.Point(352, 104);
            this.buttonCustomer.Name = "buttonCustomer";
            this.buttonCustomer.Size = new System.Drawing.Size(24, 21);
            this.buttonCustomer.TabIndex = 3;
            this.buttonCustomer.Text = ">";
            this.buttonCustomer.Click += new System.EventHandler(this.buttonCustomer_Click);
            // 
            // buttonEmployee
            // 
            this.buttonEmployee.Location = new System.Drawing.Point(352, 136);
            this.buttonEmployee.Name = "buttonEmployee";
            this.buttonEmployee.Size = new System.Drawing.Size(24, 21);
            this.buttonEmployee.TabIndex = 4;
            this.buttonEmployee.Text = ">";
            this.buttonEmployee.Click += new System.EventHandler(this.buttonEmployee_Click);
            // 
            // buttonAccount
            // 
            this.buttonAccount.Location = new System.Drawing.Point(352, 40);
            this.buttonAccount.Name = "buttonAccount";
            this.buttonAccount.Size = new System.Drawing.Size(24, 21);
            this.buttonAccount.TabIndex = 1;
            this.buttonAccount.Text = ">";
            this.buttonAccount.Click += new System.EventHandler(this.buttonAccount_Click);
            // 
            // StorehouseID
            // 
            this.StorehouseID.Enabled = false;
            this.StorehouseID.Location = new System.Drawing.Point(464, 72);
            this.StorehouseID.MaxLength = 128;
            this.StorehouseID.Name = "StorehouseID";
            this.StorehouseID.Size = new System.Drawing.Size(240, 21);
            this.StorehouseID.TabIndex = 1;
            this.StorehouseID.TabStop = false;
            this.StorehouseID.Text = "";
            this.StorehouseID.Visible = false;
            // 
            // tabPageElec
            // 
            this.tabPageElec.CausesValidation = false;
            this.tabPageElec.Controls.Add(this.groupBox1);
            this.tabPageElec.Controls.Add(this.checkBoxAllowElec);
            this.tabPageElec.Controls.Add(this.label5);
            this.tabPageElec.Controls.Add(this.label8);
            this.tabPageElec.Controls.Add(this.label9);
            this.tabPageElec.Controls.Add(this.label10);
            this.tabPageElec.Controls.Add(this.label11);
            this.tabPageElec.Controls.Add(this.label12);
            this.tabPageElec.Controls.Add(this.label13);
            this.tabPageElec.Controls.Add(this.label14);
            this.tabPageElec.Location = new System.Drawing.Point(4, 21);
            this.tabPageElec.Name = "tabPageElec";
            this.tabPageElec.Size = new System.Drawing.Size(536, 271);
            this.tabPageElec.TabIndex = 3;
            this.tabPageElec.Text = "电子称设置";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label15);
            this.groupBox1.Location = new System.Drawing.Point(240, 168);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(288, 60);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "说明";
            // 
            // label15
            // 
            this.label15.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.label15.Location = new System.Drawing.Point(8, 24);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(272, 32);
            this.label15.TabIndex = 4;
            this.label15.Text = "    电子称条码标识可用“,”加以分隔，来实现多个标识的目的";
            // 
            // checkBoxAllowElec
            // 
            this.checkBoxAllowElec.Location = new System.Drawing.Point(32, 40);
            this.checkBoxAllowElec.Name = "checkBoxAllowElec";
            this.checkBoxAllowElec.Size = new System.Drawing.Size(144, 24);
            this.checkBoxAllowElec.TabIndex = 17;
            this.checkBoxAllowElec.Text = "  是否使用电子称";
            this.checkBoxAllowElec.CheckedChanged += new System.EventHandler(this.checkBoxAllowElec_CheckedChanged);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(24, 80);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(104, 23);
            this.label5.TabIndex = 1;
            this.label5.Text = "电子称条码标识：";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(24, 112);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(104, 23);
            this.label8.TabIndex = 1;
            this.label8.Text = "商品编码起始位：";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(24, 144);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(104, 23);
            this.label9.TabIndex = 1;
            this.label9.Text = "商品编码结束位：";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label10
            // 
            this.label10.Location = new System.Drawing.Point(24, 176);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(104, 23);
            this.label10.TabIndex = 1;
            this.label10.Text = "重量编码起始位：";
            this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label11
            // 
            this.label11.Location = new System.Drawing.Point(24, 208);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(104, 23);
            this.label11.TabIndex = 1;
            this.label11.Text = "重量编码结束位：";
            this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label12
            // 
            this.label12.Location = new System.Drawing.Point(240, 80);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(184, 24);
            this.label12.TabIndex = 1;
            this.label12.Text = "金额编码起始位............：";
            this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label13
            // 
            this.label13.Location = new System.Drawing.Point(240, 112);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(184, 23);
            this.label13.TabIndex = 1;
            this.label13.Text = "金额编码结束位............：";
            this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label14
            // 
            this.label14.Location = new System.Drawing.Point(240, 144);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(184, 23);
            this.label14.TabIndex = 1;
            this.label14.Text = "重量小数位数（单位：千克）：";
            this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tabPagePrint
            // 
            this.tabPagePrint.Controls.Add(this.cBGroupLocation);
            this.tabPagePrint.Controls.Add(this.cBGroupStorehouse);
            this.tabPagePrint.Controls.Add(this.groupBox2);
            this.tabPagePrint.Controls.Add(this.cBPrintRePrint);
            this.tabPagePrint.Controls.Add(this.cBPrintStorehouse);
            this.tabPagePrint.Controls.Add(this.cBPrintEmployee);
            this.tabPagePrint.Controls.Add(this.groupBox3);
            this.tabPagePrint.Controls.Add(this.cBPrint);
            this.tabPagePrint.Controls.Add(this.cBPrintCustom);
            this.tabPagePrint.Controls.Add(this.cBPrintInOnePage);
            this.tabPagePrint.Location = new System.Drawing.Point(4, 21);
            this.tabPagePrint.Name = "tabPagePrint";
            this.tabPagePrint.Size = new System.Drawing.Size(536, 271);
            this.tabPagePrint.TabIndex = 2;
            this.tabPagePrint.Text = "打印设置";
            // 
            // cBGroupLocation
            // 
            this.cBGroupLocation.Location = new System.Drawing.Point(432, 32);
            this.cBGroupLocation.Name = "cBGroupLocation";
            this.cBGroupLocation.Size = new System.Drawing.Size(96, 24);
            this.cBGroupLocation.TabIndex = 10;
            this.cBGroupLocation.Text = "按货位分组";
            // 
            // cBGroupStorehouse
            // 
            this.cBGroupStorehouse.Location = new System.Drawing.Point(280, 32);
            this.cBGroupStorehouse.Name = "cBGroupStorehouse";
            this.cBGroupStorehouse.TabIndex = 9;
            this.cBGroupStorehouse.Text = "按仓库分组";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.richTextBoxTitle);
            this.groupBox2.Location = new System.Drawing.Point(24, 56);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(240, 208);
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "单头";
            // 
            // richTextBoxTitle
            // 
            this.richTextBoxTitle.Location = new System.Drawing.Point(8, 16);
            this.richTextBoxTitle.Name = "richTextBoxTitle";
            this.richTextBoxTitle.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedBoth;
            this.richTextBoxTitle.Size = new System.Drawing.Size(224, 184);
            this.richTextBoxTitle.TabIndex = 0;
            this.richTextBoxTitle.Text = "";
            // 
            // cBPrintRePrint
            // 
            this.cBPrintRePrint.Checked = true;
            this.cBPrintRePrint.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cBPrintRePrint.Location = new System.Drawing.Point(120, 8);
            this.cBPrintRePrint.Name = "cBPrintRePrint";
            this.cBPrintRePrint.Size = new System.Drawing.Size(152, 24);
            this.cBPrintRePrint.TabIndex = 6;
            this.cBPrintRePrint.Text = "允许收款单据重复打印";
            // 
            // cBPrintStorehouse
            // 
            this.cBPrintStorehouse.Checked = true;
            this.cBPrintStorehouse.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cBPrintStorehouse.Location = new System.Drawing.Point(24, 32);
            this.cBPrintStorehouse.Name = "cBPrintStorehouse";
            this.cBPrintStorehouse.Size = new System.Drawing.Size(88, 24);
            this.cBPrintStorehouse.TabIndex = 5;
            this.cBPrintStorehouse.Text = "打印仓库";
            // 
            // cBPrintEmployee
            // 
            this.cBPrintEmployee.Checked = true;
            this.cBPrintEmployee.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cBPrintEmployee.Location = new System.Drawing.Point(120, 32);
            this.cBPrintEmployee.Name = "cBPrintEmployee";
            this.cBPrintEmployee.TabIndex = 5;
            this.cBPrintEmployee.Text = "打印经手人";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.richTextBoxTrail);
            this.groupBox3.Location = new System.Drawing.Point(272, 56);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(240, 208);
            this.groupBox3.TabIndex = 7;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "单尾";
            // 
            // richTextBoxTrail
            // 
            this.richTextBoxTrail.Location = new System.Drawing.Point(8, 16);
            this.richTextBoxTrail.Name = "richTextBoxTrail";
            this.richTextBoxTrail.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedBoth;
            this.richTextBoxTrail.Size = new System.Drawing.Size(224, 184);
            this.richTextBoxTrail.TabIndex = 0;
            this.richTextBoxTrail.Text = "";
            // 
            // cBPrint
            // 
            this.cBPrint.Checked = true;
            this.cBPrint.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cBPrint.Location = new System.Drawing.Point(24, 8);
            this.cBPrint.Name = "cBPrint";
            this.cBPrint.Size = new System.Drawing.Size(80, 24);
            this.cBPrint.TabIndex = 6;
            this.cBPrint.Text = "打印单据";
            // 
            // cBPrintCustom
            // 
            this.cBPrintCustom.Checked = true;
            this.cBPrintCustom.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cBPrintCustom.Location = new System.Drawing.Point(280, 8);
            this.cBPrintCustom.Name = "cBPrintCustom";
            this.cBPrintCustom.Size = new System.Drawing.Size(152, 24);
            this.cBPrintCustom.TabIndex = 6;
            this.cBPrintCustom.Text = "用前台出库单格式打印";
            this.cBPrintCustom.CheckedChanged += new System.EventHandler(this.cBPrintCustom_CheckedChanged);
            // 
            // cBPrintInOnePage
            // 
            this.cBPrintInOnePage.Location = new System.Drawing.Point(432, 8);
            this.cBPrintInOnePage.Name = "cBPrintInOnePage";
            this.cBPrintInOnePage.Size = new System.Drawing.Size(96, 24);
            this.cBPrintInOnePage.TabIndex = 10;
            this.cBPrintInOnePage.Text = "不分页打印";
            // 
            // tabPageOther
            // 
            this.tabPageOther.Controls.Add(this.label16);
            this.tabPageOther.Controls.Add(this.NewCustomer);
            this.tabPageOther.Controls.Add(this.label2);
            this.tabPageOther.Controls.Add(this.checkBoxDispartDisplay);
            this.tabPageOther.Controls.Add(this.checkBoxProductRepeatAlarm);
            this.tabPageOther.Controls.Add(this.checkBoxDisplayNegative);
            this.tabPageOther.Controls.Add(this.checkBoxDisplayID);
            this.tabPageOther.Controls.Add(this.checkBoxSelectPrice);
            this.tabPageOther.Controls.Add(this.checkBoxDeleteID);
            this.tabPageOther.Controls.Add(this.checkBoxEndReport);
            this.tabPageOther.Controls.Add(this.checkAllowDiscount);
            this.tabPageOther.Controls.Add(this.checkAutoIsAcc);
            this.tabPageOther.Controls.Add(this.checkBoxRepairPrice);
            this.tabPageOther.Controls.Add(this.NewLeaguer);
            this.tabPageOther.Location = new System.Drawing.Point(4, 21);
            this.tabPageOther.Name = "tabPageOther";
            this.tabPageOther.Size = new System.Drawing.Size(536, 271);
            this.tabPageOther.TabIndex = 4;
            this.tabPageOther.Text = "杂项设置";
            // 
            // label16
            // 
            this.label16.Location = new System.Drawing.Point(288, 224);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(105, 40);
            this.label16.TabIndex = 36;
            this.label16.Text = "按销售行数分页：(与前台销售出库单行数相同)";
            // 
            // NewCustomer
            // 
            this.NewCustomer.Checked = true;
            this.NewCustomer.CheckState = System.Windows.Forms.CheckState.Checked;
            this.NewCustomer.Location = new System.Drawing.Point(72, 184);
            this.NewCustomer.Name = "NewCustomer";
            this.NewCustomer.Size = new System.Drawing.Size(200, 24);
            this.NewCustomer.TabIndex = 35;
            this.NewCustomer.Text = "    新建客户是否提示信息";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(72, 224);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(95, 23);
            this.label2.TabIndex = 34;
            this.label2.Text = "折扣部分限度：";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // checkBoxDispartDisplay
            // 
            this.checkBoxDispartDisplay.Location = new System.Drawing.Point(72, 24);
            this.checkBoxDispartDisplay.Name = "checkBoxDispartDisplay";
            this.checkBoxDispartDisplay.Size = new System.Drawing.Size(168, 24);
            this.checkBoxDispartDisplay.TabIndex = 26;
            this.checkBoxDispartDisplay.Text = "    分屏显示查询资料";
            // 
            // checkBoxProductRepeatAlarm
            // 
            this.checkBoxProductRepeatAlarm.Location = new System.Drawing.Point(288, 24);
            this.checkBoxProductRepeatAlarm.Name = "checkBoxProductRepeatAlarm";
            this.checkBoxProductRepeatAlarm.Size = new System.Drawing.Size(144, 24);
            this.checkBoxProductRepeatAlarm.TabIndex = 30;
            this.checkBoxProductRepeatAlarm.Text = "    重复销售提示";
            // 
            // checkBoxDisplayNegative
            // 
            this.checkBoxDisplayNegative.Location = new System.Drawing.Point(288, 56);
            this.checkBoxDisplayNegative.Name = "checkBoxDisplayNegative";
            this.checkBoxDisplayNegative.Size = new System.Drawing.Size(144, 24);
            this.checkBoxDisplayNegative.TabIndex = 31;
            this.checkBoxDisplayNegative.Text = "    显示库存";
            // 
            // checkBoxDisplayID
            // 
            this.checkBoxDisplayID.Location = new System.Drawing.Point(72, 56);
            this.checkBoxDisplayID.Name = "checkBoxDisplayID";
            this.checkBoxDisplayID.Size = new System.Drawing.Size(168, 24);
            this.checkBoxDisplayID.TabIndex = 27;
            this.checkBoxDisplayID.Text = "    是否进行交接班操作";
            // 
            // checkBoxSelectPrice
            // 
            this.checkBoxSelectPrice.Checked = true;
            this.checkBoxSelectPrice.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSelectPrice.Location = new System.Drawing.Point(288, 88);
            this.checkBoxSelectPrice.Name = "checkBoxSelectPrice";
            this.checkBoxSelectPrice.Size = new System.Drawing.Size(168, 24);
            this.checkBoxSelectPrice.TabIndex = 32;
            this.checkBoxSelectPrice.Text = "    允许选择销售价格";
            // 
            // checkBoxDeleteID
            // 
            this.checkBoxDeleteID.Checked = true;
            this.checkBoxDeleteID.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDeleteID.Location = new System.Drawing.Point(72, 88);
            this.checkBoxDeleteID.Name = "checkBoxDeleteID";
            this.checkBoxDeleteID.Size = new System.Drawing.Size(168, 24);
            this.checkBoxDeleteID.TabIndex = 28;
            this.checkBoxDeleteID.Text = "    允许删除商品信息";
            // 
            // checkBoxEndReport
            // 
            this.checkBoxEndReport.Checked = true;
            this.checkBoxEndReport.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxEndReport.Location = new System.Drawing.Point(288, 120);
            this.checkBoxEndReport.Name = "checkBoxEndReport";
            this.checkBoxEndReport.Size = new System.Drawing.Size(200, 24);
            this.checkBoxEndReport.TabIndex = 33;
            this.checkBoxEndReport.Text = "    在交接班时自动打印班报";
            // 
            // checkAllowDiscount
            // 
            this.checkAllowDiscount.Location = new System.Drawing.Point(288, 152);
            this.checkAllowDiscount.Name = "checkAllowDiscount";
            this.checkAllowDiscount.Size = new System.Drawing.Size(184, 24);
            this.checkAllowDiscount.TabIndex = 29;
            this.checkAllowDiscount.Text = "    允许使用统一折扣";
            this.checkAllowDiscount.CheckedChanged += new System.EventHandler(this.checkAllowDiscount_CheckedChanged);
            // 
            // checkAutoIsAcc
            // 
            this.checkAutoIsAcc.Checked = true;
            this.checkAutoIsAcc.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkAutoIsAcc.Location = new System.Drawing.Point(72, 120);
            this.checkAutoIsAcc.Name = "checkAutoIsAcc";
            this.checkAutoIsAcc.Size = new System.Drawing.Size(200, 24);
            this.checkAutoIsAcc.TabIndex = 29;
            this.checkAutoIsAcc.Text = "    前台收款自动进行入账处理";
            // 
            // checkBoxRepairPrice
            // 
            this.checkBoxRepairPrice.Checked = true;
            this.checkBoxRepairPrice.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxRepairPrice.Location = new System.Drawing.Point(72, 152);
            this.checkBoxRepairPrice.Name = "checkBoxRepairPrice";
            this.checkBoxRepairPrice.Size = new System.Drawing.Size(200, 24);
            this.checkBoxRepairPrice.TabIndex = 29;
            this.checkBoxRepairPrice.Text = "    允许修改单价";
            // 
            // NewLeaguer
            // 
            this.NewLeaguer.Checked = true;
            this.NewLeaguer.CheckState = System.Windows.Forms.CheckState.Checked;
            this.NewLeaguer.Location = new System.Drawing.Point(288, 184);
            this.NewLeaguer.Name = "NewLeaguer";
            this.NewLeaguer.Size = new System.Drawing.Size(200, 24);
            this.NewLeaguer.TabIndex = 35;
            this.NewLeaguer.Text = "    新建会员是否提示信息";
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(360, 312);
            this.button1.Name = "button1";
            this.button1.TabIndex = 36;
            this.button1.Text = "&e.确定";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(448, 312);
            this.button2.Name = "button2";
            this.button2.TabIndex = 37;
            this.button2.Text = "&c.取消";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // POSOption
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(560, 341);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.button2);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "POSOption";
            this.Text = "前台收款设置";
            this.Load += new System.EventHandler(this.POSOption_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabPageSheet.ResumeLayout(false);
            this.tabPageElec.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.tabPagePrint.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.tabPageOther.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
		/// <summary>
		/// 关闭窗口
		/// </summary>
		private void button2_Click(object sender, System.EventArgs e)
		{
		    // Closes without saving; edits already made to newDS are never written because only
		    // button1_Click calls SetOption.
		    this.Close();
		}
		/// <summary>
		/// 初始化参数设置窗口
		/// </summary>
		private void POSOption_Load(object sender, System.EventArgs e)
		{
		    // The DataSet must be loaded before the controls are filled. If loading fails, the
		    // form is closed but SetControlValue still runs, and the readers then return their
		    // defaults for a null or table-less DataSet.
		    InitPOSOption();
		    SetControlValue();
            this.Refresh(); 
		}

		private void buttonAccount_Click(object sender, System.EventArgs e)
		{
			// SelectDefaultAccount returns an empty string on cancel, when no accounts exist, or
			// on error.
			string strName = SelectDefaultAccount();
			// In any of those cases the current account name is kept unchanged.
			if (strName == null || strName == "")
			{
				return;
			}
			tBAccountName.Text = strName;
		}
		/// <summary>
		/// 显示客户列表
		/// </summary>
		private void buttonCustomer_Click(object sender, System.EventArgs e)
		{
		    // Passes the browse name and this form to BasicSheet.Open; nothing in this handler
		    // reads a selection back.
		    BasicSheet.Open("POSCustomerBrowse", this);
		}
		/// <summary>
		/// 打开仓库档案
		/// </summary>
		private void buttonStorehouse_Click(object sender, System.EventArgs e)
		{
			BasicSheet.Open("StorehouseBrowse", this);
		}
		/// <summary>
		/// 打开经手人档案
		/// </summary>
		private void buttonEmployee_Click(object sender, System.EventArgs e)
		{
			BasicSheet.Open("POSEmployeeBrowse", this);
		}
		/// <summary>
		/// 是否允许统一折扣
		/// </summary>
		private void checkAllowDiscount_CheckedChanged(object sender, System.EventArgs e)
		{
            // Keeps iTBDiscount editable only while the uniform discount is allowed.
            ChangeAllowDiscountEnable(checkAllowDiscount.Checked);
		}
		/// <summary>
		/// 是否允许使用电子称
		/// </summary>
		private void checkBoxAllowElec_CheckedChanged(object sender, System.EventArgs e)
		{
            // Keeps the scale inputs editable only while the scale is enabled.
            ChangeAllowElecEnable(checkBoxAllowElec.Checked);
		}

        /// <summary>
        /// The custom front-counter print layout and the free-form header, trailer and
        /// print-storehouse/employee options are used as alternatives, so each group is enabled
        /// exactly when the other is disabled.
        /// </summary>
        private void cBPrintCustom_CheckedChanged(object sender, EventArgs e)
        {
            cBPrintEmployee.Enabled = !cBPrintCustom.Checked;
            cBPrintStorehouse.Enabled = !cBPrintCustom.Checked;
            richTextBoxTitle.Enabled = !cBPrintCustom.Checked;
            richTextBoxTrail.Enabled = !cBPrintCustom.Checked;
            cBGroupStorehouse.Enabled = cBPrintCustom.Checked ;
            cBGroupLocation.Enabled = cBPrintCustom.Checked ;
            cBPrintInOnePage.Enabled = cBPrintCustom.Checked;

        }
        /// <summary>
        /// 改变电子称的使用情况
        /// </summary>
        /// <param name="check"></param>
        private void ChangeAllowElecEnable(bool check)
        {
            // Enables or disables together every InputTextBox tied to the scale switch,
            // iTBPagination included.
            iTBElecID.Enabled = check;
            iTBPagination.Enabled = check;
            iTBElecMoneyBegin.Enabled = check;
            iTBElecMoneyEnd.Enabled = check;
            iTBElecProductBegin.Enabled = check;
            iTBElecProductEnd.Enabled = check;
            iTBElecWeightBegin.Enabled = check;
            iTBElecWeightDigit.Enabled = check;
            iTBElecWeightEnd.Enabled = check;
        }
		/// <summary>
		/// 改变激活状态
		/// </summary>
		/// <param name="check"></param>
		private void ChangeAllowDiscountEnable(bool check)
		{
            // Only the discount limit box depends on this switch; its saved value is written only
            // while the switch is on.
            iTBDiscount.Enabled = check;
		}
		/// <summary>
		/// 创建InputTextBox
		/// </summary>
		private void CreateInputBox()
		{
            // Arguments are the box, parent page, x, y, width, height, TabIndex, initial text,
            // mask and MaxLength. A MaxLength of 5 on the scale mark leaves room for several
            // comma-separated marks such as "09,21", as the note on the page describes.
            CreateNewInputBox(iTBElecID, tabPageElec, 128, 80, 84, 24, 18, "", MaskTypes.CodeText, 5);
            // The position fields take at most 2 characters, so positions up to 99 can be typed.
            CreateNewInputBox(iTBElecProductBegin, tabPageElec, 128, 112, 84, 24, 19, "", MaskTypes.CodeText, 2);
            CreateNewInputBox(iTBElecProductEnd, tabPageElec, 128, 144, 84, 24, 20, "", MaskTypes.CodeText, 2);
            CreateNewInputBox(iTBElecWeightBegin, tabPageElec, 128, 176, 84, 24, 21, "", MaskTypes.CodeText, 2);
            CreateNewInputBox(iTBElecWeightEnd, tabPageElec, 128, 208, 84, 24, 22, "", MaskTypes.CodeText, 2);
			CreateNewInputBox(iTBElecMoneyBegin, tabPageElec, 424, 80, 84, 24, 23, "", MaskTypes.CodeText, 2);
			CreateNewInputBox(iTBElecMoneyEnd, tabPageElec, 424, 112, 84, 24, 24, "", MaskTypes.CodeText, 2);
            // Weight decimal places take a single character, 0 to 9.
            CreateNewInputBox(iTBElecWeightDigit, tabPageElec, 424, 144, 84, 24, 25, "", MaskTypes.CodeText, 1);
            CreateNewInputBox(iTBDiscount, tabPageOther, 180, 220, 84, 24, 34, "", MaskTypes.CodeText, 2);
            // Shares TabIndex 18 with iTBElecID, but it sits on a different tab page, and tab
            // order is kept separately within each page.
            CreateNewInputBox(iTBPagination, tabPageOther, 395, 220, 84, 24, 18, "", Business.Controls.MaskTypes.CodeText, 5); 
		}
		/// <summary>
		/// 在PAGE上创建输入控件
		/// </summary>
		/// <param name="iTB">输入控件变量</param>
        /// <param name="tp">PAGE对象</param>
		/// <param name="LocationX">WINFORM上的坐标X</param>
		/// <param name="LocationY">WINFORM上的坐标Y</param>
		/// <param name="SizeW">控件宽度</param>
		/// <param name="SizeH">控件高度</param>
		/// <param name="tabIndex">TabIndex</param>
        /// <param name="text">控件名称</param>
        /// <param name="mt">MaskTypes</param>
        /// <param name="maxLength">MaxLength</param>
        private void CreateNewInputBox(InputTextBox iTB, System.Windows.Forms.Control tp, int LocationX, int LocationY, int SizeW, int SizeH, int tabIndex, string text, MaskTypes mt, int maxLength)
        {
            try
            {
                // The box is added to its parent before geometry and mask are set.
                tp.Controls.Add(iTB);
                iTB.Location = new System.Drawing.Point(LocationX, LocationY);
                iTB.Size = new System.Drawing.Size(SizeW, SizeH);
                iTB.TabIndex = tabIndex;
                iTB.Text = text;
                iTB.MaskType = mt;
                // Any exception in these steps is swallowed, leaving the box with whatever
                // properties were set before the failure.
                iTB.MaxLength = maxLength;
            }
            catch { }
        }

		/// <summary>
		/// 选择账套
		/// </summary>
		public string SelectDefaultAccount()
		{
		    try
		    {
		        XmlForm.DataAccessProxy.User user = new XmlForm.DataAccessProxy.User();
		        // The list of account databases comes from the User proxy; an empty list leads to
		        // the information message and an empty result.
		        ArrayList DBNameList = user.GetDatabaseNameList();
		        if (DBNameList.Count > 0)
		        {
		            SelectedDataBaseName DBN = new SelectedDataBaseName(DBNameList, "");
		            // The account picker is shown modally; Cancel yields an empty string, and any
		            // other result returns the picker's AccountName.
		            DialogResult result = DBN.ShowDialog();
		            DBN.Dispose();
		            if (result == DialogResult.Cancel)
		            {
		                return ""; 
		            }
		            else
		            {
		                return DBN.AccountName;
		            }
		        }
		        else
		        { 
		            MessageBox.Show("没有账套可供选择", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); 
		            return "";
		        }
		    }
		    catch (Exception err)
		    {
		        // Errors from listing databases or showing the picker are reported and turned into
		        // an empty result, so callers only ever see a name or "".
		        MessageBox.Show("选择账套错误--"+err.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); 
		        return "";
		    }
		}
        /// <summary>
        /// 获得参数--Boolein型
        /// </summary>
        /// <param name="ds">保存参数设置的数据集</param>
        /// <param name="optionName">参数名称</param>
        /// <param name="defalutValue">默认值</param>
        /// <returns></returns>
        public static bool GetPOSOptionBool(DataSet ds, string optionName, bool defalutValue)
        {
            // Each guard returns the caller's default instead of throwing, so callers can pass a
            // DataSet that failed to load.
            if (ds == null || optionName == null || optionName == "")
            {
                return defalutValue;
            }

            if (!ds.Tables.Contains("POSOption") )
            {
                return defalutValue;
            }
            else
            {
                try
                {
                    // Rows are filtered by Name inside a quoted filter expression. A name
                    // containing a single quote makes the expression fail, and the catch returns
                    // the default. When several rows share a name, only the first is read.
                    DataRow[] rows = ds.Tables["POSOption"].Select("Name = '" + optionName + "'");
                    if (rows.Length == 0)
                    {
                        return defalutValue;
                    }
                    else 
                    {
                        // A DBNull value yields the default. A value of another type makes the
                        // bool cast throw, which the catch also turns into the default.
                        if (rows[0]["BoolValue"].GetType() == typeof(System.DBNull))
                        {
                            return defalutValue;
                        }
                        return (bool)rows[0]["BoolValue"];
                    }
                }
                catch
                {
                    return defalutValue;
                }
            }
        }
        /// <summary>
        /// 获得参数--String型
        /// </summary>
        /// <param name="ds">保存参数设置的数据集</param>
        /// <param name="optionName">参数名称</param>
        /// <param name="defalutValue">默认值</param>
        /// <returns></returns>
        public static string GetPOSOptionString(DataSet ds, string optionName, string defalutValue)
        {
            // A null default is replaced by "", and DBNull values are caught below, so this reader
            // never returns null.
            if (defalutValue == null)
            {
                defalutValue = "";
            }

            if (ds == null || optionName == null || optionName == "")
            {
                return defalutValue;
            }

            if (!ds.Tables.Contains("POSOption"))
            {
                return defalutValue;
            }
            else
            {
                try
                {
                    DataRow[] rows = ds.Tables["POSOption"].Select("Name = '" + optionName + "'");
                    if (rows.Length == 0)
                    {
                        return defalutValue;
                    }
                    else
                    {
                        if (rows[0]["StringValue"].GetType() == typeof(System.DBNull))
                        {
                            return defalutValue;
                        }

                        // The string cast fails for a non-string value, and the catch then returns
                        // the default.
                        return (string)rows[0]["StringValue"];
                    }
                }
                catch
                {
                    return defalutValue;
                }
            }
        }
        /// <summary>
        /// 获得参数--Int型
        /// </summary>
        /// <param name="ds">保存参数设置的数据集</param>
        /// <param name="optionName">参数名称</param>
        /// <param name="defalutValue">默认值</param>
        /// <returns></returns>
        public static int GetPOSOptionInt(DataSet ds, string optionName, int defalutValue)
        {
            if (ds == null || optionName == null || optionName == "")
            {
                return defalutValue;
            }

            if (!ds.Tables.Contains("POSOption"))
            {
                return defalutValue;
            }
            else
            {
                try
                {
                    DataRow[] rows = ds.Tables["POSOption"].Select("Name = '" + optionName + "'");
                    if (rows.Length == 0)
                    {
                        return defalutValue;
                    }
                    else
                    {
                        if (rows[0]["IntValue"].GetType() == typeof(System.DBNull))
                        {
                            return defalutValue;
                        }
                        // The unboxing cast succeeds only for a boxed Int32. A long or string
                        // stored in IntValue throws, and the default is returned instead; for
                        // example, a Pagination value held as Int64 comes back as the caller's 5.
                        return (int)rows[0]["IntValue"];
                    }
                }
                catch
                {
                    return defalutValue;
                }
            }
        }
        /// <summary>
        /// 设置参数--Boolean型
        /// </summary>
        /// <param name="optionName">参数名称</param>
        /// <param name="setValue">数值</param>
        /// <param name="POSOptionID">ID</param>
        /// <param name="caption">该项说明</param>
        /// <returns></returns>
        public bool SetPOSOptionBool(string optionName, bool setValue, int POSOptionID, string caption)
        {
            // Rejects a missing name or caption with false and no message, which also stops
            // SaveOption.
            if (optionName == null || optionName == "" || caption == null || caption == "")
            {
                return false;
            }
            try
            {
                // Rows are matched by POSOptionID, not by Name, so the name and caption passed in
                // replace those already stored for that ID. The readers look up by Name, so the
                // name last written for an ID is the one they find.
                DataRow[] rows = newDS.Tables["POSOption"].Select("POSOptionID = " + POSOptionID + "");
                if (rows.Length == 0)
                {
                    // A new row fills all three value columns, so the unused ones hold false, 0 or
                    // "" rather than DBNull; OptionType 0 marks a Boolean option.
                    DataRow newRow = newDS.Tables["POSOption"].NewRow();
                    newRow["POSOptionID"] = POSOptionID;
                    newRow["OptionType"] = 0;				//Boolean型
                    newRow["Name"] = optionName;
                    newRow["Caption"] = caption;
                    newRow["BoolValue"] = setValue;
                    newRow["IntValue"] = 0;
                    newRow["StringValue"] = "";
                    newDS.Tables["POSOption"].Rows.Add(newRow);
                    // AcceptChanges commits the edit in memory, so the DataSet keeps no pending
                    // row states between writes.
                    newDS.AcceptChanges();
                    return true;
                }
                else
                {
                    // Only the Boolean column and the metadata change; the other value columns
                    // keep their earlier contents.
                    rows[0]["BoolValue"] = setValue;
                    rows[0]["OptionType"] = 0;				//Boolean型
                        rows[0]["Name"] = optionName;
                        rows[0]["Caption"] = caption;
                        newDS.AcceptChanges();
                        return true;
                }
            }
            catch
            {
                // Any failure, such as a null newDS or a missing POSOption table, shows the
                // caption and returns false.
                MessageBox.Show(caption + "--参数设置出错", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }


        }
        /// <summary>
        /// 设置参数--string型
        /// </summary>
        /// <param name="optionName">参数名称</param>
        /// <param name="setValue">数值</param>
        /// <param name="POSOptionID">ID</param>
        /// <param name="caption">该项说明</param>
        /// <returns></returns>
        public bool SetPOSOptionString(string optionName, string setValue, int POSOptionID, string caption)
        {
            // A null value is rejected but "" is accepted, so empty ID fields are saved as empty
            // strings.
            if (optionName == null || optionName == "" || setValue == null || caption == null || caption == "")
            {
                return false;
            }
            try
            {
                DataRow[] rows = newDS.Tables["POSOption"].Select("POSOptionID = " + POSOptionID + "");
                if (rows.Length == 0)
                {
                    DataRow newRow = newDS.Tables["POSOption"].NewRow();
                    newRow["POSOptionID"] = POSOptionID;
                    // OptionType 2 marks a string option; BoolValue and IntValue get neutral
                    // values, so they are never DBNull.
                    newRow["OptionType"] = 2;				//String型
                    newRow["Name"] = optionName;
                    newRow["Caption"] = caption;
                    newRow["BoolValue"] = false;
                    newRow["IntValue"] = 0;
                    newRow["StringValue"] = setValue;
                    newDS.Tables["POSOption"].Rows.Add(newRow);
                    newDS.AcceptChanges();
                    return true;
                }
                else
                {
                    rows[0]["StringValue"] = setValue;
                    rows[0]["OptionType"] = 2;				//String型
                    rows[0]["Name"] = optionName;
                    rows[0]["Caption"] = caption;
                    newDS.AcceptChanges();
                    return true;
                }
            }
            catch (Exception err)
            {
                // Unlike the Boolean and integer writers, this message also carries the exception
                // text.
                MessageBox.Show(caption + "--参数设置出错" + err.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }


        }
        /// <summary>
        /// 设置参数--Int型
        /// </summary>
        /// <param name="optionName">参数名称</param>
        /// <param name="setValue">数值</param>
        /// <param name="POSOptionID">ID</param>
        /// <param name="caption">该项说明</param>
        /// <returns></returns>
        public bool SetPOSOptionInt(string optionName, int setValue, int POSOptionID, string caption)
        {
            // The integer value itself is never checked; only the name and caption must be
            // present.
            if (optionName == null || optionName == "" || caption == null || caption == "")
            {
                return false;
            }
            try
            {
                DataRow[] rows = newDS.Tables["POSOption"].Select("POSOptionID = " + POSOptionID + "");
                if (rows.Length == 0)
                {
                    DataRow newRow = newDS.Tables["POSOption"].NewRow();
                    newRow["POSOptionID"] = POSOptionID;
                    // OptionType 1 marks an integer option.
                    newRow["OptionType"] = 1;				//Int型
                    newRow["Name"] = optionName;
                    newRow["Caption"] = caption;
                    newRow["BoolValue"] = false;
                    newRow["IntValue"] = setValue;
                    newRow["StringValue"] = "";
                    newDS.Tables["POSOption"].Rows.Add(newRow);
                    newDS.AcceptChanges();
                    return true;
                }
                else
                {
                    rows[0]["IntValue"] = setValue;
                    rows[0]["OptionType"] = 1;				//Int型
                    rows[0]["Name"] = optionName;
                    rows[0]["Caption"] = caption;
                    newDS.AcceptChanges();
                    return true;
                }
            }
            catch
            {
                MessageBox.Show(caption + "--参数设置出错", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
        }
        /// <summary>
        /// 保存参数值
        /// </summary>
        private void button1_Click(object sender, System.EventArgs e)
        {
            // SaveOption fills newDS first, and only if it returns true is the DataSet written to
            // disk and the form closed. On false, the file stays unchanged and the form stays
            // open, although newDS keeps the edits made before the failing step.
            try
            {
                //把参数设置写到内存中
                if (SaveOption())
                {
                    //把参数写到磁盘中(默认路径中)
                    user.SetOption(newDS, "POSOption.xml");
                    this.Close();
                }
            }
            catch (Exception err)
            {
                // Also catches the FormatException that SaveOption's Convert.ToInt32 calls throw
                // on empty or non-numeric input.
                MessageBox.Show("参数设置出错--"+err.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// 装入POSOption.xml文件
        /// 
        /// 参数设置分成 5 种类型
        ///		OptionType:0		Boolean型
        ///		OptionType:1		Int型
        ///		OptionType:2		String型
        ///		OptionType:3		Date型
        ///		OptionType:4		Time型
        /// </summary>
        private void InitPOSOption()
        {
            try
            {
                // The option file is read through the User proxy under the fixed name
                // POSOption.xml.
                newDS = user.GetOption("POSOption.xml");
                // Without a POSOption table, the readers and writers cannot work, so the user is
                // warned and the form closes.
                if (!newDS.Tables.Contains("POSOption"))
                {
                    MessageBox.Show("获取参数设置过程出错：没能获得参数配置文件中的数据", "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.Close();
                }
            }
            catch (Exception err)
            {
                MessageBox.Show("获取参数设置过程出错：" + err.Message, "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.Close();
            }
        }
        /// <summary>
        /// 给窗口控件赋值
        /// </summary>
        private void SetControlValue()
        {
            // Starts as null, so when the account name is empty every lookup is skipped and the
            // customer and employee IDs are cleared.
            object result = null;
            //设置账套号表头开始

            this.tBAccountName.Text = GetPOSOptionString(newDS, "DataBaseName", "Business");
            this.StorehouseID.Text = GetPOSOptionString(newDS, "StorehouseID", "");
            // A stored value such as "A,B" is checked one ID at a time against the account's
            // Storehouse table.
            string[] storehouseIDs = this.StorehouseID.Text.Split(',');
            if (this.tBAccountName.Text.Length != 0)
            {
                foreach (string itemid in storehouseIDs)
                {
                    // The account name is wrapped in brackets with "]" doubled. Each ID has its
                    // surrounding quotes stripped and inner quotes doubled before it goes into the
                    // query. A null result means no storehouse matched.
                    result = da.GetDBFieldValue(Sys.User.DataBaseName, "Select Name From [" + this.tBAccountName.Text.Replace("]", "]]") + "]..Storehouse Where StorehouseID = '" + itemid.TrimStart('\'').TrimEnd('\'').Replace("'", "''") + "'");
                    if (result == null)
                    {
                        // Removes an unmatched ID by padding with commas. For example, with "A,B"
                        // and B missing, ",A,B," becomes ",A," and then "A".
                        this.StorehouseID.Text = ("," + this.StorehouseID.Text + ",").Replace("," + itemid + ",", ",").Trim(',');
                    }
                    else
                    {
                        // Each found name is appended as 'Name', so two matches give
                        // 'North','South', after the trailing comma is trimmed below.
                        this.StorehouseName.Text += "'" + result.ToString() + "',";
                    }
                }
                this.StorehouseName.Text = this.StorehouseName.Text.TrimEnd(',');
            }


            this.CustomerID.Text = GetPOSOptionString(newDS, "CustomerID", "");
            if (this.tBAccountName.Text.Length != 0)
            {
                // Same escaping as the storehouse lookup; an empty CustomerID is still queried and
                // normally finds nothing.
                result = da.GetDBFieldValue(Sys.User.DataBaseName, "Select Name From [" + this.tBAccountName.Text.Replace("]", "]]") + "]..Customer Where CustomerID = '" + this.CustomerID.Text.Trim().Replace("'", "''") + "'");
            }
            // No match, including an empty account name, clears the stored customer ID, so it is
            // saved back empty.
            if (result == null)
            {
                this.CustomerID.Text = "";
            }
            else
            {
                this.CustomerName.Text = result.ToString();
            }
            this.EmployeeID.Text = GetPOSOptionString(newDS, "EmployeeID", "");
            if (this.tBAccountName.Text.Length != 0)
            {
                // Same lookup for the employee; with an empty account name, the null left over
                // from the customer step clears the ID.
                result = da.GetDBFieldValue(Sys.User.DataBaseName, "Select Name From [" + this.tBAccountName.Text.Replace("]", "]]") + "]..Employee Where EmployeeID = '" + this.EmployeeID.Text.Trim().Replace("'", "''") + "'");
            }
            if (result == null)
            {
                this.EmployeeID.Text = "";
            }
            else
            {
                this.EmployeeName.Text = result.ToString();
            }
            //设置账套号表头结束

            //允许使用划价单
            cBAllowRecipe.Checked = GetPOSOptionBool(newDS, "AllowRecipe", false);
            // The prescription-slip option is shown only when the version name, trimmed and
            // lower-cased, is "medicine". Its value is still loaded and saved in every version.
            if (Sys.Version.DBVerName.Trim().ToLower() != "medicine")
            {
                cBAllowRecipe.Visible = false;
            }

            cBGroupStorehouse.Checked = GetPOSOptionBool(newDS, "PrintGroupStorehouse", false);
            cBGroupLocation.Checked = GetPOSOptionBool(newDS, "PrintGroupLocation", false);


            //允许选择..
            this.cBStorehouse.Checked = GetPOSOptionBool(newDS, "CheckStorehouse", false);
            this.cBCustomer.Checked = GetPOSOptionBool(newDS, "CheckCustomer", false);
            this.cBEmployee.Checked = GetPOSOptionBool(newDS, "CheckEmployee", false);
            //允许打印..
            this.cBPrint.Checked = GetPOSOptionBool(newDS, "Print", false);
            this.cBPrintCustom.Checked = GetPOSOptionBool(newDS, "PrintCustom", false);
            this.cBPrintInOnePage.Checked = GetPOSOptionBool(newDS, "PrintInOnePage", false);
            this.cBPrintStorehouse.Checked = GetPOSOptionBool(newDS, "PrintStorehouse", false);
            this.cBPrintEmployee.Checked = GetPOSOptionBool(newDS, "PrintEmployee", false);
            this.cBPrintRePrint.Checked = GetPOSOptionBool(newDS, "RePrint", true);
            //单头单尾
            this.richTextBoxTitle.Text = GetPOSOptionString(newDS, "Title", "");
            this.richTextBoxTrail.Text = GetPOSOptionString(newDS, "Trail", "");
            // Set explicitly because CheckedChanged does not fire when the loaded value equals the
            // designer default of true for cBPrintCustom.
            cBPrintEmployee.Enabled = !cBPrintCustom.Checked;
            cBPrintStorehouse.Enabled = !cBPrintCustom.Checked;
            richTextBoxTitle.Enabled = !cBPrintCustom.Checked;
            richTextBoxTrail.Enabled = !cBPrintCustom.Checked;
            cBGroupStorehouse.Enabled = cBPrintCustom.Checked;
            cBGroupLocation.Enabled = cBPrintCustom.Checked;
            cBPrintInOnePage.Enabled = cBPrintCustom.Checked;


            //是否使用电子称
            checkBoxAllowElec.Checked = GetPOSOptionBool(newDS, "AllowElec", false);
            // Called explicitly because the scale check box starts unchecked, so loading false
            // raises no CheckedChanged event.
            ChangeAllowElecEnable(checkBoxAllowElec.Checked);

            // These defaults apply when an option is absent: mark "09", product digits 1 to 5,
            // weight digits 6 to 8 with 2 decimals, and amount digits 9 to 13.
            this.iTBElecID.Text = GetPOSOptionString(newDS, "ElecID", "09");
            this.iTBElecProductBegin.Text = GetPOSOptionString(newDS, "ElecProductBegin", "1");
            this.iTBElecProductEnd.Text = GetPOSOptionString(newDS, "ElecProductEnd", "5");
            this.iTBElecWeightBegin.Text = GetPOSOptionString(newDS, "ElecWeightBegin", "6");
            this.iTBElecWeightEnd.Text = GetPOSOptionString(newDS, "ElecWeightEnd", "8");
            this.iTBElecWeightDigit.Text = GetPOSOptionString(newDS, "ElecWeightDigit", "2");
            this.iTBElecMoneyBegin.Text = GetPOSOptionString(newDS, "ElecMoneyBegin", "9");
            this.iTBElecMoneyEnd.Text = GetPOSOptionString(newDS, "ElecMoneyEnd", "13");

            this.checkBoxDispartDisplay.Checked = GetPOSOptionBool(newDS, "DispartDisplay", false);
            this.checkBoxProductRepeatAlarm.Checked = GetPOSOptionBool(newDS, "ProductRepeatAlarm", true);
            this.checkBoxDisplayID.Checked = GetPOSOptionBool(newDS, "DisplayID", false);
            this.checkBoxDisplayNegative.Checked = GetPOSOptionBool(newDS, "DisplayNegative", false);
            this.checkBoxDeleteID.Checked = GetPOSOptionBool(newDS, "DeleteID", false);
            this.checkBoxRepairPrice.Checked = GetPOSOptionBool(newDS, "RepairPrice", false);
            this.checkBoxSelectPrice.Checked = GetPOSOptionBool(newDS, "SelectPrice", true);

            this.NewCustomer.Checked = GetPOSOptionBool(newDS, "NewCustomer", true);
            this.NewLeaguer.Checked = GetPOSOptionBool(newDS, "NewLeaguer", true);

            this.checkAllowDiscount.Checked = GetPOSOptionBool(newDS, "AllowDiscount", true);
            // Applies the enabled state directly, for the same reason as the scale switch.
            ChangeAllowDiscountEnable(checkAllowDiscount.Checked);
            this.checkBoxEndReport.Checked = GetPOSOptionBool(newDS, "EndReport", true);
            this.checkAutoIsAcc.Checked = GetPOSOptionBool(newDS, "AutoIsAcc", true);

            // Reads AllowDiscount again with default false. If this changes Checked,
            // checkAllowDiscount_CheckedChanged updates iTBDiscount's enabled state.
            this.checkAllowDiscount.Checked = GetPOSOptionBool(newDS, "AllowDiscount", false);
            // The integer limit is shown as text, with 30 when the option is absent or not stored
            // as an Int32.
            this.iTBDiscount.Text = GetPOSOptionInt(newDS, "DisCount", 30).ToString();

            // Lines per page default to 5 under the same rule.
            this.iTBPagination.Text = GetPOSOptionInt(newDS, "Pagination", 5).ToString();
            this.NewCustomer.Checked = GetPOSOptionBool(newDS, "NewCustomer", true);
            this.NewLeaguer.Checked = GetPOSOptionBool(newDS, "NewLeaguer", true);
        }
        /// <summary>
        /// 保存POSOption.xml文件
        /// </summary>
        private bool SaveOption()
        {
            //设置账套号表头开始
            if (!SetPOSOptionString("DataBaseName", this.tBAccountName.Text, 3, "默认POS账套名称"))
            {
                // Each write that fails returns false at once, so later options are not written
                // and button1_Click does not save the file.
                return false;
            }
            if (!SetPOSOptionString("StorehouseID", this.StorehouseID.Text, 5, "默认仓库"))
            {
                return false;
            }
            if (!SetPOSOptionString("CustomerID", this.CustomerID.Text, 4, "默认客户"))
            {
                return false;
            }
            if (!SetPOSOptionString("EmployeeID", this.EmployeeID.Text, 7, "默认经手人"))
            {
                return false;
            }
            //设置账套号表头结束

            //允许使用划价单
            if (!SetPOSOptionBool("AllowRecipe", cBAllowRecipe.Checked, 43, "允许使用划价单"))
            {
                return false;
            }


            if (!SetPOSOptionBool("PrintGroupStorehouse", this.cBGroupStorehouse.Checked, 38, "按仓库分组"))
            {
                return false;
            }
            if (!SetPOSOptionBool("PrintGroupLocation", this.cBGroupLocation.Checked, 39, "按货位分组"))
            {
                return false;
            }



            //允许选择..
            if (!SetPOSOptionBool("CheckStorehouse", this.cBStorehouse.Checked, 27, "允许选择仓库"))
            {
                return false;
            }
            if (!SetPOSOptionBool("CheckEmployee", this.cBEmployee.Checked, 28, "允许选择仓库"))
            {
                return false;
            }
            if (!SetPOSOptionBool("CheckCustomer", this.cBCustomer.Checked, 29, "允许选择仓库"))
            {
                return false;
            }

            //允许打印..
            if (!SetPOSOptionBool("Print", this.cBPrint.Checked, 34, "允许打印单据"))
            {
                return false;
            }
            if (!SetPOSOptionBool("PrintCustom", this.cBPrintCustom.Checked, 36, "用前台销售单格式打印"))
            {
                return false;
            }
            if (!SetPOSOptionBool("PrintInOnePage", this.cBPrintInOnePage.Checked, 37, "不分页打印"))
            {
                return false;
            }
            if (!SetPOSOptionBool("PrintStorehouse", this.cBPrintStorehouse.Checked, 30, "允许打印仓库"))
            {
                return false;
            }
            if (!SetPOSOptionBool("PrintEmployee", this.cBPrintEmployee.Checked, 31, "允许打印经手人"))
            {
                return false;
            }
            if (!SetPOSOptionString("Title", this.richTextBoxTitle.Text, 32, "单头"))
            {
                return false;
            }
            if (!SetPOSOptionString("Trail", this.richTextBoxTrail.Text, 33, "单尾"))
            {
                return false;
            }
            if (!SetPOSOptionBool("RePrint", this.cBPrintRePrint.Checked, 26, "允许重复打印单据"))
            {
                return false;
            }

            if (!SetPOSOptionBool("AllowElec", this.checkBoxAllowElec.Checked, 10, "使用电子称"))
            {
                return false;
            }
            // The scale position fields are written only while the scale is enabled; otherwise
            // their rows in newDS keep the values loaded from the file.
            if (this.checkBoxAllowElec.Checked)
            {
                if (!SetPOSOptionString("ElecID", this.iTBElecID.Text, 11, "电子称条码标识"))
                {
                    return false;
                }
                if (!SetPOSOptionString("ElecProductBegin", this.iTBElecProductBegin.Text, 12, "商品编码起始位"))
                {
                    return false;
                }
                if (!SetPOSOptionString("ElecProductEnd", this.iTBElecProductEnd.Text, 13, "商品编码结束位"))
                {
                    return false;
                }
                if (!SetPOSOptionString("ElecWeightBegin", this.iTBElecWeightBegin.Text, 14, "重量编码起始位"))
                {
                    return false;
                }
                if (!SetPOSOptionString("ElecWeightEnd", this.iTBElecWeightEnd.Text, 15, "重量编码结束位"))
                {
                    return false;
                }
                if (!SetPOSOptionString("ElecWeightDigit", this.iTBElecWeightDigit.Text, 18, "重量小数位数（单位：千克）"))
                {
                    return false;
                }
                if (!SetPOSOptionString("ElecMoneyBegin", this.iTBElecMoneyBegin.Text, 16, "金额编码起始位"))
                {
                    return false;
                }
                if (!SetPOSOptionString("ElecMoneyEnd", this.iTBElecMoneyEnd.Text, 17, "金额编码结束位"))
                {
                    return false;
                }
            }
            if (!SetPOSOptionBool("DispartDisplay", this.checkBoxDispartDisplay.Checked, 1, "分屏显示查询资料"))
            {
                return false;
            }
            if (!SetPOSOptionBool("ProductRepeatAlarm", this.checkBoxProductRepeatAlarm.Checked, 9, "重复销售提示"))
            {
                return false;
            }

            if (!SetPOSOptionBool("DisplayID", this.checkBoxDisplayID.Checked, 21, "是否有顾显"))
            {
                return false;
            }
            if (!SetPOSOptionBool("DisplayNegative", this.checkBoxDisplayNegative.Checked, 25, "是否显示库存数"))
            {
                return false;
            }
            if (!SetPOSOptionBool("DeleteID", this.checkBoxDeleteID.Checked, 24, "允许删除商品信息"))
            {
                return false;
            }
            if (!SetPOSOptionBool("RepairPrice", this.checkBoxRepairPrice.Checked, 35, "允许修改商品单价"))
            {
                return false;
            }
            if (!SetPOSOptionBool("SelectPrice", this.checkBoxSelectPrice.Checked, 42, "允许选择销售价格"))
            {
                return false;
            }
            if (!SetPOSOptionBool("NewCustomer", this.NewCustomer.Checked, 46, "新建客户是否提示信息"))
            {
                return false;
            }
            if (!SetPOSOptionBool("NewLeaguer", this.NewLeaguer.Checked, 49, "新建会员是否提示信息"))
            {
                return false;
            }
            if (!SetPOSOptionBool("AllowDiscount", this.checkAllowDiscount.Checked, 44, "允许使用统一折扣"))
            {
                return false;
            }
            if (!SetPOSOptionBool("EndReport", this.checkBoxEndReport.Checked, 40, "在交接班时自动打印班报"))
            {
                return false;
            }
            if (!SetPOSOptionBool("AutoIsAcc", this.checkAutoIsAcc.Checked, 41, "前台收款自动进行入账处理"))
            {
                return false;
            }
            // Uses the same POSOptionID 44 as the AllowDiscount write above, so it updates that
            // same row and leaves it named AllowDisCount.
            if (!SetPOSOptionBool("AllowDisCount", this.checkAllowDiscount.Checked, 44, "允许使用统一折扣"))
            {
                return false;
            }
            // Short-circuit evaluation means the discount text is converted only while the
            // discount is allowed. Empty or non-numeric text throws a FormatException, which is
            // handled in button1_Click.
            if (checkAllowDiscount.Checked && !SetPOSOptionInt("DisCount", System.Convert.ToInt32(this.iTBDiscount.Text), 45, "折扣部分限度"))
            {
                return false;
            }
            // Pagination is always converted, so its box must hold digits even when the scale is
            // off and the box is disabled.
            if (!SetPOSOptionInt("Pagination", System.Convert.ToInt32(this.iTBPagination.Text), 47, "按销售个数分页"))
            {
                return false;
            }
            // True is returned only after every write has succeeded.
            return true;
        }
	}
}
