/*
 * Wraps a mesh attached to a graph node, together with its axis-aligned bounding box held as a
 * PolyProxy. Construction measures the box on the untranslated mesh, then moves mesh and box by
 * the same translation to node.pos, and links the node back to this component. Transform applies
 * one matrix to the mesh, the box and the node's slots together so they stay aligned. ResetSlots
 * returns those slots to their stored snapshots.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using Tao.OpenGl;
using Tao.Platform.Windows; 

namespace FunctionalSubstructure
{
    public class CuboidMeshComponent
    {
        public ComponentType type = ComponentType.Meta;
        public int index = -1;
        public string name = "Unkown";
        public MyGeometry.Mesh mesh = null;    
        public ComponentGraphNode node = null;
        public PolyProxy boundingBox = null;
		public double groundvalue = 0;

        /************************************************************************/
        /*  Constructor      
         
        It will call FindBoundingBox and transform function                                                                    */
        /************************************************************************/
        public CuboidMeshComponent(ComponentGraphNode node, MyGeometry.Mesh m)
        {
            this.node = node;
            mesh = m;
            this.node.cuboidMeshComponent = this;
            // The box is measured before translating and then gets the same matrix as the mesh.
            // Measuring after the mesh moved and then translating again would offset the box
            // twice.
            FindBoundingBox();
            MyGeometry.Matrix4d trans = MyGeometry.Matrix4d.TranslationMatrix(node.pos);
            mesh.Transform(trans);
            boundingBox.Transform(trans);
            // groundvalue is the y of the center of the proxy polygon at index 5, read after
            // translation. It stays 0 for nodes without ground contact.
            if (node.isgroundcontact == true) groundvalue = boundingBox.polygons[5].center.pos.y;
        }
        public CuboidMeshComponent(ComponentGraphNode node, string meshfile)
        {
            MyGeometry.Mesh mesh;
            // The using block disposes the reader once the mesh has been parsed.
            using (StreamReader sr = new StreamReader(meshfile))
                mesh = new MyGeometry.Mesh(sr, false);
            this.mesh = mesh;
            this.node = node;
            this.node.cuboidMeshComponent = this;
            FindBoundingBox();
            MyGeometry.Matrix4d trans = MyGeometry.Matrix4d.TranslationMatrix(node.pos);
            mesh.Transform(trans);
            boundingBox.Transform(trans);
            if (node.isgroundcontact == true) groundvalue = boundingBox.polygons[5].center.pos.y;
        }

		/************************************************************************/
        /*  FindBoundingBox function

        It is a must call function within the constructor. The bounding box will 
        be computed and store in the PolyProxy of cuboidMeshComponent.
                                                                      */
        /************************************************************************/
        public void FindBoundingBox()
        {
            // Without a mesh, boundingBox is left as it was.
            if (this.mesh == null) return;
			
            int vertexcount = this.mesh.VertexCount;
			MyGeometry.Vector3d pmax = new MyGeometry.Vector3d(double.MinValue, double.MinValue, double.MinValue);
			MyGeometry.Vector3d pmin = new MyGeometry.Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
            MyGeometry.Vector3d ptmp;
			int i, j;
            // VertexPos is a flat x,y,z array, so vertex i starts at j = 3i.
            for (i = 0, j = 0; i < vertexcount; i++, j += 3)
            {
				ptmp = new MyGeometry.Vector3d(this.mesh.VertexPos, j);
				pmax = MyGeometry.Vector3d.Max(pmax, ptmp);
				pmin = MyGeometry.Vector3d.Min(pmin, ptmp);
            }			
			
			MyGeometry.Vector3d f = new MyGeometry.Vector3d(pmin.x, pmax.y, pmin.z);
			MyGeometry.Vector3d b = new MyGeometry.Vector3d(pmax.x, pmin.y, pmin.z);
			MyGeometry.Vector3d r = new MyGeometry.Vector3d(pmax.x, pmax.y, pmin.z);
			MyGeometry.Vector3d l = new MyGeometry.Vector3d(pmin.x, pmax.y, pmax.z);
			MyGeometry.Vector3d k = new MyGeometry.Vector3d(pmax.x, pmin.y, pmax.z);
			MyGeometry.Vector3d w = new MyGeometry.Vector3d(pmin.x, pmin.y, pmax.z);


			// pointsu holds the four corners with z = pmin.z and pointsd those with z = pmax.z.
			// They are listed in matching order, so corner i of one face lies straight along z
			// from corner i of the other. The down and up names refer to z, not y.
			Point3[] pointsu = new Point3[4]{new Point3(pmin), new Point3(f),new Point3(r),new Point3(b)};
			Point3[] pointsd = new Point3[4]{new Point3(w), new Point3(l),new Point3(pmax),new Point3(k)};
			Polygon up = new Polygon(pointsd);
			Polygon down = new Polygon(pointsu);
			this.boundingBox = new PolyProxy(down, up);
			this.boundingBox.Compute3DInfo();
            
        }

        public void Transform(MyGeometry.Matrix4d T)
        {
            this.mesh.Transform(T);
            this.boundingBox.Transform(T);
            this.node.TransformSlots(T);
        }

        /// <summary>
        /// Per-axis extent, taken as the absolute difference between proxy points 6 and 0. A
        /// component without a box returns a default-constructed vector.
        /// </summary>
        public MyGeometry.Vector3d GetScale() {
            if (boundingBox == null) {
                return new MyGeometry.Vector3d();
            }
            MyGeometry.Vector3d dis = boundingBox.points3[6].pos - boundingBox.points3[0].pos;
            return new MyGeometry.Vector3d(Math.Abs(dis.x), Math.Abs(dis.y), Math.Abs(dis.z));
        }

        /// <summary>
        /// Every slot on the linked node goes back to the points and center of its snapshot and is
        /// marked unused.
        /// </summary>
        public void ResetSlots() {
            foreach (Slot s in this.node.contactSlots) {
                s.Reset();
            }
        }

    }

    
}
