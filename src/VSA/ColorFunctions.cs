/*
 * Color math for scoring measured RGB values against a fixed 24-chip reference chart and for
 * searching for a 3x3 correction matrix. The static constructor turns each chip's 8-bit sRGB into
 * linear values and a grayscale value once, before any member is used. Scoring applies a candidate
 * matrix to raw RGB with ColorTransform and treats the result as linear sRGB. It then converts
 * that through D65 XYZ into Lab and compares it with the chip's own Lab by CIEDE2000.
 * FindColorCorrectionMatrix repeats this scoring over nearby matrices, shrinking its step until
 * the step or the pass count runs out.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace VSA
{    
    public static class ColorFunctions
    {
        /// <summary>
        /// Display labels whose array index matches the chip keys 0–23 used by the value tables.
        /// </summary>
        public static string[] ChipNames;
        /// <summary>
        /// Reference color of each chip as 8-bit sRGB, keyed 0–23.
        /// </summary>
        public static Dictionary<int, List<int>> ChipRgbValues;
        /// <summary>
        /// Linear-light form of ChipRgbValues under the same keys; GetChipError and
        /// FindColorCorrectionMatrix compare against these.
        /// </summary>
        public static Dictionary<int, List<double>> ChipLinearRgbValues;
        /// <summary>
        /// Luminance of each chip from its linear values, added in key order so the list index
        /// equals the chip number.
        /// </summary>
        public static List<double> ChipGrayscaleValues;
       

        static ColorFunctions()
        {
            ChipNames = new string[24] { "00 Dark Skin", "01 Light Skin", "02 Blue Sky", "03 Foliage", "04 Blue Flower", "05 Bluish Green", "06 Orange", "07 Purple Red", "08 Moderate Red", "09 Purple", "10 Yellow Green", "11 Orange Yellow", "12 Blue", "13 Green", "14 Red", "15 Yellow", "16 Magenta", "17 Cyan", "18 White", "19 Neutral 80", "20 Neutral 65", "21 Neutral 50", "22 Neutral 35", "23 Black" };
            ChipRgbValues = new Dictionary<int, List<int>>
            {   
                {00     ,new List<int>  {115    ,82     ,68}},
                {01     ,new List<int>  {194    ,150    ,130}},
                {02     ,new List<int>  {98     ,122    ,157}},
                {03     ,new List<int>  {87     ,108    ,67}},
                {04     ,new List<int>  {133    ,128    ,177}},
                {05     ,new List<int>  {103    ,189    ,170}},
                {06     ,new List<int>  {214    ,126    ,44}},
                {07     ,new List<int>  {80     ,91     ,166}},
                {08     ,new List<int>  {193    ,90     ,99}},
                {09     ,new List<int>  {94     ,60     ,108}}, 
                {10     ,new List<int>  {157    ,188    ,64}},
                {11     ,new List<int>  {224    ,163    ,46}},
                {12     ,new List<int>  {56     ,61     ,150}},
                {13     ,new List<int>  {70     ,148    ,73}},
                {14     ,new List<int>  {175    ,54     ,60}},
                {15     ,new List<int>  {231    ,199    ,31}},
                {16     ,new List<int>  {187    ,86     ,149}},
                {17     ,new List<int>  {8      ,133    ,161}}, 
                {18     ,new List<int>  {243    ,243    ,242}},
                {19     ,new List<int>  {200    ,200    ,200}},
                {20     ,new List<int>  {160    ,160    ,160}},
                {21     ,new List<int>  {122    ,122    ,121}},
                {22     ,new List<int>  {85     ,85     ,85}},
                {23     ,new List<int>  {52     ,52     ,52}},
            };
            ChipLinearRgbValues = new Dictionary<int, List<double>>();
            ChipGrayscaleValues = new List<double>();
            
            
            // Loops by position rather than over the dictionary, so every key from 0 to Count-1
            // must exist or ChipRgbValues[i] throws KeyNotFoundException.
            for (int i = 0; i < ChipRgbValues.Count; i++)
            {
                // Each channel is decoded separately; e.g. chip 19 (200,200,200) gives about 0.578
                // in every channel.
                List<double> tempConvertedList = new List<double>   {   SrgbGammaDecompression(ChipRgbValues[i][0]),
                                                                        SrgbGammaDecompression(ChipRgbValues[i][1]),
                                                                        SrgbGammaDecompression(ChipRgbValues[i][2]) };
                ChipLinearRgbValues.Add(i,tempConvertedList);
                // Grayscale comes from the linear values, so chip 19 also gives about 0.578,
                // because the three weights sum to 1.
                ChipGrayscaleValues.Add(GrayscaleFromLinearRgb(tempConvertedList));
            }
            
        }

        /// <summary>
        /// Inverse sRGB transfer curve, mapping an 8-bit channel to linear light in 0–1: a straight
        /// line (divide by 12.92) below the threshold, a 2.4 power above it. E.g. 128 → 0.50196 →
        /// ((0.50196+0.055)/1.055)^2.4 ≈ 0.2159, and 255 → 1.0.
        /// </summary>
        public static double SrgbGammaDecompression(int byteRgb)
        {
            // Out-of-range input only shows an error box; the value still goes through the
            // formula, so the result lies outside 0–1.
            if (byteRgb > 255 || byteRgb < 0)
            {
                MessageBox.Show("Color index not within 0-255", "Index out of range", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            double normRgb = byteRgb / 255.0;
            // This threshold divided by 12.92 gives the 0.0031306684… threshold in
            // SrgbGammaCompression, so both functions switch branch at matching points.
            if (normRgb < 0.0404482362771082)
            {
                return normRgb / 12.92;
            }
            return Math.Pow((normRgb + 0.055) / 1.055, 2.4);
        }

        /// <summary>
        /// Forward sRGB curve, the reverse of SrgbGammaDecompression: linear value to an 8-bit
        /// channel, rounded and clamped to 0–255. E.g. 0.2159 → 1.055·0.2159^(1/2.4) − 0.055 ≈
        /// 0.502 → ×255 ≈ 128, so 128 round-trips.
        /// </summary>
        public static int SrgbGammaCompression(double linRgb)
        {
            int bRgb;
            if (linRgb < 0.0031306684425006303)
            {
                bRgb = (int)Math.Round(linRgb * 12.92 * 255.0);
            }
            else
            {
                bRgb = (int)Math.Round((1.055 * Math.Pow(linRgb, 1.0 / 2.4) - 0.055) * 255);
            }
            // Clamping turns values above 1.0 into 255 and negative values into 0 rather than
            // failing.
            if (bRgb > 255) return 255;
            else if (bRgb < 0) return 0;
            else return bRgb;

        }

        /// <summary>
        /// The weights equal the middle row of the matrix in ConvertLinearRgbToD65Xyz to four
        /// places and sum to 1, so the result is the Y (luminance) value and (1,1,1) gives 1.
        /// </summary>
        public static double GrayscaleFromLinearRgb(List<double> rgb)
        {
            double rJ = 0.2126;
            double gJ = 0.7152;
            double bJ = 0.0722;
            return (rgb[0] * rJ + rgb[1] * gJ + rgb[2] * bJ);
        }
        /// <summary>
        /// Same weighted sum with weights 0.30/0.59/0.11, also summing to 1, applied directly to
        /// whatever values are passed without any linearization; only the first three entries are
        /// read.
        /// </summary>
        public static double GrayscaleFromsRgb(List<double> rgb)
        {
            double rJ = 0.30;
            double gJ = 0.59;
            double bJ = 0.11;
            return (rgb[0] * rJ + rgb[1] * gJ + rgb[2] * bJ);
        }

        /// <summary>
        /// Multiplies a 3x3 matrix by a 3-vector: result i is the sum over j of
        /// matrix[i,j]·vector[j]. E.g. a diagonal {2,1,0.5} turns (0.2,0.4,0.6) into (0.4,0.4,0.3).
        /// </summary>
        public static List<double> ColorTransform(List<double> xxx, double[,] conversionMatrix)
        {
            // The copy reads indexes 0–2 before the size check, so a list shorter than three
            // throws ArgumentOutOfRangeException instead of reaching the message.
            List<double> rgb = new List<double>         {   xxx[0],
                                                            xxx[1],
                                                            xxx[2]};
            
            List<double> retRGB = new List<double>();
            // On a wrong-sized vector or matrix the user sees an error box and the caller gets an
            // empty list, not null.
            if (xxx.Count != 3 || conversionMatrix.GetLength(0) != 3 || conversionMatrix.GetLength(1) != 3)
            {
                MessageBox.Show("Attempted to use a color vector not of size 3 or a conversion matrix not of size 3 x 3", "Color Conversion Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return retRGB;
            }
            else
            {
                for (int i = 0; i < conversionMatrix.GetLength(0); i++)
                {
                    double sum = 0;
                    for (int j = 0; j < conversionMatrix.GetLength(1); j++)
                    {
                        sum += conversionMatrix[i, j] * rgb[j];
                    }
                    retRGB.Add(sum);
                }
                return retRGB;
            }

        }
        /// <summary>
        /// Linear sRGB to CIE XYZ with a D65 white; each row sums to the D65 white used by
        /// ConvertD65XyzToLab, so (1,1,1) maps to about (0.95047, 1.0, 1.08883) and then to Lab
        /// (100, 0, 0).
        /// </summary>
        public static List<double> ConvertLinearRgbToD65Xyz(List<double> rgb)
        {
            double[,] conversionMatrix = new double[3,3] {  {0.4124564, 0.3575761, 0.1804375 },
                                                            {0.2126729, 0.7151522, 0.0721750 },
                                                            {0.0193339, 0.1191920, 0.9503041 } };

            return ColorTransform(rgb, conversionMatrix);
        }
      
        /// <summary>
        /// Uses the chromatic adaptation matrix at index 1.
        /// </summary>
        public static List<double> ConvertD65XyzToD50Xyz(List<double> xyz)
        {
            return ConvertD65XyzToD50Xyz(xyz, 1);
        }

        /// <summary>
        /// Indexes 0, 1 and 2 select xyz_to_d50_cat_bradford, xyz_to_d50_cat_conversion_matrix and
        /// xyz_to_d50_cat_MA in that order.
        /// </summary>
        public static List<double> ConvertD65XyzToD50Xyz(List<double> xyz, int chromaticAdaptationMatrix)
        {
            double[,] xyz_to_d50_cat_bradford = new double[3,3] {  {1.0144665,0.0,0.0 },
                                                                   {0.0,1.0,0.0 },
                                                                   {0.0,0.0,0.7578869 }};
                                            
            double[,] xyz_to_d50_cat_conversion_matrix = new double[3, 3]   {   {1.0478112, 0.0228866, -0.0501270},
                                                                                {0.0295424, 0.9904844, -0.0170491},
                                                                                {-0.0092345, 0.0150436, 0.7521316} };
            
            double[,] xyz_to_d50_cat_MA = new double[3, 3]  {   {1.0160803, 0.0552297, -0.0521326},
                                                                {0.0060666, 0.9955661, -0.0012235},
                                                                {0.0000000, 0.0000000, 0.7578869} };
            
            if (chromaticAdaptationMatrix == 0) return ColorTransform(xyz, xyz_to_d50_cat_bradford);
            else if (chromaticAdaptationMatrix == 1) return ColorTransform(xyz, xyz_to_d50_cat_conversion_matrix);
            else if (chromaticAdaptationMatrix == 2) return ColorTransform(xyz, xyz_to_d50_cat_MA);
            else
            {
                // Any other index shows an error box and then falls back to the index 1 matrix, so
                // a result is still returned.
                MessageBox.Show("Chromatic adaptation conversion matrix index out of range, must be 0-2", "Index out of range", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return ColorTransform(xyz, xyz_to_d50_cat_conversion_matrix);
            }
        }
        /// <summary>
        /// Lab relative to the D50 white (0.96422, 1, 0.82521); the input should already be adapted
        /// to D50.
        /// </summary>
        public static List<double> ConvertD50XyzToLab(List<double> xyz)
        {
            List<double> XYZref = new List<double>() { 0.96422, 1.0000, 0.82521 };
            return ConvertXyzToLab(xyz, XYZref);
        }
        /// <summary>
        /// Lab relative to the D65 white (0.95047, 1, 1.08883), the white that
        /// ConvertLinearRgbToD65Xyz produces for (1,1,1); GetChipError uses this path.
        /// </summary>
        public static List<double> ConvertD65XyzToLab(List<double> xyz)
            {
            //http://www.easyrgb.com/index.php?X=MATH&H=07#text7
            List<double> XYZref = new List<double>() { 0.95047, 1.0000, 1.08883};
            return ConvertXyzToLab(xyz, XYZref);
        }
        /// <summary>
        /// Each of X, Y, Z is divided by the matching white-point value and passed through the
        /// cube-root curve. L then comes from the Y term, a from X minus Y, and b from Y minus Z.
        /// E.g. Y at 0.18 of white gives a cube root of 0.5646 and L ≈ 49.5.
        /// </summary>
        public static List<double> ConvertXyzToLab(List<double> xyz, List<double> xyzWhitepoint)
        {
            //http://www.easyrgb.com/index.php?X=MATH&H=07#text7
            
            double ROk = xyz[0] / xyzWhitepoint[0];
            double GOk = xyz[1] / xyzWhitepoint[1];
            double BOk = xyz[2] / xyzWhitepoint[2];

            if (ROk > 0.008856) ROk = Math.Pow(ROk, 1.0 / 3.0);
            else ROk = (7.787 * ROk) + (16.0 / 116.0);

            if (GOk > 0.008856) GOk = Math.Pow(GOk, 1.0 / 3.0);
            else GOk = (7.787 * GOk) + (16.0 / 116.0);

            if (BOk > 0.008856) BOk = Math.Pow(BOk, 1.0 / 3.0);
            else BOk = (7.787 * BOk) + (16.0 / 116.0);

            // A color equal to the white point gives 1 in every term, hence L = 100 and a = b = 0.
            double L = (116.0 * GOk) - 16.0;
            double a = 500.0 * (ROk - GOk);
            double b = 200.0 * (GOk - BOk);

            List<double> Lab = new List<double>() { L, a, b };
            return Lab;
        }
        /// <summary>
        /// CIEDE2000 difference between two Lab colors, with KL, KC and KH all 1. Hue angles stay
        /// in radians; the constants 0.5235987755982988, 0.10471975511965977 and 1.0995574287564276
        /// are 30°, 6° and 63°. Identical inputs give 0.
        /// </summary>
        public static double CalculateDeltaE2000(List<double> lab1, List<double> lab2)
        {
            double L1 = lab1[0]; //CIE lab
            double a1 = lab1[1];
            double b1 = lab1[2];

            double L2 = lab2[0];
            double a2 = lab2[1];
            double b2 = lab2[2];

            //steps
            double KL = 1.0;
            double KC = 1.0;
            double KH = 1.0;
            double c1 = Math.Sqrt(a1 * a1 + b1 * b1);
            double c2 = Math.Sqrt(a2 * a2 + b2 * b2);
            double c12_bar = (c1 + c2) / 2.0;
            // G stretches a* by mean chroma: near-neutral pairs (mean chroma near 0) get G ≈ 0.5,
            // so a* is scaled by 1.5, while high-chroma pairs get G ≈ 0.
            double G = 0.5 * (1.0 - Math.Sqrt(Math.Pow(c12_bar, 7.0) / (Math.Pow(c12_bar, 7.0) + Math.Pow(25, 7.0))));
            double ap1 = (1.0 + G) * a1;
            double ap2 = (1.0 + G) * a2;
            double cp2 = Math.Sqrt(ap2 * ap2 + b2 * b2);
            double cp1 = Math.Sqrt(ap1 * ap1 + b1 * b1);
            double cps = cp2 * cp1;
            // Atan2 returns −π..π; adding 2π moves negative hues into 0..2π.
            double hp1 = Math.Atan2(b1, ap1);
            if (hp1 < 0)
            { hp1 += 2 * Math.PI; }
            double hp2 = Math.Atan2(b2, ap2);
            if (hp2 < 0)
            { hp2 += 2 * Math.PI; }
            if ((Math.Abs(ap2) + Math.Abs(b2)) == 0) hp2 = 0.0;
            double dLp = L2 - L1;
            double dCp = cp2 - cp1;
            double dhp = hp2 - hp1;
            // The hue difference is wrapped into −π..π, so hues of 350° and 10° differ by 20°, not
            // 340°.
            if (dhp > Math.PI)
                dhp -= 2 * Math.PI;
            if (dhp < -Math.PI)
                dhp += 2 * Math.PI;
            // If either color has zero chroma its hue has no meaning, so the hue difference is
            // forced to 0 and only lightness and chroma count.
            if (cps == 0.0)
                dhp = 0.0;
            // Turns the hue-angle difference into a chroma-scaled ΔH′ = 2·√(C1′·C2′)·sin(Δh′/2).
            double dHp = 2.0 * Math.Sqrt(cps) * Math.Sin(dhp / 2.0);
            double L_bar = (L2 + L1) / 2.0;
            double C_bar = (cp2 + cp1) / 2.0;
            // When the hues are more than π apart the plain average points the wrong way, so π is
            // subtracted and a negative result is wrapped into 0..2π; 350° and 10° give 180° −
            // 180° = 0°.
            double h_bar = (hp2 + hp1) / 2.0;
            if (Math.Abs(hp1 - hp2) > Math.PI)
                h_bar -= Math.PI;
            if (h_bar < 0)
                h_bar += 2 * Math.PI;
            // With a zero-chroma color the mean hue is simply the sum of the two hues.
            if (cps == 0)
                h_bar = hp1 + hp2;
            
            
            double lb20 = (L_bar - 50.0) * (L_bar - 50.0);
            // The lightness weight grows with the distance of mean L′ from 50; at L′ = 50 it is
            // exactly 1.
            double SL = 1.0 + 0.015 * lb20 / Math.Sqrt(20.0 + lb20);
            double SC = 1.0 + 0.045 * C_bar;
            // Hue-dependent term T from cosines of multiples of the mean hue, offset by 30°, 6°
            // and 63°.
            double T = 1.0 - 0.17 * Math.Cos(h_bar - 0.5235987755982988) + 0.24 * Math.Cos(2.0 * h_bar) + 0.32 * Math.Cos(3.0 * h_bar + 0.10471975511965977) - 0.2 * Math.Cos(4.0 * h_bar - 1.0995574287564276);

            double SH = 1.0 + 0.015 * C_bar * T;

            // h_bar is converted to degrees only here, for the 30°·exp(−((h−275)/25)²) rotation
            // angle, which peaks at a mean hue of 275°.
            double d_theta = 0.5235987755982988 * Math.Exp(-Math.Pow(((180.0 / (Math.PI)) * h_bar - 275.0) / 25.0, 2.0));
            double RC = 2.0 * Math.Sqrt(Math.Pow(C_bar, 7.0) / (Math.Pow(C_bar, 7.0) + Math.Pow(25.0, 7.0)));
            // The rotation term couples chroma and hue differences; RC is 0 for neutral pairs and
            // approaches 2 as mean chroma grows.
            double RT = -Math.Sin(2.0 * d_theta) * RC;
            double dE = Math.Sqrt(Math.Pow((dLp / (SL * KL)), 2.0) + Math.Pow((dCp / (SC * KC)), 2.0) + Math.Pow((dHp / (SH * KH)), 2.0) + RT * (dCp / (SC * KC)) * (dHp / (SH * KH)));
            return dE;
        }

        /// <summary>
        /// Converts the corrected linear RGB and chip chipNum's stored linear RGB through D65 XYZ
        /// into Lab and returns their CIEDE2000 difference, reference first. chipNum must be a key
        /// of ChipLinearRgbValues (0–23) or the lookup throws.
        /// </summary>
        public static double GetChipError(List<double> linRgb, int chipNum)
        {
            List<double> labCalc = new List<double>();
            List<double> refRgb = new List<double>();
            
            labCalc = ConvertD65XyzToLab(ConvertLinearRgbToD65Xyz(linRgb));
            refRgb = ConvertD65XyzToLab(ConvertLinearRgbToD65Xyz(ChipLinearRgbValues[chipNum]));
            return CalculateDeltaE2000(refRgb, labCalc);
        }

        /// <summary>
        /// Applies conversionMatrix to each raw RGB entry and records the squared ΔE2000 against
        /// that entry's chip under the same key; raw keys must therefore be chip numbers 0–23.
        /// </summary>
        public static Dictionary<int, double> GetChipMseArray(double[,] conversionMatrix, Dictionary<int, List<double>> rawRgbValues)
        {
            Dictionary<int, double> chipMseArray = new Dictionary<int, double>();

            foreach (KeyValuePair<int, List<double>> kvp in rawRgbValues)
            {
                List<double> linRgb = ColorTransform(kvp.Value, conversionMatrix);
                // A corrected color with any negative channel is not scored; it gets a fixed 100,
                // the square of a ΔE of 10.
                if (linRgb[0] < 0 || linRgb[1] < 0 || linRgb[2] < 0)
                {
                    chipMseArray.Add(kvp.Key,100);
                }
                else chipMseArray.Add(kvp.Key, Math.Pow(GetChipError(linRgb, kvp.Key),2));
            }
            return chipMseArray;
        }

        /// <summary>
        /// Mean of the per-chip squared errors, each multiplied by the weight at the chip's index;
        /// with every weight 1 this is the plain mean, e.g. errors 4 and 16 give 10. An empty input
        /// gives 0/0, which is NaN.
        /// </summary>
        public static double GetChipsMse(double[,] conversionMatrix, Dictionary<int, List<double>> rawRgbValues)
        {
            Dictionary<int, double> chipMseArray = GetChipMseArray(conversionMatrix, rawRgbValues);
            // One weight per chip, indexed by chip number, so the list needs an entry for every
            // key that can occur.
            List<double> weights =    new List<double>    {   1,
                                                                1,
                                                                1,
                                                                1,
                                                                1,
                                                                1,
                                                                1,
                                                                1,
                                                                1,
                                                                1,
                                                                1,
                                                                1,
                                                                1,
                                                                1,
                                                                1,
                                                                1,
                                                                1,
                                                                1,
                                                                1,
                                                                1,
                                                                1,
                                                                1,
                                                                1,
                                                                1};

            double returnMse = 0;
            foreach (KeyValuePair<int, double> kvp in chipMseArray)
            {
                returnMse += kvp.Value * weights[kvp.Key];
            }
            return returnMse / chipMseArray.Count;
        }

        /// <summary>
        /// Searches for the 3x3 matrix that brings each chip's raw RGB closest to its linear
        /// reference, by lowest mean squared ΔE2000. It returns that matrix, and per-chip squared
        /// errors for it through mseArray. It starts from per-channel gains. Each pass tries every
        /// entry at the current center plus or minus half a step, 2^9 = 512 matrices, and keeps the
        /// best.
        /// </summary>
        public static double[,] FindColorCorrectionMatrix(Dictionary<int, List<double>> rawRgbValues, out Dictionary<int, double> mseArray)
        {
            // Channel sums run over the supplied chips only, raw against reference.
            List<double> rawRgbSum = new List<double>() { 0, 0, 0 };
            List<double> referenceRgbSum = new List<double>() { 0, 0, 0 };
            foreach (KeyValuePair<int, List<double>> kvp in rawRgbValues)
            {
                for (int i = 0; i < 3; i++)
                {
                    rawRgbSum[i] += kvp.Value[i];
                    referenceRgbSum[i] += ChipLinearRgbValues[kvp.Key][i];
                }
            }

            // The starting guess scales each channel so the raw sum matches the reference sum;
            // e.g. raw red summing to 4.0 against a reference sum of 2.0 gives 0.5. A channel
            // whose raw sum is 0 gives an infinite or NaN entry.
            double[,] uniformMatrix = new double[3, 3] {    {referenceRgbSum[0] / rawRgbSum[0] , 0 ,0 },
                                                            {0,referenceRgbSum[1] / rawRgbSum[1] ,0 },
                                                            {0,0,referenceRgbSum[2] / rawRgbSum[2]}   };

            // With two values per entry and a divisor of (2−1)/2 = 0.5, the offsets are −0.5 and
            // +0.5 times the step, so the center itself is never retested; the first pass moves
            // each entry by ±1.0.
            int iterations = 2;
            double matrixIterationDivisor = (iterations - 1) / 2.0;
            double initalStepSize = 2.0;
            double minStepSize = 0.001;


            // The loop ends when the step drops below minStepSize or cycleCounter exceeds
            // maxIterations; because the count is checked before it is incremented, at most 102
            // passes run.
            double cycleCounter = 0;
            double maxIterations = 100;
            bool stop = false;
            //init bench
            double[,] bestMatrix = (double[,]) uniformMatrix.Clone();
            // lastMse is the score to beat; a pass only counts as better when it beats this by
            // more than 0.1.
            double lastMse = GetChipsMse(bestMatrix, rawRgbValues);
            int evals = 0;


            while (!stop)
            {
                //repeatingLop start
                double[,] tempBestMatrix = (double[,])bestMatrix.Clone();
                // Starting the pass minimum at 100 means candidates scoring 100 or more are never
                // picked; if none scores lower, tempBestMatrix stays the current center and
                // tempMinMse stays 100.
                double tempMinMse = 100;

                //start from last matrix
                List<double> testMatrixStrait = StraitenMatrix(tempBestMatrix);
                // workingCenterMatrix holds the center for the whole pass, while testMatrixStrait
                // is overwritten entry by entry by the nine nested loops; flat index k is row k/3,
                // column k%3.
                List<double> workingCenterMatrix = StraitenMatrix(tempBestMatrix);

                //calculate all combinations and update bench if better mse

                for (int i = 0; i < iterations; i++)
                {
                    testMatrixStrait[0] = workingCenterMatrix[0] + (i - matrixIterationDivisor) * initalStepSize;
                    for (int j = 0; j < iterations; j++)
                    {
                        testMatrixStrait[1] = workingCenterMatrix[1] + (j - matrixIterationDivisor) * initalStepSize;
                        for (int k = 0; k < iterations; k++)
                        {
                            testMatrixStrait[2] = workingCenterMatrix[2] + (k - matrixIterationDivisor) * initalStepSize;
                            for (int l = 0; l < iterations; l++)
                            {
                                testMatrixStrait[3] = workingCenterMatrix[3] + (l - matrixIterationDivisor) * initalStepSize;
                                for (int m = 0; m < iterations; m++)
                                {
                                    testMatrixStrait[4] = workingCenterMatrix[4] + (m - matrixIterationDivisor) * initalStepSize;
                                    for (int n = 0; n < iterations; n++)
                                    {
                                        testMatrixStrait[5] = workingCenterMatrix[5] + (n - matrixIterationDivisor) * initalStepSize;
                                        for (int o = 0; o < iterations; o++)
                                        {
                                            testMatrixStrait[6] = workingCenterMatrix[6] + (o - matrixIterationDivisor) * initalStepSize;
                                            for (int p = 0; p < iterations; p++)
                                            {
                                                testMatrixStrait[7] = workingCenterMatrix[7] + (p - matrixIterationDivisor) * initalStepSize;
                                                for (int q = 0; q < iterations; q++)
                                                {
                                                    testMatrixStrait[8] = workingCenterMatrix[8] + (q - matrixIterationDivisor) * initalStepSize;

                                                    double[,] testMatrix = new double[uniformMatrix.GetLength(0), uniformMatrix.GetLength(1)];
                                                    testMatrix = UnstraitenMatrix(testMatrixStrait);
                                                    double calcMse = GetChipsMse(testMatrix, rawRgbValues);
                                                    evals++;
                                                    // Only a strictly lower score replaces the pass
                                                    // best, so among ties the first candidate in loop
                                                    // order wins.
                                                    if (calcMse < tempMinMse)
                                                    {
                                                        tempBestMatrix = (double[,])testMatrix.Clone();
                                                        tempMinMse = calcMse;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }

                // if mse is better, then run again, otherwise shrink and run again
                if (lastMse - 0.1 > tempMinMse)
                {
                    // After a gain of more than 0.1 the search recenters on the pass best and
                    // shrinks the step by only minStepSize (0.001).
                    bestMatrix = (double[,])tempBestMatrix.Clone();
                    lastMse = tempMinMse;
                    initalStepSize -= minStepSize;  //decrease linear
                }
                else
                {
                    // Without a gain the center stays and the step loses a quarter; from 2.0, 27
                    // such passes bring it below 0.001 (2.0·0.75^27 ≈ 0.00085).
                    initalStepSize *= 0.75;  //decrease exp
                }



                if (initalStepSize < minStepSize) stop = true;
                if (cycleCounter > maxIterations) stop = true;
                cycleCounter++;

            }
            //ret better mse matrix
            mseArray = GetChipMseArray(bestMatrix, rawRgbValues);
            return bestMatrix;
        }

        /// <summary>
        /// Flattens a matrix row by row; a 3x3 gives nine values with [i,j] at index 3i + j.
        /// </summary>
        private static List<double> StraitenMatrix(double[,] matrix)
        {
            List<double> returnList = new List<double>();

            for (int i = 0; i < matrix.GetLength(0); i++)
            {
                for (int j = 0; j < matrix.GetLength(1); j++)
                {
                    returnList.Add(matrix[i, j]);
                }
            }

            return returnList;
        }

        /// <summary>
        /// Rebuilds a row-major matrix: nine values become 3x3, and any other count is read as 3x4,
        /// which needs at least twelve values.
        /// </summary>
        private static double[,] UnstraitenMatrix(List<double> list)
        {
            int a;
            int b;
            if (list.Count == 9)
            {
                a = 3;
                b = 3;
            }
            else
            {
                a = 3;
                b = 4;
            }

            double[,] returnMatrix = new double[a, b];

            for (int i = 0; i < a; i++)
            {
                for (int j = 0; j < b; j++)
                {
                    // Entry [i,j] comes from index i·b + j, the reverse of StraitenMatrix's order.
                    returnMatrix[i, j] = list[i * b + j];
                }
            }
            return returnMatrix;
        }
           
    }
}
