/*
 * Measures scratches and mars in a scanned image, at 300 pixels per inch. Each analysis crops a
 * rotated strip around the line from the scratch's start point to its end point, usually
 * colour-corrects and grays it, and then marks rows whose brightness departs from a background
 * level or a running baseline. A walk over the row flags painted into the first pixels of each row
 * turns the marks into a length, which is stored on the Scratch with the processed image. The
 * threshold routines also fill public contrast curves and pixel counters that the count analyses
 * read back. Each analysis that succeeds turns both images by 90 degrees before returning true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using AForge.Imaging;
using AForge.Imaging.Filters;
using AForge.Math;
using StatDescriptive;
using System.Drawing.Imaging;
using MathNet.Numerics.LinearAlgebra.Double.Solvers;
using ZedGraph;


namespace VSA
{
    /// <summary>
    /// One analyzer serves one scratch. Every analysis method overwrites the subject's preprocessed
    /// and processed images, and most also overwrite its length, so running two in turn keeps only
    /// the results of the second.
    /// </summary>
    class ScratchAnalyzer
    {
        /// <summary>
        /// The scratch being measured. It supplies the start and end points, tip width, length,
        /// weights and scan image, and it receives the images, length and mean load.
        /// </summary>
        Scratch _subject;
        /// <summary>
        /// Only its colour profile is read here, to get the correction matrix that AdjustedPicture
        /// applies.
        /// </summary>
        ScratchProject _project;

        /// <summary>
        /// Per-channel high reference levels. PrepareTexturedImage passes them to
        /// TexturedNormalizeChannel as the top of each channel's input range.
        /// </summary>
        byte _redAverage;
        byte _greenAverage;
        byte _blueAverage;

        /// <summary>
        /// Per-channel low reference levels. They are the bottom of the input range in the same
        /// mapping.
        /// </summary>
        byte _redLowAverage;
        byte _greenLowAverage;
        byte _blueLowAverage;
        
        /// <summary>
        /// Per-channel multipliers applied inside the luma sum that PrepareTexturedImage uses when
        /// SinglePointNormalization is set.
        /// </summary>
        double _redScale;
        double _greenScale;
        double _blueScale;
   
        /// <summary>
        /// The channel offsets follow the blue-green-red byte order of 24bpp GDI+ bitmaps. The
        /// ideal colours fall back to fixed defaults only when no dictionary is passed.
        /// </summary>
        public ScratchAnalyzer(Scratch s,ScratchProject p, Dictionary<IdealColors, int> colors = null)
        {
            _subject = s;
            _project = p;
            // While this is true, AverageRegionColor uses its single plain-average pass instead of
            // the three-pass outlier rejection.
            IsTexturedAnalysis = true;

            // These are byte offsets within a pixel. Format24bppRgb stores blue first, so red sits
            // at offset 2.
            RedChannel = 2;
            GreenChannel = 1;
            BlueChannel = 0;
            // Only a null argument is replaced. A dictionary passed in with missing keys is kept
            // as it is.
            if(colors == null)
            {
                colors = new Dictionary<IdealColors, int>(){
                    {VSA.IdealColors.Red, 175},
                    {VSA.IdealColors.Green, 148},
                    {VSA.IdealColors.Blue, 150}
                };
            }
            IdealColors = colors;
        }

        /// <summary>
        /// Chooses which difference from background counts in Threshold and MarThreshold.
        /// ContrastHigh keeps only brighter pixels, ContrastLow keeps only darker ones, and any
        /// other value takes the absolute difference.
        /// </summary>
        public ContrastTest ContrastTest;        
        /// <summary>
        /// Simple compares the raw gray-level difference with the contrast setting scaled to 0–256.
        /// Weber divides the difference first: by the background in MarThreshold, and by background
        /// plus pixel in Threshold.
        /// </summary>
        public ContrastMethod ContrastMethod;
        /// <summary>
        /// Filled by MarThreshold and indexed by absolute image row. Rows outside the band stay 0.
        /// </summary>
        public double[] ContrastCurve;
        /// <summary>
        /// Number of pixels detected in each row, written by MarThreshold. MarStatistics
        /// reallocates it to the image height.
        /// </summary>
        public int[] ContrastCount;
        /// <summary>
        /// Built by Threshold: one 0 for each row above the band, then one averaged contrast value
        /// per band row, and finally the whole list is reversed.
        /// </summary>
        public List<double> lContrastCurve;
        /// <summary>
        /// Spread of the per-pixel differences in each band row, written by MarThreshold.
        /// </summary>
        public double[] ContrastStdDev;
        /// <summary>
        /// The threshold routines set both counters. The count analyses divide detected by total to
        /// report a percentage.
        /// </summary>
        public int TotalMarCountPixels;
        public int ContrastMarCountPixels;
        public bool IsTexturedAnalysis;
        public int RedChannel, GreenChannel, BlueChannel;
        /// <summary>
        /// Target level for each colour, keyed by the IdealColors enum.
        /// </summary>
        public Dictionary<IdealColors, int> IdealColors;

       public bool ScriptAnalyze(string normalizationScript, string analysisScript)
       {
           return false;
       }

        /// <summary>
        /// Crops with CreateSubImage, colour-corrects and grays the crop, builds a background level
        /// for each row, thresholds against it, and measures the length with WalkScratch.
        /// </summary>
        public bool HSIAnalyze()
        {
			// A scratch whose start equals its end gives no direction to rotate by, and
			// FindScratchCenter would divide by a zero distance. The method returns false without
			// touching the subject.
			if(!_subject.scratchData.startPoint.Equals(_subject.scratchData.endPoint)) {
				// CreateSubImage returns null when the crop falls outside the rotated scan. It has
				// already shown its own message at that point, so the user sees a second dialog
				// below.
				_subject.preProcessedScratchRegion = CreateSubImage();
				if(_subject.preProcessedScratchRegion != null) {                       

					Bitmap subImage = AdjustedPicture(_subject.preProcessedScratchRegion, _project.ColorProf.ColorCorrectionMatrix);
					double[] backgroundMap = CalculateBackgroundMap(subImage);
				
					// Threshold returns a new bitmap with row flags painted into pixels 0 and 1.
					// WalkScratch reads those flags next, so these two steps must stay in this
					// order.
					_subject.processedImage = Threshold(subImage,backgroundMap);
				
					// WalkScratch draws its end line on the image and returns a pixel count. That
					// count is converted at 300 pixels per inch. A walk that never ends returns 0,
					// which gives 0 mm.
					_subject.ScratchLength = ConvertPixelsToMm(WalkScratch(ref _subject.processedImage));

					if(_subject.scratchData.data != null) {
						// The load data runs from the start of the whole scratch, so the measured
						// part starts at lengthmm minus ScratchLength. For example, 10 mm in total
						// with 7.5 mm measured reads the mean load at 2.5 mm, passing 0.5 through
						// unchanged.
						_subject.MeanNormalLoadAtStart = _subject.scratchData.data.CalculateMeanAtScratchPosition(_subject.scratchData.lengthmm - _subject.ScratchLength, 0.5);
					}

					// Both images turn a quarter turn only after the walk. The walk depends on
					// image rows running along the scratch.
					_subject.processedImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
					_subject.preProcessedScratchRegion.RotateFlip(RotateFlipType.Rotate90FlipNone);
					return true;
				} else {
					System.Windows.Forms.MessageBox.Show("Could not allocate memory to create Sub Image for processing.");
					return false;
				}
			} else {
				return false;
			}
        }

        /// <summary>
        /// Crops the wider mar strip, colour-corrects and grays it, and lets MarStatistics find the
        /// first row whose windowed mean departs from the baseline. MarStatistics sets
        /// ScratchLength itself.
        /// </summary>
        public bool MarStatisticsAnalyze()
        {
			if(!_subject.scratchData.startPoint.Equals(_subject.scratchData.endPoint)) {
				_subject.preProcessedScratchRegion = CreateMarStatisticsSubImage();
				if(_subject.preProcessedScratchRegion != null) {                       
                    Bitmap subImage = AdjustedPicture(_subject.preProcessedScratchRegion, _project.ColorProf.ColorCorrectionMatrix);
                    // The half turn reverses the strip so MarStatistics scans it from the opposite
                    // end. The result is turned back before it is stored.
                    subImage.RotateFlip(RotateFlipType.Rotate180FlipNone);

					Bitmap temp = MarStatistics(subImage, 1);

					// A window of 94 rows is about 8 mm at 300 pixels per inch. The baseline comes
					// from rows 48 to 141, and each later row's mean covers that row and the 93
					// rows before it.
					temp = MarStatistics(subImage, 94);
					temp.RotateFlip(RotateFlipType.Rotate180FlipNone);

					_subject.processedImage = temp;

					if(_subject.scratchData.data != null) {
						// ScratchLength is the value MarStatistics set, or the previous value if
						// no row reached the contrast setting.
						_subject.MeanNormalLoadAtStart = _subject.scratchData.data.CalculateMeanAtScratchPosition(_subject.scratchData.lengthmm - _subject.ScratchLength, 0.5);
					}

					_subject.processedImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
					_subject.preProcessedScratchRegion.RotateFlip(RotateFlipType.Rotate90FlipNone);
					return true;
				} else {
					System.Windows.Forms.MessageBox.Show("Could not allocate memory to create Sub Image for processing.");
					return false;
				}
			} else {
				return false;
			}
        }

        /// <summary>
        /// Returns the offset, in data points after ScratchStart, of the first point whose local
        /// mean load exceeds the given load, or -1 if none does.
        /// </summary>
        private int findLoad(double load, ScratchDataViewer.ScratchData subject)
        {
            // The mean covers a quarter of a millimetre of points. For example, 40 points per mm
            // gives a range of 10 points.
            int ppRange = (int)(0.25 * subject.PointsPerMM);
            for (int i = 0; i < subject.DataPoints; ++i)
            {
                if (subject.CalculateMeanAt(subject.ScratchStart + i, ppRange) > load)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Grays the mar strip without the colour-correction matrix and collects per-row median
        /// brightness, in linear light, for the mar path and its background through
        /// MarStatisticsImproved. When load data exists it also adds a load-offset entry to the
        /// output.
        /// </summary>
        public bool MarStatisticsAnalyzeImproved(out Dictionary<string, double[]> output, double startLoad=-1, double endLoad=-1){
            if(!_subject.scratchData.startPoint.Equals(_subject.scratchData.endPoint)) {
                _subject.preProcessedScratchRegion = CreateMarStatisticsSubImage();
                if(_subject.preProcessedScratchRegion != null) {
                    Bitmap subImage = GrayscalePicture(_subject.preProcessedScratchRegion);
                    subImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    // Sampling distances in mm: the mar path starts 0.5 mm inside each edge of the
                    // tip, and 1 mm of background is read 0.5 mm outside each edge.
                    double marInset = 0.5;
                    double marToBackgroundDist = 0.5;
                    double backgroundWidth = 1;
                    // If the left background band would start before column 0,
                    // MarStatisticsImproved shows a message and returns the input image with an
                    // empty output.
                    Bitmap temp = MarStatisticsImproved(subImage, marInset, marToBackgroundDist, backgroundWidth, out output);
                    temp.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    _subject.processedImage = temp;
                
					if(_subject.scratchData.data != null) {
						_subject.MeanNormalLoadAtStart = _subject.scratchData.data.CalculateMeanAtScratchPosition(_subject.scratchData.lengthmm - _subject.ScratchLength, 0.5);
					}

					_subject.processedImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
					_subject.preProcessedScratchRegion.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    // The load offsets need the scratch's load data.
                    if(_subject.scratchData.data == null) return true;
                    // A start load of 0 or less means the first data point. Otherwise the offset
                    // is wherever findLoad first sees that load exceeded, including its -1 result.
                    double pointsOffset = startLoad > 0 ? findLoad(startLoad, _subject.scratchData.data) : 0.0;
                    // Without an end load, the end is the full count of data points.
                    double pointsEnd = endLoad > 0 ? findLoad(endLoad, _subject.scratchData.data) : _subject.scratchData.data.DataPoints;
                    // The span between the two points in mm. For example, points 100 and 900 at 40
                    // points per mm give 22.5 − 2.5 = 20 mm.
                    double mmOffset = pointsEnd / _subject.scratchData.data.PointsPerMM - pointsOffset / _subject.scratchData.data.PointsPerMM;
                    // With an end load, the expected span is the load fraction of the full length.
                    // Loads 5 to 15 on a 0-to-20 ramp over 40 mm give 10 / 20 × 40 = 20 mm.
                    // Without an end load the value equals mmOffset, so the last ratio below is 1.
                    double correctPixelEnd = endLoad > 0 ? ((endLoad - startLoad) / (_subject.scratchData.data.EndLoad - _subject.scratchData.data.StartLoad) * _subject.scratchData.data.Length) : mmOffset;
                    // The six values are: start point, end point, their span in mm, the same two
                    // positions in pixels, and the ratio of the load-based span to the point-based
                    // span.
                    output.Add("Load Offset Config", new double[]{pointsOffset, pointsEnd, (pointsEnd - pointsOffset) / _subject.scratchData.data.PointsPerMM,
                        _subject.ConvertMMtoPixels(pointsOffset / _subject.scratchData.data.PointsPerMM), _subject.ConvertMMtoPixels(pointsEnd / _subject.scratchData.data.PointsPerMM),
                        correctPixelEnd / mmOffset});
                    
                    
                    return true;
                } else {
                    System.Windows.Forms.MessageBox.Show("Could not allocate memory to create Sub Image for processing.");
                    // An out parameter must be assigned on every path, so each failure hands back
                    // an empty dictionary.
                    output = new Dictionary<string, double[]>();
                    return false;
                }
            } else {
                output = new Dictionary<string, double[]>();
                return false;
            }
        }

        /// <summary>
        /// Crops a strip two tip widths wide and thresholds it against a background taken from its
        /// outer edges. WalkMar then measures where the mar ends.
        /// </summary>
        public bool MarBarrelAnalyze()
        {
			if(!_subject.scratchData.startPoint.Equals(_subject.scratchData.endPoint)) {
				_subject.preProcessedScratchRegion = CreateMarSubImage();
				if(_subject.preProcessedScratchRegion != null) {

                    Bitmap subImage = AdjustedPicture(_subject.preProcessedScratchRegion, _project.ColorProf.ColorCorrectionMatrix);
					// The background samples sit in the outer quarters of this narrower crop, so
					// the other background routine's fixed offsets in mm do not apply.
					double[] backgroundMap = CalculateMarBackgroundMap(subImage);

                    _subject.processedImage = MarThreshold(subImage,backgroundMap);

					_subject.ScratchLength = ConvertPixelsToMm(WalkMar(ref _subject.processedImage));

					if(_subject.scratchData.data != null) {
						_subject.MeanNormalLoadAtStart = _subject.scratchData.data.CalculateMeanAtScratchPosition(_subject.scratchData.lengthmm - _subject.ScratchLength, 0.5);
					}

					_subject.processedImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
					_subject.preProcessedScratchRegion.RotateFlip(RotateFlipType.Rotate90FlipNone);
					return true;
				} else {
					System.Windows.Forms.MessageBox.Show("Could not allocate memory to create Sub Image for processing.");
					return false;
				}
			} else {
				return false;
			}
        }

        /// <summary>
        /// Same preprocessing as MarBarrelAnalyze, but it reports the share of flagged pixels
        /// instead of a length.
        /// </summary>
        public bool MarBarrelCountAnalyze()
        {
			if(!_subject.scratchData.startPoint.Equals(_subject.scratchData.endPoint)) {
				_subject.preProcessedScratchRegion = CreateMarSubImage();
				if(_subject.preProcessedScratchRegion != null) {

                    Bitmap subImage = AdjustedPicture(_subject.preProcessedScratchRegion, _project.ColorProf.ColorCorrectionMatrix);
					double[] backgroundMap = CalculateMarBackgroundMap(subImage);



					_subject.processedImage = MarThreshold(subImage,backgroundMap);
                    

                    // Stores a percentage in ScratchLength. For example, 300 flagged of 1,428
                    // pixels gives about 21.0. MarThreshold sets both counters, so it must run
                    // first. A total of 0 makes the double division return infinity or NaN.
                    _subject.ScratchLength = ContrastMarCountPixels / (double)TotalMarCountPixels*100.0;

					_subject.processedImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
					_subject.preProcessedScratchRegion.RotateFlip(RotateFlipType.Rotate90FlipNone);
					return true;
				} else {
					System.Windows.Forms.MessageBox.Show("Could not allocate memory to create Sub Image for processing.");
					return false;
				}
			} else {
				return false;
			}
        }



        /// <summary>
        /// Runs the Threshold pipeline and reports the percentage of pixels it detects rather than
        /// a walked length.
        /// </summary>
        public bool ScratchCountAnalyze(){

			if(!_subject.scratchData.startPoint.Equals(_subject.scratchData.endPoint)) {
				_subject.preProcessedScratchRegion = CreateSubImage();
				if(_subject.preProcessedScratchRegion != null) {

					Bitmap subImage = AdjustedPicture(_subject.preProcessedScratchRegion, _project.ColorProf.ColorCorrectionMatrix);

                    double[] backgroundMap = CalculateBackgroundMap(subImage);

					_subject.processedImage = Threshold(subImage,backgroundMap);

					// Threshold resets the detected count and sets the total to length times (tip
					// width + 1 mm) in pixels before counting, so the percentage reflects this run
					// only.
					_subject.ScratchLength = ContrastMarCountPixels / (double)TotalMarCountPixels * 100.0;

					_subject.processedImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
					_subject.preProcessedScratchRegion.RotateFlip(RotateFlipType.Rotate90FlipNone);
					return true;
				} else {
					System.Windows.Forms.MessageBox.Show("Could not allocate memory to create Sub Image for processing.");
					return false;
				}
			} else {
				return false;
			}
        }

        /// <summary>
        /// Runs the Threshold pipeline, then measures with WalkFinger, which counts flagged rows
        /// instead of looking for where the scratch fades. No load lookup follows.
        /// </summary>
        public bool ScratchVisibilityIndexAnalyze()
        {
			if(!_subject.scratchData.startPoint.Equals(_subject.scratchData.endPoint)) {
				_subject.preProcessedScratchRegion = CreateSubImage();
				if(_subject.preProcessedScratchRegion != null) {

					Bitmap subImage = AdjustedPicture(_subject.preProcessedScratchRegion, _project.ColorProf.ColorCorrectionMatrix);

					double[] backgroundMap = CalculateBackgroundMap(subImage);
				
					_subject.processedImage = Threshold(subImage,backgroundMap);
				
					_subject.ScratchLength = ConvertPixelsToMm(WalkFinger(ref _subject.processedImage));

					_subject.processedImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
					_subject.preProcessedScratchRegion.RotateFlip(RotateFlipType.Rotate90FlipNone);
					return true;
				} else {
					System.Windows.Forms.MessageBox.Show("Could not allocate memory to create Sub Image for processing.");
					return false;
				}
			} else {
				return false;
			}
        }


        /// <summary>
        /// Divides the gray mar strip into 1 mm blocks and takes each block's most frequent gray
        /// level. Blocks in the centre band whose level lies at least one standard deviation from
        /// the mean of the outer blocks are filled red; the other centre blocks are outlined in
        /// yellow.
        /// </summary>
        public bool MarTexturedAnalyze(int textureSensitivity, double textureSuppression)
        {
			if(!_subject.scratchData.startPoint.Equals(_subject.scratchData.endPoint)) {
				_subject.preProcessedScratchRegion = CreateMarStatisticsSubImage();
				if(_subject.preProcessedScratchRegion != null) {

                    Bitmap subImage = AdjustedPicture(_subject.preProcessedScratchRegion, _project.ColorProf.ColorCorrectionMatrix);
                    // Drawing goes onto an unmanaged copy of the colour-corrected picture taken
                    // before the 8-bit conversion, so the marks land on an RGB image while the
                    // statistics come from the gray copy.
                    UnmanagedImage mUImage = UnmanagedImage.FromManagedImage(subImage);
                    // AdjustedPicture already makes the three channels equal, so equal weights
                    // leave the level unchanged while producing an 8-bit image.
                    Grayscale gray = new Grayscale(0.3333, 0.3334, 0.3333);
                    subImage = gray.Apply(subImage);

                    double mean = 0;
                    int count = 0;
                    List<int[]> analysis = new List<int[]>();
                    // Rows start 2 mm down and stop 3 mm before the bottom, stepping 1 mm, which
                    // is 12 pixels at 300 pixels per inch.
                    for (int a = ConvertMmToPixels(2); a < subImage.Height - ConvertMmToPixels(3); a += ConvertMmToPixels(1))
                    {
                        for (int b = 0; b < subImage.Width - ConvertMmToPixels(1); b += ConvertMmToPixels(1))
                        {
                            // This first pass reads background only. Blocks whose left edge is at
                            // least 23 and below 165 pixels (2 mm − 1 and 14 mm − 1) are skipped,
                            // so with 12-pixel steps only columns 0, 12 and 168 onward remain.
                            if (b >= ConvertMmToPixels(2) - 1 && b < ConvertMmToPixels(14) - 1)
                                continue;

                            // Outlines each background block in light green on the drawing copy.
                            Drawing.Rectangle(mUImage, new Rectangle(b, a, ConvertMmToPixels(1), ConvertMmToPixels(1)), Color.LightGreen);

                            // Cloning as 8bppIndexed keeps the block in the gray format, so
                            // ImageStatistics provides a Gray histogram for it.
                            Bitmap block = subImage.Clone(new Rectangle(b, a, ConvertMmToPixels(1), ConvertMmToPixels(1)), PixelFormat.Format8bppIndexed);
                            UnmanagedImage cropped = UnmanagedImage.FromManagedImage(block);
                            ImageStatistics cs = new ImageStatistics(cropped);
                            cropped.Dispose();
                            block.Dispose();
                            Histogram histo = cs.Gray;

                            int highestValue = 0;
                            int loc = 0;
                            int curMax = 0;
                            // Finds the histogram's mode. On a tie the lowest gray level wins,
                            // because only a strictly greater count replaces it. A histogram of
                            // all zeros leaves level 0.
                            foreach (int value in histo.Values)
                            {
                                if (value > highestValue)
                                {
                                    highestValue = value;
                                    loc = curMax;
                                }
                                curMax++;
                            }

                            Console.WriteLine("Block {0}, {1}: {2} {3}", b, a, loc, highestValue);
                            int[] data = { highestValue, loc };
                            // The mean and deviation use each block's modal level only, not how
                            // many pixels share it.
                            mean += loc;
                            count++;
                            analysis.Add(data);
                        }
                    }

                    // With no background blocks, count is 0 and the mean becomes NaN. Every later
                    // comparison against NaN is false, so all centre blocks get the yellow
                    // outline.
                    mean /= count;

                    double sum = 0;
                    foreach (int[] data in analysis)
                    {
                        sum += (data[1] - mean) * (data[1] - mean);
                    }

                    // Population standard deviation: the sum of squares is divided by count, not
                    // count − 1.
                    double stddev = Math.Sqrt(sum / count);

                    Console.WriteLine("Mean {0}, Std. Dev {1}, Set Size: {2}", mean, stddev, count);

                    for (int a = ConvertMmToPixels(2); a < subImage.Height - ConvertMmToPixels(3); a += ConvertMmToPixels(1))
                    {
                        for (int b = 0; b < subImage.Width - ConvertMmToPixels(1); b += ConvertMmToPixels(1))
                        {
                            // The second pass covers the centre only: left edges from 29 to 153
                            // inclusive (2.5 mm and 13 mm, less one). With 12-pixel steps that is
                            // 36 through 144.
                            if (b < ConvertMmToPixels(2.5) - 1 || b > ConvertMmToPixels(13) - 1)
                                continue;
                            
                            Bitmap block = subImage.Clone(new Rectangle(b, a, ConvertMmToPixels(1), ConvertMmToPixels(1)), PixelFormat.Format8bppIndexed);
                            UnmanagedImage cropped = UnmanagedImage.FromManagedImage(block);
                            ImageStatistics cs = new ImageStatistics(cropped);
                            cropped.Dispose();
                            block.Dispose();
                            Histogram histo = cs.Gray;

                            int highestValue = 0;
                            int loc = 0;
                            int curMax = 0;
                            foreach (int value in histo.Values)
                            {
                                if (value > highestValue)
                                {
                                    highestValue = value;
                                    loc = curMax;
                                }
                                curMax++;
                            }

                            // For example, with mean 120 and deviation 8, a block whose mode is
                            // 130 is 10 away and is filled red, while one at 125 is only outlined
                            // in yellow.
                            if (Math.Abs(loc - mean) >= stddev)
                                Drawing.FillRectangle(mUImage, new Rectangle(b, a, ConvertMmToPixels(1), ConvertMmToPixels(1)), Color.Red);
                            else
                                Drawing.Rectangle(mUImage, new Rectangle(b, a, ConvertMmToPixels(1), ConvertMmToPixels(1)), Color.Yellow);
                        }
                    }

                    // The annotated drawing copy, not the gray statistics image, becomes the
                    // processed image.
                    subImage = mUImage.ToManagedImage();

					_subject.processedImage = subImage;
					_subject.processedImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
					_subject.preProcessedScratchRegion.RotateFlip(RotateFlipType.Rotate90FlipNone);
					return true;
				} else {
					System.Windows.Forms.MessageBox.Show("Could not allocate memory to create Sub Image for processing.");
					return false;
				}
			} else {
				return false;
			}
        }


        /// <summary>
        /// Sends the turned strip to an external program in the script/analysis folder next to the
        /// executable and reads back the PPM it writes. That image is thresholded by colour sum and
        /// measured with the walker chosen by mode.
        /// </summary>
        public bool TexturedAnalyze(int textureSensitivity, double textureSuppression, string mode="TextureAnalyze")
        {
            if (!_subject.scratchData.startPoint.Equals(_subject.scratchData.endPoint))
            {
                _subject.preProcessedScratchRegion = CreateSubImage();
                if (_subject.preProcessedScratchRegion != null)
                {

                    Bitmap subImage = AdjustedPicture(_subject.preProcessedScratchRegion, _project.ColorProf.ColorCorrectionMatrix);
                    // A random name keeps this run's files apart from anything else in the temp
                    // folder.
                    string filename = Path.GetRandomFileName();
                    // The program receives the strip turned a quarter turn. The 270-degree turn
                    // after reading puts the result back in the orientation that TextureThreshold
                    // and the walkers expect.
                    subImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    string temp = Path.GetTempPath();
                    try
                    {
                        // The tool is given the path as temp + filename with no separator.
                        // GetTempPath ends with a separator, so both refer to the same file.
                        subImage.Save(Path.Combine(temp, filename + ".png"), ImageFormat.Png);
                    }
                    catch (Exception e)
                    {
                        // A failed save only shows the exception. The program still runs, and
                        // reading its output then fails if no PPM was written.
                        MessageBox.Show(e.ToString());
                    }
                    ProcessStartInfo start = new ProcessStartInfo();
                    start.CreateNoWindow = true;
                    start.UseShellExecute = true;
                    start.FileName = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "script", "analysis", "ta1.exe");
                    start.WindowStyle = ProcessWindowStyle.Hidden;
                    // The arguments are the quoted PNG path, the sensitivity, a fixed 90 and the
                    // suppression value. The double is formatted by ToString under the current
                    // culture.
                    start.Arguments = "\"" + temp + filename + ".png\" " + textureSensitivity.ToString() + " 90 " + textureSuppression.ToString();
                    start.WorkingDirectory = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "script", "analysis");

                    Console.WriteLine(start.FileName + " "+start.Arguments+" "+ start.WorkingDirectory);

                    // Blocks the calling thread until the program exits.
                    Process p = Process.Start(start);
                    p.WaitForExit();

                    // The program's output name is the input file name with .ppm appended.
                    Bitmap remade = ReadBitmapFromPPM(Path.Combine(temp, filename + ".png.ppm"));
                    // Both temp files are removed only after the read succeeds. An exception in
                    // ReadBitmapFromPPM leaves them in the temp folder.
                    File.Delete(Path.Combine(temp, filename + ".png.ppm"));
                    File.Delete(Path.Combine(temp, filename + ".png"));

                    remade.RotateFlip(RotateFlipType.Rotate270FlipNone);

                    _subject.processedImage = TextureThreshold(remade);
                    // A mode other than the two named leaves ScratchLength at its previous value,
                    // but the load lookup below still uses it.
                    switch (mode)
                    {
                        case "TextureAnalyze":
                            _subject.ScratchLength = ConvertPixelsToMm(WalkScratch(ref _subject.processedImage));
                            break;
                        case "Ford5Finger":
                            _subject.ScratchLength = ConvertPixelsToMm(WalkFinger(ref _subject.processedImage));
                            break;
                    }

                    if (_subject.scratchData.data != null)
                    {
                        _subject.MeanNormalLoadAtStart = _subject.scratchData.data.CalculateMeanAtScratchPosition(_subject.scratchData.lengthmm - _subject.ScratchLength, 0.5);
                    }

                    _subject.processedImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    _subject.preProcessedScratchRegion.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    return true;
                }
                else
                {
                    MessageBox.Show("Could not allocate memory to create Sub Image for processing.");
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

		/// <summary>
		/// Parses a binary P6 PPM whose maxval is 255 into a bitmap. It returns null if the magic
		/// number or the maxval differs.
		/// </summary>
		public static Bitmap ReadBitmapFromPPM(string file){
			var reader = new BinaryReader(new FileStream(file, FileMode.Open));
			if(reader.ReadChar() != 'P') return null;
			if(reader.ReadChar() != '6') return null;
			// Skips the separator after P6, then everything up to the next newline. The header is
			// therefore expected to carry one extra line, such as a comment, before the size.
			reader.ReadChar();
			char singleChar;

			while((singleChar = reader.ReadChar()) != "\n".ToCharArray()[0]) {
				
			}

			// The width is read up to a single space. The height stops at the first non-digit, and
			// that read consumes the separator before the maxval.
			string widths = "";
			string heights = "";

			while((singleChar = reader.ReadChar()) != ' ') widths += singleChar;
			while((singleChar = reader.ReadChar()) >= '0' && singleChar <= '9') heights += singleChar;

			if(reader.ReadChar() != '2' || reader.ReadChar() != '5' || reader.ReadChar() != '5') return null;
			
			// Consumes the single whitespace byte that ends the header. Pixel data starts right
			// after it.
			reader.ReadChar();

			int width = int.Parse(widths);
			int height = int.Parse(heights);

			// The new bitmap uses the default 32bpp ARGB format, and every pixel is written fully
			// opaque.
			Bitmap data = new Bitmap(width, height);

			for(int j = 0; j< height; j++){
				for(int i = 0; i < width; i++){
					// PPM stores red, green, blue for each pixel. C# evaluates arguments left to
					// right, so the three ReadByte calls take them in that order. Rows are read
					// top to bottom.
					Color col = Color.FromArgb(255, reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
					data.SetPixel(i, j, col);
				}
			}
			reader.Close();
			return data;
		}


        /// <summary>
        /// Same pipeline as HSIAnalyze, except the crop is grayed without the colour-correction
        /// matrix and each step is logged to the console.
        /// </summary>
        public bool JiangAnalyze()
        {
			if(!_subject.scratchData.startPoint.Equals(_subject.scratchData.endPoint)) {
				Console.WriteLine("CreateSubImage");
				_subject.preProcessedScratchRegion = CreateSubImage();
				if(_subject.preProcessedScratchRegion != null) {
					Console.WriteLine("GrayscalePicture");

					Bitmap subImage = GrayscalePicture(_subject.preProcessedScratchRegion);

					Console.WriteLine("CalculateBackgroundMap");
					double[] backgroundMap = CalculateBackgroundMap(subImage);

					Console.WriteLine("Threshold");
					_subject.processedImage = Threshold(subImage,backgroundMap);

					Console.WriteLine("ConvertPixelsToMm");
					_subject.ScratchLength = ConvertPixelsToMm(WalkScratch(ref _subject.processedImage));

					if(_subject.scratchData.data != null) {
						Console.WriteLine("CalculateMeanAtScratchPosition");
						_subject.MeanNormalLoadAtStart = _subject.scratchData.data.CalculateMeanAtScratchPosition(_subject.scratchData.lengthmm - _subject.ScratchLength, 0.5);
					}

					Console.WriteLine("Rotate90FlipNone1");
					_subject.processedImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
					Console.WriteLine("Rotate90FlipNone");
					_subject.preProcessedScratchRegion.RotateFlip(RotateFlipType.Rotate90FlipNone);
					return true;
				} else {
					System.Windows.Forms.MessageBox.Show("Could not allocate memory to create Sub Image for processing.");
					return false;
				}
			} else {
				return false;
			}
        }

        /// <summary>
        /// A 3×3 integer kernel with a divisor and an offset. It defaults to identity: centre 1,
        /// the rest 0, factor 1, offset 0.
        /// </summary>
        public class ConvMatrix
        {
            public int TopLeft = 0, TopMid = 0, TopRight = 0;
            public int MidLeft = 0, Pixel = 1, MidRight = 0;
            public int BottomLeft = 0, BottomMid = 0, BottomRight = 0;
            public int Factor = 1;
            public int Offset = 0;
            /// <summary>
            /// Copies a [row, column] array into the nine cells. The array must be at least 3×3 or
            /// indexing throws. Factor and Offset are left as they are.
            /// </summary>
            public void Set(int[,] matrix)
            {
                TopLeft = matrix[0, 0];
                TopMid = matrix[0, 1];
                TopRight = matrix[0, 2];
                MidLeft = matrix[1, 0];
                Pixel = matrix[1, 1];
                MidRight = matrix[1, 2];
                BottomLeft = matrix[2, 0];
                BottomMid = matrix[2, 1];
                BottomRight = matrix[2, 2];
            }
            /// <summary>
            /// Sets all nine cells, including the centre, to one value. Factor and Offset are
            /// unchanged.
            /// </summary>
            public void SetAll(int nVal)
            {
                TopLeft = TopMid = TopRight = MidLeft = Pixel = MidRight = BottomLeft = BottomMid = BottomRight = nVal;
            }
        }		

        /// <summary>
        /// Walks down a MarThreshold result row by row, reading the detected flag in pixel 0 and
        /// the orientation flag in pixel 1. It returns the pixel row where the mar ends and draws
        /// an aquamarine line there, or returns 0 if the walk never ends.
        /// </summary>
        private int WalkMar(ref Bitmap leveled)
        {

            int startScan;
            // A positive StartAnalysisAt counts from the bottom edge. For example, a height of 600
            // and StartAnalysisAt 100 start the walk at row 499.
            if (_subject.StartAnalysisAt > 0)
            {
                startScan = leveled.Height - _subject.StartAnalysisAt - 1;
            }
            else
            {
                // Otherwise the walk starts half a tip width down, which is the first band row in
                // MarThreshold.
                startScan = ConvertMmToPixels(_subject.scratchData.tipWidth / 2);
            }


            int tipWidthPixels = ConvertMmToPixels(_subject.scratchData.tipWidth / 2);
            // The look-ahead window is three tip widths. For example, a 1 mm tip gives 36 rows.
            int skipCoefficient = ConvertMmToPixels(_subject.scratchData.tipWidth * 3);
            int lengthPixels = ConvertMmToPixels(_subject.scratchData.lengthmm);
            // Each count falls by one for every flagged row passed and rises by one for every
            // flagged row entering the look-ahead. If the first window is fully flagged, the count
            // equals the flagged rows among the next 36. With continuityWeight 0.5 the limit is
            // 18, truncated.
            int contLimit = (int)(_subject.scratchData.continuityWeight * skipCoefficient);
            int contTarget = skipCoefficient;
            int skipLimit = (int)(_subject.scratchData.skipWeight * skipCoefficient);
            int skipTarget = skipCoefficient;


            // The scan stops after lengthmm worth of rows or at the bottom edge, and reaching
            // either returns 0.
            for (int i = startScan + 1; i < startScan + lengthPixels && i < leveled.Height; i++)
            {

                // The walk ends when both flag counts in the window fall below their weighted
                // limits, meaning the scratch has faded. The reported position is the last
                // flagged row (i plus the remaining count) less the mar's start row, half a tip
                // width into the crop.
                if (contTarget < contLimit && skipTarget < skipLimit)
                {
                    // The line is drawn on the bitmap passed by reference, which is the subject's
                    // processed image.
                    Graphics gBuffer = Graphics.FromImage(leveled);
                    Pen userPen = new Pen(System.Drawing.Color.Aquamarine);
                    gBuffer.DrawLine(userPen, new Point(0, i + contTarget), new Point(leveled.Width, i + contTarget));
                    userPen.Dispose();
                    gBuffer.Dispose();


                    return i - ConvertMmToPixels(_subject.scratchData.tipWidth / 2) + contTarget;
                }

                // Green 255 in pixel 0 is MarThreshold's mark for a row with at least one
                // detection. The first band row also gets green across its whole width.
                Color posCol = leveled.GetPixel(0, i);
                if (255 == posCol.G)
                {
                    contTarget--;
                }
                // Blue 255 in pixel 1 is the orientation mark. It spreads forward from each
                // detected row by that row's detection count.
                Color negCol = leveled.GetPixel(1, i);
                if (255 == negCol.B)
                {
                    skipTarget--;
                }

                // The guard keeps the look-ahead read inside the image. The <= test lets each
                // count rise at most one past skipCoefficient.
                if (i + skipCoefficient < leveled.Height)
                {
                    Color posColCoef = leveled.GetPixel(0, i + skipCoefficient);
                    Color negColCoef = leveled.GetPixel(1, i + skipCoefficient);
                    if (255 == posColCoef.G && contTarget <= skipCoefficient)
                        contTarget++;
                    if (255 == negColCoef.B && skipTarget <= skipCoefficient)
                        skipTarget++;
                }
            }
            return 0;
        }


        /// <summary>
        /// The same windowed walk as WalkMar, over the flags Threshold or TextureThreshold paint.
        /// It starts 2 mm down, stops while the look-ahead still fits in the image, and subtracts
        /// two tip widths from the result instead of half of one.
        /// </summary>
        private int WalkScratch(ref Bitmap leveled)
        {

            int startScan;
            if (_subject.StartAnalysisAt > 0) { startScan = leveled.Height - _subject.StartAnalysisAt - 1; }
            else { startScan = ConvertMmToPixels(2); }


            int tipWidthPixels = ConvertMmToPixels(_subject.scratchData.tipWidth / 2);
            int skipCoefficient = ConvertMmToPixels(_subject.scratchData.tipWidth * 3);
            int lengthPixels = ConvertMmToPixels(_subject.scratchData.lengthmm);
            int contLimit = (int)(_subject.scratchData.continuityWeight * skipCoefficient);
            int contTarget = skipCoefficient;
            int skipLimit = (int)(_subject.scratchData.skipWeight * skipCoefficient);
            int skipTarget = skipCoefficient;


            // The loop requires the look-ahead row to be inside the image, so the inner guard
            // below always holds.
            for (int i = startScan + 1; i < startScan + lengthPixels && i + skipCoefficient < leveled.Height; i++)
            {

                if (contTarget < contLimit && skipTarget < skipLimit)
                {
                    Graphics gBuffer = Graphics.FromImage(leveled);
                    Pen userPen = new Pen(System.Drawing.Color.Aquamarine);
                    gBuffer.DrawLine(userPen, new Point(0, i + contTarget), new Point(leveled.Width, i + contTarget));
                    userPen.Dispose();
                    gBuffer.Dispose();


                    // For example, i = 300, a 1 mm tip (24 pixels for two tip widths) and
                    // contTarget 10 give 286 pixels, about 24.2 mm.
                    return i - ConvertMmToPixels(_subject.scratchData.tipWidth * 2) + contTarget;
                }

                Color posCol = leveled.GetPixel(0, i);
                if (255 == posCol.G)
                {
                    contTarget--;
                }
                Color negCol = leveled.GetPixel(1, i);
                if (255 == negCol.B)
                {
                    skipTarget--;
                }

                if (i + skipCoefficient < leveled.Height)
                {
                    Color posColCoef = leveled.GetPixel(0, i + skipCoefficient);
                    Color negColCoef = leveled.GetPixel(1, i + skipCoefficient);
                    if (255 == posColCoef.G && contTarget <= skipCoefficient)
                        contTarget++;
                    if (255 == negColCoef.B && skipTarget <= skipCoefficient)
                        skipTarget++;
                }
            }
            return 0;
        }


        /// <summary>
        /// Starts from the nominal length in pixels and subtracts one for each band row whose
        /// pixel-0 green flag is set. A fully flagged band gives 0; an unflagged one gives the full
        /// length.
        /// </summary>
        private int WalkFinger(ref Bitmap leveled)
        {
            int startScan = ConvertMmToPixels(2);
            int tipWidthPixels = ConvertMmToPixels(_subject.scratchData.tipWidth / 2);
            int lengthPixels = ConvertMmToPixels(_subject.scratchData.lengthmm);
            int endScanPixel = ConvertMmToPixels(_subject.scratchData.lengthmm);

            // For example, lengthmm 10 gives 119 rows. With 40 of them flagged the result is 79
            // pixels, about 6.69 mm.
            for (int i = startScan + 1; i < startScan + lengthPixels && i < leveled.Height; i++)
            {
                Color posCol = leveled.GetPixel(0, i);
                if (255 == posCol.G)
                {
                    endScanPixel--;
                }
            }
            return endScanPixel;
        }

        /// <summary>
        /// Calculates the background average brigtness over a range of y coordinates
        /// </summary>
        /// <param name="brightness">Image of brightness</param>
        /// <returns>Mean Background Brightness per row on a scale of 0-255</returns>
        private double[] CalculateBackgroundMap(Bitmap brightness)
        {
            // Background rows are sampled from two 2 mm wide patches, one at 1 mm and one at 3 +
            // 1.5 × tipWidth mm across the crop made by CreateSubImage, so one lies on each side
            // of the band. Each patch is 1 mm plus one pixel tall, ending at row i. The resulting
            // map is indexed from startY, 2 mm into the crop.
            double addInMm = 2, width = _subject.scratchData.tipWidth;
            // 24 pixels: the map's index 0 is image row 24, matching the startY in Threshold.
            int startY = ConvertMmToPixels(addInMm);
            int width_t = ConvertMmToPixels(width);
            int height = ConvertMmToPixels(_subject.scratchData.lengthmm);
            // One entry per band row. For example, 10 mm gives 119 entries covering rows 24 to
            // 142, which Threshold reads as backgroundMap[y − 24].
            double[] backgroundMap = new double[height];
            double tempLeft, tempRight;

            double[] meanArray = new double[height];
            double mean = 0d;
            for (int i = startY; i < startY + height; i++)
            {
                // Each patch is 24 pixels wide and 13 tall (1 mm plus one pixel), ending at row i.
                // For example, a 1 mm tip puts the right patch at column ceil(4.5 mm) = 54.
                Rectangle defLeft = new Rectangle(ConvertMmToPixels(1), i - ConvertMmToPixels(1), ConvertMmToPixels(2), ConvertMmToPixels(1) + 1);
                Rectangle defRight = new Rectangle(ConvertMmToPixels(3 + width * 1.5), i - ConvertMmToPixels(1), ConvertMmToPixels(2), ConvertMmToPixels(1) + 1);
                Console.WriteLine("i: " + i + " LR: " + defLeft);
                // Saving and restoring around the two samples leaves the subject's Gamma unchanged
                // afterwards, unless a sample throws.
                double gammaStore = _subject.Gamma;
                _subject.Gamma = 1.0;
                tempLeft = AverageRegionColor(defLeft, brightness, 0, false);
                tempRight = AverageRegionColor(defRight, brightness, 0, false);
                _subject.Gamma = gammaStore;

                // The map value is the plain mean of the two side patches, in stored gray levels
                // (gammaScale false).
                backgroundMap[i - startY] = (tempLeft + tempRight) / 2.0;
                meanArray[i - startY] = (tempLeft + tempRight) / 2.0;
                mean += meanArray[i - startY];
            }

            double stdDev = 0.0;
            mean /= meanArray.Length;
            for(int i = 0; i < meanArray.Length; i++) {
                stdDev += (meanArray[i] - mean) * (meanArray[i] - mean);
            }

            stdDev = Math.Sqrt(stdDev / (meanArray.Length - 1));

            

            return backgroundMap;
        }

        /// <summary>
        /// Builds a background level for each row of the narrow mar crop from its outer quarters,
        /// leaving a gap of a few pixels on each side of the band that MarThreshold tests.
        /// </summary>
        private double[] CalculateMarBackgroundMap(Bitmap brightness)
        {
            double width = _subject.scratchData.tipWidth;
            // The band starts half a tip width down, because CreateMarSubImage adds that much
            // margin above the length.
            int startY = ConvertMmToPixels(width/2);
            int width_t = ConvertMmToPixels(width);
            int height = ConvertMmToPixels(_subject.scratchData.lengthmm);
            double[] backgroundMap = new double[height];
            double tempLeft, tempRight;

            for (int i = startY; i < startY + height; i++)
            {
                // Each patch is half a tip width less 6 pixels wide and one tip width plus one
                // pixel tall, centred on row i. For example, a 2 mm tip (24 pixels) gives
                // 6-pixel-wide patches at columns 0 and 42.
                Rectangle defLeft = new Rectangle(0, i - width_t/2, width_t / 2 - 6, width_t + 1);
                Rectangle defRight = new Rectangle((int)(width_t * 1.5) + 6, i - width_t / 2, width_t / 2 - 6, width_t + 1);
                Console.WriteLine(defLeft.ToString());
                Console.WriteLine(defRight.ToString());
                double gammaStore = _subject.Gamma;
                _subject.Gamma = 1.0;
                tempLeft = AverageRegionColor(defLeft, brightness, 0, false);
                tempRight = AverageRegionColor(defRight, brightness, 0, false);
                _subject.Gamma = gammaStore;

                backgroundMap[i - startY] = (tempLeft + tempRight) / 2.0;
            }
            return backgroundMap;
        }

        /// <summary>
        /// Finds where a mar begins by sliding a window of rows down the centre band. The baseline
        /// mean comes from the first windowWidth rows after 4 mm, and each later row compares the
        /// window's mean with it. The first row whose relative change reaches the contrast setting
        /// is painted red and sets ScratchLength; other rows are tinted by the size of the change.
        /// </summary>
        private Bitmap MarStatistics(Bitmap brightness, int windowWidth)
        {
            int marPosBlue = 0;

            int startY = ConvertMmToPixels(4);
            int scratchLength = ConvertMmToPixels(_subject.scratchData.lengthmm);

            Bitmap thresholded = new Bitmap(brightness);

            ContrastCount = new int[thresholded.Height];
            ContrastStdDev = new double[thresholded.Height];

            List<double[]> arrays = new List<double[]>();
            // Each slot holds one band row, from column ceil(2.5 mm) + 1 to ceil((1.5 + tip) mm) −
            // 2. With a 2 mm tip that is columns 31 to 40, 10 values.
            for (int i = 0; i < windowWidth; i++) arrays.Add(new double[ConvertMmToPixels(2.5 + _subject.scratchData.tipWidth - 1) - ConvertMmToPixels(2.5) - 2]);

            // Only the first byte of each pixel is read. On the grayed strip it equals the other
            // two channels.
            BitmapData bitmapData = thresholded.LockBits(new Rectangle(0, 0, thresholded.Width, thresholded.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            double mean = 0;
            int curWindow = 0;
            // Fills the window with the baseline rows startY to startY + windowWidth − 1.
            for (int y = startY; y < startY + windowWidth; y++)
            {
                unsafe
                {
                    //get the pointer to the current row
                    byte* currentRow = (byte*)bitmapData.Scan0 + (y * bitmapData.Stride);

                    for (int x = ConvertMmToPixels(2.5) + 1; x < ConvertMmToPixels(2.5 + _subject.scratchData.tipWidth - 1) - 1; x++)
                    {
                        double val = currentRow[x * 3];
                        arrays[curWindow][x - ConvertMmToPixels(2.5) - 1] = val;
                    }
                    curWindow++;
                }
            }

            List<double> valToDescript = new List<double>();

            foreach(double[] vals in arrays)
            {
                valToDescript.AddRange(vals);
            }

            Descriptive desc = new Descriptive(valToDescript.ToArray());
            desc.Analyze();
            DescriptiveResult statisticalInfo = desc.Result;

            // The baseline is the mean of every pixel in the first window.
            mean = statisticalInfo.Mean;
            
            curWindow = 0;
            bool detected = false;
            
            
            // Each new row overwrites the oldest slot, because curWindow cycles modulo
            // windowWidth. The window mean therefore covers the current row and the windowWidth −
            // 1 rows before it.
            for (int y = startY+windowWidth; y < (startY + scratchLength); y++)
            {
                unsafe
                {
                    //get the pointer to the current row
                    byte* currentRow = (byte*)bitmapData.Scan0 + (y * bitmapData.Stride);

                    for (int x = ConvertMmToPixels(2.5) + 1; x < ConvertMmToPixels(2.5 + _subject.scratchData.tipWidth - 1) - 1; x++)
                    {
                        double val = currentRow[x * 3];
                        arrays[curWindow][x - ConvertMmToPixels(2.5) - 1] = val;
                    }
                    curWindow++; curWindow %= windowWidth;

                    valToDescript = new List<double>();

                    foreach (double[] vals in arrays)
                    {
                        valToDescript.AddRange(vals);
                    }

                    desc = new Descriptive(valToDescript.ToArray());
                    desc.Analyze();
                    statisticalInfo = desc.Result;

                    double contrast = _subject.scratchData.contrast;                    
                
                    // For example, a baseline of 120 and a window mean of 126 give |6 / 120| =
                    // 0.05. With a contrast setting of 0.05 that row is detected.
                    double ContrastCalculate = 0.0;
                    for (int x = ConvertMmToPixels(2.5) + 1; x < ConvertMmToPixels(2.5 + _subject.scratchData.tipWidth - 1) - 1; x++)
                    {
                        // The value depends only on the row, so every pixel in a row gets the same
                        // decision.
                        ContrastCalculate = Math.Abs((statisticalInfo.Mean - mean) / mean);
                        if (ContrastCalculate >= contrast && !detected) 
                        {
                            // The length runs from the detected row to the end of the nominal
                            // length. For example, lengthmm 10 and a detection 60 rows past 4 mm
                            // give 10 − 5.08 = 4.92 mm.
                            _subject.ScratchLength = _subject.scratchData.lengthmm - ConvertPixelsToMm(y-startY);
                            marPosBlue = y;
                            currentRow[x * 3] = 0;
                            currentRow[x * 3 + 1] = 0;
                            currentRow[x * 3 + 2] = 255;
                        }
                        else {
                            if(statisticalInfo.Mean > mean) {
                                currentRow[x * 3] =  (byte)statisticalInfo.Mean;
                                currentRow[x * 3 + 1] =  (byte)statisticalInfo.Mean;
                                // The tint is the gray-level difference, halved and multiplied by
                                // 255, capped at 255. Any difference of 2 or more saturates red
                                // for brighter rows or blue for darker ones.
                                currentRow[x * 3 + 2] =  (byte)Math.Min(Math.Abs(statisticalInfo.Mean - mean)/2*255, 255);
                            }
                            else {
                                currentRow[x * 3] =  (byte)Math.Min(Math.Abs(statisticalInfo.Mean - mean)/2*255, 255);
                                currentRow[x * 3 + 1] =  (byte)statisticalInfo.Mean;
                                currentRow[x * 3 + 2] =  (byte)statisticalInfo.Mean;

                            }
                        }
                    }
                    // Setting the flag after the pixel loop lets every pixel of the detecting row
                    // be painted, while later rows are only tinted.
                    if (ContrastCalculate >= contrast && !detected) detected = true;
                }
            }

            if (_subject.scratchData.data != null)
            {
                _subject.scratchData.data.FindScratchStart();
                int pixelsPerTimePeriod = (int)Math.Ceiling((Double)_subject.scratchData.data.Length / _subject.scratchData.data.Velocity * _subject.scratchData.data.CaptureRate);
                double pixelsPerMm = _subject.scratchData.data.Length * 300 / 25.4;
            }

            // Writes made through the row pointers are committed on UnlockBits, before GDI+ draws
            // on the bitmap.
            thresholded.UnlockBits(bitmapData);

            Graphics g = Graphics.FromImage(thresholded);
            // Draws a pure green line across columns 37 to 153 at the detected row, or along row 0
            // if no row was detected.
            g.DrawLine(new System.Drawing.Pen(Color.FromArgb(0,255, 0)), new System.Drawing.Point(ConvertMmToPixels(3) + 1, marPosBlue), new System.Drawing.Point(ConvertMmToPixels(13) - 1, marPosBlue));

            return thresholded;
        }

        /// <summary>
        /// On a copy of the strip, marks the background columns (green byte 255) and the mar-path
        /// columns (red byte 255). For each band row it collects the sorted linear-light samples of
        /// both; the per-row medians go to output and the full samples go to ProcessRawDatas.
        /// </summary>
        private Bitmap MarStatisticsImproved(Bitmap brightness, double marInset, double marToBackgroundDist, double backgroundWidth, out Dictionary<string, double[]> output)
        {

            // Band rows start at 48 (4 mm). The mar is taken to start at column 24 (2 mm) and run
            // one tip width.
            int startY = ConvertMmToPixels(4);
            int startX = ConvertMmToPixels(2);
            int scratchLength = ConvertMmToPixels(_subject.scratchData.lengthmm);
            int marWidth = ConvertMmToPixels(_subject.scratchData.tipWidth);
            int backgroundWidthPixels = ConvertMmToPixels(backgroundWidth);
            int backgroundToMarDist = ConvertMmToPixels(marToBackgroundDist);
            int marInsetPixels = ConvertMmToPixels(marInset);
            
            // The left background range must not start before column 0. With the defaults, 24 − 6
            // − 12 = 6, so the check passes.
            if (startX - backgroundToMarDist - backgroundWidthPixels < 0){
                MessageBox.Show("MarToBackgroundDist plus BackgroundWidth cannot exceed 2 mm currently");
                output = new Dictionary<string, double[]>();
                return brightness;
            }

            Bitmap thresholded = new Bitmap(brightness);
            List<List<double>> backgroundLines = new List<List<double>>();
            List<List<double>> marPathLines = new List<List<double>>();

            double[] backgroundLinearBrightness = new double[scratchLength];
            double backgroundBrightnessAvgTemp = 0.0;
            int backgroundBrightnessLength = 0;
            
            double[] marPathLinearBrightness = new double[scratchLength];
            double marPathBrightnessAvgTemp = 0.0;
            int marPathBrightnessLength = 0;

            BitmapData bitmapData = thresholded.LockBits(new Rectangle(0, 0, thresholded.Width, thresholded.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            int dataIndexer = 0;
            for (int y = 0; y < thresholded.Height; y++)
            {
                unsafe
                {
                    //get the pointer to the current row
                    byte* currentRow = (byte*)bitmapData.Scan0 + (y * bitmapData.Stride);
                    var backgroundLinearBright = new List<double>();
                    var marPathLinearBright = new List<double>();

                    for (int x = 0; x < thresholded.Width; x++)
                    {
                        if (y >= startY && y < startY + scratchLength)
                        {
                            // With the defaults the left background covers columns 6 to 17, ending
                            // at the 0.5 mm gap before the mar.
                            if (x >= startX - backgroundToMarDist - backgroundWidthPixels && x < startX - backgroundToMarDist)
                            {
                                // Only the first byte is decompressed to linear light. On the
                                // grayed strip it stands for all three channels.
                                backgroundLinearBright.Add(ColorFunctions.SrgbGammaDecompression(currentRow[x*3]));
                                backgroundBrightnessAvgTemp += ColorFunctions.SrgbGammaDecompression(currentRow[x*3]);
                                backgroundBrightnessLength += 1;
                                currentRow[x*3+1] = 255;
                            }

                            // The right background range excludes its near edge and includes its
                            // far edge. For example, a 2 mm tip gives columns 55 to 66.
                            if (x > startX + marWidth + backgroundToMarDist && x <= startX + marWidth + backgroundToMarDist + backgroundWidthPixels)
                            {
                                backgroundLinearBright.Add(ColorFunctions.SrgbGammaDecompression(currentRow[x*3]));
                                backgroundBrightnessAvgTemp += ColorFunctions.SrgbGammaDecompression(currentRow[x*3]);
                                backgroundBrightnessLength += 1;
                                currentRow[x*3+1] = 255;

                            }
                            
                            // The mar path includes both ends. With a 2 mm tip it covers columns
                            // 30 to 42.
                            if (x >= startX + marInsetPixels && x <= startX + marWidth - marInsetPixels)
                            {
                                marPathLinearBright.Add(ColorFunctions.SrgbGammaDecompression(currentRow[x*3]));
                                marPathBrightnessAvgTemp += ColorFunctions.SrgbGammaDecompression(currentRow[x*3]);
                                marPathBrightnessLength += 1;
                                currentRow[x*3+2] = 255;
                            }
                        }
                    }

                    if (y >= startY && y < startY + scratchLength)
                    {
                        
                        // After sorting, the middle element serves as the median. For an even
                        // count, index Count / 2 takes the upper of the two middle values.
                        backgroundLinearBright.Sort();
                        marPathLinearBright.Sort();

                        // A row with no samples in either range throws here, for example when the
                        // image is narrower than the right background band.
                        backgroundLinearBrightness[dataIndexer] = backgroundLinearBright[backgroundLinearBright.Count/2];
                        marPathLinearBrightness[dataIndexer] = marPathLinearBright[marPathLinearBright.Count/2];
                        
                        backgroundBrightnessAvgTemp = 0.0;
                        marPathBrightnessAvgTemp = 0.0;
                        backgroundBrightnessLength = 0;
                        marPathBrightnessLength = 0;
                        dataIndexer += 1;

                        backgroundLines.Add(backgroundLinearBright);
                        marPathLines.Add(marPathLinearBright);
                    }
                }
            }

            List<List<double>> processedData = ProcessRawDatas(backgroundLines, marPathLines);
            
            _subject.ScratchLength = 50;
            
            if (_subject.scratchData.data != null) _subject.scratchData.data.FindScratchStart();

            // Each array holds one median per band row, in linear light, in the order of the
            // half-turned strip.
            output = new Dictionary<string, double[]>(){{"Background Linear Brightness", backgroundLinearBrightness }, {"Mar Path Linear Brightness", marPathLinearBrightness}};

            thresholded.UnlockBits(bitmapData);

            return thresholded;
        }

        /// <summary>
        /// For each mar row, compares its mean with the mean and sample deviation of the background
        /// samples from a seven-row neighbourhood. The result is a signed percentage contrast that
        /// is zero within one deviation. It returns four parallel lists: mar means, background
        /// means, deviations and contrasts.
        /// </summary>
        public List<List<double>> ProcessRawDatas(List<List<double>> backgroundRawDatas, List<List<double>> marPathRawDatas){
            var output = new List<List<double>>();
            var meanLines = new List<double>();
            var bkgrdLines = new List<double>();
            var stdDevLines = new List<double>();
            var ccLines = new List<double>();


            for(int i = 0; i < marPathRawDatas.Count; i++) {
                var backgroundMeanRange = new List<double>();
                int st;
                // The window is clamped at both ends: rows 0 to 3 use rows 0 to 6, and the last
                // three rows use the final seven. Interior rows use i − 3 to i + 3.
                if(i < 4) {
                    st = 0;
                }
                else if(i > (marPathRawDatas.Count - 4)) {
                    st = marPathRawDatas.Count - 7;
                }
                else {
                    st = i - 3;
                }

                // With fewer than seven rows, st can be negative or the range can run past the
                // end, and indexing throws.
                for(int j = st; j <= st + 6; j++) {
                    backgroundMeanRange.AddRange(backgroundRawDatas[j]);
                }
                var currentLine = marPathRawDatas[i];
                var currentMean = currentLine.Average();
                var bkgdAvg = backgroundMeanRange.Average();

                var squareSum = backgroundMeanRange.Select(val => (val - bkgdAvg) * (val - bkgdAvg)).Sum();
                // Uses an n − 1 divisor. A single background sample gives 0 / 0, which is NaN.
                var bkgdStdDev = System.Math.Sqrt(squareSum / (backgroundMeanRange.Count - 1));

                double contrastCoefficient;

                // For example, background 0.20 ± 0.02 and mar mean 0.30 give 100 × (0.30 − 0.22) /
                // 0.22 ≈ 36.4. A mar mean of 0.15 gives 100 × (0.15 − 0.18) / 0.18 ≈ −16.7.
                if(currentMean > bkgdAvg + bkgdStdDev) {
                    contrastCoefficient = 100.0 * ((currentMean - (bkgdAvg + bkgdStdDev)) / (bkgdAvg + bkgdStdDev));
                }
                else if(currentMean < bkgdAvg - bkgdStdDev) {
                    contrastCoefficient = 100.0 * ((currentMean - (bkgdAvg - bkgdStdDev)) / (bkgdAvg - bkgdStdDev));
                }
                else {
                    contrastCoefficient = 0.0;
                }

                meanLines.Add(currentMean);
                bkgrdLines.Add(bkgdAvg);
                stdDevLines.Add(bkgdStdDev);
                ccLines.Add(contrastCoefficient);
            }

            output.Add(meanLines);
            output.Add(bkgrdLines);
            output.Add(stdDevLines);
            output.Add(ccLines);


            return output;
        }

        /// <summary>
        /// Tests each pixel of each band row of the mar crop against that row's background level
        /// and paints detections red. It writes the row flags WalkMar reads into pixels 0 and 1,
        /// and fills ContrastCurve, ContrastCount, ContrastStdDev and the pixel counters.
        /// </summary>
        private Bitmap MarThreshold(Bitmap brightness, double[] backgroundMap)
        {
            int startY = ConvertMmToPixels(_subject.scratchData.tipWidth/2);
            int scratchLength = ConvertMmToPixels(_subject.scratchData.lengthmm);

            Bitmap thresholded = new Bitmap(brightness);

            ContrastCurve = new double[thresholded.Height];
            ContrastCount = new int[thresholded.Height];
            ContrastStdDev = new double[thresholded.Height];
            // count holds the current row's detections and is cleared after each row.
            byte count = 0;

            BitmapData bitmapData = thresholded.LockBits(new Rectangle(0, 0, thresholded.Width, thresholded.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            byte[] orientation = new byte[bitmapData.Height];
            for (int j = 0; j < orientation.Length; j++)
            {
                orientation[j] = 0;
                ContrastCurve[j] = 0;
            }

            Console.WriteLine((ConvertMmToPixels(_subject.scratchData.tipWidth / 2) + 1).ToString() + " to " + (ConvertMmToPixels(_subject.scratchData.tipWidth * 1.5) - 1).ToString());


            // The denominator for the percentage of detected pixels in MarBarrelCountAnalyze.
            // ContrastMarCountPixels starts again from 0, so each call counts its own pixels.
            ContrastMarCountPixels = 0;
            // Total for the percentage: for example, a 2 mm tip and 10 mm length give 12 × 119 =
            // 1,428 pixels.
            TotalMarCountPixels = ConvertMmToPixels(_subject.scratchData.tipWidth - 1) * ConvertMmToPixels(_subject.scratchData.lengthmm);

            for (int y = startY; y < ConvertMmToPixels(_subject.scratchData.lengthmm) + startY; y++)
            {
                unsafe
                {
                    //get the pointer to the current row
                    byte* currentRow = (byte*)bitmapData.Scan0 + (y * bitmapData.Stride);

					// Pixel 0 is cleared so that its green byte can carry the detected flag on its
					// own.
					currentRow[0] = 0;
					currentRow[1] = 0;
					currentRow[2] = 0;

                    double ContrastCalculate = 0.0;
                    double[] boxStdDev = new double[(int)(ConvertMmToPixels(_subject.scratchData.tipWidth) * 1.5 - startY) + 1];

                    // Band columns run from half a tip width plus one up to 1.5 tip widths minus
                    // two. For example, a 2 mm tip gives columns 13 to 34.
                    for (int x = ConvertMmToPixels(_subject.scratchData.tipWidth / 2) + 1; x < ConvertMmToPixels(_subject.scratchData.tipWidth * 1.5) - 1; x++)
                    {
                        // Turns the contrast fraction into gray levels. For example, 0.1 × 100 ×
                        // 2.56 = 25.6.
                        double contrast = _subject.scratchData.contrast * 100;
                        contrast *= 2.56;

                        double ContrastNumerator;
                        switch (this.ContrastTest)
                        {
                            case(ContrastTest.ContrastHigh):
                              // For example, a pixel at 140 over a background of 120 gives 20
                              // under ContrastHigh, 0 under ContrastLow and 20 under the default.
                              ContrastNumerator = Math.Max(0, currentRow[x*3] - backgroundMap[y-startY]);
                              break;
                            case(ContrastTest.ContrastLow):
                              ContrastNumerator = Math.Max(0, backgroundMap[y-startY] - currentRow[x*3]);
                              break;
                            default:
                              ContrastNumerator = Math.Abs(currentRow[x*3] - backgroundMap[y-startY]);
                              break;
                        }

                        ContrastCalculate += ContrastNumerator;
                        // The index starts at 0 because the first band column is startY + 1, since
                        // both come from half a tip width.
                        boxStdDev[x - startY - 1] = ContrastNumerator;

                        bool detected = false;

                        switch (this.ContrastMethod)
                        {
                            case(ContrastMethod.Simple):
                              if (contrast < ContrastNumerator) detected = true;
                              break;
                            case(ContrastMethod.Weber):
                              // Weber compares the difference relative to background with the
                              // original fraction (25.6 / 256 = 0.1). For example, a background of
                              // 150 needs a difference above 15.
                              if (ContrastNumerator / backgroundMap[y - startY] > contrast / 256.0) detected = true;
                              break;
                        }

                        if (detected)
                        {
                            currentRow[x * 3] = 0;
                            currentRow[x * 3 + 1] = 0;
                            currentRow[x * 3 + 2] = 255;
                            ++count;
                            ++ContrastMarCountPixels;
                        }
                    }
                    
                    // The mean difference is divided by 1.5 tip widths in pixels minus startY. For
                    // example, 36 − 12 = 24 for a 2 mm tip.
                    ContrastCurve[y] = ContrastCalculate / (ConvertMmToPixels(_subject.scratchData.tipWidth) * 1.5 - startY);
                    ContrastCount[y] = count;

                    double boxSum = 0.0;
                    for(int j = 0; j < boxStdDev.Length; j++) {
                        boxSum += (boxStdDev[j] - ContrastCurve[y]) * (boxStdDev[j] - ContrastCurve[y]);
                    }
                    // Spread of the per-pixel differences around the row mean, using an n − 1
                    // divisor.
                    ContrastStdDev[y] = Math.Sqrt(boxSum / (boxStdDev.Length-1));
                    
                    // A row with k detections marks itself and the next k − 1 rows as oriented.
                    // For example, 5 detections at row 100 mark rows 100 to 104.
                    if (count > 0)
                    {
                        currentRow[1] = 255;
                        for (int idx = y; idx < y + count && idx < bitmapData.Height; ++idx)
                        {
                            orientation[idx] = 1;
                        }
                    }

                    // Blue (and red) 255 in pixel 1 is the orientation flag that the walkers read.
                    if (1 == orientation[y])
                    {
                        currentRow[3] = 255;
                        currentRow[5] = 255;
                    }
                    count = 0;
                    // Green across the whole first band row marks where the band starts.
                    if (y == startY || y == startY + scratchLength)
                    {
                        for (int x = 0; x < bitmapData.Width; x++)
                        {
                            currentRow[x * 3 + 1] = 255;
                        }
                    }
                }
            }
            thresholded.UnlockBits(bitmapData);

            return thresholded;
        }

        /// <summary>
        /// This function thresholds an image.  
        /// </summary>
        /// <param name="brightness">Image for threshold</param>
        /// <param name="backgroundMap">Level for comparison</param>
        /// <returns>Threshold Image</returns>
        private Bitmap Threshold(Bitmap brightness, double[] backgroundMap)
        {
            // Band rows start 2 mm down, the same startY as CalculateBackgroundMap, so
            // backgroundMap[y − startY] lines up with the row.
            int startY = ConvertMmToPixels(2);
            int scratchLength = ConvertMmToPixels(_subject.scratchData.lengthmm);

            Bitmap thresholded = new Bitmap(brightness);

            byte count = 0;

            // Both counters start from zero, so the count analyses see only this run.
            TotalMarCountPixels = 0;
            ContrastMarCountPixels = 0;

            lContrastCurve = new List<double>();

            // An 8 mm window, 95 rows at 300 pixels per inch, for the running band mean.
            int avgAcrossPixels = ConvertMmToPixels(8);
            int windowWidth = avgAcrossPixels;
            List<double[]> arrays = new List<double[]>();
            // Each slot spans columns 37 to ceil((1.5 × tip + 3) mm) − 2. For example, a 2 mm tip
            // gives 37 to 69, 33 values.
            for (int i = 0; i < windowWidth; i++) arrays.Add(new double[ConvertMmToPixels(_subject.scratchData.tipWidth * 1.5 + 3) - 1 - (ConvertMmToPixels(3) + 1)]);

            BitmapData bitmapData = thresholded.LockBits(new Rectangle(0, 0, thresholded.Width, thresholded.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            double mean = 0.0;
            int curWindow = 0;
            // The slots end up holding the first windowWidth band rows. Once curWindow reaches
            // windowWidth the list indexer throws, and the empty catch stops the fill there.
            try
            {
                for (int y = startY; y < ConvertMmToPixels(_subject.scratchData.lengthmm) + startY; y++)
                {
                    unsafe
                    {
                        //get the pointer to the current row
                        byte* currentRow = (byte*)bitmapData.Scan0 + (y * bitmapData.Stride);

                        for (int x = ConvertMmToPixels(3) + 1; x < ConvertMmToPixels(_subject.scratchData.tipWidth * 1.5 + 3) - 1; x++)
                        {
                            arrays[curWindow][x - ConvertMmToPixels(3) - 1] = currentRow[x * 3];
                        }
                        curWindow++;
                    }
                }
            }
            catch (Exception e)
            {

            }

            List<double> valToDescript = new List<double>();

            foreach(double[] vals in arrays)
            {
                valToDescript.AddRange(vals);
            }

            Descriptive desc = new Descriptive(valToDescript.ToArray());
            desc.Analyze();
            DescriptiveResult statisticalInfo = desc.Result;

            // The baseline is the mean of every pixel in that first window.
            mean = statisticalInfo.Mean;
            
            
            
            curWindow = 0;
            byte[] orientation = new byte[bitmapData.Height];
            for (int j = 0; j < orientation.Length; j++)
            {
                orientation[j] = 0;
            }

            // Total for the percentage is length × (tip + 1 mm) in pixels. For example, 119 × 36 =
            // 4,284 for 10 mm and a 2 mm tip.
            TotalMarCountPixels = ConvertMmToPixels(_subject.scratchData.lengthmm)*ConvertMmToPixels(_subject.scratchData.tipWidth + 1);

            double CenterofContrast = (ConvertMmToPixels(_subject.scratchData.tipWidth * 1.5 + 3) - 1 - (ConvertMmToPixels(3) + 1))/2+(ConvertMmToPixels(3) + 1);
            // One 0 for each row above the band keeps the list index equal to the image row until
            // the final reverse.
            for(int i = 0; i < startY; i++) lContrastCurve.Add(0.0);
            for (int y = startY; y < ConvertMmToPixels(_subject.scratchData.lengthmm) + startY; y++)
            {
                unsafe
                {
                    //get the pointer to the current row
                    byte* currentRow = (byte*)bitmapData.Scan0 + (y * bitmapData.Stride);
                    for (int x = ConvertMmToPixels(3) + 1; x < ConvertMmToPixels(_subject.scratchData.tipWidth * 1.5 + 3) - 1; x++)
                    {
                        arrays[curWindow][x - ConvertMmToPixels(3) - 1] = currentRow[x * 3];
                    }
                    curWindow++;
                    curWindow %= windowWidth;

                    valToDescript = new List<double>();

                    foreach(double[] vals in arrays)
                    {
                        valToDescript.AddRange(vals);
                    }

                    desc = new Descriptive(valToDescript.ToArray());
                    desc.Analyze();
                    statisticalInfo = desc.Result;

                    double val = System.Math.Abs((statisticalInfo.Mean - mean) / mean);

                    currentRow[0] = 0;
                    currentRow[1] = 0;
                    currentRow[2] = 0;

                    double ContrastCurveValue = 0.0;
                    double ContrastCalculate = 0.0;

                    for (int x = ConvertMmToPixels(3) + 1;
                        x < ConvertMmToPixels(_subject.scratchData.tipWidth * 1.5 + 3) - 1; x++)
                    {
                        double contrast = _subject.scratchData.contrast * 100;
                        contrast *= 2.56;

                        double ContrastNumerator;
                        switch (this.ContrastTest)
                        {
                            case(ContrastTest.ContrastHigh):
                              ContrastNumerator = Math.Max(0, currentRow[x*3] - backgroundMap[y-startY]);
                              break;
                            case(ContrastTest.ContrastLow):
                              ContrastNumerator = Math.Max(0, backgroundMap[y-startY] - currentRow[x*3]);
                              break;
                            default:
                              ContrastNumerator = Math.Abs(currentRow[x*3] - backgroundMap[y-startY]);
                              break;
                        }

                        bool detected = false;

                        switch (this.ContrastMethod)
                        {
                            // After the test, Simple rescales the difference to 0–1 for the curve.
                            case(ContrastMethod.Simple):
                              if (contrast < ContrastNumerator) detected = true;
                              ContrastNumerator /= 256.0;
                              break;
                            case(ContrastMethod.Weber):
                              // Threshold divides by background plus pixel. For example,
                              // background 100 and pixel 140 give 40 / 240 ≈ 0.167, which is above
                              // 0.1, so the pixel is detected. The curve value is that ratio
                              // divided by 2.56.
                              if (ContrastNumerator/( backgroundMap[y-startY]+currentRow[x*3]) > contrast/256.0) detected = true;
                              ContrastNumerator = ContrastNumerator / ( backgroundMap[y-startY]+currentRow[x*3]) / 2.56;
                              break;
                        }

                        // Only six columns around c = ceil((0.75 × tip + 3) mm), from c − 2 to c +
                        // 3, feed the curve, each weighted by 1/6. With a 2 mm tip, c is 54 and
                        // the columns are 52 to 57.
                        if (x > ConvertMmToPixels(_subject.scratchData.tipWidth * 0.75 + 3)-3 && x < ConvertMmToPixels(_subject.scratchData.tipWidth * 0.75 + 3)+4)
                        {
                            ContrastCurveValue += ContrastNumerator/6;
                        }

                        if (detected)
                        {
                            currentRow[x * 3] = 0;
                            currentRow[x * 3 + 1] = 0;
                            currentRow[x * 3 + 2] = 255;
                            ++count;
                            ++ContrastMarCountPixels;
                        }
                    }
                    // One curve value per band row, whatever the result of the test.
                    lContrastCurve.Add(ContrastCurveValue);
                    
                    if (count > 0)
                    {
                        currentRow[1] = 255;
                        for (int idx = y; idx < y + count && idx < bitmapData.Height; ++idx)
                        {
                            orientation[idx] = 1;
                        }
                    }
                    if (1 == orientation[y])
                    {
                        currentRow[3] = 255;
                        currentRow[5] = 255;
                    }
                    count = 0;
                    if (y == startY || y == startY + scratchLength)
                    {
                        for (int x = 0; x < bitmapData.Width; x++)
                        {
                            currentRow[x * 3 + 1] = 255;
                        }
                    }
                }
            }

            if (_subject.scratchData.data != null)
            {
                _subject.scratchData.data.FindScratchStart();
                int pixelsPerTimePeriod = (int)Math.Ceiling((Double)_subject.scratchData.data.Length / _subject.scratchData.data.Velocity * _subject.scratchData.data.CaptureRate);
                double pixelsPerMm = _subject.scratchData.data.Length * 300 / 25.4;
            }

            // After reversing, the first entry belongs to the last band row and the leading zeros
            // sit at the end.
            lContrastCurve.Reverse();

            thresholded.UnlockBits(bitmapData);

            return thresholded;
        }

        /// <summary>
        /// Marks every band pixel whose three bytes sum to 255 or more as red, and writes the same
        /// row flags as Threshold so that WalkScratch or WalkFinger can read them.
        /// </summary>
        private Bitmap TextureThreshold(Bitmap brightness)
        {
            int startY = ConvertMmToPixels(2);
            int scratchLength = ConvertMmToPixels(_subject.scratchData.lengthmm);

            Bitmap thresholded = new Bitmap(brightness);

            byte count = 0;

            BitmapData bitmapData = thresholded.LockBits(new Rectangle(0, 0, thresholded.Width, thresholded.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            byte[] orientation = new byte[bitmapData.Height];
            for (int j = 0; j < orientation.Length; j++)
            {
                orientation[j] = 0;
            }

            // The end row is ceil((lengthmm + 2) mm), rounded as a whole. It can differ by a pixel
            // from startY + scratchLength: 142 against 24 + 119 = 143 for 10 mm.
            for (int y = startY; y < ConvertMmToPixels(_subject.scratchData.lengthmm + 2); y++)
            {
                
                unsafe
                {

                    //get the pointer to the current row
                    byte* currentRow = (byte*)bitmapData.Scan0 + (y * bitmapData.Stride);

                    currentRow[0] = 0;
                    currentRow[1] = 0;
                    currentRow[2] = 0;

                    // Columns from 2.5 mm to 2.5 mm plus two tip widths. For example, a 2 mm tip
                    // gives 30 to 76.
                    for (int x = ConvertMmToPixels(2.5); x < ConvertMmToPixels(_subject.scratchData.tipWidth * 2 + 2.5); x++)
                    {
                        // A pixel counts once its bytes total 255. For example, (100, 100, 60)
                        // counts, while (80, 80, 80) is left as it is.
                        if (currentRow[x * 3 + 2] + currentRow[x*3+1] + currentRow[x*3] >= 255)
                        {
                            currentRow[x * 3] = 0;
                            currentRow[x * 3 + 1] = 0;
                            currentRow[x * 3 + 2] = 255;
                            ++count;
                        }
                    }
                    if (count > 0)
                    {
                        currentRow[1] = 255;
                        for (int idx = y; idx < y + count && idx < bitmapData.Height; ++idx)
                        {
                            orientation[idx] = 1;
                        }
                    }
                    if (1 == orientation[y])
                    {
                        currentRow[3] = 255;
                        currentRow[5] = 255;
                    }
                    count = 0;
                    if (y == startY || y == startY + scratchLength)
                    {
                        for (int x = 0; x < bitmapData.Width; x++)
                        {
                            currentRow[x * 3 + 1] = 255;
                        }
                    }
                }
            }
            
            thresholded.UnlockBits(bitmapData);

            return thresholded;
        }
        
        /// <summary>
        /// Averages one channel over a region of the image, optionally in linear light
        /// </summary>
        /// <param name="background">Region to average</param>
        /// <param name="source">Image to sample</param>
        /// <returns>average scaled reflectivity in 255 range</returns>
        private double AverageRegionColor(Rectangle background, Bitmap source, int channel, bool gammaScale)
        {
            // When IsTexturedAnalysis is set, one pass averages every pixel in the rectangle.
            // Otherwise three passes narrow the average by dropping outliers.
            if(IsTexturedAnalysis) {
                double returnVal = 0.0;
                int totalPixels = background.Width * background.Height;
                int countPixels = 0;
                // The whole bitmap is locked and nothing clips the rectangle, so the rectangle
                // must lie inside the image.
                BitmapData bitmapData = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                
                for (int y = background.Y; y < background.Y + background.Height; y++)
                {
                    unsafe
                    {
                        byte* currentRow = (byte*)bitmapData.Scan0 + (y * bitmapData.Stride);

                        for (int x = background.X; x < background.X + background.Width; x++)
                        {
                            if (gammaScale)
                            {
                                byte srgb = currentRow[x*3+channel];
                                double linear = ColorFunctions.SrgbGammaDecompression(srgb);

                                // Linear values in 0–1 are scaled to 0–255, so both branches
                                // return the same range.
                                returnVal += 255.0 * linear;
                                ++countPixels;
                            }
                            else
                            {
                                returnVal += currentRow[x*3+channel];
                                ++countPixels;
                            }
                        }
                    }
                }

                source.UnlockBits(bitmapData);
                // Divides by the rectangle's area. An empty rectangle gives 0 / 0, which is NaN.
                return returnVal / (double)totalPixels;
            } else {
                // First pass              
                double Result = AverageRegionColorSinglePass(background,source,channel, gammaScale, false, 0.0, 0.0);				
                // Each later pass keeps only pixels within 25% of the previous result. For
                // example, 120 keeps values strictly between 90 and 150. The filter applies only
                // when gammaScale is false.
                Result = AverageRegionColorSinglePass(background,source,channel, gammaScale, true, Result, Result*0.25);
				
                Result = AverageRegionColorSinglePass(background,source,channel, gammaScale, true, Result, Result*0.25);
				
                return Result;
            }
        }

        private double AverageRegionColorSinglePass(Rectangle background, Bitmap source, int channel, bool gammaScale,bool checkDeviation=false, double averageColor=0.0,double deviation=0.0)
        {
			double returnVal = 0.0;
			int totalPixels = background.Width * background.Height;
			int countPixels = 0;
			BitmapData bitmapData = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
			
			for (int y = background.Y; y < background.Y + background.Height; y++)
			{
				unsafe
				{
					byte* currentRow = (byte*)bitmapData.Scan0 + (y * bitmapData.Stride);

					for (int x = background.X; x < background.X + background.Width; x++)
					{
						if (gammaScale)
						{
							byte srgb = currentRow[x * 3 + channel];
							double linear = ColorFunctions.SrgbGammaDecompression(srgb);

							returnVal += 255.0 * linear;
							++countPixels;
						}
						else
						{

							// A pixel is kept when the filter is off or when its distance from
							// averageColor is strictly below deviation.
							if(Math.Abs(averageColor - currentRow[x * 3 + channel])<deviation || !checkDeviation )
							{
								returnVal += currentRow[x * 3 + channel];
								++countPixels;
							}
						}
					}
				}
			}

			source.UnlockBits(bitmapData);
			// Divides by the pixels kept. A pass that keeps none returns NaN, and that NaN makes
			// the next pass keep none as well.
			return returnVal / (double)countPixels;			
           
        }

        /// <summary>
        /// Linearises the byte, scales it to 0–255, maps it from channelLow–channelHigh onto
        /// idealLow–idealHigh and clamps the result to a byte. For example, 100 in the range 50–150
        /// mapped onto 60–150 gives 105.
        /// </summary>
        private byte NormalizeChannel(byte RGBSource, double channelLow, double channelHigh,
                                      double idealLow, double idealHigh)
        {
            double returnvalue = idealLow + (255.0*ColorFunctions.SrgbGammaDecompression(RGBSource) - channelLow)
                                 * (idealHigh - idealLow)
                                 / (channelHigh - channelLow);
            return (byte)Math.Min(255.0, Math.Max(0.0, returnvalue));
        }

        /// <summary>
        /// Same mapping as NormalizeChannel, but on the 0–1 linear value without the 255 scale, and
        /// the clamped result is returned as a byte.
        /// </summary>
        private byte TexturedNormalizeChannel(byte RGBSource, double channelLow, double channelHigh, double idealLow, double idealHigh)
        {
            return (byte)Math.Min(255.0, Math.Max(0.0, idealLow + (ColorFunctions.SrgbGammaDecompression(RGBSource) - channelLow)
                                 * (idealHigh - idealLow)
                                 / (channelHigh - channelLow)));
            
        }

        /// <summary>
        /// Sets every pixel of a copy to one gray level: a scaled luma sum when
        /// SinglePointNormalization is set, otherwise a luma of normalised channels. It then
        /// overwrites the interior columns with a value taken from the original image.
        /// </summary>
        private Bitmap PrepareTexturedImage(Bitmap subImage)
        {
            Bitmap temp = new Bitmap(subImage);
            BitmapData bitmapDataTemp = temp.LockBits(new Rectangle(0, 0, temp.Width, temp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            // The source is locked read-only alongside the copy, and both stay locked until the
            // end.
            BitmapData bitmapDataSubImage = subImage.LockBits(new Rectangle(0, 0, subImage.Width, subImage.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            
            for (int y = 0; y < bitmapDataTemp.Height; y++)
            {
                unsafe
                {
                    //get the pointer to the current row
                    byte* currentRowTemp = (byte*)bitmapDataTemp.Scan0 + (y * bitmapDataTemp.Stride);

                    for (int x = 0; x < bitmapDataTemp.Width; x++)
                    {
                        // Rec. 601 luma weights (0.114 blue, 0.587 green, 0.299 red) apply to each
                        // channel after it is linearised, scaled to 0–255 and multiplied by its
                        // channel scale.
                        byte NormalizedGray = (byte)(255.0*ColorFunctions.SrgbGammaDecompression(currentRowTemp[x * 3]) * 0.114 * _blueScale +
                                                     255.0*ColorFunctions.SrgbGammaDecompression(currentRowTemp[x * 3 + 1]) * 0.587 * _greenScale +
                                                     255.0*ColorFunctions.SrgbGammaDecompression(currentRowTemp[x * 3 + 2]) *0.299 * _redScale);
                        
                        // Each channel maps from its low and high reference levels onto a fixed
                        // target range before the luma weights combine them.
                        double blueGray = TexturedNormalizeChannel(currentRowTemp[x * 3], _blueLowAverage, _blueAverage,
                                                       60, 150);
                        double greenGray = TexturedNormalizeChannel(currentRowTemp[x * 3 + 1], _greenLowAverage, _greenAverage,
                                54, 148);
                        double redGray = TexturedNormalizeChannel(currentRowTemp[x * 3 + 2], _redLowAverage, _redAverage,
                                56, 175);
                        double NormalizedPixelBrightness = redGray * 0.299 + greenGray * 0.587 + blueGray * 0.114; 
                        byte NormalPixelBrightness = (byte)NormalizedPixelBrightness;

                        byte newPixel = (_subject.SinglePointNormalization
                                             ? NormalizedGray
                                             : NormalPixelBrightness);

                        currentRowTemp[x * 3 ] = newPixel;
                        currentRowTemp[x * 3 + 1] = newPixel;
                        currentRowTemp[x * 3 + 2] = newPixel;
                    }
                }
            }
            List<byte> temList = new List<byte>();
            for (int y = 0; y < bitmapDataTemp.Height; y++)
            {
                unsafe
                {
                    //get the pointer to the current row
                    byte* currentRowTemp = (byte*)bitmapDataTemp.Scan0 + (y * bitmapDataTemp.Stride);
                    byte* currentRowSubImage = (byte*)bitmapDataSubImage.Scan0 + (y * bitmapDataSubImage.Stride);

                    // The first and last columns keep the value from the first pass.
                    for (int x = 1; x < bitmapDataTemp.Width - 1; x++)
                    {
                        temList.Clear();
                        // The loop visits only i = x − 1 and i = x, so the sorted list has two
                        // entries and index (2 − 1) / 2 = 0 picks the smaller. For example, 80 and
                        // 95 give 80.
                        for (int i = x - 1; i < x + 1; i++)
                        {
                            // Values come from subImage's blue byte, not from the normalised copy.
                            temList.Add(currentRowSubImage[i * 3]);
                        }

                        temList.Sort();
                        currentRowTemp[x * 3] = (byte)(temList[(temList.Count - 1) / 2]);
                        currentRowTemp[x * 3 + 1] = (byte)(temList[(temList.Count - 1) / 2]);
                        currentRowTemp[x * 3 + 2] = (byte)(temList[(temList.Count - 1) / 2]);

                    }
                }
            }
            subImage.UnlockBits(bitmapDataSubImage);
            temp.UnlockBits(bitmapDataTemp);
            return temp;
        }


        /// <summary>
        /// Creates the rotated sub-image around the scratch for mar statistics
        /// </summary>
        /// <returns></returns>
        private Bitmap CreateMarStatisticsSubImage()
        {
            Rectangle srcRect = new Rectangle();

            srcRect.Height = ConvertMmToPixels(_subject.scratchData.lengthmm + 8);
            double widthMm = 4;
            srcRect.Width = ConvertMmToPixels(_subject.scratchData.tipWidth + widthMm);

            // Centre of the nominal length along the scratch, which becomes the middle of the
            // rotated image.
            Point center = FindScratchCenter();

            // Direction from the end point to the start point, in radians.
            double Rotation = Math.Atan2(_subject.scratchData.startPoint.Y - _subject.scratchData.endPoint.Y,
                                         _subject.scratchData.startPoint.X - _subject.scratchData.endPoint.X);

            double xAxisAngle = Math.Atan2(-1, 0);
            // Subtracting atan2(−1, 0) = −π/2 and converting to degrees (57.2957795 per radian)
            // turns the scratch onto the vertical axis. For example, a horizontal scratch whose
            // start is right of its end gives −(0 − (−90°)) = −90°.
            double TargetRotation = -(Rotation - xAxisAngle) * 57.2957795;

            // RotateCenter places the chosen centre at the middle of the returned bitmap, so the
            // crop below is measured from that middle.
            Bitmap temp = RotateCenter(_subject.scanImage, (float)TargetRotation, center);
            Rectangle cloneRect = new Rectangle();
            // The crop is tip + 4 mm wide and length + 8 mm tall. Its left edge is 2 mm plus two
            // pixels left of the centre, which puts the centre at column ceil(2 mm) + 2 = 26 of
            // the crop.
            cloneRect.X = temp.Width / 2 - ConvertMmToPixels(widthMm/2) - 2;
            cloneRect.Y = temp.Height / 2 - ConvertMmToPixels((_subject.scratchData.lengthmm + 8) / 2);
            cloneRect.Width = ConvertMmToPixels(_subject.scratchData.tipWidth + widthMm);
            cloneRect.Height = ConvertMmToPixels(_subject.scratchData.lengthmm + 8);

            // A full collection with finalizers run releases the native memory of earlier bitmaps
            // before the clone allocates another large one.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            Bitmap returnImage = null;
            try
            {
                // Clone throws when the rectangle leaves the rotated image. The catch shows the
                // rectangle and returns null, which the callers check.
                returnImage = temp.Clone(cloneRect, temp.PixelFormat);
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("The target scratch cannot be cropped because part of it's analysis area lies outside of the image.  Scratch " + _subject.scratchName + " " + _subject.StartAnalysisAt.ToString() + " " + cloneRect.ToString());
            }
            // The full rotated image is disposed either way, and only the crop survives.
            temp.Dispose();
            Console.WriteLine(cloneRect.ToString());

            return returnImage;
        }


        /// <summary>
        /// Same rotate-and-crop steps, but two tip widths wide with the scratch centre half a tip
        /// width from the left edge, and length plus one tip width tall.
        /// </summary>
        private Bitmap CreateMarSubImage()
        {
            Rectangle srcRect = new Rectangle();

            srcRect.Height = ConvertMmToPixels(_subject.scratchData.lengthmm +_subject.scratchData.tipWidth);
            srcRect.Width = ConvertMmToPixels(_subject.scratchData.tipWidth * 2);

            Point center = FindScratchCenter();

            double Rotation = Math.Atan2(_subject.scratchData.startPoint.Y - _subject.scratchData.endPoint.Y,
                                         _subject.scratchData.startPoint.X - _subject.scratchData.endPoint.X);

            double xAxisAngle = Math.Atan2(-1, 0);
            double TargetRotation = -(Rotation - xAxisAngle) * 57.2957795;

            Bitmap temp = RotateCenter(_subject.scanImage, (float)TargetRotation, center);
            Rectangle cloneRect = new Rectangle();
            cloneRect.X = temp.Width / 2 - ConvertMmToPixels(_subject.scratchData.tipWidth / 2);
            // Half a tip of margin sits above the length, which is where MarThreshold and
            // CalculateMarBackgroundMap start their band.
            cloneRect.Y = temp.Height / 2 - ConvertMmToPixels((_subject.scratchData.lengthmm + _subject.scratchData.tipWidth) / 2 );
            cloneRect.Width = ConvertMmToPixels(_subject.scratchData.tipWidth * 2);
            cloneRect.Height = ConvertMmToPixels(_subject.scratchData.lengthmm + _subject.scratchData.tipWidth);

            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            Bitmap returnImage = null;
            try
            {
                returnImage = temp.Clone(cloneRect, temp.PixelFormat);
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("The target scratch cannot be cropped because part of it's analysis area lies outside of the image.  Scratch " + _subject.scratchName + " " + _subject.StartAnalysisAt.ToString() + " " + cloneRect.ToString());
            }
            temp.Dispose();
            Console.WriteLine(cloneRect.ToString());

            return returnImage;
        }



        /// <summary>
        /// Finds the center of the scratch in two dimensions for rotation
        /// </summary>
        /// <returns>The center in pixel terms referncing the original bitmap</returns>
        private Point FindMarCenter()
        {
            // Steps from the start point toward the end by half of lengthmm in pixels, so the
            // result is the middle of the nominal length rather than of the marked segment. Equal
            // start and end points divide by a zero distance.
            double width = _subject.scratchData.startPoint.X - _subject.scratchData.endPoint.X;
            double height = _subject.scratchData.startPoint.Y - _subject.scratchData.endPoint.Y;
            double hyp = Math.Sqrt(width * width + height * height);
            double dist = ConvertMmToPixels(_subject.scratchData.lengthmm);
            double ratio = dist / hyp;
            double xpart = ratio * width;
            double ypart = ratio * height;
            return new Point((int)(_subject.scratchData.startPoint.X - xpart/2), (int)(_subject.scratchData.startPoint.Y - ypart/2));
        }

        /// <summary>
        /// Creates the rotated sub-image around the scratch
        /// </summary>
        /// <returns></returns>
        private Bitmap CreateSubImage()
        {
            Rectangle srcRect = new Rectangle();

            srcRect.Height = ConvertMmToPixels(_subject.scratchData.lengthmm + 4);
            srcRect.Width = ConvertMmToPixels(_subject.scratchData.tipWidth * 1.5 + 6);

            Point center = FindScratchCenter();

            double Rotation = Math.Atan2(_subject.scratchData.startPoint.Y - _subject.scratchData.endPoint.Y,
                                         _subject.scratchData.startPoint.X - _subject.scratchData.endPoint.X);

            double xAxisAngle = Math.Atan2(-1, 0);
            double TargetRotation = -(Rotation - xAxisAngle) * 57.2957795;
            Console.WriteLine(center);

            Bitmap temp = RotateCenter(_subject.scanImage, (float)TargetRotation, center);
            Rectangle cloneRect = new Rectangle();
            // The crop is centred on the scratch: 1.5 tip widths plus 3 mm on each side, and 2 mm
            // above and below the length. This matches the band columns in Threshold and the
            // background patches of CalculateBackgroundMap.
            cloneRect.X = temp.Width / 2 - ConvertMmToPixels(_subject.scratchData.tipWidth * 1.5 / 2 + 3);
            cloneRect.Y = temp.Height / 2 - ConvertMmToPixels(_subject.scratchData.lengthmm / 2 + 2);
            cloneRect.Width = ConvertMmToPixels(_subject.scratchData.tipWidth * 1.5 + 6);
            cloneRect.Height = ConvertMmToPixels(_subject.scratchData.lengthmm + 4);

            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            Bitmap returnImage = null;
            try
            {
                returnImage = temp.Clone(cloneRect, temp.PixelFormat);
            }
            catch
            {
				System.Windows.Forms.MessageBox.Show("The target scratch cannot be cropped because part of it's analysis area lies outside of the image.  Scratch " + _subject.scratchName + " " + _subject.StartAnalysisAt.ToString() + " " + cloneRect.ToString());
            }
            temp.Dispose();
            Console.WriteLine(cloneRect.ToString());

            return returnImage;
        }

        /// <summary>
        /// Finds the center of the scratch in two dimensions for rotation
        /// </summary>
        /// <returns>The center in pixel terms referncing the original bitmap</returns>
        private Point FindScratchCenter()
        {
            // For example, start (100, 100), end (100, 400) and lengthmm 10 (119 pixels) give
            // ratio 119/300, ypart −119 and a centre of (100, 159). Equal start and end points
            // divide by a zero distance.
            double width = _subject.scratchData.startPoint.X - _subject.scratchData.endPoint.X;
            double height = _subject.scratchData.startPoint.Y - _subject.scratchData.endPoint.Y;
            double hyp = Math.Sqrt(width * width + height * height);
            double dist = ConvertMmToPixels(_subject.scratchData.lengthmm);
            double ratio = dist / hyp;
            double xpart = ratio * width;
            double ypart = ratio * height;
            return new Point((int)(_subject.scratchData.startPoint.X - xpart/2), (int)(_subject.scratchData.startPoint.Y - ypart/2));
        }


        /// <summary>
        /// Rotates image about a point
        /// </summary>
        /// <param name="bmpSrc">Passed bitmap</param>
        /// <param name="theta">Degrees to rotate</param>
        /// <param name="center">Location to rotate on</param>
        /// <returns>Rotated bitmap</returns>
        public static Bitmap RotateCenter(Bitmap bmpSrc, float theta, Point center)
        {
            System.Drawing.Drawing2D.Matrix mRotate = new System.Drawing.Drawing2D.Matrix();
            // The centre moves to the origin and the rotation is then applied about it. Both are
            // appended, so they run in that order.
            mRotate.Translate(-center.X, -center.Y,
                              System.Drawing.Drawing2D.MatrixOrder.Append);
            mRotate.RotateAt(theta, new Point(0, 0), System.Drawing.Drawing2D.MatrixOrder.Append);
            using (System.Drawing.Drawing2D.GraphicsPath gp =
                new System.Drawing.Drawing2D.GraphicsPath())
            {	// transform image points by rotation matrix
                // Three corners (top-left, top-right, bottom-left) define the destination
                // parallelogram that DrawImage expects.
                gp.AddPolygon(new[] { new Point(0, 0),
								new Point(bmpSrc.Width, 0), new Point(0, bmpSrc.Height) });
                gp.Transform(mRotate);
                PointF[] pts = gp.PathPoints;

                // create destination bitmap sized to contain rotated source image
                Rectangle bbox = BoundingBox(bmpSrc, mRotate);
                // Sized to the bounding box of the rotated source, which has the same size
                // wherever the centre lies.
                Bitmap bmpDest = new Bitmap(bbox.Width, bbox.Height);
                // 300 dpi matches the mm-to-pixel conversion used throughout.
                bmpDest.SetResolution(300, 300);

                using (Graphics gDest = Graphics.FromImage(bmpDest))
                {
                    // draw source into dest
                    System.Drawing.Drawing2D.Matrix mDest = new System.Drawing.Drawing2D.Matrix();
                    // Adds half the destination size after the rotation, so the chosen centre
                    // point lands exactly at the middle of bmpDest. The points are moved rather
                    // than the Graphics given the Transform: libgdiplus misplaces a parallelogram
                    // drawn through a transformed Graphics.
                    mDest.Translate(bmpDest.Width / 2, bmpDest.Height / 2,
                                   System.Drawing.Drawing2D.MatrixOrder.Append);
                    mDest.TransformPoints(pts);
                    gDest.DrawImage(bmpSrc, pts);
                    return bmpDest;
                }
            }
        }

        /// <summary>
        /// Determines the bounding box for a rotated image
        /// </summary>
        /// <param name="img">passed image</param>
        /// <param name="matrix">rotate transform matrix</param>
        /// <returns>Inscribed rectangle of the passed matrix on the passed image</returns>
        private static Rectangle BoundingBox(System.Drawing.Image img, System.Drawing.Drawing2D.Matrix matrix)
        {
            GraphicsUnit gu = new GraphicsUnit();
            // GetBounds fills gu with the unit used. For a bitmap, the rectangle starts at 0,0 and
            // has the image's size.
            Rectangle rImg = Rectangle.Round(img.GetBounds(ref gu));

            // Transform the four points of the image to see which ones lay outside
            Point topLeft = new Point(rImg.Left, rImg.Top);
            Point topRight = new Point(rImg.Right, rImg.Top);
            Point bottomRight = new Point(rImg.Right, rImg.Bottom);
            Point bottomLeft = new Point(rImg.Left, rImg.Bottom);

            Point[] points = new[] { topLeft, topRight, bottomRight, bottomLeft };

            // Make a path consisting of the original rectangle
            System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath(points,
                                                                                       new byte[]
														  { 0, 1/*(byte)PathPointType.Line*/,
															1/*(byte)PathPointType.Line*/,
															1/*(byte)PathPointType.Line*/ });

            // Apply the matrix transformation
            gp.Transform(matrix);

            // Return the bounding box of the resulting path
            return Rectangle.Round(gp.GetBounds());
        }

        /// <summary>
        /// Rounds up to whole pixels at 300 per inch (25.4 mm): 1 mm gives 12, 2 mm gives 24, 10 mm
        /// gives 119. Because of the ceiling, the sum of two conversions can exceed the conversion
        /// of the sum by one: 119 + 24 = 143, but 12 mm gives 142.
        /// </summary>
        public int ConvertMmToPixels(double mm)
        {
            return (int)Math.Ceiling(mm * 300 / 25.4);
        }

        /// <summary>
        /// Converts back without rounding. For example, 119 pixels gives 10.075 mm.
        /// </summary>
        public double ConvertPixelsToMm(int pixels)
        {
            return pixels * 25.4 / 300;
        }

        /// <summary>
        /// determines the a conversion from a logarithmic signal gamma to a linear signal gamm
        /// </summary>
        /// <returns>An array containing the scalar value </returns>
        public double[] ConvertToLinear()
        {
            double[] logGammaCorrect = { 1.0 };
            return logGammaCorrect;
        }


        /// <summary>
        /// Applies the colour correction matrix to the image in linear light
        /// </summary>
        /// <param name="inputImage">Image to correct</param>
        /// <param name="conversionMatrix">Colour correction matrix</param>
        /// <returns>Colour corrected image</returns>
        private unsafe Bitmap ColorCorrectedPicture(System.Drawing.Bitmap inputImage, double[,] conversionMatrix)
        {
            int _redChannel = 2;
            int _greenChannel = 1;
            int _blueChannel = 0;

            // The copy leaves the input untouched. Locking as 24bpp presents the pixels in
            // blue-green-red byte order whatever the copy's own format.
            Bitmap correctedImage = new System.Drawing.Bitmap(inputImage);
            BitmapData bitmapData = correctedImage.LockBits(new Rectangle(0, 0, correctedImage.Width, correctedImage.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            for (int l = 0; l < correctedImage.Height; l++)
            {
                //get the pointer to the current row
                byte* currentLine = (byte*)bitmapData.Scan0 + (l * bitmapData.Stride);

                for (int a = 0; a < correctedImage.Width; a++)
                {
                    byte R = currentLine[a * 3 + _redChannel];
                    byte G = currentLine[a * 3 + _greenChannel];
                    byte B = currentLine[a * 3 + _blueChannel];

                    List<double> srgb = new List<double>() { ColorFunctions.SrgbGammaDecompression(R), ColorFunctions.SrgbGammaDecompression(G), ColorFunctions.SrgbGammaDecompression(B)};

                    // The channels go to ColorTransform in red, green, blue order. Results are
                    // indexed in the same order when written back.
                    List<double> lRGBCorrected = ColorFunctions.ColorTransform(srgb, conversionMatrix);

                    // The byte cast truncates the compressed value rather than rounding it.
                    currentLine[a * 3 + _redChannel] = (byte)ColorFunctions.SrgbGammaCompression(lRGBCorrected[0]);
                    currentLine[a * 3 + _greenChannel] = (byte)ColorFunctions.SrgbGammaCompression(lRGBCorrected[1]);
                    currentLine[a * 3 + _blueChannel] = (byte)ColorFunctions.SrgbGammaCompression(lRGBCorrected[2]);
                }
            }
            correctedImage.UnlockBits(bitmapData);

            return correctedImage;
        }

        /// <summary>
        /// Replaces each pixel of a copy with one gray level. The level is computed in linear light
        /// by GrayscaleFromLinearRgb and compressed back to sRGB, then written to all three
        /// channels.
        /// </summary>
        private unsafe Bitmap GrayscalePicture(System.Drawing.Bitmap inputImage)
        {
            int _redChannel = 2;
            int _greenChannel = 1;
            int _blueChannel = 0;

            Bitmap grayscale = new System.Drawing.Bitmap(inputImage);
            BitmapData bitmapData = grayscale.LockBits(new Rectangle(0, 0, grayscale.Width, grayscale.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            for (int l = 0; l < grayscale.Height; l++)
            {
                //get the pointer to the current row
                byte* currentLine = (byte*)bitmapData.Scan0 + (l * bitmapData.Stride);

                for (int a = 0; a < grayscale.Width; a++)
                {
                    int R = currentLine[a * 3 + _redChannel];
                    int G = currentLine[a * 3 + _greenChannel];
                    int B = currentLine[a * 3 + _blueChannel];
                    
                    List<double> lRGB = new List<double>() { ColorFunctions.SrgbGammaDecompression(R), ColorFunctions.SrgbGammaDecompression(G), ColorFunctions.SrgbGammaDecompression(B) };
                    
                    double gray = ColorFunctions.GrayscaleFromLinearRgb(lRGB);
                    byte grayCompressed = (byte)ColorFunctions.SrgbGammaCompression(gray);

                    currentLine[a * 3 + _redChannel] = grayCompressed;
                    currentLine[a * 3 + _greenChannel] = grayCompressed;
                    currentLine[a * 3 + _blueChannel] = grayCompressed;
                }

            }
            grayscale.UnlockBits(bitmapData);

            return grayscale;
        }


        /// <summary>
        /// Colour-corrects and then grays, so every channel of the result holds the same value and
        /// later code can read the first byte alone.
        /// </summary>
        private Bitmap AdjustedPicture(Bitmap inputImage, double[,] conversionMatrix)
        {
            Bitmap radiancePicture;

          //push through color adjust
            radiancePicture = ColorCorrectedPicture(inputImage, conversionMatrix);

          //push radiance picture to grayscale
            return GrayscalePicture(radiancePicture);
        }


    }
}
