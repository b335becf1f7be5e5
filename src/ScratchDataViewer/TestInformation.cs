using System;
using System.Windows.Forms;

namespace ScratchDataViewer {
	/// <summary>
	/// Shows when the test was run and the comments recorded with it.
	/// </summary>
	public class TestInformation : System.Windows.Forms.Form {
		private System.Windows.Forms.Label labelTimeOfTest;
		private System.Windows.Forms.Label labelTimeOfTestValue;
		private System.Windows.Forms.Label labelComments;
		private System.Windows.Forms.TextBox textBoxComments;

		public TestInformation(ScratchData data) {
			InitializeComponent();
			labelTimeOfTestValue.Text = data.TimeOfTest;
			textBoxComments.Text = data.Comments;
		}

		private void InitializeComponent() {
			this.labelTimeOfTest = new System.Windows.Forms.Label();
			this.labelTimeOfTestValue = new System.Windows.Forms.Label();
			this.labelComments = new System.Windows.Forms.Label();
			this.textBoxComments = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			this.labelTimeOfTest.AutoSize = true;
			this.labelTimeOfTest.Location = new System.Drawing.Point(12, 12);
			this.labelTimeOfTest.Name = "labelTimeOfTest";
			this.labelTimeOfTest.Text = "Time of Test";
			this.labelTimeOfTestValue.AutoSize = true;
			this.labelTimeOfTestValue.Location = new System.Drawing.Point(100, 12);
			this.labelTimeOfTestValue.Name = "labelTimeOfTestValue";
			this.labelTimeOfTestValue.Text = "-";
			this.labelComments.AutoSize = true;
			this.labelComments.Location = new System.Drawing.Point(12, 38);
			this.labelComments.Name = "labelComments";
			this.labelComments.Text = "Comments";
			this.textBoxComments.Location = new System.Drawing.Point(15, 58);
			this.textBoxComments.Multiline = true;
			this.textBoxComments.Name = "textBoxComments";
			this.textBoxComments.ReadOnly = true;
			this.textBoxComments.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxComments.Size = new System.Drawing.Size(300, 120);
			this.ClientSize = new System.Drawing.Size(330, 192);
			this.Controls.Add(this.labelTimeOfTest);
			this.Controls.Add(this.labelTimeOfTestValue);
			this.Controls.Add(this.labelComments);
			this.Controls.Add(this.textBoxComments);
			this.Name = "TestInformation";
			this.Text = "Test Information";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
