/*
 * Holds a mesh as raw vertex, face and index arrays and can fit an axis-aligned bounding box
 * around its vertices. FindBoundingBox derives vertexCount from vertexPos. It builds the box the
 * same way as CuboidMeshComponent, passing the minimum-z face first and the maximum-z face second
 * to the PolyProxy.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Tao.OpenGl;
using Tao.Platform.Windows;

namespace FunctionalSubstructure
{
    public class MeshComponent
    {
        public int vertexCount;
        public ComponentType type = ComponentType.Meta;
        public int index = -1;
        public string name = "Unkown";
        public double[] vertexPos = null;
        public int[] faceIndex = null;
        public int[] vertexIndex = null;
        public PolyProxy boundingBox = null;

        /// <summary>
        /// The list constructor copies into new arrays. The array constructor keeps the caller's
        /// arrays, so later edits by the caller show through.
        /// </summary>
        public MeshComponent(List<int> vindex, List<double> vpos, List<int> findex)
        {
            vertexIndex = vindex.ToArray();
            vertexPos = vpos.ToArray();
            faceIndex = findex.ToArray();
        }
        public MeshComponent(int[] vindex, double[] vpos, int[] findex)
        {
            vertexIndex = vindex;
            vertexPos = vpos;
            faceIndex = findex;
        }
        public void FindBoundingBox()
        {
            // Without positions, vertexCount and boundingBox stay unchanged.
            if (vertexPos == null) return;
            // vertexCount is set only here. A length that is not a multiple of 3 drops the
            // trailing values: 10 doubles give 3 vertices.
            vertexCount = vertexPos.Length / 3;
			MyGeometry.Vector3d pmax = new MyGeometry.Vector3d(double.MinValue, double.MinValue, double.MinValue);
			MyGeometry.Vector3d pmin = new MyGeometry.Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
            MyGeometry.Vector3d ptmp;
			int i, j;
            for (i = 0, j = 0; i < vertexCount; i++, j += 3)
            {
				ptmp = new MyGeometry.Vector3d(vertexPos, j);
				pmax = MyGeometry.Vector3d.Max(pmax, ptmp);
				pmin = MyGeometry.Vector3d.Min(pmin, ptmp);
            }
			
			MyGeometry.Vector3d f = new MyGeometry.Vector3d(pmin.x, pmax.y, pmin.z);
			MyGeometry.Vector3d b = new MyGeometry.Vector3d(pmax.x, pmin.y, pmin.z);
			MyGeometry.Vector3d r = new MyGeometry.Vector3d(pmax.x, pmax.y, pmin.z);
			MyGeometry.Vector3d l = new MyGeometry.Vector3d(pmin.x, pmax.y, pmax.z);
			MyGeometry.Vector3d k = new MyGeometry.Vector3d(pmax.x, pmin.y, pmax.z);
			MyGeometry.Vector3d w = new MyGeometry.Vector3d(pmin.x, pmin.y, pmax.z);


			// Corner i of pointsu and corner i of pointsd differ only in z.
			Point3[] pointsu = new Point3[4]{new Point3(pmin), new Point3(f),new Point3(r),new Point3(b)};
			Point3[] pointsd = new Point3[4]{new Point3(w), new Point3(l),new Point3(pmax),new Point3(k)};
			Polygon up = new Polygon(pointsd);
			Polygon down = new Polygon(pointsu);
			this.boundingBox = new PolyProxy(down, up);
			this.boundingBox.Compute3DInfo();
            
        }
    }

    
}
