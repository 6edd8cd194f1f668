/*
 * Wraps the native SiInterface.dll medical-insurance functions for the POS. The string-taking
 * public methods encode each argument with the system default encoding into a byte buffer, or fall
 * back to a zero-filled buffer when it is null or blank. The underscore-suffixed private helpers
 * end the inputs with a NUL through Sz, pin every buffer with fixed, and call the native export.
 * Output text comes back in fixed-size caller buffers that BytesToString decodes, and output
 * numbers come back through pointers to locals copied into out parameters. ReadCard does its own
 * pinning around SiRegister. Init, Exit and the raw PreSettle are exposed as plain public externs.
 * Every native integer return value is passed back unchanged.
 */
using System;

namespace Business.BusinessPOS
{
	/// <summary>
	/// Medicare
	/// </summary>
	public partial class Medicare
	{
		/// <summary>
		/// The export is looked up by name in SiInterface.dll when first called.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "SiInterface.dll" )]
		public extern static int Init();
		/// <summary>
		/// Called only from ReadCard, which supplies the output buffers and the address of a local
		/// double.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "SiInterface.dll" )]
		private extern unsafe static int SiRegister(byte* tradeNO, byte* opeName, byte* employeeID, byte* icCardNO, byte* name, byte* sex, double* accRemain);
		[System.Runtime.InteropServices.DllImport( "SiInterface.dll" )]
		private extern unsafe static int GetApplyFlag(byte* medCode, int compareFlag, byte* applyFlag, byte* recipeMedFlag);
		[System.Runtime.InteropServices.DllImport( "SiInterface.dll" )]
		private extern unsafe static int FetchMedicineMes(byte* hiChargeType, byte* memoricCode, byte* medMesSet);
		/// <summary>
		/// Public, so it can be called directly with pointers, and it is also wrapped by
		/// _PreSettle.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "SiInterface.dll" )]
		extern public unsafe static int PreSettle(byte* tradeNO,int settleKind, byte* badBillNO, double* ownPay, double* amount, double* icCardPay, double* cashPay);
		[System.Runtime.InteropServices.DllImport( "SiInterface.dll" )]
		private extern unsafe static int InsertMedicineItem(byte* tradeNO,byte* hiChargeType, byte* itemID, byte* itemName, byte* applyFlag, double unitPrice, double quantity, byte* unit, double amount, byte* form, byte* opeName, byte* recipeNO);
		[System.Runtime.InteropServices.DllImport( "SiInterface.dll" )]
		private extern unsafe static int Settle(byte* tradeNO,int settleKind,byte* billNO,byte* badBillNO,byte* opeName,double* ownPay,double* amount,double* icCardPay, double* cashPay);
		[System.Runtime.InteropServices.DllImport( "SiInterface.dll" )]
		private extern unsafe static int MonthCostStat(int opeType, byte* yearMonth, byte* opeName, byte* orgCode, byte* orgName, byte* bankName, byte* bankAccNO, int *tradeTimes, double *amount, double *icCardPay, double *cashPay, byte* staterName, byte* statDate);
		[System.Runtime.InteropServices.DllImport( "SiInterface.dll" )]
		public extern static int Exit();

