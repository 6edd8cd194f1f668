/*
 * Loads an existing POS sale sheet, and its detail rows, into the form by the number typed into
 * tBProductCode. The sheet is reopened when bIsBack is false, or taken as the source of a return
 * when bIsBack is true. A chain of guards runs first: the print/accounting flag, the grid state,
 * the table definitions, empty working tables, operator ownership, posting state and part number,
 * and the online flag. Each guard shows a message and returns false. On success both tables are
 * cleared, Business.Sys.Sheet.SheetID is set and both are requeried. Key columns are then
 * reassigned so their edit handlers fire, and the page counters are set.
 */
using System;
using System.Data;
using System.Windows.Forms;
using XmlForm.XForm;
using XmlForm.XSheet;
using XmlForm.XReport;
using Business.Sys;

namespace Business.BusinessPOS
{
	public partial class POS : XmlForm.XSheet.XSheet
	{
		#region Public Methods
		/// <summary>
		/// Doubles every single quote so the value can sit inside a '...' SQL literal, for example
		/// O'Brien becomes O''Brien. A null value passes through as null.
		/// </summary>
		private static string SqlText(string sValue)
		{
			return sValue == null ? null : sValue.Replace("'", "''");
		}

		public bool SelectOutSheet(bool bIsBack)
		{
			// bPrintOrAcc is reset to false only at the successful end of this method.
			if(bPrintOrAcc)return false;

			// These two fields are assigned before any guard, so they keep these values even when
			// a later check returns false.
			sInputSheetID = tBProductCode.Text;
			bReturnOutSheet = true;

			//限定POS的销售列表状态下才能调用提取销售单
			if (GetGridState() != States.SaleList)
			{
				MessageBox.Show("请在商品销售列表状态下进行销售单选择操作", "提示", MessageBoxButtons.OK,MessageBoxIcon.Information);
				return false;
			}

			// 选择对应的 DataSet 并赋值
			if(base.MainTableName == null)
			{
				MessageBox.Show("当前单据不包含主表定义", "提示", MessageBoxButtons.OK,MessageBoxIcon.Information);
				return false;
			}
			// Rows already in the main table count as unsaved work, because extracting would clear
			// them further down.
			if(base.DataSet.Tables.Contains(base.MainTableName) && base.DataSet.Tables[base.MainTableName].Rows.Count > 0)
			{
				MessageBox.Show("当前单据包含没有处理的数据,请在保存或删除数据后提取单据", "提示", MessageBoxButtons.OK,MessageBoxIcon.Information);
				return false;
			}
			if(!base.DataSet.Tables.Contains(base.MainTableName) || !base.DataSet.Tables.Contains(this.strChildTableName))
			{
				MessageBox.Show("当前数据结构结构定义中不包含销售单定义", "提示", MessageBoxButtons.OK,MessageBoxIcon.Information);
				return false;
			}

			//得到销售单号及分单号
			string sSheetID = GetPartSheetID(tBProductCode.Text,1);
			// Part 1 of the input is the sheet number and part 2 is the part number. The code
			// treats "" as no part given.
			string sPartID = GetPartSheetID(tBProductCode.Text,2);
			if(sSheetID == "" || sSheetID == null)
			{
				MessageBox.Show("请输入正确的销售单单号", "提示", MessageBoxButtons.OK,MessageBoxIcon.Information);
				return false;
			}

			//如果输入的单据不是自己所开出的则无权提取该单据
			if(!bIsBack)
			{
				// Only for a reopen: a sheet issued by another operator is refused. A null or
				// DBNull Operator passes.
				string strCmdStr= "Select Operator From OutSheet Where SheetID = '" + SqlText(sSheetID) + "'";
				object objValue=DAP.GetFieldValue(User.HostName,strCmdStr);
				if (objValue!=null && objValue != System.DBNull.Value && User.Name!=objValue.ToString())
				{
					MessageBox.Show("[" + sSheetID + "]号单据是操作员[" + objValue.ToString() + "]开出的，您无权操作", "提示", MessageBoxButtons.OK,MessageBoxIcon.Information);
					return false;
				}
			}

			//****************************************************************************
			//如果提取的是未记账的单据，需去掉分单据号，否则将无法提取该单据
			//如果提取的是分单据，需判断该分单据是否存在，如果不存在将无法提取该单据
			//****************************************************************************

			if(!bIsBack)
			{
				// IsAcc decides part handling. An unposted sheet must be given without a part. A
				// posted sheet with a part needs 1 <= part <= the highest PartID. For example,
				// with a highest PartID of 3, an input of 4 or 0 is rejected and 2 is accepted. No
				// IsAcc value means the sheet does not exist.
				string strCmdStr= "Select IsAcc From OutSheet Where SheetID = '" + SqlText(sSheetID) + "'";
				object objValue=DAP.GetFieldValue(User.HostName,strCmdStr);
				if (objValue!=null && objValue != System.DBNull.Value)
				{
					if(!Convert.ToBoolean(objValue))
					{
						//直接传入分单据号会提取不了
						if(sPartID != "")
						{
							MessageBox.Show("[" + sSheetID + "]号单据没入账，请去掉分单据号", "提示", MessageBoxButtons.OK,MessageBoxIcon.Information);
							return false;
						}
					}
					else
					{
						if(sPartID != "")
						{
							// PartID is converted to int in SQL so the ordering is numeric: 10
							// sorts above 9, not below it as text would.
							strCmdStr= "Select Top 1 Convert(int, PartID) As intPartID from OutSheetDetail Where SheetID = '" + SqlText(sSheetID) + "' Order by intPartID DESC ";
							objValue=DAP.GetFieldValue(User.HostName,strCmdStr);
							
							if(objValue != null && objValue != System.DBNull.Value)
							{
								int iMaxPartID = Convert.ToInt32(objValue);
								// Convert.ToInt32 throws FormatException for a non-numeric part.
								// This code is outside the try below, so that exception reaches
								// the caller.
								int iInputPartID = Convert.ToInt32(sPartID);
								if(iInputPartID > iMaxPartID || iInputPartID <= 0)
								{
									MessageBox.Show("[" + sSheetID + "]号单据的最大分单据号为:" + objValue.ToString() + ", 请重新输入分单据号", "提示", MessageBoxButtons.OK,MessageBoxIcon.Information);
									return false;
								}
							}
							else
							{
								MessageBox.Show("[" + sSheetID + "]号单据没有分单号，请去掉分单据号", "提示", MessageBoxButtons.OK,MessageBoxIcon.Information);
								return false;
							}
						}
					}
				}
				else
				{
					MessageBox.Show("[" + sSheetID + "]号单据不存在, 请重新输入单号", "提示", MessageBoxButtons.OK,MessageBoxIcon.Information);
					return false;
				}
			}

            /**************************************************************/
            //验证:判断当前是在线还是离线状态,
            //如果是在线则继续，如果是离线则给出提示信息
            /**************************************************************/
            if (!bUserRenewal)
            {
                // bUserRenewal false is treated as offline. This check runs only after all the
                // database lookups above.
                MessageBox.Show("网络状态为 --断开-- ,无法提取销售单数据", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            /**************************************************************/

			try
			{
				if(bIsBack)
				{
					// A return source must be a posted POS sheet that is not red. This count uses
					// GetDBFieldValue with User.DataBaseName, unlike the lookups above.
					string sCondition = " And OutSheet.IsPos = 1 And OutSheet.IsAcc = 1 And OutSheet.IsRed = 0";

					string sCommand	   = "Select Count(*) From OutSheetDetail inner join  OutSheet on OutSheetDetail.SheetID = OutSheet.SheetID Where OutSheetDetail.SheetID = '" + SqlText(sSheetID) + "'" + sCondition;

					if(sPartID != "")
						sCommand = sCommand + " and OutSheetDetail.PartID = '" + SqlText(sPartID) + "'";
					object objValue = DAP.GetDBFieldValue(User.DataBaseName,sCommand);
					if(Convert.ToInt32(objValue) == 0)
					{
						MessageBox.Show("[" + tBProductCode.Text.Trim() + "]号单据不存在, 请重新输入单号", "提示", MessageBoxButtons.OK,MessageBoxIcon.Information);
						return false;
					}

					//退货时限制重复退
					if(Business.Sys.Version.DBVerName.ToLower() == "medicine")
					{
						// A return is refused when any posted detail row already records the typed
						// number as its OutSheetID.
						objValue=DAP.GetDBFieldValue(User.DataBaseName,"Select Count(*) From OutSheetDetail LEFT JOIN OutSheet ON OutSheetDetail.SheetID = OutSheet.SheetID where OutSheetDetail.OutSheetID = '" + SqlText(tBProductCode.Text.Trim()) + " ' And OutSheet.IsAcc = 1");
						if(Convert.ToInt32(objValue) > 0)
						{
							MessageBox.Show("[" + tBProductCode.Text.Trim() + "]号单据已退过，请重新输入单号", "提示", MessageBoxButtons.OK,MessageBoxIcon.Information);
							return false;
						}
					}
					else
					{
						objValue=DAP.GetDBFieldValue(User.DataBaseName,"Select Count(*) From OutSheetDetail LEFT JOIN OutSheet ON OutSheetDetail.SheetID = OutSheet.SheetID where OutSheetDetail.OutSheetID = '" + SqlText(tBProductCode.Text.Trim()) + " ' And OutSheet.IsAcc = 1");
						if(Convert.ToInt32(objValue) > 0)
						{
							MessageBox.Show("[" + tBProductCode.Text.Trim() + "]号单据已退过，请重新输入单号", "提示", MessageBoxButtons.OK,MessageBoxIcon.Information);
							return false;
						}
					}
					// Holds the sheet-part form of the return source, for example sheet 201 with
					// part 2 gives "201-2".
					sTempSheetIDReturn = sSheetID;
					if(sPartID != "")
						sTempSheetIDReturn += "-" + sPartID;
				}
				// 清空主表和子表
				DataSet.Tables[strChildTableName].Clear();
				// Business.Sys.Sheet.SheetID is assigned only after both tables are emptied and
				// before the two Requery calls. Any query depending on it therefore sees the new
				// number.
				DataSet.Tables[MainTableName].Clear();
				
				//重新填充主表和子表的数据
				//转入商品明细 ，入库明细层次与主单据的相同
				//订单特殊性为201 抬头单据无分单号，入库明细有分单号201--1 201--2
				Business.Sys.Sheet.SheetID = sSheetID;
				Requery(MainTableName);
				Requery(strChildTableName);

				//确定行的状态,重新触发控件的PositionChanged事件
                // 确定主表中的数据项目
				if(DataSet.Tables[MainTableName].Rows.Count > 0)
				{	
					#region 提取主单据时，触发Edit事件，来更新一些特殊的信息
					// Each column is assigned its own value inside BeginEdit/EndEdit. DataTable
					// raises its column-change events on any assignment, so handlers run for the
					// loaded values.
					DataSet.Tables[MainTableName].Rows[0].BeginEdit();
					//仓库
					if(DataSet.Tables[MainTableName].Columns.Contains("StorehouseID"))
						DataSet.Tables[MainTableName].Rows[0]["StorehouseID"] =DataSet.Tables[MainTableName].Rows[0]["StorehouseID"];
					//客户
					if(DataSet.Tables[MainTableName].Columns.Contains("CustomerID"))
						DataSet.Tables[MainTableName].Rows[0]["CustomerID"] =DataSet.Tables[MainTableName].Rows[0]["CustomerID"];
					//会员
					if(DataSet.Tables[MainTableName].Columns.Contains("LeaguerID"))
						DataSet.Tables[MainTableName].Rows[0]["LeaguerID"] =DataSet.Tables[MainTableName].Rows[0]["LeaguerID"];
					//营业员
					if(DataSet.Tables[MainTableName].Columns.Contains("EmployeeID"))
						DataSet.Tables[MainTableName].Rows[0]["EmployeeID"] =DataSet.Tables[MainTableName].Rows[0]["EmployeeID"];

					DataSet.Tables[MainTableName].Rows[0].EndEdit();
                    #endregion
                    #region 提取明细，主要触发IsDiscount事件
					// Same self-assignment for IsDiscount on every child row. The column check is
					// repeated for each row.
					foreach(DataRow dr in DataSet.Tables[strChildTableName].Rows)
					{
						if(DataSet.Tables[strChildTableName].Columns.Contains("IsDiscount"))
						{
							
							dr.BeginEdit();
							dr["IsDiscount"]	=	dr["IsDiscount"];
							dr.EndEdit();
						}
					}
					#endregion
					//获得当前页码和总页码
					if(!bIsBack)
					{
						// Page counters default to 1 of 1. The total becomes the highest PartID
						// and the current page becomes the typed part. For example, with parts
						// 1..3 and an input of 2, the page is 2 of 3 and SumPTAmount runs. An
						// input of 3 skips it.
						iTotalPageCurrent = 1;
						iTotalPageCount = 1;
						string strCmdStr= "Select Top 1 Convert(int, PartID) As intPartID from OutSheetDetail Where SheetID = '" + SqlText(sSheetID) + "' Order by intPartID DESC ";
						object objValue=DAP.GetFieldValue(User.HostName,strCmdStr);
						if(objValue!=null)
						{
							String strTempPartID=objValue.ToString().Trim();
                            // DBNull.ToString() is "", so a sheet without PartID values keeps a
                            // total of 1.
                            if (strTempPartID != "") iTotalPageCount = Convert.ToInt32(objValue);
						}

						if(sPartID != "")
						{
							iTotalPageCurrent = Convert.ToInt32(sPartID);
							if(iTotalPageCount != iTotalPageCurrent)
							{
								SumPTAmount();
							}
						}
                    }
                    // 记录当前行索引
					tdb.Row = tdb.Splits[0].Rows.Count - 1;
					// The grid row has just been moved to the last row of the first split.
					// bNewSheet false marks the loaded sheet as existing.
					bNewSheet = false;
				}
				else
				{
					MessageBox.Show("[" + tBProductCode.Text.Trim() + "] 号单据不存在, 请重新输入单号", "提示", MessageBoxButtons.OK,MessageBoxIcon.Information);
					// No main row came back, so the partially loaded data is cleared.
					ClearRecords();
					return false;
				}

			}

			//Update view.  Handle exceptions.
			catch (Exception ex)  
			{
				MessageBox.Show("获取单据 " + sSheetID + " 错误: " + ex.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information );
				// Any failure while loading leaves the tables cleared rather than half filled.
				ClearRecords();
				return false;
			}

			bPrintOrAcc = false;
			// The event is fired after all rows are settled. The input box is then emptied, and
			// DoEvents lets pending UI messages run before true is returned.
			this.PositionChanged();
			tBProductCode.Text = "";
			tBProductCode.Refresh();
			Application.DoEvents();
			return true;
		}
		#endregion
	}
}
