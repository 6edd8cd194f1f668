/*
 * Adds the product on the grid's current row as a new line of the open POS sale sheet, keeping the
 * in-memory DataSet and the database in step. NewOutSheetDetail validates the row and, when the
 * ProductRepeatAlarm option is on, asks RepairRepeatRecord for a matching line. It then writes the
 * sheet header on the first line, or updates header totals on later lines, and inserts the detail
 * in one transaction, then adjusts totals through ChangePTAmountQuantity. Shared fields such as
 * bNewSheet, strChildTableName and tdb carry state between calls, and most steps branch on whether
 * DBVerName is "medicine". POSAcc posts the finished sheet through a stored procedure; the other
 * members read POS options, collect selected grid values and update two status labels.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.DirectoryServices;
using C1.Win.C1TrueDBGrid;
using System.Runtime.InteropServices;
using Business.Sys;
using XmlForm;
using XmlForm.XSheet;
using System.Resources;
using System.Security.Principal;

namespace Business.BusinessPOS
{
	public partial class POS : XmlForm.XSheet.XSheet
	{
        #region 单据业务和UI的结合
        /// <summary>
        /// Works on the current row of cdb and returns true only when the new detail row has been
        /// both added to the child table and committed to the database; every refusal shows a
        /// message box and returns false.
        /// </summary>
        bool NewOutSheetDetail(C1TrueDBGrid cdb)
		{
			// Once bPrintOrAcc is set, no line can be added, and no message is shown.
			if(bPrintOrAcc)
				return false;
			DataRow currentNewRow = null;
			// Kept so the catch block can restore bNewSheet after a rollback, because the header
			// insert below clears it.
			bool bWasNewSheet = bNewSheet;
			try
			{
				// The medicine build demands a storehouse, stock of at least 1, a batch number and
				// an expiry string; a missing one stops here, before any table or database work.
				if(Business.Sys.Version.DBVerName.ToLower()=="medicine")
				{
					if(cdb.Columns["StorehouseID"].CellValue(cdb.Row)==null || cdb.Columns["StorehouseID"].CellValue(cdb.Row).GetType() == typeof(System.DBNull) || cdb.Columns["StorehouseID"].CellValue(cdb.Row).ToString().Trim()=="")
					{
						MessageBox.Show("药品"+cdb.Columns["ProductID"].CellValue(cdb.Row).ToString()+" : "+cdb.Columns["Name"].CellValue(cdb.Row).ToString()+" 库存不足，不能销售","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
						return false;
					}
					// StorehouseNum goes through Convert.ToInt64, so a stored 0 or negative count
					// is refused.
					if(cdb.Columns["StorehouseNum"].CellValue(cdb.Row)==null || cdb.Columns["StorehouseNum"].CellValue(cdb.Row).GetType() == typeof(System.DBNull) || Convert.ToInt64(cdb.Columns["StorehouseNum"].CellValue(cdb.Row))<1)
					{
						MessageBox.Show("药品"+cdb.Columns["ProductID"].CellValue(cdb.Row).ToString()+" : "+cdb.Columns["Name"].CellValue(cdb.Row).ToString()+" 库存不足，不能销售","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
						return false;
					}
					if(cdb.Columns["BatNo"].CellValue(cdb.Row)==null || cdb.Columns["BatNo"].CellValue(cdb.Row).GetType() == typeof(System.DBNull) || cdb.Columns["BatNo"].CellValue(cdb.Row).ToString().Trim()=="")
					{
						MessageBox.Show("药品"+cdb.Columns["ProductID"].CellValue(cdb.Row)+" : "+cdb.Columns["Name"].CellValue(cdb.Row).ToString()+" 批号不存在，不能销售","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
						return false;
					}
					if(cdb.Columns["ExpiryDateStr"].CellValue(cdb.Row)==null || cdb.Columns["ExpiryDateStr"].CellValue(cdb.Row).GetType() == typeof(System.DBNull) || cdb.Columns["ExpiryDateStr"].CellValue(cdb.Row).ToString().Trim()=="")
					{
						MessageBox.Show("药品"+cdb.Columns["ProductID"].CellValue(cdb.Row).ToString()+" : "+cdb.Columns["Name"].CellValue(cdb.Row).ToString()+" 有效期不存在，不能销售","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
						return false;
					}
				}
				// Other builds check only the storehouse and the stock count.
				if(Business.Sys.Version.DBVerName.ToLower()!="medicine")
				{
					if(cdb.Columns["StorehouseID"].CellValue(cdb.Row)==null || cdb.Columns["StorehouseID"].CellValue(cdb.Row).GetType() == typeof(System.DBNull) || cdb.Columns["StorehouseID"].CellValue(cdb.Row).ToString().Trim()=="")
					{
						MessageBox.Show("产品"+cdb.Columns["ProductID"].CellValue(cdb.Row).ToString()+" : "+cdb.Columns["Name"].CellValue(cdb.Row).ToString()+" 库存不足，不能销售","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
						return false;
					}
					if(cdb.Columns["StorehouseNum"].CellValue(cdb.Row)==null || cdb.Columns["StorehouseNum"].CellValue(cdb.Row).GetType() == typeof(System.DBNull) || Convert.ToInt64(cdb.Columns["StorehouseNum"].CellValue(cdb.Row))<1)
					{
						MessageBox.Show("产品"+cdb.Columns["ProductID"].CellValue(cdb.Row).ToString()+" : "+cdb.Columns["Name"].CellValue(cdb.Row).ToString()+" 库存不足，不能销售","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
						return false;
					}
				}
				// Set once validation passes, and it stays set even when a later step fails.
				bReturnOutSheet = true;
				string FKeyName="";
				string ChildKeyName="";
				string FKeyValue="";
				string strSaveSql="";
				string modDataStr="";
				DataRowView rowCurrent;
				if( IsAcc() )
				{
					MessageBox.Show("该单据已经被别人入账，不能增加条目","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return false;
				}
				RemoveAllTableRowEvents();

				string MainTableName=base.MainTableName;
				// Assumes the main table's first child relation is the detail table and its first
				// key column is the sheet key; without a relation, indexing throws and the catch
				// reports it.
				DataRelationCollection drc=base.DataSet.Tables[MainTableName].ChildRelations;
				strChildTableName = drc[0].ChildTable.TableName;
				DataColumn[] primaryKey = base.DataSet.Tables[MainTableName].PrimaryKey;
				FKeyName=primaryKey[0].ColumnName;
				ChildKeyName=drc[0].ChildColumns[0].ColumnName;
				// The sheet key of the bound main row becomes both the new row's foreign key and
				// the SheetID written with the detail.
				rowCurrent = (DataRowView)this.BindingContext[base.DataSet, MainTableName].Current;
				FKeyValue = rowCurrent[FKeyName].ToString();

				//检查重复输入；
				if(GetPOSOptionBool("ProductRepeatAlarm",true))
				{
					// When a match exists, RepairRepeatRecord has already moved tdb to that line,
					// so the user is told to change its quantity instead of adding a second line.
					if(RepairRepeatRecord(cdb, strChildTableName))
					{
						MessageBox.Show("编号:"+cdb.Columns["ProductID"].CellValue(cdb.Row).ToString()+" 的商品已在单据列表中，请修改数量","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
						AddAllTableRowEvents();
						tdb.Refresh();
						return false;
					}
				}

				currentNewRow=DataSet.Tables[strChildTableName].NewRow();
				Guid guid = System.Guid.NewGuid();
				long serialNumber;
				// The counter name depends on the sheet type; the number is requested before the
				// transaction starts.
				if(!bIsRecipeSheet)
					serialNumber = this.DAP.GetSerialNumber(Business.Sys.User.HostName, "OutSheetDetail");
				else
					serialNumber = this.DAP.GetSerialNumber(Business.Sys.User.HostName, "RecipeSheetDetail");
				//单据和明细在一个事务中存入数据库，失败时连同新增的明细行一起撤销
				this.DAP.BeginTransaction(Business.Sys.User.HostName);
				currentNewRow.BeginEdit();
				currentNewRow["SheetDetailID"] = guid;
				currentNewRow["SN"] = serialNumber;
				currentNewRow[ChildKeyName] = FKeyValue;
				// Numbered one past the current count, e.g. 3 existing lines give RowNumber 4.
				if(DataSet.Tables[strChildTableName].Columns.Contains("RowNumber"))
					currentNewRow["RowNumber"]=DataSet.Tables[strChildTableName].Rows.Count+1;
				currentNewRow.EndEdit();
				DataSet.Tables[strChildTableName].Rows.Add(currentNewRow);
				AddAllTableRowEvents();
				// Rewriting column 0 with its own value after the handlers are back raises the
				// table's change events for the new row; ProductID, prices and amounts, which are
				// read from this row below, are not assigned anywhere in this method.
				currentNewRow.BeginEdit();
				currentNewRow[0]=currentNewRow[0];
				currentNewRow.EndEdit();
				// Marks the row Unchanged; the database write is done by the explicit SQL below,
				// not from row state.
				currentNewRow.AcceptChanges();
				// The first line of a new sheet also inserts the OutSheet header from the first
				// main row, with IsPos fixed at 1.
				if(bNewSheet)
				{
					String strSheetID = DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString();
					String strSheetDate = DataSet.Tables[MainTableName].Rows[0]["SheetDate"].ToString();
					String strStorehouseID = DataSet.Tables[MainTableName].Rows[0]["StorehouseID"].ToString();
					String strCustomerID = DataSet.Tables[MainTableName].Rows[0]["CustomerID"].ToString();
					String strLeaguerID = DataSet.Tables[MainTableName].Rows[0]["LeaguerID"].ToString();
					// An empty member ID is passed as null rather than as an empty string.
					if(strLeaguerID == "")
						strLeaguerID = null;
					String strEmployeeID = DataSet.Tables[MainTableName].Rows[0]["EmployeeID"].ToString();
					String strCurrencyID = DataSet.Tables[MainTableName].Rows[0]["CurrencyID"].ToString();
					String strTypeID = DataSet.Tables[MainTableName].Rows[0]["TypeID"].ToString();
					String strComputer = DataSet.Tables[MainTableName].Rows[0]["Computer"].ToString();
					String strOperator = DataSet.Tables[MainTableName].Rows[0]["Operator"].ToString();
					String strRemark = DataSet.Tables[MainTableName].Rows[0]["Remark"].ToString();
					// Booleans become "1" or "0" by comparing their text with "True"; IsRecipe
					// below is mapped the same way.
					String strIsRed = DataSet.Tables[MainTableName].Rows[0]["IsRed"].ToString() == "True" ? "1" : "0";
					String strAmount = DataSet.Tables[MainTableName].Rows[0]["Amount"].ToString();
					String strQuantity = DataSet.Tables[MainTableName].Rows[0]["Quantity"].ToString();
					String strPTAmount = DataSet.Tables[MainTableName].Rows[0]["PTAmount"].ToString();
					String strTaxAmount = DataSet.Tables[MainTableName].Rows[0]["TaxAmount"].ToString();
					String strPrintCount = DataSet.Tables[MainTableName].Rows[0]["PrintCount"].ToString();
					// The medicine header carries the recipe fields; other builds carry Discount
					// instead.
					if(Business.Sys.Version.DBVerName.ToLower()=="medicine")
					{
						String strRecipeQuantity = DataSet.Tables[MainTableName].Rows[0]["RecipeQuantity"].ToString();
						String strFee = DataSet.Tables[MainTableName].Rows[0]["Fee"].ToString();
						String strIsRecipe = DataSet.Tables[MainTableName].Rows[0]["IsRecipe"].ToString() == "True"?"1":"0";
						String strRecipeSheetID = DataSet.Tables[MainTableName].Rows[0]["RecipeSheetID"].ToString();

						strSaveSql = "Insert into OutSheet (SheetID, SheetDate, IsPos, StorehouseID, CustomerID,LeaguerID, EmployeeID, CurrencyID, TypeID, Computer, Operator, Remark, IsRed, Amount, Quantity, PTAmount, TaxAmount, PrintCount, RecipeQuantity, Fee, IsRecipe, RecipeSheetID ) Values(@SheetID, @SheetDate, 1, @StorehouseID, @CustomerID, @LeaguerID, @EmployeeID, @CurrencyID, @TypeID, @Computer, @Operator, @Remark, @IsRed, @Amount, @Quantity, @PTAmount, @TaxAmount, @PrintCount, @RecipeQuantity, @Fee, @IsRecipe, @RecipeSheetID)";
						this.DAP.ExecuteSQL(Business.Sys.User.HostName, strSaveSql, "@SheetID", strSheetID, "@SheetDate", strSheetDate, "@StorehouseID", strStorehouseID, "@CustomerID", strCustomerID, "@LeaguerID", strLeaguerID, "@EmployeeID", strEmployeeID, "@CurrencyID", strCurrencyID, "@TypeID", strTypeID, "@Computer", strComputer, "@Operator", strOperator, "@Remark", strRemark, "@IsRed", strIsRed, "@Amount", strAmount, "@Quantity", strQuantity, "@PTAmount", strPTAmount, "@TaxAmount", strTaxAmount, "@PrintCount", strPrintCount, "@RecipeQuantity", strRecipeQuantity, "@Fee", strFee, "@IsRecipe", strIsRecipe, "@RecipeSheetID", strRecipeSheetID);
					}
					else
					{
						String strDiscount = DataSet.Tables[MainTableName].Rows[0]["Discount"].ToString();

						strSaveSql = "Insert into OutSheet (SheetID, SheetDate, IsPos, StorehouseID, CustomerID, LeaguerID,EmployeeID, CurrencyID, TypeID, Computer, Operator, Remark, IsRed, Amount, Quantity, PTAmount, TaxAmount, PrintCount, Discount ) Values(@SheetID, @SheetDate, 1, @StorehouseID, @CustomerID, @LeaguerID, @EmployeeID, @CurrencyID, @TypeID, @Computer, @Operator, @Remark, @IsRed, @Amount, @Quantity, @PTAmount, @TaxAmount, @PrintCount, @Discount)";
						this.DAP.ExecuteSQL(Business.Sys.User.HostName, strSaveSql, "@SheetID", strSheetID, "@SheetDate", strSheetDate, "@StorehouseID", strStorehouseID, "@CustomerID", strCustomerID, "@LeaguerID", strLeaguerID, "@EmployeeID", strEmployeeID, "@CurrencyID", strCurrencyID, "@TypeID", strTypeID, "@Computer", strComputer, "@Operator", strOperator, "@Remark", strRemark, "@IsRed", strIsRed, "@Amount", strAmount, "@Quantity", strQuantity, "@PTAmount", strPTAmount, "@TaxAmount", strTaxAmount, "@PrintCount", strPrintCount, "@Discount", strDiscount);
					}
					DataSet.Tables[MainTableName].AcceptChanges();
					
					// Later lines then take the update branch; the catch puts the old value back
					// if the rollback succeeds.
					bNewSheet = false;
				}
				else
				{
					// Ordinary sheets refresh only Quantity, Amount and PTAmount from the
					// in-memory header.
					if(!bIsRecipeSheet)
					{
						String strAmount = DataSet.Tables[MainTableName].Rows[0]["Amount"].ToString();
						String strPTAmount = DataSet.Tables[MainTableName].Rows[0]["PTAmount"].ToString();
						String strQuantity = DataSet.Tables[MainTableName].Rows[0]["Quantity"].ToString();
						modDataStr = "Update OutSheet Set Quantity = @Quantity, Amount = @Amount, PTAmount = @PTAmount Where SheetID = @SheetID";
						this.DAP.ExecuteSQL(Business.Sys.User.HostName, modDataStr, "@Quantity", strQuantity, "@Amount", strAmount, "@PTAmount", strPTAmount, "@SheetID", DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString());
						DataSet.Tables[MainTableName].AcceptChanges();
					}
					else
					{
						String strAmount = DataSet.Tables[MainTableName].Rows[0]["Amount"].ToString();
						String strQuantity = DataSet.Tables[MainTableName].Rows[0]["Quantity"].ToString();
						String strSheetID = DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString();
						String strSheetDate = DataSet.Tables[MainTableName].Rows[0]["SheetDate"].ToString();
						String strComputer = DataSet.Tables[MainTableName].Rows[0]["Computer"].ToString();
						String strOperator = DataSet.Tables[MainTableName].Rows[0]["Operator"].ToString();
						String strRemark = DataSet.Tables[MainTableName].Rows[0]["Remark"].ToString();
						String strFee = DataSet.Tables[MainTableName].Rows[0]["Fee"].ToString();
						String strPrice = DataSet.Tables[MainTableName].Rows[0]["Price"].ToString();
						String strName = DataSet.Tables[MainTableName].Rows[0]["Name"].ToString();
						String strDoctor = DataSet.Tables[MainTableName].Rows[0]["Doctor"].ToString();
						String strPayQuantity = DataSet.Tables[MainTableName].Rows[0]["PayQuantity"].ToString();
						String strSumWeight = DataSet.Tables[MainTableName].Rows[0]["SumWeight"].ToString();
						String strWeight = DataSet.Tables[MainTableName].Rows[0]["Weight"].ToString();

						// Recipe sheets rewrite most RecipeSheet columns; SheetID is both set and
						// matched with the same value.
						modDataStr = "Update RecipeSheet Set Quantity = @Quantity, Amount = @Amount, SheetID = @SheetID, SheetDate = @SheetDate, Computer = @Computer, Operator = @Operator, Remark = @Remark, Fee = @Fee, Price = @Price, Name = @Name, Doctor = @Doctor, PayQuantity = @PayQuantity, SumWeight = @SumWeight, Weight = @Weight Where SheetID = @SheetID";
						this.DAP.ExecuteSQL(Business.Sys.User.HostName, modDataStr, "@Quantity", strQuantity, "@Amount", strAmount, "@SheetID", strSheetID, "@SheetDate", strSheetDate, "@Computer", strComputer, "@Operator", strOperator, "@Remark", strRemark, "@Fee", strFee, "@Price", strPrice, "@Name", strName, "@Doctor", strDoctor, "@PayQuantity", strPayQuantity, "@SumWeight", strSumWeight, "@Weight", strWeight);
						DataSet.Tables[MainTableName].AcceptChanges();
					}
				}
				// The detail values come from the row after its change events have run.
				string detailGUID = guid.ToString();
				string sheetID = FKeyValue;
				string productID = currentNewRow["ProductID"].ToString();
				string storehouseID = currentNewRow["StorehouseID"].ToString();
				string amount = currentNewRow["Amount"].ToString();
				string price = currentNewRow["Price"].ToString();
				// Dangling else: the first else belongs to the recipe test, the second to the
				// medicine test. That gives three inserts: medicine sale with batch and expiry,
				// medicine recipe into RecipeSheetDetail, and plain sale without batch.
				if(Business.Sys.Version.DBVerName.ToLower()=="medicine")
					if(!bIsRecipeSheet)
					{
						string taxamount = currentNewRow["TaxAmount"].ToString();
						string ptamount = currentNewRow["PTAmount"].ToString();
						string refprice = currentNewRow["RefPrice"].ToString();
						string taxprice = currentNewRow["TaxPrice"].ToString();
						string batno = currentNewRow["BatNo"].ToString();
						string unitName = currentNewRow["UnitName"].ToString();
						string expirydate = currentNewRow["ExpiryDate"].ToString();
						// UnitQuantity and Quantity are written as literal 1, so each new line is
						// one unit.
						strSaveSql = "Insert into OutSheetDetail (SheetDetailID, SheetID, ProductID, UnitName, UnitQuantity, Quantity, StorehouseID, SN, Amount, TaxPrice, Price, RefPrice, PTAmount, TaxAmount, BatNo, ExpiryDate) Values(@SheetDetailID, @SheetID, @ProductID, @UnitName, 1, 1, @StorehouseID, @SN, @Amount, @TaxPrice, @Price, @RefPrice, @PTAmount, @TaxAmount, @BatNo, @ExpiryDate)";
						this.DAP.ExecuteSQL(Business.Sys.User.HostName, strSaveSql, "@SheetDetailID", detailGUID, "@SheetID", sheetID, "@ProductID", productID, "@UnitName", unitName, "@StorehouseID", storehouseID, "@SN", serialNumber, "@Amount", amount, "@TaxPrice", taxprice, "@Price", price, "@RefPrice", refprice, "@PTAmount", ptamount, "@TaxAmount", taxamount, "@BatNo", batno, "@ExpiryDate", expirydate);
					}
					else
					{
						string quantity = currentNewRow["Quantity"].ToString();
						string batno = currentNewRow["BatNo"].ToString();
						string expirydate = currentNewRow["ExpiryDate"].ToString();
						string remark = currentNewRow["Remark"].ToString();
						strSaveSql = "Insert into RecipeSheetDetail (SheetDetailID, SheetID, ProductID, Quantity, StorehouseID, SN, Amount, Price, BatNo, ExpiryDate, Remark) Values(@SheetDetailID, @SheetID, @ProductID, @Quantity, @StorehouseID, @SN, @Amount, @Price, @BatNo, @ExpiryDate, @Remark)";
						this.DAP.ExecuteSQL(Business.Sys.User.HostName, strSaveSql, "@SheetDetailID", detailGUID, "@SheetID", sheetID, "@ProductID", productID, "@Quantity", quantity, "@StorehouseID", storehouseID, "@SN", serialNumber, "@Amount", amount, "@Price", price, "@BatNo", batno, "@ExpiryDate", expirydate, "@Remark", remark);
					}
				else
				{
					string taxamount = currentNewRow["TaxAmount"].ToString();
					string ptamount = currentNewRow["PTAmount"].ToString();
					string refprice = currentNewRow["RefPrice"].ToString();
					string taxprice = currentNewRow["TaxPrice"].ToString();
					string unitName = currentNewRow["UnitName"].ToString();
					strSaveSql = "Insert into OutSheetDetail (SheetDetailID, SheetID, ProductID, UnitName, UnitQuantity, Quantity, StorehouseID, SN, Amount, TaxPrice, Price, RefPrice, PTAmount, TaxAmount) Values(@SheetDetailID, @SheetID, @ProductID, @UnitName, 1, 1, @StorehouseID, @SN, @Amount, @TaxPrice, @Price, @RefPrice, @PTAmount, @TaxAmount)";
					this.DAP.ExecuteSQL(Business.Sys.User.HostName, strSaveSql, "@SheetDetailID", detailGUID, "@SheetID", sheetID, "@ProductID", productID, "@UnitName", unitName, "@StorehouseID", storehouseID, "@SN", serialNumber, "@Amount", amount, "@TaxPrice", taxprice, "@Price", price, "@RefPrice", refprice, "@PTAmount", ptamount, "@TaxAmount", taxamount);
				}
				// Reached only after the header and detail statements both return without
				// throwing.
				this.DAP.CommitTransaction(Business.Sys.User.HostName);
				DataSet.Tables[strChildTableName].AcceptChanges();
				// Totals move only when bRecipe is false, with the same else pairing as above.
				// Zero is passed alongside quantity 1 and each of the row's amounts.
				if(!bRecipe)
					if(Business.Sys.Version.DBVerName.ToLower()=="medicine")
						if(!bIsRecipeSheet)
						{
							decimal decAmount = Convert.ToDecimal(currentNewRow["Amount"]);
							decimal decPtamount = Convert.ToDecimal(currentNewRow["PTAmount"]);
							decimal decTaxamount = Convert.ToDecimal(currentNewRow["TaxAmount"]);
							ChangePTAmountQuantity(0,1,0,decPtamount,0,decAmount,0,decTaxamount);
						}
						else
						{
							decimal decAmount = Convert.ToDecimal(currentNewRow["Amount"]);
							decimal decQuantity = Convert.ToDecimal(currentNewRow["Quantity"]);
							decimal decPackagref = Convert.ToDecimal(currentNewRow["PackagRef"]);
							// Recipe totals use the row's own quantity and amount plus PackagRef.
							ChangePTAmountQuantityRecipe(0, decQuantity, 0, decAmount, decPackagref);
						}
					else
					{
						decimal decAmount = Convert.ToDecimal(currentNewRow["Amount"]);
						decimal decPtamount = Convert.ToDecimal(currentNewRow["PTAmount"]);
						decimal decTaxamount = Convert.ToDecimal(currentNewRow["TaxAmount"]);
						ChangePTAmountQuantity(0,1,0,decPtamount,0,decAmount,0,decTaxamount);
					}
				tdb.Refresh();
				// Selects the last grid row, which is the line just added.
				tdb.Row = tdb.Splits[0].Rows.Count - 1;
				return true;
			}
			catch(Exception e)
			{
				// If the rollback reports success, bNewSheet is restored and the row is removed,
				// e.g. a header that was inserted before a failed detail insert is undone, and the
				// next try inserts it again. If the rollback fails, both the row and the flag stay
				// as they are.
				AddAllTableRowEvents();
				if(this.DAP.RollbackTransaction(Business.Sys.User.HostName))
				{
					bNewSheet = bWasNewSheet;
					if(currentNewRow.RowState != DataRowState.Detached)
						DataSet.Tables[strChildTableName].Rows.Remove(currentNewRow);
				}
				MessageBox.Show("新建单据明细条目错误："+ e.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
				return false;
			}
		}

		/// <summary>
		/// Looks for an existing detail line with the same product and storehouse, plus batch in
		/// the medicine build. It returns true when one exists, and false when none exists or on
		/// error, which lets the caller go on adding.
		/// </summary>
		bool RepairRepeatRecord(C1TrueDBGrid cdb, string sTableName)
		{
			try
			{
				DataRow[] dr;	
				string selectStr = "";
				switch(Business.Sys.Version.DBVerName.ToLower())
				{
					case "medicine":
						// Single quotes are doubled so each value stays one literal inside the
						// DataTable.Select filter.
						selectStr=@"ProductID = '" + cdb.Columns["ProductID"].CellValue(cdb.Row).ToString().Replace("'", "''") + @"' And BatNo = '" + cdb.Columns["BatNo"].CellValue(cdb.Row).ToString().Replace("'", "''") + @"' And StorehouseID = '" + cdb.Columns["StorehouseID"].CellValue(cdb.Row).ToString().Replace("'", "''") + @"'";
						break;
					default:
						selectStr=@"ProductID = '" + cdb.Columns["ProductID"].CellValue(cdb.Row).ToString().Replace("'", "''") + @"' And StorehouseID = '" + cdb.Columns["StorehouseID"].CellValue(cdb.Row).ToString().Replace("'", "''") + @"'";
						break;
				}
				dr =base.DataSet.Tables[sTableName].Select(selectStr);
				if(dr.Length > 0)
				{
					// Moves tdb to the last table row whose ProductID matches, using the table row
					// index as the grid row; this scan compares ProductID only.
					for(int i=0; i < base.DataSet.Tables[sTableName].Rows.Count; i++)
						if(base.DataSet.Tables[sTableName].Rows[i]["ProductID"].ToString() == cdb.Columns["ProductID"].CellValue(cdb.Row).ToString())
							tdb.Row = i;
					return true;
				}
				else
					return false;
			}
			catch(Exception e)
			{
				MessageBox.Show("查找商品销售列表中重复商品时出错 :"+e.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
				return false;
			}
		}

		/// <summary>
		/// Posts the current sheet through the OutSheetPartitionAcc stored procedure and returns
		/// true on success. A false result or any exception shows a message and returns false.
		/// </summary>
		public bool POSAcc()
		{
			try
			{
				String strSheetID = DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString();
				// Convert.ToInt16 throws on a value outside -32768..32767, which the general catch
				// reports.
				int intSettleID = Convert.ToInt16(DataSet.Tables[MainTableName].Rows[0]["SettleID"]);
				decimal decPTAmount = Convert.ToDecimal(DataSet.Tables[MainTableName].Rows[0]["PTAmount"]);
				DateTime dtAccDate = Business.Sys.User.DDate;
				string sCheckID = "";
				string sRemark = "前台收款--"+Business.Sys.User.RunID;
				string sComputer = Business.Sys.User.HostName;
				string sOperator = Business.Sys.User.Name;
				// The ten values line up in order with the ten parameter names below: sheet name
				// "PosOutSheet", an empty check ID, 0 for KillPreAmount, PTAmount as the amount,
				// and the session date, run ID, host and user.
				object[] Values = new object[10]{"PosOutSheet",strSheetID, intSettleID, sCheckID, 0, decPTAmount, dtAccDate, sRemark, sComputer, sOperator};
				if(!this.DAP.ExecuteSP(Business.Sys.User.HostName, "OutSheetPartitionAcc", "@SheetName,@SheetID,@SettleID,@CheckID,@KillPreAmount,@Amount,@AccDate,@Remark,@Computer,@Operator", Values))
				{
					// A false result from ExecuteSP is reported as another user posting at the
					// same time.
					MessageBox.Show("有人正在入账，请稍后再入账","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return false;
				}
				else
				{
					return true;
				}
			}
			catch(SqlException sqlEx)
			{
				MessageBox.Show(sqlEx.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
				return false;
			}
			catch(SocketException sockEx)
			{
				MessageBox.Show(sockEx.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
				return false;
			}
			catch(Exception err)
			{
				MessageBox.Show(err.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
				return false;
			}
		}

		/// <summary>
		/// All three option getters pass OptionDS together with the caller's fallback value to
		/// POSOption.
		/// </summary>
		public bool GetPOSOptionBool(string sName, bool bDefalut)
		{
			return POSOption.GetPOSOptionBool(OptionDS,sName,bDefalut);
		}

		public int GetPOSOptionInt(string sName, int iDefalut)
		{
			return POSOption.GetPOSOptionInt(OptionDS, sName, iDefalut);
		}

		public string GetPOSOptionString(string sName, string sDefalut)
		{
			return POSOption.GetPOSOptionString(OptionDS, sName, sDefalut);
		}

		/// <summary>
		/// Returns the sColName cell texts of rows whose IsSelected is 1, each quoted and
		/// comma-joined, e.g. rows A(1), B(0), C(1) give 'A','C'. It returns "" for a null grid, a
		/// blank name, a missing column, no selection or any exception.
		/// </summary>
		public string SetStorehouseValue(C1TrueDBGrid inTdb, string sColName)
		{
			// The exact type test also turns away any subclass of C1TrueDBGrid.
			if((inTdb==null) || (sColName==null) || (inTdb.GetType() != typeof(C1TrueDBGrid)) || (sColName.Trim()==""))
				return "";
			try
			{
				string sSelectedValues="";
				bool bFind=false;
				// Columns are found by DataField, not by caption.
				for(int i=0; i<inTdb.Columns.Count; i++)
					if(inTdb.Columns[i].DataField == sColName)
					{
						bFind=true;
						break;
					}
				if(!bFind)
					return "";
					
				bFind=false;
				for(int i=0; i<inTdb.Columns.Count; i++)
					if(inTdb.Columns[i].DataField == "IsSelected")
					{
						bFind=true;
						break;
					}
				if(!bFind)
					return "";

				// Loops over the displayed rows of the first split, reading cells by row index.
				for(int i=0; i<inTdb.Splits[0].Rows.Count; i++)
				{
					// A true check box converts to 1; any other value that Convert.ToInt16 can
					// read is skipped unless it equals 1.
					if(Convert.ToInt16(inTdb.Columns["IsSelected"].CellValue(i))==1)
						sSelectedValues+="'" + inTdb.Columns[sColName].CellText(i) + "',";
				}
				// Removes the comma left after the last item.
				return sSelectedValues.TrimEnd(',');
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Shows the current local time in the default format; Refresh repaints the label at once.
		/// </summary>
		private void ChangeTime(Label lb)
		{
			if(lb == null)
				return;
			lb.Text = System.DateTime.Now.ToString();
			lb.Refresh();
		}

		/// <summary>
		/// The label text follows bUserRenewal; a null label is ignored.
		/// </summary>
		private void ChangeUserRenewalText(Label lb)
		{
			if(lb == null)
				return;
			if(bUserRenewal)
				lb.Text = "连接";
			else
				lb.Text = "断开";
		}
		#endregion
    }
}
