/*
 * Handles the cashier's sheet operations on the POS form. These are turning an accounted sale into
 * a new return sheet, saving and printing a sale, reprinting an accounted sheet, and the
 * recipe-pricing workflow that creates, loads, recalculates and saves recipe sheets. The methods
 * share the form's DataSet through MainTableName and strChildTableName, and treat row 0 of the
 * main table as the current sheet. While a save or reprint is running, bPrintOrAcc is set, so a
 * return, a reprint or a row deletion started meanwhile returns at once. The recipe steps that
 * reach the database check bUserRenewal first. tBProductCode carries the sheet number the user
 * typed.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using C1.Win.C1TrueDBGrid;

using XmlForm;
using XmlForm.XForm;
using XmlForm.XReport;
using XmlForm.DataAccessProxy;

using Business.Sys;
using User = Business.Sys.User;

namespace Business.BusinessPOS
{
	public partial class POS : XmlForm.XSheet.XSheet
	{
		#region 前台销售退货

		/// <summary>
		/// 前台销售退货
		/// </summary>
		public void OperateReturnOutSheet()
		{
			// Returns at once while a save or print holds bPrintOrAcc, so a return cannot be built
			// from a sheet that is being written or printed.
			if (bPrintOrAcc) return;				//在结算或打印过程中
			try
			{
				// The box text is read before SelectOutSheet runs, so it still holds what the user
				// typed. It becomes OutSheetID on the new main row and on every new detail row.
				string sOutSheetID = tBProductCode.Text.Trim();
				if (!SelectOutSheet(true)) return;							//使用该功能选择入账退货单据
				// Set as soon as a sheet is selected, before the checks below can reject it.
				bReturnOutSheet=true;
				// Only an accounted sale (IsAcc true) that is not itself a return (IsRed false)
				// can be returned. Each rejection clears the loaded records.
				if(!Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsAcc"]))
				{
					MessageBox.Show("当前单据是未入账单据,无法进行退货操作,请选择已入账单据","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					ClearRecords();return;
				}
			
				if (Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsRed"]))
				{
					MessageBox.Show("当前单据已是退货单据,无法进行退货操作,请选择单据","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					ClearRecords();return;
				}

				// Cancelling the confirmation also discards the loaded sheet.
				if( MessageBox.Show("您确定要将当前单据进行退货处理吗","提示",MessageBoxButtons.OKCancel,MessageBoxIcon.Information) != DialogResult.OK )
				{
					ClearRecords();return;
				}

				//处理退货数据
				if (DataSet.Tables[strChildTableName].Rows.Count == 0)
				{
					// With no detail lines there is nothing to reverse, so the records are cleared
					// before the message is shown.
					ClearRecords();
					MessageBox.Show("单据号格式不正确，请正确的输入单据号","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return;
				}
				
				//取临时变量
				DataTable dtDetail = DataSet.Tables[strChildTableName].Copy();
				// Copies are taken because the live tables are cleared next, and New then fills
				// the main table with a fresh row that holds the new sheet number.
				DataTable dtMain = DataSet.Tables[MainTableName].Copy();

				//清空单据数据
				DataSet.Tables[strChildTableName].Clear();
				DataSet.Tables[MainTableName].Clear();
			
				//获取新单据ID
				New("SheetID");
				// The new number is read from row 0 of the live main table after New has run.
				string sSheetID = DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString();
				
				//修改single主表数据
				dtMain.Rows[0].BeginEdit();
				// The copy keeps the original amounts, customer and other columns. Only the
				// number, date, operator, machine and link are rewritten, together with IsAcc 0
				// (the return is saved unaccounted) and IsRed true (it is marked as a return).
				dtMain.Rows[0]["SheetID"] = sSheetID;
				dtMain.Rows[0]["SheetDate"] = User.DDate;
				dtMain.Rows[0]["Operator"] = User.Name;
				dtMain.Rows[0]["Computer"] = User.HostName;
				
				dtMain.Rows[0]["OutSheetID"] = sOutSheetID;
				dtMain.Rows[0]["IsAcc"]=0;
				dtMain.Rows[0]["IsRed"]=true;
				dtMain.Rows[0]["Remark"]="前台销售退货 原单号 "+ sTempSheetIDReturn;
				dtMain.Rows[0].EndEdit();
			
				// Copies every column of the live main table from the edited copy into the row New
				// created. PrintCount is then reset, because this sheet has never been printed.
				foreach(DataColumn dc in DataSet.Tables[MainTableName].Columns) DataSet.Tables[MainTableName].Rows[0][dc.ColumnName] = dtMain.Rows[0][dc.ColumnName];
				DataSet.Tables[MainTableName].Rows[0]["PrintCount"] = 0;
				// Each copied line gets the new SheetID and a fresh SheetDetailID, so none of them
				// reuses a key of the original sale's lines.
				foreach(DataRow dr in dtDetail.Rows)
				{
					dr.BeginEdit();
					dr["SheetID"] = sSheetID;
					dr["SheetDetailID"] = Guid.NewGuid();
					dr.EndEdit();
				}

				//加入新单据流水
				for(int i=0; i<dtDetail.Rows.Count; i++ )
				{
					// Lines are added through NewRow so they enter the live table as new rows.
					// Each one carries the typed link and a serial number that DAP issues for
					// OutSheetDetail.
					DataRow drDetail = DataSet.Tables[strChildTableName].NewRow();
					foreach(DataColumn dc in DataSet.Tables[strChildTableName].Columns) drDetail[dc.ColumnName] =dtDetail.Rows[i][dc.ColumnName];
					drDetail["OutSheetID"]=sOutSheetID;
					drDetail["SN"]=DAP.GetSerialNumber(User.HostName,"OutSheetDetail");
					DataSet.Tables[strChildTableName].Rows.Add(drDetail);
				}
				// Assigning each Quantity its own value raises the table's column-change events
				// once per line, so any handlers on those events run for the copied lines before
				// the totals are summed.
				if (DataSet.Tables[strChildTableName].Columns.Contains("Quantity"))
				{
					foreach(DataRow dr in DataSet.Tables[strChildTableName].Rows)
					{
						dr.BeginEdit();
						dr["Quantity"]=dr["Quantity"];
						dr.EndEdit();
					}
				}

				// Totals are summed from the new lines, then AddSheet stores the sheet and
				// PositionChanged is called for the current row.
				SumPTAmount();
				AddSheet();

				PositionChanged();
			}
			catch(Exception ex)
			{
				// A failure anywhere above calls DAP's rollback for this host before the error
				// text is shown.
				DAP.RollbackTransaction(User.HostName);
				MessageBox.Show("退货操作错误: " +ex.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
		}
		#endregion

		#region 分页函数

		/// <summary>
		/// 分单选择部分单据
		/// </summary>
		/// <param name="SheetID"></param>
		/// <param name="dPart"> 1、2、3 </param>
		/// <returns></returns>
		public string GetPartSheetID(string SheetID, decimal dPart)
		{
			if( SheetID == null )return "";     //无效的标准ID

			SheetID = SheetID.Trim();           
			if( SheetID == "" )return "";       //无效的标准ID

			// dPart is converted to int and must be 1, 2 or 3. Null, blank or out-of-range input
			// returns an empty string instead of throwing.
			int i = Convert.ToInt32(dPart);
			if( i < 1 || i > 3 ) return "";     //无效的ID部分号

			// The number is split on '-' and the chosen piece is trimmed. For "A10-2-1", part 2
			// gives "2". For "A10-2", part 3 fails the length check and gives "".
			string[] parts = SheetID.Split('-');
			if( i > parts.Length ) return "";      //无效的ID部分号

			return parts[i-1].Trim();    //指定的部分ID
		}
		#endregion

		#region 销售快速处理

		/// <summary>
		/// 销售快速处理
		/// </summary>
		public void OperateSaveSheet()
		{			
			// Switches to the sale-list state before anything else, so the save and the print run
			// from that view.
			if( GetGridState() != States.SaleList )       //销售列表状态
				ChangeGridState(States.SaleList.ToString());

			// DoEvents lets the state change repaint before the checks and dialogs below.
			Application.DoEvents();	
			tBProductCode.Text = "";
		
			//检查
			if (DataSet.Tables[MainTableName].Rows.Count ==0 || DataSet.Tables[strChildTableName].Rows.Count == 0)
			{
				MessageBox.Show("没有销售数据可供处理", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			try
			{	
				// An accounted sheet cannot be saved again. IsRed is read here so the success
				// message can say whether a sale or a return was saved.
				if(Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsAcc"]))
				{
					MessageBox.Show("该单据已经入账,不能再次用于销售操作","提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
				bool bRedSheet = Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsRed"]);

				//实施结算
				if (MessageBox.Show("您确定要保存吗？", "商务之星.NET", MessageBoxButtons.YesNo,MessageBoxIcon.Question) != DialogResult.Yes ) 
					return;

				// From here on, bPrintOrAcc blocks return, reprint and row deletion. Each exit
				// below clears it again: the failed save, the normal end, and the exception path,
				// which then rethrows.
				bPrintOrAcc=true;

				//分页打印
				SumPTAmount();           //计算单据是否超页
				// SheetGroup splits the lines into tickets and leaves iPartID at the ticket count,
				// which becomes the page total; three parts give iTotalPageCount 3.
				SheetGroup("OutSheetDetail"); //对子表纪录进行分张严格处理
				iTotalPageCurrent = 1;
				iTotalPageCount = iPartID;
              
				//保存单据
				if (!Save())
				{
					// A failed save clears the flag and stops, leaving the sheet loaded.
					bPrintOrAcc=false;
					return;
				}
				
                string sState = "销售单";
                if (bRedSheet) sState = "销售退货单";

				// The message reports the saved number, PTAmount to two decimals and the ticket
				// count.
				decimal PTAmount = Convert.ToDecimal(DataSet.Tables[MainTableName].Rows[0]["PTAmount"]);
				MessageBox.Show(sState+": " + DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString() + " 保存成功，金额: "+ PTAmount.ToString("0.00")+ "，共 "+iTotalPageCount.ToString()+" 张单据", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				
				//打印单据
				Print();

				// After printing, the records are cleared, the flag is released and
				// OperateCreateSheet opens the next sale.
				ClearRecords();
				bPrintOrAcc=false;

				OperateCreateSheet("");		//同时创建新的单据

				MessageBox.Show("打印完毕", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				bPrintOrAcc=false;
				throw ex;
			}
		}
		#endregion

		#region 重新打印

		/// <summary>
		/// 重新打印
		/// </summary>
		public void OperatePrintSheet()
		{
			//2. 处理是否重新打印?
			if (bPrintOrAcc) return;					//正在打印处理中禁止操作
			
			// A reprint works only from the sale-list view, and only on a loaded sheet that has
			// lines and is already accounted.
			if ( GetGridState() != States.SaleList )    //条件:必须在销售列表状态下
			{
				MessageBox.Show("请在销售列表状态下打印单据", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			try
			{
				if(DataSet.Tables[MainTableName].Rows.Count == 0 || DataSet.Tables[strChildTableName].Rows.Count == 0)
				{
					MessageBox.Show("没有销售单据可供打印", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
			
				if(!(bool)DataSet.Tables[MainTableName].Rows[0]["IsAcc"])
				{
					MessageBox.Show("没有入账的单据不能打印", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}

                if (MessageBox.Show("是否确定重新打印该单据？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Information) != DialogResult.Yes) 
					return;

				// The flag is set only after confirmation. It is cleared after the catch, so an
				// error does not leave it set.
				bPrintOrAcc=true;

				bool bSheetRed = Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsRed"]);
                string sState = "销售单";
                if (bSheetRed) sState = "销售退货单";

				Application.DoEvents();	
                // If the loaded SheetID equals the typed sInputSheetID (uppercased), the message
                // shows the stored ticket total. Otherwise it names a single ticket as
                // SheetID-PartID of the first line.
                if (DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString() == sInputSheetID.Trim().ToUpper())
                    MessageBox.Show(sState+": " + DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString() + "    共 " + iTotalPageCount.ToString() + " 张单据", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                else
                    MessageBox.Show(sState+": " + DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString() + "-" + DataSet.Tables[strChildTableName].Rows[0]["PartID"] + "    共 1 张单据", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
		
				// SheetGroup runs again so PartID and iPartID are renumbered before Print groups
				// the lines.
				SheetGroup("OutSheetDetail");

				//打印单据
				Print();
				
				ClearRecords();			

				MessageBox.Show("打印完毕", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message,"提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}

			bPrintOrAcc=false;
		}
		#endregion        

		#region 网络断开的情况1 -- 保存单据

		public void OperateSaveRSheet()
		{
			// Clearing and repainting the box removes the old text before any message appears.
			tBProductCode.Text = "";
			tBProductCode.Refresh();

			if(GetGridState() != States.SaleList)   //将销售出货单由其他状态转变为销售列表状态
				ChangeGridState(States.SaleList.ToString());

			if(DataSet.Tables[MainTableName].Rows.Count == 0)
			{
				MessageBox.Show("当前记录中没有可处理的单据，不能执行保存单据操作", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
            
			// Requires the connection flag. With data loaded and the connection up, the current
			// records are discarded and a new recipe sheet is started through OperateCreateRSheet.
			if(!bUserRenewal)
			{
				MessageBox.Show("网络处于断开状态，不能执行保存单据操作", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
            
			ClearRecords();
			OperateCreateRSheet();
		}
		#endregion

		#region 网络断开的情况2 -- 处方药划价专用新建单据

		/// <summary>
		/// 新建单据
		/// </summary>
		public void OperateCreateRSheet()
		{		
			if (GetGridState() != States.SaleList)  //统一工具栏按钮的显示
				ChangeGridState(States.SaleList.ToString());

			// A new recipe sheet needs an empty main table, so loaded data must be saved or
			// cleared first.
			if (DataSet.Tables[MainTableName].Rows.Count > 0)
			{
				MessageBox.Show("当前记录中存在未处理完的单据，不能执行新建单据操作", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
            
			//本地连接,刷新产品数据
			if(bUserRenewal)
			{
				// While connected, the Product table is reloaded. The SQL stored for "Product" in
				// TableProperties is passed through XFormYaccClass.RegexSql with this form, the
				// old rows are cleared and the fresh result is merged in.
				TablePropertyStruct tps;
				tps = (TablePropertyStruct)TableProperties["Product"];
				string sSql = XFormYaccClass.RegexSql(tps.SQL , this);
				XmlForm.DataAccessProxy.DataAccess da = new XmlForm.DataAccessProxy.DataAccess();
				DataSet.Tables["Product"].Clear();
				DataSet.Merge(da.DataSetLoad(User.HostName,"Product",sSql));
			}				
            
			RecipeNewSheet("SheetID");         
		}


		public void RecipeNewSheet(string SheetIdName) 
		{
			// Requires Edit permission on the sheet, a main table and a RecipeSheetDetail table.
			// Both tables are then cleared.
			if( !User.Permission(SheetName,"Edit") ) 
			{
				MessageBox.Show("对不起,您无此权限不能新建", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			if (MainTableName == null) return;
			if (!DataSet.Tables.Contains(MainTableName)) 
			{
				MessageBox.Show("处方药划价单主表 "+MainTableName+" 定义错误,无法新建单据", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			if (!DataSet.Tables.Contains("RecipeSheetDetail")) 
			{
				MessageBox.Show("处方药划价单子表 RecipeSheetDetail 定义错误,无法新建单据", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
            
			DataSet.Tables["RecipeSheetDetail"].Clear();
			DataSet.Tables[MainTableName].Clear();
			
			try 
			{
				// All work below happens only when the form has a binding for the main table;
				// otherwise only the cursor is reset.
				if (BindingContext.Contains(DataSet,MainTableName)) 
				{
					object obj = null;                  
					string tableName;	
					// A new sheet number comes from DAP.GetSheetID for the sheet's table and the
					// user's date, and only while connected. A null number aborts before any row
					// is added.
					if( bUserRenewal )
					{
						tableName = XmlForm.XForm.XForm.GetTableName(SheetName);
						obj = DAP.GetSheetID(User.HostName,tableName,User.Date);
					}
					else 
					{
						MessageBox.Show("新建单据失败: 网络连接已断开", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
						return;
					}

					if (obj == null) 
					{
						MessageBox.Show("新建单据失败：获取新单据号错误", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
						return;
					}
					// NewRow fills in the column defaults. Apart from SheetID and the Remark built
					// from the run ID, the values inserted below are therefore those defaults.
					DataRow dRow = DataSet.Tables[MainTableName].NewRow();
					dRow[SheetIdName]= obj.ToString();
					dRow["Remark"] = "处方药划价--"+User.RunID;
					DataSet.Tables[MainTableName].Rows.Add(dRow);
               
					//插入单据并定位
					string sSheetID = DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString();
					// The fifteen values are read back as text and written to RecipeSheet with one
					// INSERT. Text columns are quoted with single quotes doubled, while Amount,
					// Quantity, Fee and Price go in unquoted as numbers.
					string sSheetDate = DataSet.Tables[MainTableName].Rows[0]["SheetDate"].ToString();
					string Computer = DataSet.Tables[MainTableName].Rows[0]["Computer"].ToString();
					string Operator = DataSet.Tables[MainTableName].Rows[0]["Operator"].ToString();
					string Remark = DataSet.Tables[MainTableName].Rows[0]["Remark"].ToString();
					string Amount = DataSet.Tables[MainTableName].Rows[0]["Amount"].ToString();
					string Quantity = DataSet.Tables[MainTableName].Rows[0]["Quantity"].ToString();
					string Fee = DataSet.Tables[MainTableName].Rows[0]["Fee"].ToString();
					string Price = DataSet.Tables[MainTableName].Rows[0]["Price"].ToString();   
					string Name = DataSet.Tables[MainTableName].Rows[0]["Name"].ToString();
					string Doctor = DataSet.Tables[MainTableName].Rows[0]["Doctor"].ToString();
					string PayQuantity = DataSet.Tables[MainTableName].Rows[0]["PayQuantity"].ToString();
					string SumWeight = DataSet.Tables[MainTableName].Rows[0]["SumWeight"].ToString();
					string Weight = DataSet.Tables[MainTableName].Rows[0]["Weight"].ToString();
					string RowsCount = DataSet.Tables[MainTableName].Rows[0]["RowsCount"].ToString();

					string sSQL = "Insert into RecipeSheet(SheetID, SheetDate, Computer, Operator, Remark, Amount, Quantity, Fee, Price, Name, Doctor, PayQuantity, SumWeight, Weight, RowsCount) "+
						"Values('"+sSheetID.Replace("'","''")+"','"+sSheetDate.Replace("'","''")+"', '"+Computer.Replace("'","''")+"','"+Operator.Replace("'","''")+"','"+Remark.Replace("'","''")+"',"+Amount+","+Quantity+","+Fee+","+Price+",'"+Name.Replace("'","''")+"','"+Doctor.Replace("'","''")+"','"+PayQuantity.Replace("'","''")+"','"+SumWeight.Replace("'","''")+"','"+Weight.Replace("'","''")+"','"+RowsCount.Replace("'","''")+"')";

					DAP.ExecuteSQL(User.HostName,sSQL);

					// The new row is located through the bound view. ApplyDefaultSort sorts the
					// view by its primary key so Find can search for the new number, and the
					// binding position is then moved to it.
					CurrencyManager cm = (CurrencyManager)this.BindingContext[DataSet,MainTableName];
					DataView dv = (DataView)cm.List;
					dv.ApplyDefaultSort = true;
					int nFind = dv.Find(obj);

					// If the row cannot be found, all pending DataSet changes are rejected, which
					// removes the row just added. The database insert above is not undone here.
					if (nFind < 0) 
					{
						DataSet.RejectChanges();
						MessageBox.Show("无法定位到新单据或记录", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
						return;
					}
					this.BindingContext[DataSet,MainTableName].Position = nFind;
				} 
			} 
			catch (SqlException SqlErr) 
			{
				MessageBox.Show(SqlErr.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (System.Net.Sockets.SocketException SktErr)
			{
				MessageBox.Show(SktErr.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception Err) 
			{
				MessageBox.Show(Err.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			// The cursor is reset on every path that reaches the end, including the three caught
			// error kinds.
			this.Cursor = System.Windows.Forms.Cursors.Default;
		}
		#endregion

		#region 网络断开的情况3 -- 保存处方药划价
		
		public bool RecipeSaveRSheet()
		{
			// base.UpdateData runs first so values still pending in bound controls count toward
			// HasChanges. With nothing changed, the method returns true without checking
			// permission or the connection.
			base.UpdateData();
			if (DataSet.HasChanges()) 
			{
				if( !User.Permission(SheetName,"Edit") ) 
				{
					MessageBox.Show("对不起,您无此权限不能保存", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return false;
				} 
				else 
				{
					try 
					{
						if( !bUserRenewal)
						{
							MessageBox.Show("网络处于断开状态，不能执行保存单据操作", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
							return false;
						}
						// The current row's primary-key value is passed to SaveData together with
						// "IsAcc". Any exception is shown and returns false.
						DataRowView view = (DataRowView)BindingContext[DataSet,MainTableName].Current;
						SaveData("IsAcc",view[DataSet.Tables[MainTableName].PrimaryKey[0].ColumnName].ToString());
						return true;
					} 
					catch (Exception Err) 
					{
						MessageBox.Show("数据保存出错："+Err.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
						return false;
					}
				} 
			} else return true;
		}
		


		#endregion

		#region 网络断开的情况4 -- 选择处方药划价

		public void RecipeSelectRSheet()
		{	
			// Loading a recipe sheet requires the sale-list view, an empty main table and both
			// recipe tables in the schema.
			if (GetGridState() != States.SaleList)  //统一工具栏按钮的显示
			{
				MessageBox.Show("请在商品销售列表状态下进行处方单选择操作", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			if (MainTableName == null) 
			{
				MessageBox.Show("当前单据不包含主表定义", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			if (DataSet.Tables[MainTableName].Rows.Count > 0) 
			{
				MessageBox.Show("当前单据包含没有处理的数据,请在保存或删除数据后提取单据", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			if ((!DataSet.Tables.Contains("RecipeSheet")) || (!DataSet.Tables.Contains("RecipeSheetDetail"))) 
			{
				MessageBox.Show("当前数据结构结构定义中不包含处方药定义", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
            
			// The typed recipe number must be non-blank, and the connection must be up.
			string sValue = tBProductCode.Text.Trim();
			if (sValue.Trim() == "" || sValue == null) 
			{
				MessageBox.Show("请输入正确的处方单单号", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			} 
			if (!bUserRenewal) 
			{
				MessageBox.Show("网络状态为 --断开-- ,无法提取处方单数据", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			try
			{
				// The number must match exactly one RecipeSheet row; a count of 0 stops with a
				// message.
				object obj  = DAP.GetDBFieldValue(User.DataBaseName,"Select Count(*) From RecipeSheet Where SheetID = '"+tBProductCode.Text.Trim().Replace("'","''")+"'");
				if (Convert.ToInt32(obj) != 1)
				{
					MessageBox.Show("单句号为: "+tBProductCode.Text.Trim()+" 的处方单不存在,请重新输入处方单号", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
				// Sheet.SheetID is set first, and then both tables are cleared and requeried.
				Sheet.SheetID = sValue;

				// Row events are detached while the tables are reloaded and renumbered, so
				// handlers do not fire for every loaded value. They are reattached afterwards.
				RemoveAllTableRowEvents();
				DataSet.Tables[strChildTableName].Clear();
				DataSet.Tables[MainTableName].Clear();
				Requery(MainTableName);
				Requery(strChildTableName);
				tdb.Row = 0;
				// Each line's Row is set to 1, and RowNumber is rewritten 1, 2, 3 … in table
				// order.
				if (DataSet.Tables[strChildTableName].Columns.Contains("Row"))
				{
					foreach(DataRow dr in DataSet.Tables[strChildTableName].Rows)
						dr["Row"] = 1;
				}
				WriteRowNumber(strChildTableName,"RowNumber");  		             
				AddAllTableRowEvents();
				// Once events are back, the first line's first column is assigned its own value.
				// This raises the change events once, so handlers can react to the loaded sheet.
				if (DataSet.Tables[strChildTableName].Rows.Count > 0) 
				{
					DataSet.Tables[strChildTableName].Rows[0].BeginEdit();
					DataSet.Tables[strChildTableName].Rows[0][0] = DataSet.Tables[strChildTableName].Rows[0][0];
					DataSet.Tables[strChildTableName].Rows[0].EndEdit();
				}
			}
			catch (Exception Err)
			{
				// On error the records are cleared. In every case the input box is then emptied
				// and repainted.
				ClearRecords();
				MessageBox.Show(Err.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			tBProductCode.Text = "";
			tBProductCode.Refresh();
			Application.DoEvents();	
		}
		#endregion

		#region 修改数量 / 单价 / 重量 /售货员
		/// <summary>
		/// Sets Amount to Quantity × Price on the main row, with Quantity passed through
		/// Convert.ToInt32 first: 3 × 12.50 gives 37.50. A missing row or a failed conversion is
		/// swallowed and leaves Amount unchanged.
		/// </summary>
		public void RecipeChangeQuantity()
		{
			try
			{
				if (DataSet.Tables[MainTableName].Columns.Contains("Quantity") && DataSet.Tables[MainTableName].Columns.Contains("Price"))
				{
					decimal iQuantity = Convert.ToInt32(DataSet.Tables[MainTableName].Rows[0]["Quantity"]);
					decimal dPrice = Convert.ToDecimal(DataSet.Tables[MainTableName].Rows[0]["Price"]);
					DataSet.Tables[MainTableName].Rows[0]["Amount"] = iQuantity * dPrice;
				}
			}
			catch
			{

			}
		}

		/// <summary>
		/// Sets Price to ComPrice plus Fee, taking Fee as 0 when its column is absent: ComPrice 10
		/// and Fee 2 give Price 12. Errors such as a DBNull value leave Price unchanged.
		/// </summary>
		public void RecipeChangePrice()
		{
			try
			{
				if (DataSet.Tables[MainTableName].Columns.Contains("ComPrice") && 
					DataSet.Tables[MainTableName].Columns.Contains("Price"))
				{
					decimal compriceValue = Convert.ToDecimal(DataSet.Tables[MainTableName].Rows[0]["ComPrice"]);
					decimal feeValue = 0;
					if (DataSet.Tables[MainTableName].Columns.Contains("Fee"))
						feeValue = Convert.ToDecimal(DataSet.Tables[MainTableName].Rows[0]["Fee"]);
					compriceValue = compriceValue + feeValue;
					DataSet.Tables[MainTableName].Rows[0]["Price"] = compriceValue;
				}
			}
			catch
			{

			}
		}

		/// <summary>
		/// Sets SumWeight to the integer Quantity × Weight: 4 × 0.25 gives 1.00. Nothing happens
		/// when any of the three columns is missing, and errors are silent.
		/// </summary>
		public void RecipeChangeWeight()
		{
			try
			{
				if (DataSet.Tables[MainTableName].Columns.Contains("Quantity") && 
					DataSet.Tables[MainTableName].Columns.Contains("Weight") &&
					DataSet.Tables[MainTableName].Columns.Contains("SumWeight"))
				{
					int iQuantity = Convert.ToInt32(DataSet.Tables[MainTableName].Rows[0]["Quantity"]);
					decimal dWeight = Convert.ToDecimal(DataSet.Tables[MainTableName].Rows[0]["Weight"]);
					DataSet.Tables[MainTableName].Rows[0]["SumWeight"] = iQuantity * dWeight;
				}
			}
			catch
			{

			}
		}

		public void RecipeSelectEmployee()
		{
			//单据已经入账,则屏蔽修改，主要是在非编辑状态下用鼠标新增
			if (DataSet.Tables[MainTableName].Rows.Count > 0)
				if (DataSet.Tables[MainTableName].Columns.Contains("IsAcc"))
				   if ((bool)DataSet.Tables[MainTableName].Rows[0]["IsAcc"]) return;

			//只有在售货员订货状态下才有效
			if (GetGridState() != States.SelectEmployee) 
			{
				return;
			}
			// Acts only in the select-employee state. The grid returns to the sale list before
			// GetAllowOperate is checked, so a refused operation still leaves the sale-list view.
			ChangeGridState(States.SaleList.ToString());
			if( !GetAllowOperate() )   return;									
			
			//处理售货员选择
			if (!DataSet.Tables.Contains("Employee"))   return;
			if (!DataSet.Tables[MainTableName].Columns.Contains("Doctor"))   return;
			if (!DataSet.Tables["Employee"].Columns.Contains("Name"))   return;
			// The Name in the employee grid's current row is written into the main row's Doctor
			// column, unless the cell holds DBNull or the Employee table is empty.
			if (DataSet.Tables["Employee"].Rows.Count > 0 && TDBGridE.Columns["Name"].CellValue(TDBGridE.Row).GetType() != typeof(DBNull))
				DataSet.Tables[MainTableName].Rows[0]["Doctor"] =TDBGridE.Columns["Name"].CellValue(TDBGridE.Row).ToString();
				
			Application.DoEvents();
			tBProductCode.Text = "";	
			tBProductCode.Refresh();

		}
		#endregion

		#region 处方药划价快捷方式

		private void Recipe_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Enter in the product box dispatches on the grid state and then returns, so the
			// checks below run only for other keys or boxes. A state with no case does nothing.
			if( e.KeyCode == Keys.Enter  && tBProductCode.Focused )
				switch (GetGridState() )
				{                                
					case States.SaleList :
						//销售列表状态下,进行商品销售
						OperateSale();return;

					case States.SelectEmployee:
						//选择售货员状态下,确认售货员
						RecipeSelectEmployee();return;

					case States.SelectProduct:
						//选择产品状态下
						OperateSelectProductRecipe();return;

					default:return;
				}

			// Enter in the parent quantity or fee box applies that box. Escape calls OperateCancel
			// whichever control has focus.
			if( e.KeyCode == Keys.Enter  && tBParentQuantity.Focused )
				ChangeParentQuantity();

			if( e.KeyCode == Keys.Enter  && tBParentFee.Focused )
				ChangeParentFee();

			if( e.KeyCode == Keys.Escape )
				OperateCancel();
		}
		#endregion
 
		#region 通用功能
		/// <summary>
		/// Writes a 1-based number into sCol, taken from each row's index. Deleted rows are skipped
		/// but keep their index, so rows 0, 1 (deleted) and 2 get 1 and 3. A missing table or
		/// column returns silently; other errors are shown.
		/// </summary>
		public void WriteRowNumber(string sTableName,string sCol)
		{
			if( sTableName ==null || sCol == null) return;
			try
			{
				if (!DataSet.Tables.Contains(sTableName)) return;
				if (!DataSet.Tables[sTableName].Columns.Contains(sCol)) return;

				for( int i = 0 ; i < DataSet.Tables[sTableName].Rows.Count ; i ++ )
				{
					if (DataSet.Tables[sTableName].Rows[i].RowState == DataRowState.Deleted) continue;
					if( DataSet.Tables[sTableName].Columns[sCol].DataType == System.Type.GetType("string"))
						DataSet.Tables[sTableName].Rows[i][sCol] = Convert.ToString(i + 1);
					else
						DataSet.Tables[sTableName].Rows[i][sCol] = i + 1;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// The remaining quantity is Quantity − PayQuantity from RecipeSheet, and a request passes
		/// only if it is not larger. With 10 and 4 the remainder is 6, so 6 passes and 7 fails. A
		/// blank ID, no row, or any exception returns false.
		/// </summary>
		public bool ValidateRecipeNum(string sSheetID,int dQuantity)
		{
			if (sSheetID == null) return false;
			if (sSheetID.Trim() == "") return false;
			try
			{
				object obj = DAP.GetFieldValue(User.HostName,"Select Quantity - PayQuantity From RecipeSheet Where SheetID = '"+sSheetID.Trim().Replace("'","''")+"'");
				if (obj == null) return false;
				int iLeftQuantity = Convert.ToInt32(obj);
				if (dQuantity > iLeftQuantity) return false;
				return true;
			}
			catch
			{
				return false;
			}
		}


		#endregion

	}
}
