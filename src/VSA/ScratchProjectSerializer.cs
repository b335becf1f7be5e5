/*
 * Saves a ScratchProject to a file with BinaryFormatter and loads one back. Loading installs a
 * binder that resolves each type name in the stream and refuses any type outside a fixed set, so
 * the read stops with a SerializationException instead of making it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using ZedGraph;

namespace VSA
{
    public class ScratchProjectSerializer
    {
        public ScratchProjectSerializer()
        {
        }

        public void SerializeObject(string filename, ScratchProject sp)
        {
            // FileMode.Create makes the file or truncates an existing one before writing.
            using (Stream stream = File.Open(filename, FileMode.Create))
            {
                BinaryFormatter bFormatter = new BinaryFormatter();
                bFormatter.Serialize(stream, sp);
            }
        }

        public ScratchProject DeSerializeObject(string filename)
        {
            ScratchProject siArray;

            using (Stream stream = File.Open(filename, FileMode.Open))
            {
                BinaryFormatter bFormatter = new BinaryFormatter();
                // Set before Deserialize, since every type in the stream is resolved through it.
                bFormatter.Binder = new ProjectTypes();
                siArray = (ScratchProject)bFormatter.Deserialize(stream);
            }
            return siArray;
        }

        /// <summary>
        /// Lets the reader make only the types that a project file holds, and refuses a file that
        /// names any other.
        /// </summary>
        private class ProjectTypes : SerializationBinder
        {
            /// <summary>
            /// Every type that can appear in a saved project's graph must be listed, including the
            /// comparer a string Dictionary carries; a file naming anything else fails to load.
            /// </summary>
            private static readonly HashSet<Type> Held = new HashSet<Type>
            {
                typeof(ScratchProject), typeof(List<Scratch>), typeof(Scratch), typeof(ScratchInfo),
                typeof(ScratchDataViewer.ScratchData), typeof(List<double>), typeof(PointPairList), typeof(PointPair),
                typeof(ColorProfile), typeof(Bitmap), typeof(Point), typeof(Rectangle),
                typeof(Dictionary<string, string>), typeof(KeyValuePair<string, string>), EqualityComparer<string>.Default.GetType()
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Type.GetType gives null for a name it cannot resolve, and null is not in the
                // set, so such names are refused too.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (!Held.Contains(type))
                {
                    throw new SerializationException("A project file holds no " + typeName);
                }
                return type;
            }
        }
    }
}
