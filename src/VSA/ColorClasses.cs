using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace VSA
{
    /// <summary>
    /// These statics belong to ColorTuple itself, so all derived types share one copy. Whichever
    /// derived static constructor runs last sets Size, ColorSpace and ElementNames for every type.
    /// </summary>
    public abstract class ColorTuple                                    //we dont want someone to implement an absurd colortuple of size length other than size
    {
        protected static string ColorSpace;                             //must be implemented in derivations
        protected static int Size;                                      //must be implemented in derivations
        protected static string[] ElementNames;                         //must be implemented in derivations
        protected double[] WhitePointTristimulusValues;                 //should be initialized within the contrsuctor of the derivations.
        protected double[] Tuple;                                       //should be init in the following contructors

        /// <summary>
        /// Three zeros, with no size check.
        /// </summary>
        protected ColorTuple()
        {
            Tuple = new double[3];
        }
        protected ColorTuple(double[] tupleInput)
        {
            CheckSizeMismatch(tupleInput.Length);
            // Keeps the caller's array, so later changes to that array show through.
            Tuple = tupleInput;  
        }
        protected ColorTuple(List<double> tupleInput)
        {
            CheckSizeMismatch(tupleInput.Count);
            Tuple = tupleInput.ToArray();
        }

        /// <summary>
        /// Throws unless the element count equals the shared Size.
        /// </summary>
        private static void CheckSizeMismatch(int sizeIn)
        {
            if (sizeIn == Size) return;
            throw new ArgumentException("Input values must span color space exactly");
        }


    }

    public class SrgbTuple : ColorTuple
    {
        static SrgbTuple()
        {
            ColorSpace = "sRGB";
            Size = 3;
            ElementNames = new string[] { "Red", "Green", "Blue"};
        }

        public SrgbTuple() : base()
        {
        }
    }

}
