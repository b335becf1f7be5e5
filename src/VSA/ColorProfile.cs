using System;

namespace VSA
{
    /// <summary>
    /// The scanner's colour calibration: the 3x3 matrix that AdjustedPicture applies in linear
    /// light. A new profile holds the identity, so an uncalibrated project keeps its colours.
    /// </summary>
    [Serializable()]
    public class ColorProfile
    {
        public double[,] ColorCorrectionMatrix = new double[3, 3] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
    }
}
