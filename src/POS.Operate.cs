/*
 * Handles the cashier's key operations on the open sale sheet: changing price, discount, quantity
 * and unit, moving between rows, taking payment, changing shift, and creating or deleting a sheet.
 * Most edit operations first return when bPrintOrAcc is set, switch the grid back to the sale list
 * and check GetAllowOperate. They then refuse with a message when the sheet is accounted (IsAcc)
 * or is a return sheet (IsRed). Input that passes is read from tBProductCode and applied either to
 * the child row selected by tdb.Row or to row 0 of the main table. It is written to OutSheet or
 * OutSheetDetail by SheetID or SheetDetailID, and the rows are accepted so they are no longer
 * pending; on most paths the input box is cleared at the end.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using C1.Win.C1TrueDBGrid;
using Business;
using Business.Sys;
using User = Business.Sys.User;
using XmlForm.XForm;
using XmlForm.DataAccessProxy;
using XmlForm.XSheet;



namespace Business.BusinessPOS
{
	public partial class POS:XmlForm.XSheet.XSheet 
	{
        /// <summary>
        /// Accepts a new price for the selected line only while it stays within that product's
        /// limits. The typed price is first brought to the line's base price: when Unit differs
        /// from UnitName it is divided by UnitRef, so 24 typed on a line with UnitRef 12 becomes 2.
        /// A base price below TaxPrice needs a non-zero MinPrice and must not fall under it. One
        /// above TaxPrice needs a non-zero MaxPrice and must not exceed it. One equal to TaxPrice
        /// passes without either limit. ChangePrice then receives the price as typed, not the
        /// converted one.
        /// </summary>
        public void OperateChangePrice()
		{
            if (bPrintOrAcc)
                return;
			if( GetGridState() != States.SaleList)   
				ChangeGridState(States.SaleList.ToString()) ;  
			
			if(!GetAllowOperate())
				return;
            try
            {
                // Prescription sales, and stores whose options leave RepairPrice off, are refused
                // before any line is read; both paths clear the input box.
                if (DataSet.Tables[MainTableName].Columns.Contains("IsRecipe") == true && Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsRecipe"]) == true)
                {
                    MessageBox.Show("处方药销售单不允许修改单价", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    tBProductCode.Text = "";
                    return;
                }
                if (POSOption.GetPOSOptionBool(OptionDS,"RepairPrice",false) == false)
				{
					MessageBox.Show("前台参数设置不允许执行修改药品单价操作","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					tBProductCode.Text = "";
					return;
				}

				// Accounted and return sheets are refused, but the typed price is left in the box.
				if(Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsAcc"]) == true)
				{
					MessageBox.Show("该单据已经入账,不能修改单价","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return;
				}

				if(Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsRed"]) == true)
				{
					MessageBox.Show("该单据是退货单,不能修改单价","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return;
				}


				int row = tdb.Row;
				// Text that is not a number throws here. When the units differ and UnitRef is 0,
				// the division below throws as well. In both cases the catch reports the error and
				// clears the box.
				decimal DecNewPrice = Convert.ToDecimal(tBProductCode.Text);
				string strUnit = Convert.ToString(DataSet.Tables[strChildTableName].Rows[row]["Unit"]);
				string strUnitName = Convert.ToString(DataSet.Tables[strChildTableName].Rows[row]["UnitName"]);
				decimal DecUnitRef=Convert.ToDecimal(DataSet.Tables[strChildTableName].Rows[row]["UnitRef"]);
				decimal DecMainPrice = DecNewPrice;
				decimal DecTaxPrice = Convert.ToDecimal(DataSet.Tables[strChildTableName].Rows[tdb.Row]["TaxPrice"]);
				decimal DecMinPrice=0;
				decimal DecMaxPrice=0;
				if(DataSet.Tables[strChildTableName].Columns.Contains("MinPrice"))
					DecMinPrice = Convert.ToDecimal(DataSet.Tables[strChildTableName].Rows[tdb.Row]["MinPrice"]);
				if(DataSet.Tables[strChildTableName].Columns.Contains("MaxPrice"))
					DecMaxPrice = Convert.ToDecimal(DataSet.Tables[strChildTableName].Rows[tdb.Row]["MaxPrice"]);
			
				// These converted limits appear only in the messages, so the user sees the limit
				// per chosen unit, while the comparisons below use MinPrice and MaxPrice directly.
				decimal DecMinUnitPrice = DecMinPrice;
				decimal DecMaxUnitPrice = DecMaxPrice;
				if(strUnit != strUnitName)
				{	
					DecMainPrice = DecNewPrice/DecUnitRef;
					DecMinUnitPrice = DecMinPrice*DecUnitRef;
					DecMaxUnitPrice = DecMaxPrice*DecUnitRef;
				}
			
				if(DecMainPrice < DecTaxPrice)
				{
					if(DecMinPrice == 0)
					{
						MessageBox.Show("药品："+DataSet.Tables[strChildTableName].Rows[tdb.Row]["Name"]+"" +
							" 没有定义最低限价，不能修改单价","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
						tBProductCode.Text = "";
						return;
					} 
					if(DecMainPrice  < DecMinPrice)
					{
						MessageBox.Show("修改后的单价小于药品："+DataSet.Tables[strChildTableName].Rows[tdb.Row]["Name"]+"" +
							" 定义的最低限价 "+DecMinUnitPrice.ToString("0.00")+"，不能修改单价","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
						tBProductCode.Text = "";
						return;
					}
				}
				if(DecMainPrice > DecTaxPrice)
				{
					if(DecMaxPrice == 0)
					{
						MessageBox.Show("药品："+DataSet.Tables[strChildTableName].Rows[tdb.Row]["Name"]+"" +
							" 没有定义最高限价，不能修改单价","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
						tBProductCode.Text = "";
						return;
					} 
					if(DecMainPrice  > DecMaxPrice)
					{
						MessageBox.Show("修改后的单价大于药品："+DataSet.Tables[strChildTableName].Rows[tdb.Row]["Name"]+"" +
							" 定义的最高限价 "+DecMaxUnitPrice.ToString("0.00")+"，不能修改单价","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
						tBProductCode.Text = "";
						return;
					}
				}
				ChangePrice(DecNewPrice);
			}
			catch(Exception error)
			{
				MessageBox.Show("在使用‘单价’键前应输入正确单价: " + error.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
				tBProductCode.Text = "";
				return;
			}

			Application.DoEvents(); 
			tBProductCode.Text = ""  ;
             
		}


		/// <summary>
		/// Applies one whole-number percentage to every discountable line and to the sheet header.
		/// The text is parsed as an integer and must lie between 0 and the DisCount option, so 85
		/// with a DisCount of 90 is accepted and stored as 0.85. Besides the checks shared with the
		/// price key, IsAcc() is consulted as well as the row's own IsAcc flag.
		/// </summary>
		public void OperateChangeDiscount()
		{
            if (bPrintOrAcc)
                return;
			if( GetGridState() != States.SaleList)   
				ChangeGridState(States.SaleList.ToString()) ;  
			
			if(!GetAllowOperate())
				return;

            try
            {
                if (DataSet.Tables[MainTableName].Columns.Contains("IsRecipe") == true && Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsRecipe"]) == true)
                {
                    MessageBox.Show("处方药销售单不允许统一使用商品折扣操作", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    tBProductCode.Text = "";
                    return;
                }
                if (POSOption.GetPOSOptionBool(OptionDS,"AllowDiscount",false) == false)
				{
					MessageBox.Show("前台参数设置不允许统一使用商品折扣操作","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					tBProductCode.Text = "";
					return;
				}

				if(Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsAcc"]) == true)
				{
					MessageBox.Show("该单据已经入账,不能统一使用商品折扣操作","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return;
				}

				if(Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsRed"]) == true)
				{
					MessageBox.Show("该单据是退货单,不能统一使用商品折扣操作","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return;
				}

				if(IsAcc())
				{
					MessageBox.Show("该单据已经被别人入账，不能修改折扣","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return;
				}

				int iDiscount = Convert.ToInt32(tBProductCode.Text);
				int iProductDisCount = GetPOSOptionInt("DisCount",0);
				if(iDiscount<0)
				{
					MessageBox.Show("输入的商品折扣应是大等于0的整数","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return;
				}

				if(iDiscount > iProductDisCount)
				{
					MessageBox.Show("输入的商品折扣应是小于最低折扣限制: "+iProductDisCount.ToString()+" 的整数","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return;
				}

				// The value is converted to decimal before dividing, so 85 becomes 0.85 instead of
				// being truncated by integer division.
				decimal Discount=Convert.ToDecimal(iDiscount)/100;

				DataSet.Tables[MainTableName].Rows[0].BeginEdit();
				DataSet.Tables[MainTableName].Rows[0]["Discount"] = Discount;
				DataSet.Tables[MainTableName].Rows[0].EndEdit();

				// A line is skipped when its IsDiscount is false, and in the medicine version also
				// when its IsRecipe is true; skipped lines keep their own discount.
				for(int i=0;i<DataSet.Tables[strChildTableName].Rows.Count;i++)
				{
                    if (Sys.Version.DBVerName.Trim().ToLower() == "medicine")
                    {
                        if (Convert.ToBoolean(DataSet.Tables[strChildTableName].Rows[i]["IsRecipe"]) == true)
                        {
                            continue;
                        }
                    }
					if(Convert.ToBoolean(DataSet.Tables[strChildTableName].Rows[i]["IsDiscount"]) == false )
					{
						continue;
					}

					DataSet.Tables[strChildTableName].Rows[i].BeginEdit();
					DataSet.Tables[strChildTableName].Rows[i]["Discount"] = Discount;
					DataSet.Tables[strChildTableName].Rows[i].EndEdit();
				
					// Amount and PTAmount are read back after the edit and stored as they stand,
					// together with the new Discount, under that SheetDetailID. Each line reaches
					// the database at once, so a failure part way through leaves the earlier lines
					// already stored.
					string sAmount = DataSet.Tables[strChildTableName].Rows[i]["Amount"].ToString();
					string sPTAmount = DataSet.Tables[strChildTableName].Rows[i]["PTAmount"].ToString();
					string sDiscount = DataSet.Tables[strChildTableName].Rows[i]["Discount"].ToString();
				
					string strUpdate = "Update OutSheetDetail Set " +		
						" Amount = " + sAmount + 
						", PTAmount = " + sPTAmount + 
						", Discount = " + sDiscount +
						" Where SheetDetailID = '" + DataSet.Tables[strChildTableName].Rows[i]["SheetDetailID"].ToString().Replace("'", "''") +
						"'";

					DAP.ExecuteSQL(Business.Sys.User.HostName,strUpdate);
					// The whole child table is accepted after each line, so lines already stored
					// no longer show as modified.
					DataSet.Tables[strChildTableName].AcceptChanges();
				}
				// SumPTAmount runs before the header totals are read, so the OutSheet record
				// receives the totals as SumPTAmount leaves them.
				SumPTAmount();
				string sSheetAmount = DataSet.Tables[MainTableName].Rows[0]["Amount"].ToString();
				string sSheetPTAmount = DataSet.Tables[MainTableName].Rows[0]["PTAmount"].ToString();
				string sSheetDiscount = DataSet.Tables[MainTableName].Rows[0]["Discount"].ToString();
				
				string strUpdateSheet = "Update OutSheet Set " +		
					" Amount = " + sSheetAmount + 
					", PTAmount = " + sSheetPTAmount + 
					", Discount = " + sSheetDiscount +
					" Where SheetID = '" + DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString().Replace("'", "''") +
					"'";

				DAP.ExecuteSQL(Business.Sys.User.HostName,strUpdateSheet);
				DataSet.Tables[MainTableName].AcceptChanges();
			}
			catch(Exception error)
			{
				MessageBox.Show("在使用‘单价’键前应输入正确折扣: "+error.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
				tBProductCode.Text = "";
				return;
			}

			Application.DoEvents(); 
			tBProductCode.Text = ""  ;	
			tBProductCode.Refresh();
		}

		/// <summary>
		/// Turns a fraction into a percentage string with at least two digits, rounding through
		/// Convert.ToInt32: 0.85 gives "85", 0.05 gives "05" and 1 gives "100".
		/// </summary>
		public string ToDisconutString(decimal d)
		{
			decimal tempDiscount = d*100;
			string strDiscount;
			int temp = Convert.ToInt32(tempDiscount);
		
			if(temp < 10)
				strDiscount = "0" + temp.ToString() ;
			else
				strDiscount = temp.ToString();

			return strDiscount;
		}

        
		/// <summary>
		/// Sets the quantity of the selected line, or the number of doses on a prescription sale.
		/// The box is cleared as soon as the text parses, so a refused value has to be typed again.
		/// Return sheets are refused only outside the medicine version, and a quantity of zero or
		/// less is refused in every case.
		/// </summary>
		public void OperateChangeQuantity() 
		{
            if (bPrintOrAcc)
                return;
			if( GetGridState() != States.SaleList)   
				ChangeGridState(States.SaleList.ToString()) ;  
			if(!GetAllowOperate())
				return;

			try
			{
				if(Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsAcc"]) == true)
				{
					MessageBox.Show("该单据已经入账,不能修改数量","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return;
				}

                if (Business.Sys.Version.DBVerName.ToLower() != "medicine")
                {
                    if (Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsRed"]) == true)
                    {
                        MessageBox.Show("该单据是退货单,不能修改数量", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }
				bool bRecipeState = false;
				if(Business.Sys.Version.DBVerName.ToLower() == "medicine" && DataSet.Tables[MainTableName].Columns.Contains("IsRecipe"))
					bRecipeState = Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsRecipe"]);

				decimal decNewQuantity = Convert.ToDecimal(tBProductCode.Text);
				tBProductCode.Text = "";
				// The current quantity is kept so that a dose count later rejected by
				// ValidateRecipeNum can be put back.
				decimal RecipeQuantity = 0;
				if(bRecipeState)
					RecipeQuantity = Convert.ToDecimal(DataSet.Tables[MainTableName].Rows[0]["RecipeQuantity"]);
				else
					RecipeQuantity = Convert.ToDecimal(DataSet.Tables[strChildTableName].Rows[tdb.Row]["Quantity"]);
				decimal PackagRef = 0;
				bool IsGrain = false;
				if(DataSet.Tables[strChildTableName].Columns.Contains("IsGrain"))
					IsGrain = Convert.ToBoolean(DataSet.Tables[strChildTableName].Rows[tdb.Row]["IsGrain"]);
				if(DataSet.Tables[strChildTableName].Columns.Contains("PackagRef"))
					PackagRef = Convert.ToDecimal(DataSet.Tables[strChildTableName].Rows[tdb.Row]["PackagRef"]);
				// A missing or zero PackagRef counts as 1, so the divisions by PackagRef below
				// never divide by zero.
				if(PackagRef == 0)
					PackagRef = 1;

				// Three paths follow. A prescription sale changes the dose count at once, rounded
				// to an integer, and is validated afterwards. A grain item must be a multiple of
				// PackagRef and then falls through to the switch: with PackagRef 10, 25 is
				// refused, while 30 becomes ChangeQuantity(3), or stays 30 on a recipe sheet in
				// the medicine version. Any other line calls ChangeQuantity with the value as
				// typed and returns.
				if(decNewQuantity > 0)
				{
					if(bRecipeState)
						ChangeRecipeQuantity(Convert.ToInt32(decNewQuantity));
					else if(IsGrain)//按当量数销售
					{
						if(decNewQuantity%PackagRef != 0)//不能被包装数整除
						{
							MessageBox.Show("数量应是包装数的倍数,请修改数量","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
							return;
						}
					}
					else
					{
						ChangeQuantity(decNewQuantity);
						Application.DoEvents(); 
						tBProductCode.Text = ""  ;
						return;
					}
				}
				else
				{
					MessageBox.Show("数量应是大于零的数","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return;
				}

                switch (Business.Sys.Version.DBVerName.ToLower())
                {
                    case "medicine":
                        if (bRecipeState == true)
                        {
                            // The new dose count is already applied at this point, so a count
                            // above what the prescription has left is undone by restoring the
                            // saved RecipeQuantity.
                            if (ValidateRecipeNum(DataSet.Tables[MainTableName].Rows[0]["RecipeSheetID"].ToString(), Convert.ToInt32(decNewQuantity)) == false)
                            {
                                MessageBox.Show("方数应小于处方单的剩余方数", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                ChangeRecipeQuantity(Convert.ToInt32(RecipeQuantity));
                                return;
                            }
                        }
                        else
                        {
                            if (bIsRecipeSheet == false)
                                ChangeQuantity(decNewQuantity / PackagRef);
                            else
                                ChangeQuantity(decNewQuantity);
                            return;

                        }
                        break;
                    default:
                        ChangeQuantity(decNewQuantity / PackagRef);
                        return;
                };
			}
			catch(Exception error)
			{
				MessageBox.Show("在使用“数量”键前应输入正确数量: " + error.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
			}

			Application.DoEvents(); 
			tBProductCode.Text = ""  ;	
		}

        
		/// <summary>
		/// Moves the highlight down one row in whichever grid the current state shows. In the sale
		/// list the bound comes from tdb, but the row that moves is TDBGridSale's. The selection
		/// grids are stepped here without a bound check.
		/// </summary>
		public void OperateRowDown()
		{
			switch(GetGridState())
			{
				case States.SelectCustomer  :
					if(TDBGridCustomer!=null)
					{
						TDBGridCustomer.Row += 1 ;
						TDBGridCustomer.Refresh() ;
					}
					break ;

				case States.SelectLeaguer :
					if(TDBGridLeaguer!=null)
					{
						TDBGridLeaguer.Row += 1 ;
						TDBGridLeaguer.Refresh() ;
					}
					break ;

				case States.SelectEmployee  :
					if(TDBGridEmployee!=null)
					{
						TDBGridEmployee.Row +=1 ;
						TDBGridEmployee.Refresh() ;
					}
					break ;

				case States.SelectUnit:
					if(TDBGridSelectUnit!=null)
					{
						TDBGridSelectUnit.Row +=1 ;
						TDBGridSelectUnit.Refresh() ;
					}
					break ;

				case States.SelectProduct  :
					if(TDBGridSelectProduct!=null)
					{
						TDBGridSelectProduct.Row +=1 ;
						TDBGridSelectProduct.Refresh() ;
					}
					break ;

				case States.SaleList :
					if( tdb.Splits[0].Rows.Count - 1 > tdb.Row )
					{
						if(TDBGridSale!=null)
							TDBGridSale.Row += 1 ;
					}
					break ;
			}
		}

        
		/// <summary>
		/// Moves the highlight up one row. Only the sale list is kept from going below row 0 here;
		/// the selection grids are stepped as they are.
		/// </summary>
		public void OperateRowUp()
		{
			switch(GetGridState())
			{
				case States.SelectCustomer  :
					if(TDBGridCustomer!=null)
						TDBGridCustomer.Row = TDBGridCustomer.Row - 1 ;
					break ;

				case States.SelectLeaguer :
					if(TDBGridLeaguer!=null)
						TDBGridLeaguer.Row = TDBGridLeaguer.Row - 1 ;
					break ;

				case States.SelectEmployee  :
					if(TDBGridEmployee!=null)
						TDBGridEmployee.Row = TDBGridEmployee.Row - 1 ;
					break ;

				case States.SelectUnit:
					if(TDBGridSelectUnit!=null)
						TDBGridSelectUnit.Row = TDBGridSelectUnit.Row - 1 ;
					break ;

				case States.SelectProduct  :
					if(TDBGridSelectProduct!=null)
						TDBGridSelectProduct.Row = TDBGridSelectProduct.Row - 1 ;
					break ;

				case States.SaleList :
					if( TDBGridSale != null)
						if(TDBGridSale.Row > 0)
							TDBGridSale.Row = TDBGridSale.Row -1 ;
					break ;
			}			
		}


		/// <summary>
		/// Starts payment for the current sale. The box is cleared first, and nothing more happens
		/// unless both OutSheet and OutSheetDetail have rows. A return sheet is saved directly
		/// through OperateSaveSheet, without the payment dialog. Otherwise the Save dialog opens
		/// with the amount shown in dlb_PTAmount. Any exception shows one generic save-failure
		/// message.
		/// </summary>
		public void OperateGetMoney()
		{
            if (bPrintOrAcc)
                return;
            if (GetGridState() != States.SaleList)
                ChangeGridState(States.SaleList.ToString());

            Application.DoEvents();
            tBProductCode.Text = "";

            if (DataSet.Tables["OutSheet"].Rows.Count == 0 || DataSet.Tables["OutSheetDetail"].Rows.Count == 0)
                MessageBox.Show("没有销售数据可供处理", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
            {
                try
                {
                    if (Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsRed"]) == true)
                    {
                        OperateSaveSheet();
                        return;
                    }

                    Save tempSave = new Save(this, dlb_PTAmount.Text);
                   
                    Application.DoEvents();
                   
                    tempSave.ShowDialog();
                    tempSave.Dispose();
                }
                catch
                {
                    MessageBox.Show("销售单据保存出错", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
		}


		/// <summary>
		/// Shift change is allowed only when no sheet is loaded. Confirming the log-out dialog with
		/// OK ends the whole application.
		/// </summary>
		public void OperateChangeUser()
		{
            if (bPrintOrAcc)
                return;
			if( GetGridState() != States.SaleList)   
				ChangeGridState(States.SaleList.ToString()) ;  
			if(DataSet.Tables[MainTableName].Rows.Count > 0)
				MessageBox.Show("存在未处理完的销售单据，不能执行交接班操作","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
			else
			{
				PosLogOut frmPosLogOut = new PosLogOut();
				DialogResult dr = frmPosLogOut.ShowDialog();
				frmPosLogOut.Dispose();
				if(dr == DialogResult.OK)
					Application.Exit();
			}
		}



        /// <summary>
        /// Starts a new sheet, and refuses while a sheet is still loaded, which is why KeepSheet
        /// clears the records before calling it. When bUserRenewal is set, a recipe sheet needs
        /// SelectRecipeSheet to succeed, and any other type reloads the Product table from the SQL
        /// held in TableProperties. A recipe sheet whose data cannot be filled in is removed again
        /// through OperateDeleteSheet.
        /// </summary>
        public void OperateCreateSheet(string sType)
        {
            if (bPrintOrAcc)
                return;
            if (GetGridState() != States.SaleList)
                ChangeGridState(States.SaleList.ToString());

            if (DataSet.Tables[MainTableName].Rows.Count > 0)
            {
                MessageBox.Show("不能执行新建单据操作: 当前记录中存在未处理完的单据", "提示",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (bUserRenewal == true)
            {
                if (sType.Trim().ToLower() == "recipesheet")
                {
                    if (SelectRecipeSheet() == false)
                        return;
                }
                else
                {
                    TablePropertyStruct tp = (TablePropertyStruct)TableProperties["Product"];
                    string strTempSQL = XFormYaccClass.RegexSql(tp.SQL, this);
                    // This load uses a new local DataAccess, not the form's DAP.
                    DataAccess DAP = new DataAccess();
                    DataSet.Tables["Product"].Clear();
                    DataSet.Merge(DAP.DataSetLoad(User.HostName, "Product", strTempSQL));
                }
            }
            // Both flags are reset before New runs. A sheet that fails to be created is therefore
            // not treated as new, and a card read for the previous sale is not reused by
            // InsertMedicareItems or SaveMedData.
            bNewSheet = false;
            HasICCard = false;
            if (New("SheetID"))
            {
                bNewSheet = true;
                PositionChanged();
            }
            if (sType.Trim().ToLower() == "recipesheet")
                if (SetNewRecipeSaleSheetData() == false)
                    OperateDeleteSheet();
        }

        /// <summary>
        /// Removes the open sheet from the screen. When neither IsAcc() nor the row's IsAcc flag
        /// marks it as accounted, it is also deleted from the database and its SheetID is handed
        /// back through UndoSheetID. A medicine recipe sheet is deleted from RecipeSheet only if
        /// the user answers Yes; other sheets are deleted from OutSheet without asking.
        /// </summary>
        public void OperateDeleteSheet()
        {
            if (bPrintOrAcc)
                return;
            if (DataSet.Tables[MainTableName].Rows.Count == 0)
                return;
            if (GetGridState() != States.SaleList)
                ChangeGridState(States.SaleList.ToString());
            try
            {
                if (!IsAcc())
                {
                    bool bAcc=false;

                    if (DataSet.Tables[MainTableName].Columns.Contains("IsAcc"))
                        bAcc = Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsAcc"]);
                    if (bAcc == false)
                    {
                        string strSheetID = DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString();
    
                        string strDelete = "";
                        if (Business.Sys.Version.DBVerName.ToLower() == "medicine" && bIsRecipeSheet)
                        {
                            if (MessageBox.Show("删除单据的同时，是否要删除数据库中的记录？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                            {
                                strDelete = "Delete RecipeSheet Where SheetID = '" + strSheetID.Replace("'", "''") + "'";
                                DAP.ExecuteSQL(Business.Sys.User.HostName, strDelete);
                                DAP.UndoSheetID(Business.Sys.User.HostName, MainTableName, strSheetID);
                            }
                        }
                        else
                        {
                            strDelete = "Delete OutSheet Where SheetID = '" + strSheetID.Replace("'", "''") + "'";
                            DAP.ExecuteSQL(Business.Sys.User.HostName, strDelete);
                            DAP.UndoSheetID(Business.Sys.User.HostName, MainTableName, strSheetID);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            // ClearRecords runs after accounted sheets, a No answer and errors as well, so the
            // sheet leaves the screen even when its records stay in the database.
            ClearRecords();
        }
		
		
		/// <summary>
		/// Lets the user pick another unit for the selected line. Prescription sales, accounted
		/// sheets and return sheets are refused. The unit grid is refreshed for the current product
		/// first, and a product with no units ends with a message before ChangeProductUnit runs.
		/// </summary>
		public void OperateSelectProductUnit()
		{
            if (bPrintOrAcc)
                return;
			if( GetGridState() != States.SaleList)   
				ChangeGridState(States.SaleList.ToString()) ;  
			
			if(!GetAllowOperate())
				return;

			try
			{
                if (DataSet.Tables[MainTableName].Columns.Contains("IsRecipe") == true && Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsRecipe"]) == true)
                {
                    MessageBox.Show("处方药销售单不允许修改单位", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    tBProductCode.Text = "";
                    return;
                }
				if(Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsAcc"]) == true)
				{
					MessageBox.Show("该单据已经入账,不能修改单位","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return;
				}

				if(Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsRed"]) == true)
				{
					MessageBox.Show("该单据是退货单,不能修改单位","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return;
				}

                RefreshDataView(TableProductUnit);
				if(TDBGridU.Splits[0].Rows.Count == 0)
				{
					MessageBox.Show("该产品无单位可选","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return;
				}
				
				ChangeProductUnit();
			}
			catch(Exception error)
			{
				MessageBox.Show("在使用‘单价’键前应输入正确单价: "+error.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
				tBProductCode.Text = "";
				return;
			}

			Application.DoEvents(); 
			tBProductCode.Text = ""  ;	
		}
        

		/// <summary>
		/// Applies the unit chosen in TDBGridU to the selected line. UnitQuantity is Quantity ÷
		/// UnitRef and UnitPrice is UnitRef × TaxPrice, so a quantity of 24 at TaxPrice 1.5 with
		/// UnitRef 12 gives 2 units priced 18. Quantity and TaxPrice themselves are not changed.
		/// </summary>
		private void ChangeProductUnit()
		{
            if (bPrintOrAcc)
                return;
			// The row is captured first so the selection can be put back on the same line after
			// the grid refresh.
			int row = tdb.Row;
			try
			{
				if(IsAcc())
				{
					MessageBox.Show("该单据已经被别人入账，不能改变单位","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					tBProductCode.Text = "";
					return;
				}

				string strUnitName = Convert.ToString(TDBGridU.Columns["UnitName"].CellValue(TDBGridU.Row));
				decimal DecUnitRef = Convert.ToDecimal(TDBGridU.Columns["UnitRef"].CellValue(TDBGridU.Row)) ;
				if(DecUnitRef == 0)
				{
					MessageBox.Show(strUnitName+"与基本单位的换算关系为0","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
					tBProductCode.Text = "";
					return;
				}

				decimal iQuantity = Convert.ToDecimal(DataSet.Tables[strChildTableName].Rows[row]["Quantity"]) ;
				decimal iUnitQuantity = iQuantity/DecUnitRef;

				string strUpdate = "Update OutSheetDetail Set " +		
					"UnitQuantity = " + iUnitQuantity.ToString() + 
					", UnitRef = " + DecUnitRef.ToString() + 
					", UnitName = '" + strUnitName.Replace("'", "''") + 
					"' Where SheetDetailID = '" + DataSet.Tables[strChildTableName].Rows[row]["SheetDetailID"].ToString().Replace("'", "''") +
					"'";;
				// The database is updated before the row, so an exception from the statement
				// leaves the row untouched. UnitPrice is set only in memory.
				DAP.ExecuteSQL(Business.Sys.User.HostName,strUpdate);
				DataSet.Tables[strChildTableName].Rows[row]["UnitName"] = strUnitName;
				DataSet.Tables[strChildTableName].Rows[row]["UnitQuantity"] = iUnitQuantity;
				DataSet.Tables[strChildTableName].Rows[row]["UnitRef"] = DecUnitRef;							

				decimal price = Convert.ToDecimal(DataSet.Tables[strChildTableName].Rows[row]["TaxPrice"]);
				DataSet.Tables[strChildTableName].Rows[row]["UnitPrice"] = DecUnitRef*price;
				DataSet.Tables[strChildTableName].AcceptChanges();
			}
			catch(Exception error)
			{
				// An error returns before the refresh, leaving the grid and its selection as they
				// were.
				MessageBox.Show(error.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
				tBProductCode.Text = "";
				return;
			}

			DataSet.Tables[MainTableName].AcceptChanges();
			tdb.Refresh();
			tdb.Row = row;
		}

		/// <summary>
		/// Returns the ProductID of the grid's current row, or an empty string when there is no
		/// grid or the grid has no rows.
		/// </summary>
		public string GetCurrentProductID()
		{
			if(tdb == null)
				return "";	
			else if(tdb.Splits[0].Rows.Count == 0)
				return "" ;
			else
			{
				return Convert.ToString(tdb.Columns["ProductID"].CellValue(tdb.Row));				
			}
		}
	}
}
