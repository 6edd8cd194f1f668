/*
 * Handles the cashier screen's button actions on the open sales sheet, which is one header row
 * (row 0 of the main table) plus detail rows in the child table, with the grid tdb on the current
 * detail row. Customer and member creation take the name typed into tBProductCode. They either
 * insert it and open a selection list, or link an existing or new ID to the header in memory and
 * in OutSheet. Quantity and price edits change one detail row, write it straight to the database
 * and pass old and new values to the header-total helpers. SumPTAmount instead rebuilds the totals
 * from scratch.
 */
using System;
using System.Data;
using System.Windows.Forms;
namespace Business.BusinessPOS
{
    /// <summary>
    /// 收银的摘要说明。
    /// </summary>
    public partial class POS : XmlForm.XSheet.XSheet
    {
        /// <summary>
        /// Creates or reuses a customer from the name in tBProductCode. With the NewCustomer POS
        /// option on, it only inserts a brand-new name and then switches to the customer selection
        /// list, without touching the sheet. With the option off, an existing name (after
        /// confirmation) or a newly inserted one is written into the header's CustomerID and into
        /// OutSheet, and the text box is cleared. Posted and return sheets are refused before any
        /// of this.
        /// </summary>
        public void OperateCreateCustomer()//新增客户
        {
            // Returns silently while bPrintOrAcc is set, before any check or message.
            if (bPrintOrAcc) return;
            try
            {
                object o = null;
                #region 判断条件
                // IsAcc and IsRed are read from header row 0, so the main table must already hold
                // a row; an empty table throws here and lands in the catch at the end.
                if (Convert.ToBoolean(DataSet.Tables[this.MainTableName].Rows[0]["IsAcc"]))
                {
                    MessageBox.Show("该单据已经入账,不能进行增加新客户操作", "提示", MessageBoxButtons.OK,
                           MessageBoxIcon.Information);
                    return;
                }
                if (Convert.ToBoolean(DataSet.Tables[this.MainTableName].Rows[0]["IsRed"]))
                {
                    MessageBox.Show("该单据为退货单,不能进行增加新客户操作", "提示", MessageBoxButtons.OK,
                           MessageBoxIcon.Information);
                    return;
                }
                // The flags above come from the loaded copy of the header; IsAcc() is checked as
                // well, since its message covers the sheet having been posted by another user.
                if (IsAcc())
                {
                    MessageBox.Show("该单据已经被别人入账，不能新增客户", "提示", MessageBoxButtons.OK,
                                        MessageBoxIcon.Information);
                    return;
                }
                #endregion

                // Option branch: only a name not yet in Customer is accepted, and every path
                // through it returns before the linking code further down.
                if (GetPOSOptionBool("NewCustomer", false))
                {
                    if (MessageBox.Show("是否按输入名称添加新用户", "提示", MessageBoxButtons.YesNo,
                      MessageBoxIcon.Information) != DialogResult.Yes) return;
                    if (tBProductCode.Text.Trim() == "")
                    {
                        MessageBox.Show("请先添入正确的客户名称", "提示", MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                        return;
                    }
                    // Apostrophes in the name are doubled so it stays one SQL string literal, e.g.
                    // A'B is sent as 'A''B'.
                    o = DAP.GetDBFieldValue(Business.Sys.User.DataBaseName, "Select CustomerID From Customer Where Name = '" +
                        this.tBProductCode.Text.Trim().Replace("'", "''") + "'");
                    if (o != null)
                    {
                        MessageBox.Show("该客户名称已经存在,请在客户列表中选择", "提示", MessageBoxButtons.OK,
                 MessageBoxIcon.Information);
                        return;
                    }
                    string NID;
                    // Keeps asking GetTableID for an ID until the lookup in Customer returns null,
                    // so an ID that is already taken is skipped; the loop has no other exit.
                    do
                    {
                        // The ID comes through the HostName connection, while the existence check
                        // runs against DataBaseName.
                        NID = DAP.GetTableID(Business.Sys.User.HostName, "Customer");
                        o = DAP.GetDBFieldValue(Business.Sys.User.DataBaseName, "Select CustomerID From Customer Where CustomerID = '" +
                            NID + "'");
                    } while (o != null);
                    string strSql = "Insert into Customer (CustomerID,Name) Values ('"
                        + NID + "','" + this.tBProductCode.Text.Trim().Replace("'", "''") + "')";
                    // ExecSQL's result gates the refresh; when it reports failure this branch
                    // returns without a message, unlike the branch below.
                    if (DAP.ExecSQL(Business.Sys.User.DataBaseName, strSql))
                    {
                        // The local Customer table is reloaded only if this form holds one; the
                        // grid then switches to the customer selection list so the cashier can
                        // pick the new entry.
                        if (DataSet.Tables.Contains("Customer"))
                        {
                            Requery("Customer");
                            RefreshDataView(TableCustomer);

                            ChangeGridState(States.SelectCustomer.ToString());
                        }
                    }
                    return;
                }
                if (this.tBProductCode.Text.Trim() == "")
                {
                    MessageBox.Show("请先添入正确的客户名称", "提示", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                    return;
                }

                // Option off: a name that already exists is allowed, but only after the cashier
                // confirms reusing it.
                o = DAP.GetDBFieldValue(Business.Sys.User.DataBaseName, "Select CustomerID From Customer Where Name = '" +
                    this.tBProductCode.Text.Trim().Replace("'", "''") + "'");
                if (o != null && MessageBox.Show("此用户名已存在，是否继续使用该客户名称？", "提示", MessageBoxButtons.YesNo,
                     MessageBoxIcon.Information) != DialogResult.Yes) return;

                // Any count above zero means an existing record is linked instead of inserting
                // another; if several share the name, the ID the database returns for the
                // following query is used.
                o = DAP.GetDBFieldValue(Business.Sys.User.DataBaseName, "Select Count(*) From Customer Where Name = '" +
                   this.tBProductCode.Text.Trim().Replace("'", "''") + "'");
                if (Convert.ToInt32(o) > 0)
                {
                    o = DAP.GetDBFieldValue(Business.Sys.User.DataBaseName, "Select CustomerID From Customer Where Name = '" +
                        this.tBProductCode.Text.Trim().Replace("'", "''") + "'");
                    string strID = o.ToString();

                    // The header gets the ID in memory and OutSheet gets it in the database, whose
                    // result is not checked; AcceptChanges then marks the header row unchanged so
                    // the edit is not left pending.
                    if (DataSet.Tables[this.MainTableName].Columns.Contains("CustomerID"))
                    {
                        DataSet.Tables[this.MainTableName].Rows[0]["CustomerID"] = strID;
                        string sSql = "Update OutSheet Set CustomerID = '" + strID
                            + "' Where SheetID = '" + DataSet.Tables[this.MainTableName].Rows[0]["SheetID"].ToString() + "'";
                        DAP.ExecuteSQL(Business.Sys.User.HostName, sSql);
                        DataSet.Tables[this.MainTableName].AcceptChanges();
                    }
                    // DoEvents lets queued UI messages run before the box is cleared for the next
                    // entry; clearing happens even when the header has no CustomerID column.
                    System.Windows.Forms.Application.DoEvents();
                    this.tBProductCode.Text = "";
                    this.tBProductCode.Refresh();
                    return;

                }
                string NewID;
                // Same ID search as in the option branch.
                do
                {
                    NewID = DAP.GetTableID(Business.Sys.User.HostName, "Customer");
                    o = DAP.GetDBFieldValue(Business.Sys.User.DataBaseName, "Select CustomerID From Customer Where CustomerID = '" +
                        NewID + "'");
                } while (o != null);
                string sInsertSql = "Insert into Customer (CustomerID,Name) Values ('"
                    + NewID + "','" + this.tBProductCode.Text.Trim().Replace("'", "''") + "')";
                if (DAP.ExecSQL(Business.Sys.User.DataBaseName, sInsertSql))
                {
                    // Linking and clearing happen only when the form holds a Customer table;
                    // without it the customer is inserted, but the sheet keeps its CustomerID and
                    // the name stays in the box.
                    if (DataSet.Tables.Contains("Customer"))
                    {
                        Requery("Customer");
                        RefreshDataView(TableCustomer);

                        if (DataSet.Tables[this.MainTableName].Columns.Contains("CustomerID"))
                        {
                            DataSet.Tables[this.MainTableName].Rows[0]["CustomerID"] = NewID;
                            string sSql = "Update OutSheet Set CustomerID = '" + NewID
                                + "' Where SheetID = '" + DataSet.Tables[this.MainTableName].Rows[0]["SheetID"].ToString() + "'";
                            DAP.ExecuteSQL(Business.Sys.User.HostName, sSql);
                            DataSet.Tables[this.MainTableName].AcceptChanges();
                        }
                        System.Windows.Forms.Application.DoEvents();
                        this.tBProductCode.Text = "";
                        this.tBProductCode.Refresh();
                    }
                }
                else
                {
                    // Reached only when the insert reports failure; exceptions from any step above
                    // go to the catch instead.
                    MessageBox.Show("新建客户: " + this.tBProductCode.Text.Trim() + " 错误", "提示", MessageBoxButtons.OK,
                       MessageBoxIcon.Information);
                }
            }
            catch (Exception err)
            {
                MessageBox.Show("新建客户: " + this.tBProductCode.Text.Trim() + " 错误    " + err.Message, "提示", MessageBoxButtons.OK,
                                       MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// Same flow as OperateCreateCustomer for members: Leaguer table, LeaguerID column, the
        /// NewLeaguer option and the SelectLeaguer grid state. The one difference is how the option
        /// branch builds the new ID literal.
        /// </summary>
        public void OperateCreateLeaguer()//新建会员
        {
            if (bPrintOrAcc) return;
            try
            {
                object o = null;
                #region 判断条件
                if (Convert.ToBoolean(DataSet.Tables[this.MainTableName].Rows[0]["IsAcc"]))
                {
                    MessageBox.Show("该单据已经入账,不能进行增加新会员操作", "提示", MessageBoxButtons.OK,
                           MessageBoxIcon.Information);
                    return;
                }
                if (Convert.ToBoolean(DataSet.Tables[this.MainTableName].Rows[0]["IsRed"]))
                {
                    MessageBox.Show("该单据为退货单,不能进行增加新会员操作", "提示", MessageBoxButtons.OK,
                           MessageBoxIcon.Information);
                    return;
                }
                if (IsAcc())
                {
                    MessageBox.Show("该单据已经被别人入账，不能新增会员", "提示", MessageBoxButtons.OK,
                                        MessageBoxIcon.Information);
                    return;
                }

                #endregion

                // Option branch: a new name is inserted and the member list is shown; the sheet is
                // not linked.
                if (GetPOSOptionBool("NewLeaguer", false))
                {
                    if (MessageBox.Show("是否按输入名称添加新会员", "提示", MessageBoxButtons.YesNo,
                      MessageBoxIcon.Information) != DialogResult.Yes) return;
                    if (tBProductCode.Text.Trim() == "")
                    {
                        MessageBox.Show("请先添入正确的会员名称", "提示", MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                        return;
                    }
                    o = DAP.GetDBFieldValue(Business.Sys.User.DataBaseName, "Select LeaguerID From Leaguer Where Name = '" +
                        this.tBProductCode.Text.Trim().Replace("'", "''") + "'");
                    if (o != null)
                    {
                        MessageBox.Show("该会员名称已经存在,请在会员列表中选择", "提示", MessageBoxButtons.OK,
                 MessageBoxIcon.Information);
                        return;
                    }
                    string NID;
                    do
                    {
                        NID = DAP.GetTableID(Business.Sys.User.HostName, "Leaguer");
                        // Here NID becomes a finished SQL literal: a non-empty ID is quoted, while
                        // an empty one becomes unquoted null. Under standard SQL null semantics
                        // the lookup then matches no row, so the loop ends at once and the insert
                        // stores a null LeaguerID.
                        if (NID == "") NID = "null"; else NID = "'" + NID + "'";
                        o = DAP.GetDBFieldValue(Business.Sys.User.DataBaseName, "Select LeaguerID From Leaguer Where LeaguerID = " +
                            NID + "");
                    } while (o != null);
                    string strSql = "Insert into Leaguer (LeaguerID,Name) Values (" + NID + ",'" + this.tBProductCode.Text.Trim().Replace("'", "''") + "')";
                    if (DAP.ExecSQL(Business.Sys.User.DataBaseName, strSql))
                    {
                        if (DataSet.Tables.Contains("Leaguer"))
                        {
                            Requery("Leaguer");
                            RefreshDataView(TableLeaguer);

                            ChangeGridState(States.SelectLeaguer.ToString());
                        }
                    }
                    return;
                }
                if (this.tBProductCode.Text.Trim() == "")
                {
                    MessageBox.Show("请先添入正确的会员名称", "提示", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                    return;
                }

                o = DAP.GetDBFieldValue(Business.Sys.User.DataBaseName, "Select LeaguerID From Leaguer Where Name = '" +
                    this.tBProductCode.Text.Trim().Replace("'", "''") + "'");
                // Option off: reuse of an existing member name needs the cashier's confirmation.
                if (o != null && MessageBox.Show("此会员名已存在，是否继续使用该会员名称？", "提示", MessageBoxButtons.YesNo,
                     MessageBoxIcon.Information) != DialogResult.Yes) return;

                o = DAP.GetDBFieldValue(Business.Sys.User.DataBaseName, "Select Count(*) From Leaguer Where Name = '" +
                   this.tBProductCode.Text.Trim().Replace("'", "''") + "'");
                // A positive count links the existing member to the header and OutSheet instead of
                // inserting a duplicate.
                if (Convert.ToInt32(o) > 0)
                {
                    o = DAP.GetDBFieldValue(Business.Sys.User.DataBaseName, "Select LeaguerID From Leaguer Where Name = '" +
                        this.tBProductCode.Text.Trim().Replace("'", "''") + "'");
                    string strID = o.ToString();

                    if (DataSet.Tables[this.MainTableName].Columns.Contains("LeaguerID"))
                    {
                        DataSet.Tables[this.MainTableName].Rows[0]["LeaguerID"] = strID;
                        string sSql = "Update OutSheet Set LeaguerID = '" + strID
                            + "' Where SheetID = '" + DataSet.Tables[this.MainTableName].Rows[0]["SheetID"].ToString() + "'";
                        DAP.ExecuteSQL(Business.Sys.User.HostName, sSql);
                        DataSet.Tables[this.MainTableName].AcceptChanges();
                    }
                    System.Windows.Forms.Application.DoEvents();
                    this.tBProductCode.Text = "";
                    this.tBProductCode.Refresh();
                    return;

                }
                string NewID;
                // The ID here is always quoted, unlike the option branch above.
                do
                {
                    NewID = DAP.GetTableID(Business.Sys.User.HostName, "Leaguer");
                    o = DAP.GetDBFieldValue(Business.Sys.User.DataBaseName, "Select LeaguerID From Leaguer Where LeaguerID = '" +
                        NewID + "'");
                } while (o != null);
                string sInsertSql = "Insert into Leaguer (LeaguerID,Name) Values ('" + NewID + "','" + this.tBProductCode.Text.Trim().Replace("'", "''") + "')";
                if (DAP.ExecSQL(Business.Sys.User.DataBaseName, sInsertSql))
                {
                    // Linking the new member and clearing the box depend on the form holding a
                    // Leaguer table.
                    if (DataSet.Tables.Contains("Leaguer"))
                    {
                        Requery("Leaguer");
                        RefreshDataView(TableLeaguer);

                        if (DataSet.Tables[this.MainTableName].Columns.Contains("LeaguerID"))
                        {
                            DataSet.Tables[this.MainTableName].Rows[0]["LeaguerID"] = NewID;
                            string sSql = "Update OutSheet Set LeaguerID = '" + NewID
                                + "' Where SheetID = '" + DataSet.Tables[this.MainTableName].Rows[0]["SheetID"].ToString() + "'";
                            DAP.ExecuteSQL(Business.Sys.User.HostName, sSql);
                            DataSet.Tables[this.MainTableName].AcceptChanges();
                        }
                        System.Windows.Forms.Application.DoEvents();
                        this.tBProductCode.Text = "";
                        this.tBProductCode.Refresh();
                    }
                }
                else
                {
                    MessageBox.Show("新建会员: " + this.tBProductCode.Text.Trim() + " 错误", "提示", MessageBoxButtons.OK,
                       MessageBoxIcon.Information);
                }
            }
            catch (Exception err)
            {
                MessageBox.Show("新建会员: " + this.tBProductCode.Text.Trim() + " 错误    " + err.Message, "提示", MessageBoxButtons.OK,
                                       MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// Reports whether there is a sheet to work on. It fails only when both the main and child
        /// tables are empty, and then also clears the display and returns the grid to the sale
        /// list. A header without details, or details without a header, still counts as allowed.
        /// </summary>
        public bool GetAllowOperate()
        {
            if (this.DataSet.Tables[this.MainTableName].Rows.Count == 0 && this.DataSet.Tables[this.strChildTableName].Rows.Count == 0)
            {
                MessageBox.Show("没有单据可供处理，请按'F1'键新建单据", "提示", MessageBoxButtons.OK,
                       MessageBoxIcon.Information);
                ClearDisplay();
                ChangeGridState(States.SaleList.ToString());
                return false;
            }
            return true;
        }
        /// <summary>
        /// Works as a two-level escape: from any other grid state it only returns to the sale list,
        /// and from the sale list it accepts pending DataSet changes and closes the form.
        /// </summary>
        public void OperateCancel()//取消
        {
            if (GetGridState() != States.SaleList)
                ChangeGridState(States.SaleList.ToString());
            else
            {
                // AcceptChanges turns every added or modified row into an unchanged one and
                // removes deleted rows, so nothing counts as pending when the form closes.
                DataSet.AcceptChanges();
                this.Close();
            }
        }
        /// <summary>
        /// Switches cashier by ending the server session for the current host, asking the
        /// application to exit and starting POS.exe again for a fresh login. Being static, it uses
        /// only Business.Sys.User and no form state.
        /// </summary>
        public static void ChangeOperator()//变更操作用户
        {
            try
            {
                XmlForm.DataAccessProxy.User user = new XmlForm.DataAccessProxy.User();
                user.ServerLogout(Business.Sys.User.HostName);
                Application.DoEvents();
                // Application.Exit only asks the message loops to close once control returns to
                // them, so execution continues and the new process starts before this one ends;
                // POS.exe is given by relative name only.
                Application.Exit();
                System.Diagnostics.Process ps = new System.Diagnostics.Process();
                ps.StartInfo.FileName = "POS.exe";
                ps.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                ps.Start();


            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "提示", MessageBoxButtons.OK,
                   MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// Sets the quantity of the tdb-selected detail row to num. Recipe sheets treat num as a
        /// weight and update RecipeSheetDetail. Other sheets convert num from display to base
        /// units, check it with GetTempQuantity, update OutSheetDetail and pass old and new values
        /// to ChangePTAmountQuantity so the header totals follow.
        /// </summary>
        private void ChangeQuantity(decimal num)
        {
            if (bPrintOrAcc) return;
            // The grid row is captured before any change so the cursor can be restored; it is used
            // directly as the child table's row index.
            int iRow = tdb.Row;
            try
            {
                // Recipe branch: no IsAcc() check is made here.
                if (bIsRecipeSheet)
                {
                    string sBatNo = Convert.ToString(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["BatNo"]);
                    string sProductID = Convert.ToString(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["ProductID"]);
                    string sStorehouseID = Convert.ToString(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["StorehouseID"]);
                    decimal dPackagRef = Convert.ToDecimal(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["PackagRef"]);
                    // Old quantity is Weight divided by PackagRef, e.g. Weight 500 and PackagRef
                    // 250 give 2; a PackagRef of 0 throws DivideByZeroException, which the catch
                    // shows.
                    decimal dOldQuantity = Convert.ToDecimal(this.DataSet.Tables[strChildTableName].Rows[iRow]["Weight"]) / Convert.ToDecimal(this.DataSet.Tables[strChildTableName].Rows[iRow]["PackagRef"]);
                    decimal dOldAmount = Convert.ToDecimal(this.DataSet.Tables[strChildTableName].Rows[iRow]["Amount"]);
                    this.DataSet.Tables[this.strChildTableName].Rows[iRow]["Weight"] = num;
                    // num becomes the new weight and the quantity is derived the same way: num 750
                    // with PackagRef 250 gives 3, and with Price 10 the amount below is 30.
                    this.DataSet.Tables[strChildTableName].Rows[iRow]["Quantity"] = num / dPackagRef;
                    decimal quan = Convert.ToDecimal(this.DataSet.Tables[strChildTableName].Rows[iRow]["Quantity"].ToString());
                    decimal price = Convert.ToDecimal(this.DataSet.Tables[strChildTableName].Rows[iRow]["Price"].ToString());
                    decimal amount = price * quan;
                    string sql;
                    // The new amount is written only to the database row; in the DataSet only
                    // Weight and Quantity change before AcceptChanges.
                    sql = "Update RecipeSheetDetail Set Quantity = " + quan + ", Amount = " + amount
                        + " Where SheetDetailID = '" + this.DataSet.Tables[strChildTableName].Rows[iRow]["SheetDetailID"].ToString() + "'";
                    DAP.ExecuteSQL(Business.Sys.User.HostName, sql);
                    this.DataSet.Tables[this.strChildTableName].AcceptChanges();
                    // Old and new quantity and amount, plus PackagRef, go to the recipe total
                    // helper so the header can be adjusted by the difference.
                    ChangePTAmountQuantityRecipe(dOldQuantity, quan, dOldAmount, amount, dPackagRef);
                }
                else
                {
                    if (IsAcc())
                    {
                        MessageBox.Show("该单据已经被别人入账，不能改变数量", "提示", MessageBoxButtons.OK,
                                            MessageBoxIcon.Information);
                        return;
                    }
                    #region 取所需要的数据
                    decimal dStorehouseNum = Convert.ToDecimal(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["StorehouseNum"]);
                    string sProductID = Convert.ToString(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["ProductID"]);
                    string sStorehouseID = Convert.ToString(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["StorehouseID"]);
                    string sSheetDetailID = Convert.ToString(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["SheetDetailID"]);
                    bool bIsRed = Convert.ToBoolean(this.DataSet.Tables[this.MainTableName].Rows[0]["IsRed"]);
                    string sBatNo;
                    // A batch number is passed only for the medicine database version on
                    // non-recipe sheets; otherwise the stock check gets an empty batch.
                    if (Business.Sys.Version.DBVerName.ToLower() == "medicine")
                    {
                        bool bIsRecipe = Convert.ToBoolean(this.DataSet.Tables[this.MainTableName].Rows[0]["IsRecipe"]);
                        sBatNo = Convert.ToString(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["BatNo"]);
                        if (bIsRecipe) sBatNo = "";
                    }
                    else
                        sBatNo = "";
                    string sUnit = Convert.ToString(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["Unit"]);
                    string sUnitName = Convert.ToString(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["UnitName"]);
                    decimal dUnitRef = Convert.ToDecimal(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["UnitRef"]);
                    decimal dQuantity = num;
                    // When the row's display unit differs from its base unit, num is scaled by
                    // UnitRef, e.g. 2 boxes with UnitRef 12 give 24 base units.
                    if (sUnitName != sUnit)
                        dQuantity = num * dUnitRef;
                    #endregion
                    // GetTempQuantity decides from the base quantity, batch, warehouse, detail ID
                    // and return flag whether the change goes ahead; on false nothing here is
                    // changed.
                    if (GetTempQuantity(sProductID, sBatNo, sStorehouseID, dQuantity, sSheetDetailID, bIsRed))
                    {
                        #region 修改DataSet值
                        // Old values are captured before the write so the header totals can be
                        // moved by the difference.
                        decimal dOldQuantity = Convert.ToDecimal(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["Quantity"]);
                        decimal dOldPTAmount = Convert.ToDecimal(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["PTAmount"]);
                        decimal dOldAmount = Convert.ToDecimal(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["Amount"]);
                        decimal dOldTax = Convert.ToDecimal(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["TaxAmount"]);
                        this.DataSet.Tables[this.strChildTableName].Rows[iRow]["Quantity"] = dQuantity;
                        this.DataSet.Tables[this.strChildTableName].Rows[iRow]["UnitQuantity"] = num;
                        // UnitPrice is the base-unit TaxPrice scaled back up to the display unit,
                        // e.g. 2 times UnitRef 12 gives 24.
                        this.DataSet.Tables[this.strChildTableName].Rows[iRow]["UnitPrice"] = Convert.ToDecimal(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["TaxPrice"]) * dUnitRef;
                        // Amount and PTAmount are read after the quantity write and sent as the
                        // row holds them; this method does not compute them.
                        string sAmount = this.DataSet.Tables[this.strChildTableName].Rows[iRow]["Amount"].ToString();
                        string sPTAmount = this.DataSet.Tables[this.strChildTableName].Rows[iRow]["PTAmount"].ToString();
                        string strSql;
                        strSql = "Update OutSheetDetail Set ";
                        strSql = strSql + "UnitQuantity = " + num.ToString() + ", ";
                        strSql = strSql + "Quantity = " + dQuantity + ", " +
                        "Amount = " + sAmount + ", PTAmount = " + sPTAmount + " Where SheetDetailID = '" +
                        this.DataSet.Tables[strChildTableName].Rows[iRow]["SheetDetailID"].ToString() + "'";
                        // The row goes straight to the database, then AcceptChanges marks the
                        // local child rows unchanged.
                        DAP.ExecuteSQL(Business.Sys.User.HostName, strSql);
                        this.DataSet.Tables[this.strChildTableName].AcceptChanges();
                        #endregion
                        #region 修改主表的汇总信息
                        // New values are read back from the row and passed with the old ones to
                        // ChangePTAmountQuantity.
                        decimal dNewQuantity = dQuantity;
                        decimal dNewPTAmount = Convert.ToDecimal(this.DataSet.Tables[strChildTableName].Rows[iRow]["PTAmount"]);
                        decimal dNewAmount = Convert.ToDecimal(this.DataSet.Tables[strChildTableName].Rows[iRow]["Amount"]);
                        decimal dNewTax = Convert.ToDecimal(this.DataSet.Tables[strChildTableName].Rows[iRow]["TaxAmount"]);
                        ChangePTAmountQuantity(dOldQuantity, dNewQuantity, dOldPTAmount, dNewPTAmount, dOldAmount, dNewAmount, dOldTax, dNewTax);
                        #endregion
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "提示", MessageBoxButtons.OK,
                       MessageBoxIcon.Information);
            }
            // Refresh and row restore run after normal completion or a caught error, but not after
            // the early IsAcc() return inside the try.
            tdb.Refresh();
            tdb.Row = iRow;
        }
        /// <summary>
        /// Sets header RecipeQuantity to num and each child row's Quantity to the RecipeSheetDetail
        /// row at the same position times num, e.g. 2 times 3 gives 6. RecipeSheetDetail therefore
        /// needs at least as many rows as the child table. Nothing is written to the database or
        /// accepted here.
        /// </summary>
        private void ChangeRecipeQuantity(int num)
        {
            this.DataSet.Tables[this.MainTableName].Rows[0]["RecipeQuantity"] = num;
            for (int x = 0; x < this.DataSet.Tables[strChildTableName].Rows.Count; x++)
                this.DataSet.Tables[strChildTableName].Rows[x]["Quantity"] = Convert.ToDecimal(this.DataSet.Tables["RecipeSheetDetail"].Rows[x]["Quantity"]) * num;
            this.tdb.Refresh();
        }
        /// <summary>
        /// Sets the price of the tdb-selected detail row from dPrice, given in the row's display
        /// unit. It writes Price, TaxPrice and the amounts to OutSheetDetail and moves the header
        /// totals by the change in amounts. Quantity is unchanged, so it is passed as both the old
        /// and the new quantity.
        /// </summary>
        private void ChangePrice(decimal dPrice)
        {
            if (bPrintOrAcc) return;
            int iRow = tdb.Row;
            try
            {
                if (IsAcc())
                {
                    MessageBox.Show("该单据已经被别人入账，不能改变价格", "提示", MessageBoxButtons.OK,
                                        MessageBoxIcon.Information);
                    return;
                }
                #region 初始化
                decimal dQuantity = Convert.ToDecimal(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["Quantity"]);
                decimal dOldPTAmount = Convert.ToDecimal(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["PTAmount"]);
                decimal dAmount = Convert.ToDecimal(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["Amount"]);
                decimal dTaxAmount = Convert.ToDecimal(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["TaxAmount"]);

                string sUnit = Convert.ToString(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["Unit"]);
                string sUnitName = Convert.ToString(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["UnitName"]);
                decimal dUnitRef = Convert.ToDecimal(this.DataSet.Tables[this.strChildTableName].Rows[iRow]["UnitRef"]);
                decimal dNewTaxPrice = dPrice;
                // A display-unit price becomes a base-unit price, e.g. 24 per box with UnitRef 12
                // gives TaxPrice 2; UnitRef 0 throws DivideByZeroException, caught below.
                if (sUnitName != sUnit)
                    dNewTaxPrice = dPrice / dUnitRef;
                #endregion

                #region 修改DataSet值
                this.DataSet.Tables[this.strChildTableName].Rows[iRow]["UnitPrice"] = dPrice;
                this.DataSet.Tables[this.strChildTableName].Rows[iRow]["TaxPrice"] = dNewTaxPrice;
                // Price and the amounts are read back after the two writes above and sent as they
                // then stand in the row.
                string sPrice = this.DataSet.Tables[this.strChildTableName].Rows[iRow]["Price"].ToString();
                string sAmount = this.DataSet.Tables[this.strChildTableName].Rows[iRow]["Amount"].ToString();
                string sPTAmount = this.DataSet.Tables[this.strChildTableName].Rows[iRow]["PTAmount"].ToString();
                string sTaxAmount = this.DataSet.Tables[this.strChildTableName].Rows[iRow]["TaxAmount"].ToString();
                string strSql;
                strSql = "Update OutSheetDetail Set Price = " + sPrice + ", TaxPrice = " +
                    dNewTaxPrice.ToString() + ", Amount = " +
                    sAmount + ", PTAmount = " + sPTAmount + ", TaxAmount = " + sTaxAmount + " Where SheetDetailID = '" +
                    this.DataSet.Tables[strChildTableName].Rows[iRow]["SheetDetailID"].ToString() + "'";
                DAP.ExecuteSQL(Business.Sys.User.HostName, strSql);
                this.DataSet.Tables[this.strChildTableName].AcceptChanges();
                #endregion

                #region 修改主表的汇总信息
                // New amounts are parsed from the same strings that went into the SQL, so the
                // header totals follow the values written to the database.
                decimal dNewPTAmount = Convert.ToDecimal(sPTAmount);
                ChangePTAmountQuantity(dQuantity, dQuantity, dOldPTAmount, dNewPTAmount, dAmount, Convert.ToDecimal(sAmount), dTaxAmount, Convert.ToDecimal(sTaxAmount));
                #endregion
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "提示", MessageBoxButtons.OK,
                       MessageBoxIcon.Information);
            }
            // Runs after normal completion or a caught error, marking the header row's pending
            // changes unchanged; the early IsAcc() return skips it.
            this.DataSet.Tables[this.MainTableName].AcceptChanges();
            tdb.Refresh();
            tdb.Row = iRow;
        }
        /// <summary>
        /// Rebuilds the header's Quantity, Amount, PTAmount and TaxAmount from every child row,
        /// skipping DBNull cells, and adds the header Fee to PTAmount only. For example, PTAmount
        /// 10 and 15 with Fee 2 give 27, while Amount stays the plain sum. Only the in-memory
        /// header row is set, with no database write and no AcceptChanges.
        /// </summary>
        public void SumPTAmount()
        {
            decimal dAmount = 0;
            decimal dTaxAmount = 0;
            decimal dPTAmount = 0;
            decimal dQuantity = 0;
            decimal dFee = 0;
            // Fee is read only if the column exists; a DBNull Fee makes Convert.ToDecimal throw,
            // and this method has no catch.
            if (this.DataSet.Tables[this.MainTableName].Columns.Contains("Fee"))
                dFee = Convert.ToDecimal(this.DataSet.Tables[this.MainTableName].Rows[0]["Fee"]);
            // The loop reads every row in the collection, and reading a row in the Deleted state
            // throws.
            foreach (DataRow dr in this.DataSet.Tables[this.strChildTableName].Rows)
            {
                if (dr["Quantity"] != System.DBNull.Value)
                    dQuantity += Convert.ToDecimal(dr["Quantity"]);
                if (dr["Amount"] != System.DBNull.Value)
                    dAmount += Convert.ToDecimal(dr["Amount"]);
                if (dr["PTAmount"] != System.DBNull.Value)
                    dPTAmount += Convert.ToDecimal(dr["PTAmount"]);
                if (dr["TaxAmount"] != System.DBNull.Value)
                    dTaxAmount += Convert.ToDecimal(dr["TaxAmount"]);
            }
            dPTAmount += dFee;
            this.DataSet.Tables[this.MainTableName].Rows[0]["Quantity"] = dQuantity;
            this.DataSet.Tables[this.MainTableName].Rows[0]["Amount"] = dAmount;
            this.DataSet.Tables[this.MainTableName].Rows[0]["PTAmount"] = dPTAmount;
            this.DataSet.Tables[this.MainTableName].Rows[0]["TaxAmount"] = dTaxAmount;
        }
        /// <summary>
        /// Removes the last character from tBProductCode like a backspace; on an empty box it only
        /// repaints.
        /// </summary>
        public void DeleteLastChar()
        {
            if (this.tBProductCode.Text.Length > 0)
                this.tBProductCode.Text = this.tBProductCode.Text.Substring(0, this.tBProductCode.Text.Length - 1);
            this.tBProductCode.Refresh();
        }
    }
}
