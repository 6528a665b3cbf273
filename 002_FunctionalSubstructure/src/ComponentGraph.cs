/*
 * Builds a graph of parts from a text file and finds symmetric pairs of parts that share a
 * neighbour, recording each as a triplet with a role: contacting, supportive or anti_supportive.
 * Load fills the nodes and edges and attaches slots to the nodes at both ends. GetSymmetryTriplets
 * then builds the base triplets and calls GetExtraSymmetryTriplets, which merges triplets that
 * have the same neighbour and role into triplets over new supernodes with merged superslots.
 * ComputeNodeFunctionalities reads symmtryTriplets, so it must run after GetSymmetryTriplets. The
 * node and triplet tag flags are shared scratch state and are cleared after each pass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using MyGeometry;

namespace FunctionalSubstructure
{
	/// <summary>component graph </summary>
    public class ComponentGraph
    {
		/// <summary>componnet graph info </summary>
        public string classname = ""; 
		/// <summary>componnet graph info </summary>
		public string meshfile = ""; //substructur mesh path

        /// <summary>
        /// Filled only by GetExtraSymmetryTriplets; it holds the merged nodes, which are linked by
        /// edges to their shared neighbour but are not added to nodes or edges.
        /// </summary>
        public List<ComponentGraphNode> supernodes = null;
		/// <summary>component graph node list </summary>
        public List<ComponentGraphNode> nodes = null;
		/// <summary>component graph edge list </summary>
        public List<ComponentGraphEdge> edges = null;
        /// <summary>
        /// Base triplets from GetSymmetryTriplets, with merged triplets inserted at the front; it
        /// stays null until that method runs.
        /// </summary>
        public List<SymmetryTriplet> symmtryTriplets = null;
        /// <summary>
        /// Keeps the given lists as they are; symmtryTriplets and supernodes stay null.
        /// </summary>
        public ComponentGraph(List<ComponentGraphNode> _nodes, List<ComponentGraphEdge> _edges)
        {
			nodes = _nodes;
            edges = _edges;
        }
        public ComponentGraph()
        {
            nodes = new List<ComponentGraphNode>();
            edges = new List<ComponentGraphEdge>();
        }
        /// <summary>
        /// Reads a graph file (format in README.md). Nodes are named by componentIndex in edges and
        /// slots; part meshes are read from the graph file's folder.
        /// </summary>
        public static ComponentGraph Load(string file)
        {
            ComponentGraph graph = new ComponentGraph();
            // Finds a node by the index written in an edge or slot line; the search covers only
            // nodes already added, so node lines must come before the lines that name them.
            Func<string, ComponentGraphNode> node = s => graph.nodes.Find(n => n.componentIndex == int.Parse(s));
            // Reads three invariant-culture numbers starting at token i, so a decimal point parses
            // the same under any locale.
            Func<string[], int, Vector3d> vec = (t, i) => new Vector3d(double.Parse(t[i], CultureInfo.InvariantCulture),
                double.Parse(t[i + 1], CultureInfo.InvariantCulture), double.Parse(t[i + 2], CultureInfo.InvariantCulture));
            foreach (string line in File.ReadAllLines(file))
            {
                // Spaces and tabs both separate tokens, and runs of them count as one, so blank
                // lines give zero tokens and are skipped.
                string[] t = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 0) continue;
                switch (t[0])
                {
                    case "classname": graph.classname = t[1]; break;
                    case "meshfile": graph.meshfile = t[1]; break;
                    // Expects index, name, mesh file, three position values (tokens 4 to 6), three
                    // scale values (7 to 9) and a true/false ground-contact flag (token 10).
                    case "node":
                        ComponentGraphNode n = new ComponentGraphNode(int.Parse(t[1]));
                        n.name = t[2];
                        // A relative mesh name is resolved against the graph file's folder.
                        n.meshfile = Path.Combine(Path.GetDirectoryName(file), t[3]);
                        n.pos = vec(t, 4);
                        n.scale = vec(t, 7);
                        n.isgroundcontact = bool.Parse(t[10]);
                        graph.nodes.Add(n);
                        break;
                    case "edge":
                        // Expects two node indices, a ComponentEdgeType name and a boolean; the
                        // edge is added to both end nodes so it can be walked from either side.
                        ComponentGraphEdge e = new ComponentGraphEdge(node(t[1]), node(t[2]), bool.Parse(t[4]));
                        e.type = (ComponentEdgeType)Enum.Parse(typeof(ComponentEdgeType), t[3]);
                        e.start.edges.Add(e); e.end.edges.Add(e);
                        graph.edges.Add(e);
                        break;
                    case "slot":
                        List<Vector3d> pts = new List<Vector3d>();
                        // Points come in groups of three from token 4, and an unfinished trailing
                        // group is dropped: with 10 tokens, i=4 and i=7 give two points, then i=10
                        // stops the loop.
                        for (int i = 4; i + 2 < t.Length; i += 3)
                            pts.Add(vec(t, i));
                        Slot slot = new Slot(node(t[1]), node(t[2]), pts, int.Parse(t[3]));
                        // Slots go only into the contactSlots lists of their two nodes; the graph
                        // keeps no separate slot list.
                        slot.start.contactSlots.Add(slot); slot.end.contactSlots.Add(slot);
                        break;
                }
            }
            return graph;
        }
        /// <summary>get all symmetry triplets </summary>
        public void GetSymmetryTriplets()
        {
            if (nodes == null)
                return;

            // Clears the tags and asks each node without a partner for its symmetric node; nodes
            // still without one yield no triplets.
            foreach (ComponentGraphNode n in nodes)
            {
                var node = n;
                node.tag = false;
                if (node.symmetry == null)
                    node.getSymmetry();
            }

			symmtryTriplets = new List<SymmetryTriplet>();
            foreach (ComponentGraphNode n in nodes)
            {
                var node = n;
                // A tagged node is the partner of a node whose pair has already been handled, so
                // each symmetric pair is visited only once.
                if (node.tag) // skip node if it's already computed
				{
				}
				else if (node.symmetry != null)// check node pair
                {
                    {
                        foreach (var edge in node.edges)
                        {
                            // Finds the other end of the edge; the neighbour becomes the third
                            // node only if it is also adjacent to node.symmetry.
                            var cnode = edge.start == node ? edge.end : edge.start;
                            // if cnode has corresponding symmetric node as node's symmetric node, then it's a verified symmetric triplet 
                            bool exist_corresponding_sym = false;
                            foreach (ComponentGraphEdge _edge in cnode.edges)
                            {
                                ComponentGraphNode _cnode = (_edge.start == cnode) ? _edge.end : _edge.start;
                                if (_cnode == node.symmetry)
                                {
                                    exist_corresponding_sym = true;
                                    break;
                                }
                            }
                            if (!exist_corresponding_sym)
                                continue;
                            
                            // The role comes only from the type of the edge between node and
                            // neighbour: Contact gives contacting, Underneath supportive and Upon
                            // anti_supportive; any other type adds no triplet. For example, legs L
                            // and R, each touching seat S, give one triplet (L, R, S) when L is
                            // visited; R is then tagged and skipped.
                            switch (edge.type)
                            {
                                case ComponentEdgeType.Contact:
									SymmetryTriplet triplet1 = new SymmetryTriplet(node, node.symmetry, cnode,
                                            Functionality.contacting);
                                    symmtryTriplets.Add(triplet1);
                                    break;
                                case ComponentEdgeType.Underneath:
									SymmetryTriplet triplet0 = new SymmetryTriplet(node, node.symmetry, cnode, 
										                         Functionality.supportive);
                                    symmtryTriplets.Add(triplet0);                                    
                                    break;
                                case ComponentEdgeType.Upon:
									SymmetryTriplet triplet2 = new SymmetryTriplet(node, node.symmetry, cnode,
									                         Functionality.anti_supportive);
                                    symmtryTriplets.Add(triplet2);
                                    break;
                                default:
                                    break;
                            }
                        }

                        node.tag = node.symmetry.tag = true;
                    }
                }
            }

            // Resets the tags so later passes that read them start clean.
            foreach (ComponentGraphNode n in nodes)
            {
                var node = n;
                node.tag = false;
            }
            GetExtraSymmetryTriplets();
        }

        /// <summary> Triplets can be combined into more complicated triplets, e.g contacting^supportive^supportive = contacting^supportive</summary>
        public void GetExtraSymmetryTriplets()
        {
			if (symmtryTriplets == null)
				return;

            this.supernodes = new List<ComponentGraphNode>();
            // A copy, as each merge puts its triplet at the front of symmtryTriplets.
            var triplets = new List<SymmetryTriplet>(this.symmtryTriplets);
            int n = triplets.Count;

            // Tries every unordered pair of base triplets once; with 4 triplets that is 6 calls.
            for (int i = 0; i < n - 1; i++)
            {
                SymmetryTriplet t1 = triplets[i];
                for (int j = i + 1; j < n; j++)
                {
                    SymmetryTriplet t2 = triplets[j];
                    this.TryMergeSymmetryTriplets(t1, t2);
                }
            }

            // Clears the triplet tags, which TryMergeSymmetryTriplets uses to let each triplet
            // merge at most once per pass.
            foreach (var triplet in triplets)
            {
                var t = triplet;
                t.tag = false;
            }
        }

		/// <summary> Try merging onto new triplets </summary>
        private void TryMergeSymmetryTriplets(SymmetryTriplet t1, SymmetryTriplet t2)
        {
            // Only triplets that share the third node and have the same role can merge, e.g. two
            // pairs of legs under one seat, both supportive.
            if (t1.nodes[2] != t2.nodes[2] || t1.functionality != t2.functionality)
                return;

            if (t1.tag || t2.tag)
                return;

            // Marks both triplets as used, so a later pair that includes either one returns at the
            // check above.
            t1.tag = t2.tag = true;

            ComponentGraphNode n10 = t1.nodes[0], n11 = t1.nodes[1];
            ComponentGraphNode n20 = t2.nodes[0], n21 = t2.nodes[1], n2c = t2.nodes[2];
            ComponentGraphNode s0 = null, s1 = null;
            // Reuses a supernode whose kids already include both nodes of a side; if there is
            // none, a new node is built from the pair.
            foreach(var sn in this.supernodes)
            {
                if (sn.kids.Contains(n10) && sn.kids.Contains(n20))
                    s0 = sn;
                else if(sn.kids.Contains(n11) && sn.kids.Contains(n21))
                    s1 = sn;
            }
            if (s0 == null) s0 = new ComponentGraphNode(n10, n20);
            if (s1 == null) s1 = new ComponentGraphNode(n11, n21);

            Functionality newfunc = t1.functionality;

            // For each slot from n10 to the shared neighbour, the matching slot from n20 with the
            // same role is found, and their contact points are put together in one superslot
            // between s0 and that neighbour; 2 and 3 points give a superslot with 5.
            foreach(var thisslot in n10.contactSlots)
            {
                var slot = thisslot;
                // Only slots with the shared neighbour, already stamped with this role by the
                // triplet constructor, join the superslot.
                if (slot.symmetrySupport != newfunc || (slot.start != n2c && slot.end != n2c))
                    continue;
                Slot otherslot = null;
                foreach (var s in n20.contactSlots)
                {
                    if (slot.symmetrySupport == s.symmetrySupport && (s.start == n2c || s.end == n2c))
                    {
                        otherslot = s;
                        break;
                    }
                }

                var cpts = new List<Vector3d>(); cpts.AddRange(slot.contactPoints); cpts.AddRange(otherslot.contactPoints);
                var newslot = new Slot(s0, n2c, cpts, 0);
                newslot.symmetrySupport = newfunc;
                newslot.issuperslot = true;
                newslot.ComputeCenter();

                s0.contactSlots.Add(newslot);
                n2c.contactSlots.Add(newslot);
            }

            // Does the same as the loop above for the second side, n11 and n21, with s1.
            foreach (var thisslot in n11.contactSlots)
            {
                var slot = thisslot;
                if (slot.symmetrySupport != newfunc || (slot.start != n2c && slot.end != n2c))
                    continue;
                Slot otherslot = null;
                foreach (var s in n21.contactSlots)
                {
                    if (slot.symmetrySupport == s.symmetrySupport && (s.start == n2c || s.end == n2c))
                    {
                        otherslot = s;
                        break;
                    }
                }

                var cpts = new List<Vector3d>(); cpts.AddRange(slot.contactPoints); cpts.AddRange(otherslot.contactPoints);
                var newslot = new Slot(s1, n2c, cpts, 0);
                newslot.symmetrySupport = newfunc;
                newslot.issuperslot = true;
                newslot.ComputeCenter();

                s1.contactSlots.Add(newslot);
                n2c.contactSlots.Add(newslot);
            }
            
            // Links each supernode to the shared neighbour, and the two supernodes become each
            // other's symmetric node, so the merged triplet looks like a base one.
            var e0 = new ComponentGraphEdge(s0, n2c, false);
            var e1 = new ComponentGraphEdge(s1, n2c, false);
            s0.edges.Add(e0);
            s1.edges.Add(e1);
            s0.symmetry = s1; s1.symmetry = s0;

            n2c.edges.Add(e0); n2c.edges.Add(e1);

            if (!supernodes.Contains(s0))
                supernodes.Add(s0);
            if (!supernodes.Contains(s1))
                supernodes.Add(s1);

            // The merged triplet keeps the shared role, counts as ground-touching if either source
            // triplet does, and keeps both sources as its kids.
            var trip = new SymmetryTriplet(s0, s1, n2c, t1.functionality);
            trip.isgroundtouching = t1.isgroundtouching || t2.isgroundtouching;
            trip.topple = false;
            trip.kidsTriplets = new List<SymmetryTriplet>();
            trip.kidsTriplets.Add(t1); trip.kidsTriplets.Add(t2);
            // Each of the three nodes, the supernodes and the shared neighbour, gets the role
            // right away, so it is there before ComputeNodeFunctionalities runs.
            for (int i = 0; i < 3; i++)
            {
                var node = trip.nodes[i];
                if (node.functionalities == null)
                    node.functionalities = new List<Functionality>();
                node.functionalities.Add(trip.functionality);
            }
            // The merged triplet goes to the front of the list; the caller loops over a copy taken
            // before merging, so merged triplets are not compared again in the same pass.
            symmtryTriplets.Insert(0, trip);
        }

		/// <summary> Compute Node Functionality </summary>
		public void ComputeNodeFunctionalities()
		{
			// Every node of every triplet, merged ones included, first gets that triplet's role.
			foreach (var s in symmtryTriplets)
			{
				foreach (var n in s.nodes)
				{
					var node = n;
					// The list is made once, so a node keeps the roles of all its triplets and those
					// its merges gave it; the pair loop below adds those of incompatible pairs.
					if (node.functionalities == null)
						node.functionalities = new List<Functionality>();
					node.AddFunctionality(s.functionality);
				}
			}

			int num_tris = symmtryTriplets.Count;
			// compute node's function (more general than contacting/supporting/antisupporting)
			for (int i = 0; i < num_tris - 1; i++)
			{
				var t1 = symmtryTriplets[i];

				for (int j = i + 1; j < num_tris; j++)
				{

                    var t2 = symmtryTriplets[j];
                    var f1 = t1.functionality;
                    var f2 = t2.functionality;
                    // if two triplets are compatible.
                    if (f1 == f2 || (f1 == Functionality.anti_supportive && f2 == Functionality.contacting) ||
                            (f1 == Functionality.contacting && f2 == Functionality.anti_supportive))
					{
						continue;
					}

                    // add new functionality for common nodes
                    var com_nodes = t1.nodes.Intersect(t2.nodes);
                    foreach (var cn in com_nodes)
                    {
                        var node = cn;
                        if (!node.functionalities.Contains(f1))
                        {
                            node.AddFunctionality(f1);
						}
                        if (!node.functionalities.Contains(f2))
                        {
                            node.AddFunctionality(f2);
						}
					}
				}
			}
		}
    }

	/// <summary> one symmetry triplet of a component graph </summary>
    public class SymmetryTriplet
    {
		// if this symmetry triplet is touching the ground
        public bool isgroundtouching = false;
		/// <summary>
		/// Set to false for merged triplets; nothing else here reads or writes it.
		/// </summary>
		public bool topple = false; 
		/// <summary>
		/// Set when the triplet has been used in a merge; GetExtraSymmetryTriplets clears it at the
		/// end of its pass.
		/// </summary>
		public bool tag = false;  //computing tag
		public List<ComponentGraphNode> nodes = null;  // triplet constains three nodes (two nodes with one edge individually.)
		public Functionality functionality = Functionality.contacting;
        public List<SymmetryTriplet> compatibleTriplets = new List<SymmetryTriplet>();
        /// <summary>
        /// Null for base triplets; a merged triplet holds the two triplets it was built from.
        /// </summary>
        public List<SymmetryTriplet> kidsTriplets = null;
		// constructor
		public SymmetryTriplet(ComponentGraphNode _node1, ComponentGraphNode _node2, 
			ComponentGraphNode _cnode, Functionality t)
		{
			// Orders the pair by position: if the line between them is within 60 degrees of the x
			// axis (|dot| > 0.5), the node with the smaller x comes first, otherwise the node with
			// the smaller z does.
			var dir = (_node2.pos - _node1.pos).Normalize();
			var mid = (_node1.pos + _node2.pos) / 2.0;
			var up = new Vector3d(1, 0, 0);
			var right = new Vector3d(0, 0, 1);
			
			if (Math.Abs(dir.Dot(up)) > 0.5)	//x is the long axis
			{				
				// Example: node1 at (2,0,0) and node2 at (-2,0,0) give dir (-1,0,0) and mid
				// (0,0,0); node1 - mid has x = 2 > 0, so they swap and nodes[0] is the node at x =
				// -2.
				if ((_node1.pos - mid).Dot(up) > 0)
				{
					//switch
					var temp = _node1;
					_node1 = _node2;
					_node2 = temp;
				}
			}
			else  //z is the long axis
			{
				if ((_node1.pos - mid).Dot(right) > 0)
				{
					//switch
					var temp = _node1;
					_node1 = _node2;
					_node2 = temp;
				}
			}

			this.nodes = new List<ComponentGraphNode>();
			this.nodes.Add(_node1);
			this.nodes.Add(_node2);
			this.nodes.Add(_cnode);
			this.functionality = t;
			// Uses the first node after ordering and the neighbour; the second node's ground flag
			// is not read.
			this.isgroundtouching = _node1.isgroundcontact || _cnode.isgroundcontact;

            //update slots' symmetrysupport
            foreach(var slot in _node1.contactSlots)
            {
                var S = slot;
                var node = (S.start == _node1) ? S.end : S.start;
                if (node == _cnode)
                {
                    S.symmetrySupport = t;
                    if(S.clonned != null)
                    S.clonned.symmetrySupport = t;
                }
            }

            foreach (var slot in _node2.contactSlots)
            {
                var S = slot;
                var node = (S.start == _node2) ? S.end : S.start;
                if (node == _cnode)
                {
                    S.symmetrySupport = t;
                    if (S.clonned != null)
                    S.clonned.symmetrySupport = t;
                }
            }
		}
    }
}