		/// <summary>
		/// Makes two passes: the first counts the nonzero bytes, the second copies them into an
		/// array of exactly that size. The result is decoded with the default encoding. Every zero
		/// byte is dropped wherever it sits, so {0x41,0x42,0,0} gives "AB", and a buffer left all
		/// zero gives "".
		/// </summary>
		private static string BytesToString(byte[] bytes)
		{
			System.Text.Encoding encoding = System.Text.Encoding.Default;
			int i = 0;
			for(int k = 0;k < bytes.Length;k++)
				if(bytes[k] != 0)
					i++;
			byte[] nonZero = new byte[i];
			i = 0;
            for (int k = 0; k < bytes.Length; k++)
                if (bytes[k] != 0)
                    nonZero[i++] = bytes[k];
			return encoding.GetString(nonZero);
		}
		//获取医保项目限制类型接口
		public static int _GetApplyFlag(string strmedCode,int icompareFlag,out string strapplyFlag,out string strrecipeMedFlag)
		{
			// Fixed 50-byte buffers. The two output buffers give the native side room to write its
			// flags. When strmedCode is null or blank, the 50 zero bytes act as an empty C string.
			byte[] MedCode = new byte[50];
			byte[] ApplyFlag = new byte[50];
			byte[] RecipeMedFlag = new byte[50];
			System.Text.Encoding code = System.Text.Encoding.Default;

			// No terminator is added here; GetApplyFlag_ appends one through Sz.
			if(strmedCode != null && strmedCode.Trim() != "") MedCode = code.GetBytes(strmedCode);
			int RetVal = GetApplyFlag_(MedCode,icompareFlag,ApplyFlag,RecipeMedFlag);
			strapplyFlag = BytesToString(ApplyFlag);
			strrecipeMedFlag = BytesToString(RecipeMedFlag);
			return RetVal;
		}
		//医保药品明细对照接口
		public static int _FetchMedicineMes(string strhiChargeType,string strmemoricCode,out string strmedMesSet)
		{
			// 200-byte buffers. MedMesSet receives the native result, and the two inputs fall back
			// to all-zero buffers when blank.
			byte[] HiChargeType = new byte[200];
			byte[] MemoricCode = new byte[200];
			byte[] MedMesSet = new byte[200];
			System.Text.Encoding code = System.Text.Encoding.Default;

			if(strhiChargeType != null && strhiChargeType.Trim() != "") HiChargeType = code.GetBytes(strhiChargeType);
			if(strmemoricCode != null && strmemoricCode.Trim() != "") MemoricCode = code.GetBytes(strmemoricCode);
			int RetVal = FetchMedicineMes_(HiChargeType,MemoricCode,MedMesSet);
			strmedMesSet = BytesToString(MedMesSet);
			
			return RetVal;
		}

		public static int _InsertMedicineItem(string strtradeNO,string strhiChargeType, string stritemID, string stritemName, string strapplyFlag, double unitPrice, double quantity, string strunit, double amount, string strform, string stropeName, string strrecipeNO)
		{
			// Each default is one zero byte, an empty C string, used when the matching argument is
			// null, empty or only whitespace. Sz leaves such a buffer as it is because its last
			// byte is already zero.
			byte[] TradeNO = new byte[1];
			byte[] HiChargeType = new byte[1];
			byte[] ItemID = new byte[1];
			byte[] ItemName = new byte[1];
			byte[] ApplyFlag = new byte[1];
			byte[] Unit = new byte[1];
			byte[] Form = new byte[1];
			byte[] OpeName = new byte[1];
			byte[] RecipeNO = new byte[1];

			System.Text.Encoding code = System.Text.Encoding.Default;
			if(strtradeNO != null && strtradeNO.Trim() != "") TradeNO = code.GetBytes(strtradeNO);
			if(strhiChargeType != null && strhiChargeType.Trim() != "") HiChargeType = code.GetBytes(strhiChargeType);
			if(stritemID != null && stritemID.Trim() != "") ItemID = code.GetBytes(stritemID);
			if(stritemName != null && stritemName.Trim() != "") ItemName = code.GetBytes(stritemName);
			if(strapplyFlag != null && strapplyFlag.Trim() != "") ApplyFlag = code.GetBytes(strapplyFlag);
			if(strunit != null && strunit.Trim() != "") Unit = code.GetBytes(strunit);
			if(strform != null && strform.Trim() != "") Form = code.GetBytes(strform);
			if(stropeName != null && stropeName.Trim() != "") OpeName = code.GetBytes(stropeName);
			if(strrecipeNO != null && strrecipeNO.Trim() != "") RecipeNO = code.GetBytes(strrecipeNO);

			// The three numeric values are passed by value. Only the byte buffers go through the
			// pinning helper.
			return InsertMedicineItem_(TradeNO,HiChargeType,ItemID,ItemName,ApplyFlag,unitPrice,quantity,Unit,amount,Form,OpeName,RecipeNO);
		}

