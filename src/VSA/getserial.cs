/*
 * Takes a typed serial number, upper-cases it and appends it as a new line to key.pid in an
 * "Automatic Scratch Visualization" folder under the user's application-data folder, then clears
 * the box. CreateDirectory does nothing if the folder already exists, and AppendText creates the
 * file when it is missing, so each confirm adds another line.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace VSA
{
    public partial class getserial : Form
    {

        

        public getserial()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            string serial = textBox1.Text.ToUpper();


            System.IO.Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Automatic Scratch Visualization"));
            System.IO.StreamWriter file = System.IO.File.AppendText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Automatic Scratch Visualization") + "\\key.pid");
            file.WriteLine(serial);
            file.Close();
            MessageBox.Show("Your module key has been added.  You will need to restart the software for your module to work.");

            textBox1.Text = "";
        }

        

    }
}
