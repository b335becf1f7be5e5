using System;
using System.Windows.Forms;

namespace ScratchDataViewer {
	/// <summary>
	/// Names the program and its version.
	/// </summary>
	public class SDVAbout : System.Windows.Forms.Form {
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.Label labelVersion;

		public SDVAbout() {
			InitializeComponent();
			labelVersion.Text = "Version " + typeof(SDVAbout).Assembly.GetName().Version.ToString();
		}

		private void InitializeComponent() {
			this.labelName = new System.Windows.Forms.Label();
			this.labelVersion = new System.Windows.Forms.Label();
			this.SuspendLayout();
			this.labelName.AutoSize = true;
			this.labelName.Location = new System.Drawing.Point(12, 15);
			this.labelName.Name = "labelName";
			this.labelName.Text = "Scratch Data Viewer";
			this.labelVersion.AutoSize = true;
			this.labelVersion.Location = new System.Drawing.Point(12, 40);
			this.labelVersion.Name = "labelVersion";
			this.ClientSize = new System.Drawing.Size(220, 70);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.labelVersion);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "SDVAbout";
			this.Text = "About";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
