/*
 * Prints sales tickets and holds shared helpers of the POS form for name labels, exit, storehouse
 * choice, jumping to a row and deleting a line. Print chooses between a report layout
 * (PrintCustom) and a plain-text bill (PrintBill). SheetGroup sorts the detail lines by storehouse
 * and/or location; GroupSheet and AddStorehouseSheetID then stamp each line with StorehouseSheetID
 * and PartID, and SheetGroup renumbers PartID so iPartID ends at the ticket total. With grouping
 * on, PrintCustom sorts the same way and PrintGroupSheet cuts the lines into runs, loading each
 * run into the detail table for the private Print overload before restoring all lines. The fields
 * iStorehouseSheetCount and iPaginationCount are shared by these steps, and row events are
 * detached while the tables are rewritten.
 */
namespace Business.BusinessPOS
{
  using System;
  using System.IO; 
  using System.Collections;
  using System.ComponentModel;
  using System.Data;
  using System.Diagnostics;
  using System.Windows.Forms;
  using System.Data.SqlClient;
  using System.Text; 
  using Business.Sys;
  using XmlForm.XForm;
  using XmlForm.XReport;
  using C1.Win.C1TrueDBGrid;  
  
  public partial class POS: XmlForm.XSheet.XSheet
  {

          #region 公共方法
          
          /// <summary>
    /// 改变经手人、仓库名称
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void ChangeEmployeeStorehouse(object sender,DataColumnChangeEventArgs e)
    {
      // Handles column changes and reacts only to the four ID columns. Each name is looked up in
      // its local table through GetTableValue and shown as empty when not found. It is written
      // only to a label that exists and whose type is exactly Label.
      string sColName= e.Column.ColumnName;	
      if((sColName!="EmployeeID")&&(sColName!="StorehouseID")&&(sColName!="CustomerID")&&(sColName!="LeaguerID"))
        return;
      try
      {
        if(sColName=="EmployeeID")
        {
          string sEmployeeID=e.Row["EmployeeID"].ToString();
          object objEmployee_Name=GetTableValue("Employee","Name","EmployeeID = '"+sEmployeeID.Replace("'","''")+"'");
          string sEmployee_Name=null;
          if(objEmployee_Name!=null)
            sEmployee_Name=objEmployee_Name.ToString();
          else
            sEmployee_Name="";

          if(sEmployee_Name!=null&&dlb_Employee!=null&&dlb_Employee.GetType()==typeof(Label))
            dlb_Employee.Text=sEmployee_Name;
        }

        if(sColName=="StorehouseID")
        {
          string sStorehouseID=e.Row["StorehouseID"].ToString();
          object objStorehouse_Name=GetTableValue("Storehouse","Name","StorehouseID = '"+sStorehouseID.Replace("'","''")+"'");
          string sStorehouse_Name=null;
          if(objStorehouse_Name!=null)
            sStorehouse_Name=objStorehouse_Name.ToString();
          else
            sStorehouse_Name="";

          if(sStorehouse_Name!=null&&dlb_Storehouse!=null&&dlb_Storehouse.GetType()==typeof(Label))
            dlb_Storehouse.Text=sStorehouse_Name;
        }

        if(sColName=="CustomerID")
        {
          string sCustomerID=e.Row["CustomerID"].ToString();
          object objCustomer_Name=GetTableValue("Customer","Name","CustomerID = '"+sCustomerID.Replace("'","''")+"'");
          string sCustomer_Name=null;
          if(objCustomer_Name!=null)
            sCustomer_Name=objCustomer_Name.ToString();
          else
            sCustomer_Name="";

          if(sCustomer_Name!=null&&dlb_Customer!=null&&dlb_Customer.GetType()==typeof(Label))
            dlb_Customer.Text=sCustomer_Name;
        }

        // A CustomerID change also refreshes the member label, reading the row's current
        // LeaguerID. Any exception is ignored, so a failed lookup never interrupts the edit.
        if(sColName=="LeaguerID"||sColName=="CustomerID")
        {
          string sLeaguerID=e.Row["LeaguerID"].ToString();
          object objLeaguer_Name=GetTableValue("Leaguer","Name","LeaguerID = '"+sLeaguerID.Replace("'","''")+"'");
          string sLeaguer_Name=null;
          if(objLeaguer_Name!=null)
            sLeaguer_Name=objLeaguer_Name.ToString();
          else
            sLeaguer_Name="";

          if(sLeaguer_Name!=null&&dlb_Leaguer!=null&&dlb_Leaguer.GetType()==typeof(Label))
            dlb_Leaguer.Text = sLeaguer_Name;
        }
      }
      catch
      {}
    }

