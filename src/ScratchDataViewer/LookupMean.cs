using System;
using System.Globalization;
using System.Windows.Forms;

namespace ScratchDataViewer {
	/// <summary>
	/// Looks up the mean normal load at a position along the scratch, in mm from its start,
	/// averaged over a radius in mm.
	/// </summary>
	public class LookupMean : System.Windows.Forms.Form {
		private ScratchData data;

		private System.Windows.Forms.Label labelPosition;
		private System.Windows.Forms.Label labelRadius;
		private System.Windows.Forms.Label labelMean;
		private System.Windows.Forms.TextBox textBoxPosition;
		private System.Windows.Forms.TextBox textBoxRadius;
		private System.Windows.Forms.Label labelMeanValue;
		private System.Windows.Forms.Button buttonLookup;

		public LookupMean(ref ScratchData data) {
			this.data = data;
			InitializeComponent();
		}

		private void buttonLookup_Click(object sender, System.EventArgs e) {
			double position, radius;
			if(!double.TryParse(textBoxPosition.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out position) ||
			   !double.TryParse(textBoxRadius.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out radius)) {
				MessageBox.Show("Enter the position and the radius in mm as numbers.");
				return;
			}
			labelMeanValue.Text = string.Format("{0:0.000}", data.CalculateMeanAtScratchPosition(position, radius));
		}

		private void InitializeComponent() {
			this.labelPosition = new System.Windows.Forms.Label();
			this.labelRadius = new System.Windows.Forms.Label();
			this.labelMean = new System.Windows.Forms.Label();
			this.textBoxPosition = new System.Windows.Forms.TextBox();
			this.textBoxRadius = new System.Windows.Forms.TextBox();
			this.labelMeanValue = new System.Windows.Forms.Label();
			this.buttonLookup = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.labelPosition.AutoSize = true;
			this.labelPosition.Location = new System.Drawing.Point(12, 15);
			this.labelPosition.Name = "labelPosition";
			this.labelPosition.Text = "Position (mm)";
			this.labelRadius.AutoSize = true;
			this.labelRadius.Location = new System.Drawing.Point(12, 41);
			this.labelRadius.Name = "labelRadius";
			this.labelRadius.Text = "Radius (mm)";
			this.labelMean.AutoSize = true;
			this.labelMean.Location = new System.Drawing.Point(12, 67);
			this.labelMean.Name = "labelMean";
			this.labelMean.Text = "Mean Normal Load (N)";
			this.textBoxPosition.Location = new System.Drawing.Point(140, 12);
			this.textBoxPosition.Name = "textBoxPosition";
			this.textBoxPosition.Size = new System.Drawing.Size(80, 20);
			this.textBoxRadius.Location = new System.Drawing.Point(140, 38);
			this.textBoxRadius.Name = "textBoxRadius";
			this.textBoxRadius.Size = new System.Drawing.Size(80, 20);
			this.labelMeanValue.AutoSize = true;
			this.labelMeanValue.Location = new System.Drawing.Point(140, 67);
			this.labelMeanValue.Name = "labelMeanValue";
			this.labelMeanValue.Text = "-";
			this.buttonLookup.Location = new System.Drawing.Point(145, 90);
			this.buttonLookup.Name = "buttonLookup";
			this.buttonLookup.Size = new System.Drawing.Size(75, 23);
			this.buttonLookup.Text = "Lookup";
			this.buttonLookup.Click += new System.EventHandler(this.buttonLookup_Click);
			this.AcceptButton = this.buttonLookup;
			this.ClientSize = new System.Drawing.Size(234, 125);
			this.Controls.Add(this.labelPosition);
			this.Controls.Add(this.labelRadius);
			this.Controls.Add(this.labelMean);
			this.Controls.Add(this.textBoxPosition);
			this.Controls.Add(this.textBoxRadius);
			this.Controls.Add(this.labelMeanValue);
			this.Controls.Add(this.buttonLookup);
			this.Name = "LookupMean";
			this.Text = "Lookup Mean";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