		public static int _PreSettle(string strtradeNO, int settleKind, string strbadBillNO, out double ownPay, out double amount, out double icCardPay, out double cashPay)
		{
			// Same one-zero-byte defaults as the other input wrappers. The four amounts are filled
			// by the native call through PreSettle_.
			byte[] TradeNO = new byte[1];
			byte[] BadBillNO = new byte[1];
			System.Text.Encoding code = System.Text.Encoding.Default;

			if(strtradeNO != null && strtradeNO.Trim() != "") TradeNO = code.GetBytes(strtradeNO);
			if(strbadBillNO != null && strbadBillNO.Trim() != "") BadBillNO = code.GetBytes(strbadBillNO);
			return PreSettle_(TradeNO,settleKind,BadBillNO,out ownPay,out amount,out icCardPay,out cashPay);
		}
		public static int _Settle(string strtradeNO, int settleKind, string strbillNO, string strbadBillNO, string stropeName, out double ownPay, out double amount, out double icCardPay, out double cashPay)
		{
			// Four text inputs with one-zero-byte defaults. The four amounts come back through
			// Settle_.
			byte[] TradeNO = new byte[1];
			byte[] BillNO = new byte[1];
			byte[] BadBillNO = new byte[1];
			byte[] OpeName = new byte[1];

			System.Text.Encoding code = System.Text.Encoding.Default;

			if(strtradeNO != null && strtradeNO.Trim() != "") TradeNO = code.GetBytes(strtradeNO);
			if(strbillNO != null && strbillNO.Trim() != "") BillNO = code.GetBytes(strbillNO);
			if(strbadBillNO != null && strbadBillNO.Trim() != "") BadBillNO = code.GetBytes(strbadBillNO);
			if(stropeName != null && stropeName.Trim() != "") OpeName = code.GetBytes(stropeName);


			return Settle_(TradeNO,settleKind,BillNO,BadBillNO,OpeName,out ownPay,out amount,out icCardPay,out cashPay);
		}
		public static int _MonthCostStat(int opeType,string stryearMonth,string stropeName,out string strorgCode, out string strorgName, out string strbankName, out string strbankAccNO, out int tradeTimes, out double amount, out double icCardPay, out double cashPay, out string strstaterName, out string strstatDate)
		{

			// YearMonth and OpeName are inputs. The other six 100-byte buffers are native output
			// areas, decoded after the call.
			byte[] YearMonth = new byte[100];
			byte[] OpeName = new byte[100];
			byte[] OrgCode = new byte[100];
			byte[] OrgName = new byte[100];
			byte[] BankName = new byte[100];
			byte[] BankAccNO = new byte[100];
			byte[] StaterName = new byte[100];
			byte[] StatDate = new byte[100];

			System.Text.Encoding code = System.Text.Encoding.Default;

			if(stryearMonth != null && stryearMonth.Trim() != "") YearMonth = code.GetBytes(stryearMonth);
			if(stropeName != null && stropeName.Trim() != "") OpeName = code.GetBytes(stropeName);


			// The five numeric outputs, tradeTimes through cashPay, are set by MonthCostStat_ from
			// locals whose addresses went to the native side.
			int retVal = MonthCostStat_(opeType,YearMonth,OpeName,OrgCode,OrgName,BankName,BankAccNO,out tradeTimes,out amount,out icCardPay,out cashPay,StaterName,StatDate);
			strorgCode = BytesToString(OrgCode);
			strorgName = BytesToString(OrgName);
			strbankName = BytesToString(BankName);
			strbankAccNO = BytesToString(BankAccNO);
			strstaterName = BytesToString(StaterName);
			strstatDate = BytesToString(StatDate);
			return retVal;
		}
	
		
		
		#region PreSave
		private unsafe static int GetApplyFlag_(byte[] medCode,int compareFlag,byte[] applyFlag,byte[] recipeMedFlag)
		{

			// Returns -1 without calling the native side when any buffer is empty, because &arr[0]
			// needs at least one element.
			if(medCode.Length == 0 || applyFlag.Length == 0 || recipeMedFlag.Length == 0) return -1;
			// Only the input is terminated. The output buffers are passed exactly as the caller
			// sized them.
			medCode = Sz(medCode);
			// Pinning keeps the garbage collector from moving the arrays while native code holds
			// the pointers. The pointers are valid only inside this block.
			fixed (byte* pmedCode =&medCode[0])
			fixed (byte* papplyFlag = &applyFlag[0])
			fixed (byte* precipeMedFlag = &recipeMedFlag[0])
			{
				return GetApplyFlag(pmedCode,compareFlag,papplyFlag,precipeMedFlag);
			}
			
		}

