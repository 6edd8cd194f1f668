/*
 * Writes and recalculates POS sale sheets using row 0 of the main table and the rows of the child
 * table. AddSheet inserts the header and every detail row into OutSheet and OutSheetDetail inside
 * one transaction. The column set depends on whether the database version is "medicine" and on
 * whether OutSheetID is present. ChangePTAmountQuantity and ChangePTAmountQuantityRecipe shift
 * totals by old/new deltas and write them straight back with an UPDATE. SumICCardAmount reads an
 * insurance card via Medicare.ReadCard. SelectRecipeSheet loads a recipe sheet by number.
 * SetNewRecipeSaleSheetData then turns the loaded recipe into sale detail rows, applies totals and
 * fee, and calls SaveSheet.
 */
using System;
using System.Data;
using System.Windows.Forms;

using Business.Sys;

namespace Business.BusinessPOS
{
    public partial class POS : XmlForm.XSheet.XSheet
	{
		#region POS代码
        /// <summary>
        /// 增加一销售单
        /// </summary>
		private void AddSheet()
		{
            // Text values get their quotes doubled and are placed inside quotes. PTAmount, Amount
            // and Quantity go into the SQL unquoted, exactly as their ToString() text.
            string SheetID = this.DataSet.Tables[base.MainTableName].Rows[0]["SheetID"].ToString();
            SheetID = SheetID.Replace("'", "''");
            string StorehouseID = this.DataSet.Tables[base.MainTableName].Rows[0]["StorehouseID"].ToString().Replace("'", "''");
            string CustomerID = this.DataSet.Tables[base.MainTableName].Rows[0]["CustomerID"].ToString().Replace("'", "''");
            string LeaguerID = this.DataSet.Tables[base.MainTableName].Rows[0]["LeaguerID"].ToString();
            // An empty LeaguerID, which includes DBNull since its ToString() is "", is written as
            // the SQL keyword null. Any other value becomes a quoted literal, for example A1
            // becomes 'A1'.
            if (LeaguerID == "") LeaguerID = "null"; else LeaguerID = "'" + LeaguerID.Replace("'", "''") + "'";
            string EmployeeID = this.DataSet.Tables[base.MainTableName].Rows[0]["EmployeeID"].ToString().Replace("'", "''");
            string CurrencyID = this.DataSet.Tables[base.MainTableName].Rows[0]["CurrencyID"].ToString().Replace("'", "''");
            string TypeID = this.DataSet.Tables[base.MainTableName].Rows[0]["TypeID"].ToString().Replace("'", "''");
            string SettleID = this.DataSet.Tables[base.MainTableName].Rows[0]["SettleID"].ToString().Replace("'", "''");
            string PTAmount = this.DataSet.Tables[base.MainTableName].Rows[0]["PTAmount"].ToString();
            string AccDate = this.DataSet.Tables[base.MainTableName].Rows[0]["AccDate"].ToString().Replace("'", "''");
            string Amount = this.DataSet.Tables[base.MainTableName].Rows[0]["Amount"].ToString();
            string Quantity = this.DataSet.Tables[base.MainTableName].Rows[0]["Quantity"].ToString();
            string Computer = this.DataSet.Tables[base.MainTableName].Rows[0]["Computer"].ToString().Replace("'", "''");
            string Operator = this.DataSet.Tables[base.MainTableName].Rows[0]["Operator"].ToString().Replace("'", "''");
            string Remark = this.DataSet.Tables[base.MainTableName].Rows[0]["Remark"].ToString().Replace("'", "''");
            // Every insert below writes IsRed as 1.
            string IsRed = "1";
            string SheetDate = this.DataSet.Tables[base.MainTableName].Rows[0]["SheetDate"].ToString().Replace("'", "''");
            string SheetDetailID;
            string ProductID;
            string UnitName;
            string RecipeSheetID;
            string PartID;
            string DetailQuantity;
            string Price;
            string RefPrice;
            string DetailAmount;
            string DetailPTAmount;
            string TaxPrice;
            string UnitRef;
            string Discount;
            string OutSheetID;
            string TaxAmount;
            string RecipeQuantity;
            //单据和明细在一个事务中存入数据库；失败时由调用者的 catch 撤销（RollbackTransaction）
            DAP.BeginTransaction(User.HostName);
            // The medicine version adds the recipe columns. IsRecipe arrives as the boolean text
            // "True"/"False" and is mapped to 1/0.
            if (Sys.Version.DBVerName.ToLower() == "medicine")
            {
                RecipeQuantity = this.DataSet.Tables[base.MainTableName].Rows[0]["RecipeQuantity"].ToString();
                string Fee = this.DataSet.Tables[base.MainTableName].Rows[0]["Fee"].ToString();
                string IsRecipe = this.DataSet.Tables[base.MainTableName].Rows[0]["IsRecipe"].ToString();
                if (IsRecipe == "True") IsRecipe = "1";
                else IsRecipe = "0";
                RecipeSheetID = this.DataSet.Tables[base.MainTableName].Rows[0]["RecipeSheetID"].ToString().Replace("'", "''");
                // IsPos 1 and IsAcc 0 are fixed, so the sheet is saved as an unposted POS sheet.
                string cmdStr = "Insert into OutSheet (SheetID, IsPos, IsAcc, StorehouseID, CustomerID,LeaguerID, EmployeeID, CurrencyID, TypeID, SettleID, PTAmount, AccDate, Amount, Quantity, Computer, Operator, Remark, IsRed, SheetDate, RecipeQuantity, Fee, IsRecipe, RecipeSheetID) Values('" +
                                    SheetID + "', 1, 0,  '" + StorehouseID + "','" + CustomerID + "', " + LeaguerID + ", '" + EmployeeID + "', '" + CurrencyID + "',  '" + TypeID + "', '" + SettleID + "', " + PTAmount + ", '" + AccDate + "', " + Amount + ", " + Quantity + ", '" + Computer + "', '" + Operator + "', '" + Remark + "', " + IsRed + ", '" + SheetDate + "'," + RecipeQuantity + "," + Fee + "," + IsRecipe + ",'" + RecipeSheetID + "')";

                DAP.ExecuteSQL(User.HostName, cmdStr);
            }
            else
            {
                // Outside the medicine version, the OutSheetID column is included only when the
                // main row holds a value. DBNull leaves the column out of the insert.
                if (this.DataSet.Tables[base.MainTableName].Rows[0]["OutSheetID"] != System.DBNull.Value)
                {
                    OutSheetID = this.DataSet.Tables[base.MainTableName].Rows[0]["OutSheetID"].ToString().Replace("'", "''");
                    string cmdStr = "Insert into OutSheet (SheetID, IsPos, IsAcc, StorehouseID, CustomerID,LeaguerID, EmployeeID, CurrencyID, TypeID, SettleID, PTAmount, AccDate, Amount, Quantity, Computer, Operator, Remark, IsRed, SheetDate, OutSheetID) Values('" +
                                       SheetID + "', 1, 0,  '" + StorehouseID + "','" + CustomerID + "'," + LeaguerID + ", '" + EmployeeID + "', '" + CurrencyID + "',  '" + TypeID + "', '" + SettleID + "', " + PTAmount + ", '" + AccDate + "', " + Amount + ", " + Quantity + ", '" + Computer + "', '" + Operator + "', '" + Remark + "', " + IsRed + ", '" + SheetDate + "','" + OutSheetID + "')";


                    DAP.ExecuteSQL(User.HostName, cmdStr);
                }
                else
                {
                    string cmdStr = "Insert into OutSheet (SheetID, IsPos, IsAcc, StorehouseID, CustomerID,LeaguerID, EmployeeID, CurrencyID, TypeID, SettleID, PTAmount, AccDate, Amount, Quantity, Computer, Operator, Remark, IsRed, SheetDate) Values('" +
                                         SheetID + "', 1, 0,  '" + StorehouseID + "','" + CustomerID + "', " + LeaguerID + ", '" + EmployeeID + "', '" + CurrencyID + "',  '" + TypeID + "', '" + SettleID + "', " + PTAmount + ", '" + AccDate + "', " + Amount + ", " + Quantity + ", '" + Computer + "', '" + Operator + "', '" + Remark + "', " + IsRed + ", '" + SheetDate + "')";
                    DAP.ExecuteSQL(User.HostName, cmdStr);
                }
            }
            // The main table is marked unchanged before the detail inserts run. A failing detail
            // insert therefore leaves it accepted although nothing was committed.
            this.DataSet.Tables[base.MainTableName].AcceptChanges();     //把修改过的行数据接受

            // Each child row becomes one OutSheetDetail insert. The StorehouseID variable is
            // reused and from here holds the detail row's value, not the header's.
            foreach (DataRow dr in this.DataSet.Tables[strChildTableName].Rows)
            {
                SheetDetailID = dr["SheetDetailID"].ToString();              
                UnitName = dr["UnitName"].ToString().Replace("'", "''");             
                string DetailSheetID = dr["SheetID"].ToString();               
                ProductID = dr["ProductID"].ToString();             
                SheetDetailID = SheetDetailID.Replace("'", "''");
                DetailSheetID = DetailSheetID.Replace("'", "''");
                ProductID = ProductID.Replace("'", "''");
                PartID= dr["PartID"].ToString().Replace("'", "''");
                DetailQuantity = dr["Quantity"].ToString();
                Price = dr["Price"].ToString();
                RefPrice = dr["RefPrice"].ToString();
                DetailAmount = dr["Amount"].ToString();
                DetailPTAmount = dr["PTAmount"].ToString();
                TaxPrice = dr["TaxPrice"].ToString();
                UnitRef = dr["UnitRef"].ToString();
                Discount = dr["Discount"].ToString();
                OutSheetID = dr["OutSheetID"].ToString().Replace("'", "''");
                TaxAmount = dr["TaxAmount"].ToString();
                StorehouseID = dr["StorehouseID"].ToString().Replace("'", "''");
                // The medicine version also stores BatNo and ExpiryDate for each detail row.
                if (Sys.Version.DBVerName.ToLower() == "medicine")
                {
                    string BatNo = dr["BatNo"].ToString().Replace("'", "''");
                    string ExpiryDate = dr["ExpiryDate"].ToString().Replace("'", "''");

                    string cmdStr = "Insert into OutSheetDetail (SheetDetailID, PartID ,ProductID, UnitName, Quantity ,Price, RefPrice, Amount, PTAmount, TaxPrice, UnitRef, Discount, OutSheetID, TaxAmount, SheetID, StorehouseID, BatNo, ExpiryDate ) Values('" +
                                   SheetDetailID + "', '" + PartID + "','" + ProductID + "', '" + UnitName + "'," + DetailQuantity + ", " + Price + ", " + RefPrice + ", " + DetailAmount + ", " + DetailPTAmount + ", " + TaxPrice + ", " + UnitRef + ", " + Discount + ", '" + OutSheetID + "', " + TaxAmount + ", '" + DetailSheetID + "', '" + StorehouseID + "', '" + BatNo + "', '" + ExpiryDate + "')";
                    DAP.ExecuteSQL(User.HostName, cmdStr);
                }
                else
                {
                    string cmdStr = "Insert into OutSheetDetail (SheetDetailID, PartID ,ProductID, UnitName, Quantity ,Price, RefPrice, Amount, PTAmount, TaxPrice, UnitRef, Discount, OutSheetID, TaxAmount, SheetID, StorehouseID ) Values('" +
                                    SheetDetailID + "', '" + PartID + "','" + ProductID + "', '" + UnitName + "'," + DetailQuantity + ", " + Price + ", " + RefPrice + ", " + DetailAmount + ", " + DetailPTAmount + ", " + TaxPrice + ", " + UnitRef + ", " + Discount + ", '" + OutSheetID + "', " + TaxAmount + ", '" + DetailSheetID + "', '" + StorehouseID + "')";
                    DAP.ExecuteSQL(User.HostName, cmdStr);
                }
            }
            // The commit happens only after every insert has succeeded. Only then are the child
            // rows accepted.
            DAP.CommitTransaction(User.HostName);
            this.DataSet.Tables[strChildTableName].AcceptChanges();
        }
        /// <summary>
        /// 修改每单数量与金额
        /// </summary>
        private void ChangePTAmountQuantity(decimal OldQuantity, decimal NewQuantity, decimal OldPTAmount, decimal NewPTAmount, decimal OldAmount, decimal NewAmount, decimal OldTaxAmount, decimal NewTaxAmount)
        {
            // Each total follows total = total - old + new. For example, a Quantity of 10 with a
            // line changed from 2 to 5 gives 13. A DBNull total makes Convert.ToDecimal throw,
            // which the catch below turns into a message.
            try
            {
                this.DataSet.Tables[base.MainTableName].Rows[0]["Quantity"] = Convert.ToDecimal(this.DataSet.Tables[base.MainTableName].Rows[0]["Quantity"]) - OldQuantity + NewQuantity;       //总数量
                this.DataSet.Tables[base.MainTableName].Rows[0]["PTAmount"] = Convert.ToDecimal(this.DataSet.Tables[base.MainTableName].Rows[0]["PTAmount"]) - OldPTAmount + NewPTAmount;   //总金额
                this.DataSet.Tables[base.MainTableName].Rows[0]["Amount"] = Convert.ToDecimal(this.DataSet.Tables[base.MainTableName].Rows[0]["Amount"]) - OldAmount + NewAmount;       //总金额
                this.DataSet.Tables[base.MainTableName].Rows[0]["TaxAmount"] = Convert.ToDecimal(this.DataSet.Tables[base.MainTableName].Rows[0]["TaxAmount"]) - OldTaxAmount + NewTaxAmount;       //税金
                string PTAmount = this.DataSet.Tables[base.MainTableName].Rows[0]["PTAmount"].ToString();
                string TaxAmount = this.DataSet.Tables[base.MainTableName].Rows[0]["TaxAmount"].ToString();
                string Amount = this.DataSet.Tables[base.MainTableName].Rows[0]["Amount"].ToString();
                string Quantity = this.DataSet.Tables[base.MainTableName].Rows[0]["Quantity"].ToString();
                string cmdStr;
                // Writes all four totals to OutSheet for the sheet's SheetID, using their
                // ToString() text unquoted.
                cmdStr = "Update OutSheet Set " +
                       " PTAmount = " + PTAmount + ", TaxAmount = " + TaxAmount + ", Amount = " + Amount + ", Quantity = " + Quantity +
                       " Where SheetID = '" + this.DataSet.Tables[base.MainTableName].Rows[0]["SheetID"].ToString().Replace("'", "''") + "'";

                DAP.ExecuteSQL(User.HostName, cmdStr);
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            // Runs even after a caught failure, so the local totals stay changed and are marked
            // unchanged.
            this.DataSet.Tables[base.MainTableName].AcceptChanges();
        }
        /// <summary>
        /// 计算发生医保卡(慢性病)的金额(PTAmount)
        /// </summary>
        public double SumICCardAmount()
        {
            string cardNO = "";
            string cardName = "";
            string cardSex = "";
            string cardReady = "";
            double AccRemain = 0;

            string SheetID = this.DataSet.Tables[base.MainTableName].Rows[0]["SheetID"].ToString();
            string OperatorName = Sys.User.Name;

            // Starts at -1 so that an exception from ReadCard counts as a failed read.
            int result = -1;
            HasICCard = false;
            double amount = 0;
            try
            {
                // Row 0 is read above, outside the try, so an empty main table throws to the
                // caller before the card is touched.
                result = Medicare.ReadCard(SheetID, OperatorName, out cardReady, out cardNO, out cardName, out cardSex, out AccRemain);
            }
            catch (Exception e)
            {
                MessageBox.Show("读医保卡时出错：" + e.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            // A result of 0 is treated as a successful read. The card data is copied into the main
            // row and the PTAmount of detail rows carrying a MedID is summed. For example, 12.5
            // with a MedID plus 8 without gives 12.5.
            if (result == 0)
            {
                HasICCard = true;
                this.DataSet.Tables[base.MainTableName].Rows[0]["MedICCardNO"] = cardNO;
                this.DataSet.Tables[base.MainTableName].Rows[0]["MedName"] = cardName;
                this.DataSet.Tables[base.MainTableName].Rows[0]["MedSex"] = cardSex;
                this.DataSet.Tables[base.MainTableName].Rows[0]["MedAccRemain"] = AccRemain;

                foreach (DataRow dr in this.DataSet.Tables[strChildTableName].Rows)
                {
                    string medID = dr["MedID"].ToString();
                    // ToString() never yields null, and DBNull gives "", so rows without a MedID
                    // are skipped.
                    if (medID != null && medID != "" && dr["PTAmount"] != DBNull.Value)
                        amount += Convert.ToDouble(dr["PTAmount"]);
                }
            }
            else
            {
                // A failed read clears the card columns, sets the remaining balance to 0, and
                // leaves the returned amount at 0.
                this.DataSet.Tables[base.MainTableName].Rows[0]["MedICCardNO"] = DBNull.Value;
                this.DataSet.Tables[base.MainTableName].Rows[0]["MedName"] = DBNull.Value;
                this.DataSet.Tables[base.MainTableName].Rows[0]["MedSex"] = DBNull.Value;
                this.DataSet.Tables[base.MainTableName].Rows[0]["MedAccRemain"] = 0;
            }
            return amount;
        }
        /// <summary>
        /// 修改每单数量与金额
        /// </summary>
        private void ChangePTAmountQuantityRecipe(decimal OldChildQuantity, decimal NewChildQuantity, decimal OldPrice, decimal NewPrice, decimal PackagRef)
        {
            try
            {
                // Captured before any change and compared as text further down. Only a stored
                // value whose text is exactly "0" counts as the first line.
                string OldAmount = this.DataSet.Tables[base.MainTableName].Rows[0]["Amount"].ToString();
                //计算出当前单位的毛重
                decimal OldSumWeight = PackagRef * OldChildQuantity;
                // Weight delta uses PackagRef times quantity. For example, PackagRef 0.5 with
                // quantity changed from 4 to 6 adds 1 to Weight.
                decimal NewSumWeight = PackagRef * NewChildQuantity;
                //计算当前处方的包装总毛重
                this.DataSet.Tables[base.MainTableName].Rows[0]["Weight"] = Convert.ToDecimal(this.DataSet.Tables[base.MainTableName].Rows[0]["Weight"]) - OldSumWeight + NewSumWeight;
                //计算当前处方的平均价格
                this.DataSet.Tables[base.MainTableName].Rows[0]["Price"] = Convert.ToDecimal(this.DataSet.Tables[base.MainTableName].Rows[0]["Price"]) - OldPrice + NewPrice;

                //计算当前单位的金额
                decimal ChildQuantity = Convert.ToDecimal(this.DataSet.Tables[strChildTableName].Rows[tdb.Row]["Quantity"]);           //当前单位的数量
                // tdb.Row is used directly as an index into the child table's rows. The line
                // amount becomes quantity times price, for example 3 * 2.5 = 7.5.
                decimal Price = Convert.ToDecimal(this.DataSet.Tables[strChildTableName].Rows[tdb.Row]["Price"]);              //当前单位的价格
                this.DataSet.Tables[strChildTableName].Rows[tdb.Row]["Amount"] = ChildQuantity * Price;

                string Quantity = this.DataSet.Tables[base.MainTableName].Rows[0]["Quantity"].ToString();
                decimal Fee = Convert.ToDecimal(this.DataSet.Tables[base.MainTableName].Rows[0]["Fee"]);                                //处方调剂费
                // The box count is read from the main row's Quantity column.
                decimal RecipeQuantity = Convert.ToDecimal(this.DataSet.Tables[base.MainTableName].Rows[0]["Quantity"]);               //处方盒数
                decimal RowsCount = 0;
                // RowsCount is the highest RowNumber among the child rows, or 0 when there are
                // none.
                if(this.DataSet.Tables[strChildTableName].Rows.Count != 0)
                     RowsCount = Convert.ToDecimal(this.DataSet.Tables[strChildTableName].Compute("Max(RowNumber)", ""));//当前处方的行数
                this.DataSet.Tables[base.MainTableName].Rows[0]["RowsCount"] = RowsCount;            

                //增加一行时把调剂费算入均价
                if (OldAmount == "0" || OldAmount == null)
                    this.DataSet.Tables[base.MainTableName].Rows[0]["Price"] = Convert.ToDecimal(this.DataSet.Tables[base.MainTableName].Rows[0]["Price"].ToString()) + Fee;    
                else
                    this.DataSet.Tables[base.MainTableName].Rows[0]["Price"] = Convert.ToDecimal(this.DataSet.Tables[base.MainTableName].Rows[0]["Price"].ToString());

                decimal PackageUnitRef = Convert.ToDecimal(this.DataSet.Tables[strChildTableName].Rows[tdb.Row]["PackagRef"].ToString());       //当前商品的转换率           
                decimal PriceMax = Convert.ToDecimal((this.DataSet.Tables[base.MainTableName].Rows[0]["Price"]).ToString()); //处方中的最高价

                // Recipe total equals price times box count, for example 12 * 3 = 36. Total weight
                // likewise equals box count times Weight.
                decimal TotalAmount = Convert.ToDecimal(this.DataSet.Tables[base.MainTableName].Rows[0]["Price"]) * RecipeQuantity;           //处方总金额
                decimal SumWeight = RecipeQuantity * Convert.ToDecimal(this.DataSet.Tables[base.MainTableName].Rows[0]["Weight"]);           //总毛重
                this.DataSet.Tables[base.MainTableName].Rows[0]["Amount"] = TotalAmount;
                this.DataSet.Tables[base.MainTableName].Rows[0]["SumWeight"] = SumWeight;
                decimal Weight = Convert.ToDecimal(this.DataSet.Tables[base.MainTableName].Rows[0]["Weight"]);
                {
                    string cmdStr;
                    // Updates the RecipeSheet row, not OutSheet, keyed by the main row's SheetID.
                    // Decimal values go in as their ToString() text.
                    cmdStr = "Update RecipeSheet Set Amount = " + TotalAmount + ", PayQuantity = " + Quantity + ", Price = " + PriceMax + ", SumWeight = " + SumWeight + 
                              ", Weight = " + Weight + ", RowsCount = " + RowsCount +
                             " Where SheetID = '" + this.DataSet.Tables[base.MainTableName].Rows[0]["SheetID"].ToString().Replace("'", "''") + "'";
                    DAP.ExecuteSQL(User.HostName, cmdStr);
                    this.DataSet.Tables[base.MainTableName].AcceptChanges();
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            // Runs again after the catch, so edits made before a failure are also kept as
            // unchanged.
            this.DataSet.Tables[base.MainTableName].AcceptChanges();
        }
      
        /// <summary>
        /// 读取处方单
        /// </summary>
        private bool SelectRecipeSheet()
        {
            try
            {
                // Both recipe tables must be defined in the form's DataSet before anything is
                // loaded.
                if (!DataSet.Tables.Contains("RecipeSheet") || !DataSet.Tables.Contains("RecipeSheetDetail"))
                {
                    MessageBox.Show("当前数据结构结构定义中不包含处方单定义", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }
                string SheetID = this.tBProductCode.Text;
                if (SheetID.Trim() == "" || SheetID == null)
                {
                    MessageBox.Show("请输入正确的处方单单号", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }
                // The domain name is prefixed to the typed number. For example, domain "A" with
                // input "123" looks up "A123".
                SheetID = Sys.Domain.Name + SheetID.Trim();
                object o1 = DAP.GetDBFieldValue(Sys.User.DataBaseName, "Select Count(*) From RecipeSheet Where SheetID = '" + SheetID.Trim().Replace("'", "''") + "'");
                // Exactly one matching recipe sheet is required; none or duplicates are both
                // rejected. The number is published to Business.Sys.Sheet only on a match.
                if (Convert.ToInt32(o1) != 1)
                {
                    MessageBox.Show("单据号为: " + SheetID.Trim() + " 的处方单不存在,请重新输入处方单号", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }
                else
                    Business.Sys.Sheet.SheetID = SheetID;

                // Both tables are emptied first so the merge below cannot mix rows from a previous
                // recipe.
                this.DataSet.Tables["RecipeSheetDetail"].Clear();
                this.DataSet.Tables["RecipeSheet"].Clear();

                XmlForm.XForm.TablePropertyStruct tps;
                string strSqlTmp;

                tps = (XmlForm.XForm.TablePropertyStruct)TableProperties["RecipeSheet"];
                // Each table's SQL comes from its TableProperties template, resolved by RegexSql
                // against this form. The result is merged into the DataSet.
                strSqlTmp = XmlForm.XForm.XFormYaccClass.RegexSql(tps.SQL, this);
                DataSet.Merge(this.DAP.DataSetLoad(Sys.User.HostName, "RecipeSheet", strSqlTmp));

                tps = (XmlForm.XForm.TablePropertyStruct)TableProperties["RecipeSheetDetail"];
                strSqlTmp = XmlForm.XForm.XFormYaccClass.RegexSql(tps.SQL, this);
                DataSet.Merge(this.DAP.DataSetLoad(Sys.User.HostName, "RecipeSheetDetail", strSqlTmp));
                // The input box is emptied only after both loads succeed.
                this.tBProductCode.Text = "";
                this.tBProductCode.Refresh();
                Application.DoEvents();
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("新建处方销售单错误: " + e.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
        }
        /// <summary>
        /// 设置新的处方销售单数据
        /// </summary>
        private bool SetNewRecipeSaleSheetData()
        {
            try
            {
                // The recipe header and its details must both hold rows before the sale sheet is
                // built.
                if (this.DataSet.Tables["RecipeSheet"].Rows.Count == 0)
                {
                    MessageBox.Show("设置处方销售单数据错误: 处方单中没有数据", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }

                if (this.DataSet.Tables["RecipeSheetDetail"].Rows.Count == 0)
                {
                    MessageBox.Show("设置处方销售单数据错误: 处方单中没有数据", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }

                // The sale's main row is marked as a recipe sale, linked to the recipe SheetID,
                // and given the recipe's box count as an integer.
                this.DataSet.Tables[base.MainTableName].Rows[0]["IsRecipe"] = true;
                this.DataSet.Tables[base.MainTableName].Rows[0]["RecipeSheetID"] = this.DataSet.Tables["RecipeSheet"].Rows[0]["SheetID"];
                this.DataSet.Tables[base.MainTableName].Rows[0]["RecipeQuantity"] = Convert.ToInt32(this.DataSet.Tables["RecipeSheet"].Rows[0]["Quantity"]);
                // The recipe grid cursor walks from 0. NewOutSheetDetail is called once per recipe
                // detail row with bRecipe set, then the cursor advances.
                TDBGridRecipe.Row = 0;
                for (int i = 0; i < this.DataSet.Tables["RecipeSheetDetail"].Rows.Count; i++)
                {
                    bRecipe = true;
                    this.NewOutSheetDetail(TDBGridRecipe);
                    TDBGridRecipe.Row += 1;
                }
                // PTAmount, Amount and TaxAmount all take the recipe's Amount, and Quantity takes
                // its SumWeight. Zero old values make them pure additions to the current totals,
                // which are also written to OutSheet.
                decimal PTAmount = Convert.ToDecimal(this.DataSet.Tables["RecipeSheet"].Rows[0]["Amount"]);
                decimal Amount = Convert.ToDecimal(this.DataSet.Tables["RecipeSheet"].Rows[0]["Amount"]);
                decimal TaxAmount = Convert.ToDecimal(this.DataSet.Tables["RecipeSheet"].Rows[0]["Amount"]);
                decimal Quantity = Convert.ToDecimal(this.DataSet.Tables["RecipeSheet"].Rows[0]["SumWeight"]);
                this.ChangePTAmountQuantity(0, Quantity, 0, PTAmount, 0, Amount, 0, TaxAmount);
                this.ChangeRecipeQuantity(Convert.ToInt32(this.DataSet.Tables["RecipeSheet"].Rows[0]["Quantity"]));

                decimal Fee = Convert.ToDecimal(this.DataSet.Tables["RecipeSheet"].Rows[0]["Fee"]);                             //单位调剂费
                decimal RecipeQuantity = Convert.ToDecimal(this.DataSet.Tables[base.MainTableName].Rows[0]["RecipeQuantity"]);          //处方盒数
                // The total fee equals unit fee times box count, for example 2 * 5 = 10. It
                // replaces the main row's Fee.
                decimal TotalFee = Fee * RecipeQuantity;                                                         //处方总调剂费
                this.DataSet.Tables[base.MainTableName].Rows[0]["Fee"] = TotalFee;
                this.tdb.Refresh();

                // bRecipe is cleared before saving. If an exception occurs after the loop set it,
                // it stays true.
                bRecipe = false;
                this.SaveSheet();

                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("不能执行新建处方销售单据操作: " + e.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
        }
        #endregion
    }
}
