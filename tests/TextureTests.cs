/*
 * Tests run ScratchAnalyzer's texture, mar and statistics analyses on a drawn 300 dpi scan paired
 * with a generated Scratch4 data file, and also check the PPM reader and two ModuleTester helpers.
 * The analysis tests build a project through NewAnalyzer, whose out parameter hands back the
 * Scratch the analyzer writes its results into. Tests that run the external texture tool copy it
 * beside the test host first, and the tool-check test deletes it and then restores it so later
 * tests still find it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace VSA.Tests
{
    public class TextureTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own empty temp folder.
        /// </summary>
        private readonly string _folder = TestFiles.NewFolder();

        private const double VisibleMm = TestFiles.VisibleMm;
        private const double OnsetLoad = TestFiles.OnsetLoad;

        private ScratchAnalyzer NewAnalyzer(bool mar, out Scratch scratch, bool referenceStrip = false)
        {
            // With mar true the scan has a 59 px band starting at the points' x, otherwise a 12 px
            // band centred on x = 200.
            ScratchProject project = TestFiles.NewProject(_folder, "None", mar, referenceStrip);
            scratch = project.scratches[0];
            return new ScratchAnalyzer(scratch, project);
        }

        /// <summary>
        /// The band is visible for 25.06 mm of the 40 mm scratch, so TextureAnalyze is expected to
        /// give 25.06 and Ford5Finger the remaining 14.94.
        /// </summary>
        [Theory]
        [InlineData("TextureAnalyze", VisibleMm)]
        [InlineData("Ford5Finger", 40 - VisibleMm)]
        public void TexturedAnalyze_ThroughTheTextureTool_MeasuresTheDrawing(string mode, double expected)
        {
            TestFiles.InstallTextureTool();
            Scratch scratch;
            ScratchAnalyzer analyzer = NewAnalyzer(false, out scratch);

            Assert.True(analyzer.TexturedAnalyze(10, 1, mode));

            // Precision 0 compares after rounding to whole numbers, so 25.06 must come out as 25
            // and 14.94 as 15.
            Assert.Equal(expected, scratch.ScratchLength, 0);
            Assert.NotNull(scratch.processedImage);
        }

        [Fact]
        public void MarTexturedAnalyze_FillsTheBandBlocksThatDifferFromTheReferenceRed()
        {
            Scratch scratch;
            ScratchAnalyzer analyzer = NewAnalyzer(true, out scratch, true);

            Assert.True(analyzer.MarTexturedAnalyze(10, 1));

            // The visible mar covers four 1 mm block columns of the band over 25 block rows
            // (rows 48 to 347 of the crop, the last one two-thirds mar).
            Bitmap image = scratch.processedImage;
            int red = 0;
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                    if (image.GetPixel(x, y).ToArgb() == Color.Red.ToArgb()) red++;
            // Each 1 mm block is 12 by 12 pixels, so 4 columns times 25 rows times 144 pixels
            // gives 14400 red pixels.
            Assert.Equal(4 * 25 * 12 * 12, red);
        }

        [Fact]
        public void MarStatisticsAnalyze_MeasuresTheVisibleMar()
        {
            Scratch scratch;
            ScratchAnalyzer analyzer = NewAnalyzer(true, out scratch);

            Assert.True(analyzer.MarStatisticsAnalyze());

            Assert.Equal(VisibleMm, scratch.ScratchLength, 0);
            // OnsetLoad is 2 + 0.7 * 14.94, about 12.46 N, and the range allows 0.7 N, the load
            // change over 1 mm of scratch.
            Assert.InRange(scratch.MeanNormalLoadAtStart, OnsetLoad - 0.7, OnsetLoad + 0.7);
        }

        [Fact]
        public void MarStatisticsAnalyzeImproved_GivesTheBrightnessRowsAndTheLoadOffsets()
        {
            Scratch scratch;
            ScratchAnalyzer analyzer = NewAnalyzer(true, out scratch);
            Dictionary<string, double[]> output;

            Assert.True(analyzer.MarStatisticsAnalyzeImproved(out output, 5, 20));

            // One row a scan line of the 40 mm scratch, from its end: the mar path is as bright
            // as the background until the visible part's 296 rows.
            double background = ColorFunctions.SrgbGammaDecompression(128);
            double mar = ColorFunctions.SrgbGammaDecompression(200);
            // 473 rows is 573 - 100, one for each scan line between the start and end points.
            Assert.Equal(473, output["Background Linear Brightness"].Length);
            Assert.All(output["Background Linear Brightness"], value => Assert.Equal(background, value, 6));
            double[] path = output["Mar Path Linear Brightness"];
            // Counted from the end, row 100 is at y = 473, below the band, which stops at row 395.
            Assert.Equal(background, path[100], 6);
            Assert.Equal(296, path.Count(value => Math.Abs(value - mar) < 1e-6));

            // 5 N is passed 43 samples into the scratch and 20 N 258 in, 21.5 mm apart.
            Assert.Equal(new[] { 43, 258, 21.5 }, output["Load Offset Config"].Take(3));

            // Without load data there are brightness rows and no load offsets.
            scratch.scratchData.data = null;
            Assert.True(analyzer.MarStatisticsAnalyzeImproved(out output, 5, 20));
            // Assert.Equal compares sequences, so the two keys must also come in this order.
            Assert.Equal(new[] { "Background Linear Brightness", "Mar Path Linear Brightness" }, output.Keys);
        }

        [Fact]
        public void ReadBitmapFromPPM_ReadsP6AndRefusesOtherLayouts()
        {
            string good = Path.Combine(_folder, "good.ppm");
            // A binary P6 header with a comment line, size 2 by 1 and maximum 255, followed by six
            // raw bytes for two RGB pixels.
            File.WriteAllBytes(good, Encoding.ASCII.GetBytes("P6\n# made by a test\n2 1\n255\n").Concat(new byte[] { 255, 0, 0, 1, 2, 3 }).ToArray());
            string plain = Path.Combine(_folder, "plain.ppm");
            File.WriteAllText(plain, "P3\n# plain\n1 1\n255\n0 0 0\n");

            Bitmap image = ScratchAnalyzer.ReadBitmapFromPPM(good);

            Assert.Equal(new Size(2, 1), image.Size);
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), image.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), image.GetPixel(1, 0).ToArgb());
            // The ASCII P3 layout gives null instead of a bitmap.
            Assert.Null(ScratchAnalyzer.ReadBitmapFromPPM(plain));
        }

        private static string Md5Hex(byte[] bytes)
        {
            // Lowercase hex with two digits per byte, the form Zenviviomd5 is compared against.
            return string.Concat(MD5.Create().ComputeHash(bytes).Select(b => b.ToString("x2")));
        }

        [Fact]
        public void Zenviviomd5_HashesTheUtf7Bytes()
        {
            // UTF-7 writes '+' as "+-".
            Assert.Equal(Md5Hex(Encoding.ASCII.GetBytes("AB+-12")), ModuleTester.Zenviviomd5("AB+12"));
            // Hashing the bytes as written, without the UTF-7 escaping, gives a different digest.
            Assert.NotEqual(Md5Hex(Encoding.ASCII.GetBytes("AB+12")), ModuleTester.Zenviviomd5("AB+12"));
            // Without a '+' the UTF-7 bytes and the ASCII bytes are the same.
            Assert.Equal(Md5Hex(Encoding.ASCII.GetBytes("AB12")), ModuleTester.Zenviviomd5("AB12"));
        }

        [Fact]
        public void TAIsInstalled_LooksForTheToolBesideTheProgram()
        {
            string tool = TestFiles.InstallTextureTool();
            Assert.True(ModuleTester.TAIsInstalled());

            File.Delete(tool);
            // The tool is put back in finally so that tests run after this one still find it, and
            // since parallel runs are turned off, no other test sees it missing.
            try
            {
                Assert.False(ModuleTester.TAIsInstalled());
            }
            finally
            {
                TestFiles.InstallTextureTool();
            }
        }
    }
}
