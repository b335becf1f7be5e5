using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using Xunit;

// GDI+ under Mono and the forms are used from one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VSA.Tests
{
    /// <summary>
    /// Writes the scratch tester's data files and 300 dpi scans that the tests run on.
    /// </summary>
    static class TestFiles
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "vsa-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// 100 samples at rest, a 40 mm scratch at 100 mm/s and 1000 samples/s (400 samples) whose
        /// normal load rises from 2 to 30 N, so 0.7 N a mm, then 100 samples at rest at its end.
        /// version null leaves out the "Version:" line (a version 3 file).
        /// </summary>
        public static string WriteScratch4(string path, int? version = 6, double leadInMs = 0, string comments = "Plaque A, tip 1 mm")
        {
            StringBuilder text = new StringBuilder();
            text.Append("Time of Test: 2026-12-13 10:00\n");
            if (version.HasValue)
            {
                text.Append("Version: " + version + "\n" + comments + "\n");
                text.Append("Start Load: 2\nEnd Load: 30\nMHC: 185\nScratch Start: 0\n");
            }
            else
            {
                // The line after "Time of Test:" is read as the place of "Version:".
                text.Append("\n" + comments + "\n");
            }
            text.Append("Scratch Rate (mm/s): 100\nScratch Length (mm): 40\n");
            if (version > 5) text.Append("Lead In (ms): " + leadInMs + "\n");
            text.Append("Data Capture Rate (samples/s): 1000\nX Load Tare Value: 0.1\nZ Load Tare Value: 0.2\n");
            text.Append("Z Depth Tare Value: 0.3\nX Position Tare Value: 0.4\n\n");
            text.Append("Time (s) - X Load (N) - Z Load (N) - X Pos. (mm) - Z Pos. (um)\n");
            for (int i = 0; i < 600; i++)
            {
                double position = Math.Min(Math.Max(i - 100, 0), 400) / 10.0;
                double load = 2 + 0.7 * position;
                text.Append(string.Format(CultureInfo.InvariantCulture, "{0:0.000},{1:0.000000},{2:0.000000},{3:0.000000},5.0\n", i / 1000.0, 0.3 * load, load, position));
            }
            File.WriteAllText(path, text.ToString());
            return path;
        }

        /// <summary>
        /// A Scratch3 file: 100 samples at rest with lateral load -0.1 N, then the scratch, whose
        /// lateral load is written as a negative number and whose normal load carries a 0.5 N tare.
        /// </summary>
        public static string WriteScratch3(string path)
        {
            StringBuilder text = new StringBuilder();
            text.Append("Sample ID: P7\nScratch Length: 40\nStarting Load: 2\nEnding Load: 30\nScratch Velocity: 100\n");
            text.Append("ZLoad Tare Value: 0.5\nComments: old tester\nTime\tX Load\tZ Load\n");
            for (int i = 0; i < 600; i++)
            {
                double load = i < 100 ? 0 : 2 + 0.07 * Math.Min(i - 100, 400);
                double lateral = i < 100 ? 0.1 : 0.3 * load;
                text.Append(string.Format(CultureInfo.InvariantCulture, "{0:0.000}\t{1:0.000}\t{2:0.000}\n", i / 1000.0, -lateral, load + 0.5));
            }
            File.WriteAllText(path, text.ToString());
            return path;
        }

        /// <summary>
        /// A 400 x 800 grey (128) scan with a lighter (200) scratch band 'width' pixels wide,
        /// starting at x = left, from row 100 down to row 395: visible for 296 rows (25.06 mm)
        /// from the start point (200, 100) of a 40 mm scratch that ends at (200, 573). With
        /// referenceStrip, x 174..185 is 127 and x 186..197 is 129, so the 1 mm blocks there
        /// have a mean of 128 and a standard deviation of 1.
        /// </summary>
        public static string DrawScan(string path, int left, int width, bool referenceStrip = false)
        {
            using (Bitmap scan = new Bitmap(400, 800, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(scan))
                {
                    g.Clear(Color.FromArgb(128, 128, 128));
                    if (referenceStrip)
                    {
                        g.FillRectangle(new SolidBrush(Color.FromArgb(127, 127, 127)), 174, 0, 12, 800);
                        g.FillRectangle(new SolidBrush(Color.FromArgb(129, 129, 129)), 186, 0, 12, 800);
                    }
                    g.FillRectangle(new SolidBrush(Color.FromArgb(200, 200, 200)), left, 100, width, 296);
                }
                scan.Save(path, ImageFormat.Png);
            }
            return path;
        }

        /// <summary>
        /// Puts the texture tool that the build left in script/analysis beside the tests where
        /// the program looks for it: script/analysis beside the running executable, the test host.
        /// </summary>
        public static string InstallTextureTool()
        {
            string folder = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "script", "analysis");
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "script", "analysis", "ta1.exe"), Path.Combine(folder, "ta1.exe"), true);
            return Path.Combine(folder, "ta1.exe");
        }

        // The drawing: visible for 296 rows (25.06 mm) of the 40 mm scratch, so it becomes
        // visible 14.94 mm along the data, where the load is 2 + 0.7 * 14.94 N.
        public const double VisibleMm = 296 * 25.4 / 300;
        public const double OnsetLoad = 2 + 0.7 * (40 - VisibleMm);

        /// <summary>
        /// A project made by the program's start from a drawn scan and a data file: a 1 mm
        /// scratch centred on the points, or a 5 mm mar to the right of them.
        /// </summary>
        public static ScratchProject NewProject(string folder, string mode, bool mar, bool referenceStrip = false)
        {
            string scan = mar ? DrawScan(Path.Combine(folder, "mar.png"), 200, 59, referenceStrip)
                              : DrawScan(Path.Combine(folder, "scratch.png"), 194, 12);
            string data = WriteScratch4(Path.Combine(folder, "Plaque_07_3.csv"));
            return Program.OpenProject(new[] { Path.Combine(folder, "p.vsa"), scan, mode, mar ? "5" : "1", data, "200", "100", "200", "573" });
        }
    }
}
