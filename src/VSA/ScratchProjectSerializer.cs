using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

namespace VSA
{
    public class ScratchProjectSerializer
    {
        public ScratchProjectSerializer()
        {
        }

        public void SerializeObject(string filename, ScratchProject sp)
        {
            Stream stream = File.Open(filename, FileMode.Create);
            BinaryFormatter bFormatter = new BinaryFormatter();
            bFormatter.Serialize(stream, sp);
            stream.Close();
        }

        public ScratchProject DeSerializeObject(string filename)
        {
            ScratchProject siArray;

            Stream stream = File.Open(filename, FileMode.Open);

            BinaryFormatter bFormatter = new BinaryFormatter();
            siArray = (ScratchProject)bFormatter.Deserialize(stream);
            stream.Close();
            return siArray;
        }
    }
}
