/*
 * End-to-end tests of scratch projects. Most build a one-scratch project from the TestFiles scan
 * and data in the instance folder, run Program.Analyze in one analysis mode, and check the
 * measured length, onset load and result images. Others save the project with
 * ScratchProjectSerializer and reopen it through Program.OpenProject, or check that a file holding
 * another type is refused before any of it is built. The rest drive the results table and image
 * viewer through a menu item and a simulated click, or run VSA.exe under mono to check its usage
 * message and exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Xunit;

namespace VSA.Tests
{
    public class ProjectTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for every test, so this folder is requested once
        /// per test and that test's files go there.
        /// </summary>
        private readonly string _folder = TestFiles.NewFolder();

        /// <summary>
        /// Taken from TestFiles so the expected length and load match what its scan and data files
        /// were made with.
        /// </summary>
        private const double VisibleMm = TestFiles.VisibleMm;
        private const double OnsetLoad = TestFiles.OnsetLoad;

        /// <summary>
        /// Fixes the folder, so each test only picks the analysis mode and the mar flag.
        /// </summary>
        private ScratchProject NewProject(string mode, bool mar)
        {
            return TestFiles.NewProject(_folder, mode, mar);
        }

        [Theory]
        [InlineData("Standard")]
        [InlineData("Relaxed")]
        [InlineData("MarBarrel")]
        public void Analyze_VisibleLengthModes_MeasureTheDrawnLengthAndOnsetLoad(string mode)
        {
            // The mar flag follows the mode name: "MarBarrel" starts with "Mar" and gets true,
            // while "Standard" and "Relaxed" get false.
            ScratchProject project = NewProject(mode, mode.StartsWith("Mar"));

            Program.Analyze(project);

            Scratch scratch = project.scratches.Single();
            // A precision of 0 rounds both values to whole millimetres before comparing, so the
            // measured length must round to the same number as the visible length.
            Assert.Equal(VisibleMm, scratch.ScratchLength, 0);
            // The load at the scratch's onset may stray up to 0.7 either way from the onset load
            // TestFiles gives.
            Assert.InRange(scratch.MeanNormalLoadAtStart, OnsetLoad - 0.7, OnsetLoad + 0.7);
            Assert.NotNull(scratch.processedImage);
            Assert.NotNull(scratch.preProcessedScratchRegion);
        }

        [Fact]
        public void Analyze_Ford5FingerLength_MeasuresTheLengthThatIsNotVisible()
        {
            ScratchProject project = NewProject("Ford5FingerLength", false);

            Program.Analyze(project);

            // This mode reports the part of the 40 mm data-file length that is not visible, so the
            // expected value is 40 less the visible length.
            Assert.Equal(40 - VisibleMm, project.scratches[0].ScratchLength, 0);
        }

        [Theory]
        // Scratch: the 12 drawn pixels of the band in the 296 visible rows, over 473 rows by 2 mm;
        // the background beside the band stays unmeasured.
        [InlineData("ScratchContrastProportion", false, 296 * 12 * 100.0 / (473 * 24))]
        // Mar: every pixel of the 57-pixel band in the 296 visible rows, over 473 rows by 4 mm.
        [InlineData("MarContrastProportion", true, 296 * 57 * 100.0 / (473 * 48))]
        public void Analyze_ProportionModes_GiveTheShareOfDetectedPixels(string mode, bool mar, double expected)
        {
            ScratchProject project = NewProject(mode, mar);

            Program.Analyze(project);

            // The proportion may lie one unit either side of the share worked out in the data row.
            Assert.InRange(project.scratches[0].ScratchLength, expected - 1, expected + 1);
        }

        [Fact]
        public void MarThreshold_SecondCountOnOneAnalyzer_CountsOnlyItsOwnPixels()
        {
            ScratchProject project = NewProject("MarContrastProportion", true);
            ScratchAnalyzer analyzer = new ScratchAnalyzer(project.scratches[0], project);

            // Two counts on the same analyzer must give the same length; a second run that also
            // counted the first run's pixels would give a larger one.
            analyzer.MarBarrelCountAnalyze();
            double first = project.scratches[0].ScratchLength;
            analyzer.MarBarrelCountAnalyze();

            Assert.Equal(first, project.scratches[0].ScratchLength);
        }

        [Fact]
        public void Analyze_ScratchWithoutLoadData_MeasuresTheLengthAlone()
        {
            ScratchProject project = NewProject("Standard", false);
            // Without load samples the analysis still runs, but it has no load to read at the
            // onset.
            project.scratches[0].scratchData.data = null;

            Program.Analyze(project);

            Assert.Equal(VisibleMm, project.scratches[0].ScratchLength, 0);
            // MeanNormalLoadAtStart keeps its cleared value of 0.
            Assert.Equal(0, project.scratches[0].MeanNormalLoadAtStart);
        }

        [Fact]
        public void Analyze_MarBarrelFromAStartNearTheCropsEnd_FindsNoMarToFollow()
        {
            ScratchProject project = NewProject("MarBarrel", true);
            // From a start this far along the crop there is no mar left to follow, so the length
            // stays 0.
            project.scratches[0].StartAnalysisAt = 108;

            Program.Analyze(project);

            Assert.Equal(0, project.scratches[0].ScratchLength);
        }

        [Fact]
        public void Analyze_None_LeavesTheScratchUnmeasured()
        {
            ScratchProject project = NewProject("None", false);

            Program.Analyze(project);

            // Mode None draws no processed image and measures nothing.
            Assert.Null(project.scratches[0].processedImage);
            Assert.Equal(0, project.scratches[0].ScratchLength);
        }

        [Fact]
        public void OpenProject_NewProject_BuildsTheScratchFromItsDataFileAndTheProjectDefaults()
        {
            ScratchProject project = NewProject("Standard", false);

            Scratch scratch = project.scratches.Single();
            Assert.Equal("Standard", project.ProjectSettings[Program.ModeSetting]);
            Assert.Equal("Plaque_07_3", scratch.scratchName);
            Assert.Equal(40, scratch.scratchData.lengthmm);
            Assert.Equal(project.scratchDefaults.contrast, scratch.scratchData.contrast);
            Assert.Equal(1, scratch.scratchData.tipWidth);
            Assert.Equal(new Point(200, 573), scratch.scratchData.endPoint);
            // Same rather than Equal: the scratch holds the project's scan object itself.
            Assert.Same(project.srcImage, scratch.scanImage);
            Assert.Equal(600, scratch.scratchData.data.ZLoad.Count);
        }

        [Fact]
        public void SavedProject_ReopensWithItsScratchesSettingsAndResults()
        {
            ScratchProject project = NewProject("Standard", false);
            Program.Analyze(project);
            // Changed after analysing, so the reopened value can only come from the saved file.
            project.scratches[0].StartAnalysisAt = 120;
            string file = Path.Combine(_folder, "saved.vsa");

            new ScratchProjectSerializer().SerializeObject(file, project);
            // With the data file gone, the reopened load samples must come from the project file
            // itself.
            File.Delete(Path.Combine(_folder, "Plaque_07_3.csv"));
            // A single argument is opened as an existing project file.
            ScratchProject reopened = Program.OpenProject(new[] { file });

            Scratch scratch = reopened.scratches.Single();
            Assert.Equal("Standard", reopened.ProjectSettings[Program.ModeSetting]);
            Assert.Equal("Plaque_07_3", scratch.scratchName);
            Assert.Equal(120, scratch.StartAnalysisAt);
            Assert.Equal(project.scratches[0].ScratchLength, scratch.ScratchLength);
            Assert.Equal(project.scratches[0].MeanNormalLoadAtStart, scratch.MeanNormalLoadAtStart);
            Assert.Equal(project.scratches[0].scratchData.data.ZLoad, scratch.scratchData.data.ZLoad);
            Assert.Equal(400, scratch.scanImage.Width);

            // Analysed again in the kept mode from the kept scan and data, with no data file,
            // from the kept start: 120 rows above the crop's far end, past the visible part, so
            // the walk finds no scratch to follow.
            Program.Analyze(reopened);
            Assert.NotNull(scratch.processedImage);
            Assert.Equal(0, scratch.ScratchLength);
            // Back at 0, the same reopened scratch measures the visible length again, using only
            // the kept scan and data.
            scratch.StartAnalysisAt = 0;
            Program.Analyze(reopened);
            Assert.Equal(VisibleMm, scratch.ScratchLength, 0);
        }

        [Fact]
        public void SavedProject_ScratchWithoutResultImages_KeepsItsData()
        {
            // Mode None leaves processedImage null, so saving must cope with a scratch that has no
            // result images.
            ScratchProject project = NewProject("None", false);
            Program.Analyze(project);
            string file = Path.Combine(_folder, "unanalysed.vsa");

            new ScratchProjectSerializer().SerializeObject(file, project);
            ScratchProject reopened = new ScratchProjectSerializer().DeSerializeObject(file);

            Assert.Null(reopened.scratches[0].processedImage);
            Assert.Equal(project.scratches[0].scratchData.data.ZLoad, reopened.scratches[0].scratchData.data.ZLoad);
        }

        /// <summary>
        /// A serializable type whose deserializing constructor raises the static flag Made, so a
        /// test can tell whether reading a file built an object of it.
        /// </summary>
        [Serializable]
        public class NotAProject : ISerializable
        {
            public static bool Made;

            public NotAProject()
            {
            }

            protected NotAProject(SerializationInfo info, StreamingContext context)
            {
                Made = true;
            }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
            }
        }

        [Fact]
        public void DeSerializeObject_FileHoldingAnotherType_MakesNoneOfIt()
        {
            string file = Path.Combine(_folder, "other.vsa");
            using (Stream stream = File.Create(file))
            {
                // A plain BinaryFormatter writes the object, so the file is well formed but holds
                // no project.
                new BinaryFormatter().Serialize(stream, new NotAProject());
            }

            // Reading must fail with SerializationException, and Made staying false shows the
            // foreign type's constructor never ran.
            Assert.Throws<SerializationException>(() => new ScratchProjectSerializer().DeSerializeObject(file));
            Assert.False(NotAProject.Made);
        }

        [Fact]
        public void ShowResults_TabulatesEachScratchAndJoinsItsViewers()
        {
            ScratchProject project = NewProject("Standard", false);
            Program.Analyze(project);

            using (DataViewForm results = Program.ShowResults(project))
            {
                // Single fails unless ShowResults opened exactly one image viewer alongside the
                // results form.
                ScratchImageViewer imageViewer = Application.OpenForms.OfType<ScratchImageViewer>().Single();
                try
                {
                    DataGridView table = (DataGridView)results.Controls["dataGridView1"];
                    // The row's cells are the name, the length and the onset load, in that order.
                    Assert.Equal(new object[] { "Plaque_07_3", project.scratches[0].ScratchLength, project.scratches[0].MeanNormalLoadAtStart },
                                 table.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value));
                    Assert.Same(project.scratches[0], imageViewer.targetScratch);
                    Assert.Same(project.scratches[0].processedImage, imageViewer.ScratchImage.Image);
                    // The viewer and its data view refer to each other, and the data view shows
                    // the scratch's own load data.
                    Assert.Same(imageViewer, imageViewer.SDV.SIV);
                    Assert.Same(project.scratches[0].scratchData.data, imageViewer.SDV.data);
                    Assert.True(imageViewer.SDV.GraphLoaded);
                    // The title is built from the scratch name, so "Plaque_07_3" is shown as
                    // "Plaque_07, Scratch 3".
                    Assert.Equal("Plaque_07, Scratch 3", imageViewer.SDV.GraphTitle);

                    // Assist > Start Analysis From ..., then a click 150 pixels along the image,
                    // which begins 2 mm (23 pixels) before the scratch.
                    imageViewer.ScratchStartOffset = 2;
                    // The item is looked up by its text across every drop-down of the main menu;
                    // Single fails if it is missing or appears twice.
                    imageViewer.MainMenuStrip.Items.Cast<ToolStripMenuItem>().SelectMany(menu => menu.DropDownItems.OfType<ToolStripMenuItem>())
                               .Single(item => item.Text == "Start Analysis From ...").PerformClick();
                    // OnMouseClick is protected, so it is called by reflection to raise the
                    // picture box's MouseClick as a real click would, here at x = 150.
                    typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                                   .Invoke(imageViewer.ScratchImage, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 150, 40, 0) });
                    // The start is the click's x less the offset in pixels: 150 − 23 = 127.
                    Assert.Equal(150 - 23, project.scratches[0].StartAnalysisAt);
                }
                finally
                {
                    // Both forms are closed even when an assertion fails, so no viewer is left in
                    // Application.OpenForms for later tests.
                    imageViewer.SDV.Close();
                    imageViewer.Close();
                }
            }
        }

        [Theory]
        [InlineData("Unknown")]
        [InlineData("missing.png")]
        [InlineData("short")]
        public void OpenProject_WrongArguments_GiveNoProject(string mistake)
        {
            string scan = TestFiles.DrawScan(Path.Combine(_folder, "scratch.png"), 194, 12);
            string data = TestFiles.WriteScratch4(Path.Combine(_folder, "P.csv"));
            // Nine arguments in the order a new project takes them. Each case spoils one: an
            // unknown mode, a scan that does not exist, or the last argument dropped.
            List<string> args = new List<string> { Path.Combine(_folder, "p.vsa"), scan, "Standard", "1", data, "200", "100", "200", "573" };
            if (mistake == "Unknown") args[2] = mistake;
            if (mistake == "missing.png") args[1] = Path.Combine(_folder, mistake);
            if (mistake == "short") args.RemoveAt(8);

            // Each mistake gives null rather than an exception.
            Assert.Null(Program.OpenProject(args.ToArray()));
        }

        [Fact]
        public void VsaExe_WrongArguments_PrintsTheUsageAndExitsNonZero()
        {
            // Only two arguments are passed, too few for a new project; UseShellExecute must be
            // false for standard error to be redirected.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VSA.exe") + "\" p.vsa scan.png")
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (Process vsa = Process.Start(start))
            {
                // Standard error is read to its end before waiting, so the process cannot block on
                // a full pipe while the test waits for it to exit.
                string error = vsa.StandardError.ReadToEnd();
                vsa.WaitForExit();

                Assert.Equal(1, vsa.ExitCode);
                Assert.StartsWith("usage: VSA.exe <project file>", error);
            }
        }
    }
}
