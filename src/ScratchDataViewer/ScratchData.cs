/*
 * Holds one scratch-test recording as parallel per-sample lists (time, X and Z load, X and Z
 * position, load ratio, contrast) along with the test settings, and turns them into smoothed lists
 * and ZedGraph point lists for plotting. LoadData sends text files to LoadCSVData, which reads
 * header lines in a fixed forward order through FindLineStartingWith; files in the older layout go
 * to LoadScratch3Data instead. Both loaders finish with CreateDataSets. That method derives
 * DataPoints and PointsPerMM, runs FilterData, then calls FindScratchStart, which reads the
 * smoothed X positions. It then fills the g lists with raw samples placed in millimetres relative
 * to ScratchStart. The object can be written back as CSV or in the older layout, binary-serialized
 * under a version number that decides which keys are read back, and duplicated with Copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using AForge.Math.Metrics;
using ZedGraph;
using System.Linq;

namespace ScratchDataViewer
{
    /// <summary>
    /// Implements ISerializable, so binary serialization goes through GetObjectData and the
    /// (SerializationInfo, StreamingContext) constructor rather than copying fields directly. That
    /// is why any new field has to be added to both of them and to Copy.
    /// </summary>
    [Serializable()]
    public class ScratchData : ISerializable
    {
        //Raw Data Values
        public List<double> Time;
        /// <summary>
        /// The raw lists are parallel: index i in XLoad, ZLoad, XPos and ZPos (and Contrast once it
        /// is filled) is one sample. The loaders add to each list in the same step, and later code
        /// indexes them together up to XLoad.Count.
        /// </summary>
        public List<double> XLoad;
        public List<double> ZLoad;
        public List<double> XPos;
        public List<double> ZPos;
        /// <summary>
        /// Per-sample ratio of X load to Z load. FixVersion2Data appends to it as XLoad[i] /
        /// ZLoad[i], and a deserialized object reads it from the stored data when the stored
        /// version is above 3.
        /// </summary>
        public List<double> SCoF;
        /// <summary>
        /// LoadCSVData adds one value per data row, using 0 when the row has no sixth column. The
        /// deserializing constructor pads it with zeros to XLoad.Count when it is empty, so
        /// FilterData and SaveCSVData can index it alongside XLoad.
        /// </summary>
        public List<double> Contrast;
        public List<double> PContrast; // parallel contrast

        //smoothed Data Values
        public List<double> sTime;
        /// <summary>
        /// FilterData refills these lists. With a radius above zero they end up the same length as
        /// the raw lists, with zeros in the first and last radius entries, so index i stays centred
        /// on raw sample i. FilterData does not touch sTime.
        /// </summary>
        public List<double> sXLoad;
        public List<double> sZLoad;
        public List<double> sXPos;
        public List<double> sZPos;
        public List<double> sSCoF;
        public List<double> sContrast;
        public List<double> sPContrast; // parallel contrast

        /// <summary>
        /// CreateDataSets rebuilds these plot series. X is millimetres from the scratch start,
        /// which is negative for the lead-in part of the window, and Y is the raw sample value, not
        /// the smoothed one.
        /// </summary>
        public PointPairList gTime;
        public PointPairList gXLoad;
        public PointPairList gZLoad;
        public PointPairList gXPos;
        public PointPairList gZPos;
        public PointPairList gSCoF;
        public PointPairList gContrast;
        public PointPairList gPContrast; // parallel contrast

        /// <summary>
        /// Collects the lines that the latest FindLineStartingWith call skipped, each followed by
        /// "\n". It is reset to null on every call, and LoadCSVData turns it into Comments.
        /// </summary>
        private string TempComments;

        /// <summary>
        /// Used as a divisor when DataPoints, PointsPerMM and the synthetic X position ramp are
        /// computed.
        /// </summary>
        public int Velocity;   //mms
        public int Length;     //mm
        public int CaptureRate;// /s

        /// <summary>
        /// Index into the raw lists where the scratch begins. FindScratchStart only searches while
        /// this is 0 or less, so a value loaded from a header or a stream is kept.
        /// </summary>
        public int ScratchStart;
        /// <summary>
        /// CreateDataSets copies FilterScratchStart into this field right after FindScratchStart
        /// runs.
        /// </summary>
        public int DataOffset;      //used for storing the offset of the smoothed, and filtered, data

        /// <summary>
        /// A value of 0 tells CreateDataSets to compute it from Length, Velocity and CaptureRate.
        /// For example, 20 mm at 5 mm/s and 1000 samples/s gives 4000.
        /// </summary>
        public int DataPoints;      // exact # of data points in the scratch  = scratch length / velocity (/ by same time base) +- 1
        public int LeadInDataPoints; // exact # of data points in the lead in (if any) = lead in (similar time)
        /// <summary>
        /// Set in CreateDataSets to CaptureRate / Velocity. For example, 1000 / 5 gives 200 samples
        /// per mm.
        /// </summary>
        public double PointsPerMM;  // an easy number to smooth the graphs

        /// <summary>
        /// Records the last radius above zero passed to FilterData. It is only stored, serialized
        /// and copied here.
        /// </summary>
        private int SmoothRadius;
        /// <summary>
        /// FilterData sets this from ScratchStart as it is when FilterData runs, minus the radius.
        /// With no radius it is ScratchStart, clamped so that DataPoints samples still fit within
        /// XLoad.
        /// </summary>
        private int FilterScratchStart;

        public string TimeOfTest;
        /// <summary>
        /// Index meaning, from the save and load code: 0 is the X load tare, 1 the Z load tare, 2
        /// the X position tare and 3 the Z depth tare.
        /// </summary>
        public double[] Tare = new double[4];

        public double StartLoad;
        public double EndLoad;

        /// <summary>
        /// Version read from the text file's "Version:" line. LoadScratch3Data sets it to -1, and
        /// it is 3 when the header has no version line. A negative value switches FindScratchStart
        /// to its load-threshold search.
        /// </summary>
        public int FileVersion;
        public double MHC;
        public string Comments;
        /// <summary>
        /// Lead-in duration in milliseconds, matching the "Lead In (ms):" header. FindScratchStart
        /// turns it into LeadInDataPoints and LeadInMm.
        /// </summary>
        public double LeadIn;
        public double LeadInMm;
        /// <summary>
        /// Serialization format version. The deserializing constructor replaces it with the stored
        /// value, or with 1 when none is stored, and GetObjectData sets it to 9 before writing.
        /// </summary>
        public int Version = 7;
        /// <summary>
        /// When true, FindScratchStart fixes ScratchStart at 0 instead of searching.
        /// </summary>
        public bool IsKatoFile;

        /// <summary>
        /// Averages ZLoad over the window offset-radius to offset+radius. The start is clamped to 0
        /// and the end stops at the list's last index.
        /// </summary>
        public double CalculateMeanAt(int offset, int radius)
        {
            int start = 0;
            if ((offset - radius) >= 0)
            {
                start = offset - radius;
            }
            double total = 0;
            // A window running past either end of the list sums fewer samples than the full
            // window.
            for (int i = start; (i < (offset + radius + 1)) && (i < ZLoad.Count); ++i)
            {
                total += ZLoad[i];
            }
            // The divisor is always 2*radius+1, whatever the number of samples summed. For
            // example, offset 1 with radius 2 sums indices 0 to 3 and divides by 5.
            total = total / (radius * 2 + 1);
            return (total);
        }

        /// <summary>
        /// Converts millimetres from the scratch start into sample counts with PointsPerMM,
        /// truncating, then averages Z load there. For example, at 200 points/mm, offset 2.5 and
        /// radius 0.5 average samples ScratchStart+400 to ScratchStart+600.
        /// </summary>
        public double CalculateMeanAtScratchPosition(double mmoffset, double mmradius)
        {
            // Locates the scratch start first if it is not yet known. PointsPerMM must already
            // have been set by CreateDataSets, or the sample counts come out as 0.
            FindScratchStart();
            int offset = (int)(mmoffset * PointsPerMM);
            int radius = (int)(mmradius * PointsPerMM);
            return CalculateMeanAt(offset + ScratchStart, radius);
        }

        /// <summary>
        /// Starts every list empty so that the loaders can call Add on them directly. Tare and
        /// Version take their field initial values.
        /// </summary>
        public ScratchData()
        {
            this.Time = new List<double>();
            this.XLoad = new List<double>();
            this.ZLoad = new List<double>();
            this.XPos = new List<double>();
            this.ZPos = new List<double>();
            this.SCoF = new List<double>();
            this.Contrast = new List<double>();
            this.PContrast = new List<double>();

            this.sTime = new List<double>();
            this.sXLoad = new List<double>();
            this.sZLoad = new List<double>();
            this.sXPos = new List<double>();
            this.sZPos = new List<double>();
            this.sSCoF = new List<double>();
            this.sContrast = new List<double>();
            this.sPContrast = new List<double>();

            this.gTime = new PointPairList();
            this.gXLoad = new PointPairList();
            this.gZLoad = new PointPairList();
            this.gXPos = new PointPairList();
            this.gZPos = new PointPairList();
            this.gSCoF = new PointPairList();
            this.gContrast = new PointPairList();
            this.gPContrast = new PointPairList();

            LeadInDataPoints = 0;
            SmoothRadius = 0;
            DataPoints = 0;
            IsKatoFile = false;
        }

        public void Refresh()
        {
        }

        /// <summary>
        /// Builds a new object, copying the settings and giving it its own copies of the lists. The
        /// raw and smoothed lists are copied element by element through new
        /// List&lt;double&gt;(...).
        /// </summary>
        public ScratchData Copy()
        {
            ScratchData dataCopy = new ScratchData();
            dataCopy.LeadIn = LeadIn;
            dataCopy.FileVersion = this.FileVersion;
            dataCopy.CaptureRate = this.CaptureRate;
            dataCopy.DataPoints = this.DataPoints;
            dataCopy.FilterScratchStart = this.FilterScratchStart;
            // Tare is cloned so that the copy and the original do not share one array.
            dataCopy.Tare = (double[])this.Tare.Clone();
            dataCopy.IsKatoFile = this.IsKatoFile;
            dataCopy.TimeOfTest = this.TimeOfTest;
            dataCopy.MHC = this.MHC;
            dataCopy.Comments = this.Comments;

            // gTime is null for objects deserialized from version 1 data, and so are the other
            // point lists read alongside it, so they are only cloned when present.
            if (Version > 1 && gTime != null)
            {
                dataCopy.gTime = this.gTime.Clone();
                dataCopy.gXLoad = this.gXLoad.Clone();
                dataCopy.gXPos = this.gXPos.Clone();
                dataCopy.gZLoad = this.gZLoad.Clone();
                dataCopy.gZPos = this.gZPos.Clone();
                dataCopy.gContrast = this.gContrast.Clone();
                dataCopy.gPContrast = this.gPContrast.Clone();
                if (gSCoF != null)
                {
                    dataCopy.gSCoF = this.gSCoF.Clone();
                }
            }

            dataCopy.Length = this.Length;
            dataCopy.PointsPerMM = this.PointsPerMM;
            dataCopy.ScratchStart = this.ScratchStart;
            dataCopy.SmoothRadius = this.SmoothRadius;
            dataCopy.Velocity = this.Velocity;

            dataCopy.StartLoad = this.StartLoad;
            dataCopy.EndLoad = this.EndLoad;

            // Making new lists means that later FilterData or CreateDataSets calls on the copy
            // leave the original's lists unchanged.
            dataCopy.sTime = new List<double>(sTime);
            dataCopy.sXLoad = new List<double>(sXLoad);
            dataCopy.sZLoad = new List<double>(sZLoad);
            dataCopy.sXPos = new List<double>(sXPos);
            dataCopy.sZPos = new List<double>(sZPos);
            dataCopy.sContrast = new List<double>(sContrast);
            dataCopy.sPContrast = new List<double>(sPContrast);
            if (sSCoF != null)
            {
                dataCopy.sSCoF = new List<double>(sSCoF);
            }

            dataCopy.Time = new List<double>(Time);
            dataCopy.XLoad = new List<double>(XLoad);
            dataCopy.ZLoad = new List<double>(ZLoad);
            dataCopy.XPos = new List<double>(XPos);
            dataCopy.ZPos = new List<double>(ZPos);
            dataCopy.Contrast = new List<double>(Contrast);
            dataCopy.PContrast = new List<double>(PContrast);
            dataCopy.gContrast = this.gContrast.Clone();

            dataCopy.gPContrast = this.gPContrast.Clone();
            // Rebuilds the copy's plot series and smoothed lists from its copied raw data.
            // ScratchStart and DataPoints are already copied, so a positive ScratchStart is kept
            // rather than searched for again.
            if (SCoF != null)
            {
                dataCopy.SCoF = new List<double>(SCoF);
                dataCopy.CreateDataSets();
            }

            return dataCopy;
        }

        /// <summary>
        /// Counts a recording as loaded as soon as XLoad holds at least one sample.
        /// </summary>
        public bool DataLoaded()
        {
            if (XLoad.Count > 0) return true;
            return false;
        }

        /// <summary>
        /// Reads a stored object. Keys written by every version are read unconditionally, and later
        /// keys only when the stored Version is high enough: Tare above 1, SCoF above 3, test
        /// metadata above 4, LeadIn above 5, IsKatoFile above 6, Contrast above 7 and PContrast
        /// above 8.
        /// </summary>
        public ScratchData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                // Data written without a Version key makes GetValue throw, and such data is then
                // treated as version 1.
                Version = (int)info.GetValue("Version", typeof(int));
            }
            catch (Exception)
            {
                Version = 1;
            }

            Velocity = (int)info.GetValue("Velocity", typeof(int));
            Length = (int)info.GetValue("Length", typeof(int));
            CaptureRate = (int)info.GetValue("CaptureRate", typeof(int));
            ScratchStart = (int)info.GetValue("ScratchStart", typeof(int));
            DataPoints = (int)info.GetValue("DataPoints", typeof(int));
            PointsPerMM = (double)info.GetValue("PointsPerMM", typeof(double));
            SmoothRadius = (int)info.GetValue("SmoothRadius", typeof(int));
            FilterScratchStart = (int)info.GetValue("FilterScratchStart", typeof(int));

            // For version 1 data Tare keeps the zero-filled four-element array from its field
            // initializer.
            if (Version > 1)
            {
                Tare = (double[])info.GetValue("Tare", typeof(double[]));
            }

            // Older data gets empty ratio lists, which FixVersion2Data can fill in later from the
            // load data.
            if (Version > 3)
            {
                SCoF = (List<double>)info.GetValue("SCoF", typeof(List<double>));
                sSCoF = (List<double>)info.GetValue("sSCoF", typeof(List<double>));
                gSCoF = (PointPairList)info.GetValue("gSCoF", typeof(PointPairList));
            }
            else
            {
                SCoF = new List<double>();
                sSCoF = new List<double>();
                gSCoF = new PointPairList();
            }

            // FileVersion is also read again under the version 6 branch from the same key, so the
            // value does not change.
            if (Version > 4)
            {
                TimeOfTest = (string)info.GetValue("TimeOfTest", typeof(string));
                StartLoad = (double)info.GetValue("StartLoad", typeof(double));
                EndLoad = (double)info.GetValue("EndLoad", typeof(double));
                FileVersion = (int)info.GetValue("FileVersion", typeof(int));
                MHC = (double)info.GetValue("MHC", typeof(double));
                Comments = (string)info.GetValue("Comments", typeof(string));
            }

            if (Version > 5)
            {
                LeadIn = (double)info.GetValue("LeadIn", typeof(double));
                FileVersion = (int)info.GetValue("FileVersion", typeof(int));
            }

            if (Version > 6)
            {
                IsKatoFile = (bool)info.GetValue("IsKatoFile", typeof(bool));
            }

            // Missing Contrast and PContrast series become empty lists here and are padded to
            // XLoad's length further down.
            if (Version > 7)
            {
                Contrast = (List<double>)info.GetValue("Contrast", typeof(List<double>));
                gContrast = (PointPairList)info.GetValue("gContrast", typeof(PointPairList));
                sContrast = (List<double>)info.GetValue("sContrast", typeof(List<double>));
            }
            else
            {
                Contrast = new List<double>();
                gContrast = new PointPairList();
                sContrast = new List<double>();
            }

            if (Version > 8)
            {
                PContrast = (List<double>)info.GetValue("PContrast", typeof(List<double>));
                gPContrast = (PointPairList)info.GetValue("gPContrast", typeof(PointPairList));
                sPContrast = (List<double>)info.GetValue("sPContrast", typeof(List<double>));
            }
            else
            {
                PContrast = new List<double>();
                gPContrast = new PointPairList();
                sPContrast = new List<double>();
            }

            Time = (List<double>)info.GetValue("Time", typeof(List<double>));
            XLoad = (List<double>)info.GetValue("XLoad", typeof(List<double>));
            ZLoad = (List<double>)info.GetValue("ZLoad", typeof(List<double>));
            XPos = (List<double>)info.GetValue("XPos", typeof(List<double>));
            ZPos = (List<double>)info.GetValue("ZPos", typeof(List<double>));

            sTime = (List<double>)info.GetValue("sTime", typeof(List<double>));
            sXLoad = (List<double>)info.GetValue("sXLoad", typeof(List<double>));
            sZLoad = (List<double>)info.GetValue("sZLoad", typeof(List<double>));
            sXPos = (List<double>)info.GetValue("sXPos", typeof(List<double>));
            sZPos = (List<double>)info.GetValue("sZPos", typeof(List<double>));

            // For version 1 data these point lists are left null.
            if (Version > 1)
            {
                gTime = (PointPairList)info.GetValue("gTime", typeof(PointPairList));
                gXLoad = (PointPairList)info.GetValue("gXLoad", typeof(PointPairList));
                gZLoad = (PointPairList)info.GetValue("gZLoad", typeof(PointPairList));
                gXPos = (PointPairList)info.GetValue("gXPos", typeof(PointPairList));
                gZPos = (PointPairList)info.GetValue("gZPos", typeof(PointPairList));
            }

            // Pads an empty Contrast with one zero per XLoad sample, so code that indexes
            // Contrast[i] alongside XLoad[i] stays within range.
            if (this.Contrast.Count == 0)
            {
                for (int i = 0; i < this.XLoad.Count; i++)
                {
                    Contrast.Add(0);
                }
            }

            if (this.PContrast.Count == 0)
            {
                for (int i = 0; i < this.XLoad.Count; i++)
                {
                    PContrast.Add(0);
                }
            }
        }

        /// <summary>
        /// Writes every key unconditionally, so data written here passes every version check in the
        /// deserializing constructor when read back.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            // Changes this object's own Version field as well, and SaveCSVData later writes that
            // same value on its "Version:" line.
            Version = 9;
            info.AddValue("Version", Version);
            info.AddValue("Velocity", Velocity);
            info.AddValue("Length", Length);
            info.AddValue("CaptureRate", CaptureRate);
            info.AddValue("ScratchStart", ScratchStart);
            info.AddValue("DataPoints", DataPoints);
            info.AddValue("PointsPerMM", PointsPerMM);
            info.AddValue("SmoothRadius", SmoothRadius);
            info.AddValue("FilterScratchStart", FilterScratchStart);
            info.AddValue("Tare", Tare);
            info.AddValue("TimeOfTest", TimeOfTest);
            info.AddValue("StartLoad", StartLoad);
            info.AddValue("EndLoad", EndLoad);
            info.AddValue("FileVersion", FileVersion);
            info.AddValue("MHC", MHC);
            info.AddValue("Comments", Comments);
            info.AddValue("LeadIn", LeadIn);

            info.AddValue("Time", Time);
            info.AddValue("XLoad", XLoad);
            info.AddValue("ZLoad", ZLoad);
            info.AddValue("XPos", XPos);
            info.AddValue("ZPos", ZPos);
            info.AddValue("SCoF", SCoF);
            info.AddValue("Contrast", Contrast);
            info.AddValue("PContrast", PContrast);

            info.AddValue("sTime", sTime);
            info.AddValue("sXLoad", sXLoad);
            info.AddValue("sZLoad", sZLoad);
            info.AddValue("sXPos", sXPos);
            info.AddValue("sZPos", sZPos);
            info.AddValue("sSCoF", sSCoF);
            info.AddValue("sContrast", sContrast);
            info.AddValue("sPContrast", sPContrast);

            info.AddValue("gTime", gTime);
            info.AddValue("gXLoad", gXLoad);
            info.AddValue("gZLoad", gZLoad);
            info.AddValue("gXPos", gXPos);
            info.AddValue("gZPos", gZPos);
            info.AddValue("gSCoF", gSCoF);
            info.AddValue("gContrast", gContrast);
            info.AddValue("gPContrast", gPContrast);
            info.AddValue("IsKatoFile", IsKatoFile);
        }

        /// <summary>
        /// Reads lines forward until one begins with StartsWith, and returns true with that line in
        /// Line. Every skipped line goes into TempComments. Because it never rewinds, callers must
        /// search for header labels in the same order the file holds them.
        /// </summary>
        public bool FindLineStartingWith(ref StreamReader sr, string StartsWith, out string Line)
        {
            TempComments = null;
            bool keepLooking = true;
            Line = "";
            do
            {
                if (sr.Peek() >= 0)
                {
                    Line = sr.ReadLine();
                    // The match is an ordinal, case-sensitive comparison of the first
                    // StartsWith.Length characters. Lines shorter than the prefix cannot match and
                    // are recorded as skipped.
                    if (Line.Length >= StartsWith.Length)
                    {
                        string LineC = Line.Substring(0, StartsWith.Length);
                        if (StartsWith == LineC)
                        {
                            keepLooking = false;
                        }
                        else
                        {
                            TempComments += Line + "\n";
                        }
                    }
                    else
                    {
                        TempComments += Line + "\n";
                    }
                }
                else
                {
                    // At the end of the stream it returns false. Line then holds the last line
                    // read, or "" if none was read.
                    return (false);
                }
            } while (keepLooking);
            return (true);
        }

        /// <summary>
        /// Chooses a parser by file extension and shows the wait cursor while it runs. Any other
        /// extension returns false without reading the file.
        /// </summary>
        public bool LoadData(string filename)
        {
            bool success = false;
            Cursor.Current = Cursors.WaitCursor;
            // Path.GetExtension keeps the letter case, so ".CSV" matches none of these tests.
            if (".csv" == Path.GetExtension(filename) || ".txt" == Path.GetExtension(filename) || ".sdf" == Path.GetExtension(filename))
            {
                success = LoadCSVData(filename);
            }
            else if (".xls" == Path.GetExtension(filename))
            {
                success = LoadXLSData(filename);
            }
            Cursor.Current = Cursors.Default;
            return success;
        }

        public bool LoadXLSData(string filename)
        {
            return (false);
        }
        /// <summary>
        /// Writes the header labels and comma-separated rows that LoadScratch3Data looks for. Its
        /// "Version: -1" line makes LoadCSVData send the file back to LoadScratch3Data when it is
        /// reopened.
        /// </summary>
        public bool SaveScratch3Version(string filename)
        {
            TextWriter tw = new StreamWriter(filename);
            tw.WriteLine("Time of Test: " + TimeOfTest);
            int version = -1;
            tw.WriteLine("Version: " + version.ToString());
            tw.WriteLine("Scratch Length: " + Length.ToString());
            tw.WriteLine("Starting Load: " + StartLoad.ToString());
            tw.WriteLine("Ending Load: " + EndLoad.ToString());
            tw.WriteLine("Scratch Velocity: " + Velocity.ToString());
            // Each label here is one that LoadScratch3Data searches for, and they appear in the
            // order it reads them. The other header lines are skipped by FindLineStartingWith.
            tw.WriteLine("ZLoad Tare Value: " + Tare[1]);
            tw.WriteLine("MHC: " + MHC.ToString());
            tw.WriteLine("Scratch Start: " + ScratchStart.ToString());
            tw.WriteLine("Data Capture Rate (samples/s): " + CaptureRate.ToString());
            tw.WriteLine("X Load Tare Value: " + Tare[0]);
            tw.WriteLine("Z Depth Tare Value: " + Tare[3]);
            tw.WriteLine("X Position Tare Value: " + Tare[2]);
            tw.WriteLine("Comments:" + Comments);
            tw.WriteLine("Time (s) - X Load (N) - Z Load (N) - X Pos. (mm) - Z Pos. (um)");
            // Only whole tens of samples are written. The division is already an integer division,
            // so 1234 samples give 123 and 1230 rows.
            int numsamples = (int)(Math.Floor((decimal)(XLoad.Count / 10)));
            int line = 0;
            FindScratchStart();
            // Overwrites XPos in place with a linear ramp over the expected scratch duration N =
            // Length/Velocity*CaptureRate. For example, with 10 mm at 5 mm/s and 1000/s, N is 2000
            // and sample ScratchStart+1000 gets 5 mm. XPos must hold at least ScratchStart+N
            // entries.
            for (int i = ScratchStart; i < ScratchStart + (Length / (double)Velocity) * CaptureRate; ++i)
            {
                XPos[i] = Length * ((i - ScratchStart) * (1 / ((Length / (double)Velocity) * CaptureRate)));
            }
            for (int i = 0; i < numsamples * 10; ++i)
            {
                double time = line / (double)CaptureRate;
                // Time is rebuilt from the row index, and X load is negated while Z load has
                // Tare[1] added back. LoadScratch3Data reverses both when it reads the file, so
                // the values come back as stored.
                tw.WriteLine(String.Format("{0:0.000000}", time) + "," + String.Format("{0:0.000000}", -XLoad[i]) + "," + String.Format("{0:0.000000}", ZLoad[i] + Tare[1]) + "," + String.Format("{0:0.000000}", XPos[i]) + "," + String.Format("{0:0.000000}", ZPos[i]));
                line++;
            }
            tw.Close();
            return true;
        }
        /// <summary>
        /// Writes the header that the version-number branch of LoadCSVData reads, in the same label
        /// order. It then writes one comma-separated row per sample, with time, the four loads and
        /// positions, and contrast.
        /// </summary>
        public bool SaveCSVData(string filename)
        {
            bool posfound = false;
            for (int i = 0; i < XPos.Count; ++i)
            {
                if (XPos[i] != 0) posfound = true;
            }
            // If no sample has a nonzero X position, or Version is negative, it writes the same
            // linear X position ramp into XPos as SaveScratch3Version does before saving.
            if (Version < 0 || posfound == false)
            {
                FindScratchStart();
                for (int i = ScratchStart; i < ScratchStart + (Length / (double)Velocity) * CaptureRate; ++i)
                {
                    XPos[i] = Length * ((i - ScratchStart) * (1 / ((Length / (double)Velocity) * CaptureRate)));
                }
            }
            TextWriter tw = new StreamWriter(filename);
            tw.WriteLine("Time of Test: " + TimeOfTest);
            tw.WriteLine("Version: " + Version.ToString());
            // The comment text plus a blank line sits between the Version line and "Start Load:".
            // LoadCSVData gathers those skipped lines back into Comments and trims them.
            tw.WriteLine(Comments + "\r\n");
            tw.WriteLine("Start Load: " + StartLoad.ToString());
            tw.WriteLine("End Load: " + EndLoad.ToString());
            tw.WriteLine("MHC: " + MHC.ToString());
            tw.WriteLine("Scratch Start: " + ScratchStart.ToString());
            tw.WriteLine("Scratch Rate (mm/s): " + Velocity.ToString());
            tw.WriteLine("Scratch Length (mm): " + Length.ToString());
            // LoadCSVData only reads this line when the written version is above 5.
            tw.WriteLine("Lead In (ms): " + LeadIn.ToString());
            tw.WriteLine("Data Capture Rate (samples/s): " + CaptureRate.ToString());
            tw.WriteLine("X Load Tare Value: " + Tare[0]);
            tw.WriteLine("Z Load Tare Value: " + Tare[1]);
            tw.WriteLine("Z Depth Tare Value: " + Tare[3]);
            tw.WriteLine("X Position Tare Value: " + Tare[2]);
            tw.WriteLine("\r\nTime (s) - X Load (N) - Z Load (N) - X Pos. (mm) - Z Pos. (um)");
            // As in SaveScratch3Version, the row count is rounded down to a multiple of 10.
            int numsamples = (int)(Math.Floor((decimal)(XLoad.Count / 10)));
            int line = 0;
            for (int i = 0; i < numsamples * 10; ++i)
            {
                // Time comes from the row index rather than from the Time list. For example, row
                // 250 at 1000 samples/s is 0.25 s.
                double time = line * 1 / (double)CaptureRate;
                // With any Contrast values present, Contrast[i] is written for each row, so
                // Contrast must be at least as long as the rows written. Otherwise the sixth
                // column is 0.
                if (Contrast.Count > 0)
                {
                    tw.WriteLine(String.Format("{0:0.000000}", time) + "," + String.Format("{0:0.000000}", XLoad[i]) + "," 
                        + String.Format("{0:0.000000}", ZLoad[i]) + "," + String.Format("{0:0.000000}", XPos[i]) + "," 
                        + String.Format("{0:0.000000}", ZPos[i]) + "," + String.Format("{0:0.000000}", Contrast[i]));
                }
                else
                {
                    tw.WriteLine(String.Format("{0:0.000000}", time) + "," + String.Format("{0:0.000000}", XLoad[i]) + "," 
                        + String.Format("{0:0.000000}", ZLoad[i]) + "," + String.Format("{0:0.000000}", XPos[i]) + "," 
                        + String.Format("{0:0.000000}", ZPos[i]) + "," + String.Format("{0:0.000000}", 0.0));
                }
                line++;
            }
            tw.Close();
            return true;
        }

        /// <summary>
        /// Parses the older header layout from the stream's current position. It reads length,
        /// loads, velocity and the Z tare, then reads data rows until the end of the stream, and
        /// finally builds the plot series.
        /// </summary>
        public bool LoadScratch3Data(StreamReader sr)
        {
            // A negative FileVersion makes FindScratchStart locate the start from an X load
            // threshold, since these files carry no positions.
            FileVersion = -1;
            string line;
            if (FindLineStartingWith(ref sr, "Scratch Length:", out line) == false)
            {
                return false;
            }
            // Each substring offset is the label's length. The remainder is trimmed of spaces and
            // commas, so a line like "Scratch Length: 10,,," still parses.
            Length = Math.Abs(Convert.ToInt32(line.Substring(16, line.Length - 16).Trim().Trim(new char[] { ',' })));

            if (FindLineStartingWith(ref sr, "Starting Load:", out line) == false)
            {
                return false;
            }
            StartLoad = Convert.ToDouble(line.Substring(14, line.Length - 14).Trim().Trim(new char[] { ',' }));

            if (FindLineStartingWith(ref sr, "Ending Load:", out line) == false)
            {
                return false;
            }
            EndLoad = Convert.ToDouble(line.Substring(12, line.Length - 12).Trim().Trim(new char[] { ',' }));

            if (FindLineStartingWith(ref sr, "Scratch Velocity:", out line) == false)
            {
                return false;
            }
            Velocity = Convert.ToInt32(line.Substring(17, line.Length - 17).Trim().Trim(new char[] { ',' }));

            if (FindLineStartingWith(ref sr, "ZLoad Tare Value:", out line) == false)
            {
                return false;
            }
            // Only the Z load tare is read from this layout, and the other tare entries are
            // zeroed.
            Tare[0] = 0;
            Tare[1] = Convert.ToDouble(line.Substring(18, line.Length - 18).Trim().Trim(new char[] { ',' }));
            Tare[2] = 0;
            Tare[3] = 0;

            // This layout has no capture-rate line, so a rate of 1000 samples/s is used.
            // SaveScratch3Version times its rows with CaptureRate, so files saved at that rate
            // load with matching timing.
            CaptureRate = 1000;
            MHC = 185;  // not always correct but nothing I can do

            if (FindLineStartingWith(ref sr, "Comments:", out line) == false)
            {
                return false;
            }
            // Skips the column-title line that follows the comments line.
            sr.ReadLine();
            char[] sep = new char[] { '\t', ',' };
            while (sr.Peek() >= 0)
            {
                line = sr.ReadLine();
                // Fields may be separated by tabs or commas. Rows with fewer than three fields are
                // skipped, and positions are filled with zeros.
                string[] words = line.Split(sep);
                if (words.Length >= 3)
                {
                    Time.Add(Convert.ToDouble(words[0]));
                    // The X load sign is reversed here, mirroring the negation in
                    // SaveScratch3Version.
                    XLoad.Add(-1.0 * Convert.ToDouble(words[1]));
                    ZLoad.Add(Convert.ToDouble(words[2]));
                    XPos.Add(0);
                    ZPos.Add(0);
                }
            }
            // Subtracts the Z tare from every sample after reading, undoing the tare that
            // SaveScratch3Version adds.
            for (int i = 0; i < XLoad.Count; ++i)
            {
                ZLoad[i] -= Tare[1];
            }
            CreateDataSets();
            return true;
        }

        /// <summary>
        /// Returns false when the file is missing or cannot be opened. A first line starting with
        /// "Sample ID:" sends the stream to LoadScratch3Data. Otherwise the file is reopened and
        /// parsed as a labelled header followed by rows of five or six fields.
        /// </summary>
        public bool LoadCSVData(string filename)
        {
            string line;

            if (File.Exists(filename))
            {
                FileStream fs;
                StreamReader sr;

                try
                {
                    fs = File.OpenRead(filename);
                    sr = new StreamReader(fs);
                }
                catch
                {
                    MessageBox.Show("File could not be opened.");
                    return (false);
                }

                try
                {
                    try
                    {
                        // A first line shorter than 10 characters makes Substring throw, and the
                        // exception lands in the catch block below.
                        line = sr.ReadLine();
                        if (line.Substring(0, 10) == "Sample ID:")
                        {
                            return LoadScratch3Data(sr);
                        }
                        // The first line has already been consumed, so the file is reopened to
                        // search for "Time of Test:" from the top.
                        sr.Close();
                        fs.Close();

                        try
                        {
                            fs = File.OpenRead(filename);
                            sr = new StreamReader(fs);
                        }
                        catch
                        {
                            MessageBox.Show("File could not be opened.");
                            return (false);
                        }

                        if (!FindLineStartingWith(ref sr, "Time of Test:", out line))
                        {
                            return (false);
                        }
                        TimeOfTest = line.Substring(13, line.Length - 13).Trim().Trim(new char[] { ',' });
                        line = sr.ReadLine();
                        // The line right after "Time of Test:" must begin with "Version:" and be
                        // longer than 9 characters, or the file is handled as having no version
                        // line.
                        if (line.Length > 9 && "Version:" == line.Substring(0, 8).Trim().Trim(new char[] { ',' }))
                        {
                            FileVersion = Convert.ToInt32(line.Substring(8, line.Length - 8).Trim().Trim(new char[] { ',' }));   // get version number

                            // SaveScratch3Version writes -1 here, so those files go back to the
                            // older-layout parser.
                            if (FileVersion < 0)
                            {
                                return LoadScratch3Data(sr);
                            }

                            if (!FindLineStartingWith(ref sr, "Start Load:", out line))
                            {
                                return (false);
                            }
                            // Lines between the Version line and "Start Load:" become the
                            // comments.
                            if (TempComments != null)
                            {
                                Comments = TempComments.Trim();
                            }
                            StartLoad = Convert.ToDouble(line.Substring(11, line.Length - 11).Trim().Trim(new char[] { ',' }));

                            if (!FindLineStartingWith(ref sr, "End Load:", out line))
                            {
                                return (false);
                            }
                            EndLoad = Convert.ToDouble(line.Substring(9, line.Length - 9).Trim().Trim(new char[] { ',' }));

                            if (!FindLineStartingWith(ref sr, "MHC:", out line))
                            {
                                return (false);
                            }
                            MHC = Convert.ToDouble(line.Substring(4, line.Length - 4).Trim().Trim(new char[] { ',' }));

                            if (!FindLineStartingWith(ref sr, "Scratch Start:", out line))
                            {
                                return (false);
                            }
                            // A positive value stored here is kept by FindScratchStart instead of
                            // being recomputed.
                            ScratchStart = Convert.ToInt32(line.Substring(14, line.Length - 14).Trim().Trim(new char[] { ',' }));

                        }
                        else
                        {
                            // Without a version line the loads and MHC are zeroed, and the header
                            // continues at "Scratch Rate (mm/s):".
                            FileVersion = 3;
                            StartLoad = 0;
                            EndLoad = 0;
                            MHC = 0;
                        }

                        if (!FindLineStartingWith(ref sr, "Scratch Rate (mm/s):", out line))
                        {
                            return (false);
                        }
                        // For versions below 4 the comments are the lines skipped just before
                        // "Scratch Rate (mm/s):". For versions 0 to 3 this replaces what was
                        // captured before "Start Load:".
                        if (4 > FileVersion)
                        {
                            if (TempComments != null)
                            {
                                Comments = TempComments.Trim();
                            }
                        }
                        Velocity = Convert.ToInt32(line.Substring(20, line.Length - 20).Trim().Trim(new char[] { ',' }));

                        if (!FindLineStartingWith(ref sr, "Scratch Length (mm):", out line))
                        {
                            return (false);
                        }
                        Length = Convert.ToInt32(line.Substring(20, line.Length - 20).Trim().Trim(new char[] { ',' }));

                        // Only headers with a version above 5 have the lead-in line. For others
                        // LeadIn keeps its existing value.
                        if (FileVersion > 5)
                        {
                            if (!FindLineStartingWith(ref sr, "Lead In (ms):", out line))
                            {
                                return (false);
                            }
                            LeadIn = Convert.ToInt32(line.Substring(13, line.Length - 13).Trim().Trim(new char[] { ',' }));
                        }

                        if (!FindLineStartingWith(ref sr, "Data Capture Rate (samples/s):", out line))
                        {
                            return (false);
                        }
                        // The offset is the 30-character label plus one, which also skips the
                        // space after the colon. The tare offsets below follow the same rule.
                        CaptureRate = Convert.ToInt32(line.Substring(31, line.Length - 31).Trim().Trim(new char[] { ',' }));

                        if (!FindLineStartingWith(ref sr, "X Load Tare Value:", out line))
                        {
                            return (false);
                        }
                        Tare[0] = Convert.ToDouble(line.Substring(19, line.Length - 19).Trim().Trim(new char[] { ',' }));

                        if (!FindLineStartingWith(ref sr, "Z Load Tare Value:", out line))
                        {
                            return (false);
                        }
                        Tare[1] = Convert.ToDouble(line.Substring(19, line.Length - 19).Trim().Trim(new char[] { ',' }));

                        if (!FindLineStartingWith(ref sr, "Z Depth Tare Value:", out line))
                        {
                            return (false);
                        }
                        Tare[3] = Convert.ToDouble(line.Substring(20, line.Length - 20).Trim().Trim(new char[] { ',' }));
                        if (!FindLineStartingWith(ref sr, "X Position Tare Value:", out line))
                        {
                            return (false);
                        }
                        Tare[2] = Convert.ToDouble(line.Substring(23, line.Length - 23).Trim().Trim(new char[] { ',' }));

                        // Data rows start after this exact column-title line. Without it the
                        // method returns false before any samples are added.
                        if (!FindLineStartingWith(ref sr, "Time (s) - X Load (N) - Z Load (N) - X Pos. (mm) - Z Pos. (um)", out line))
                        {
                            return (false);
                        }
                        char[] sep = new char[] { '\t', ',' };
                        while (sr.Peek() >= 0)
                        {
                            string line2 = sr.ReadLine();
                            string[] words = line2.Split(sep);
                            // Rows with fewer than five fields are ignored. A missing sixth field
                            // gives a contrast of 0, which keeps Contrast the same length as
                            // XLoad.
                            if (words.Length >= 5)
                            {
                                Time.Add(Convert.ToDouble(words[0]));
                                XLoad.Add(Convert.ToDouble(words[1]));
                                ZLoad.Add(Convert.ToDouble(words[2]));
                                XPos.Add(Convert.ToDouble(words[3]));
                                ZPos.Add(Convert.ToDouble(words[4]));
                                if (words.Length >= 6)
                                {
                                    Contrast.Add(Convert.ToDouble(words[5]));
                                }
                                else
                                {
                                    Contrast.Add(0.0);
                                }
                            }
                        }
                        // The plot series are built only after every row has been read, since
                        // CreateDataSets compares DataPoints with XLoad.Count.
                        CreateDataSets();
                    }
                    catch (Exception e)
                    {
                        // Any parse error is shown in a message box, and the method still returns
                        // true, keeping whatever settings and samples were set before the error.
                        MessageBox.Show(e.ToString());
                    }
                    return (true);
                }
                catch
                {
                    return (false);
                }
                finally
                {
                    // Closes whichever reader is current, including the reopened one and the one
                    // passed to LoadScratch3Data.
                    sr.Close();
                }
            }
            // A filename that does not exist returns false without a message.
            return (false);
        }

        /// <summary>
        /// Sets ScratchStart once and leaves any positive value untouched. It uses a fixed 0 for
        /// these files, a load-threshold search for negative FileVersion, and otherwise the
        /// smoothed X position. It must run after FilterData, because the position search reads
        /// sXPos.
        /// </summary>
        public void FindScratchStart()
        {
            if (ScratchStart > 0) return;
            if (IsKatoFile)
            {
                ScratchStart = 0;
            }
            else if (FileVersion < 0)
            {
                // The first 75 samples set a noise level: their largest absolute X load, doubled.
                // For example, a maximum of 0.05 gives a threshold of 0.1. XLoad needs at least 75
                // samples.
                double XLoadRef = 0;
                for (int i = 0; i < 75; ++i)
                {
                    XLoadRef = Math.Max(Math.Abs(XLoad[i]), XLoadRef);
                }
                XLoadRef *= 2;
                int count = 0;
                // Scans samples 75 to 499. The third sample above the threshold, consecutive or
                // not, becomes the start. If fewer than three exceed it, ScratchStart stays as it
                // was.
                for (int i = 75; i < 500; ++i)
                {
                    if (Math.Abs(XLoad[i]) > XLoadRef) count++;
                    if (count > 2)
                    {
                        ScratchStart = i;
                        return;
                    }
                }
            }
            else
            {
                int s;
                // Finds the first smoothed sample whose absolute X position reaches a quarter of
                // the length, truncated to whole millimetres.
                double compval = (int)(Length / (double)4);
                s = 0;
                for (int i = 0; i < sXPos.Count; ++i)
                {
                    if (Math.Abs(sXPos[i]) >= compval)
                    {
                        s = i;
                        break;
                    }
                }
                // If a full scratch of DataPoints samples would not fit after that index, the
                // start falls back to 0.
                if (s + DataPoints > sXPos.Count)
                {
                    ScratchStart = 0;
                }
                else
                {
                    // Steps back a quarter of the scratch's samples from the quarter-length point.
                    // For example, with 20 mm, DataPoints 4000 and the 5 mm crossing at 3000, the
                    // start is 2000.
                    ScratchStart = s - (DataPoints / 4);
                    if (LeadIn > 0.0)
                    {
                        // Converts the millisecond lead-in into samples and whole millimetres. For
                        // example, 200 ms at 1000/s and 5 mm/s gives 200 points and 1 mm. The 200
                        // points are added to the start.
                        LeadInDataPoints = (int)((LeadIn / 1000) * CaptureRate);
                        LeadInMm = (int)((LeadIn / 1000) * Velocity);
                        ScratchStart += LeadInDataPoints;   // compensate smoothed data index
                    }
                }
            }
        }

        /// <summary>
        /// With a radius above zero it replaces the smoothed lists with a weighted moving average
        /// of the raw data. Otherwise it copies the raw lists. It returns 10% of DataPoints, which
        /// CreateDataSets uses as its left margin.
        /// </summary>
        public int FilterData(string filter, int radius)
        {
            // create smoothed data
            int datalen = 0;
            double sum1 = 0, sum2 = 0, sum3 = 0, sum4 = 0, sum5 = 0, sum6 = 0, weightsum;
            if (radius > 0)
            {
                SmoothRadius = radius;
                // Uses ScratchStart as it stands when FilterData runs. In CreateDataSets that is
                // before FindScratchStart has run.
                FilterScratchStart = ScratchStart - radius;
                this.sXLoad = new List<double>();

                // The weights are squares of radius-|j|+1, and weightsum is their total:
                // 2*r(r+1)(2r+1)/6 + (r+1)^2. For example, r=2 gives weights 1, 4, 9, 4, 1 and a
                // sum of 19, so each average's weights add up to 1.
                weightsum = (double)radius;
                weightsum = weightsum * (weightsum + 1) * (2 * weightsum + 1) / 6;
                weightsum = weightsum * 2 + (radius + 1) * (radius + 1);

                this.sXLoad.Clear();
                this.sZLoad.Clear();
                this.sXPos.Clear();
                this.sZPos.Clear();
                this.sSCoF.Clear();
                this.sContrast.Clear();
                this.sPContrast.Clear();
                // Pads the first radius entries with zeros so that smoothed index i lines up with
                // raw index i.
                for (int j = 0; j < radius; ++j)
                {
                    sum1 = 0.0;
                    sum2 = 0.0;
                    sum3 = 0.0;
                    sum4 = 0.0;
                    this.sXLoad.Add(sum1);
                    this.sZLoad.Add(sum2);
                    this.sXPos.Add(sum3);
                    this.sZPos.Add(sum4);
                    this.sSCoF.Add(0);
                    this.sContrast.Add(0.0);
                    this.sPContrast.Add(0.0);
                }

                // Each output averages the 2*radius+1 raw samples centred on i. XLoad.Count -
                // 2*radius values are produced, or none when the list is shorter than that.
                for (int i = radius; i < XLoad.Count - radius; ++i)
                {
                    sum1 = 0.0;
                    sum2 = 0.0;
                    sum3 = 0.0;
                    sum4 = 0.0;
                    sum5 = 0.0;
                    sum6 = 0.0;

                    for (int j = -radius; j < radius + 1; ++j)
                    {
                        // The weight is largest at the centre (radius+1) and falls to 1 at the
                        // window's edges.
                        double weight = radius - Math.Abs(j) + 1;
                        sum1 += (XLoad[i + j] * weight * weight / weightsum);
                        sum2 += (ZLoad[i + j] * weight * weight / weightsum);
                        sum3 += (XPos[i + j] * weight * weight / weightsum);
                        sum4 += (ZPos[i + j] * weight * weight / weightsum);
                        // Contrast series are smoothed only when they cover every XLoad sample.
                        // Otherwise the smoothed contrast stays 0.
                        if (Contrast.Count >= XLoad.Count)
                            sum5 += (Contrast[i + j] * weight * weight / weightsum);
                        if (PContrast.Count >= XLoad.Count)
                            sum6 += (PContrast[i + j] * weight * weight / weightsum);
                    }
                    this.sXLoad.Add(sum1);
                    this.sZLoad.Add(sum2);
                    this.sXPos.Add(sum3);
                    this.sZPos.Add(sum4);
                    // This is the ratio of the smoothed loads, not a smoothing of per-sample
                    // ratios. A smoothed Z load of 0 gives an infinite or NaN value.
                    this.sSCoF.Add(sum1 / sum2);
                    this.sContrast.Add(sum5);
                    this.sPContrast.Add(sum6);
                }
                // Trailing zeros bring the smoothed lists back to XLoad's length.
                for (int j = 0; j < radius; ++j)
                {
                    sum1 = 0.0;
                    sum2 = 0.0;
                    sum3 = 0.0;
                    sum4 = 0.0;
                    this.sXLoad.Add(sum1);
                    this.sZLoad.Add(sum2);
                    this.sXPos.Add(sum3);
                    this.sZPos.Add(sum4);
                    this.sSCoF.Add(0);
                    this.sContrast.Add(0);
                    this.sPContrast.Add(0);
                }

            }
            else
            {
                // The start is clamped so that DataPoints samples fit. The smoothed contrast lists
                // stay empty in this case.
                FilterScratchStart = ScratchStart;
                if (FilterScratchStart + DataPoints > XLoad.Count)
                {
                    FilterScratchStart = XLoad.Count - DataPoints;
                }

                this.sXLoad = new List<double>(XLoad);
                this.sZLoad = new List<double>(ZLoad);
                this.sXPos = new List<double>(XPos);
                this.sZPos = new List<double>(ZPos);
                this.sSCoF = new List<double>();
                this.sContrast = new List<double>();
                this.sPContrast = new List<double>();
                for (int i = 0; i < XLoad.Count; ++i)
                {
                    // Per-sample ratio. Where ZLoad is 0 the double division gives Infinity or
                    // NaN.
                    this.sSCoF.Add(XLoad[i] / ZLoad[i]);
                }
            }
            // The result ignores the radius. For example, DataPoints 4000 returns 400.
            datalen = (int)(DataPoints * 0.10);
            return datalen;
        }

        /// <summary>
        /// Rebuilds the smoothed and plotted ratio from the gXLoad and gZLoad series, keeping their
        /// X values. It needs gXLoad to be non-null and gZLoad to be at least as long as gXLoad.
        /// </summary>
        public void FixVersion2Data()
        {
            sSCoF.Clear();
            gSCoF.Clear();
            for (int i = 0; i < gXLoad.Count; ++i)
            {
                sSCoF.Add(gXLoad[i].Y / gZLoad[i].Y);
                gSCoF.Add(new PointPair(gXLoad[i].X, sSCoF[i]));
            }
            for (int i = 0; i < XLoad.Count; ++i)
            {
                // SCoF is not cleared first, so these ratios are added after any it already holds.
                SCoF.Add(XLoad[i] / ZLoad[i]);
            }
        }

        /// <summary>
        /// Builds the plot series. When there are fewer samples than one scratch, every raw sample
        /// is plotted from 0 mm. Otherwise the data is smoothed, the start is found, and a window
        /// from 10% of DataPoints before the start to 1.2 × DataPoints is plotted.
        /// </summary>
        public void CreateDataSets()
        {
            if (DataPoints == 0)
            {
                DataPoints = (int)Math.Ceiling((Double)Length / Velocity * CaptureRate); // one data point at 0 and length
            }
            // Velocity and CaptureRate must be set before this runs, because both feed the
            // millimetre scale used for every plotted X value.
            PointsPerMM = (double)CaptureRate / (double)Velocity;

            // filter the data
            int smoothing = Math.Min(50, DataPoints / 20);

            // The recording is shorter than one full scratch, so no filtering or start search is
            // done.
            if (DataPoints > XLoad.Count)
            {
                gXLoad.Clear();
                gZLoad.Clear();
                gXPos.Clear();
                gZPos.Clear();
                gSCoF.Clear();
                gContrast.Clear();
                gPContrast.Clear();
                for (int i = 0; i < XLoad.Count; ++i)
                {
                    // X is the sample index converted to millimetres. For example, sample 400 at
                    // 200 points/mm plots at 2 mm.
                    double pos = (double)(i / PointsPerMM);
                    if (XLoad.Count > i) gXLoad.Add(pos, (double)XLoad[i]);
                    if (ZLoad.Count > i) gZLoad.Add(pos, (double)ZLoad[i]);
                    if (XPos.Count > i) gXPos.Add(pos, (double)XPos[i]);
                    if (ZPos.Count > i) gZPos.Add(pos, (double)ZPos[i]);
                    if ((XLoad.Count > i) && (ZLoad.Count > i)) gSCoF.Add(pos, (double)XLoad[i] / ZLoad[i]);
                    if (Contrast.Count > i) gContrast.Add(pos, (double)Contrast[i]);
                    if (PContrast.Count > i) gPContrast.Add(pos, (double)PContrast[i]);
                }
            }
            else
            {
                // FilterData has to run before FindScratchStart, because the position search reads
                // the smoothed X positions it produces.
                int foffset = FilterData("Mean", smoothing);    //foffset is the number of points subtracted to deal left  edge

                FindScratchStart();
                DataOffset = FilterScratchStart;

                int start = 0;
                int end = (int)(DataPoints * 1.2);
                // When the start is closer to index 0 than foffset, the window begins late so the
                // raw index starts at 0. For example, ScratchStart 100 with foffset 400 gives
                // start 300 and a first X of -0.5 mm at 200 points/mm.
                if (0 > (ScratchStart - foffset))
                {
                    start = -(ScratchStart - foffset);
                }

                gXLoad.Clear();
                gZLoad.Clear();
                gXPos.Clear();
                gZPos.Clear();
                gSCoF.Clear();
                gContrast.Clear();
                gPContrast.Clear();
                // For example, with DataPoints 4000, foffset 400, ScratchStart 2000 and 200
                // points/mm, raw samples 1600 to 6399 are plotted from -2 mm to 22 mm.
                for (int i = start; i < DataPoints * 1.2; ++i)
                {
                    int offi = ScratchStart + i - foffset;
                    if (0 <= offi && XLoad.Count > offi)
                    {
                        // The millimetre position is relative to the scratch start, so lead-in
                        // samples get negative X values.
                        double pos = (double)((i - foffset) / PointsPerMM);
                        if (XLoad.Count > offi) gXLoad.Add(pos, (double)XLoad[offi]);
                        if (ZLoad.Count > offi) gZLoad.Add(pos, (double)ZLoad[offi]);
                        if (XPos.Count > offi) gXPos.Add(pos, (double)XPos[offi]);
                        if (ZPos.Count > offi) gZPos.Add(pos, (double)ZPos[offi]);
                        if ((XLoad.Count > offi) && (ZLoad.Count > offi)) gSCoF.Add(pos, (double)XLoad[offi] / ZLoad[offi]);
                        if (Contrast.Count > offi) gContrast.Add(pos, (double)Contrast[offi]);
                        if (PContrast.Count > offi) gPContrast.Add(pos, (double)PContrast[offi]);
                    }
                    else
                    {
                        // Stops at the first index past the end of the raw data. Shorter
                        // recordings give a shorter window.
                        break;
                    }
                }
            }
        }
    }
}
