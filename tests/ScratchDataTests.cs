/*
 * Tests ScratchData against files written by TestFiles: Scratch4 CSV files in several header
 * versions and Scratch3 text files. These are read through LoadData or LoadCSVData and checked for
 * header values, samples and where the scratch starts. Further tests cover smoothing with
 * FilterData, plot sets from CreateDataSets, Copy, upgrading data saved as version 3, and the
 * windowed mean. The last ones write with SaveCSVData and SaveScratch3Version, then read the files
 * back.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using ScratchDataViewer;
using Xunit;

namespace VSA.Tests
{
    public class ScratchDataTests
    {
        private readonly string _folder = TestFiles.NewFolder();

        [Fact]
        public void LoadData_Scratch4File_GivesHeaderValuesAndSamples()
        {
            ScratchData data = new ScratchData();

            // LoadData returns true once the file is read.
            Assert.True(data.LoadData(TestFiles.WriteScratch4(Path.Combine(_folder, "P_1.csv"))));
            // The file is let go once read.
            File.Open(Path.Combine(_folder, "P_1.csv"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();

            Assert.Equal("2026-12-13 10:00", data.TimeOfTest);
            Assert.Equal(6, data.FileVersion);
            Assert.Equal("Plaque A, tip 1 mm", data.Comments);
            // Header values come back in their own fields, and Tare holds four values.
            Assert.Equal(new double[] { 2, 30, 185 }, new[] { data.StartLoad, data.EndLoad, data.MHC });
            Assert.Equal(new[] { 100, 40, 1000 }, new[] { data.Velocity, data.Length, data.CaptureRate });
            Assert.Equal(new[] { 0.1, 0.2, 0.4, 0.3 }, data.Tare);
            Assert.Equal(600, data.ZLoad.Count);
            // Index 300 is in the loaded part of the scratch, where the normal load reads 16 and
            // the position 20.
            Assert.Equal(16.0, data.ZLoad[300], 6);
            Assert.Equal(20.0, data.XPos[300], 6);
            // The scratch starts after the 100 samples at rest; a 40 mm scratch is 400 samples.
            Assert.Equal(100, data.ScratchStart);
            // 40 mm ÷ 100 mm/s × 1000 samples/s = 400 samples.
            Assert.Equal(400, data.DataPoints);
        }

        [Fact]
        public void LoadCSVData_ReadsEachHeaderLayout()
        {
            // Version 3: no "Version:" line; the loads and MHC are zero and the comments are the
            // lines before "Scratch Rate (mm/s):".
            ScratchData v3 = new ScratchData();
            // A null version writes no "Version:" line, which the reader takes as version 3.
            Assert.True(v3.LoadCSVData(TestFiles.WriteScratch4(Path.Combine(_folder, "v3.csv"), null, 0, "old layout")));
            Assert.Equal(3, v3.FileVersion);
            Assert.Equal(new double[] { 0, 0, 0 }, new[] { v3.StartLoad, v3.EndLoad, v3.MHC });
            Assert.Equal("old layout", v3.Comments);
            Assert.Equal(100, v3.Velocity);

            // Version 4: comments are the lines between "Version:" and "Start Load:", and there is
            // no lead-in line.
            ScratchData v4 = new ScratchData();
            Assert.True(v4.LoadCSVData(TestFiles.WriteScratch4(Path.Combine(_folder, "v4.csv"), 4, 0, "new layout")));
            Assert.Equal("new layout", v4.Comments);
            Assert.Equal(30, v4.EndLoad);
            // LeadIn stays 0 for version 4.
            Assert.Equal(0, v4.LeadIn);

            // A recent version without its "Lead In (ms):" line is not read.
            File.WriteAllLines(Path.Combine(_folder, "v6.csv"), File.ReadAllLines(TestFiles.WriteScratch4(Path.Combine(_folder, "v6.csv"), 6, 0)).Where(l => !l.StartsWith("Lead In")));
            // The missing line makes LoadCSVData return false rather than throw.
            Assert.False(new ScratchData().LoadCSVData(Path.Combine(_folder, "v6.csv")));
        }

        [Fact]
        public void LoadData_Scratch3File_TurnsLateralLoadOverAndTakesOffTheNormalLoadTare()
        {
            ScratchData data = new ScratchData();

            Assert.True(data.LoadData(TestFiles.WriteScratch3(Path.Combine(_folder, "s3.txt"))));
            // As with the CSV reader, the Scratch3 file is not left open.
            File.Open(Path.Combine(_folder, "s3.txt"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();

            // A Scratch3 file reads as version -1.
            Assert.Equal(-1, data.FileVersion);
            Assert.Equal(new[] { 40, 100, 1000 }, new[] { data.Length, data.Velocity, data.CaptureRate });
            Assert.Equal(185, data.MHC);
            Assert.Equal(0.5, data.Tare[1]);
            // At index 50, before the start at 102, the lateral load reads 0.1.
            Assert.Equal(0.1, data.XLoad[50], 6);
            Assert.Equal(16.0, data.ZLoad[300], 6);
            // In the loaded part, once turned over, the lateral load reads as 0.3 times the normal
            // load.
            Assert.Equal(0.3 * 16.0, data.XLoad[300], 6);
            // The start is where the third sample above twice the resting lateral load is seen.
            Assert.Equal(102, data.ScratchStart);
        }

        [Fact]
        public void FindScratchStart_AddsTheLeadIn()
        {
            ScratchData data = new ScratchData();

            data.LoadData(TestFiles.WriteScratch4(Path.Combine(_folder, "lead.csv"), 7, 50));

            // 50 lead-in samples at 1000 samples/s and 100 mm/s are 5 mm, and the start moves from
            // 100 to 150.
            Assert.Equal(50, data.LeadInDataPoints);
            Assert.Equal(5, data.LeadInMm);
            Assert.Equal(150, data.ScratchStart);
        }

        [Fact]
        public void FilterData_WeightsSumToOneAndTheEdgesStayZero()
        {
            ScratchData data = new ScratchData();
            for (int i = 0; i < 20; i++)
            {
                data.XLoad.Add(1);
                data.ZLoad.Add(2);
                data.XPos.Add(3);
                data.ZPos.Add(4);
            }
            // Set by hand, since no file is read to count the samples.
            data.DataPoints = 20;

            // Constant inputs stay constant inside, showing the weights sum to one. The first and
            // last three of the 20 samples, which the window cannot span, stay 0.
            Assert.Equal(2, data.FilterData("Mean", 3));

            Assert.Equal(20, data.sZLoad.Count);
            Assert.All(data.sZLoad.Skip(3).Take(14), value => Assert.Equal(2.0, value, 12));
            Assert.All(data.sXPos.Skip(3).Take(14), value => Assert.Equal(3.0, value, 12));
            Assert.Equal(new double[] { 0, 0, 0 }, data.sZLoad.Take(3));
            Assert.Equal(new double[] { 0, 0, 0 }, data.sZLoad.Skip(17));
        }

        [Fact]
        public void CreateDataSets_FileShorterThanOneScratch_PlotsEverySampleFromZero()
        {
            ScratchData data = new ScratchData();
            data.Length = 40;
            data.Velocity = 100;
            data.CaptureRate = 1000;
            for (int i = 0; i < 200; i++)
            {
                data.XLoad.Add(1);
                // ZLoad rises by one per sample, so each plotted Y shows its index.
                data.ZLoad.Add(i);
                data.XPos.Add(i / 10.0);
                data.ZPos.Add(0);
            }

            data.CreateDataSets();

            // The 200 samples are fewer than the 400 a 40 mm scratch needs, so every sample is
            // plotted from index 0 with a start of 0. X follows XPos, so index 199 gives 199 / 10
            // = 19.9.
            Assert.Equal(200, data.gZLoad.Count);
            Assert.Equal(0, data.gZLoad[0].X);
            Assert.Equal(19.9, data.gZLoad[199].X, 9);
            Assert.Equal(199, data.gZLoad[199].Y);
            Assert.Equal(0, data.ScratchStart);
        }

        [Fact]
        public void Copy_KeepsTheHeaderAndEverySeries()
        {
            ScratchData original = new ScratchData();
            original.LoadData(TestFiles.WriteScratch4(Path.Combine(_folder, "copy.csv")));
            // PContrast is filled to the 600 samples so CreateDataSets also builds gPContrast.
            original.PContrast.AddRange(Enumerable.Range(0, 600).Select(i => i / 600.0));
            original.CreateDataSets();

            ScratchData copy = original.Copy();

            Assert.Equal(original.gPContrast.Select(p => p.Y), copy.gPContrast.Select(p => p.Y));
            Assert.Equal(original.Tare, copy.Tare);
            Assert.Equal(new object[] { original.TimeOfTest, original.MHC, original.Comments }, new object[] { copy.TimeOfTest, copy.MHC, copy.Comments });
        }

        [Fact]
        public void SavedVersion3_GetsItsFrictionSeriesFromTheLoads()
        {
            ScratchData data = new ScratchData();
            data.LoadData(TestFiles.WriteScratch4(Path.Combine(_folder, "v3.csv")));
            SerializationInfo all = new SerializationInfo(typeof(ScratchData), new FormatterConverter());
            data.GetObjectData(all, new StreamingContext());
            SerializationInfo v3 = new SerializationInfo(typeof(ScratchData), new FormatterConverter());
            foreach (SerializationEntry entry in all)
            {
                // Every entry from GetObjectData is kept and only Version is set to 3, as a file
                // of that version would be read.
                v3.AddValue(entry.Name, entry.Name == "Version" ? 3 : entry.Value);
            }

            ScratchData read = new ScratchData(v3, new StreamingContext());
            // FixVersion2Data fills SCoF with the lateral over the normal load for each sample,
            // and builds its plot set to the length of the lateral load's.
            read.FixVersion2Data();

            Assert.Equal(data.XLoad.Select((x, i) => x / data.ZLoad[i]), read.SCoF);
            Assert.Equal(data.gXLoad.Count, read.gSCoF.Count);
        }

        [Fact]
        public void CalculateMeanAt_DividesByTheWholeWindowAtTheEdges()
        {
            ScratchData data = new ScratchData();
            data.ZLoad.AddRange(Enumerable.Repeat(1.0, 10));

            // A window of radius 2 at index 5 spans five ones, so the mean is 1.0. At index 0 only
            // indices 0 to 2 exist, giving 3 / 5 = 0.6, and index 9 likewise spans only 7 to 9.
            Assert.Equal(1.0, data.CalculateMeanAt(5, 2), 12);
            Assert.Equal(0.6, data.CalculateMeanAt(0, 2), 12);
            Assert.Equal(0.6, data.CalculateMeanAt(9, 2), 12);
        }

        [Fact]
        public void SaveCSVData_ThenLoadData_GivesBackTheHeaderAndSamples()
        {
            ScratchData original = new ScratchData();
            original.LoadData(TestFiles.WriteScratch4(Path.Combine(_folder, "orig.csv")));

            string saved = Path.Combine(_folder, "saved.sdf");
            // The header and samples are written to an .sdf file that LoadData accepts.
            Assert.True(original.SaveCSVData(saved));
            ScratchData reloaded = new ScratchData();
            Assert.True(reloaded.LoadData(saved));

            Assert.Equal(original.TimeOfTest, reloaded.TimeOfTest);
            Assert.Equal(original.Comments, reloaded.Comments);
            Assert.Equal(new[] { original.StartLoad, original.EndLoad, original.MHC }, new[] { reloaded.StartLoad, reloaded.EndLoad, reloaded.MHC });
            Assert.Equal(new[] { original.Velocity, original.Length, original.CaptureRate, original.ScratchStart },
                         new[] { reloaded.Velocity, reloaded.Length, reloaded.CaptureRate, reloaded.ScratchStart });
            Assert.Equal(original.Tare, reloaded.Tare);
            Assert.Equal(original.ZLoad, reloaded.ZLoad);
            Assert.Equal(original.XLoad, reloaded.XLoad);
            Assert.Equal(original.XPos, reloaded.XPos);
        }

        [Fact]
        public void SaveScratch3Version_WritesTheScratch3HeaderAndARampedPosition()
        {
            ScratchData data = new ScratchData();
            data.LoadData(TestFiles.WriteScratch3(Path.Combine(_folder, "s3.txt")));
            // XLoad is cut to 595 samples, and keeping whole tens of these gives the 590 rows
            // written.
            data.XLoad.RemoveRange(595, 5);

            string saved = Path.Combine(_folder, "s3out.csv");
            Assert.True(data.SaveScratch3Version(saved));
            string[] lines = File.ReadAllLines(saved);

            Assert.Equal(new[] { "Version: -1", "Scratch Length: 40", "Starting Load: 2", "Ending Load: 30", "Scratch Velocity: 100", "ZLoad Tare Value: 0.5" },
                         lines.Skip(1).Take(6));
            Assert.Equal("Comments:", lines[13]);
            Assert.Equal("Time (s) - X Load (N) - Z Load (N) - X Pos. (mm) - Z Pos. (um)", lines[14]);
            // Whole tens of samples only; the position runs from 0 at the start over the length.
            // The lateral load is turned over again and the normal load carries its tare, as in
            // a Scratch3 file, so the Scratch3 loader reads back the same loads.
            Assert.Equal(15 + 590, lines.Length);
            // Time is the index over the capture rate, 102 / 1000 = 0.102 s. Row 102 is the
            // scratch start, so the position there is 0.
            Assert.Equal("0.102000,-0.642000,2.640000,0.000000,0.000000", lines[15 + 102]);
            // The position at row 302 is (302 − 102) / 1000 s × 100 mm/s = 20 mm.
            Assert.Equal("0.302000,-4.842000,16.640000,20.000000,0.000000", lines[15 + 302]);
            ScratchData reloaded = new ScratchData();
            Assert.True(reloaded.LoadData(saved));
            Assert.Equal(-1, reloaded.FileVersion);
            // Rounded to six places because the file holds six decimals.
            Assert.Equal(data.XLoad.Take(590), reloaded.XLoad.Select(x => System.Math.Round(x, 6)));
            Assert.Equal(data.ZLoad.Take(590).Select(z => System.Math.Round(z, 6)), reloaded.ZLoad.Select(z => System.Math.Round(z, 6)));
        }
    }
}