		private  unsafe static int FetchMedicineMes_(byte[] hiChargeType,byte[] memoricCode,byte[] medMesSet)
		{
			// Sz makes both inputs at least one byte long, so indexing element 0 below is valid
			// for them. medMesSet is the caller's 200-byte output buffer.
			hiChargeType = Sz(hiChargeType);
			memoricCode = Sz(memoricCode);

			fixed (byte* phiChargeType =&hiChargeType[0])
				fixed (byte* pmemoricCode = &memoricCode[0])
					fixed (byte* pmedMesSet = &medMesSet[0])
					{
						return FetchMedicineMes(phiChargeType,pmemoricCode,pmedMesSet);
					}
			
			
		}

		private  unsafe static int InsertMedicineItem_(byte[] tradeNO,byte[] hiChargeType, byte[] itemID, byte[] itemName, byte[] applyFlag, double unitPrice, double quantity, byte[] unit, double amount, byte[] form, byte[] opeName, byte[] recipeNO)
		{
			// Every text argument is NUL-terminated before pinning. The doubles need no
			// conversion.
			tradeNO = Sz(tradeNO); hiChargeType = Sz(hiChargeType); itemID = Sz(itemID); itemName = Sz(itemName);
			applyFlag = Sz(applyFlag); unit = Sz(unit); form = Sz(form); opeName = Sz(opeName); recipeNO = Sz(recipeNO);
			fixed (byte* ptradeNO =&tradeNO[0])
				fixed (byte* phiChargeType =&hiChargeType[0])
				fixed (byte* pitemId = &itemID[0])
				fixed (byte* pitemName = &itemName[0])
				fixed (byte* papplyFlag = &applyFlag[0])
				fixed (byte* punit = &unit[0])
				fixed (byte* pform = &form[0])
				fixed (byte* popeName = &opeName[0])
					fixed (byte* precipeNO = &recipeNO[0])
					{
						return InsertMedicineItem(ptradeNO, phiChargeType, pitemId, pitemName, papplyFlag, unitPrice, quantity, punit, amount, pform, popeName, precipeNO);
					}
			
		}


		// A copy of an input buffer with a NUL at the end, for the C side that reads C strings.
		private static byte[] Sz(byte[] b)
		{
			// When the last byte is already zero, the same array is returned, so a one-byte {0}
			// default passes through untouched.
			if(b.Length > 0 && b[b.Length - 1] == 0) return b;
			// Otherwise a buffer one byte longer is made, and its new last byte stays zero from
			// initialization. Example: {0x41,0x42} becomes {0x41,0x42,0}, and an empty array
			// becomes {0}.
			byte[] r = new byte[b.Length + 1];
			Array.Copy(b, r, b.Length);
			return r;
		}

		//读医保卡
		public unsafe static int ReadCard(string tradeNO, string opeName, out string employeeID, out string icCardNO, out string name, out string sex, out double accRemain)
		{
			System.Text.Encoding code = System.Text.Encoding.Default;
			// Null inputs are treated as empty strings, which end up as the one-byte buffer {0}.
			byte[] TradeNO = Sz(code.GetBytes(tradeNO == null ? "" : tradeNO));
			byte[] OpeName = Sz(code.GetBytes(opeName == null ? "" : opeName));
			// 64-byte output buffers for the four text results of the card read.
			byte[] EmployeeID = new byte[64];
			byte[] IcCardNO = new byte[64];
			byte[] Name = new byte[64];
			byte[] Sex = new byte[64];
			// A local whose address can be passed directly. An out parameter would need pinning
			// first, so the value is copied to accRemain after the call.
			double remain = 0;
			int ret;
			fixed (byte* ptradeNO = &TradeNO[0])
			fixed (byte* popeName = &OpeName[0])
			fixed (byte* pemployeeID = &EmployeeID[0])
			fixed (byte* picCardNO = &IcCardNO[0])
			fixed (byte* pname = &Name[0])
			fixed (byte* psex = &Sex[0])
			{
				ret = SiRegister(ptradeNO, popeName, pemployeeID, picCardNO, pname, psex, &remain);
			}
			// Decoded after the fixed block ends. The arrays are still managed objects, so reading
			// them needs no pin.
			employeeID = BytesToString(EmployeeID);
			icCardNO = BytesToString(IcCardNO);
			name = BytesToString(Name);
			sex = BytesToString(Sex);
			accRemain = remain;
			return ret;
		}

