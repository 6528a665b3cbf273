/*
 * Models a graph of shape components. Nodes hold a part's position, scale, mesh link and
 * functional tags. Edges join pairs of nodes as contact or symmetry relations, and slots record
 * the contact points two nodes share. Each slot keeps a snapshot of its points and center from
 * creation, so Reset can undo later transforms, and ComponentGraphNode.TransformSlots pushes one
 * matrix through every slot the node owns. The two-node constructor builds a merged node whose
 * kids are the pair and whose position and scale come from both of their meshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IsolineSegmentation;

namespace FunctionalSubstructure
{
    public class Slot
    {
        /// <summary>
        /// Midpoint of the axis-aligned box around contactPoints; ComputeCenter and Transform
        /// refresh it, and Reset restores it from oldcenter.
        /// </summary>
        public MyGeometry.Vector3d center;
		/// <summary>
		/// Center snapshot set by the constructor or by CopyCenter; Reset writes it back into
		/// center.
		/// </summary>
		public MyGeometry.Vector3d oldcenter;
        public ComponentGraphNode start = null;
        public ComponentGraphNode end = null;
        // There are multiple contact points forming this slot
        // Unlike using a ground plane, two components may contact with multiple planes, therefore form
        // multiple slots. 
        public List<MyGeometry.Vector3d> contactPoints = null;
		/// <summary>
		/// A separate copy of the points taken at construction, so in-place edits to contactPoints
		/// leave it intact; Reset rebuilds contactPoints from it.
		/// </summary>
		public List<MyGeometry.Vector3d> oldContactPoints = null;
        // index of a slot will be assigned at the end of importing a graph...
        public int index = -1;
        public Slot symmetry = null;
        public Slot clonned = null;
		public bool modified = false; //gui event
        public Functionality symmetrySupport = Functionality.none;

        //for multiple proxy
        public bool issuperslot = false;
        public bool used = false;

        /// <summary>
        /// contactPoints keeps the caller's own list, so Transform rewrites that list in place,
        /// while oldContactPoints gets a copy of its own.
        /// </summary>
        public Slot(ComponentGraphNode node1, ComponentGraphNode node2, List<MyGeometry.Vector3d> spoints, int index)
        {
            this.start = node1;
            this.end = node2;
            this.contactPoints = spoints;
            this.index = index;
            this.ComputeCenter();
			this.oldContactPoints = new List<MyGeometry.Vector3d>();
			this.oldContactPoints.AddRange(spoints);
			this.oldcenter = this.center;


        }
        /// <summary>
        /// Takes the center of the box spanned by the running Min and Max. With componentwise Max
        /// and Min, points (0,0,0), (2,4,0) and (1,1,6) give min (0,0,0), max (2,4,6) and center
        /// (1,2,3). An empty list leaves pmin at MaxValue and pmax at MinValue, whose sum is zero.
        /// </summary>
        public void ComputeCenter()
        {
            MyGeometry.Vector3d pmax = new MyGeometry.Vector3d(double.MinValue, double.MinValue, double.MinValue);
            MyGeometry.Vector3d pmin = new MyGeometry.Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
            foreach (MyGeometry.Vector3d pos in contactPoints)
            {
                pmax = MyGeometry.Vector3d.Max(pmax, pos);
                pmin = MyGeometry.Vector3d.Min(pmin, pos);
            }
            MyGeometry.Vector3d c = (pmin + pmax) / 2.0;
            this.center = c;
        }
		public void CopyCenter() 
		{
			// Only the center snapshot moves; oldContactPoints is untouched, so a later Reset
			// restores this center together with the original points.
			this.oldcenter = this.center;
		}

        /************************************************************************/
        /*  Transform contact points                                                                    */
        /************************************************************************/
        public void Transform(MyGeometry.Matrix4d tran)
        {
            for (int i = 0; i < this.contactPoints.Count; i++)
            {
                MyGeometry.Vector3d v = contactPoints[i];
                // A w of 1 makes the translation part of the matrix apply to the point.
                MyGeometry.Vector4d v4 = new MyGeometry.Vector4d(v, 1);
                v4 = tran * v4;
                this.contactPoints[i] = v4.XYZ();
            }
            this.ComputeCenter();
        }

        public void Reset() {
			// A fresh list rather than the snapshot itself, so later in-place transforms cannot
			// overwrite the snapshot. The center is copied back rather than recomputed.
			this.contactPoints = new List<MyGeometry.Vector3d>();
			this.contactPoints.AddRange(this.oldContactPoints);
			this.center = this.oldcenter;
			this.used = false;
        }
    }
    public class ComponentGraphNode
    {
        public MyGeometry.Vector3d pos;
        public MyGeometry.Vector3d scale;
        public bool isgroundcontact = false;
        public bool tag = false;
        public string meshfile = "";
        public string name = "";
        // The index of components read from sfArr or node file
        public int componentIndex = -1;
        public List<ComponentGraphNode> kids = null;
        public ComponentGraphNode symmetry = null;
        public ComponentGraphNode parent = null;
        public ComponentGraphNode replace = null;
        public CuboidMeshComponent cuboidMeshComponent = null;
        public List<Slot> contactSlots = new List<Slot>();
        public List<ComponentGraphEdge> edges = new List<ComponentGraphEdge>();
        public List<ComponentGraphNode> compatibleNodes = new List<ComponentGraphNode>();
        public List<Functionality> functionalities = null;
        public ComponentGraphNode(int index)
        {
            this.componentIndex = index;
        }
        /// <summary>
        /// Merges two nodes into one whose kids are the pair. Ground contact and name are taken
        /// from node1 alone. functionalities stays null and contactSlots stays empty.
        /// </summary>
        public ComponentGraphNode(ComponentGraphNode node1, ComponentGraphNode node2)
        {
            this.kids = new List<ComponentGraphNode>();
            this.kids.Add(node1);
            this.kids.Add(node2);
            this.isgroundcontact = node1.isgroundcontact;
            this.name = node1.name;
            // Each of these constructors loads the mesh file, translates it by that node's pos and
            // sets the node's cuboidMeshComponent, so node1 and node2 end up linked to these new
            // components.
            CuboidMeshComponent cmc1 = new CuboidMeshComponent(node1, node1.meshfile);
            CuboidMeshComponent cmc2 = new CuboidMeshComponent(node2, node2.meshfile);
            List<CuboidMeshComponent> ccc = new List<CuboidMeshComponent>();
            ccc.Add(cmc1);
            ccc.Add(cmc2);
            MyGeometry.Vector3d[] trans = MeshView.GetBoundingBoxCenterAndScale(ccc);
            this.pos = trans[0];
            this.scale = trans[1];
        }

        /************************************************************************/
        /*  Call it after construct the edges                                                                    */
        /************************************************************************/
        public void getSymmetry()
        {
            // The stored edge may name this node as either start or end. If several symmetry edges
            // exist, the last one in the list wins.
            foreach (ComponentGraphEdge e in this.edges)
            {
                if (e.type == ComponentEdgeType.Symmetry)
                {
                    this.symmetry = e.start == this ? e.end : e.start;
                }
            }
        }

        /// <summary>
        /// functionalities must be assigned first, since neither constructor creates it. A
        /// functionality already present is not added again.
        /// </summary>
        public void AddFunctionality(Functionality f)
        {
            if (!this.functionalities.Contains(f))
            {
                this.functionalities.Add(f);
            }
        }
        public void TransformSlots(MyGeometry.Matrix4d T)
        {
            foreach (Slot s in this.contactSlots)
            {
                s.Transform(T);
            }
        }
    }
    public class ComponentGraphEdge
    {
        /// <summary>
        /// The constructor does not set the type, so every new edge is a contact edge until a
        /// caller changes it.
        /// </summary>
        public ComponentEdgeType type = ComponentEdgeType.Contact;
        public ComponentGraphNode start = null;
        public ComponentGraphNode end = null;
        public bool directional = false;
        public ComponentGraphEdge(ComponentGraphNode s, ComponentGraphNode t, bool direct)
        {
            this.start = s;
            this.end = t;
            this.directional = direct;
        }
    }
}
