/*
 * A fixed dialog with no control box that opens centred on the screen and shows one centred label.
 * The BackText setter replaces the label text and repaints it at once, so a caller can change the
 * message while other work runs.
 */
namespace Business.BusinessPOS
{
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Business.Sys;

	/// <summary>
	/// 淡入淡出特效使用背景
	/// </summary>
	public class POSBack : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.ComponentModel.IContainer components= null;
		/// <summary>
		/// Refresh repaints the label immediately instead of waiting for the message loop, so the
		/// new text shows even while the UI thread is busy.
		/// </summary>
		public string BackText{
			set
			{
				label1.Text= value;
				label1.Refresh();
			}
		}
		public POSBack()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components!= null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1= new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Font= new System.Drawing.Font("宋体", 9F);
			this.label1.ForeColor= System.Drawing.SystemColors.WindowText;
			this.label1.Location= new System.Drawing.Point(0, 64);
			this.label1.Name= "label1";
			this.label1.Size= new System.Drawing.Size(408, 23);
			this.label1.TabIndex= 0;
			this.label1.TextAlign= System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// POSBack
			// 
			this.AutoScaleBaseSize= new System.Drawing.Size(6, 14);
			this.BackColor= System.Drawing.SystemColors.Control;
			this.ClientSize= new System.Drawing.Size(402, 169);
			this.ControlBox= false;
			this.Controls.Add(this.label1);
			this.Cursor= System.Windows.Forms.Cursors.Default;
			this.FormBorderStyle= System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.ImeMode= System.Windows.Forms.ImeMode.Off;
			this.MaximizeBox= false;
			this.MinimizeBox= false;
			this.Name= "POSBack";
			this.ShowInTaskbar= false;
			this.StartPosition= System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text= "请稍侯";
			this.ResumeLayout(false);

		}
		#endregion
	
		public void SetBackText(string inText)
		{
			BackText = inText;
		}
	}
}
