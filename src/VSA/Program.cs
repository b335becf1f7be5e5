using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace VSA
{
    /// <summary>
    /// VSA.exe &lt;project file&gt; [&lt;scan image&gt; &lt;mode&gt; &lt;tip width mm&gt;
    /// (&lt;data file&gt; &lt;startX&gt; &lt;startY&gt; &lt;endX&gt; &lt;endY&gt;)...]: opens or makes the
    /// project, analyses its scratches in the project's mode, shows the results and saves the
    /// project when the results window closes.
    /// </summary>
    static class Program
    {
        public const string ModeSetting = "AnalysisMode";

        const string Usage =
            "usage: VSA.exe <project file> [<scan image> <mode> <tip width mm> (<data file> <startX> <startY> <endX> <endY>)...]\n" +
            "  With only the project file, the saved project is reopened.\n" +
            "  mode: None, Standard, Relaxed, ScratchContrastProportion, Ford5FingerLength, MarContrastProportion, MarBarrel\n" +
            "  Points are in scan pixels; the scratch is visible from its start point.";

        [STAThread]
        static int Main(string[] args)
        {
            ScratchProject project = OpenProject(args);
            if (project == null)
            {
                Console.Error.WriteLine(Usage);
                return 1;
            }
            Analyze(project);

            Application.EnableVisualStyles();
            DataViewForm results = ShowResults(project);
            Application.Run(results);

            new ScratchProjectSerializer().SerializeObject(args[0], project);
            return 0;
        }

        /// <summary>
        /// Reopens the project file, or makes a new project from the scan and the scratch groups.
        /// Returns null when the arguments are wrong.
        /// </summary>
        public static ScratchProject OpenProject(string[] args)
        {
            if (args.Length == 1)
            {
                if (!File.Exists(args[0])) return null;
                return new ScratchProjectSerializer().DeSerializeObject(args[0]);
            }
            AnalysisMode mode;
            if (args.Length < 9 || (args.Length - 4) % 5 != 0 || !File.Exists(args[1]) ||
                !Enum.TryParse(args[2], out mode) || !Enum.IsDefined(typeof(AnalysisMode), mode))
            {
                return null;
            }

            try
            {
                double tipWidth = double.Parse(args[3], CultureInfo.InvariantCulture);
                ScratchProject project = new ScratchProject(args[0]);
                project.updateSrcImage(args[1]);
                project.ProjectSettings[ModeSetting] = mode.ToString();

                for (int i = 4; i < args.Length; i += 5)
                {
                    string dataFile = args[i];
                    if (!File.Exists(dataFile)) return null;

                    Scratch scratch = new Scratch();
                    scratch.Clear();
                    scratch.scratchData.contrast = project.scratchDefaults.contrast;
                    scratch.scratchData.continuityRadii = project.scratchDefaults.continuityRadii;
                    scratch.scratchData.continuityWeight = project.scratchDefaults.continuityWeight;
                    scratch.scratchData.skipRadii = project.scratchDefaults.skipRadii;
                    scratch.scratchData.skipWeight = project.scratchDefaults.skipWeight;
                    scratch.scratchData.tipWidth = tipWidth;
                    if (!scratch.scratchData.data.LoadData(dataFile)) return null;
                    scratch.UpdateScratchFromData();
                    scratch.scratchData.startPoint = new Point(int.Parse(args[i + 1]), int.Parse(args[i + 2]));
                    scratch.scratchData.endPoint = new Point(int.Parse(args[i + 3]), int.Parse(args[i + 4]));
                    scratch.scanImageFileName = project.srcImageLocation;
                    scratch.scanImage = project.srcImage;
                    scratch.scratchName = Path.GetFileNameWithoutExtension(dataFile);
                    scratch.scratchSrcData = dataFile;
                    project.addScratch(scratch);
                }
                return project;
            }
            catch (FormatException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        /// <summary>
        /// Analyses each scratch in the mode kept in the project's settings.
        /// </summary>
        public static void Analyze(ScratchProject project)
        {
            string modeName;
            AnalysisMode mode = AnalysisMode.None;
            if (project.ProjectSettings.TryGetValue(ModeSetting, out modeName))
            {
                mode = (AnalysisMode)Enum.Parse(typeof(AnalysisMode), modeName);
            }

            foreach (Scratch scratch in project.scratches)
            {
                ScratchAnalyzer analyzer = new ScratchAnalyzer(scratch, project);
                switch (mode)
                {
                    case AnalysisMode.Standard:
                        analyzer.HSIAnalyze();
                        break;
                    case AnalysisMode.Relaxed:
                        analyzer.JiangAnalyze();
                        break;
                    case AnalysisMode.ScratchContrastProportion:
                        analyzer.ScratchCountAnalyze();
                        break;
                    case AnalysisMode.Ford5FingerLength:
                        analyzer.ScratchVisibilityIndexAnalyze();
                        break;
                    case AnalysisMode.MarContrastProportion:
                        analyzer.MarBarrelCountAnalyze();
                        break;
                    case AnalysisMode.MarBarrel:
                        analyzer.MarBarrelAnalyze();
                        break;
                }
            }
        }

        /// <summary>
        /// The results table, and for each scratch an image viewer joined to a data viewer that
        /// shows the scratch's own data.
        /// </summary>
        public static DataViewForm ShowResults(ScratchProject project)
        {
            List<DataSetItem> items = new List<DataSetItem>();
            foreach (Scratch scratch in project.scratches)
            {
                items.Add(new DataSetItem { Name = scratch.scratchName, Distance = scratch.ScratchLength, Load = scratch.MeanNormalLoadAtStart });

                ScratchImageViewer imageViewer = new ScratchImageViewer();
                imageViewer.displayScratch = scratch;
                imageViewer.targetScratch = scratch;
                imageViewer.ScratchImage.Image = scratch.processedImage;
                imageViewer.ScratchRawImage.Image = scratch.preProcessedScratchRegion;

                ScratchDataViewer.ScratchDataViewer dataViewer = new ScratchDataViewer.ScratchDataViewer(true);
                dataViewer.data = scratch.scratchData.data;
                dataViewer.MangleGraphTitle(scratch.scratchSrcData);
                dataViewer.CreateGraphDisplay();

                imageViewer.SDV = dataViewer;
                dataViewer.SIV = imageViewer;
                imageViewer.Show();
                dataViewer.Show();
            }

            DataViewForm results = new DataViewForm();
            results.SetDataSet(items);
            return results;
        }
    }
}
