/*
 * Shows a scratch's processed image above its raw region and draws a vertical cursor at the mouse
 * x in both, sending that x in millimetres to a linked data viewer and taking positions back
 * through SetLinePosition. Mouse moves set the shared lineposition and repaint ScratchImage, whose
 * Paint handler then refreshes ScratchRawImage. The Assist menu arms a one-shot click that places
 * a violet marker and writes StartAnalysisAt into targetScratch. displayScratch must be set before
 * mouse moves while SDV is linked, and targetScratch before the Assist items are used.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace VSA
{
    //SIV
    public partial class ScratchImageViewer : Form
    {
        /// <summary>
        /// When set it follows the cursor and is closed with this form on Escape.
        /// </summary>
        public ScratchDataViewer.ScratchDataViewer SDV = null;
        public Scratch displayScratch;
        /// <summary>
        /// Cursor pen: white normally, hot pink while the start-analysis click is armed.
        /// </summary>
        private Pen p;
        private Pen m;
        private int lineposition;
        /// <summary>
        /// Marker x in pixels, drawn with pen m only while displayMarker is true.
        /// </summary>
        public int marker;
        public bool displayMarker;
        public Scratch targetScratch;

        /// <summary>
        /// Whole millimetres, removed when sending positions to SDV and added back when receiving
        /// them.
        /// </summary>
        public int ScratchStartOffset = 0;

        /// <summary>
        /// The pens are made before InitializeComponent; both boxes send mouse moves to one
        /// handler, but only ScratchImage takes clicks.
        /// </summary>
        public ScratchImageViewer()
        {
            p = new Pen(Color.White);
            p.Width = 1;

            m = new Pen(Color.Violet);
            m.Width = 1;

            displayMarker = false;
            marker = 0;

            InitializeComponent();

            this.KeyPress += new KeyPressEventHandler(ScratchImageViewer_KeyPress);
            ScratchImage.Paint += new PaintEventHandler(ScratchImage_Paint);
            ScratchImage.MouseMove += new MouseEventHandler(ScratchImage_MouseMove);

            ScratchRawImage.Paint += new PaintEventHandler(ScratchRawImage_Paint);
            ScratchRawImage.MouseMove += new MouseEventHandler(ScratchImage_MouseMove);
            ScratchImage.MouseClick += new MouseEventHandler(ScratchImage_MouseClick);            
        }

        private void ScratchImage_MouseClick(object sender, MouseEventArgs e)
        {
            // Acts once per arming. With ScratchStartOffset 5 the offset is 59 pixels, so a click
            // at x 400 stores StartAnalysisAt 341.
            if (startAnalysisFromToolStripMenuItem.Checked)
            {
                startAnalysisFromToolStripMenuItem.Checked = false;
                p.Color = Color.White;
                marker = e.X;
                displayMarker = true;
                targetScratch.StartAnalysisAt = e.X - targetScratch.ConvertMMtoPixels(ScratchStartOffset);

                //Let the targetScartch know that we need save it out becuase we've
                //updated the StartAnalysisAt and it will need to be recalculated.
                targetScratch.Version = Scratch.CurrentVersion;
            }
        }        

        private void ScratchImageViewer_KeyPress(object sender, KeyPressEventArgs e)
        {
            // KeyPreview on the form lets Escape arrive whichever child has focus.
            if (e.KeyChar == 27) //Escape
            {
                Close();
                if (SDV != null)
                {
                    SDV.Close();
                }
            }
        }


        private void ScratchImage_MouseMove(object sender, MouseEventArgs e)
        {
            lineposition = e.X;
            // ScratchImage's Paint handler refreshes the raw box in turn.
            ScratchImage.Refresh();
            if (SDV != null)
            {
                // With offset 5, x 400 gives 400 * 25.4 / 300 = 33.87 mm, and 28.87 mm goes to
                // SDV.
                double ScratchPosition = displayScratch.ConvertPixelstoMM(lineposition);
                ScratchPosition -= ScratchStartOffset;
                SDV.SetLineElement(ScratchPosition);
            }
        }

        private void ImagePanel_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            // The +3 moves from picture-box to panel coordinates, since both boxes sit at x 3 in
            // ImagePanel.
            g.DrawLine(p, new Point(lineposition + 3, 0),
                          new Point(lineposition + 3, ScratchImage.Height + 104));

            if (displayMarker)
            {
                g.DrawLine(m, new Point(marker+3, 0),
                              new Point(marker+3, ScratchImage.Height+104));
            }
        }

        private void ScratchImage_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            g.DrawLine(p, new Point(lineposition, 0),
                          new Point(lineposition, ScratchImage.Height));

            if (displayMarker)
            {
                g.DrawLine(m, new Point(marker, 0),
					  new Point(marker, ScratchImage.Height));
            }
            // Refreshing only when ScratchImage raised the event keeps the two handlers from
            // triggering each other.
            if (sender == ScratchImage)
            {
                ScratchRawImage.Refresh();
            }
        }

        private void ScratchRawImage_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Draws the cursor only; the marker shows on the processed image alone.
            g.DrawLine(p, new Point(lineposition, 0),
                          new Point(lineposition, ScratchImage.Height));

            if (sender == ScratchImage)
            {
                ScratchImage.Refresh();
            }
        }

        /// <summary>
        /// XPosition is in SDV's millimetres: with offset 5, 10 mm maps to 15 mm and 177 pixels. A
        /// result at or below 0 or at or past the width keeps the old cursor, but the box is still
        /// repainted.
        /// </summary>
        public void SetLinePosition(double XPosition)
        {
            if (displayScratch != null)
            {
                System.Console.WriteLine("SIV SSO: " + ScratchStartOffset + " XPosition: " + XPosition);
                int tentativeLinePosition = displayScratch.ConvertMMtoPixels(ScratchStartOffset + XPosition);
                if (tentativeLinePosition > 0 && tentativeLinePosition < ScratchImage.Width)
                {
                    lineposition = tentativeLinePosition;
                }
                ScratchImage.Refresh();
            }
        }

        private void saveProcessedToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Title = "Save Scratch Image As ...";
            saveFileDialog1.Filter = "Processed Scratch Image (*.png)|*.png";
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.RestoreDirectory = true;

            if (DialogResult.OK == saveFileDialog1.ShowDialog())
            {
                // Saves the stored processed bitmap, without the cursor lines painted on screen;
                // processedImage must be set.
                displayScratch.processedImage.Save(saveFileDialog1.FileName, ImageFormat.Png);
            }
            saveFileDialog1.Dispose();
        }

        private void saveScratchRegionToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Title = "Save Scratch Image As ...";
            saveFileDialog1.Filter = "Processed Scratch Image (*.png)|*.png";
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.RestoreDirectory = true;

            if (DialogResult.OK == saveFileDialog1.ShowDialog())
            {
                ScratchRawImage.Image.Save(saveFileDialog1.FileName, ImageFormat.Png);
            }
            saveFileDialog1.Dispose();
        }

        private void startAnalysisFromToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // Arms the one-shot mode handled in ScratchImage_MouseClick.
            startAnalysisFromToolStripMenuItem.Checked = true;
            p.Color = Color.HotPink;
        }

        private void clearToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // The marker disappears at the next repaint; unlike the click, Version is left alone.
            displayMarker = false;
            targetScratch.StartAnalysisAt = 0;
        }
    }
}
