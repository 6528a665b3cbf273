/*
 * Holds small helper types for shape synthesis: a bicubic interpolator over a 4×4 grid of samples,
 * a center-and-axis symmetry record, and two option classes with defaults. The interpolator works
 * in two steps. updateCoefficients turns the grid into sixteen polynomial coefficients, and
 * getValue then evaluates that polynomial at any (x, y) as often as needed.
 */
using System;

namespace FunctionalSubstructure
{
    public class CachedBicubicInterpolator {
        /************************************************************************/
        /*    Store the Bicubic representation y = \sum^3_{j=0}\sum^3_{k=0}a_{jk}x_j y_k
         *    
         *    Warning : the coefficients are only valid for the cached p (bicubic array)                                                                */
        /************************************************************************/
        double a00, a01, a02, a03, a10, a11, a12, a13, a20, a21, a22, a23, a30, a31, a32, a33;
        /// <summary>
        /// The weights are those of Catmull-Rom cubic interpolation applied along both axes; the
        /// first index of p follows x and the second follows y. p[1][1] sits at (0,0), and the
        /// patch between p[1][1] and p[2][2] covers x and y in [0,1]. The outer rows and columns
        /// only shape the slopes, and p must be at least 4 by 4.
        /// </summary>
        public void updateCoefficients(double[][] p) {
            // If every sample equals c, a00 is c and every other coefficient cancels to zero, so
            // getValue returns c everywhere.
            a00 = p[1][1];
            a01 = -.5 * p[1][0] + .5 * p[1][2];
            a02 = p[1][0] - 2.5 * p[1][1] + 2 * p[1][2] - .5 * p[1][3];
            a03 = -.5 * p[1][0] + 1.5 * p[1][1] - 1.5 * p[1][2] + .5 * p[1][3];

            a10 = -.5 * p[0][1] + .5 * p[2][1];
            a11 = .25 * p[0][0] - .25 * p[0][2] - .25 * p[2][0] + .25 * p[2][2];
            a12 = -.5 * p[0][0] + 1.25 * p[0][1] - p[0][2] + .25 * p[0][3] + .5 * p[2][0] - 1.25 * p[2][1] + p[2][2] - .25 * p[2][3];
            a13 = .25 * p[0][0] - .75 * p[0][1] + .75 * p[0][2] - .25 * p[0][3] - .25 * p[2][0] + .75 * p[2][1] - .75 * p[2][2] + .25 * p[2][3];

            a20 = p[0][1] - 2.5 * p[1][1] + 2 * p[2][1] - .5 * p[3][1];
            a21 = -.5 * p[0][0] + .5 * p[0][2] + 1.25 * p[1][0] - 1.25 * p[1][2] - p[2][0] + p[2][2] + .25 * p[3][0] - .25 * p[3][2];
            a22 = p[0][0] - 2.5 * p[0][1] + 2 * p[0][2] - .5 * p[0][3] - 2.5 * p[1][0] + 6.25 * p[1][1] - 5 * p[1][2] + 1.25 * p[1][3] + 2 * p[2][0] - 5 * p[2][1] + 4 * p[2][2] - p[2][3] - .5 * p[3][0] + 1.25 * p[3][1] - p[3][2] + .25 * p[3][3];
            a23 = -.5 * p[0][0] + 1.5 * p[0][1] - 1.5 * p[0][2] + .5 * p[0][3] + 1.25 * p[1][0] - 3.75 * p[1][1] + 3.75 * p[1][2] - 1.25 * p[1][3] - p[2][0] + 3 * p[2][1] - 3 * p[2][2] + p[2][3] + .25 * p[3][0] - .75 * p[3][1] + .75 * p[3][2] - .25 * p[3][3];

            a30 = -.5 * p[0][1] + 1.5 * p[1][1] - 1.5 * p[2][1] + .5 * p[3][1];
            a31 = .25 * p[0][0] - .25 * p[0][2] - .75 * p[1][0] + .75 * p[1][2] + .75 * p[2][0] - .75 * p[2][2] - .25 * p[3][0] + .25 * p[3][2];
            a32 = -.5 * p[0][0] + 1.25 * p[0][1] - p[0][2] + .25 * p[0][3] + 1.5 * p[1][0] - 3.75 * p[1][1] + 3 * p[1][2] - .75 * p[1][3] - 1.5 * p[2][0] + 3.75 * p[2][1] - 3 * p[2][2] + .75 * p[2][3] + .5 * p[3][0] - 1.25 * p[3][1] + p[3][2] - .25 * p[3][3];
            a33 = .25 * p[0][0] - .75 * p[0][1] + .75 * p[0][2] - .25 * p[0][3] - .75 * p[1][0] + 2.25 * p[1][1] - 2.25 * p[1][2] + .75 * p[1][3] + .75 * p[2][0] - 2.25 * p[2][1] + 2.25 * p[2][2] - .75 * p[2][3] - .25 * p[3][0] + .75 * p[3][1] - .75 * p[3][2] + .25 * p[3][3];
        }

