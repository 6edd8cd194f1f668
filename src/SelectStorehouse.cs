/*
 * Shows the warehouses from the Storehouse table in a read-only grid and hands back the one picked
 * through the static sStorehouseID field. The grid is built in code and then filled with the
 * StorehouseID and Name columns. The form has no control box, so only the grid's key handler
 * closes it. Enter on a row with a StorehouseID stores that ID and closes; Esc or any error stores
 * null and closes. Callers read sStorehouseID after the dialog closes.
 */
using System;
using System.Drawing;
using Business.Sys;
using User = Business.Sys.User;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using XmlForm.DataAccessProxy;

namespace Business.BusinessPOS
{
    /// <summary>
    /// SelectStorehouse 的摘要说明。
    /// </summary>
    public class SelectStorehouse : System.Windows.Forms.Form
    {
        C1.Win.C1TrueDBGrid.C1TrueDBGrid tdb = new C1.Win.C1TrueDBGrid.C1TrueDBGrid();
        DataSet dsStorehouse = null;
        DataAccess da = new DataAccess();
        /// <summary>
        /// Static, so the result outlives the form and is shared by every instance. Opening a new
        /// dialog does not clear it; only Esc or an error sets it to null.
        /// </summary>
        public static string sStorehouseID = null;
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.Container components = null;

        public SelectStorehouse()
        {
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();

            try
            {

                // The grid is created and its key handler wired before loading, so the grid is on
                // the form even when the load returns early or fails.
                CreateDBGrid();
                // The query leaves out rows whose StorehouseID is '%'.
                string sSQL = "select StorehouseID,Name from Storehouse Where StorehouseID <> '%'";
                dsStorehouse = da.DataSetLoad(User.HostName, "Storehouse", sSQL);


                // If the table is missing or empty, the grid stays unbound and shows only empty
                // rows.
                if (!dsStorehouse.Tables.Contains("Storehouse")) return;
                if (dsStorehouse.Tables["Storehouse"].Rows.Count == 0) return;

                tdb.DataSource = dsStorehouse;
                tdb.DataMember = "Storehouse";

                // Columns are set by position, so this relies on the query's order: StorehouseID
                // first, Name second.
                tdb.Splits[0].DisplayColumns[0].Width = 178;
                tdb.Columns[0].Caption = "仓库编号";
                tdb.Splits[0].DisplayColumns[0].HeadingStyle.HorizontalAlignment = C1.Win.C1TrueDBGrid.AlignHorzEnum.Center;
                tdb.Splits[0].DisplayColumns[1].Width = 200;
                tdb.Columns[1].Caption = "名称";
                tdb.Splits[0].DisplayColumns[1].HeadingStyle.HorizontalAlignment = C1.Win.C1TrueDBGrid.AlignHorzEnum.Center;
                tdb.Splits[0].DisplayColumns[1].Style.HorizontalAlignment = C1.Win.C1TrueDBGrid.AlignHorzEnum.Near;

            }
            catch (Exception e)
            {
                // A load failure is shown; the dialog opens with an unbound grid and a null result.
                sStorehouseID = null;
                MessageBox.Show("读取仓库列表出错：" + e.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }


        }


        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码
        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(398, 165);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectStorehouse";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "选择仓库";

        }
        #endregion

        private void CreateDBGrid()
        {
            tdb.SetBounds(8, 8, 384, 152);
            tdb.RecordSelectors = false;
            tdb.EmptyRows = true;
            tdb.MarqueeStyle = C1.Win.C1TrueDBGrid.MarqueeEnum.FloatingEditor;

            // 设置数据列的一些属性
            tdb.AllowAddNew = false;
            tdb.AllowDelete = false;
            // With adding, deleting and updating turned off, the grid can only be browsed, and the
            // key handler is the only way to pick a row.
            tdb.AllowUpdate = false;
            tdb.AllowRowSelect = true;
            tdb.AllowRowSizing = C1.Win.C1TrueDBGrid.RowSizingEnum.None;
            tdb.AllowColSelect = false;
            tdb.AllowColMove = false;

            tdb.BackColor = Color.White;
            tdb.KeyDown += new System.Windows.Forms.KeyEventHandler(SelectedStorehouse);
            this.Controls.Add(tdb);
        }
        private void SelectedStorehouse(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            try
            {
                C1.Win.C1TrueDBGrid.C1TrueDBGrid  dbgrid1 = (C1.Win.C1TrueDBGrid.C1TrueDBGrid)sender;
                //取消选择
                if (e.KeyCode == Keys.Escape)
                {	//退出Esc
                    sStorehouseID = null;
                    this.Close();
                }
                //选定并且关闭窗口
                if ((e.KeyCode == Keys.Enter) && ((dbgrid1.Columns["StorehouseID"].CellValue(dbgrid1.Row)).GetType() != typeof(System.DBNull)))
                {	//退出Enter
                    // Enter gets here only when the current row's StorehouseID cell is not DBNull;
                    // Enter on a row without one leaves the dialog open.
                    sStorehouseID = dbgrid1.Columns["StorehouseID"].CellValue(dbgrid1.Row).ToString();
                    this.Close();
                }
            }
            catch
            {
                // Any exception, such as a sender that is not a TrueDBGrid, ends the dialog with a
                // null result.
                sStorehouseID = null;
                this.Close();
            }
        }

    }
}
