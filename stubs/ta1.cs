// Stand-in for the texture-analysis tool script\analysis\ta1.exe that ScratchAnalyzer.TexturedAnalyze
// runs; the tool itself can't be had. Called as: ta1 "<png>" <sensitivity> <angle> <suppression>.
// It marks the pixels where the surface is textured, that is where the grey level differs from the
// mean of the 5x5 pixels around it by at least 255 * suppression / sensitivity, white on black, and
// writes them to "<png>.ppm" as binary P6 with one comment line. The angle is taken and not used.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;

static class TextureAnalysis
{
    static int Main(string[] args)
    {
        if (args.Length < 4)
        {
            Console.Error.WriteLine("usage: ta1 <png> <sensitivity> <angle> <suppression>");
            return 2;
        }
        double sensitivity = double.Parse(args[1], CultureInfo.InvariantCulture);
        double suppression = double.Parse(args[3], CultureInfo.InvariantCulture);
        double limit = 255.0 * suppression / Math.Max(sensitivity, 1e-9);

        using (Bitmap image = new Bitmap(args[0]))
        {
            int width = image.Width, height = image.Height;
            double[,] gray = new double[width, height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color c = image.GetPixel(x, y);
                    gray[x, y] = 0.299 * c.R + 0.587 * c.G + 0.114 * c.B;
                }

            using (BinaryWriter writer = new BinaryWriter(File.Create(args[0] + ".ppm")))
            {
                writer.Write(System.Text.Encoding.ASCII.GetBytes("P6\n# texture of " + Path.GetFileName(args[0]) + "\n" + width + " " + height + "\n255\n"));
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        double sum = 0;
                        int count = 0;
                        for (int j = Math.Max(0, y - 2); j <= Math.Min(height - 1, y + 2); j++)
                            for (int i = Math.Max(0, x - 2); i <= Math.Min(width - 1, x + 2); i++)
                            {
                                sum += gray[i, j];
                                count++;
                            }
                        byte value = Math.Abs(gray[x, y] - sum / count) >= limit ? (byte)255 : (byte)0;
                        writer.Write(new byte[] { value, value, value });
                    }
            }
        }
        return 0;
    }
}
