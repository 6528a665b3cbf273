/*
 * Describes a rectangular ground plane as a Polygon lying flat and centered on the origin. Its
 * corners span w along x and h along z, the height goes into y, and Move2Level later moves all
 * corners to a new height.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace FunctionalSubstructure
{
    public class GroundGrid : FunctionalSubstructure.Polygon
    {
        public double width;
        public double height;

        public int rows;
        public int cols;
        /// <summary>
        /// Used as the y coordinate of the corners. The initializer runs before the constructor
        /// body, so every new grid starts at -0.7.
        /// </summary>
        public double zlevel = -0.7;
        public GroundGrid(double w, double h, int rows, int cols)
        {
            double halfw = w / 2;
            double halfh = h / 2;

            Point3[] ps;
            // For w = 2 and h = 4 the corners are (-1, -0.7, -2), (-1, -0.7, 2), (1, -0.7, 2) and
            // (1, -0.7, -2).
            ps = new Point3[4]{
                new Point3(new MyGeometry.Vector3d(-halfw, zlevel, -halfh)),
                new Point3(new MyGeometry.Vector3d(-halfw, zlevel, halfh)),
                new Point3(new MyGeometry.Vector3d(halfw, zlevel, halfh)),
                new Point3(new MyGeometry.Vector3d(halfw, zlevel, -halfh))
            };
            this.rows = rows;
            this.cols = cols;
            this.points3.AddRange(ps);
 
            this.Compute();
        }

        public void Move2Level(double zlevel)
        {
            foreach (Point3 p in this.points3)
            {
                p.pos.y = zlevel;
            }
            // Only the corner positions were changed, so the frame and center are rebuilt from
            // them. The zlevel field keeps its former value.
            this.ComputeLocalFrame();
            this.ComputeCenter3();
        }
    }
}
