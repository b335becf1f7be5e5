using System;
using System.Windows.Forms;

namespace ScratchDataViewer {
	public delegate void ExportParametersUpdatedHandler(int width, int height);

	/// <summary>
	/// Asks for the size of the exported chart image, prefilled with the chart's own size.
	/// </summary>
	public class ExportAsSettings : System.Windows.Forms.Form {
		public event ExportParametersUpdatedHandler ExportParametersUpdated;

		private System.Windows.Forms.Label labelWidth;
		private System.Windows.Forms.Label labelHeight;
		private System.Windows.Forms.TextBox textBoxWidth;
		private System.Windows.Forms.TextBox textBoxHeight;
		private System.Windows.Forms.Button buttonExport;

		public ExportAsSettings(int width, int height) {
			InitializeComponent();
			textBoxWidth.Text = width.ToString();
			textBoxHeight.Text = height.ToString();
		}

		private void buttonExport_Click(object sender, System.EventArgs e) {
			int width, height;
			// An entry that is no number passes 0, which the chart's save turns into 640 by 480.
			int.TryParse(textBoxWidth.Text, out width);
			int.TryParse(textBoxHeight.Text, out height);
			if(ExportParametersUpdated != null) {
				ExportParametersUpdated(width, height);
			}
			this.Close();
		}

		private void InitializeComponent() {
			this.labelWidth = new System.Windows.Forms.Label();
			this.labelHeight = new System.Windows.Forms.Label();
			this.textBoxWidth = new System.Windows.Forms.TextBox();
			this.textBoxHeight = new System.Windows.Forms.TextBox();
			this.buttonExport = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.labelWidth.AutoSize = true;
			this.labelWidth.Location = new System.Drawing.Point(12, 15);
			this.labelWidth.Name = "labelWidth";
			this.labelWidth.Text = "Width (pixels)";
			this.labelHeight.AutoSize = true;
			this.labelHeight.Location = new System.Drawing.Point(12, 41);
			this.labelHeight.Name = "labelHeight";
			this.labelHeight.Text = "Height (pixels)";
			this.textBoxWidth.Location = new System.Drawing.Point(100, 12);
			this.textBoxWidth.Name = "textBoxWidth";
			this.textBoxWidth.Size = new System.Drawing.Size(80, 20);
			this.textBoxHeight.Location = new System.Drawing.Point(100, 38);
			this.textBoxHeight.Name = "textBoxHeight";
			this.textBoxHeight.Size = new System.Drawing.Size(80, 20);
			this.buttonExport.Location = new System.Drawing.Point(105, 68);
			this.buttonExport.Name = "buttonExport";
			this.buttonExport.Size = new System.Drawing.Size(75, 23);
			this.buttonExport.Text = "Export ...";
			this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
			this.AcceptButton = this.buttonExport;
			this.ClientSize = new System.Drawing.Size(194, 103);
			this.Controls.Add(this.labelWidth);
			this.Controls.Add(this.labelHeight);
			this.Controls.Add(this.textBoxWidth);
			this.Controls.Add(this.textBoxHeight);
			this.Controls.Add(this.buttonExport);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ExportAsSettings";
			this.Text = "Export Chart As";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
