using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FunctionalSubstructure;
using Tao.OpenGl;

namespace IsolineSegmentation
{
    /// <summary>
    /// The members of the view that only the functional substructure part uses: its shape data,
    /// the component parts shown, and the shapes synthesized from them.
    /// </summary>
    public partial class MeshView
    {
        public static List<ComponentGraph> spatialgraphs = new List<ComponentGraph>();

        public List<List<CuboidMeshComponent>> synthesizedCuboidMeshComponents = new List<List<CuboidMeshComponent>>();

        /// <summary>The connected pieces of the opened mesh, and those picked for grouping.</summary>
        public List<MeshComponent> meshComponents = new List<MeshComponent>();
        public List<MeshComponent> pickedComponents = new List<MeshComponent>();

        /// <summary>The parts drawn: a browsed shape or the current synthesized one.</summary>
        private List<CuboidMeshComponent> shownComponents = null;
        private int currentModel = 0;

        private static Color[] partColors = { Color.SteelBlue, Color.Goldenrod, Color.SeaGreen, Color.IndianRed, Color.MediumPurple, Color.Chocolate };

        /// <summary>Adds the graph of every *.graph file in the folder to spatialgraphs.</summary>
        public static void LoadSpatialGraphs(string folder)
        {
            foreach (string file in Directory.GetFiles(folder, "*.graph"))
                spatialgraphs.Add(ComponentGraph.Load(file));
        }

        /// <summary>A part of the node read from its mesh file, with its slots as they were loaded.</summary>
        private static CuboidMeshComponent NewComponent(ComponentGraphNode node)
        {
            CuboidMeshComponent c = new CuboidMeshComponent(node, node.meshfile);
            c.ResetSlots();
            return c;
        }

        /// <summary>The node itself, or for a supernode the nodes it was merged from.</summary>
        private static List<ComponentGraphNode> Leaves(ComponentGraphNode node)
        {
            return node.kids == null ? new List<ComponentGraphNode> { node } : node.kids.SelectMany(Leaves).ToList();
        }

        private static Slot ContactSlot(ComponentGraphNode node, ComponentGraphNode other)
        {
            return node.contactSlots.Find(s => s.start == other || s.end == other);
        }

        public void LoadComponentGraph2Mesh(ComponentGraph graph)
        {
            shownComponents = graph.nodes.Select(NewComponent).ToList();
        }

        public void Clear()
        {
            shownComponents = null;
            synthesizedCuboidMeshComponents.Clear();
            currentModel = 0;
            meshComponents.Clear();
            pickedComponents.Clear();
            Refresh();
        }

        /// <summary>Splits the opened mesh into its connected pieces.</summary>
        public void DividMeshIntoCompnents()
        {
            MyGeometry.Mesh mesh = meshRecord.Mesh;
            int[] piece = Enumerable.Repeat(-1, mesh.VertexCount).ToArray();
            int[] local = new int[mesh.VertexCount];
            List<List<int>> vindex = new List<List<int>>();
            for (int v = 0; v < mesh.VertexCount; v++)
            {
                if (piece[v] != -1) continue;
                List<int> verts = new List<int> { v };
                piece[v] = vindex.Count;
                for (int i = 0; i < verts.Count; i++)
                {
                    local[verts[i]] = i;
                    foreach (int w in mesh.AdjVV[verts[i]])
                        if (piece[w] == -1)
                        {
                            piece[w] = vindex.Count;
                            verts.Add(w);
                        }
                }
                vindex.Add(verts);
            }
            List<List<int>> findex = vindex.Select(l => new List<int>()).ToList();
            foreach (int v in mesh.FaceIndex)
                findex[piece[v]].Add(local[v]);

            meshComponents = new List<MeshComponent>();
            pickedComponents.Clear();
            for (int k = 0; k < vindex.Count; k++)
            {
                List<double> vpos = vindex[k].SelectMany(v => new double[] { mesh.VertexPos[v * 3], mesh.VertexPos[v * 3 + 1], mesh.VertexPos[v * 3 + 2] }).ToList();
                MeshComponent c = new MeshComponent(vindex[k], vpos, findex[k]);
                c.index = k;
                meshComponents.Add(c);
            }
            Program.OutputText("# components: " + meshComponents.Count, true);
        }

        /// <summary>Picks or unpicks the component under the window point (y up).</summary>
        private void PickComponent(MyGeometry.Vector2d u)
        {
            int v = PickSelectedVertexByPoint(u);
            MeshComponent c = meshComponents.Find(m => Array.IndexOf(m.vertexIndex, v) >= 0);
            if (c != null && !pickedComponents.Remove(c))
                pickedComponents.Add(c);
        }

        /// <summary>A left click picks a component; a right click opens the main form's menu.</summary>
        private void ComponentGroupingClick(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
                Program.GetFormMain().GetContextMenuStrip().Show(this, e.Location);
            else
                PickComponent(currMousePosition);
            Refresh();
        }

        /// <summary>Merges the picked components into one.</summary>
        public void GroupComponents()
        {
            if (pickedComponents.Count < 2) return;
            List<int> vindex = new List<int>(), findex = new List<int>();
            List<double> vpos = new List<double>();
            foreach (MeshComponent c in pickedComponents)
            {
                int offset = vindex.Count;
                vindex.AddRange(c.vertexIndex);
                vpos.AddRange(c.vertexPos);
                findex.AddRange(c.faceIndex.Select(f => f + offset));
                meshComponents.Remove(c);
            }
            MeshComponent merged = new MeshComponent(vindex, vpos, findex);
            merged.index = pickedComponents[0].index;
            meshComponents.Add(merged);
            pickedComponents.Clear();
            Program.OutputText("# components: " + meshComponents.Count, true);
        }

