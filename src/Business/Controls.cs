using System.Windows.Forms;

namespace Business.Controls
{
	public enum MaskTypes
	{
		CodeText
	}

	/// <summary>
	/// 按掩码类型限制输入的文本框
	/// </summary>
	public class InputTextBox : TextBox
	{
		public MaskTypes MaskType { get; set; }
	}
}
