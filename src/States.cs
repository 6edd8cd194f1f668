namespace Business.BusinessPOS
{
	/// <summary>
	/// 阳光精英POS系统的状态
	/// </summary>
	internal enum States
	{
		/// <summary>商品查询
		/// </summary>
		SelectProduct = 0,
		/// <summary>营业员选择
		/// </summary>
		SelectEmployee,
		/// <summary>客户选择
		/// </summary>
		SelectCustomer,
		/// <summary>会员选择
		/// </summary>
		SelectLeaguer,
		/// <summary>销售单会员
		/// </summary>
		SaleList,
		/// <summary>选择配方单
		/// </summary>
		SelectRecipeSheet,
		/// <summary>选择单位
		/// </summary>
		SelectUnit,
	}

}
