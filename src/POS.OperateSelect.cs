/*
 * Turns choices made in the point-of-sale screen into changes on the current sale sheet: a
 * product, customer, member, employee or prescription picked in a selection grid, or a code typed
 * into tBProductCode. Each Operate method first checks that the sheet is not already accounted and
 * that the grid is in its matching state, then sets the grid back to the sale list and applies the
 * choice. Products go through GetTempQuantity, which checks stock or return limits against the
 * database before NewOutSheetDetail adds a detail line. OperateSale handles typed codes: one match
 * is added at once, and several matches switch the grid to product selection so that
 * OperateSelectProduct finishes the work. Customer, member and employee picks are written to the
 * in-memory main row and to OutSheet directly, and most paths end by clearing tBProductCode.
 */
using System;
using System.Data;
using System.Windows.Forms;
using C1.Win.C1TrueDBGrid;
using XmlForm.XSheet;

namespace Business.BusinessPOS
{
	public partial class POS : XmlForm.XSheet.XSheet
	{		
		/// <summary>
		/// Adds the product in the current row of TDBGridSelectProduct with quantity 1. For a
		/// return sheet (IsRed) it is checked against the original sale; otherwise it is checked
		/// against stock.
		/// </summary>
		public void OperateSelectProduct()
		{	
			if(bPrintOrAcc)
				return;

			// Needs a main row, because the IsAcc and IsRed reads below use Rows[0].
			if(DataSet.Tables[MainTableName].Rows.Count == 0)
			{
				return;
			}

			if(DataSet.Tables[MainTableName].Columns.Contains("IsAcc")  && (bool)DataSet.Tables[MainTableName].Rows[0]["IsAcc"])
			{
				return;
			}

			if(GetGridState() != States.SelectProduct)
				return;
			// The grid goes back to the sale list before GetAllowOperate is checked, so the grid
			// still leaves selection mode when the operation is refused.
			ChangeGridState(States.SaleList.ToString());
		
			if(!GetAllowOperate())return;

			string sProductID = Convert.ToString(TDBGridSelectProduct.Columns["ProductID"].CellValue(TDBGridSelectProduct.Row));
			string sStorehouseID = Convert.ToString(TDBGridSelectProduct.Columns["StorehouseID"].CellValue(TDBGridSelectProduct.Row));
			bool bIsRed = Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsRed"]);
			string sBatNo;
			// Batch numbers are used only when the database version name is "medicine"; other
			// versions pass an empty batch, which also drops the batch condition from the stock
			// queries.
			if(Sys.Version.DBVerName.ToLower() == "medicine")
			{
				sBatNo = Convert.ToString(TDBGridSelectProduct.Columns["BatNo"].CellValue(TDBGridSelectProduct.Row));
			}
			else
			{
				sBatNo = "";
			}

			if(DataSet.Tables["Product"].Rows.Count > 0)
			{
				// The optional price dialog runs before the quantity check, and it is modal.
				if(GetPOSOptionBool("SelectPrice",false))
				{
					SelectPrice frm = new SelectPrice(this);
					frm.ShowDialog();
					frm.Dispose();
				}

				// An empty detail ID means no existing line is excluded from the quantity already
				// issued.
				if(GetTempQuantity(sProductID, sBatNo, sStorehouseID, 1, "", bIsRed))
				    NewOutSheetDetail(TDBGridSelectProduct);		
			}
			// DoEvents lets pending UI messages run before the code box is cleared and repainted
			// for the next scan.
			Application.DoEvents();
			tBProductCode.Text = "";
			tBProductCode.Refresh();
		}

