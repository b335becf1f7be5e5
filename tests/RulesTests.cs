/*
 * Rule tests that need no files. ScratchProject keeps its scratches by name and rescales its scan
 * from a marked distance. Scratch copies deeply and reads older saved versions, which the Saved
 * helper fakes by dropping newer entries from a SerializationInfo filled by GetObjectData.
 * ColorFunctions is checked for its sRGB gamma pair, its CIEDE2000 distance and its colour
 * correction matrix.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Xunit;

namespace VSA.Tests
{
    public class ScratchProjectRulesTests
    {
        /// <summary>
        /// Makes a cleared scratch with a name and length; every test here clears a new scratch
        /// before setting its fields.
        /// </summary>
        private static Scratch Named(string name, double length = 0)
        {
            Scratch scratch = new Scratch();
            scratch.Clear();
            scratch.scratchName = name;
            scratch.ScratchLength = length;
            return scratch;
        }

        [Fact]
        public void AddUpdateFindRemove_GoByName()
        {
            ScratchProject project = new ScratchProject("p.vsa");
            Scratch first = Named("A", 1);

            Assert.True(project.addScratch(first));
            // Adding the same object again, or another one with a name already held, is refused.
            Assert.False(project.addScratch(first));
            Assert.False(project.addScratch(Named("A")));
            Assert.True(project.addScratch(Named("B")));
            // findScratch gives the list index, here 1 for the second entry, and -1 for a name not
            // held.
            Assert.Equal(1, project.findScratch("B"));
            Assert.Equal(-1, project.findScratch("C"));

            // An existing name is overwritten in place; a new one is added as a copy.
            project.updateScratch(Named("A2", 5), "A");
            // The stored object is kept, and its fields, name included, are overwritten from the
            // given scratch.
            Assert.Same(first, project.scratches[0]);
            Assert.Equal("A2", first.scratchName);
            Assert.Equal(5, first.ScratchLength);
            Scratch added = Named("C", 7);
            project.updateScratch(added, "C");
            Assert.Equal(3, project.scratches.Count);
            // A name not yet held is added as a new object copied from the argument.
            Assert.NotSame(added, project.scratches[2]);
            Assert.Equal(7, project.scratches[2].ScratchLength);

            Assert.True(project.removeScratch("B"));
            // A second removal finds nothing and returns false.
            Assert.False(project.removeScratch("B"));
            Assert.Equal(new[] { "A2", "C" }, project.scratches.Select(s => s.scratchName));
        }

        [Fact]
        public void ScaleImage_ScalesTheScanSoTheMarkedDistanceIsItsLengthAt300Dpi()
        {
            ScratchProject project = new ScratchProject("p.vsa");
            project.srcImage = new Bitmap(400, 200);
            // Two marked points 100 pixels apart vertically.
            project.Scale = new KeyValuePair<Point, Point>(new Point(10, 10), new Point(10, 110));

            // 100 pixels marked as 10 mm: at 11.81 pixels a mm that is 118 pixels.
            project.ScaleImage(10);

            // Both sides scale by 118 / 100: 400 × 1.18 = 472 and 200 × 1.18 = 236.
            Assert.Equal(new Size(472, 236), project.srcImage.Size);
        }
    }

    public class ScratchRulesTests
    {
        [Fact]
        public void Copy_TakesValuesAndClonesImagesAndData()
        {
            Scratch source = new Scratch();
            source.Clear();
            source.scratchName = "A";
            source.processedImage = new Bitmap(4, 4);
            source.scratchData.startPoint = new Point(3, 4);
            source.scratchData.tipWidth = 5;
            source.scratchData.data.ZLoad.Add(9);
            source.ScratchLength = 12;
            source.MeanNormalLoadAtStart = 8;
            source.StartAnalysisAt = 30;
            source.Gamma = 1.8;
            source.SinglePointNormalization = true;

            Scratch copy = new Scratch();
            copy.Copy(source);

            Assert.Equal("A", copy.scratchName);
            Assert.Equal(new Point(3, 4), copy.scratchData.startPoint);
            // The values are compared as doubles, so the int fields are widened.
            Assert.Equal(new[] { 5, 12, 8, 30.0, 1.8 }, new[] { copy.scratchData.tipWidth, copy.ScratchLength, copy.MeanNormalLoadAtStart, copy.StartAnalysisAt, copy.Gamma });
            Assert.True(copy.SinglePointNormalization);
            // Images and load data are new objects, so a later change to the source's samples does
            // not reach the copy.
            Assert.NotSame(source.processedImage, copy.processedImage);
            Assert.NotSame(source.scratchData.data, copy.scratchData.data);
            source.scratchData.data.ZLoad.Add(10);
            Assert.Equal(new double[] { 9 }, copy.scratchData.data.ZLoad);
        }

        /// <summary>
        /// Fakes the SerializationInfo a file of the given version would hold. GetObjectData fills
        /// every entry, and only the entries that version already had are copied, with Version set
        /// to the version.
        /// </summary>
        private static SerializationInfo Saved(Scratch scratch, int version)
        {
            SerializationInfo all = new SerializationInfo(typeof(Scratch), new FormatterConverter());
            scratch.GetObjectData(all, new StreamingContext());
            // What a file of that version held: Gamma from 2, SinglePointNormalization from 3,
            // StartAnalysisAt from 4, and no Version entry at all in version 1.
            Dictionary<string, int> since = new Dictionary<string, int> { { "Version", 2 }, { "Gamma", 2 }, { "SinglePointNormalization", 3 }, { "StartAnalysisAt", 4 } };
            SerializationInfo old = new SerializationInfo(typeof(Scratch), new FormatterConverter());
            foreach (SerializationEntry entry in all)
            {
                int first;
                // An entry is kept if it is not in the table or the version has reached it.
                // Version 3 keeps Gamma and SinglePointNormalization and drops StartAnalysisAt,
                // while version 1 drops all four, Version included.
                if (!since.TryGetValue(entry.Name, out first) || version >= first)
                {
                    old.AddValue(entry.Name, entry.Name == "Version" ? version : entry.Value);
                }
            }
            return old;
        }

        [Fact]
        public void SavedVersions_ReadOnlyWhatTheirVersionHeld()
        {
            Scratch scratch = new Scratch();
            scratch.Clear();
            scratch.scratchName = "A";
            scratch.Gamma = 1.8;
            scratch.SinglePointNormalization = true;
            scratch.StartAnalysisAt = 30;

            // The deserializing constructor is called directly with each faked entry set.
            Scratch v1 = new Scratch(Saved(scratch, 1), new StreamingContext());
            Scratch v3 = new Scratch(Saved(scratch, 3), new StreamingContext());
            Scratch v4 = new Scratch(Saved(scratch, 4), new StreamingContext());

            // Missing entries fall back to defaults. Version 1 reads as Version 1 with Gamma 2.2,
            // no single-point normalization and a start of 0, while version 3 lacks only the
            // start.
            Assert.Equal(new object[] { 1, 2.2, false, 0 }, new object[] { v1.Version, v1.Gamma, v1.SinglePointNormalization, v1.StartAnalysisAt });
            Assert.Equal(new object[] { 3, 1.8, true, 0 }, new object[] { v3.Version, v3.Gamma, v3.SinglePointNormalization, v3.StartAnalysisAt });
            Assert.Equal(new object[] { 4, 1.8, true, 30 }, new object[] { v4.Version, v4.Gamma, v4.SinglePointNormalization, v4.StartAnalysisAt });
            Assert.Equal("A", v1.scratchName);
            // Version 1 still keeps its name, and preProcessedScratchRegion comes back null.
            Assert.Null(v1.preProcessedScratchRegion);
        }
    }

    public class ColorFunctionsTests
    {
        [Fact]
        public void SrgbCompressionAndDecompression_AreInverse()
        {
            // Every 8-bit value comes back unchanged after decompression and recompression.
            for (int value = 0; value < 256; value++)
            {
                Assert.Equal(value, ColorFunctions.SrgbGammaCompression(ColorFunctions.SrgbGammaDecompression(value)));
            }
            Assert.Equal(0.21586, ColorFunctions.SrgbGammaDecompression(128), 5);
            // Linear values above 1 or below 0 are clamped to 255 and 0.
            Assert.Equal(255, ColorFunctions.SrgbGammaCompression(1.5));
            Assert.Equal(0, ColorFunctions.SrgbGammaCompression(-0.1));
        }

        [Theory]
        // Published CIEDE2000 test pairs (Sharma, Wu and Dalal, 2005).
        [InlineData(50.0000, 2.6772, -79.7751, 50.0000, 0.0000, -82.7485, 2.0425)]
        [InlineData(50.0000, 0.0000, 0.0000, 50.0000, -1.0000, 2.0000, 2.3669)]
        [InlineData(50.0000, 2.5000, 0.0000, 73.0000, 25.0000, -18.0000, 27.1492)]
        [InlineData(60.2574, -34.0099, 36.2677, 60.4626, -34.1751, 39.4387, 1.2644)]
        public void CalculateDeltaE2000_MatchesPublishedPairs(double l1, double a1, double b1, double l2, double a2, double b2, double expected)
        {
            Assert.Equal(expected, ColorFunctions.CalculateDeltaE2000(new List<double> { l1, a1, b1 }, new List<double> { l2, a2, b2 }), 4);
            // Swapping the two colours must give the same distance.
            Assert.Equal(expected, ColorFunctions.CalculateDeltaE2000(new List<double> { l2, a2, b2 }, new List<double> { l1, a1, b1 }), 4);
        }

        [Fact]
        public void FindColorCorrectionMatrix_RecoversTheMatrixTheChipsWereMadeWith()
        {
            double[,] gains = { { 0.8, 0, 0 }, { 0, 1.1, 0 }, { 0, 0, 1.25 } };
            Dictionary<int, List<double>> raw = new Dictionary<int, List<double>>();
            for (int chip = 0; chip < 24; chip++)
            {
                // Each chip's reference linear RGB is divided by its channel's gain, so the matrix
                // that maps these raw values back to the references is the gains matrix.
                raw[chip] = ColorFunctions.ChipLinearRgbValues[chip].Select((value, i) => value / gains[i, i]).ToList();
            }

            Dictionary<int, double> errors;
            double[,] found = ColorFunctions.FindColorCorrectionMatrix(raw, out errors);

            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    Assert.Equal(gains[i, j], found[i, j], 6);
            // One fitting error is reported per chip, and each is near zero because the diagonal
            // matrix fits every chip exactly.
            Assert.Equal(24, errors.Count);
            Assert.All(errors.Values, error => Assert.True(error < 1e-6));
        }
    }
}
