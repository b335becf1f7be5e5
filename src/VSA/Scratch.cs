/*
 * Holds one scratch's images, file names, analysis settings and measured values, and saves and
 * restores them through keyed binary serialization. The reading constructor takes the stored
 * Version (1 when absent) and reads only the keys that version carries, leaving the rest at their
 * field defaults, while GetObjectData writes every key. The ScratchInfo from the stream is kept as
 * an object and only copied into scratchData by OnDeserialization, which the formatter calls after
 * the constructor once the whole graph is read. Copy and Clear set the same fields member by
 * member, and the millimetre and pixel conversions use a fixed 300 pixels per inch.
 */
using VSA.Image_Analysis;
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Windows.Forms;
using ScratchDataViewer;

namespace VSA
{
    /// <summary>
    /// ISerializable supplies the keyed read and write, and IDeserializationCallback gives the
    /// later hook that fills scratchData.
    /// </summary>
    [Serializable()]
    public class Scratch : ISerializable, IDeserializationCallback
    {
        /// <summary>
        /// Its members are assigned in place throughout the class; it also holds the data object
        /// that UpdateScratchFromData reads from.
        /// </summary>
        public ScratchInfo scratchData;
        [NonSerialized] private object readScratchData; //The boxed ScratchInfo as read: Mono sets its data into it after the constructor
        public string processedImageFileName; //FileName for processed image
        public Bitmap processedImage; //Thumbnail Scaled to fit
        public Bitmap preProcessedScratchRegion;
        public String scanImageFileName;
        public Bitmap scanImage;
        public String scratchName; //Identifier in List<Scratches> object
        public String scratchSrcData; //Data FileName
        /// <summary>
        /// Not written by GetObjectData, so it is 300 again after a load; the conversion methods
        /// use their own fixed 300 instead of this field.
        /// </summary>
        public int scanImageDPI = 300;
        public double ScratchLength = 0;
        public double MeanNormalLoadAtStart = 0;
        /// <summary>
        /// Newest layout the reading constructor knows; layouts 1 to 4 each carry more keys than
        /// the one before.
        /// </summary>
        public static int CurrentVersion = 4;
        public double Gamma = 2.2;

        //Boolean for Single Point Normalization Analysis to the
        //General Image Analysis Algorithm - When checked, uses the
        //first indicated point in the image as the sole Bacround
        //reference point.
        public bool SinglePointNormalization = false;
        /// <summary>
        /// Pixel position set by a ScratchImageViewer click (click x minus the start offset in
        /// pixels); 0 after Clear.
        /// </summary>
        public int StartAnalysisAt = 0;
        /// <summary>
        /// New objects start at CurrentVersion, but a loaded scratch takes the stored number and
        /// GetObjectData writes it back unchanged.
        /// </summary>
        public int Version = CurrentVersion;

        public Scratch()
        {
        }
       
        /// <summary>
        /// Convert from Millimeters to Pixels
        /// </summary>
        /// <param name="mm"></param>
        /// <returns></returns>
        public int ConvertMMtoPixels(double mm)
        {
            // Truncates toward zero: 10 mm gives 10 * 300 / 25.4 = 118.11, returned as 118.
            return (int)((double)(mm * 300d / 25.4));
        }

        /// <summary>
        /// Convert from Pixels to Millimeters
        /// </summary>
        /// <param name="Pixels"></param>
        /// <returns></returns>
        public double ConvertPixelstoMM(int Pixels)
        {
            // No rounding here: 118 pixels gives 118 * 25.4 / 300 = 9.99 mm, so a millimetre to
            // pixel round trip can lose up to one pixel.
            return ((double)(Pixels * 25.4 / 300d));
        }

        /// <summary>
        /// Resets names, images and analysis values and gives scratchData a fresh data object;
        /// preProcessedScratchRegion, Gamma, scanImageDPI and Version are left as they are.
        /// </summary>
        public void Clear()
        {
            processedImage = null;
            processedImageFileName = "";
            scanImageFileName = "";
            scanImage = null;
            scratchName = "";
            scratchSrcData = "";
            scratchData.continuityRadii=3;
            scratchData.continuityWeight=.9;
            scratchData.contrast=3;
            scratchData.endPoint.X = 0;
            scratchData.endPoint.Y = 0;
            scratchData.lengthmm = 100;
            scratchData.rate = 100;
            scratchData.skipRadii=3;
            scratchData.skipWeight=.8;
            scratchData.startPoint.X = 0;
            scratchData.startPoint.Y = 0;
            scratchData.tipWidth = 1.0;
            scratchData.velocity = 100;
            scratchData.data = new ScratchData();
            ScratchLength = 0;
            MeanNormalLoadAtStart = 0;
            SinglePointNormalization = false;
            StartAnalysisAt = 0;
        }

        /// <summary>
        /// Pulls length, capture rate and velocity from the attached data object into the settings,
        /// so scratchData.data must be set first.
        /// </summary>
        public void UpdateScratchFromData()
        {
            scratchData.lengthmm = scratchData.data.Length;
            scratchData.rate = scratchData.data.CaptureRate;
            scratchData.velocity = scratchData.data.Velocity;
        }

