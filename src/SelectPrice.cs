/*
 * Lets the cashier choose which selling price the POS form uses. When built with a POS, it reads
 * the first split of that form's product grid and adds one radio button for each column whose data
 * field starts with "price". It then checks the button whose name equals the POS's current
 * SelectPrice value. Each button is named after its data field, so OK writes the checked button's
 * name back to SelectPrice, while Cancel leaves it unchanged. The dialog grows taller as buttons
 * are added, and Enter moves focus the way Tab does.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Business.BusinessPOS
{
    /// <summary>
    /// SelectPrice 的摘要说明。
    /// </summary>
    public class SelectPrice : System.Windows.Forms.Form
    {
        private System.Windows.Forms.GroupBox gBSelectPrice;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Button bCancel;
        /// <summary>
        /// The POS form whose SelectPrice value is read on load and written on OK; only the
        /// constructor that takes a POS sets it.
        /// </summary>
        private POS InPOS = null;
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.Container components = null;

        public SelectPrice()
        {
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();

        }

        public SelectPrice(POS pos)
        {
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();

            InPOS = pos;
            // Must run after InitializeComponent, since it adds buttons to the group box and moves
            // bOk and bCancel.
            SetPriceRadioButtons();
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows 窗体设计器生成的代码
        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.gBSelectPrice = new System.Windows.Forms.GroupBox();
            this.bOk = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // gBSelectPrice
            // 
            this.gBSelectPrice.Location = new System.Drawing.Point(8, 8);
            this.gBSelectPrice.Name = "gBSelectPrice";
            this.gBSelectPrice.Size = new System.Drawing.Size(240, 152);
            this.gBSelectPrice.TabIndex = 0;
            this.gBSelectPrice.TabStop = false;
            this.gBSelectPrice.Text = "价格选项";
            // 
            // bOk
            // 
            this.bOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bOk.Location = new System.Drawing.Point(48, 168);
            this.bOk.Name = "bOk";
            this.bOk.TabIndex = 1;
            this.bOk.Text = "[&E]确定";
            this.bOk.Click += new System.EventHandler(this.button1_Click);
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Location = new System.Drawing.Point(136, 168);
            this.bCancel.Name = "bCancel";
            this.bCancel.TabIndex = 1;
            this.bCancel.Text = "[&C]取消";
            this.bCancel.Click += new System.EventHandler(this.button2_Click);
            // 
            // SelectPrice
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(256, 197);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.gBSelectPrice);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectPrice";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "销售价格选择";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SelectPrice_KeyDown);
            this.ResumeLayout(false);

        }
        #endregion

        //根据表列格式设置销售价格选择按钮
        private void SetPriceRadioButtons()
        {
            try
            {
                if (InPOS == null)
                {
                    AddPriceRadioButton(0, InPOS.SelectPrice, "默认销售价格");
                    return;
                }
                if (InPOS.TDBGridSelectProduct == null)
                {
                    AddPriceRadioButton(0, InPOS.SelectPrice, "默认销售价格");
                    return;
                }
                int k = 0;
                // Buttons appear in the display order of the grid's first split.
                foreach (C1.Win.C1TrueDBGrid.C1DisplayColumn dc in InPOS.TDBGridSelectProduct.Splits[0].DisplayColumns)
                {
                    string sField = dc.DataColumn.DataField;
                    // Fields shorter than five characters are skipped so Substring cannot run past
                    // the end. The prefix test ignores case, so "PriceA" and "PRICE2" qualify
                    // while "Cost" does not.
                    if (sField.Length < 5) continue;
                    if (sField.Substring(0, 5).ToLower() != "price") continue;
                    string sTitle = dc.DataColumn.Caption;
                    AddPriceRadioButton(k, sField, sTitle);
                    k++;
                }
                // With no price column found, a single button named after the current SelectPrice
                // value keeps the dialog usable.
                if (k == 0) AddPriceRadioButton(0, InPOS.SelectPrice, "默认销售价格");
                // Every added button is checked when it is created, so until this runs the last
                // one stays checked. If no button name matches SelectPrice, that last one remains
                // the choice.
                FocusPriceRadioButton();
            }
            catch (Exception Err)
            {
                System.Windows.Forms.MessageBox.Show("初始化销售价格选择窗口错误: " + Err.Message);
            }
        }

        //动态加入销售价格选择按钮
        private void AddPriceRadioButton(int iCount, string sName, string sTitle)
        {
            try
            {
                System.Windows.Forms.RadioButton rb = new RadioButton();
                rb.Name = sName;
                rb.Text = sTitle;
                // Buttons sit 32 pixels apart: for iCount 2 the top is 16 + 64 = 80.
                rb.SetBounds(56, 16 + 32 * (iCount), 160, 24);
                gBSelectPrice.Controls.Add(rb);
                // The group box, form and buttons are resized on every call so the layout fits the
                // buttons added so far. For iCount 2 the box is 112 high, the form 184, and both
                // buttons move to a top of 128.
                gBSelectPrice.Height = 16 + 32 * (iCount + 1);
                this.Height = gBSelectPrice.Height + 72;
                bOk.SetBounds(bOk.Bounds.X, gBSelectPrice.Height + 16, bOk.Width, bOk.Height);
                bCancel.SetBounds(bCancel.Bounds.X, gBSelectPrice.Height + 16, bCancel.Width, bCancel.Height);
                // Radio buttons that share the group box uncheck each other, so only the newest
                // stays checked.
                rb.Checked = true;
            }
            catch (Exception Err)
            {
                throw (Err);
            }
        }

        //定位到已设置的销售价格
        private void FocusPriceRadioButton()
        {
            try
            {
                Type t;
                foreach (Control c in gBSelectPrice.Controls)
                {
                    t = c.GetType();
                    if (t != typeof(RadioButton)) continue;
                    // Matching is by control name, which holds the data field passed to
                    // AddPriceRadioButton.
                    if (c.Name == InPOS.SelectPrice)
                    {
                        RadioButton rb = (RadioButton)c;
                        rb.Checked = true;
                        break;
                    }
                }
            }
            catch (Exception Err)
            {
                throw Err;
            }
        }
        // 选择销售价格
        private void SelectPriceRadioButton()
        {
            try
            {
                Type t;
                foreach (Control c in gBSelectPrice.Controls)
                {
                    t = c.GetType();
                    if (t != typeof(RadioButton)) continue;
                    if (((RadioButton)c).Checked == true)
                    {
                        // Only the first checked button is taken; radio buttons in one container
                        // leave at most one checked.
                        InPOS.SelectPrice = c.Name;
                        break;
                    }
                }
            }
            catch (Exception Err)
            {
                System.Windows.Forms.MessageBox.Show("选择销售价格错误: " + Err.Message);
            }
        }
        // 取消按钮的处理
        private void button2_Click(object sender, System.EventArgs e)
        {
            // bCancel's DialogResult is Cancel, so the dialog ends with Cancel and SelectPrice
            // keeps its earlier value.
            this.Close();
        }
        //确定按钮的处理
        private void button1_Click(object sender, System.EventArgs e)
        {
            // The choice is stored before closing; the caller sees bOk's DialogResult of OK.
            SelectPriceRadioButton();
            this.Close();

        }

        private void SelectPrice_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // KeyPreview is on, so Enter pressed on any control reaches this handler and also
            // moves focus to the next control, as Tab would.
            if (e.KeyData == Keys.Enter)
                SendKeys.Send("{TAB}");
        }
    }
}
