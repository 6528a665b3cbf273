using System.Collections.Generic;
using System.Drawing;
using MyGeometry;

namespace IsolineSegmentation
{
    /// <summary>
    /// A mesh opened in the program, with what belongs to it: its file, its tab, the algorithm
    /// objects drawn over it, its segmenter, and the camera it was last seen with.
    /// </summary>
    public class MeshRecord
    {
        private Mesh mesh = null;
        private string filename = null;
        private int tabIndex = -1;
        private List<MeshView.IMeshDisplay> algorithmObjects = new List<MeshView.IMeshDisplay>();
        private IsolineSegmenter isoSegmenter = null;
        private Matrix4d currentTransformation = Matrix4d.IdentityMatrix();
        private Color backgroundColor = Color.White;
        private Color modelColor = Color.FromArgb(160, 180, 190, 220);

        public MeshRecord(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public Mesh Mesh { get { return mesh; } }
        public string Filename { get { return filename; } set { filename = value; } }
        /// <summary>Position of the record's tab page, or -1 before it has one.</summary>
        public int TabIndex { get { return tabIndex; } set { tabIndex = value; } }
        public List<MeshView.IMeshDisplay> AlgorithmObjects { get { return algorithmObjects; } }
        public IsolineSegmenter IsoSegmenter { get { return isoSegmenter; } set { isoSegmenter = value; } }
        public Matrix4d CurrentTransformation { get { return currentTransformation; } set { currentTransformation = value; } }
        public Color BackgroundColor { get { return backgroundColor; } set { backgroundColor = value; } }
        public Color ModelColor { get { return modelColor; } set { modelColor = value; } }

        public override string ToString()
        {
            return filename;
        }
    }
}
