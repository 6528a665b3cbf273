using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using IsolineSegmentation;

namespace FunctionalSubstructure
{
    /// <summary>
    /// The thumbnails panel: one clickable picture per shape, in list order. A click marks the
    /// thumbnail as current and registers its shape with the main form for synthesis.
    /// </summary>
    public class ThumbnailsSequence : FlowLayoutPanel
    {
        private PictureBox currentThumbnail = null;

        public PictureBox CurrentThumbnail
        {
            get { return currentThumbnail; }
            set { currentThumbnail = value; }
        }

        public void ShowThumbnails(List<Image> images)
        {
            for (int i = 0; i < images.Count; i++)
            {
                PictureBox box = new PictureBox();
                box.Image = images[i];
                box.Size = new Size(120, 120);
                box.SizeMode = PictureBoxSizeMode.Zoom;
                box.BorderStyle = BorderStyle.FixedSingle;
                box.Tag = i;
                box.Click += new System.EventHandler(Thumbnail_Click);
                Controls.Add(box);
            }
        }

        /// <summary>Removes the thumbnails shown so far.</summary>
        public void StopThumbnailsGeneration()
        {
            Controls.Clear();
            currentThumbnail = null;
        }

        private void Thumbnail_Click(object sender, System.EventArgs e)
        {
            if (currentThumbnail != null)
                currentThumbnail.BorderStyle = BorderStyle.FixedSingle;
            currentThumbnail = (PictureBox)sender;
            currentThumbnail.BorderStyle = BorderStyle.Fixed3D;
            Program.GetFormMain().RegisterObject((int)currentThumbnail.Tag);
        }
    }
}
