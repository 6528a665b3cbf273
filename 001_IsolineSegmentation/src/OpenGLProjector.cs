using System;
using Tao.OpenGl;

namespace IsolineSegmentation
{
    /// <summary>
    /// A snapshot of the current OpenGL modelview, projection, viewport and depth buffer, taken
    /// when it is made; projects points to window coordinates (y up) and reads depths from it.
    /// </summary>
    public class OpenGLProjector
    {
        private double[] modelView = new double[16];
        private double[] projection = new double[16];
        private int[] viewport = new int[4];
        private float[] depthBuffer = null;

        public OpenGLProjector()
        {
            Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, modelView);
            Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, projection);
            Gl.glGetIntegerv(Gl.GL_VIEWPORT, viewport);
            int w = Math.Max(viewport[2], 0), h = Math.Max(viewport[3], 0);
            depthBuffer = new float[w * h];
            if (w * h > 0)
                Gl.glReadPixels(viewport[0], viewport[1], w, h, Gl.GL_DEPTH_COMPONENT, Gl.GL_FLOAT, depthBuffer);
        }

        /// <summary>Window x, y and depth z of the point coords[offset..offset+2].</summary>
        public MyGeometry.Vector3d Project(double[] coords, int offset)
        {
            double x, y, z;
            Glu.gluProject(coords[offset], coords[offset + 1], coords[offset + 2],
                modelView, projection, viewport, out x, out y, out z);
            return new MyGeometry.Vector3d(x, y, z);
        }

        /// <summary>The depth stored at window pixel (x, y); 1, the far plane, outside the viewport.</summary>
        public double GetDepthValue(int x, int y)
        {
            x -= viewport[0];
            y -= viewport[1];
            if (x < 0 || y < 0 || x >= viewport[2] || y >= viewport[3])
                return 1.0;
            return depthBuffer[y * viewport[2] + x];
        }
    }
}
