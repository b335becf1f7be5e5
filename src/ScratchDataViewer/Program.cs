using System;
using System.Windows.Forms;

namespace ScratchDataViewer {
	static class Program {
		/// <summary>
		/// ScratchDataViewer.exe [data file]: the data viewer as the main window, with the file
		/// loaded when one is named.
		/// </summary>
		[STAThread]
		static void Main(string[] args) {
			Application.EnableVisualStyles();
			Application.Run(args.Length > 0 ? new ScratchDataViewer(true, args[0]) : new ScratchDataViewer(true));
		}
	}
}