		/// <summary>
		/// A variant of OperateSelectProduct. It does not check bPrintOrAcc or the Rows.Count guard
		/// on its own, and it always passes false for bIsRed, so the stock branch of
		/// GetTempQuantity is used.
		/// </summary>
		public void OperateSelectProductRecipe()
		{
			if(DataSet.Tables[MainTableName].Rows.Count > 0 && DataSet.Tables[MainTableName].Columns.Contains("IsAcc") && (bool)DataSet.Tables[MainTableName].Rows[0]["IsAcc"])
			{
				return;
			}

			if(GetGridState() != States.SelectProduct)
				return;
			ChangeGridState(States.SaleList.ToString());
		
			if(!GetAllowOperate())return;

			string sProductID = Convert.ToString(TDBGridSelectProduct.Columns["ProductID"].CellValue(TDBGridSelectProduct.Row));
			string sStorehouseID = Convert.ToString(TDBGridSelectProduct.Columns["StorehouseID"].CellValue(TDBGridSelectProduct.Row));

			string sBatNo;
			if(Sys.Version.DBVerName.ToLower() == "medicine")
			{
				sBatNo = Convert.ToString(TDBGridSelectProduct.Columns["BatNo"].CellValue(TDBGridSelectProduct.Row));
			}
			else
			{
				sBatNo = "";
			}
			if(DataSet.Tables["Product"].Rows.Count > 0)
			{
				if(GetPOSOptionBool("SelectPrice",false))
				{
					SelectPrice frm = new SelectPrice(this);
					frm.ShowDialog();
					frm.Dispose();
				}

				if(GetTempQuantity(sProductID, sBatNo, sStorehouseID, 1, "", false))
				NewOutSheetDetail(TDBGridSelectProduct);		
			}
			Application.DoEvents();
			tBProductCode.Text = "";
			tBProductCode.Refresh();
		}

		/// <summary>
		/// Doubles single quotes so a value can sit inside a quoted SQL string literal. For
		/// example, O'Neil becomes O''Neil. A null value gives an empty string.
		/// </summary>
		private static string QuoteSQLValue(string sValue)
		{
			if(sValue == null)
				return "";
			return sValue.Replace("'", "''");
		}

