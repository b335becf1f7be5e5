/*
 * Shows a list of DataSetItem entries in a read-only grid and saves the same list to a CSV file
 * from its Save menu. SetDataSet must be called first: it keeps the list for saving and appends
 * one grid row per item, and Save does nothing while no list is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace VSA
{
    public partial class DataViewForm : Form
    {
        private List<DataSetItem> DataViewSet;
        public DataViewForm()
        {
            InitializeComponent();
        }

        public void SetDataSet(List<DataSetItem> data)
        {
            // Rows are appended, so a second call adds to the rows already shown while the list
            // used for saving is replaced.
            DataViewSet = data;
            foreach (var item in data)
            {
                dataGridView1.Rows.Add(item.MakeRow());
            }
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (DataViewSet != null)
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "Save Data (*.csv)|*.csv";
                dlg.Title = "Save Data";
                dlg.FilterIndex = 1;
                dlg.RestoreDirectory = true;

                if (DialogResult.OK == dlg.ShowDialog())
                {
                    StreamWriter writer = new StreamWriter(dlg.FileName);
                    writer.WriteLine("Name, Length, Load");
                    foreach (var dataItem in DataViewSet)
                    {
                        // A Load below -900 is written as a dash instead of the number; each Name
                        // is wrapped in double quotes.
                        if (dataItem.Load < -900)
                        {
                            writer.WriteLine("\"" + dataItem.Name + "\"," + dataItem.Distance + ", -");
                        }
                        else
                        {
                            writer.WriteLine("\"" + dataItem.Name + "\"," + dataItem.Distance + "," + dataItem.Load);
                        }
                    }
                    writer.Close();
                }
                
            }
        }
    }
}