        /// <summary>
        /// Uses the coefficients from the last updateCoefficients call; before any call they are
        /// all zero, so the result is 0. At (0,1) the terms reduce to p[1][2], and at (1,1) to
        /// p[2][2].
        /// </summary>
        public double getValue(double x, double y) {
            double x2 = x * x;
            double x3 = x2 * x;
            double y2 = y * y;
            double y3 = y2 * y;

            return (a00 + a01 * y + a02 * y2 + a03 * y3) +
                (a10 + a11 * y + a12 * y2 + a13 * y3) * x +
                (a20 + a21 * y + a22 * y2 + a23 * y3) * x2 +
                (a30 + a31 * y + a32 * y2 + a33 * y3) * x3;
        }
    }


    /// <summary>
    /// Stores a symmetry as a center point and an axis vector. Nothing here normalizes the axis.
    /// </summary>
    public class Symmetry
    {
        public MyGeometry.Vector3d center;
        public MyGeometry.Vector3d axis;

        public Symmetry(MyGeometry.Vector3d c, MyGeometry.Vector3d ax)
        {
            center = c;
            axis = ax;
        }
    }

    public class ComponentSaveOptions
    {
        // Component Type
        private ComponentType compType;
        public ComponentType ComponentType
        {
            get { return compType; }
            set { compType = value; }
        }

        // Component Name: string 
        private string compName;
        public string ComponentName
        {
            get { return compName; }
            set { compName = value; }
        }

        public ComponentSaveOptions()
        {
            ComponentName = "Unknown";
            ComponentType = ComponentType.Meta;
        }


    }
    
    public class MixClassOption {
        private string scate;
        private string tcate;
        private int num;
        private bool runone;

        /// <summary>
        /// Category attributes group these properties when the object is shown in a PropertyGrid.
        /// The numeric prefixes fix the order of the groups.
        /// </summary>
        [System.ComponentModel.Category("0. Calss Options")]
        public string sourceClass {
            get {
                return scate;
            }
            set {
                scate = value;
            }
        }

        [System.ComponentModel.Category("0. Calss Options")]
        public string targetClass {
            get {
                return tcate;
            }
            set {
                tcate = value;
            }
        }

        [System.ComponentModel.Category("1. Other Options")]
        public int synthesisTargetNumber { 
            get {
                return num;
            }
            set {
                num = value;
            }
        }

        [System.ComponentModel.Category("1. Other Options")]
        public bool runonetime {
            get {
                return runone;
            }
            set {
                runone = value;
            }
        }

        /// <summary>
        /// The defaults are source table, target chair, synthesisTargetNumber 10 and runonetime
        /// off.
        /// </summary>
        public MixClassOption() {
            sourceClass = "table";
            targetClass = "chair";
            synthesisTargetNumber = 10;
            runonetime = false;
        }
    }

    
}