		/// <summary>
		/// Returns true when dQuantity may be added. A failed check shows a message and returns
		/// false, but a missing balance returns false with no message. Any exception is caught,
		/// shown to the user and turned into false, so callers never add a line after an error.
		/// </summary>
		private bool GetTempQuantity(string sProductID,string sBatNo,string sStorehouseID,
			decimal dQuantity, string sSheetDetailID,bool bIsRed)
		{
			try
			{
				string strUsedQuantity;    //已开单数量 
				string strBalQuantity;   //库存数量
				decimal used;
				decimal dLeft;//库存数量 - 已开单数量
				decimal dNeeded;
				string sSheetID = DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString();
				// Return path. The limit is the quantity of the product on the original accounted,
				// non-red POS sheet that the current detail row (tdb.Row) refers to.
				if(bIsRed)
				{
					string sOutSheetID = Convert.ToString(DataSet.Tables[strChildTableName].Rows[tdb.Row]["OutSheetID"]);
					// Parts 1 and 2 of OutSheetID give the general sheet ID and an optional part
					// ID. The part ID narrows the query only when it is not empty.
					string sGeneralSheetID = GetPartSheetID(sOutSheetID,1);
					string sPartSheetID = GetPartSheetID(sOutSheetID,2);
					strBalQuantity = "Select OutSheetDetail.Quantity From OutSheetDetail inner join "+ 
						" OutSheet on OutSheetDetail.SheetID = OutSheet.SheetID"+
						" Where OutSheetDetail.SheetID = '" + QuoteSQLValue(sGeneralSheetID) + 
						"' And OutSheet.IsPos = 1 And OutSheet.IsAcc = 1 And OutSheet.IsRed = 0 And OutSheetDetail.ProductID = '" + QuoteSQLValue(sProductID) + "'";
					if(sPartSheetID != "")
					{
						strBalQuantity += " and OutSheetDetail.PartID = '" + QuoteSQLValue(sPartSheetID) + "'";
					}
					if(Sys.Version.DBVerName.ToLower() == "medicine")
					{
						strBalQuantity += " and OutSheetDetail.BatNo = '" + QuoteSQLValue(sBatNo) + "'";
					}
					Object objUsedValue = DAP.GetFieldValue(Sys.User.HostName,strBalQuantity);
					// A null result means no matching original line was found, so the return is
					// refused.
					if(objUsedValue == null)return false;//为退货单都是负数只需要判断 退货大于原订单数量 即可
					used = Convert.ToDecimal(objUsedValue);
					// For example, if the original line sold 3 and the return asks for 4, then 4 >
					// 3, so a message is shown and false is returned.
					if(dQuantity > used)
					{
						MessageBox.Show("商品编号为：" + sProductID + "的退货数量大于在原单据: " + sOutSheetID 
							+ "中的数量: " + Sys.SysOption.GetFormatValue("Quantity",used), "提示",
							MessageBoxButtons.OK, MessageBoxIcon.Information);

						return false;
					}

				}
				else
				{
					// Prescription sheets skip every stock check.
					if(bIsRecipeSheet)
						return true;

					if(Sys.Version.DBVerName.ToLower() == "medicine")
					{
						// The quantity already issued is the sum over unaccounted POS sheets for
						// this storehouse and product. Red sheets count as negative, so sales of 5
						// and 2 with a return of 1 give 6.
						strUsedQuantity = "SELECT SUM(OutSheetDetail.Quantity * CASE OutSheet.IsRed WHEN 1 THEN - 1 ELSE 1 END) AS Expr1 " +
							"FROM OutSheetDetail INNER JOIN " +
							"OutSheet ON OutSheetDetail.SheetID = OutSheet.SheetID  " +
							"WHERE (OutSheet.IsAcc = 0) AND (OutSheet.IsPos = 1) AND (OutSheetDetail.StorehouseID  = '" + QuoteSQLValue(sStorehouseID) + "') " +
							"AND (OutSheetDetail.ProductID = '" + QuoteSQLValue(sProductID) + "') AND (OutSheetDetail.BatNo = '" + QuoteSQLValue(sBatNo) + "')";

						// In the medicine version, the balance comes from the per-batch balance
						// table and must match the batch as well.
						strBalQuantity = "SELECT BalQuantity from StorehouseBatNoBalance " +
							" WHERE StorehouseID  = '" + QuoteSQLValue(sStorehouseID) + "' AND ProductID = '" + QuoteSQLValue(sProductID)  + "' AND BatNo = '" + QuoteSQLValue(sBatNo) + "'";
					}
					else
					{
						strUsedQuantity = "SELECT SUM(OutSheetDetail.Quantity * CASE OutSheet.IsRed WHEN 1 THEN - 1 ELSE 1 END) AS Expr1 " +
							"FROM OutSheetDetail INNER JOIN " +
							"OutSheet ON OutSheetDetail.SheetID = OutSheet.SheetID  " +
							"WHERE (OutSheet.IsAcc = 0) AND (OutSheet.IsPos = 1) AND (OutSheetDetail.StorehouseID  = '" + QuoteSQLValue(sStorehouseID) + "') " +
							"AND (OutSheetDetail.ProductID = '" + QuoteSQLValue(sProductID) + "')";
						strBalQuantity = "SELECT BalQuantity from StorehouseBalance " +
							" WHERE StorehouseID  = '" + QuoteSQLValue(sStorehouseID) + "' AND ProductID = '" + QuoteSQLValue(sProductID)  + "' ";
					}
					// When a detail ID is given, that line is excluded, so re-checking an existing
					// line does not count its own quantity twice.
					if(sSheetDetailID != "")
						strUsedQuantity += " and OutSheetDetail.SheetDetailID != '" + QuoteSQLValue(sSheetDetailID) + "'";
					
					Object objUsedQuantity = DAP.GetFieldValue(Sys.User.HostName,strUsedQuantity);
					Object objBalQuantity = DAP.GetFieldValue(Sys.User.HostName,strBalQuantity);  
					Object objStorehouseName = DAP.GetFieldValue(Sys.User.HostName,"Select Name From Storehouse Where StorehouseID = '" + QuoteSQLValue(sStorehouseID) + "'"); 
				
					// If there is no balance value for this storehouse and product, the result is
					// false with no message.
					if(objBalQuantity == System.DBNull.Value)return false;
					// An empty SUM comes back as DBNull, which means nothing is issued yet, so it
					// is treated as 0.
					if(objUsedQuantity == System.DBNull.Value)objUsedQuantity = 0;
					used = Convert.ToDecimal(objUsedQuantity);

					dLeft = Convert.ToDecimal(objBalQuantity) - used;

					if(bIsRed)
						dNeeded = used - dQuantity;
					else
						dNeeded = used + dQuantity;
					// Check: balance >= used + requested. For example, with a balance of 10 and 9
					// used, adding 1 needs 10, which passes. With 10 already used, it needs 11, so
					// the message shows a remaining amount of 0.
					if(Convert.ToDecimal(objBalQuantity) >= dNeeded)
						return true;
					else
					{
						Object objDBStorehouse = DAP.GetFieldValue(Sys.User.HostName,"select Name from Storehouse where StorehouseID = '" + QuoteSQLValue(sStorehouseID) + "'");
						string sStorehouse = "";
						if(objDBStorehouse != null)
							sStorehouse = objDBStorehouse.ToString();
						string sMsg = "";
						if(Sys.Version.DBVerName.ToLower() == "medicine")
						{
							// The message reports the stock balance, the quantity already issued
							// and the remainder (balance minus issued), each formatted with the
							// "Quantity" format.
							sMsg = "在" + sStorehouse + "中， 编号为：" + sProductID + "批号为：" + sBatNo + "的药品，库存数量为：" + Sys.SysOption.GetFormatValue("Quantity",Convert.ToDecimal(objBalQuantity)) + "  已开票数量为：" + Sys.SysOption.GetFormatValue("Quantity",used) + "  剩余数量为：" + Sys.SysOption.GetFormatValue("Quantity",dLeft);
						}
						else
						{
							sMsg = "在" + sStorehouse + "中， 编号为：" + sProductID + "的商品，库存数量为：" + Sys.SysOption.GetFormatValue("Quantity",Convert.ToDecimal(objBalQuantity)) + "  已开票数量为：" + Sys.SysOption.GetFormatValue("Quantity",used) + "  剩余数量为：" + Sys.SysOption.GetFormatValue("Quantity",dLeft);
						}
						MessageBox.Show(sMsg,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
						return false;
					}
				}
			}
			catch(Exception exc)
			{
				MessageBox.Show("临时数量错误:" + exc.Message, "提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Applies the customer in the current row of TDBGridC to the sheet, in both the DataSet
		/// and the OutSheet table.
		/// </summary>
		public void OperateSelectCustomer()
		{
			if(bPrintOrAcc)
				return;

			try
			{
				if(DataSet.Tables[MainTableName].Rows.Count > 0 && DataSet.Tables[MainTableName].Columns.Contains("IsAcc") && (bool)DataSet.Tables[MainTableName].Rows[0]["IsAcc"])
				{
					return;
				}

				if(GetGridState() != States.SelectCustomer)
					return;
				ChangeGridState(States.SaleList.ToString());
			
				if(!GetAllowOperate())return;

				if(DataSet.Tables["Customer"].Rows.Count > 0)
				{
					// A DBNull customer ID in the chosen row leaves the sheet unchanged, but the
					// code box is still cleared.
					if(TDBGridC.Columns["CustomerID"].CellValue(TDBGridC.Row).GetType() != typeof(System.DBNull))
					{
						// IsAcc() is checked again just before writing. Its message reports that
						// the sheet was accounted by another user in the meantime.
						if(IsAcc())
						{
							MessageBox.Show("该单据已经被别人入账，不能改变客户","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
							return;
						}
						// The in-memory main row is set first, and its values are then used to
						// build the UPDATE for the same SheetID.
						DataSet.Tables[MainTableName].Rows[0]["CustomerID"] = TDBGridC.Columns["CustomerID"].CellValue(TDBGridC.Row).ToString();
						string strSQL = "Update OutSheet Set CustomerID = '" + QuoteSQLValue(DataSet.Tables[MainTableName].Rows[0]["CustomerID"].ToString()) + "' Where SheetID = '" + QuoteSQLValue(DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString()) + "'";
						DAP.ExecuteSQL(Sys.User.HostName,strSQL);
						// The database was already updated directly, so AcceptChanges marks the
						// main row as unchanged.
						DataSet.Tables[MainTableName].AcceptChanges();
					}
				}
				Application.DoEvents();
				tBProductCode.Text = "";
				tBProductCode.Refresh();
			}
			catch(Exception exc)
			{
				MessageBox.Show(exc.Message, "提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Same flow as OperateSelectCustomer, applied to LeaguerID from TDBGridL.
		/// </summary>
		public void OperateSelectLeaguer()
		{
			if(bPrintOrAcc)
				return;

			try
			{
				if(DataSet.Tables[MainTableName].Rows.Count > 0 && DataSet.Tables[MainTableName].Columns.Contains("IsAcc") && (bool)DataSet.Tables[MainTableName].Rows[0]["IsAcc"])
				{
					return;
				}

				if(GetGridState() != States.SelectLeaguer)
					return;
				ChangeGridState(States.SaleList.ToString());
			
				if(!GetAllowOperate())return;

				if(DataSet.Tables["Leaguer"].Rows.Count > 0)
				{
					if(TDBGridL.Columns["LeaguerID"].CellValue(TDBGridL.Row).GetType() != typeof(System.DBNull))
					{
						if(IsAcc())
						{
							MessageBox.Show("该单据已经被别人入账，不能改变会员","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
							return;
						}
						DataSet.Tables[MainTableName].Rows[0]["LeaguerID"] = TDBGridL.Columns["LeaguerID"].CellValue(TDBGridL.Row).ToString();
						string strSQL = "Update OutSheet Set LeaguerID = '" + QuoteSQLValue(DataSet.Tables[MainTableName].Rows[0]["LeaguerID"].ToString()) + "' Where SheetID = '" + QuoteSQLValue(DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString()) + "'";
						DAP.ExecuteSQL(Sys.User.HostName,strSQL);
						DataSet.Tables[MainTableName].AcceptChanges();
					}
				}
				Application.DoEvents();
				tBProductCode.Text = "";
				tBProductCode.Refresh();
			}
			catch(Exception exc)
			{
				MessageBox.Show(exc.Message, "提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Same flow as OperateSelectCustomer, applied to EmployeeID from TDBGridE. There is no
		/// second IsAcc() check here.
		/// </summary>
		public void OperateSelectEmployee()
		{
			if(bPrintOrAcc)
				return;

			try
			{
				if(DataSet.Tables[MainTableName].Rows.Count > 0 && DataSet.Tables[MainTableName].Columns.Contains("IsAcc") && (bool)DataSet.Tables[MainTableName].Rows[0]["IsAcc"])
				{
					return;
				}

				if(GetGridState() != States.SelectEmployee)
					return;
				ChangeGridState(States.SaleList.ToString());
			
				if(!GetAllowOperate())return;

				// If the Employee table or either EmployeeID column is missing, the method returns
				// quietly after the grid has already switched back.
				if(!DataSet.Tables.Contains("Employee"))return;
				if(!DataSet.Tables[MainTableName].Columns.Contains("EmployeeID"))return;
				if(!DataSet.Tables["Employee"].Columns.Contains("EmployeeID"))return;
				if(DataSet.Tables["Employee"].Rows.Count > 0)
				{
					if(TDBGridE.Columns["EmployeeID"].CellValue(TDBGridE.Row).GetType() != typeof(System.DBNull))
					{
						DataSet.Tables[MainTableName].Rows[0]["EmployeeID"] = TDBGridE.Columns["EmployeeID"].CellValue(TDBGridE.Row).ToString();
						string strSQL = "Update OutSheet Set EmployeeID = '" + QuoteSQLValue(DataSet.Tables[MainTableName].Rows[0]["EmployeeID"].ToString()) + "' Where SheetID = '" + QuoteSQLValue(DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString()) + "'";
						DAP.ExecuteSQL(Sys.User.HostName,strSQL);
						DataSet.Tables[MainTableName].AcceptChanges();
					}
				}
				Application.DoEvents();
				tBProductCode.Text = "";
				tBProductCode.Refresh();
			}
			catch(Exception exc)
			{
				MessageBox.Show(exc.Message, "提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Copies the first RecipeSheet row onto the current detail line, but only when that line
		/// is marked IsRecipe.
		/// </summary>
		public void OperateSelectRecipe()
		{
			if(DataSet.Tables[MainTableName].Rows.Count > 0 && DataSet.Tables[MainTableName].Columns.Contains("IsAcc") && (bool)DataSet.Tables[MainTableName].Rows[0]["IsAcc"])
			{
				return;
			}

			if(GetGridState() != States.SelectRecipeSheet)
				return;
			ChangeGridState(States.SaleList.ToString());
			
			if(!GetAllowOperate())return;

			try
			{
				if(DataSet.Tables["RecipeSheet"].Rows.Count > 0)
				{
					if(DataSet.Tables["RecipeSheet"].Rows[0]["SheetID"].GetType() != typeof(System.DBNull))
					{
						// The IsRecipe value may be null or DBNull. Both count as non-prescription
						// and show the error message.
						Object objIsRecipe = DataSet.Tables[strChildTableName].Rows[tdb.Row]["IsRecipe"];
						if(objIsRecipe != null && objIsRecipe != System.DBNull.Value && (bool)objIsRecipe)
						{
							DataSet.Tables[strChildTableName].Rows[tdb.Row]["RecipeSheetID"] = DataSet.Tables["RecipeSheet"].Rows[0]["SheetID"];
							DataSet.Tables[strChildTableName].Rows[tdb.Row]["RefPrice"] = DataSet.Tables["RecipeSheet"].Rows[0]["Price"];
							// The open quantity is Quantity minus PayQuantity, for example 5 - 2 =
							// 3, and it fills both StorehouseNum and Quantity. The decimal casts
							// throw if either field is DBNull, and the catch below reports that.
							DataSet.Tables[strChildTableName].Rows[tdb.Row]["StorehouseNum"] = (decimal)DataSet.Tables["RecipeSheet"].Rows[0]["Quantity"] - (decimal)DataSet.Tables["RecipeSheet"].Rows[0]["PayQuantity"];
							DataSet.Tables[strChildTableName].Rows[tdb.Row]["Quantity"] = (decimal)DataSet.Tables["RecipeSheet"].Rows[0]["Quantity"] - (decimal)DataSet.Tables["RecipeSheet"].Rows[0]["PayQuantity"];
						}
						else
						{
							MessageBox.Show("选择处方单错误: 当前选择的药品为非处方药", "提示", MessageBoxButtons.OK,MessageBoxIcon.Information);
						}
					}
				}
			}
			catch(Exception exc)
			{
				MessageBox.Show("选择处方单错误: " + exc.Message, "提示", MessageBoxButtons.OK,MessageBoxIcon.Information);
			}

			// Runs after the try/catch, so the code box is cleared whether the copy succeeded or
			// failed.
			Application.DoEvents();
			tBProductCode.Text = "";
			tBProductCode.Refresh();
		}

		/// <summary>
		/// Handles a code typed or scanned into tBProductCode while the grid shows the sale list.
		/// </summary>
		public void OperateSale()
		{
			if(bPrintOrAcc)
				return;

			//如果code为空
			if(Sys.Version.DBVerName.ToLower() == "medicine" && tBProductCode.Text == "")
				tBProductCode.Text = "*";

			if(tBProductCode.Text == "")
				return;

			if(GetGridState() != States.SaleList)
				return;
			if(!GetAllowOperate())return;

			// These flags are read from Rows[0], which must exist. A prescription sheet refuses
			// new lines, and an accounted sheet only allows returns.
			if(DataSet.Tables[MainTableName].Columns.Contains("IsRecipe") && Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsRecipe"]))
			{
				MessageBox.Show("处方药销售单不允许增加新的药品销售明细", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				tBProductCode.Text = "";
				return;
			}

			if(DataSet.Tables[MainTableName].Columns.Contains("IsAcc") && (bool)DataSet.Tables[MainTableName].Rows[0]["IsAcc"])
			{
				MessageBox.Show("该单据是已入账的单据,只能用于退货操作","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
				Application.DoEvents();
				tBProductCode.Text = "";
				tBProductCode.Refresh();
				return ;
			}        

			// After the refresh, the number of rows in the first split of TDBGridSelectProduct
			// decides the outcome: zero shows "not found", one is added at once, and more than one
			// opens product selection.
			RefreshDataView(TableProduct);
				
			if(TDBGridSelectProduct.Splits[0].Rows.Count < 1)
			{
				MessageBox.Show("编码为: " + tBProductCode.Text.Trim() + " 的商品不存在","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
				Application.DoEvents();
				tBProductCode.Text = "";
				tBProductCode.Refresh();
			}
			else if(TDBGridSelectProduct.Splits[0].Rows.Count == 1)
			{
				if(GetPOSOptionBool("SelectPrice",false))
				{
					SelectPrice frm = new SelectPrice(this);
					frm.ShowDialog();
					frm.Dispose();
				}

				string sProductID = Convert.ToString(TDBGridSelectProduct.Columns["ProductID"].CellValue(TDBGridSelectProduct.Row));
				string sStorehouseID = Convert.ToString(TDBGridSelectProduct.Columns["StorehouseID"].CellValue(TDBGridSelectProduct.Row));
				// Prescription sheets add the line without GetTempQuantity, in the same way that
				// GetTempQuantity itself returns true for them.
				if(!bIsRecipeSheet)
				{
					bool bIsRed = Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsRed"]);			
					string sBatNo;
					if(Sys.Version.DBVerName.ToLower() == "medicine")
					{
						sBatNo = Convert.ToString(TDBGridSelectProduct.Columns["BatNo"].CellValue(TDBGridSelectProduct.Row));
					}
					else
					{
						sBatNo = "";
					}
				
					if(GetTempQuantity(sProductID, sBatNo, sStorehouseID, 1, "", bIsRed))
					    NewOutSheetDetail(TDBGridSelectProduct);		
				}
				else
				{
					NewOutSheetDetail(TDBGridSelectProduct);
				}

				// Repaints the sale grid so the added line shows before the code box is cleared.
				tdb.Refresh();
				Application.DoEvents();
				tBProductCode.Text = "";
				tBProductCode.Refresh();
			}
			else
			{
				// With several matches, no line is added here. The user picks one in the selection
				// grid, and OperateSelectProduct completes the sale.
				ChangeGridState(States.SelectProduct.ToString());
			}
		}

		/// <summary>
		/// KeyPress handler. Marking the event handled stops the characters ' " : \ ; [ ] from
		/// being entered into the control it is attached to.
		/// </summary>
		public void KillSpecialChar(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{			
			if(e.KeyChar == '\'' || e.KeyChar == '"' || e.KeyChar == ':' 
				|| e.KeyChar == '\\' || e.KeyChar == ';' || e.KeyChar == '[' || e.KeyChar == ']')
				e.Handled = true;
		}
		
	}
}
