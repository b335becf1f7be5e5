/*
 * Loads a scratch data file into a ScratchData record, plots its series as ZedGraph curves and
 * shows the sample values under the mouse. A load starts in the file-taking constructor or the
 * Open menu. Both call MangleGraphTitle to set the chart title first, then LoadData, which calls
 * CreateGraphDisplay to build the curves and SCoF statistics. CreateGraphDisplay then calls
 * UpdateGraphDisplay to apply the check boxes and X range. Mouse moves go through SetLineElement,
 * which turns a chart X position into a sample index, fills the value labels, moves the vertical
 * comparator line and passes the position on to SIV. Chart export runs from a settings window
 * whose event calls showSaveChartDialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using ZedGraph;

namespace ScratchDataViewer {
	public class ScratchDataViewer : System.Windows.Forms.Form {
		/// <summary>
		/// A null title hides the chart title in CreateGraphDisplay. The same string is the default
		/// file name in the chart export dialog.
		/// </summary>
		public string GraphTitle = null;
        /// <summary>
        /// Starting folder for the export dialog. The first constructor sets it to the executable's
        /// folder, and each successful LoadData sets it to the data file's folder.
        /// </summary>
        public string InitialDirectory;

		public ZedGraph.ZedGraphControl DataChart;
		public System.Windows.Forms.MenuStrip menuStrip1;
		public System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		public System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
		public System.Windows.Forms.Panel panel1;
		public System.Windows.Forms.GroupBox groupBox1;
		public System.Windows.Forms.CheckBox ZPos;
		public System.Windows.Forms.CheckBox XPos;
		public System.Windows.Forms.CheckBox ZLoad;
		public System.Windows.Forms.CheckBox XLoad;

		/// <summary>
		/// Replaced by a new instance on every LoadData call, whether or not the load succeeds. The
		/// Lookup and Test Information windows receive this object.
		/// </summary>
		public ScratchData data;
		public ZedGraph.LineItem XLoadCurve;
		public ZedGraph.LineItem ZLoadCurve;
		public ZedGraph.LineItem XPosCurve;
		public ZedGraph.LineItem ZPosCurve;
		public ZedGraph.LineItem SCoFCurve;
        public ZedGraph.LineItem ContrastCurve;
		public System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;

		private System.Windows.Forms.Label XLoadValue;
		private System.Windows.Forms.Label ZLoadValue;
		private System.Windows.Forms.Label ZPositionValue;
		private System.Windows.Forms.Label XPositionValue;
		
		/// <summary>
		/// The comparator line currently in the chart's object list, or null. SetLineElement
		/// removes it before adding a new one, so at most one line is drawn.
		/// </summary>
		private LineObj lo;
		/// <summary>
		/// Read by SetLineElement to choose between drawing and removing the line. A right click
		/// clears it, and the Comparator check box sets it to its own state.
		/// </summary>
		public bool ShowComparator;
        /// <summary>
        /// Optional linked image viewer. When set, mouse moves pass the cursor X position to it,
        /// and Escape closes it together with this form.
        /// </summary>
        public VSA.ScratchImageViewer SIV;
		private System.Windows.Forms.Label DistanceMMValue;
		private System.Windows.Forms.Label label2;
		public System.Windows.Forms.CheckBox ShowLine;
		/// <summary>
		/// Gates UpdateGraphDisplay, because the curve fields only exist after CreateGraphDisplay
		/// has run.
		/// </summary>
		public bool GraphLoaded;

		private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        public System.DateTime TestTime;
        public string Comments;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label DataPointValue;
		/// <summary>
		/// The handler delegates are kept in fields so that the same instances can be subscribed
		/// and unsubscribed in LoadData.
		/// </summary>
		private System.Windows.Forms.MouseEventHandler ChartClick;
		private System.Windows.Forms.MouseEventHandler ChartMove;
		private System.Windows.Forms.CheckBox MilsOrMicros;
		public System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		/// <summary>
		/// X value of the first tangential-load point. SetLineElement measures distance from here
		/// when it converts a position to a sample index.
		/// </summary>
		private double MinimumXPosition;
		private System.Windows.Forms.Label labelSCoF;
		public System.Windows.Forms.CheckBox checkBoxSCoF;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label labelSCoFStdDev;
		private System.Windows.Forms.Label labelSCoFMean;

        /// <summary>
        /// Mean and sample standard deviation of SCoF over a window of the scratch, filled in by
        /// CreateGraphDisplay.
        /// </summary>
        public double SCoFAverage = 0;
        public double SCoFStdDev = 0;
		private System.Windows.Forms.ToolStripMenuItem lookupToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem lookupMeanToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem scratchPropertiesToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem testInformationToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exportChartAsToolStripMenuItem;
        public int ExportWidth;
        public int ExportHeight;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelContrast;
		public System.Windows.Forms.CheckBox checkBoxContrast;

		public ScratchDataViewer(bool KeyPressHandler) {
			InitialDirectory = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
			data = new ScratchData();
			GraphLoaded = false;
			InitializeComponent();
			KeyPreview = true; // This must be set to true for key strokes to be detected before individual controls start precossing.
			// The Escape handler is attached only when the caller asks for it.
			if(KeyPressHandler) {
				this.SetKeyPressHandler();
			}
			 // Starting true means the first mouse move after a load draws the comparator line.
			 ShowComparator = true;
			 TestTime = DateTime.Now;
			 // The handlers are created here but attached only after a successful load, so mouse
			 // events over an empty chart do nothing.
			 ChartClick = new MouseEventHandler(DataChartMouseClick);
			 ChartMove = new MouseEventHandler(DataChartMouseMove);
		}

        public ScratchDataViewer(bool KeyPressHandler, string ScratchDataFile)
		{
			data = new ScratchData();
			GraphLoaded = false;
			InitializeComponent();
			KeyPreview = true; // This must be set to true for key strokes to be detected before individual controls start precossing.
			if(KeyPressHandler) {
				this.SetKeyPressHandler();
			}
			 ShowComparator = true;
			 TestTime = DateTime.Now;
			 ChartClick = new MouseEventHandler(DataChartMouseClick);
			 ChartMove = new MouseEventHandler(DataChartMouseMove);
			// The title must be set before LoadData, because CreateGraphDisplay reads GraphTitle
			// while building the pane.
			MangleGraphTitle(ScratchDataFile);
			this.LoadData(ScratchDataFile);
		}

		public void SetKeyPressHandler() {
			this.KeyPress += new KeyPressEventHandler(this.ScratchDataViewer_KeyPress);
		}

		private void ScratchDataViewer_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
			// Character 27 is Escape.
			if(e.KeyChar == (char)27) {
				this.Close();
                if (SIV != null) {
                    SIV.Close();
                }
			}
		}

		private void DataChartMouseClick(object sender, MouseEventArgs e) {
			// After a right click, SetLineElement removes the line. Later mouse moves still update
			// the labels but draw no line until the Comparator check box is toggled.
			if(e.Button == MouseButtons.Right) {
				this.ShowComparator = false;
				this.SetLineElement(0);
			}
		}

		private void DataChartMouseMove(object sender, MouseEventArgs e) {
			double XPosition;
			PointF pf = new PointF();
			pf.X = e.X;
			pf.Y = e.Y;
			// ReverseTransform maps the pixel column to a value on the X axis, in the chart's
			// distance units.
			XPosition = DataChart.GraphPane.XAxis.Scale.ReverseTransform(pf.X);
			SetLineElement(XPosition);
            if (SIV != null) {
                Console.WriteLine("XAxisPosition: " + XPosition.ToString() + " - LeadInMm" + this.data.LeadInMm.ToString());
                SIV.SetLinePosition(XPosition);
            }
			DataChart.Refresh();
		}

		/// <summary>
		/// Converts a chart X position to an index into the series lists. For example,
		/// MinimumXPosition 0, CaptureRate 100 and Velocity 10 give 10 samples per mm, so X 2.34
		/// gives 23.4 + 0.5, truncated to 23.
		/// </summary>
		public void SetLineElement(double XPosition) {
			double DistanceMM = XPosition - MinimumXPosition;

			int CaptureRate = 0;
			// The rate is an integer division, so CaptureRate 1000 and Velocity 3 give 333. A zero
			// or negative velocity uses 12, which avoids dividing by zero.
			if(data.Velocity > 0)
			CaptureRate = data.CaptureRate / data.Velocity;
			else
			CaptureRate = 12;
			int Element = (int)((DistanceMM * CaptureRate) + 0.5);

			DistanceMMValue.Text = string.Format("{0:0.000}", XPosition);
			// Adds DataOffset to the index and divides by CaptureRate in double arithmetic. For
			// example, DataOffset 50, Element 23 and CaptureRate 100 show 0.730.
			DataPointValue.Text = string.Format("{0:0.000}", ((double)((double)data.DataOffset + Element)/((double)data.CaptureRate)));

			// Only gXLoad's count is checked, so the other series indexed with Element must be at
			// least as long as gXLoad.
			if(Element >= 0 && Element < data.gXLoad.Count) {
				XLoadValue.Text = string.Format("{0:0.000}", data.gXLoad[Element].Y);
				ZLoadValue.Text = string.Format("{0:0.000}", data.gZLoad[Element].Y);
				// X position is shown with LeadInMm subtracted.
				XPositionValue.Text = string.Format("{0:0.000}", data.gXPos[Element].Y - data.LeadInMm);
				ZPositionValue.Text = string.Format("{0:0.000}", data.gZPos[Element].Y);
                labelSCoF.Text = string.Format("{0:0.00}", data.gSCoF[Element].Y);
                // gContrast is indexed only when the Contrast source list has entries.
                if(data.Contrast.Count > 0)
                    labelContrast.Text = string.Format("{0:0.0000}", data.gContrast[Element].Y);
			}

			if(ShowComparator) {
				if(DataChart != null && DataChart.GraphPane != null) {
					if(lo != null) {
						DataChart.GraphPane.GraphObjList.Remove(lo);
						lo = null;
					}

					// The line spans the Y axis range in effect now, so it will not stretch if the
					// axis rescales later.
					lo = new LineObj(XPosition, DataChart.GraphPane.YAxis.Scale.Min,
						XPosition, DataChart.GraphPane.YAxis.Scale.Max);
					DataChart.GraphPane.GraphObjList.Add(lo);
					DataChart.Refresh();
				}
			}
			else {
				// With the comparator off, the line is taken off the chart if it is there. Nothing
				// is redrawn when there is no line to remove.
				if(DataChart.GraphPane != null) {
					if(lo != null) {
						if(DataChart.GraphPane.GraphObjList.Contains(lo)) {
							DataChart.GraphPane.GraphObjList.Remove(lo);
							DataChart.Refresh();
						}
					}
				}
			}
		}

		/// <summary>
		/// After a failed load, data holds a new, empty ScratchData, while the existing curves keep
		/// pointing at the previous record's point lists.
		/// </summary>
		public void LoadData(string DataFile) {
			//Clear any existing data
			data = new ScratchData();

			if(data.LoadData(DataFile)) {
				CreateGraphDisplay();
				GraphLoaded = true;

				DataChart.MouseClick += ChartClick;
				DataChart.MouseMove += ChartMove;
				// The file's folder is stored here and later used as the export dialog's starting
				// directory.
				InitialDirectory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(DataFile));
			}
			else {
				// Clearing GraphLoaded makes UpdateGraphDisplay do nothing. Removing a handler
				// that is not attached has no effect, so this is also safe after a first failed
				// load.
				System.Windows.Forms.MessageBox.Show("This file is not in the correct format: " + DataFile);
								
				GraphLoaded = false;
				DataChart.MouseClick -= ChartClick;
				DataChart.MouseMove -= ChartMove;
			}
		}

		/// <summary>
		/// The extension is dropped, keeping any inner dots. If an underscore is present, the title
		/// becomes everything before the last underscore followed by ", Scratch " and the last part.
		/// For example, "A12_3.sdf" becomes "A12, Scratch 3" and "Plaque_07_3.csv" becomes
		/// "Plaque_07, Scratch 3". A name without a dot is used whole, including its path.
		/// </summary>
		public void MangleGraphTitle(string SourceFileName) {
			GraphTitle = System.IO.Path.GetFileName(SourceFileName);

			// Splits on dots and rejoins all but the last part. For example, "data.v2_1.csv" gives
			// "data.v2", which then gives "data.v2, Scratch 1".
			string[] StrSplit = System.IO.Path.GetFileName(SourceFileName).Split('.'); //StrSplit.Length > 1
			if(1 < StrSplit.Length) {
				GraphTitle = StrSplit[0];
				for(int i = 1; i < StrSplit.Length - 1; i++)
					GraphTitle = GraphTitle + @"." + StrSplit[i];
				StrSplit = GraphTitle.Split('_'); //StrSplit.Length > 1
				if(1 < StrSplit.Length) {
					string StrBase1 = StrSplit[0];
					for(int i = 1; i < StrSplit.Length - 1; i++)
						StrBase1 = StrBase1 + "_" + StrSplit[i];
					GraphTitle = StrBase1 + ", Scratch " + StrSplit[StrSplit.Length - 1];
				}
				else {
					// No underscore, so the title is the name without its extension: "A12.sdf"
					// gives "A12".
					GraphTitle = StrSplit[0];
				}
			}
			else
				GraphTitle = SourceFileName;
		}

		private void openToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog openFileDialog1 = new OpenFileDialog();

			openFileDialog1.Filter = "Scratch Files (*.txt, *.csv, *.xls, *.sdf)|*.txt;*.csv;*.xls;*.sdf";
			openFileDialog1.Title = "Open a Scratch Data File";
			
			// Cancelling the dialog leaves the title, data and chart unchanged. The order of calls
			// matches the file-taking constructor.
			if(DialogResult.OK == openFileDialog1.ShowDialog()) {
				MangleGraphTitle(openFileDialog1.FileName);
				LoadData(openFileDialog1.FileName);
			}
		}

		private void saveToolStripMenuItem_Click(object sender, System.EventArgs e) {
			SaveFileDialog saveFileDialog1 = new SaveFileDialog();

			saveFileDialog1.Filter = "Scratch Data Files (*.sdf)|*.sdf|Comma Separated Values (*.csv)|*.csv";
		
			// Both filter choices go through SaveCSVData with the chosen file name as entered.
			if(DialogResult.OK == saveFileDialog1.ShowDialog()) {
				data.SaveCSVData(saveFileDialog1.FileName);
			}
		}

		/// <summary>
		/// Styles the pane, rebuilds every curve from the current record, computes the SCoF
		/// statistics and then applies check-box visibility and the X range.
		/// </summary>
		public void CreateGraphDisplay() {
			ZedGraph.GraphPane gp = new GraphPane();
		
			// This sets ZedGraph's static default, so it affects panes created after this call,
			// not only this chart.
			ZedGraph.GraphPane.Default.NearestTol = 5;
			DataChart.IsShowPointValues = true;

			//Set up Graph Stuff
			if(null == GraphTitle) {
				DataChart.GraphPane.Title.IsVisible = false;
				DataChart.GraphPane.Title.Text = "";
			}
			else {
				DataChart.GraphPane.Title.IsVisible = true;
				DataChart.GraphPane.Title.Text = GraphTitle;
			}
		
			DataChart.GraphPane.YAxis.Title.IsVisible = false;
			DataChart.GraphPane.YAxis.Title.Text = "";		
		
			DataChart.GraphPane.YAxis.MajorGrid.Color = Color.FromArgb(220, 220, 220);
			DataChart.GraphPane.XAxis.MajorGrid.Color = Color.FromArgb(220, 220, 220);
			DataChart.GraphPane.XAxis.MajorTic.Color = Color.FromArgb(220, 220, 220);
			DataChart.GraphPane.YAxis.MajorTic.Color = Color.FromArgb(220, 220, 220);
			DataChart.GraphPane.XAxis.MinorTic.Size = 0;
			DataChart.GraphPane.YAxis.MinorTic.Size = 0;
			DataChart.GraphPane.YAxis.MajorGrid.IsVisible = true;
			DataChart.GraphPane.XAxis.MajorGrid.IsVisible = true;
			DataChart.GraphPane.YAxis.MajorGrid.DashOff = 0;
			DataChart.GraphPane.XAxis.MajorGrid.DashOff = 0;
			
			//Set up the scale
			DataChart.GraphPane.XAxis.Scale.MajorStep = 10;
			DataChart.GraphPane.XAxis.Title.Text = "Distance (mm)";
		
			DataChart.GraphPane.Chart.Fill.Brush = new SolidBrush(Color.White);
		
			DataChart.GraphPane.Chart.Border.Color = Color.FromArgb(80, 80, 80);
			DataChart.GraphPane.Chart.Border.Width = 1;
		
			//Clear any existing plots
			DataChart.GraphPane.CurveList.Clear();
		
			//Reload the contents of all data as needed
			data.Refresh();
			// The point lists are built only if they are still empty, and they must exist before
			// AddCurve binds them to curves.
			if(data.gXLoad.Count == 0)
				data.CreateDataSets();

			//Create each of the curves for the graph.
			XLoadCurve = DataChart.GraphPane.AddCurve("Tangential Load", data.gXLoad, Color.DarkRed, SymbolType.None);
			ZLoadCurve = DataChart.GraphPane.AddCurve("Normal Load", data.gZLoad, Color.DarkSlateBlue, SymbolType.None);
			XPosCurve = DataChart.GraphPane.AddCurve("X Position", data.gXPos, Color.FromArgb(100,100,100), SymbolType.None);
			ZPosCurve = DataChart.GraphPane.AddCurve("Depth", data.gZPos, Color.ForestGreen, SymbolType.None);
			SCoFCurve = DataChart.GraphPane.AddCurve("SCoF", data.gSCoF, Color.Purple, SymbolType.None);
			// With no contrast data, ContrastCurve keeps whatever it held before, which is null on
			// the first load. UpdateGraphDisplay checks for null.
			if(data.Contrast.Count > 0)
                ContrastCurve = DataChart.GraphPane.AddCurve("Contrast", data.gContrast, Color.OrangeRed, SymbolType.None);
			// An empty record returns before the statistics, the handler wiring and the display
			// update.
			if(data.gXLoad.Count == 0) // no datapoints were loaded
				return;

			MinimumXPosition = data.gXLoad[0].X;
			// Samples in the scratch proper: Length × CaptureRate / Velocity. For example, 10 ×
			// 100 / 5 = 200.
			int ScratchDataPoints = (int)((double)data.Length * (double)data.CaptureRate / (double)data.Velocity);
			int count = 0;
			SCoFAverage = 0;
			SCoFStdDev = 0;
			// The window starts at ScratchDataPoints/5 + ScratchDataPoints/10, each part truncated
			// separately. For 200 points it starts at 40 + 20 = 60 and runs to 199, or to the end
			// of gSCoF if that comes first.
			for(int i = (ScratchDataPoints / 5 + ScratchDataPoints / 10) ; i  < ScratchDataPoints && i < data.gSCoF.Count; i++) {
				count++;
				SCoFAverage += data.gSCoF[i].Y;
			}
			SCoFAverage /= (double)count;

			double dMinSCoF = 0, dMaxSCoF = 0;
			for(int i = (ScratchDataPoints / 5 + ScratchDataPoints / 10) ; i  < ScratchDataPoints && i < data.gSCoF.Count; i++) {
				SCoFStdDev += (data.gSCoF[i].Y - SCoFAverage) * (data.gSCoF[i].Y - SCoFAverage);
				if(dMinSCoF > data.gSCoF[i].Y)
					dMinSCoF = (double)data.gSCoF[i].Y;
				if(dMaxSCoF < data.gSCoF[i].Y)
					dMaxSCoF = (double)data.gSCoF[i].Y;
			}
			// Sample standard deviation, using count − 1 as the divisor.
			SCoFStdDev = Math.Sqrt(SCoFStdDev/(double)(count - 1));
			labelSCoFMean.Text = string.Format("{0:0.000}", SCoFAverage);
			labelSCoFStdDev.Text = string.Format("{0:0.000}", SCoFStdDev);
			
			// The handlers are attached here as well as in LoadData, and then the visibility and
			// axis range are applied.
			GraphLoaded = true;
			DataChart.MouseMove += ChartMove;
			DataChart.MouseClick += ChartClick;
			UpdateGraphDisplay();
		}

		/// <summary>
		/// AxisChange runs before the X range is set, so it fixes the Y scale, and the X limits
		/// below replace its automatic X choice.
		/// </summary>
		public void UpdateGraphDisplay() {
			if(GraphLoaded) {
				ZLoadCurve.IsVisible = ZLoad.Checked;
				XLoadCurve.IsVisible = XLoad.Checked;
				ZPosCurve.IsVisible = ZPos.Checked;
				XPosCurve.IsVisible = XPos.Checked;
				this.SCoFCurve.IsVisible = checkBoxSCoF.Checked;
                if (this.ContrastCurve != null)
                    this.ContrastCurve.IsVisible = checkBoxContrast.Checked;

				DataChart.GraphPane.AxisChange();

				// Samples divided by samples per mm, truncated to an int. For example, 600 points
				// at CaptureRate 100 and Velocity 10 give 60.
				int AvailPlotLength = (int)(data.gXLoad.Count / ((double)data.CaptureRate / (double)data.Velocity));
				
				// When fewer XLoad points loaded than DataPoints declares, the axis runs from 0 to
				// the available length. Otherwise it is centred on the scratch length: Length 50
				// and available 60 give Diff 10, so the axis runs from −5 to 55.
				if(data.DataPoints > data.XLoad.Count) {
					DataChart.GraphPane.XAxis.Scale.Min = 0;
					DataChart.GraphPane.XAxis.Scale.Max = AvailPlotLength;
				}
				else {
					int PlotLength = data.Length;
					int Diff = AvailPlotLength - PlotLength;
					DataChart.GraphPane.XAxis.Scale.Min = (double)(-Diff / 2);
					DataChart.GraphPane.XAxis.Scale.Max = (double)(AvailPlotLength - Diff / 2);
				}

				DataChart.GraphPane.Legend.FontSpec.Size = 10;
				DataChart.GraphPane.XAxis.Scale.FontSpec.Size = 10;
				DataChart.GraphPane.YAxis.Scale.FontSpec.Size = 10;
				DataChart.GraphPane.XAxis.Title.FontSpec.Size = 11;

				DataChart.Refresh();
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScratchDataViewer));
			this.DataChart = new ZedGraph.ZedGraphControl();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportChartAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.scratchPropertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.lookupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.lookupMeanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.testInformationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.panel1 = new System.Windows.Forms.Panel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.labelContrast = new System.Windows.Forms.Label();
			this.checkBoxContrast = new System.Windows.Forms.CheckBox();
			this.labelSCoFStdDev = new System.Windows.Forms.Label();
			this.labelSCoFMean = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.labelSCoF = new System.Windows.Forms.Label();
			this.checkBoxSCoF = new System.Windows.Forms.CheckBox();
			this.MilsOrMicros = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.DataPointValue = new System.Windows.Forms.Label();
			this.ShowLine = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.DistanceMMValue = new System.Windows.Forms.Label();
			this.ZPositionValue = new System.Windows.Forms.Label();
			this.XPositionValue = new System.Windows.Forms.Label();
			this.ZLoadValue = new System.Windows.Forms.Label();
			this.XLoadValue = new System.Windows.Forms.Label();
			this.ZPos = new System.Windows.Forms.CheckBox();
			this.XPos = new System.Windows.Forms.CheckBox();
			this.ZLoad = new System.Windows.Forms.CheckBox();
			this.XLoad = new System.Windows.Forms.CheckBox();
			this.menuStrip1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// DataChart
			// 
			this.DataChart.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.DataChart.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.DataChart.Location = new System.Drawing.Point(3, 3);
			this.DataChart.Name = "DataChart";
			this.DataChart.ScrollGrace = 0;
			this.DataChart.ScrollMaxX = 0;
			this.DataChart.ScrollMaxY = 0;
			this.DataChart.ScrollMaxY2 = 0;
			this.DataChart.ScrollMinX = 0;
			this.DataChart.ScrollMinY = 0;
			this.DataChart.ScrollMinY2 = 0;
			this.DataChart.Size = new System.Drawing.Size(822, 452);
			this.DataChart.TabIndex = 0;
			this.DataChart.Load += new System.EventHandler(this.DataChart_Load);
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.lookupToolStripMenuItem,
            this.helpToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(1029, 24);
			this.menuStrip1.TabIndex = 1;
			this.menuStrip1.Text = "menuStrip1";
			this.menuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menuStrip1_ItemClicked);
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.exportChartAsToolStripMenuItem,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem,
            this.scratchPropertiesToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F | System.Windows.Forms.Keys.Alt)));
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
			this.fileToolStripMenuItem.Text = "&File";
			// 
			// openToolStripMenuItem
			// 
			this.openToolStripMenuItem.Name = "openToolStripMenuItem";
			this.openToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.O | System.Windows.Forms.Keys.Control)));
			this.openToolStripMenuItem.Size = new System.Drawing.Size(210, 22);
			this.openToolStripMenuItem.Text = "&Open";
			this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
			// 
			// saveToolStripMenuItem
			// 
			this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
			this.saveToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.S | System.Windows.Forms.Keys.Control)));
			this.saveToolStripMenuItem.Size = new System.Drawing.Size(210, 22);
			this.saveToolStripMenuItem.Text = "&Save";
			this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
			// 
			// exportChartAsToolStripMenuItem
			// 
			this.exportChartAsToolStripMenuItem.Name = "exportChartAsToolStripMenuItem";
			this.exportChartAsToolStripMenuItem.Size = new System.Drawing.Size(210, 22);
			this.exportChartAsToolStripMenuItem.Text = "Export Chart As ...";
			this.exportChartAsToolStripMenuItem.Click += new System.EventHandler(this.exportChartAsToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(207, 6);
			this.toolStripSeparator1.Click += new System.EventHandler(this.toolStripSeparator1_Click);
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.X | System.Windows.Forms.Keys.Control)));
			this.exitToolStripMenuItem.Size = new System.Drawing.Size(210, 22);
			this.exitToolStripMenuItem.Text = "E&xit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
			// 
			// scratchPropertiesToolStripMenuItem
			// 
			this.scratchPropertiesToolStripMenuItem.Name = "scratchPropertiesToolStripMenuItem";
			this.scratchPropertiesToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.P | System.Windows.Forms.Keys.Control)));
			this.scratchPropertiesToolStripMenuItem.Size = new System.Drawing.Size(210, 22);
			this.scratchPropertiesToolStripMenuItem.Text = "Scratch Properties";
			this.scratchPropertiesToolStripMenuItem.Click += new System.EventHandler(this.scratchPropertiesToolStripMenuItem_Click);
			// 
			// lookupToolStripMenuItem
			// 
			this.lookupToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lookupMeanToolStripMenuItem,
            this.testInformationToolStripMenuItem});
			this.lookupToolStripMenuItem.Name = "lookupToolStripMenuItem";
			this.lookupToolStripMenuItem.Size = new System.Drawing.Size(59, 20);
			this.lookupToolStripMenuItem.Text = "Lookup";
			// 
			// lookupMeanToolStripMenuItem
			// 
			this.lookupMeanToolStripMenuItem.Name = "lookupMeanToolStripMenuItem";
			this.lookupMeanToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.L | System.Windows.Forms.Keys.Control)));
			this.lookupMeanToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
			this.lookupMeanToolStripMenuItem.Text = "Lookup Mean";
			this.lookupMeanToolStripMenuItem.Click += new System.EventHandler(this.lookupMeanToolStripMenuItem_Click);
			// 
			// testInformationToolStripMenuItem
			// 
			this.testInformationToolStripMenuItem.Name = "testInformationToolStripMenuItem";
			this.testInformationToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.I | System.Windows.Forms.Keys.Control)));
			this.testInformationToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
			this.testInformationToolStripMenuItem.Text = "Test Information";
			this.testInformationToolStripMenuItem.Click += new System.EventHandler(this.testInformationToolStripMenuItem_Click);
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
			this.helpToolStripMenuItem.Text = "Help";
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
			this.aboutToolStripMenuItem.Text = "About";
			this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click_1);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.panel1.Controls.Add(this.DataChart);
			this.panel1.Location = new System.Drawing.Point(189, 28);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(828, 458);
			this.panel1.TabIndex = 2;
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)));
			this.groupBox1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.groupBox1.Controls.Add(this.labelContrast);
			this.groupBox1.Controls.Add(this.checkBoxContrast);
			this.groupBox1.Controls.Add(this.labelSCoFStdDev);
			this.groupBox1.Controls.Add(this.labelSCoFMean);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.labelSCoF);
			this.groupBox1.Controls.Add(this.checkBoxSCoF);
			this.groupBox1.Controls.Add(this.MilsOrMicros);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.DataPointValue);
			this.groupBox1.Controls.Add(this.ShowLine);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.DistanceMMValue);
			this.groupBox1.Controls.Add(this.ZPositionValue);
			this.groupBox1.Controls.Add(this.XPositionValue);
			this.groupBox1.Controls.Add(this.ZLoadValue);
			this.groupBox1.Controls.Add(this.XLoadValue);
			this.groupBox1.Controls.Add(this.ZPos);
			this.groupBox1.Controls.Add(this.XPos);
			this.groupBox1.Controls.Add(this.ZLoad);
			this.groupBox1.Controls.Add(this.XLoad);
			this.groupBox1.Location = new System.Drawing.Point(13, 28);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(170, 458);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Chart Data";
			// 
			// labelContrast
			// 
			this.labelContrast.AutoSize = true;
			this.labelContrast.Location = new System.Drawing.Point(6, 135);
			this.labelContrast.Name = "labelContrast";
			this.labelContrast.Size = new System.Drawing.Size(10, 13);
			this.labelContrast.TabIndex = 22;
			this.labelContrast.Text = "-";
			// 
			// checkBoxContrast
			// 
			this.checkBoxContrast.AutoSize = true;
			this.checkBoxContrast.Location = new System.Drawing.Point(61, 134);
			this.checkBoxContrast.Name = "checkBoxContrast";
			this.checkBoxContrast.Size = new System.Drawing.Size(65, 17);
			this.checkBoxContrast.TabIndex = 21;
			this.checkBoxContrast.Text = "Contrast";
			this.checkBoxContrast.UseVisualStyleBackColor = true;
			this.checkBoxContrast.CheckedChanged += new System.EventHandler(this.checkBoxContrast_CheckedChanged);
			// 
			// labelSCoFStdDev
			// 
			this.labelSCoFStdDev.AutoSize = true;
			this.labelSCoFStdDev.Location = new System.Drawing.Point(103, 181);
			this.labelSCoFStdDev.Name = "labelSCoFStdDev";
			this.labelSCoFStdDev.Size = new System.Drawing.Size(10, 13);
			this.labelSCoFStdDev.TabIndex = 20;
			this.labelSCoFStdDev.Text = "-";
			// 
			// labelSCoFMean
			// 
			this.labelSCoFMean.AutoSize = true;
			this.labelSCoFMean.Location = new System.Drawing.Point(103, 159);
			this.labelSCoFMean.Name = "labelSCoFMean";
			this.labelSCoFMean.Size = new System.Drawing.Size(10, 13);
			this.labelSCoFMean.TabIndex = 19;
			this.labelSCoFMean.Text = "-";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(6, 181);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(81, 13);
			this.label4.TabIndex = 18;
			this.label4.Text = "SCoF Std. Dev.";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 159);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(63, 13);
			this.label1.TabIndex = 17;
			this.label1.Text = "SCoF Mean";
			// 
			// labelSCoF
			// 
			this.labelSCoF.AutoSize = true;
			this.labelSCoF.Location = new System.Drawing.Point(6, 112);
			this.labelSCoF.Name = "labelSCoF";
			this.labelSCoF.Size = new System.Drawing.Size(10, 13);
			this.labelSCoF.TabIndex = 16;
			this.labelSCoF.Text = "-";
			// 
			// checkBoxSCoF
			// 
			this.checkBoxSCoF.AutoSize = true;
			this.checkBoxSCoF.Location = new System.Drawing.Point(61, 111);
			this.checkBoxSCoF.Name = "checkBoxSCoF";
			this.checkBoxSCoF.Size = new System.Drawing.Size(52, 17);
			this.checkBoxSCoF.TabIndex = 15;
			this.checkBoxSCoF.Text = "SCoF";
			this.checkBoxSCoF.UseVisualStyleBackColor = true;
			this.checkBoxSCoF.CheckedChanged += new System.EventHandler(this.checkBoxSCoF_CheckedChanged);
			// 
			// MilsOrMicros
			// 
			this.MilsOrMicros.AutoSize = true;
			this.MilsOrMicros.Location = new System.Drawing.Point(61, 274);
			this.MilsOrMicros.Name = "MilsOrMicros";
			this.MilsOrMicros.Size = new System.Drawing.Size(87, 17);
			this.MilsOrMicros.TabIndex = 14;
			this.MilsOrMicros.Text = "Depth in Mils";
			this.MilsOrMicros.UseVisualStyleBackColor = true;
			this.MilsOrMicros.Visible = false;
			this.MilsOrMicros.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(58, 225);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(57, 13);
			this.label3.TabIndex = 13;
			this.label3.Text = "Data Point";
			// 
			// DataPointValue
			// 
			this.DataPointValue.AutoSize = true;
			this.DataPointValue.Location = new System.Drawing.Point(6, 225);
			this.DataPointValue.Name = "DataPointValue";
			this.DataPointValue.Size = new System.Drawing.Size(10, 13);
			this.DataPointValue.TabIndex = 12;
			this.DataPointValue.Text = "-";
			// 
			// ShowLine
			// 
			this.ShowLine.AutoSize = true;
			this.ShowLine.Checked = true;
			this.ShowLine.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ShowLine.Location = new System.Drawing.Point(61, 250);
			this.ShowLine.Name = "ShowLine";
			this.ShowLine.Size = new System.Drawing.Size(80, 17);
			this.ShowLine.TabIndex = 10;
			this.ShowLine.Text = "Comparator";
			this.ShowLine.UseVisualStyleBackColor = true;
			this.ShowLine.CheckedChanged += new System.EventHandler(this.ShowLine_CheckedChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(58, 203);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(74, 13);
			this.label2.TabIndex = 9;
			this.label2.Text = "Distance (mm)";
			// 
			// DistanceMMValue
			// 
			this.DistanceMMValue.AutoSize = true;
			this.DistanceMMValue.Location = new System.Drawing.Point(6, 203);
			this.DistanceMMValue.Name = "DistanceMMValue";
			this.DistanceMMValue.Size = new System.Drawing.Size(10, 13);
			this.DistanceMMValue.TabIndex = 8;
			this.DistanceMMValue.Text = "-";
			// 
			// ZPositionValue
			// 
			this.ZPositionValue.AutoSize = true;
			this.ZPositionValue.Location = new System.Drawing.Point(6, 89);
			this.ZPositionValue.Name = "ZPositionValue";
			this.ZPositionValue.Size = new System.Drawing.Size(10, 13);
			this.ZPositionValue.TabIndex = 7;
			this.ZPositionValue.Text = "-";
			this.ZPositionValue.Click += new System.EventHandler(this.ZPositionValue_Click);
			// 
			// XPositionValue
			// 
			this.XPositionValue.AutoSize = true;
			this.XPositionValue.Location = new System.Drawing.Point(6, 66);
			this.XPositionValue.Name = "XPositionValue";
			this.XPositionValue.Size = new System.Drawing.Size(10, 13);
			this.XPositionValue.TabIndex = 6;
			this.XPositionValue.Text = "-";
			// 
			// ZLoadValue
			// 
			this.ZLoadValue.AutoSize = true;
			this.ZLoadValue.Location = new System.Drawing.Point(6, 43);
			this.ZLoadValue.Name = "ZLoadValue";
			this.ZLoadValue.Size = new System.Drawing.Size(10, 13);
			this.ZLoadValue.TabIndex = 5;
			this.ZLoadValue.Text = "-";
			// 
			// XLoadValue
			// 
			this.XLoadValue.AutoSize = true;
			this.XLoadValue.Location = new System.Drawing.Point(6, 20);
			this.XLoadValue.Name = "XLoadValue";
			this.XLoadValue.Size = new System.Drawing.Size(10, 13);
			this.XLoadValue.TabIndex = 4;
			this.XLoadValue.Text = "-";
			// 
			// ZPos
			// 
			this.ZPos.AutoSize = true;
			this.ZPos.Location = new System.Drawing.Point(61, 88);
			this.ZPos.Name = "ZPos";
			this.ZPos.Size = new System.Drawing.Size(55, 17);
			this.ZPos.TabIndex = 3;
			this.ZPos.Text = "Depth";
			this.ZPos.UseVisualStyleBackColor = true;
			this.ZPos.CheckedChanged += new System.EventHandler(this.ZPos_CheckedChanged);
			// 
			// XPos
			// 
			this.XPos.AutoSize = true;
			this.XPos.Location = new System.Drawing.Point(61, 65);
			this.XPos.Name = "XPos";
			this.XPos.Size = new System.Drawing.Size(73, 17);
			this.XPos.TabIndex = 2;
			this.XPos.Text = "X Position";
			this.XPos.UseVisualStyleBackColor = true;
			this.XPos.CheckedChanged += new System.EventHandler(this.XPos_CheckedChanged);
			// 
			// ZLoad
			// 
			this.ZLoad.AutoSize = true;
			this.ZLoad.Checked = true;
			this.ZLoad.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ZLoad.Location = new System.Drawing.Point(61, 42);
			this.ZLoad.Name = "ZLoad";
			this.ZLoad.Size = new System.Drawing.Size(83, 17);
			this.ZLoad.TabIndex = 1;
			this.ZLoad.Text = "NormalLoad";
			this.ZLoad.UseVisualStyleBackColor = true;
			this.ZLoad.CheckedChanged += new System.EventHandler(this.ZLoad_CheckedChanged);
			// 
			// XLoad
			// 
			this.XLoad.AutoSize = true;
			this.XLoad.Checked = true;
			this.XLoad.CheckState = System.Windows.Forms.CheckState.Checked;
			this.XLoad.Location = new System.Drawing.Point(61, 19);
			this.XLoad.Name = "XLoad";
			this.XLoad.Size = new System.Drawing.Size(103, 17);
			this.XLoad.TabIndex = 0;
			this.XLoad.Text = "Tangential Load";
			this.XLoad.UseVisualStyleBackColor = true;
			this.XLoad.CheckedChanged += new System.EventHandler(this.XLoad_CheckedChanged);
			// 
			// ScratchDataViewer
			// 
			this.ClientSize = new System.Drawing.Size(1029, 498);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.menuStrip1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "ScratchDataViewer";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Text = "Scratch Data Viewer - Scratch 4";
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// The series check boxes only re-run UpdateGraphDisplay, which ignores them until a graph
		/// is loaded.
		/// </summary>
		private void XLoad_CheckedChanged(object sender, System.EventArgs e) {
			UpdateGraphDisplay();
		}

		private void ZLoad_CheckedChanged(object sender, System.EventArgs e) {
			UpdateGraphDisplay();
		}

		private void XPos_CheckedChanged(object sender, System.EventArgs e) {
			UpdateGraphDisplay();
		}

		private void ZPos_CheckedChanged(object sender, System.EventArgs e) {
			UpdateGraphDisplay();
		}

		private void exitToolStripMenuItem_Click(object sender, System.EventArgs e) {
			// Application.Exit closes every open form of the application, not only this one.
			Application.Exit();
		}

		private void DataChart_Load(object sender, System.EventArgs e) {
		
		}

		private void aboutToolStripMenuItem_Click(object sender, System.EventArgs e) {
		
		}

		private void ShowLine_CheckedChanged(object sender, System.EventArgs e) {
			// Calling with 0 applies the new setting at once: it draws the line at X = 0 or
			// removes it, and the labels show the values for X = 0.
			ShowComparator = ShowLine.Checked;
			SetLineElement(0);
		}

		private void menuStrip1_ItemClicked(object sender, System.Windows.Forms.ToolStripItemClickedEventArgs e) {
		
		}

		private void checkBox1_CheckedChanged(object sender, System.EventArgs e) {
		
		}

		private void ZPositionValue_Click(object sender, System.EventArgs e) {
		
		}

		private void checkBoxSCoF_CheckedChanged(object sender, System.EventArgs e) {
			UpdateGraphDisplay();
		}

		private void lookupMeanToolStripMenuItem_Click(object sender, System.EventArgs e) {
			// The field is passed by reference, so the LookupMean constructor is able to replace
			// this viewer's record.
			LookupMean lMean = new LookupMean(ref this.data);
			lMean.Show();
		}

		private void toolStripSeparator1_Click(object sender, System.EventArgs e) {
		
		}

		private void scratchPropertiesToolStripMenuItem_Click(object sender, System.EventArgs e) {
			ScratchProperties scratchProperties = new ScratchProperties();

			if(null != this.data) {
				// Tare indices map to labels as follows: 0 X load, 1 Z load, 2 X position, 3 Z
				// depth.
				scratchProperties.label1ScratchStart.Text = this.data.ScratchStart.ToString();
				scratchProperties.label1Velocity.Text = this.data.Velocity.ToString();
				scratchProperties.label1XPositionTare.Text = this.data.Tare[2].ToString();
				scratchProperties.labelCaptureRate.Text = this.data.CaptureRate.ToString();
				scratchProperties.labelComments.Text = this.data.Comments;
				scratchProperties.labelEndLoad.Text = this.data.EndLoad.ToString();
				scratchProperties.labelLength.Text = this.data.Length.ToString();
				scratchProperties.labelMHC.Text = this.data.MHC.ToString();
				scratchProperties.labelStartLoad.Text = this.data.StartLoad.ToString();
				scratchProperties.labelVersion.Text = this.data.Version.ToString();
				scratchProperties.labelXLoadTare.Text = this.data.Tare[0].ToString();
				scratchProperties.labelZDepthTare.Text = this.data.Tare[3].ToString();
				scratchProperties.labelZLoadTare.Text = this.data.Tare[1].ToString();
			}

			scratchProperties.Show();
		}

		private void aboutToolStripMenuItem_Click_1(object sender, System.EventArgs e) {
			SDVAbout sdvAbout = new SDVAbout();
			sdvAbout.Show();
		}

		private void testInformationToolStripMenuItem_Click(object sender, System.EventArgs e) {
			TestInformation testInformation = new TestInformation(this.data);
			testInformation.Show();
		}

		private void exportChartAsToolStripMenuItem_Click(object sender, System.EventArgs e) {
            // The settings window starts from the chart's on-screen size. The save dialog opens
            // only when that window raises ExportParametersUpdated.
            ExportAsSettings exportAsSettings = new ExportAsSettings(DataChart.Width, DataChart.Height);

            exportAsSettings.ExportParametersUpdated += new ExportParametersUpdatedHandler(this.showSaveChartDialog);
            exportAsSettings.Show();
		}

        private void showSaveChartDialog(int width, int height) {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();

            saveFileDialog1.Filter = "JPeg Image|*.jpg|Bitmap Image|*.bmp|PNG Image|*.png|GIF Image|*.gif";
            saveFileDialog1.Title = "Save Chart";
            saveFileDialog1.AddExtension = true;
            saveFileDialog1.CheckPathExists = true;
            saveFileDialog1.FileName = GraphTitle;
            saveFileDialog1.InitialDirectory = this.InitialDirectory;

            // A non-positive width or height falls back to 640 × 480.
            if (width <= 0 || height <= 0) {
                width = 640;
                height = 480;
            }

            saveFileDialog1.ShowDialog();

            if (saveFileDialog1.FileName != "") {
                // The chart control is drawn into a bitmap of the requested size, and the bitmap
                // is disposed once the save is done.
                Bitmap image = new Bitmap(width, height);
                this.DataChart.DrawToBitmap(image, new Rectangle(new Point(0, 0), new Size(image.Width, image.Height)));
                System.IO.FileInfo fi = new System.IO.FileInfo(saveFileDialog1.FileName);
                // Upper-casing the extension makes the match case-insensitive, and both ".jpg" and
                // ".jpeg" save as JPEG. Any other extension writes no file.
                switch (fi.Extension.ToUpper()) {
                case ".JPEG":
                    image.Save(saveFileDialog1.FileName, ImageFormat.Jpeg);
                    break;
                case ".JPG":
                    image.Save(saveFileDialog1.FileName, ImageFormat.Jpeg);
                    break;
                case ".BMP":
                    image.Save(saveFileDialog1.FileName, ImageFormat.Bmp);
                    break;
                case ".PNG":
                    image.Save(saveFileDialog1.FileName, ImageFormat.Png);
                    break;
                case ".GIF":
                    image.Save(saveFileDialog1.FileName, ImageFormat.Gif);
                    break;
                }
                image.Dispose();
            }
        }

		/// <summary>
		/// Has an effect only after a load that added a contrast curve.
		/// </summary>
		private void checkBoxContrast_CheckedChanged(object sender, System.EventArgs e) {
			this.UpdateGraphDisplay();
		}
	}
}
