/*
 * Two static helpers: one returns the MD5 hash of a string as lowercase hex, the other reports
 * whether ta1.exe exists under script\analysis beside the running executable.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace VSA
{
    class ModuleTester
    {
        public static string Zenviviomd5(string originalPassword)
        {
            //Declarations
            string val = originalPassword;
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            System.Text.UTF7Encoding encoding = new System.Text.UTF7Encoding();
            // The text is encoded as UTF-7 before hashing, so the hash matches only hashes of the
            // same UTF-7 bytes; the 16 hash bytes become 32 hex characters through {0:x2}.
            Byte[] originalBytes = encoding.GetBytes(val);
            //Compute hash based on original password
            originalBytes = md5.ComputeHash(originalBytes);

            string hashString = string.Empty;
            foreach (Byte item in originalBytes)
            {
                hashString += string.Format("{0:x2}", item);
            }

            return hashString;
        }

        public static bool TAIsInstalled()
        {
            Console.WriteLine("ta1 find");
            // The path is built from the executable's folder, so the answer depends on where the
            // program is installed, not on the current directory.
            if (File.Exists(Path.GetDirectoryName(Application.ExecutablePath) + @"\script\analysis\ta1.exe"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
