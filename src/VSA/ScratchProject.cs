/*
 * Holds a whole project: the source image and its path, default scratch settings, the list of
 * scratches, gamma and saved image statistics, three region rectangles, a colour profile, two
 * scale points and a string settings dictionary. Scratches are keyed by scratchName: addScratch
 * refuses a duplicate name or instance, findScratch and removeScratch act on the first name match,
 * and updateScratch overwrites by an old name or adds a copy. Saving writes every field except
 * Scale under string keys as version 5, and the reading constructor takes later fields only when
 * the stored Version carries them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

namespace VSA
{
	#region Project

    [Serializable()]
    public class ScratchProject : ISerializable
    {
        /// <summary>
        /// Set to 5 by every save; the reading constructor replaces it with the stored number, or 1
        /// when absent.
        /// </summary>
        private int Version = 5;

        //IndividualScratch representation
        public string srcImageLocation;
        public Bitmap srcImage;

        public ScratchInfo scratchDefaults;
        public List<Scratch> scratches; //List of individual scratches
        public double Gamma = 2.2;

        //Image analysis saved calculations.
        public double MeanStart = 0;
        public double MeanNormalLoad = 0;
        public double StartStandardDeviation = 0;
        public double NormalLoadStandardDeviation = 0;

        //Scratch Region Analysis
        public Rectangle Red;
        public Rectangle Green;
        public Rectangle Blue;

        public ColorProfile ColorProf;

        //Scale
        public KeyValuePair<Point, Point> Scale = new KeyValuePair<Point, Point>();

        //User settings for passing between projects
        public Dictionary<String, String> ProjectSettings = new Dictionary<string, string>();

        /// <summary>
        /// Starts with no source image, an empty list and a fresh colour profile; only five members
        /// of scratchDefaults are set, the rest keep their default values.
        /// </summary>
        public ScratchProject( string projectFile )
        {
            updateSrcImage( null );
            scratches = new List<Scratch>();
            scratchDefaults.continuityRadii = 3;
            scratchDefaults.continuityWeight = 0.9;
            scratchDefaults.contrast = 0.03;
            scratchDefaults.skipRadii = 3;
            scratchDefaults.skipWeight = 0.8;

            //ColorProfile
            ColorProf = new ColorProfile();

            }
        /// <summary>
        /// Updates the sctrach image. Passes in a null value to clear the scratch image in the scratch project.
        /// </summary>
        /// <param name="srcImageFileName"></param>
        public void updateSrcImage(string srcImageFileName)
        {
            //Need to load and store the image in this class
            if (null == srcImageFileName ||
                0 >= srcImageFileName.Length ||
                !File.Exists(srcImageFileName))
            {
                // Null, empty and missing file names all clear both path and image.
                srcImageLocation = null;
                srcImage = null;
            }
            else
            {
                srcImageLocation = srcImageFileName;
                // A file that exists but is not a readable image makes the Bitmap constructor
                // throw, uncaught here.
                srcImage = new Bitmap(srcImageLocation);
            }            
        }

        /// <summary>
        /// Resizes so the distance between the Scale points becomes the constant times
        /// scaleDistance. With points (0,0) and (300,400), 500 apart, and scaleDistance 50, the
        /// target is 590.55, the factor 1.1811, and a 1000 by 800 image becomes 1181 by 944.
        /// </summary>
        public void ScaleImage(double scaleDistance)
        {
            if (null != srcImage)
            {
                //millimeters
                double MilimetersPerInch = 11.81103;
                double NewSize = MilimetersPerInch * scaleDistance;

                double OldSize = Math.Sqrt(Math.Pow(Scale.Key.X - Scale.Value.X, 2) + Math.Pow(Scale.Key.Y - Scale.Value.Y,2));
                double scale = NewSize / OldSize;

                // A size the Bitmap constructor rejects raises ArgumentException; the user is told
                // and srcImage keeps its old image.
                try
                {
                    srcImage = new Bitmap(srcImage, new Size((int)(srcImage.Width * scale),(int)(srcImage.Height*scale)));
                }
                catch (ArgumentException)
                {
                    MessageBox.Show("Scale Factor too large, unable to scale image");
                }

            }
        }

        /// <summary>
        /// If a scratch with the same identifier exists, replaces the existing scrach with the updated scratch, 
        /// else adds the new scratch.
        /// </summary>
        /// <param name="scratch"></param>
        public void updateScratch(Scratch scratch, string oldScratchName)
        {
            //Find if scratch exists
            int scratchIndex = findScratch(oldScratchName);
            //if so
            if (-1 < scratchIndex)
            {
                //overwrite
                scratches[scratchIndex].Copy(scratch);
            }
            else
            {
                //else add to the new scratch to the list
                Scratch newScratch = new Scratch();
                // Matching on oldScratchName lets a renamed scratch overwrite its old entry; a new
                // entry is always a copy, never the caller's instance.
                newScratch.Copy(scratch);
                // If another entry already has this name, nothing is added and the false result is
                // not passed on.
                addScratch(newScratch);
            }
        }

        /// <summary>
        /// Search the array by identity and by name.  If either of name or identity are found, return false, 
        /// else add and return true.
        /// </summary>
        /// <param name="scratch"></param>
        /// <returns></returns>
        public bool addScratch(Scratch scratch)
        {
			// Rejects the same instance or any equal name; string == compares by value, and two
			// null names count as equal.
			int idx;
			for(idx = 0; idx < scratches.Count; idx++)
			{
				if(scratches[idx] == scratch || scratches[idx].scratchName == scratch.scratchName)
				{
					return false;
				}
			}

			scratches.Add( scratch );
			return true;
        }

        /// <summary>
        /// Return the index where we found the scratch, -1 otherwise.
        /// </summary>
        /// <param name="scratchName"></param>
        /// <returns></returns>
        public int findScratch(string scratchName)
        {
            // Scans in list order and returns the first match, or -1.
            int idx;
            for (idx = 0; idx < scratches.Count; idx++)
            {
                if (scratches[idx].scratchName == scratchName)
                {
                    return idx;
                }
            }
            return -1;
        }

        public bool removeScratch(string scratchName)
        {
            // Removes only the first entry with that name.
            int idx = findScratch(scratchName);
			if(idx> -1)
			{
                scratches.RemoveAt(idx);
				return true;
			}
			return false;
        }

        
        #region ISerializable Members

        /// <summary>
        /// Scale is never read, so both its points are (0,0) after a load; ProjectSettings stays
        /// empty for streams before version 5. Each Scratch gets its scratchData only in its own
        /// OnDeserialization, after the whole graph is read.
        /// </summary>
        public ScratchProject(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                // A stream with no Version key is read as version 1.
                Version = (int)info.GetValue("Version", typeof(int));
            }
            catch
            {
                Version = 1;
            }


            // Gamma and the four statistics come as a group from version 3; older streams get 2.2
            // and zeros.
            if (Version > 2)
            {
                Gamma = (double)info.GetValue("Gamma", typeof(double));
                MeanNormalLoad = (double)info.GetValue("MeanNormalLoad", typeof(double));
                MeanStart = (double)info.GetValue("MeanStart", typeof(double));
                StartStandardDeviation = (double)info.GetValue("StartStandardDeviation", typeof(double));
                NormalLoadStandardDeviation = (double)info.GetValue("NormalLoadStandardDeviation", typeof(double));
            }
            else
            {
                MeanNormalLoad = 0;
                MeanStart = 0;
                Gamma = 2.2;
                StartStandardDeviation = 0;
                NormalLoadStandardDeviation = 0;                
            }

            srcImageLocation = (string)info.GetValue("srcImageLocation", typeof(string));
            srcImage = (Bitmap)info.GetValue("srcImage", typeof(Bitmap));
            scratchDefaults = (ScratchInfo)info.GetValue("scratchDefaults", typeof(ScratchInfo));
            scratches = (List<Scratch>)info.GetValue("scratches", typeof(List<Scratch>));
            Red = (Rectangle)info.GetValue("Red", typeof(Rectangle));
            Green = (Rectangle)info.GetValue("Green", typeof(Rectangle));
            Blue = (Rectangle)info.GetValue("Blue", typeof(Rectangle));            
            // Streams before version 4 get a fresh profile.
            if (Version > 3)
            {
                ColorProf = (ColorProfile)info.GetValue("ColorProfile", typeof(ColorProfile));
            }
            else
            {
                //Create a new thing.
                ColorProf = new ColorProfile();
            }

            if (Version > 4)
            {
                ProjectSettings = (Dictionary<String, String>)info.GetValue("ProjectSettings", typeof(Dictionary<String,String>));
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            // A re-saved older project is written as version 5 with every key present.
            Version = 5;
            info.AddValue("Version", Version);
            info.AddValue("srcImageLocation", srcImageLocation);
            info.AddValue("srcImage", srcImage);
            info.AddValue("scratchDefaults",scratchDefaults);
            info.AddValue("scratches", scratches);
            info.AddValue("Red", Red);
            info.AddValue("Blue", Blue);
            info.AddValue("Green",Green);
            info.AddValue("Gamma", Gamma);
            info.AddValue("MeanNormalLoad", MeanNormalLoad);
            info.AddValue("MeanStart", MeanStart);
            info.AddValue("StartStandardDeviation", StartStandardDeviation);
            info.AddValue("NormalLoadStandardDeviation", NormalLoadStandardDeviation);
            info.AddValue("ColorProfile", ColorProf);
            info.AddValue("ProjectSettings", ProjectSettings);
        }
        #endregion

        /// <summary>
        /// Skips scratches with no data object and does nothing when the list is null.
        /// </summary>
        public void RefreshScratches()
        {
            if (null != scratches)
            {
                for (int i = 0; i < scratches.Count(); i++)
                {
                    if (null != scratches[i].scratchData.data)
                    {
                        scratches[i].scratchData.data.Refresh();
                    }
                }
            }
        }//End of RefreshScratches
    }

	#endregion
}
