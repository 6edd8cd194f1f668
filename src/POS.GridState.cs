/*
 * Partial POS form logic that switches between the sale list and the selection grids, reads the
 * current mode back, clears the sale, checks stock and parks unsaved sales in a local XML file.
 * ChangeGridState sets which of tdb, the TDBGrid* grids and the two panels are visible, and
 * GetGridState infers the state from that visibility, so the key handlers dispatch on what is
 * shown rather than on a stored value. SaveDataToXML writes the current DataSet into SaveData.xml
 * beside the executable and clears it; SaveXmlData later merges that file back, assigns sheet IDs
 * from the server, saves and deletes the file. UserRenewalPos sets bUserRenewal, which decides
 * whether ValidateStorehouseNum queries stock at all.
 */
using System;
using System.Windows.Forms;
using System.Data;

using Business.Sys;

using XmlForm.XSheet;
using System.IO;

using C1.Win.C1TrueDBGrid;
using XmlForm.DataAccessProxy;


namespace Business.BusinessPOS
{
    public partial class POS : XSheet
    {
        /// <summary>
        /// Takes the name of a States value; unknown names fall to the final branch, which lays out
        /// the sale list, and any exception is shown in a message box.
        /// </summary>
        private void ChangeGridState(string sState)
        {
            try
            {
                // The return-sheet check only runs when the main table has a row and the account
                // version is not medicine.
                if (base.DataSet.Tables[base.MainTableName].Rows.Count > 0 &&
                   Business.Sys.Version.DBVerName.ToLower() != "medicine")
                {
                    // A true IsRed on the first main row stops the switch before any visibility
                    // changes; a DBNull IsRed makes Convert.ToBoolean throw, which lands in the
                    // catch below.
                    if (System.Convert.ToBoolean(base.DataSet.Tables[base.MainTableName].Rows[0]["IsRed"]))
                    {
                        MessageBox.Show("此单据为退货单，不可以操作“选择客户”或“选经手人”等无效操作", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }


                // Split display keeps tdb on screen above the selection grid; the option defaults
                // to off when missing.
                bool bSplitDisplay = POSOption.GetPOSOptionBool(OptionDS, "DispartDisplay", false);

                // Comparison is trimmed and case-insensitive, so " SELECTPRODUCT" matches
                // States.SelectProduct.
                string s = sState.Trim().ToLower();
                if (s == States.SelectProduct.ToString().ToLower())
                {
                    // Split layout: tdb stays visible, docked to the top at 154 pixels, and
                    // TDBGridSP is the only selection grid shown.
                    if (bSplitDisplay)
                    {
                        tdb.Dock = DockStyle.Top;
                        tdb.Height = 154;
                        tdb.Visible = true;
                        if (this.TDBGridC != null) this.TDBGridC.Visible = false;
                        if (this.TDBGridL != null) this.TDBGridL.Visible = false;
                        if (this.TDBGridE != null) this.TDBGridE.Visible = false;
                        if (this.TDBGridR != null) this.TDBGridR.Visible = false;
                        if (this.TDBGridRL != null) this.TDBGridRL.Visible = false;
                        if (this.TDBGridU != null) this.TDBGridU.Visible = false;
                        if (this.TDBGridSP != null) this.TDBGridSP.Visible = true;
                    }
                    else
                    {
                        // Without split display tdb is hidden and TDBGridSP alone shows; the other
                        // selection branches repeat this pattern with their own grid.
                        if (this.TDBGridSP != null) this.TDBGridSP.Visible = true;
                        tdb.Visible = false;
                        if (this.TDBGridC != null) this.TDBGridC.Visible = false;
                        if (this.TDBGridL != null) this.TDBGridL.Visible = false;
                        if (this.TDBGridE != null) this.TDBGridE.Visible = false;
                        if (this.TDBGridR != null) this.TDBGridR.Visible = false;
                        if (this.TDBGridRL != null) this.TDBGridRL.Visible = false;
                        if (this.TDBGridU != null) this.TDBGridU.Visible = false;
                    }

                    // Every state except SelectRecipeSheet shows PanelOutSheet and hides
                    // PanelRecipe.
                    if (PanelRecipe != null) PanelRecipe.Visible = false;
                    if (PanelOutSheet != null) PanelOutSheet.Visible = true;
                    // Each selection state refreshes the view of its own table; the recipe,
                    // sale-list and fallback branches make no such call.
                    this.RefreshDataView(TableProduct);
                    // Focus goes back to the product code box in every branch, because POS_KeyUp
                    // uses its text to refilter the visible grid.
                    if (tBProductCode != null) tBProductCode.Focus();

                }

                else if (s == States.SelectUnit.ToString().ToLower())
                {
                    // Same layout as product selection, with TDBGridU as the only visible
                    // selection grid and TableProductUnit refreshed.
                    if (bSplitDisplay)
                    {
                        tdb.Dock = DockStyle.Top;
                        tdb.Height = 154;
                        tdb.Visible = true;

                        if (this.TDBGridC != null) this.TDBGridC.Visible = false;
                        if (this.TDBGridL != null) this.TDBGridL.Visible = false;
                        if (this.TDBGridE != null) this.TDBGridE.Visible = false;
                        if (this.TDBGridR != null) this.TDBGridR.Visible = false;
                        if (this.TDBGridRL != null) this.TDBGridRL.Visible = false;
                        if (this.TDBGridSP != null) this.TDBGridSP.Visible = false;
                        if (this.TDBGridU != null) this.TDBGridU.Visible = true;
                    }
                    else
                    {
                        if (this.TDBGridU != null) this.TDBGridU.Visible = true;
                        tdb.Visible = false;
                        if (this.TDBGridC != null) this.TDBGridC.Visible = false;
                        if (this.TDBGridL != null) this.TDBGridL.Visible = false;
                        if (this.TDBGridE != null) this.TDBGridE.Visible = false;
                        if (this.TDBGridR != null) this.TDBGridR.Visible = false;
                        if (this.TDBGridRL != null) this.TDBGridRL.Visible = false;
                        if (this.TDBGridSP != null) this.TDBGridSP.Visible = false;
                    }

                    if (PanelRecipe != null) PanelRecipe.Visible = false;
                    if (PanelOutSheet != null) PanelOutSheet.Visible = true;
                    this.RefreshDataView(TableProductUnit);
                    if (tBProductCode != null) tBProductCode.Focus();
                }

                else if (s == States.SelectCustomer.ToString().ToLower())
                {
                    // Customer selection shows TDBGridC and refreshes TableCustomer.
                    if (bSplitDisplay)
                    {
                        tdb.Dock = DockStyle.Top;
                        tdb.Height = 154;
                        tdb.Visible = true;

                        if (this.TDBGridC != null) this.TDBGridC.Visible = true;
                        if (this.TDBGridL != null) this.TDBGridL.Visible = false;
                        if (this.TDBGridE != null) this.TDBGridE.Visible = false;
                        if (this.TDBGridR != null) this.TDBGridR.Visible = false;
                        if (this.TDBGridRL != null) this.TDBGridRL.Visible = false;
                        if (this.TDBGridSP != null) this.TDBGridSP.Visible = false;
                        if (this.TDBGridU != null) this.TDBGridU.Visible = false;

                    }
                    else
                    {
                        if (this.TDBGridC != null) this.TDBGridC.Visible = true;
                        if (this.TDBGridL != null) this.TDBGridL.Visible = false;
                        if (this.TDBGridE != null) this.TDBGridE.Visible = false;
                        if (this.TDBGridR != null) this.TDBGridR.Visible = false;
                        if (this.TDBGridRL != null) this.TDBGridRL.Visible = false;
                        if (this.TDBGridSP != null) this.TDBGridSP.Visible = false;
                        if (this.TDBGridU != null) this.TDBGridU.Visible = false;
                        tdb.Visible = false;
                    }

                    if (PanelRecipe != null) PanelRecipe.Visible = false;
                    if (PanelOutSheet != null) PanelOutSheet.Visible = true;
                    this.RefreshDataView(TableCustomer);
                    if (tBProductCode != null) tBProductCode.Focus();
                }

                else if (s == States.SelectLeaguer.ToString().ToLower())
                {
                    // Leaguer selection shows TDBGridL and refreshes TableLeaguer.
                    if (bSplitDisplay)
                    {
                        tdb.Dock = DockStyle.Top;
                        tdb.Height = 154;
                        tdb.Visible = true;

                        if (this.TDBGridL != null) this.TDBGridL.Visible = true;
                        if (this.TDBGridC != null) this.TDBGridC.Visible = false;
                        if (this.TDBGridE != null) this.TDBGridE.Visible = false;
                        if (this.TDBGridR != null) this.TDBGridR.Visible = false;
                        if (this.TDBGridRL != null) this.TDBGridRL.Visible = false;
                        if (this.TDBGridSP != null) this.TDBGridSP.Visible = false;
                        if (this.TDBGridU != null) this.TDBGridU.Visible = false;

                    }
                    else
                    {
                        if (this.TDBGridL != null) this.TDBGridL.Visible = true;
                        if (this.TDBGridC != null) this.TDBGridC.Visible = false;
                        if (this.TDBGridE != null) this.TDBGridE.Visible = false;
                        if (this.TDBGridR != null) this.TDBGridR.Visible = false;
                        if (this.TDBGridRL != null) this.TDBGridRL.Visible = false;
                        if (this.TDBGridSP != null) this.TDBGridSP.Visible = false;
                        if (this.TDBGridU != null) this.TDBGridU.Visible = false;
                        tdb.Visible = false;
                    }

                    if (PanelRecipe != null) PanelRecipe.Visible = false;
                    if (PanelOutSheet != null) PanelOutSheet.Visible = true;
                    this.RefreshDataView(TableLeaguer);
                    if (tBProductCode != null) tBProductCode.Focus();
                }

                else if (s == States.SelectEmployee.ToString().ToLower())
                {
                    // Employee selection shows TDBGridE and refreshes TableEmployee.
                    if (bSplitDisplay)
                    {
                        tdb.Dock = DockStyle.Top;
                        tdb.Height = 154;
                        tdb.Visible = true;
                        if (this.TDBGridSP != null) this.TDBGridSP.Visible = false;
                        if (this.TDBGridE != null) this.TDBGridE.Visible = true;
                        if (this.TDBGridC != null) this.TDBGridC.Visible = false;
                        if (this.TDBGridL != null) this.TDBGridL.Visible = false;
                        if (this.TDBGridR != null) this.TDBGridR.Visible = false;
                        if (this.TDBGridRL != null) this.TDBGridRL.Visible = false;
                        if (this.TDBGridU != null) this.TDBGridU.Visible = false;

                    }
                    else
                    {
                        if (this.TDBGridE != null) TDBGridE.Visible = true;
                        if (this.TDBGridSP != null) this.TDBGridSP.Visible = false;
                        if (this.TDBGridE != null) this.TDBGridE.Visible = true;
                        if (this.TDBGridC != null) this.TDBGridC.Visible = false;
                        if (this.TDBGridL != null) this.TDBGridL.Visible = false;
                        if (this.TDBGridR != null) this.TDBGridR.Visible = false;
                        if (this.TDBGridRL != null) this.TDBGridRL.Visible = false;
                        if (this.TDBGridU != null) this.TDBGridU.Visible = false;
                        tdb.Visible = false;
                    }

                    if (PanelRecipe != null) PanelRecipe.Visible = false;
                    if (PanelOutSheet != null) PanelOutSheet.Visible = true;
                    this.RefreshDataView(TableEmployee);
                    if (tBProductCode != null) tBProductCode.Focus();
                }
                else if (s == States.SelectRecipeSheet.ToString().ToLower())
                {
                    // Recipe selection shows TDBGridR and, unlike the other states, swaps the
                    // panels so PanelRecipe is visible and PanelOutSheet hidden.
                    if (bSplitDisplay)
                    {
                        tdb.Dock = DockStyle.Top;
                        tdb.Height = 154;
                        tdb.Visible = true;
                        if (this.TDBGridSP != null) this.TDBGridSP.Visible = false;
                        if (this.TDBGridE != null) this.TDBGridE.Visible = false;
                        if (this.TDBGridC != null) this.TDBGridC.Visible = false;
                        if (this.TDBGridL != null) this.TDBGridL.Visible = false;
                        if (this.TDBGridR != null) this.TDBGridR.Visible = true;
                        if (this.TDBGridRL != null) this.TDBGridRL.Visible = false;
                        if (this.TDBGridU != null) this.TDBGridU.Visible = false;

                    }
                    else
                    {
                        // After the later assignments in this branch, TDBGridR ends up the only
                        // visible selection grid, which is what GetGridState reads as
                        // SelectRecipeSheet.
                        if (this.TDBGridE != null) TDBGridE.Visible = true;
                        if (this.TDBGridSP != null) this.TDBGridSP.Visible = false;
                        if (this.TDBGridE != null) this.TDBGridE.Visible = false;
                        if (this.TDBGridC != null) this.TDBGridC.Visible = false;
                        if (this.TDBGridL != null) this.TDBGridL.Visible = false;
                        if (this.TDBGridR != null) this.TDBGridR.Visible = true;
                        if (this.TDBGridRL != null) this.TDBGridRL.Visible = false;
                        if (this.TDBGridU != null) this.TDBGridU.Visible = false;
                        tdb.Visible = false;
                    }

                    // No data view is refreshed for recipes, and POS_KeyUp does not refilter in
                    // this state.
                    if (PanelRecipe != null) PanelRecipe.Visible = true;
                    if (PanelOutSheet != null) PanelOutSheet.Visible = false;
                    if (tBProductCode != null) tBProductCode.Focus();
                }
                else if (s == States.SaleList.ToString().ToLower())
                {
                    // Fill is applied only with split display; without it tdb's Dock is left as it
                    // was. All selection grids are hidden, so GetGridState reads this as SaleList.
                    if (bSplitDisplay) tdb.Dock = DockStyle.Fill;
                    tdb.Visible = true;
                    if (this.TDBGridSP != null) this.TDBGridSP.Visible = false;
                    if (this.TDBGridC != null) this.TDBGridC.Visible = false;
                    if (this.TDBGridL != null) this.TDBGridL.Visible = false;
                    if (this.TDBGridE != null) this.TDBGridE.Visible = false;
                    if (this.TDBGridR != null) this.TDBGridR.Visible = false;
                    if (this.TDBGridRL != null) this.TDBGridRL.Visible = false;
                    if (this.TDBGridU != null) this.TDBGridU.Visible = false;
                    if (PanelRecipe != null) PanelRecipe.Visible = false;
                    if (PanelOutSheet != null) PanelOutSheet.Visible = true;
                    if (tBProductCode != null) tBProductCode.Focus();
                }

                else
                {
                    // Any unrecognised state string gets the same layout as SaleList.
                    if (bSplitDisplay) tdb.Dock = DockStyle.Fill;
                    tdb.Visible = true;
                    if (this.TDBGridSP != null) this.TDBGridSP.Visible = false;
                    if (this.TDBGridC != null) this.TDBGridC.Visible = false;
                    if (this.TDBGridL != null) this.TDBGridL.Visible = false;
                    if (this.TDBGridE != null) this.TDBGridE.Visible = false;
                    if (this.TDBGridR != null) this.TDBGridR.Visible = false;
                    if (this.TDBGridRL != null) this.TDBGridRL.Visible = false;
                    if (this.TDBGridU != null) this.TDBGridU.Visible = false;
                    if (PanelRecipe != null) PanelRecipe.Visible = false;
                    if (PanelOutSheet != null) PanelOutSheet.Visible = true;
                    if (tBProductCode != null) tBProductCode.Focus();
                }


            }
            catch (Exception ex)
            {
                // Steps already applied before an exception stay applied, so the layout may be
                // partly switched.
                MessageBox.Show(ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// Reads the mode from grid visibility in a fixed priority: SP, U, E, C, L, then R, the
        /// first visible one winning; none visible, or any exception, gives SaleList. TDBGridRL is
        /// not checked.
        /// </summary>
        private States GetGridState()
        {
            try
            {
                if (TDBGridSP != null && TDBGridSP.Visible) return States.SelectProduct;
                else if (TDBGridU != null && TDBGridU.Visible) return States.SelectUnit;
                else if (TDBGridE != null && TDBGridE.Visible) return States.SelectEmployee;
                else if (TDBGridC != null && TDBGridC.Visible) return States.SelectCustomer;
                else if (TDBGridL != null && TDBGridL.Visible) return States.SelectLeaguer;
                else if (TDBGridR != null && TDBGridR.Visible) return States.SelectRecipeSheet;
                else return States.SaleList;
            }
            catch
            {
                return States.SaleList;
            }

        }
        /// <summary>
        /// 清除		
        /// </summary>
        /// <returns></returns>
        public bool ClearRecords()
        {
            try
            {
                // The detail table is emptied before the main table.
                base.DataSet.Tables[strChildTableName].Clear();
                base.DataSet.Tables[base.MainTableName].Clear();
                // Leaves the DataSet with no pending row changes after the clear.
                base.DataSet.AcceptChanges();

                // The on-screen labels and the product code box are reset once the data is gone.
                this.ClearDisplay();
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Blanks each display label that exists; DoEvents lets the cleared labels repaint at once.
        /// It returns true even when an exception is caught.
        /// </summary>
        public bool ClearDisplay()
        {
            try
            {
                if (LPTAmount != null) LPTAmount.Text = "";
                if (LCustomer != null) LCustomer.Text = "";
                if (LLeaguer != null) LLeaguer.Text = "";
                if (LEmployee != null) LEmployee.Text = "";
                if (LStorehouse != null) LStorehouse.Text = "";
                if (tBProductCode != null) tBProductCode.Text = "";
                Application.DoEvents();
                return true;
            }
            catch
            {
                return true;
            }
        }
        //刷新用户表时间
        public void UserRenewalPos(object sender, EventArgs e)
        {
            // The timer is stopped while the renewal runs so no further Tick fires until this one
            // finishes, and restarted at the end on both paths.
            Timer t = (System.Windows.Forms.Timer)sender;
            t.Enabled = false;
            try
            {
                XmlForm.DataAccessProxy.User userProxy = new XmlForm.DataAccessProxy.User();
                // A renewal that completes without throwing marks the network as up;
                // ChangeUserRenewalText then updates dlb_NetState.
                userProxy.UserRenewal(Business.Sys.User.HostName);
                bUserRenewal = true;
                ChangeUserRenewalText(dlb_NetState);

            }
            catch
            {
                // Any exception marks the network as down, which also turns off the stock checks
                // in ValidateStorehouseNum.
                bUserRenewal = false;
                ChangeUserRenewalText(dlb_NetState);
            }
            t.Enabled = true;

        }
        //时间显示
        private void ShowTime(object sender, EventArgs e)
        {
            // Same stop-and-restart pattern as UserRenewalPos around updating dlb_Time.
            Timer t = (System.Windows.Forms.Timer)sender;
            t.Enabled = false;
            ChangeTime(dlb_Time);
            t.Enabled = true;
        }
        //保存错误项时把数据保存到xml格式文件中
        private void SaveDataToXML()
        {
            // With preserveChanges true, rows already in SaveDS that match incoming rows by
            // primary key keep their current values, and other rows are added, so sales parked
            // earlier and not yet saved stay in the file.
            SaveDS.Merge(base.DataSet, true);
            // SheetIDs are renumbered 1..n in row order before writing; SaveXmlData replaces them
            // with server-issued IDs.
            this.RepairSaveDSSheetID();
            // The schema is written with the data so ReadXml with ReadSchema can rebuild the
            // tables on the next start.
            SaveDS.WriteXml(Application.StartupPath + "\\SaveData.xml", System.Data.XmlWriteMode.WriteSchema);

            Application.DoEvents();

            // The current sale is cleared only after the file is written, so a failed write leaves
            // it in place.
            base.DataSet.Tables[strChildTableName].Clear();
            base.DataSet.Tables[base.MainTableName].Clear();
            base.DataSet.AcceptChanges();
        }
        /// <summary>
        /// 如果上次断网正上保存，把数据保存到正是数据库中
        /// </summary>
        private void SaveXmlData()
        {
            // Kept null until the wait form is shown, so the catch closes it only if it exists.
            POSBack frmWait = null;
            try
            {
                // With no parked file, SaveDS only loads its schema from POS.xsd so later merges
                // into it have tables to fill.
                if (File.Exists(Application.StartupPath + "\\SaveData.xml"))
                {
                    Application.DoEvents();

                    frmWait = new POSBack();
                    frmWait.BackText = "正在保存上次断网后的数据，请稍侯...";
                    frmWait.Show();
                    Application.DoEvents();

                    // ReadSchema loads the tables and columns that SaveDataToXML wrote with the
                    // data.
                    SaveDS.ReadXml(Application.StartupPath + "\\SaveData.xml", System.Data.XmlReadMode.ReadSchema);
                    // A file holding no main rows is left on disk and the wait form is closed.
                    if (SaveDS.Tables[base.MainTableName].Rows.Count > 0)
                    {
                        // Row event handlers are detached while the parked rows are merged and
                        // saved, and reattached after the records are cleared.
                        base.RemoveAllTableRowEvents();
                        base.DataSet.Merge(SaveDS);

                        // When an ID cannot be fetched the message is shown, SaveData is skipped
                        // and the file is kept, so the parked sales are tried again next time.
                        if (this.RepairDataSetSheetID())
                        {
                            // After a successful save the copy in SaveDS is emptied and the file
                            // removed, so the same sales are not saved twice.
                            this.SaveData();
                            SaveDS.Tables[strChildTableName].Clear();
                            SaveDS.Tables[base.MainTableName].Clear();
                            SaveDS.AcceptChanges();
                            string sTemp = Application.StartupPath + "\\SaveData.xml";
                            if (File.Exists(sTemp)) File.Delete(sTemp);
                        }

                        // Runs whether or not the save went through, leaving the form with an
                        // empty sale.
                        ClearRecords();
                        base.AddAllTableRowEvents();
                    }
                    // Closed even when the file held no main rows; on exceptions the catch closes
                    // it instead.
                    frmWait.Close();
                }
                else
                    SaveDS.ReadXmlSchema(Application.StartupPath + "\\POS.xsd");
            }
            catch
            {
                // Any failure is swallowed after closing the wait form, and the file is left for a
                // later attempt.
                if (frmWait != null) frmWait.Close();
            }
        }
        /// <summary>
        /// Next local sheet number for SaveDS: "1" when the table is missing (after loading the
        /// schema) or empty, otherwise the row count plus one, e.g. 3 parked sales give "4".
        /// </summary>
        private string GetSaveDSSheetID()
        {
            if (!SaveDS.Tables.Contains(base.MainTableName))
            {
                SaveDS.ReadXmlSchema(Application.StartupPath + "\\POS.xsd");
                return "1";
            }
            if (SaveDS.Tables[base.MainTableName].Rows.Count == 0) return "1";
            return Convert.ToString(SaveDS.Tables[base.MainTableName].Rows.Count + 1);
        }
        /// <summary>
        /// Returns false without a message when there is nothing to number; otherwise each main row
        /// gets its 1-based position as SheetID, e.g. "1", "2", "3".
        /// </summary>
        private bool RepairSaveDSSheetID()
        {
            if (!SaveDS.Tables.Contains(base.MainTableName)) return false;
            if (SaveDS.Tables[base.MainTableName].Rows.Count == 0) return false;
            try
            {
                for (int i = 0; i < SaveDS.Tables[base.MainTableName].Rows.Count; i++)
                    SaveDS.Tables[base.MainTableName].Rows[i]["SheetID"] = Convert.ToString(i + 1);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("修复未保存记录序号错误" + ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
        }
        /// <summary>
        /// Each main row gets a SheetID from DAP.GetSheetID using host name, sheet name and that
        /// row's SheetDate as text. One failing call stops the loop and returns false, leaving
        /// earlier rows with their new IDs.
        /// </summary>
        private bool RepairDataSetSheetID()
        {
            if (!base.DataSet.Tables.Contains(base.MainTableName)) return false;
            if (base.DataSet.Tables[base.MainTableName].Rows.Count == 0) return false;
            try
            {
                for (int i = 0; i < base.DataSet.Tables[base.MainTableName].Rows.Count; i++)
                    base.DataSet.Tables[base.MainTableName].Rows[i]["SheetID"] =
                        base.DAP.GetSheetID(Sys.User.HostName, base.SheetName, base.DataSet.Tables[base.MainTableName].Rows[i]["SheetDate"].ToString());
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("修复保存记录单据号错误:" + ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted literal; O'Neil becomes
        /// O''Neil, and null stays null.
        /// </summary>
        private static string QuoteValue(string sValue)
        {
            return sValue == null ? null : sValue.Replace("'", "''");
        }

        /// <summary>
        /// Checks that the quantity of this product (and, for medicine accounts, this batch) on the
        /// current sale fits the storehouse balance in the database.
        /// </summary>
        public bool ValidateStorehouseNum(string sProductID, string sStorehouseID, string sBatNo)
        {
            // While the last user renewal failed, every check passes without querying.
            if (!bUserRenewal) return true;
            try
            {
                int iSaleQuantity = 0;
                string sFilter;
                // Medicine accounts match the batch as well; every other version matches the
                // product alone.
                switch (Business.Sys.Version.DBVerName.ToLower())
                {
                    case "medicine":
                        sFilter = "ProductID = '" + QuoteValue(sProductID) + "' And BatNo = '" + QuoteValue(sBatNo) + "'";
                        break;
                    default:
                        sFilter = "ProductID = '" + QuoteValue(sProductID) + "'";
                        break;
                }
                // Quantities of all matching detail rows are summed, each converted to int with
                // rounding, so several lines of the same product count together.
                foreach (DataRow dr in base.DataSet.Tables[strChildTableName].Select(sFilter))
                    iSaleQuantity = iSaleQuantity + Convert.ToInt32(dr["Quantity"]);

                string sSql;
                switch (Business.Sys.Version.DBVerName.ToLower())
                {
                    case "medicine":
                        // Medicine accounts read the batch balance, excluding stopped batches;
                        // other versions read the storehouse balance of the product.
                        sSql = "select BalQuantity from StorehouseBatNoBalance where StorehouseID = '" +
                            QuoteValue(sStorehouseID) + "' and ProductID = '" + QuoteValue(sProductID) + "' And IsStop = 0 And BatNo = '" + QuoteValue(sBatNo) + "'";
                        break;
                    default:
                        sSql = "select BalQuantity from StorehouseBalance where StorehouseID = '" +
                            QuoteValue(sStorehouseID) + "' and ProductID = '" + QuoteValue(sProductID) + "'";
                        break;
                }
                object o = base.DAP.GetDBFieldValue(Sys.User.DataBaseName, sSql);
                // No balance row, or a null balance, fails the check.
                if (o == null || o.GetType() == typeof(System.DBNull)) return false;
                int iBalQuantity = Convert.ToInt32(o);  //按网络数据库库存数量
                // Sale lines of 2 and 3 against a balance of 5 pass; against 4 they fail.
                if (iBalQuantity >= iSaleQuantity) return true;
                return false;
            }
            catch (Exception ex)
            {
                // Errors are shown and count as a failed check.
                MessageBox.Show("验证库存数量出错 ：" + ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
        }
        /// <summary>
        /// Same check for the whole product across all batches: the quantity filter ignores batches
        /// and the balance is a Sum.
        /// </summary>
        public bool ValidateStorehouseNum(string sProductID, string sStorehouseID)
        {
            if (!bUserRenewal) return true;
            try
            {
                int iSaleQuantity = 0;
                // Sums every sale line of the product, whatever its batch.
                foreach (DataRow dr in base.DataSet.Tables[strChildTableName].Select("ProductID = '" + QuoteValue(sProductID) + "'"))
                    iSaleQuantity = iSaleQuantity + Convert.ToInt32(dr["Quantity"]);
                string sSql;
                switch (Business.Sys.Version.DBVerName.ToLower())
                {
                    case "medicine":
                        // Sum returns null when no balance row matches, which fails the check
                        // below.
                        sSql = "select Sum(BalQuantity) from StorehouseBatNoBalance where StorehouseID = '" +
                            QuoteValue(sStorehouseID) + "' and ProductID = '" + QuoteValue(sProductID) + "' And IsStop = 0";
                        break;
                    default:
                        sSql = "select Sum(BalQuantity) from StorehouseBalance where StorehouseID = '" +
                            QuoteValue(sStorehouseID) + "' and ProductID = '" + QuoteValue(sProductID) + "'";
                        break;
                }

                object o = base.DAP.GetDBFieldValue(Sys.User.DataBaseName, sSql);
                if (o == null || o.GetType() == typeof(System.DBNull)) return false;
                int iBalQuantity = Convert.ToInt32(o); //按网络数据库库存数量
                if (iBalQuantity >= iSaleQuantity) return true;
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("验证库存数量出错 ：" + ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
        }

        #region 键盘时间处理

        /// <summary>
        /// Enter runs the action of the mode shown by the grids: confirm the sale on the sale list,
        /// or take the highlighted row in a selection grid.
        /// </summary>
        void POS_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                switch (this.GetGridState())
                {
                    case States.SaleList:

                        this.OperateSale();
                        break;

                    case States.SelectCustomer:

                        this.OperateSelectCustomer();
                        break;

                    case States.SelectLeaguer:
                        this.OperateSelectLeaguer();
                        break;
                    case States.SelectEmployee:

                        this.OperateSelectEmployee();
                        break;
                    case States.SelectUnit:

                        this.OperateSelectProductUnit();
                        break;
                    case States.SelectProduct:
                        this.OperateSelectProduct();
                        break;
                    case States.SelectRecipeSheet:

                        this.OperateSelectRecipe();
                        break;


                }

            }
            // Escape cancels in every mode.
            if (e.KeyCode == Keys.Escape)
            {

                this.OperateCancel();
            }
        }


        /// <summary>
        /// Arrow keys move within a grid without refiltering; any other key refilters only when the
        /// trimmed product code text differs from the last text used.
        /// </summary>
        void POS_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // oldsFilter is updated before the refresh, so repeated key-ups with unchanged text do
            // nothing.
            if ((e.KeyData != Keys.Up && e.KeyData != Keys.Down) && this.tBProductCode.Text.Trim() != this.oldsFilter)
            {
                this.oldsFilter = this.tBProductCode.Text.Trim();
                // Only the selection grids backed by a table are refiltered; recipe selection and
                // the sale list are left alone.
                switch (this.GetGridState())
                {
                    case States.SelectCustomer:
                        this.RefreshDataView(this.TableCustomer);
                        break;
                    case States.SelectLeaguer:
                        this.RefreshDataView(this.TableLeaguer);
                        break;
                    case States.SelectEmployee:
                        this.RefreshDataView(this.TableEmployee);
                        break;
                    case States.SelectUnit:
                        this.RefreshDataView(this.TableProductUnit);
                        break;
                    case States.SelectProduct:
                        this.RefreshDataView(this.TableProduct);
                        break;
                }
            }

        }

        #endregion

    }
}
