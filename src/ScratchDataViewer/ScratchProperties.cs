using System;
using System.Windows.Forms;

namespace ScratchDataViewer {
	/// <summary>
	/// Shows the header values of the loaded scratch data; the data viewer fills in the value
	/// labels.
	/// </summary>
	public class ScratchProperties : System.Windows.Forms.Form {
		public System.Windows.Forms.Label labelVersion;
		public System.Windows.Forms.Label labelLength;
		public System.Windows.Forms.Label label1Velocity;
		public System.Windows.Forms.Label labelCaptureRate;
		public System.Windows.Forms.Label labelStartLoad;
		public System.Windows.Forms.Label labelEndLoad;
		public System.Windows.Forms.Label labelMHC;
		public System.Windows.Forms.Label label1ScratchStart;
		public System.Windows.Forms.Label labelXLoadTare;
		public System.Windows.Forms.Label labelZLoadTare;
		public System.Windows.Forms.Label label1XPositionTare;
		public System.Windows.Forms.Label labelZDepthTare;
		public System.Windows.Forms.Label labelComments;

		public ScratchProperties() {
			InitializeComponent();
		}

		private System.Windows.Forms.Label AddRow(string caption, int row) {
			Label captionLabel = new Label();
			captionLabel.AutoSize = true;
			captionLabel.Location = new System.Drawing.Point(12, 12 + row * 22);
			captionLabel.Text = caption;
			this.Controls.Add(captionLabel);

			Label valueLabel = new Label();
			valueLabel.AutoSize = true;
			valueLabel.Location = new System.Drawing.Point(200, 12 + row * 22);
			valueLabel.Text = "-";
			this.Controls.Add(valueLabel);
			return valueLabel;
		}

		private void InitializeComponent() {
			this.SuspendLayout();
			this.labelVersion = AddRow("Data Version", 0);
			this.labelLength = AddRow("Scratch Length (mm)", 1);
			this.label1Velocity = AddRow("Scratch Rate (mm/s)", 2);
			this.labelCaptureRate = AddRow("Data Capture Rate (samples/s)", 3);
			this.labelStartLoad = AddRow("Start Load (N)", 4);
			this.labelEndLoad = AddRow("End Load (N)", 5);
			this.labelMHC = AddRow("MHC", 6);
			this.label1ScratchStart = AddRow("Scratch Start (sample)", 7);
			this.labelXLoadTare = AddRow("X Load Tare Value", 8);
			this.labelZLoadTare = AddRow("Z Load Tare Value", 9);
			this.label1XPositionTare = AddRow("X Position Tare Value", 10);
			this.labelZDepthTare = AddRow("Z Depth Tare Value", 11);
			this.labelComments = AddRow("Comments", 12);
			this.ClientSize = new System.Drawing.Size(450, 310);
			this.Name = "ScratchProperties";
			this.Text = "Scratch Properties";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
