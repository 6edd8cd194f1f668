/*
 * Text box that, when MaskType is CodeText, drops each typed character except ASCII letters,
 * digits, '-', '_', '.' and control characters, which pass so Backspace still works.
 */
using System.Windows.Forms;

namespace Business.Controls
{
	public enum MaskTypes
	{
		CodeText
	}

	/// <summary>
	/// 按掩码类型限制输入的文本框：CodeText 只接受字母、数字与 - _ .
	/// </summary>
	public class InputTextBox : TextBox
	{
		public MaskTypes MaskType { get; set; }

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (MaskType == MaskTypes.CodeText && !char.IsControl(e.KeyChar) && !IsCodeChar(e.KeyChar))
				e.Handled = true;
			base.OnKeyPress(e);
		}

		private static bool IsCodeChar(char c)
		{
			return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '-' || c == '_' || c == '.';
		}
	}
}