        /// <summary>
        /// Bitmaps are cloned so the two scratches do not share images, and a null source field
        /// leaves this object's value in place instead of nulling it; Version and scanImageDPI are
        /// not copied.
        /// </summary>
        public void Copy(Scratch other)
        {           
            if (null != other.processedImage)
            {
                processedImage = (Bitmap)other.processedImage.Clone();
            }

            if (null != other.preProcessedScratchRegion)
            {
                preProcessedScratchRegion = (Bitmap)other.preProcessedScratchRegion.Clone();
            }

            if (null != other.processedImageFileName)
                processedImageFileName = (string)other.processedImageFileName.Clone();

            if (null != other.scanImageFileName)
                scanImageFileName = (string)other.scanImageFileName.Clone();

            if (null != other.scanImage)
            {
                try
                {
                    scanImage = (Bitmap)other.scanImage.Clone();
                }
                catch
                {
                    //do nothing with a bad clone and just keep the current scan image, if it exists.
                }
            }

            if (null != other.scratchName)
                scratchName = (string)other.scratchName.Clone();

            if (null != other.scratchSrcData)
                scratchSrcData = (string)other.scratchSrcData.Clone();

            if(null != other.scratchData.data)
                scratchData.data = other.scratchData.data.Copy();

            scratchData.continuityRadii = other.scratchData.continuityRadii;
            scratchData.continuityWeight = other.scratchData.continuityWeight;
            scratchData.contrast = other.scratchData.contrast;
            scratchData.endPoint.X = other.scratchData.endPoint.X;
            scratchData.endPoint.Y = other.scratchData.endPoint.Y;
            scratchData.lengthmm = other.scratchData.lengthmm;
            scratchData.rate = other.scratchData.rate;
            scratchData.skipRadii = other.scratchData.skipRadii;
            scratchData.skipWeight = other.scratchData.skipWeight;
            scratchData.startPoint.X = other.scratchData.startPoint.X;
            scratchData.startPoint.Y = other.scratchData.startPoint.Y;
            scratchData.tipWidth = other.scratchData.tipWidth;
            scratchData.velocity = other.scratchData.velocity;
            ScratchLength = other.ScratchLength;
            MeanNormalLoadAtStart = other.MeanNormalLoadAtStart;

            StartAnalysisAt = other.StartAnalysisAt;
            Gamma = other.Gamma;
            SinglePointNormalization = other.SinglePointNormalization;
        }

        #region ISerializable Members

        /// <summary>
        /// Field initializers run before this body, so keys skipped for older versions leave
        /// SinglePointNormalization false and StartAnalysisAt 0.
        /// </summary>
        public Scratch(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                // A stream with no Version key makes GetValue throw, and the data is then treated
                // as version 1.
                Version = (int)info.GetValue("Version", typeof(int));
            }
            catch
            {
                Version = 1;
            }


            // Each test admits a key only for versions whose layout carries it: Gamma from 2,
            // SinglePointNormalization from 3, StartAnalysisAt from 4.
            if (Version > 1)
            {
                Gamma = (double)info.GetValue("Gamma", typeof(double));
            }
            else
            {
                Gamma = 2.2;
            }

            if (Version > 2)
            {
                SinglePointNormalization = (bool)info.GetValue("SinglePointNormalization", typeof(bool));
            }

            //ScratchStartAnalysisAt
            if (Version > 3)
            {
                StartAnalysisAt = (int)info.GetValue("StartAnalysisAt", typeof(int));
            }

            // Kept as an object until OnDeserialization casts it into scratchData.
            readScratchData = info.GetValue("scratchData", typeof(ScratchInfo));
            processedImageFileName = (string)info.GetValue("processedImageFileName", typeof(string));
            processedImage = (Bitmap)info.GetValue("processedImage", typeof(Bitmap));
            scanImageFileName = (string)info.GetValue("scanImageFileName", typeof(string));
            scanImage = (Bitmap)info.GetValue("scanImage", typeof(Bitmap));
            scratchName = (string)info.GetValue("scratchName", typeof(string));
            scratchSrcData = (string)info.GetValue("scratchSrcData", typeof(string));
            ScratchLength = ((double)info.GetValue("ScratchLength", typeof(double)));
            MeanNormalLoadAtStart = (double)info.GetValue("MeanNormalLoadAtStart", typeof(double));

            // Streams without this key throw from GetValue and get a null region.
            try
            {
                preProcessedScratchRegion = (Bitmap)info.GetValue("preProcessedScratchRegion", typeof(Bitmap));
            }
            catch
            {
                preProcessedScratchRegion = null;
            }
        }

        /// <summary>
        /// Writes every key whatever Version holds; the reader's version tests decide which come
        /// back.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("scratchData", scratchData);
            info.AddValue("processedImageFileName", processedImageFileName);
            info.AddValue("processedImage", processedImage);
            info.AddValue("scanImageFileName", scanImageFileName);
            info.AddValue("scanImage", scanImage);
            info.AddValue("scratchName", scratchName);
            info.AddValue("scratchSrcData", scratchSrcData);
            info.AddValue("ScratchLength", ScratchLength);
            info.AddValue("MeanNormalLoadAtStart", MeanNormalLoadAtStart);
            info.AddValue("preProcessedScratchRegion", preProcessedScratchRegion);
            info.AddValue("Gamma", Gamma);
            info.AddValue("Version", Version);
            info.AddValue("SinglePointNormalization", SinglePointNormalization);
            info.AddValue("StartAnalysisAt", StartAnalysisAt);
        }
        #endregion

        /// <summary>
        /// Runs only after the whole graph is deserialized, which is when the stored ScratchInfo
        /// becomes scratchData.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            scratchData = (ScratchInfo)readScratchData;
        }

        /// <summary>
        /// Shows the scratch by its name; null if no name was ever set.
        /// </summary>
        public override string ToString()
        {
            return scratchName;
        }

    }

}