        /// <summary>
        /// For each anchor, a new shape: idl with each of its symmetry triplets replaced by the
        /// anchor's first triplet of the same functionality. The anchor's pair is scaled about its
        /// slot with the shared part (x and z by the shared parts' ratio, y by the pair's height
        /// ratio) and moved so that its slot centres meet those of idl's pair.
        /// </summary>
        public void TripletsGraphReshuffle(ComponentGraph idl, List<ComponentGraph> anchors)
        {
            foreach (ComponentGraph anchor in anchors)
            {
                List<CuboidMeshComponent> shape = idl.nodes.Select(NewComponent).ToList();
                bool changed = false;
                foreach (SymmetryTriplet t in idl.symmtryTriplets)
                {
                    SymmetryTriplet ta = anchor.symmtryTriplets.Find(a => a.functionality == t.functionality);
                    List<ComponentGraphNode> old = Leaves(t.nodes[0]).Concat(Leaves(t.nodes[1])).ToList();
                    // A pair whose parts an earlier (merged) triplet replaced is left alone.
                    if (ta == null || old.Any(n => !shape.Exists(c => c.node == n))) continue;
                    shape.RemoveAll(c => old.Contains(c.node));
                    for (int i = 0; i < 2; i++)
                    {
                        List<CuboidMeshComponent> parts = Leaves(ta.nodes[i]).Select(NewComponent).ToList();
                        MyGeometry.Vector3d from = ContactSlot(ta.nodes[i], ta.nodes[2]).center;
                        MyGeometry.Vector3d to = ContactSlot(t.nodes[i], t.nodes[2]).center;
                        MyGeometry.Matrix4d S = MyGeometry.Matrix4d.IdentityMatrix();
                        S[0, 0] = t.nodes[2].scale.x / ta.nodes[2].scale.x;
                        S[1, 1] = t.nodes[i].scale.y / ta.nodes[i].scale.y;
                        S[2, 2] = t.nodes[2].scale.z / ta.nodes[2].scale.z;
                        MyGeometry.Matrix4d T = MyGeometry.Matrix4d.TranslationMatrix(to) * S * MyGeometry.Matrix4d.TranslationMatrix(-from);
                        foreach (CuboidMeshComponent p in parts)
                            p.Transform(T);
                        shape.AddRange(parts);
                    }
                    changed = true;
                }
                if (changed)
                    synthesizedCuboidMeshComponents.Add(shape);
            }
            if (synthesizedCuboidMeshComponents.Count > 0)
            {
                currentModel = 0;
                shownComponents = synthesizedCuboidMeshComponents[0];
            }
        }

        public void PrevModel()
        {
            ShowModel(currentModel - 1);
        }

        public void NextModel()
        {
            ShowModel(currentModel + 1);
        }

        /// <summary>Shows the synthesized shape at index i, wrapping at both ends.</summary>
        private void ShowModel(int i)
        {
            int count = synthesizedCuboidMeshComponents.Count;
            if (count == 0) return;
            currentModel = (i % count + count) % count;
            shownComponents = synthesizedCuboidMeshComponents[currentModel];
            Refresh();
        }

        public static MyGeometry.Vector3d[] GetBoundingBoxCenterAndScale(List<CuboidMeshComponent> components)
        {
            MyGeometry.Vector3d pmax = new MyGeometry.Vector3d(double.MinValue, double.MinValue, double.MinValue);
            MyGeometry.Vector3d pmin = new MyGeometry.Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
            foreach (CuboidMeshComponent c in components)
            {
                pmax = MyGeometry.Vector3d.Max(pmax, c.mesh.maxCoord);
                pmin = MyGeometry.Vector3d.Min(pmin, c.mesh.minCoord);
            }
            return new MyGeometry.Vector3d[] { (pmin + pmax) / 2.0, pmax - pmin };
        }

        /// <summary>
        /// Draws the shown parts, and in grouping mode the mesh components (picked ones in red).
        /// With camera set, first sets up the view's camera, as OnPaint does for a mesh.
        /// </summary>
        private void DrawSubstructure(bool camera)
        {
            if (camera)
            {
                if (shownComponents == null) return;
                InitMatrix();
                Gl.glPushMatrix();
                Gl.glMultMatrixd((ball.GetMatrix() * currTransformation).Transpose().ToArray());
            }
            if (shownComponents != null)
                for (int i = 0; i < shownComponents.Count; i++)
                    DrawFaces(shownComponents[i].mesh.VertexPos, shownComponents[i].mesh.FaceIndex, shownComponents[i].mesh.FaceNormal, partColors[i % partColors.Length]);
            if (currentMode == EnumOperationMode.ComponentGrouping)
                foreach (MeshComponent c in meshComponents)
                    DrawFaces(c.vertexPos, c.faceIndex, null, pickedComponents.Contains(c) ? Color.Red : partColors[c.index % partColors.Length]);
            if (camera) Gl.glPopMatrix();
        }

        /// <summary>Triangles in one colour; lit by the face normals when given.</summary>
        private void DrawFaces(double[] pos, int[] faces, double[] normals, Color c)
        {
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            if (normals != null) Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glBegin(Gl.GL_TRIANGLES);
            for (int f = 0; f < faces.Length; f++)
            {
                if (normals != null && f % 3 == 0) Gl.glNormal3d(normals[f], normals[f + 1], normals[f + 2]);
                Gl.glVertex3d(pos[faces[f] * 3], pos[faces[f] * 3 + 1], pos[faces[f] * 3 + 2]);
            }
            Gl.glEnd();
            Gl.glDisable(Gl.GL_LIGHTING);
        }
    }
}
