/*
 * Adds point-of-sale operations to the sheet form. Most of them edit the first row of the main
 * table and send the same change straight to the database, so the row in memory and the stored
 * sheet stay in step. Quantity, fee and date edits recompute the fields that depend on them, issue
 * an UPDATE keyed by SheetID, and then call AcceptChanges so the row is no longer pending. The
 * medical-insurance steps run in this order: DisplayCardInfo fills the card columns,
 * InsertMedicareItems submits the drug lines and then settles, and SaveMedData stores the payment
 * split. UndoNewSheet and KeepSheet decide what happens to an unsaved or held sheet.
 */
namespace Business.BusinessPOS
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Windows.Forms;
	using Business.Sys;
	using Business.Sheets;
	using XmlForm.XSheet;
	using XmlForm.XForm;
	using C1.Win.C1TrueDBGrid;
	using XmlForm.XReport;

	/// <summary>
	/// 总表单基父类
	/// </summary>
	public partial class POS : XSheet
	{
		/// <summary>
		/// Static, so one DataSet is shared by every POS instance for the life of the process.
		/// </summary>
		public static DataSet	SaveDS = new DataSet();
		private	 static	bool	bUserRenewal = true;		
		/// <summary>
		/// Sets one column on the row the binding context currently points at, not on row 0, so it
		/// follows the user's position in the main table. Every guard returns silently: a blank
		/// main table name, a null, blank or unknown column, or a table missing from the DataSet
		/// leaves the row untouched. A value the column rejects, such as one that cannot convert to
		/// its type, is shown as a warning instead of being thrown.
		/// </summary>
		public	void ChangeColumnValueMedicine(string ColumnName, object Value)
		{
			if (MainTableName == null || MainTableName == "") return;
			if (ColumnName == null) return;
			ColumnName = ColumnName.Trim();
			if (ColumnName == "") return;
			if (!DataSet.Tables.Contains(MainTableName)) return;
			if (!DataSet.Tables[MainTableName].Columns.Contains(ColumnName)) return;

			try
			{
				DataRowView drv = (DataRowView)BindingContext[DataSet, MainTableName].Current;
				drv.BeginEdit();
				drv[ColumnName] = Value;
				drv.EndEdit();
			}
			catch(Exception Error)
			{
				MessageBox.Show(Error.Message, "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Recalculates the recipe header from the quantity typed in tBParentQuantity: Amount =
		/// Price × quantity and SumWeight = Weight × quantity. For example, Price 12.5, Weight 3
		/// and quantity 4 give Amount 50 and SumWeight 12.
		/// </summary>
		private void ChangeParentQuantity()
		{
			try
			{

				// Runs before any field of row 0 is read, so the reads below see the row as
				// UpdateData leaves it.
				UpdateData();
				Application.DoEvents();

				decimal WeightP =Convert.ToDecimal(DataSet.Tables[MainTableName].Rows[0]["Weight"]);
				// Quantity text that is not a number throws here, before the first write, and the
				// catch reports it without touching the row or the database.
				DataSet.Tables[MainTableName].Rows[0]["Amount"] = Convert.ToDecimal(DataSet.Tables[MainTableName].Rows[0]["Price"]) * Convert.ToDecimal(tBParentQuantity.Text);
				DataSet.Tables[MainTableName].Rows[0]["SumWeight"] = WeightP * Convert.ToDecimal(tBParentQuantity.Text);


				decimal SumWeight = Convert.ToDecimal(DataSet.Tables[MainTableName].Rows[0]["SumWeight"]);
				decimal Amount = Convert.ToDecimal(DataSet.Tables[MainTableName].Rows[0]["Amount"]);
                decimal Quantity = Convert.ToDecimal(tBParentQuantity.Text);
                // The same quantity is written to both Quantity and PayQuantity.
                decimal PayQuantity = Quantity;
				// Only Amount, SumWeight, Quantity and PayQuantity are written, to the RecipeSheet
				// record whose SheetID matches row 0, with single quotes doubled.
				String strSQL = "Update RecipeSheet Set Amount = " + Amount + ", SumWeight = " + SumWeight + ", Quantity = "+Quantity
					+", PayQuantity = "+PayQuantity+" Where SheetID = '" + DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString().Replace("'", "''") 
					+ "'";
				DAP.ExecuteSQL(User.HostName, strSQL);
				// The database already holds these values, so the row is marked unchanged; without
				// this, a later save would still see the row as modified.
				DataSet.Tables[MainTableName].AcceptChanges();
			}
			catch(Exception Error)
			{
				MessageBox.Show(Error.Message, "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
		/// <summary>
		/// Replaces the fee part of the recipe price with the value in tBParentFee and then
		/// recomputes Amount. Amount and the old Fee are read before UpdateData so that the
		/// previous state is captured.
		/// </summary>
		private void ChangeParentFee()
		{
			try
			{
				string strAmount=DataSet.Tables[MainTableName].Rows[0]["Amount"].ToString();
				decimal	oldFee=Convert.ToDecimal(DataSet.Tables[MainTableName].Rows[0]["Fee"]);
				UpdateData();


				Application.DoEvents();

				// Example: Price 20, old Fee 5, new fee 8 and a non-zero Amount give 20 − 5 + 8 =
				// 23. When Amount is "0" the old fee is not taken off, so the result is 20 + 8 =
				// 28.
				decimal TmpPrice=Convert.ToDecimal(DataSet.Tables[MainTableName].Rows[0]["Price"]);
				//如果合计金额为0，说明是一条处方，把价格赋成当前的Fee
				if (strAmount=="0"||strAmount==null)
					DataSet.Tables[MainTableName].Rows[0]["Price"] =TmpPrice+ Convert.ToDecimal(tBParentFee.Text);
				else
					DataSet.Tables[MainTableName].Rows[0]["Price"] =TmpPrice- oldFee +Convert.ToDecimal(tBParentFee.Text);
			
				// Amount uses the price just set; for example, 23 × Quantity 2 = 46.
				DataSet.Tables[MainTableName].Rows[0]["Amount"] =Convert.ToDecimal(DataSet.Tables[MainTableName].Rows[0]["Price"]) 
					* Convert.ToDecimal(DataSet.Tables[MainTableName].Rows[0]["Quantity"]);


				decimal Amount = Convert.ToDecimal(DataSet.Tables[MainTableName].Rows[0]["Amount"]);
				TmpPrice = Convert.ToDecimal(DataSet.Tables[MainTableName].Rows[0]["Price"]);
				// Only Amount and the new Price are written to the RecipeSheet record for this
				// SheetID.
				String strSQL = "Update RecipeSheet Set Amount = " + Amount + ", Price = " + TmpPrice
					+ " Where SheetID = '" + DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString().Replace("'", "''") 
					+ "'";
			DAP.ExecuteSQL(User.HostName, strSQL);
			// As in ChangeParentQuantity, the row is accepted once the database has the values.
			DataSet.Tables[MainTableName].AcceptChanges();
			}
			catch(Exception Error)
			{
				MessageBox.Show(Error.Message, "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// The last four parameters are column names, not values, so the caller chooses which
		/// columns of row 0 receive the card number, name, sex and account balance. The row is
		/// written only when Medicare.ReadCard returns 0. Any other return leaves the row unchanged
		/// with no message, while an exception is shown.
		/// </summary>
		public void DisplayCardInfo(string strtradeNO,string stropeName,
			string employeeID,string icCardNO,string name,string sex,
			string accRemain)
		{
			string strIcCardID,strName,strSex,employeeIDFromCard;
			double dAccRemain=0;

			try
			{
				int iRet= Medicare.ReadCard(strtradeNO,stropeName,out employeeIDFromCard,out strIcCardID,
					out strName,out strSex,out dAccRemain);
				if (iRet==0)
				{
					DataSet.Tables[MainTableName].Rows[0][icCardNO]=strIcCardID;
					DataSet.Tables[MainTableName].Rows[0][name]=strName;
					DataSet.Tables[MainTableName].Rows[0][sex]=strSex;
					DataSet.Tables[MainTableName].Rows[0][accRemain]=dAccRemain;
				}
			}
			catch(Exception err)
			{
				MessageBox.Show("读医保卡时出错："+err.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Row-style handler for the grid that draws rows with a non-empty MedID in DodgerBlue;
		/// these are the rows InsertMedicareItems treats as insured items. Any error, such as a
		/// grid without a MedID column, is ignored so that painting continues.
		/// </summary>
		private void SelectSheetMedStyle(object sender, C1.Win.C1TrueDBGrid.FetchRowStyleEventArgs e)
		{
			try
			{
				C1.Win.C1TrueDBGrid.C1TrueDBGrid Grid = (C1.Win.C1TrueDBGrid.C1TrueDBGrid)sender;

				if(Convert.ToString(Grid.Columns["MedID"].CellValue(e.Row)) != "")
					e.CellStyle.ForeColor =Color.DodgerBlue;

			}
			catch{}
		}
		/// <summary>
		/// Returns true without contacting the insurer unless the database version is medicine and
		/// a card is present. Otherwise each child row with a MedID counts as an insured item, and
		/// the rows found in the Medicare table are sent with _InsertMedicineItem. The sheet is
		/// settled with _Settle only if the item step ends with 0. The result is true when there
		/// are no insured rows or when settlement returns 0, and false on any exception or non-zero
		/// code.
		/// </summary>
		public bool InsertMedicareItems()
		{
			if(Business.Sys.Version.DBVerName.ToLower()!="medicine")
				return true;
			if (!HasICCard)
			{				
				return true;
			}
			int iRet=-1;
			int	itemCount=0;//医保药品的条数，期初为0，统计数据集里有多少条是医保药品

			string strOpId=DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString();
			string strMedClass,strMedCode,strMedName,strMedApplyClass,strMedUnit,strOpName=User.Name;
			string strMedicineType;
			double dPrice,dQuantity,dFee;
			DataRow[] rows;
			string strRecipeNo;
			try
			{
				
				foreach(DataRow dr in DataSet.Tables[strChildTableName].Rows)
				{
					strMedCode=dr["MedID"].ToString();

					if (strMedCode==null||strMedCode=="")
						continue;
					// iRet is reset for every row, so only the outcome for the last row with a
					// MedID decides whether settlement runs. If that row is missing from the
					// Medicare table, iRet stays at -1.
					iRet=-1;
					itemCount++;
					// Looks up MedID in the Medicare table, with quotes doubled for the filter
					// expression. A row that is not found is counted but not sent.
					rows=DataSet.Tables["Medicare"].Select("MedID = '"+strMedCode.Replace("'", "''")+"'");
					if (rows.Length>0)
					{
						// Fields missing from the Medicare row fall back as follows: name and
						// medicine type come from the sheet row, fee class becomes "1", apply
						// class becomes "3", and unit and recipe number become empty.
						if(rows[0]["MedName"]!=DBNull.Value)
							strMedName=rows[0]["MedName"].ToString();
						else if(dr["Name"]!=DBNull.Value)
							strMedName=dr["Name"].ToString();
						else
							strMedName="";
						if(rows[0]["MedUnit"]!=DBNull.Value)
							strMedUnit=rows[0]["MedUnit"].ToString();
						else
							strMedUnit="";
						if(rows[0]["MediType"]!=DBNull.Value)
							strMedicineType=rows[0]["MediType"].ToString();
						else if(dr["MediType"]!=DBNull.Value)
							strMedicineType=dr["MediType"].ToString();
						else
							strMedicineType="";
						if(rows[0]["MedFeeClass"]!=DBNull.Value)
							strMedClass=rows[0]["MedFeeClass"].ToString();
						else
							strMedClass="1";
						if(rows[0]["MedApplyClass"]!=DBNull.Value)
							strMedApplyClass=rows[0]["MedApplyClass"].ToString();
						else
							strMedApplyClass="3";
						if(rows[0]["MedRecipe"]!=DBNull.Value)
							strRecipeNo=rows[0]["MedRecipe"].ToString();
						else
							strRecipeNo="";

						dPrice=Convert.ToDouble(dr["TaxPrice"]);
						dQuantity=Convert.ToDouble(dr["Quantity"]);
						// The fee sent is PTAmount, not price × quantity.
						dFee=Convert.ToDouble(dr["PTAmount"]);
						// On a sheet whose IsRed is true, quantity and fee are sent as negatives
						// while the price stays positive; for example, quantity 3 and PTAmount 36
						// become −3 and −36.
						if(Convert.ToBoolean((DataSet.Tables[MainTableName].Rows[0]["IsRed"]))==true)
						{
							dQuantity=-dQuantity;
							dFee=-dFee;
						}
						iRet=Medicare._InsertMedicineItem(strOpId,strMedClass, strMedCode,
							strMedName, strMedApplyClass, dPrice,
							dQuantity, strMedUnit, dFee,
							strMedicineType, strOpName,strRecipeNo);
					}				
				}
				// A sheet with no MedID rows needs no settlement and counts as success.
				if (itemCount==0)
					return true;
			}
			catch(Exception err)
			{
				MessageBox.Show("向医保中心提交数据时出错："+err.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
				return false;
			}
			if (iRet==0)
			{
				iRet=-1;
				try
				{
					// _Settle receives −1 for an IsRed sheet and 0 otherwise, with the SheetID
					// passed in two of its positions.
					bool IsRed=Convert.ToBoolean((DataSet.Tables[MainTableName].Rows[0]["IsRed"]));
					int iRed =0;
					if(IsRed==true)
						iRed=-1;
					else
						iRed=0;
					double	dOwnPay,dCashPay,dAmount,dICCardPay;
					iRet=Medicare._Settle(strOpId,iRed,strOpId,"",strOpName,out dOwnPay,
						out dAmount, out dICCardPay, out dCashPay);

				}
				catch(Exception err)
				{
					MessageBox.Show("向医保中心结算时出错："+err.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return false;
				}

			}

			if (iRet==0)
				return true;
			return false;
		}
		/// <summary>
		/// Writes the insurance payment split from row 0 to the OutSheet record: account remainder,
		/// card payment and cash payment, plus the card number when it is not DBNull. Versions
		/// other than medicine, and sheets without a card, return true without writing. An error
		/// shows a message and returns false.
		/// </summary>
		public bool SaveMedData()
		{
			if(Business.Sys.Version.DBVerName.ToLower()!="medicine")
				return true;
			try
			{

				string medICCardNO=null;
				if (DataSet.Tables[MainTableName].Rows[0]["MedICCardNO"]!=DBNull.Value)
					medICCardNO=DataSet.Tables[MainTableName].Rows[0]["MedICCardNO"].ToString();
				string medAccRemain=DataSet.Tables[MainTableName].Rows[0]["MedAccRemain"].ToString();
				string medICCardPay=DataSet.Tables[MainTableName].Rows[0]["MedICCardPay"].ToString();
				string medCashPay=DataSet.Tables[MainTableName].Rows[0]["MedCashPay"].ToString();
				if (HasICCard)
				{
					string strOpId=DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString();
					string strSQL="Update OutSheet Set MedAccRemain ="+medAccRemain
					+", MedICCardPay ="+medICCardPay+", MedCashPay = "+medCashPay;
					if (medICCardNO!=null)
						strSQL=strSQL+", MedICCardNO = '"+medICCardNO.Replace("'", "''")+"'";
					strSQL=strSQL+" Where SheetID = '"+strOpId.Replace("'", "''")+"'";
					DAP.ExecuteSQL(User.HostName,strSQL);
				}


			}
			catch(Exception Error)
			{
				MessageBox.Show("保存医保数据时出错："+Error.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sets the sheet date from the text in tBProductCode. It returns quietly when the box, the
		/// main table name or row 0 is missing. It refuses with a message when IsAcc is true or
		/// when the text is blank.
		/// </summary>
		public void ChangeSheetDate()
		{
			if (this.tBProductCode==null)
				return;
			if (MainTableName==null)
				return;
			try
			{
				if (this.DataSet.Tables[MainTableName].Rows.Count==0)
					return;
				if (DataSet.Tables[MainTableName].Columns.Contains("IsAcc"))
				{
					if(Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsAcc"]))
					{
						MessageBox.Show("该单据已经入账，不能修改单据日期","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
						return;
					}
				}

				string str=this.tBProductCode.Text.Trim();
				if (str=="")
				{
					MessageBox.Show("日期输入为空","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return;
				}

				// Text that cannot be parsed throws here, before the row or the database is
				// changed, and the catch reports it.
				DateTime sdate=Convert.ToDateTime(str);

				string strSQL;
				// The database receives the trimmed text as typed, while the row receives the
				// parsed DateTime, only after the database has taken it.
				strSQL="Update OutSheet Set SheetDate='"+str.Replace("'", "''")+"' Where SheetID = '"+this.DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString().Replace("'", "''")+"'";
				this.DAP.ExecuteSQL(Business.Sys.User.HostName,strSQL);
				this.DataSet.Tables[MainTableName].Rows[0]["SheetDate"]=sdate;
				DataSet.Tables[MainTableName].AcceptChanges();
				// The box is cleared only after success, so a failed entry stays in place for
				// correction.
				this.tBProductCode.Text ="";
			}
			catch(Exception error)
			{
				MessageBox.Show(error.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
		}
		/// <summary>
		/// 如果当前打开或新建的单据切换出去,且没有保存,则把打开或新建的单据删除
		/// </summary>
		private void UndoNewSheet()
		{
			// A null MainTableName does nothing. A recipe sheet counts as unsaved when the first
			// child table of the main table has no rows; in that case its RecipeSheet record is
			// deleted and its SheetID is handed to UndoSheetID. For other sheets with bNewSheet
			// set, only UndoSheetID is called, and only when IsAcc is false or the column is
			// absent.
			if (MainTableName!=null)
				if (bIsRecipeSheet)	//是处方单
				{
					if (DataSet.Tables[MainTableName].Rows.Count>0)
					{
						// Requires at least one child relation on the main table; the first
						// relation is taken as the detail table.
						DataRelationCollection DRC=DataSet.Tables[MainTableName].ChildRelations;
						string sTableName=DRC[0].ChildTable.TableName;
						if (sTableName!=null)
							if (DataSet.Tables[sTableName].Rows.Count==0)	//子表空表或者子表没建立的情况下，认为记录是没有保存的
							{
								string sheetID=DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString();
								string strSQL="Delete RecipeSheet Where SheetID = '"+sheetID.Replace("'", "''")+"'";
								DAP.ExecuteSQL(User.HostName,strSQL);
								// The record is deleted before its SheetID is handed back.
								DAP.UndoSheetID(User.HostName,MainTableName,sheetID);
							}
					}
				}
				else if (bNewSheet)
				{

					if (DataSet.Tables[MainTableName].Rows.Count > 0)
					{
						bool	bIsAcc=false;
						if (DataSet.Tables[MainTableName].Columns.Contains("IsAcc"))
							bIsAcc=Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsAcc"]);
						if (bIsAcc==false)	//没有入账的单据撤消时删除
						{
							string sheetID = DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString();					
							DAP.UndoSheetID(User.HostName,MainTableName,sheetID);
						}
					}			

				}
		}

		/// <summary>
		/// 挂单
		/// </summary>
		public void KeepSheet()
		{
			// Holding a sheet clears the form and creates a new sheet with an empty argument. A
			// sheet still flagged bNewSheet is refused with a message instead.
			if (MainTableName==null)
				return;
			if (this.DataSet.Tables[MainTableName].Rows.Count==0)
				return;
			if (bNewSheet)
					MessageBox.Show("空单据不能挂单，只能清除", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
			else
			{
				this.ClearRecords();
				this.OperateCreateSheet("");
			}
		}
	}
}
