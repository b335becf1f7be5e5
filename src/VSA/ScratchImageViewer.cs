/*
 * Builds the viewer's controls: an anchored, scrolling panel holding two 1200 by 159 picture
 * boxes, the processed image at y 3 and the raw region at y 176, plus Save and Assist menus whose
 * items call handlers in the other half of the class. KeyPreview is on so the form sees Escape
 * before the focused control.
 */
namespace VSA
{
    partial class ScratchImageViewer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The two pens from the constructor are released only on a disposing call.
            if (disposing)
            {
                p.Dispose();
                m.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScratchImageViewer));
            this.ImagePanel = new System.Windows.Forms.Panel();
            this.ScratchRawImage = new System.Windows.Forms.PictureBox();
            this.ScratchImage = new System.Windows.Forms.PictureBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveProcessedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveScratchRegionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.assistToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startAnalysisFromToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ImagePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ScratchRawImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ScratchImage)).BeginInit();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ImagePanel
            // 
            this.ImagePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ImagePanel.AutoScroll = true;
            this.ImagePanel.AutoScrollMinSize = new System.Drawing.Size(20, 20);
            this.ImagePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ImagePanel.Controls.Add(this.ScratchRawImage);
            this.ImagePanel.Controls.Add(this.ScratchImage);
            this.ImagePanel.Location = new System.Drawing.Point(13, 54);
            this.ImagePanel.Name = "ImagePanel";
            this.ImagePanel.Size = new System.Drawing.Size(1213, 338);
            this.ImagePanel.TabIndex = 0;
            // 
            // ScratchRawImage
            // 
            this.ScratchRawImage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ScratchRawImage.Location = new System.Drawing.Point(3, 176);
            this.ScratchRawImage.Name = "ScratchRawImage";
            this.ScratchRawImage.Size = new System.Drawing.Size(1200, 159);
            this.ScratchRawImage.TabIndex = 1;
            this.ScratchRawImage.TabStop = false;
            // 
            // ScratchImage
            // 
            this.ScratchImage.Location = new System.Drawing.Point(3, 3);
            this.ScratchImage.Name = "ScratchImage";
            this.ScratchImage.Size = new System.Drawing.Size(1200, 159);
            this.ScratchImage.TabIndex = 0;
            this.ScratchImage.TabStop = false;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveToolStripMenuItem,
            this.assistToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1238, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveProcessedToolStripMenuItem,
            this.saveScratchRegionToolStripMenuItem});
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(43, 20);
            this.saveToolStripMenuItem.Text = "Save";
            // 
            // saveProcessedToolStripMenuItem
            // 
            this.saveProcessedToolStripMenuItem.Name = "saveProcessedToolStripMenuItem";
            this.saveProcessedToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.saveProcessedToolStripMenuItem.Text = "Save Processed";
            this.saveProcessedToolStripMenuItem.Click += new System.EventHandler(this.saveProcessedToolStripMenuItem_Click);
            // 
            // saveScratchRegionToolStripMenuItem
            // 
            this.saveScratchRegionToolStripMenuItem.Name = "saveScratchRegionToolStripMenuItem";
            this.saveScratchRegionToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.saveScratchRegionToolStripMenuItem.Text = "Save Scratch Region";
            this.saveScratchRegionToolStripMenuItem.Click += new System.EventHandler(this.saveScratchRegionToolStripMenuItem_Click);
            // 
            // assistToolStripMenuItem
            // 
            this.assistToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startAnalysisFromToolStripMenuItem,
            this.clearToolStripMenuItem});
            this.assistToolStripMenuItem.Name = "assistToolStripMenuItem";
            this.assistToolStripMenuItem.Size = new System.Drawing.Size(49, 20);
            this.assistToolStripMenuItem.Text = "Assist";
            // 
            // startAnalysisFromToolStripMenuItem
            // 
            this.startAnalysisFromToolStripMenuItem.Name = "startAnalysisFromToolStripMenuItem";
            this.startAnalysisFromToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
            this.startAnalysisFromToolStripMenuItem.Text = "Start Analysis From ...";
            this.startAnalysisFromToolStripMenuItem.Click += new System.EventHandler(this.startAnalysisFromToolStripMenuItem_Click);
            // 
            // clearToolStripMenuItem
            // 
            this.clearToolStripMenuItem.Name = "clearToolStripMenuItem";
            this.clearToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
            this.clearToolStripMenuItem.Text = "Clear";
            this.clearToolStripMenuItem.Click += new System.EventHandler(this.clearToolStripMenuItem_Click);
            // 
            // ScratchImageViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1238, 404);
            this.Controls.Add(this.ImagePanel);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "ScratchImageViewer";
            this.Text = "Scratch Image Viewer";
            this.ImagePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ScratchRawImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ScratchImage)).EndInit();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public System.Windows.Forms.Panel ImagePanel;
        public System.Windows.Forms.PictureBox ScratchImage;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        public System.Windows.Forms.PictureBox ScratchRawImage;
        private System.Windows.Forms.ToolStripMenuItem saveProcessedToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveScratchRegionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem assistToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem startAnalysisFromToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem clearToolStripMenuItem;
    }
}
