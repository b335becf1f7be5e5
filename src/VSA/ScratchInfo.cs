using System;
using System.Drawing;
using ScratchDataViewer;

namespace VSA
{
    /// <summary>
    /// Where a scratch lies on the scan (in scan pixels), how it was made and the settings its
    /// analysis uses.
    /// </summary>
    [Serializable()]
    public struct ScratchInfo
    {
        public Point startPoint;
        public Point endPoint;
        public double tipWidth;         //mm
        public double lengthmm;
        public double contrast;
        public double continuityWeight;
        public double skipWeight;
        public int continuityRadii;
        public int skipRadii;
        public int rate;                //samples/s
        public int velocity;            //mm/s
        public ScratchData data;
    }
}

namespace VSA.Image_Analysis
{
}
