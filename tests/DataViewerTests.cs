using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ScratchDataViewer;
using Xunit;
using Viewer = ScratchDataViewer.ScratchDataViewer;

namespace VSA.Tests
{
    public class DataViewerTests
    {
        private readonly string _folder = TestFiles.NewFolder();

        private static ToolStripMenuItem MenuItem(Viewer viewer, string text)
        {
            return viewer.MainMenuStrip.Items.Cast<ToolStripMenuItem>()
                         .SelectMany(menu => menu.DropDownItems.OfType<ToolStripMenuItem>())
                         .Single(item => item.Text == text);
        }

        private static T Opened<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().Single();
        }

        [Fact]
        public void OpeningADataFile_PlotsItAndReadsTheValuesUnderTheMouse()
        {
            using (Viewer viewer = new Viewer(true, TestFiles.WriteScratch4(Path.Combine(_folder, "Plaque_07_3.csv"))))
            {
                Assert.True(viewer.GraphLoaded);
                Assert.Equal("Plaque_07, Scratch 3", viewer.DataChart.GraphPane.Title.Text);
                Assert.Equal(_folder, viewer.InitialDirectory);
                Assert.Equal(new[] { true, true, false, false, false }, new[] { viewer.XLoadCurve, viewer.ZLoadCurve, viewer.XPosCurve, viewer.ZPosCurve, viewer.SCoFCurve }.Select(c => c.IsVisible));

                viewer.XPos.Checked = true;
                Assert.True(viewer.XPosCurve.IsVisible);

                // 10 mm along the scratch the normal load is 2 + 0.7 * 10 N.
                viewer.SetLineElement(10);
                Assert.Equal("9.000", viewer.groupBox1.Controls["ZLoadValue"].Text);
                Assert.Equal("10.000", viewer.groupBox1.Controls["XPositionValue"].Text);
                Assert.Single(viewer.DataChart.GraphPane.GraphObjList);

                // Without the comparator the line goes.
                viewer.ShowLine.Checked = false;
                Assert.Empty(viewer.DataChart.GraphPane.GraphObjList);
            }
        }

        [Theory]
        [InlineData("Plaque.csv", "Plaque")]
        [InlineData("A12_3.sdf", "A12, Scratch 3")]
        [InlineData("Plaque_07_3.csv", "Plaque_07, Scratch 3")]
        public void MangleGraphTitle_NamesTheScratchAfterTheLastUnderscore(string file, string title)
        {
            using (Viewer viewer = new Viewer(false))
            {
                viewer.MangleGraphTitle(Path.Combine(_folder, file));

                Assert.Equal(title, viewer.GraphTitle);
            }
        }

        [Fact]
        public void ExportChartAs_PassesTheEnteredSizeAndZeroForAnEntryThatIsNoNumber()
        {
            using (Viewer viewer = new Viewer(true, TestFiles.WriteScratch4(Path.Combine(_folder, "P_1.csv"))))
            {
                MenuItem(viewer, "Export Chart As ...").PerformClick();
                ExportAsSettings settings = Opened<ExportAsSettings>();
                Assert.Equal(viewer.DataChart.Width.ToString(), settings.Controls["textBoxWidth"].Text);
                Assert.Equal(viewer.DataChart.Height.ToString(), settings.Controls["textBoxHeight"].Text);

                // The viewer's own handler opens a save dialog, so a test handler takes its place.
                settings = new ExportAsSettings(1, 1);
                int[] passed = null;
                settings.ExportParametersUpdated += (width, height) => passed = new[] { width, height };
                settings.Show();
                settings.Controls["textBoxWidth"].Text = "800";
                settings.Controls["textBoxHeight"].Text = "tall";
                ((Button)settings.Controls["buttonExport"]).PerformClick();

                Assert.Equal(new[] { 800, 0 }, passed);
                Assert.True(settings.IsDisposed);
                Opened<ExportAsSettings>().Close();
            }
        }

        [Fact]
        public void PropertiesLookupMeanAndTestInformation_ShowTheLoadedData()
        {
            using (Viewer viewer = new Viewer(true, TestFiles.WriteScratch4(Path.Combine(_folder, "P_1.csv"))))
            {
                MenuItem(viewer, "Scratch Properties").PerformClick();
                ScratchProperties properties = Opened<ScratchProperties>();
                Assert.Equal(new[] { "40", "100", "1000", "2", "30", "185", "100", "0.1", "0.2", "0.4", "0.3", "Plaque A, tip 1 mm" },
                             new[] { properties.labelLength, properties.label1Velocity, properties.labelCaptureRate, properties.labelStartLoad,
                                     properties.labelEndLoad, properties.labelMHC, properties.label1ScratchStart, properties.labelXLoadTare,
                                     properties.labelZLoadTare, properties.label1XPositionTare, properties.labelZDepthTare, properties.labelComments }.Select(l => l.Text));
                properties.Close();

                MenuItem(viewer, "Lookup Mean").PerformClick();
                LookupMean lookup = Opened<LookupMean>();
                lookup.Controls["textBoxPosition"].Text = "20";
                lookup.Controls["textBoxRadius"].Text = "0.5";
                ((Button)lookup.Controls["buttonLookup"]).PerformClick();
                Assert.Equal("16.000", lookup.Controls["labelMeanValue"].Text);
                lookup.Close();

                MenuItem(viewer, "Test Information").PerformClick();
                TestInformation information = Opened<TestInformation>();
                Assert.Equal("2026-12-13 10:00", information.Controls["labelTimeOfTestValue"].Text);
                Assert.Equal("Plaque A, tip 1 mm", information.Controls["textBoxComments"].Text);
                information.Close();

                viewer.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Single(m => m.Text == "Help").DropDownItems[0].PerformClick();
                SDVAbout about = Opened<SDVAbout>();
                Assert.Contains("Scratch Data Viewer", about.Controls.Cast<Control>().Select(c => c.Text));
                Assert.Contains("Version 1.0.0.0", about.Controls.Cast<Control>().Select(c => c.Text));
                about.Close();
            }
        }
    }
}