    /// <summary>
    /// 系统退出提示
    /// </summary>
    public void OnApplicationExit(object sender, CancelEventArgs e)
    {
			// OK runs UndoNewSheet, ClearRecords and ChangeOperator; a failure there shows a
			// message but does not cancel the exit. Any other answer sets e.Cancel and keeps the
			// application open.
			DialogResult result = MessageBox.Show("您真的要退出商务之星.NET--前台收款吗？","提示",MessageBoxButtons.OKCancel,MessageBoxIcon.Information);
			if(result == DialogResult.OK)
			{
				try 
				{
					UndoNewSheet();
					ClearRecords();
					ChangeOperator();
				}
				catch (Exception ex)
				{
					MessageBox.Show("系统未能正常退出。原因："+ex.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
				}
			}
			else
				e.Cancel = true;
    }

    /// <summary>
    /// 打印处理
    /// </summary>
    public void Print() 
    {
      try 
      {
        // Nothing is printed or counted unless the "Print" option is on.
        if(GetPOSOptionBool("Print",false))
        {
          // 定制打印
          bool bIsRecipe=false;
          if(DataSet.Tables[MainTableName].Columns.Contains("IsRecipe"))
            bIsRecipe=Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsRecipe"]);

          // With "PrintCustom" on, the layout depends on IsRecipe. Otherwise the plain-text bill
          // is printed with no type label.
          if(GetPOSOptionBool("PrintCustom",false))
          {
            if(bIsRecipe)
              PrintCustom("PosOutSheetRecipe");
            else
              PrintCustom("PosOutSheet");
          }
          else
            PrintBill("");

          // 更新打印次数
          if(DataSet.Tables[MainTableName].Columns.Contains("SheetID")&&DataSet.Tables[MainTableName].Columns.Contains("PrintCount"))
          {
            // PrintCount is raised by one in OutSheet in the database and on the local row. Errors
            // from printing or counting are shown rather than thrown.
            string sSheetID=DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString();
            DAP.ExecSQL(User.DataBaseName,"Update OutSheet Set PrintCount = PrintCount + 1 Where OutSheet.SheetID = '"+sSheetID.Replace("'","''")+"'");
            DataRow dr=DataSet.Tables[MainTableName].Rows[0];
            dr.BeginEdit();
            dr["PrintCount"]=Convert.ToInt32(dr["PrintCount"])+1;
            dr.EndEdit();
          }
        }
      }
      catch(Exception objEx) 
      {
        MessageBox.Show("打印错误: "+objEx.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
      }
    }

    /// <summary>
    /// 定制打印
    /// </summary>
    /// <param name="sFileName"></param>
    public void PrintCustom(string sFileName)
    {
      // The layout is looked up as <startup>\xml\<name>.rpt.xml; if it is missing, only a message
      // is shown.
      string sPath=Application.StartupPath+"\\xml\\"+sFileName+".rpt.xml";
      if(!File.Exists(sPath))
        MessageBox.Show("打印文件: "+sPath+"不存在,请将后台--前台出库单--中设置的打印文件拷贝到当前Xml子目录下","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
      else
      {
        Prints objPrint=new Prints();
        bool bGroupStorehouse=POSOption.GetPOSOptionBool(OptionDS,"PrintGroupStorehouse",false);
        bool bGroupLocation=POSOption.GetPOSOptionBool(OptionDS,"PrintGroupLocation",false);
        bool bPrintInOnePage=POSOption.GetPOSOptionBool(OptionDS,"PrintInOnePage",false);
        // With neither grouping option, the whole sheet prints in one call: through PrintCustom
        // when PrintInOnePage is on, through POSPrint otherwise.
        if(!bGroupStorehouse&&!bGroupLocation)
          if(bPrintInOnePage)
            objPrint.PrintCustom(this,sFileName);	
          else
            objPrint.POSPrint(this,sFileName);	
        else
        {
          // 原数据拷贝
          DataTable dt=DataSet.Tables["OutSheetDetail"].Copy();
          // AcceptChanges on the copy drops deleted rows and commits the rest. The sorted array
          // therefore holds only current lines and stays independent of the live table, which is
          // cleared and refilled for each run.
          dt.AcceptChanges();

          // 排序条件
          string sort="";
          string sGroupCols="";
          if(bGroupStorehouse&&dt.Columns.Contains("StorehouseID"))
          {
            sort+="StorehouseID ASC";
            sGroupCols+="StorehouseID";    
          }
          // The keys are built as in SheetGroup. For example, both options give sort "StorehouseID
          // ASC , Location ASC" and keys "StorehouseID,Location".
          if(sort.Trim().Length>0)
          {
            sort+=" , ";
            sGroupCols+=",";
          }
          if(bGroupLocation&&dt.Columns.Contains("Location"))
          {
            sort+="Location ASC";
            sGroupCols+="Location";
          }
          else
          {
            sort=sort.Trim().TrimEnd(new char[]{','});
            sGroupCols=sGroupCols.Trim().TrimEnd(new char[]{','});
          }

          // 过滤数据集
          DataRow[] drs=dt.Select("",sort);
          string[] cols=sGroupCols.Split(new char[]{','});
          ArrayList colsArray=new ArrayList();
          for(int i=0;i<cols.Length;i++)
            colsArray.Add(cols[i]);

          // 配置页数
          Report.TotalPageCurrent=iTotalPageCurrent;
          Report.TotalPageCount=iTotalPageCount;
          // Row events stay detached while runs are loaded one after another. Afterwards the live
          // table is refilled from the sorted array, so it ends holding every line in sort order.
          RemoveAllTableRowEvents();
          PrintGroupSheet("OutSheetDetail",drs,colsArray,0,dt.Rows.Count-1,sFileName);
          DataSet.Tables["OutSheetDetail"].Clear();
          for(int j=0;j<dt.Rows.Count;j++)
            DataSet.Tables["OutSheetDetail"].ImportRow(drs[j]);
          colsArray.Clear();
          dt.Rows.Clear();
          AddAllTableRowEvents();
          dt.Dispose();
        }
      }
    }

    /// <summary>
    /// 对未打印的小票分段
    /// </summary>
    /// <param name="TableName"></param>
    public void SheetGroup(string TableName)
    {
      // 原数据拷贝
      DataTable dt=DataSet.Tables[TableName].Copy();
      // The lines are copied and committed, so sorting and grouping read a fixed snapshot.
      // GroupSheet then writes StorehouseSheetID and PartID into the live rows, matched by
      // SheetDetailID.
      dt.AcceptChanges();

      bool bGroupStorehouse=POSOption.GetPOSOptionBool(OptionDS,"PrintGroupStorehouse",false);
      bool bGroupLocation=POSOption.GetPOSOptionBool(OptionDS,"PrintGroupLocation",false);

      // 排序条件
      string sort="";
      string sGroupCols="";
      // The keys follow the two options, and a key is left out when its column is absent.
      // Storehouse alone is trimmed to "StorehouseID ASC" and "StorehouseID". Location alone gives
      // "Location ASC" and "Location". Both give "StorehouseID ASC , Location ASC" and
      // "StorehouseID,Location".
      if(bGroupStorehouse&&dt.Columns.Contains("StorehouseID"))
      {
        sort+="StorehouseID ASC";
        sGroupCols+="StorehouseID";    
      }
      if(sort.Trim().Length>0)
      {
        sort+=" , ";
        sGroupCols+=",";
      }
      if(bGroupLocation&&dt.Columns.Contains("Location"))
      {
        sort+="Location ASC";
        sGroupCols+="Location";
      }
      else
      {
        sort=sort.Trim().TrimEnd(new char[]{','});
        sGroupCols=sGroupCols.Trim().TrimEnd(new char[]{','});
      }

      // 过滤数据集
      DataRow[] drs=dt.Select("",sort);
      // With neither key, cols holds one empty name and GroupSheet stops at its column check. The
      // renumbering below then works on whatever PartID and StorehouseSheetID the rows already
      // carry.
      string[] cols=sGroupCols.Split(new char[]{','});
      ArrayList colsArray=new ArrayList();
      for(int i=0;i<cols.Length;i++)
        colsArray.Add(cols[i]);
      // The counter is reset so StorehouseSheetID starts at 1 for this sheet and keeps counting
      // across all groups.
      iStorehouseSheetCount=0;
      GroupSheet(TableName,drs,colsArray,0,dt.Rows.Count-1);

      // 校正分部编号
      DataRow[] drs2=DataSet.Tables[TableName].Select("",sort);
      // PartID is renumbered across the whole sheet in sort order, starting a new number whenever
      // StorehouseSheetID or the old PartID changes. Lines (1,1), (1,1), (1,2), (2,1) become parts
      // 1, 1, 2, 3, and iPartID ends at 3. The first row is read without a check, so the table
      // needs at least one line; the callers here test for that first.
      iPartID=1;
      string sPrePartID=drs2[0]["PartID"].ToString();
      string sPreSheetID=drs2[0]["StorehouseSheetID"].ToString();
      foreach(DataRow dr in drs2)
      {
        if((sPreSheetID!=dr["StorehouseSheetID"].ToString())||(sPrePartID!=dr["PartID"].ToString()))
          iPartID++;
        // The old values are taken before the row is overwritten, so each comparison uses the
        // per-ticket numbers from AddStorehouseSheetID.
        sPrePartID=dr["PartID"].ToString();
        sPreSheetID=dr["StorehouseSheetID"].ToString();
        dr["PartID"]=iPartID.ToString();
      }

      colsArray.Clear();
      dt.Rows.Clear();
      dt.Dispose();
    }

    /// <summary>
    /// 分段打印
    /// </summary>
    /// <param name="sTableName"></param>
    /// <param name="drs"></param>
    /// <param name="sCols"></param>
    /// <param name="iRowBegin"></param>
    /// <param name="iRowEnd"></param>
    /// <param name="sFileName"></param>
    private void PrintGroupSheet(string sTableName,DataRow[] drs,ArrayList sCols,int iRowBegin,int iRowEnd,string sFileName)
    {
      // Returns silently for a missing table, an empty array, an empty key list, or a range
      // outside the array.
      if(!DataSet.Tables.Contains(sTableName))
        return;
      if(drs.Length==0)
        return;
      if(sCols.Count==0)
        return;
      if(iRowEnd<iRowBegin)
        return;
      if(iRowEnd>(drs.Length-1))
        return;
      if(iRowBegin>(drs.Length-1))
        return;

      // The first key is taken off the list, and each nested call gets a clone of what remains, so
      // every run is split by the next key on its own.
      string sCol=sCols[0].ToString();
      sCols.RemoveAt(0);

      if(!drs[0].Table.Columns.Contains(sCol))
        return;

      string sPreValue;
      int iStart=iRowBegin;
      int iCount=0;
      // A DBNull key turns into "" through ToString, so empty and missing keys fall into one run.
      if(drs[iRowBegin][sCol]==null)
        sPreValue="";
      else
        sPreValue=drs[iRowBegin][sCol].ToString();
      // A run closes when the next row's key differs or the range ends. A closed run is split by
      // the next key or, at the last key, printed with PrintID set to iCount. Because iCount is
      // local, PrintID restarts inside each outer group: storehouse A with two locations prints 1
      // and 2, then storehouse B with one location prints 1.
      for(int i=iRowBegin;i<=iRowEnd;i++)
      {
        // At the last row of the range, the final run is handled and the loop stops, so drs[i+1]
        // is never read past the range.
        if((i+1>iRowEnd)||(i+1>(drs.Length-1)))
        {
          if(sCols.Count>0)
          {
            PrintGroupSheet(sTableName,drs,(ArrayList)sCols.Clone(),iStart,i,sFileName);
            break;
          }
          iCount++;
          string sPrintID=iCount.ToString();
          if(DataSet.Tables[MainTableName].Columns.Contains("PrintID"))
            DataSet.Tables[MainTableName].Rows[0]["PrintID"]=sPrintID;
          Print(sTableName,drs,iStart,i,sFileName);
          break;
        }
        string sID;
        if(drs[i+1][sCol]==null)
          sID="";
        else
          sID=drs[i+1][sCol].ToString();
        if(sID!=sPreValue)
        {
          if(sCols.Count>0)
            PrintGroupSheet(sTableName,drs,(ArrayList)sCols.Clone(),iStart,i,sFileName);
          else
          {
            iCount++;
            string sPrintID=iCount.ToString();
            if(DataSet.Tables[MainTableName].Columns.Contains("PrintID"))
              DataSet.Tables[MainTableName].Rows[0]["PrintID"]=sPrintID;
            Print(sTableName,drs,iStart,i,sFileName);
          }

          if(drs[i+1][sCol]==null)
            sPreValue="";
          else
            sPreValue=drs[i+1][sCol].ToString();
          // The next run starts at the first row whose key differed.
          iStart=i+1;
        }
      }
    }

    /// <summary>
    /// 对商品列表按照需要打印的小票类别分段
    /// </summary>
    /// <param name="sTableName">商品列表</param>
    /// <param name="drs">排序后的商品记录</param>
    /// <param name="sCols">需要分段的关键字组，如："StorehouseID,Location"</param>
    /// <param name="iRowBegin">开始分段商品行</param>
    /// <param name="iRowEnd">结束分段商品行</param>
    private void GroupSheet(string sTableName,DataRow[] drs,ArrayList sCols,int iRowBegin,int iRowEnd)
    {
      // Walks the rows in the same way as PrintGroupSheet, but at the last key each closed run is
      // stamped with a ticket number instead of printed.
      if(!DataSet.Tables.Contains(sTableName))
        return;
      if(drs.Length==0)
        return;
      if(sCols.Count==0)
        return;
      if(iRowEnd<iRowBegin)
        return;
      if(iRowEnd>(drs.Length-1))
        return;
      if(iRowBegin>(drs.Length-1))
        return;

      string sCol=sCols[0].ToString();
      sCols.RemoveAt(0);

      if(!drs[0].Table.Columns.Contains(sCol))
        return;

      string sPreValue;
      int iStart=iRowBegin;
      // Lines per part come from the "Pagination" option, defaulting to 1. Zero is raised to 1, so
      // the modulo in AddStorehouseSheetID never divides by zero.
      iPaginationCount=GetPOSOptionInt("Pagination",1);
      if(iPaginationCount==0)
        iPaginationCount=1;
      if(drs[iRowBegin][sCol]==null)
        sPreValue="";
      else
        sPreValue=drs[iRowBegin][sCol].ToString();
      for(int i=iRowBegin;i<=iRowEnd;i++)
      {
        if((i+1>iRowEnd)||(i+1>(drs.Length-1)))
        {
          if(sCols.Count>0)
          {
            GroupSheet(sTableName,drs,(ArrayList)sCols.Clone(),iStart,i);
            break;
          }
          // iStorehouseSheetCount is a field, so ticket numbers keep counting across nested calls.
          // Two storehouses, the first with two locations and the second with one, give
          // StorehouseSheetID 1, 2 and 3.
          iStorehouseSheetCount++;
          string sStorehouseSheetID=iStorehouseSheetCount.ToString();
          AddStorehouseSheetID(sTableName,drs,iStart,i,sStorehouseSheetID);
          break;
        }
        string sID;
        if(drs[i+1][sCol]==null)
          sID="";
        else
          sID=drs[i+1][sCol].ToString();
        if(sID!=sPreValue)
        {
          if(sCols.Count>0)
            GroupSheet(sTableName,drs,(ArrayList)sCols.Clone(),iStart,i);
          else
          {
            iStorehouseSheetCount++;
            string sStorehouseSheetID=iStorehouseSheetCount.ToString();
            AddStorehouseSheetID(sTableName,drs,iStart,i,sStorehouseSheetID);		
          }
          if(drs[i+1][sCol]==null)
            sPreValue="";
          else
            sPreValue=drs[i+1][sCol].ToString();
          iStart=i+1;
        }
      }
    }
    #endregion

    #region 私有方法

    /// <summary>
    /// 添加小票号和小票分部号
    /// </summary>
    /// <param name="sTableName"></param>
    /// <param name="drs"></param>
    /// <param name="iRowBegin"></param>
    /// <param name="iRowEnd"></param>
    /// <param name="StorehouseSheetID"></param>
    private void AddStorehouseSheetID(string sTableName,DataRow[] drs,int iRowBegin,int iRowEnd,string StorehouseSheetID)
    {
      // This iPartID is local and counts parts within one ticket only; SheetGroup renumbers them
      // across the sheet afterwards.
      int iLineCount=0;
      int iPartID=0;
      bool bPrintInOnePage=GetPOSOptionBool("PrintInOnePage",false);
      try 
      {
        // Row events are detached while these two columns are written and reattached after the
        // loop.
        RemoveAllTableRowEvents();
        for(int j=iRowBegin;j<=iRowEnd;j++)
        {
          // Each snapshot row is matched to its live row by SheetDetailID, so the edits land in
          // the bound table.
          DataRow[] drsChild=DataSet.Tables[sTableName].Select("SheetDetailID = '"+drs[j]["SheetDetailID"].ToString().Replace("'","''")+"'");
          drsChild[0].BeginEdit();
          drsChild[0]["StorehouseSheetID"]=StorehouseSheetID;
          // Without PrintInOnePage, a new part starts every iPaginationCount lines: with 3 per
          // part, seven lines get 1, 1, 1, 2, 2, 2, 3. With PrintInOnePage, every line gets part
          // 1.
          if(!bPrintInOnePage)
          {
            if(iLineCount%iPaginationCount==0)
              iPartID++;
            iLineCount++;
          }
          else
            iPartID=1;
          drsChild[0]["PartID"]=iPartID.ToString();
          drsChild[0].EndEdit();
        }
        AddAllTableRowEvents();
      }
      catch
      {}
    }

    /// <summary>
    /// 打印处理过程
    /// </summary>
    /// <param name="sTableName"></param>
    /// <param name="drs"></param>
    /// <param name="iRowBegin"></param>
    /// <param name="iRowEnd"></param>
    /// <param name="sFileName"></param>
    private void Print(string sTableName,DataRow[] drs,int iRowBegin,int iRowEnd,string sFileName)
    {
      // Replaces the live detail table's content with rows iRowBegin..iRowEnd of the sorted array,
      // so the report sees only this run. The DoEvents calls keep the window painting during the
      // import and the print.
      Application.DoEvents();
      RemoveAllTableRowEvents();
      DataSet.Tables[sTableName].Clear();
      for(int i=iRowBegin;i<=iRowEnd;i++)
      {
        DataSet.Tables[sTableName].ImportRow(drs[i]);
        Application.DoEvents();
      }
      AddAllTableRowEvents();
      Prints objPrint=new Prints();	

      // 打印小票
      bool bPrintInOnePage=POSOption.GetPOSOptionBool(OptionDS,"PrintInOnePage",false);
      Application.DoEvents();
      // PrintInOnePage chooses between PrintCustom and POSPrint, the same choice PrintCustom makes
      // for an ungrouped sheet.
      if(bPrintInOnePage)
        objPrint.PrintCustom(this,sFileName);	
      else
        objPrint.POSPrint(this,sFileName);
      Application.DoEvents();
    }
    #endregion

    #region 小型票据打印管理

    /// <summary>
    /// 打印收款单
    /// </summary>
    /// <param name="sType"></param>
    public bool PrintBill(string sType) 
    {
      // A null type is treated as empty and shows nothing after the storehouse name.
      if(sType==null)
        sType="";

      string sPath=Application.StartupPath;

      #region 初始化单据打印文件，把打印的信息先放在单据打印文件中
      // The bill is written to PrintBill.txt in the startup folder with the system default
      // encoding. The file is replaced on each call and is later printed by running Print.bat.
      if(File.Exists(sPath+"\\PrintBill.txt")) 
        File.Delete(sPath+"\\PrintBill.txt");
      StreamWriter objFile=new StreamWriter(sPath+"\\PrintBill.txt",false,Encoding.Default);
      string sPrintStr="";
      string sTrail="";
      string SSheetID="";
      string SOperator="";
      string SSheetDate="";
      string SRunID="";
      string SStorehouseName="";
      string SEmployeeName="";
      SSheetID=DataSet.Tables[MainTableName].Rows[0]["SheetID"].ToString();
      SOperator=DataSet.Tables[MainTableName].Rows[0]["Operator"].ToString();
      SSheetDate=Convert.ToDateTime(DataSet.Tables[MainTableName].Rows[0]["SheetDate"]).ToShortDateString();
      SRunID=User.RunID;
      // Storehouse and employee names are fetched from the database by the IDs on the main row.
      SStorehouseName=DAP.GetFieldValue(User.HostName,"Select top 1 Name From Storehouse where StorehouseID = '"+DataSet.Tables[MainTableName].Rows[0]["StorehouseID"].ToString().Replace("'","''")+"'").ToString();
      SEmployeeName=DAP.GetFieldValue(User.HostName,"Select top 1 Name From Employee where EmployeeID = '"+DataSet.Tables[MainTableName].Rows[0]["EmployeeID"].ToString().Replace("'","''")+"'").ToString();
      string sIsRed=DataSet.Tables[MainTableName].Rows[0]["IsRed"].ToString();

      // The Title option is split on '\n' so each line is written separately; the Trail option
      // below is handled the same way.
      sPrintStr=GetPOSOptionString("Title","");
      string[] sprintTitle=sPrintStr.Split(new char[]{'\n'});
      for(int k1=0;k1<sprintTitle.Length;k1++)
        objFile.WriteLine(sprintTitle[k1]);

      objFile.WriteLine("班次:"+SRunID);
      objFile.WriteLine("柜组:"+SStorehouseName+"  "+sType);
      // Fixed-width header: cashier padded to 6, handler to 4, sheet number to 12, and the date
      // right-aligned in 10.
      objFile.WriteLine("收款员:{0,-6} 经手人:{1,-4}",SOperator,SEmployeeName);
      objFile.WriteLine(string.Format("单号:{0,-12}日期:{1,10}",SSheetID,SSheetDate));
      objFile.WriteLine("品名    单价     数量       金额");
      objFile.WriteLine("--------------------------------");
      #endregion

      #region 格式化打印过程
      for(int i=0;i<DataSet.Tables[strChildTableName].Rows.Count;i++)
      {
        // For every detail line, each line of sPrintFormat except the last is written. A format
        // line holds fields separated by '|'. Each field has four ';' parts: a column name or
        // literal, a kind (SPACE for a literal, NUMBER for a decimal formatted with the fourth
        // part, anything else for plain text), and a format piece.
        for(int p1=0;(p1<sPrintFormat.Length-1);p1++) 
        {
          string[] sFieldDefs=sPrintFormat[p1].Split(new char[]{'|'});
          object[] oFieldValues=new object[sFieldDefs.Length];
          string sFormat="";

          for(int n=0;n<sFieldDefs.Length;n++) 
          {
            string[] sFields=sFieldDefs[n].Split(new char[]{';'});
            // A field with other than four parts closes the file and returns false, so nothing is
            // printed.
            if(sFields.Length!=4) 
            {
              MessageBox.Show("打印格式化文件定义错误，请重新修改格式化文件ProductFormat.txt","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
              objFile.Close();
              return false;
            }
            if(sFields[1].Trim().ToUpper()=="SPACE")
              oFieldValues[n]=sFields[0];
            else if(sFields[1].Trim().ToUpper()=="NUMBER")
              oFieldValues[n]=Convert.ToDecimal(DataSet.Tables[strChildTableName].Rows[i][sFields[0]]).ToString(sFields[3]);
            else
              oFieldValues[n]=DataSet.Tables[strChildTableName].Rows[i][sFields[0]].ToString();

            // The pieces are joined into one composite format string and the values are passed to
            // WriteLine. For "Name;TEXT;{0,-8};|Amount;NUMBER;{1,10};0.00", Name "Tea" and Amount
            // 5 write "Tea" padded to 8, then "5.00" right-aligned in 10. An empty piece puts the
            // value itself into the format string.
            if(sFields[2].Trim()=="")
              sFormat=sFormat+oFieldValues[n];
            else
              sFormat=sFormat+sFields[2];
          }
          objFile.WriteLine(sFormat,oFieldValues);
        }
      }
      #endregion
      objFile.WriteLine("--------------------------------");
      // IsRed is compared as text. For a sale, change = RealAmount − PTAmount, so 100 paid on
      // 87.50 prints 12.50. A return prints a notice line instead.
      if (sIsRed.ToLower() == "false")
      {
        decimal decChange = Convert.ToDecimal(DataSet.Tables[MainTableName].Rows[0]["RealAmount"]) - Convert.ToDecimal(DataSet.Tables[MainTableName].Rows[0]["PTAmount"]);
        objFile.WriteLine("实收金额:{0,10}  找零:{1,6}", Convert.ToDecimal(DataSet.Tables[MainTableName].Rows[0]["RealAmount"]).ToString("#######.00"), decChange.ToString("###.00"));
      }
      else
        objFile.WriteLine("此单据为退货单，请收银员妥善保管!");

      sTrail=GetPOSOptionString("Trail","");
      string[] sprintTrail=sTrail.Split(new char[]{'\n'});
      for(int k2=0;k2<sprintTrail.Length;k2++)
        objFile.WriteLine(sprintTrail[k2]);

      // The bill ends with blank lines as wide as the 32-character separators.
      objFile.WriteLine("                                ");
      objFile.WriteLine("                                ");
      objFile.WriteLine("                                ");
      objFile.WriteLine("                                ");
      objFile.WriteLine("                                ");

      objFile.Close();
 
      #region 打印过程
      try 
      {
        // Print.bat runs without a window, and the wait stops after 5 seconds (5000 ms) even if it
        // is still running. True is returned either way; only a failure to start returns false.
        Process Ps=new Process();//定义Process类对象Ps，封装已启动的进程
        Ps.EnableRaisingEvents=true;
        Ps.StartInfo.FileName=sPath+"\\Print.bat";
        Ps.StartInfo.WindowStyle=ProcessWindowStyle.Hidden;//创建无窗口的进程
        Ps.Start();//启动进程
        Ps.WaitForExit( 1000 * 5);//等待所启动进程完成来等待指定的毫秒数，或直到发生异常
        Ps.Close();
        return true;
      }
      catch 
      {
        MessageBox.Show("打印收款单据失败！","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
        return false;
      }
      #endregion

    }
    #endregion

          #region 公共方法

          /// <summary>
          /// 选择销售记录的出库仓库
          /// </summary>
          /// <param name="bAnswer"></param>
          private void DSelectStorehouse(bool bAnswer)
          {
              // With "CheckStorehouse" on, a storehouse can be chosen only for a loaded,
              // unaccounted sheet that has no lines yet; otherwise a message names the failed
              // condition. With the option off, a message appears only when bAnswer is true.
              if (GetPOSOptionBool("CheckStorehouse", false))
                  if (DataSet.Tables[MainTableName].Rows.Count > 0)
                      if (DataSet.Tables["OutSheetDetail"].Rows.Count == 0)
                      {
                          if (GetPOSOptionBool("CheckStorehouse", false))
                              if (Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsAcc"]))
                                  MessageBox.Show("该单据已经入账,不能进行选择仓库操作", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                              else
                              {
                                  SelectStorehouse frm = new SelectStorehouse();
                                  frm.ShowDialog();
                                  frm.Dispose();
                                  // The choice is read from SelectStorehouse.sStorehouseID after
                                  // the dialog closes; a null or empty value keeps the current
                                  // storehouse.
                                  if (SelectStorehouse.sStorehouseID != null && SelectStorehouse.sStorehouseID != "")
                                      DataSet.Tables[MainTableName].Rows[0]["StorehouseID"] = SelectStorehouse.sStorehouseID;
                              }
                      }
                      else
                          MessageBox.Show("销售明细记录已存在，请在删除销售明细记录后执行选择仓库操作", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                  else
                      MessageBox.Show("没有销售记录可供处理，不能执行选择仓库操作", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
              else
                  if (bAnswer)
                      MessageBox.Show("前台参数设置不允许执行选择仓库操作", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
          }
          #endregion

          #region 可覆盖的公共方法

          public void OperateToRow()
          {
              try
              {
                  // The typed number is 1-based and sets the row of the grid for the current
                  // state, so 5 selects index 4. Non-numeric text shows a message, and states
                  // without a case do nothing.
                  int i = Convert.ToInt32(tBProductCode.Text);
                  switch (GetGridState())
                  {
                      case States.SaleList:
                          tdb.Row = i - 1;
                          break;
                      case States.SelectCustomer:
                          TDBGridC.Row = i - 1;
                          break;
                      case States.SelectLeaguer:
                          TDBGridL.Row = i - 1;
                          break;
                      case States.SelectEmployee:
                          TDBGridE.Row = i - 1;
                          break;
                      case States.SelectProduct:
                          TDBGridSP.Row = i - 1;
                          break;
                  }
              }
              catch
              {
                  MessageBox.Show("在选择‘记录’前应填写正确的行数", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
              }
              Application.DoEvents();
              tBProductCode.Text = "";
          }

          public void OperateDeleteRow()
          {
              // Deletion is refused while a save or print holds bPrintOrAcc and outside the
              // sale-list view.
              if (bPrintOrAcc)
                  return;
              if (GetGridState() != States.SaleList)
                  return;
              // The selected index is kept before deletion so the selection can move up one line
              // afterwards.
              int i = tdb.Row;
              try
              {
                  // The "DeleteID" option defaults to true, so deletion is allowed unless the
                  // option turns it off.
                  if (!GetPOSOptionBool("DeleteID", true))
                  {
                      MessageBox.Show("后台参数设置不允许删除销售记录", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                      tBProductCode.Text = "";
                      return;
                  }
                  // Unless the database version name is "medicine", return sheets refuse deletion;
                  // recipe sheets and accounted sheets refuse it in every case.
                  if (Business.Sys.Version.DBVerName.ToLower() != "medicine")
                  {
                      // 销售单是退货单时，不能删除销售记录
                      if (Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsRed"]))
                      {
                          MessageBox.Show("该单据是退货单,不能删除当前记录", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                          return;
                      }
                  }
                  if (DataSet.Tables[MainTableName].Columns.Contains("IsRecipe"))
                  {
                      if (Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsRecipe"]))
                      {
                          MessageBox.Show("处方药销售单不允许删除销售记录", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                          tBProductCode.Text = "";
                          return;
                      }
                  }

                  // 销售单已经入账时，不能删除销售记录
                  if (Convert.ToBoolean(DataSet.Tables[MainTableName].Rows[0]["IsAcc"]))
                  {
                      MessageBox.Show("该单据已经入账,不能修改删除销售记录", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                      return;
                  }

                  // 删除本地的记录
                  if (DataSet.Tables[strChildTableName].Rows.Count > 0)
                  {
                      // 删除前判断单据是否已被别人入账
                      if (IsAcc())
                      {
                          // IsAcc() is asked just before deleting, in addition to the IsAcc column
                          // on the local row checked above.
                          MessageBox.Show("该单据已经被别人入账，不能删除", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                          return;
                      }

                      // 删除数据库中的销售明细记录
                      if (bIsRecipeSheet)
                      {
                          // For recipe lines, Quantity, Amount and PackagRef are kept before the
                          // line goes. It is deleted from RecipeSheetDetail, then locally, and
                          // AcceptChanges leaves no pending deletion in the table. The totals are
                          // then adjusted with the old values paired with zeros.
                          decimal decQuantity = Convert.ToDecimal(DataSet.Tables[strChildTableName].Rows[tdb.Row]["Quantity"]);
                          decimal decAmount = Convert.ToDecimal(DataSet.Tables[strChildTableName].Rows[tdb.Row]["Amount"]);
                          decimal decPackagRef = Convert.ToDecimal(DataSet.Tables[strChildTableName].Rows[tdb.Row]["PackagRef"]);
                          string strSql = "Delete RecipeSheetDetail Where SheetDetailID = '" + DataSet.Tables[strChildTableName].Rows[tdb.Row]["SheetDetailID"].ToString().Replace("'", "''") + "'";
                          DAP.ExecuteSQL(User.HostName, strSql);
                          DataSet.Tables[strChildTableName].Rows[tdb.Row].Delete();
                          DataSet.Tables[strChildTableName].AcceptChanges();
                          // 重新计算总金额
                          ChangePTAmountQuantityRecipe(decQuantity, 0, decAmount, 0, decPackagRef);
                      }
                      else
                      {
                          // Sale lines work the same way: the line is deleted from OutSheetDetail,
                          // and the old Quantity, PTAmount, Amount and TaxAmount are passed
                          // against zeros to ChangePTAmountQuantity.
                          decimal decQuantity = Convert.ToDecimal(DataSet.Tables[strChildTableName].Rows[i]["Quantity"]);
                          decimal decPTAmount = Convert.ToDecimal(DataSet.Tables[strChildTableName].Rows[i]["PTAmount"]);
                          decimal decAmount = Convert.ToDecimal(DataSet.Tables[strChildTableName].Rows[i]["Amount"]);
                          decimal decTaxAmount = Convert.ToDecimal(DataSet.Tables[strChildTableName].Rows[i]["TaxAmount"]);

                          string strSql = "Delete OutSheetDetail Where SheetDetailID = '" + DataSet.Tables[strChildTableName].Rows[i]["SheetDetailID"].ToString().Replace("'", "''") + "'";
                          DAP.ExecuteSQL(User.HostName, strSql);
                          DataSet.Tables[strChildTableName].Rows[tdb.Row].Delete();
                          DataSet.Tables[strChildTableName].AcceptChanges();

                          // 重新计算总金额

                          ChangePTAmountQuantity(decQuantity, 0, decPTAmount, 0, decAmount, 0, decTaxAmount, 0);
                      }
                      // The selection moves to the previous line; after deleting the first line it
                      // is left where the grid puts it.
                      if (i > 0)
                          tdb.Row = i - 1;
                      else
                          return;
                  }
                  else
                  {
                      MessageBox.Show("没有可供删除的销售记录", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                  }
              }
              catch (Exception e)
              {
                  MessageBox.Show("删除销售记录错误: " + e.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
              }
              finally
              {
                  // Runs on every path inside the try, including the early returns, so the input
                  // box is always emptied once the checks start.
                  Application.DoEvents();
                  tBProductCode.Text = "";
              }
          }

          #endregion
  }
}
