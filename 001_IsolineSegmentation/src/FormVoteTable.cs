/*
 * A Windows Forms dialog that shows one of several numeric tables in a ColorTableView. The user
 * can step through the tables in a cycle and switch between color map and grayscale rendering.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace IsolineSegmentation
{
    public class FormVoteTable : System.Windows.Forms.Form
    {
        private Button buttonClose;
        private Button buttonDisplayMode;
        private ColorTableView colorTableView1;
        private Button button1;
        private List<double[][]> data = null;
        private int currentDataIndex = 0;
        private System.ComponentModel.IContainer components = null;

        public FormVoteTable()
        {
            InitializeComponent();
        }

        public FormVoteTable(List<double[][]> dat)
        {
            InitializeComponent();

            // Without data the view keeps its default contents, and button1 does nothing.
            if (dat == null) return;

            data = dat;
            colorTableView1.SetData(data[currentDataIndex]);
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Toggles between two modes; any mode other than ColorMap switches to ColorMap.
        /// </summary>
        private void buttonDisplayMode_Click(object sender, EventArgs e)
        {
            if (colorTableView1.DisplayMode == ColorTableView.EnumDisplayMode.ColorMap)
                colorTableView1.DisplayMode = ColorTableView.EnumDisplayMode.Grayscale;
            else colorTableView1.DisplayMode = ColorTableView.EnumDisplayMode.ColorMap;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            if (data == null || data.Count < 2) return;

            // Wraps around: with three tables, index 2 goes back to 0.
            currentDataIndex = (currentDataIndex + 1) % data.Count;
            colorTableView1.SetData(data[currentDataIndex]);
            colorTableView1.Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormVoteTable));
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonDisplayMode = new System.Windows.Forms.Button();
            this.colorTableView1 = new ColorTableView();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.Location = new System.Drawing.Point(320, 346);
            this.buttonClose.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(100, 27);
            this.buttonClose.TabIndex = 0;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // buttonDisplayMode
            // 
            this.buttonDisplayMode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonDisplayMode.Location = new System.Drawing.Point(16, 346);
            this.buttonDisplayMode.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.buttonDisplayMode.Name = "buttonDisplayMode";
            this.buttonDisplayMode.Size = new System.Drawing.Size(143, 27);
            this.buttonDisplayMode.TabIndex = 1;
            this.buttonDisplayMode.Text = "Display Mode";
            this.buttonDisplayMode.UseVisualStyleBackColor = true;
            this.buttonDisplayMode.Click += new System.EventHandler(this.buttonDisplayMode_Click);
            // 
            // colorTableView1
            // 
            this.colorTableView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.colorTableView1.DisplayMode = ColorTableView.EnumDisplayMode.Grayscale;
            this.colorTableView1.Location = new System.Drawing.Point(16, 14);
            this.colorTableView1.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this.colorTableView1.Name = "colorTableView1";
            this.colorTableView1.NormalizeZeroOne = true;
            this.colorTableView1.Size = new System.Drawing.Size(404, 325);
            this.colorTableView1.TabIndex = 2;
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button1.Image = ((System.Drawing.Image)(resources.GetObject("button1.Image")));
            this.button1.Location = new System.Drawing.Point(175, 345);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(73, 27);
            this.button1.TabIndex = 3;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // FormVoteTable
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(436, 387);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.colorTableView1);
            this.Controls.Add(this.buttonDisplayMode);
            this.Controls.Add(this.buttonClose);
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "FormVoteTable";
            this.Text = "Voting Table";
            this.ResumeLayout(false);
        }
    }
}