		private unsafe static int PreSettle_(byte[] tradeNO, int settleKind, byte[] badBillNO, out double ownPay, out double amount, out double icCardPay, out double cashPay)
		{
			tradeNO = Sz(tradeNO);
			badBillNO = Sz(badBillNO);
			// Locals start at 0 so every out parameter is assigned even if the native call leaves
			// a value unwritten.
			double own = 0, amt = 0, card = 0, cash = 0;
			int ret;
			// Both inputs are non-empty after Sz, so taking element 0 is valid.
			fixed (byte* ptradeNO = &tradeNO[0])
			fixed (byte* pbadBillNO = &badBillNO[0])
			{
				ret = PreSettle(ptradeNO, settleKind, pbadBillNO, &own, &amt, &card, &cash);
			}
			ownPay = own; amount = amt; icCardPay = card; cashPay = cash;
			return ret;
		}

		private unsafe static int Settle_(byte[] tradeNO, int settleKind, byte[] billNO, byte[] badBillNO, byte[] opeName, out double ownPay, out double amount, out double icCardPay, out double cashPay)
		{
			tradeNO = Sz(tradeNO);
			billNO = Sz(billNO);
			badBillNO = Sz(badBillNO);
			opeName = Sz(opeName);
			// Same local-then-copy pattern as PreSettle_, with two more text inputs.
			double own = 0, amt = 0, card = 0, cash = 0;
			int ret;
			fixed (byte* ptradeNO = &tradeNO[0])
			fixed (byte* pbillNO = &billNO[0])
			fixed (byte* pbadBillNO = &badBillNO[0])
			fixed (byte* popeName = &opeName[0])
			{
				ret = Settle(ptradeNO, settleKind, pbillNO, pbadBillNO, popeName, &own, &amt, &card, &cash);
			}
			ownPay = own; amount = amt; icCardPay = card; cashPay = cash;
			return ret;
		}

		private unsafe static int MonthCostStat_(int opeType, byte[] yearMonth, byte[] opeName, byte[] orgCode, byte[] orgName, byte[] bankName, byte[] bankAccNO, out int tradeTimes, out double amount, out double icCardPay, out double cashPay, byte[] staterName, byte[] statDate)
		{
			yearMonth = Sz(yearMonth);
			opeName = Sz(opeName);
			// Locals stand in for the out parameters so their addresses can be given to the native
			// call.
			int times = 0;
			double amt = 0, card = 0, cash = 0;
			int ret;
			// All eight buffers are pinned together. The six output buffers are the caller's
			// 100-byte arrays and are not passed through Sz.
			fixed (byte* pyearMonth = &yearMonth[0])
			fixed (byte* popeName = &opeName[0])
			fixed (byte* porgCode = &orgCode[0])
			fixed (byte* porgName = &orgName[0])
			fixed (byte* pbankName = &bankName[0])
			fixed (byte* pbankAccNO = &bankAccNO[0])
			fixed (byte* pstaterName = &staterName[0])
			fixed (byte* pstatDate = &statDate[0])
			{
				ret = MonthCostStat(opeType, pyearMonth, popeName, porgCode, porgName, pbankName, pbankAccNO, &times, &amt, &card, &cash, pstaterName, pstatDate);
			}
			// The counters are copied out only after the native call returns.
			tradeTimes = times; amount = amt; icCardPay = card; cashPay = cash;
			return ret;
		}
		#endregion
	}
}
