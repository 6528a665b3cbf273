/*
 * Tests that the component-graph loader, symmetry triplets, polygon and proxy cloning, handle
 * metaphors, shape synthesis, form handlers and mesh splitting behave as expected on the shipped
 * shapes beside the test binaries. Graphs come from the Shape helpers, and GetSymmetryTriplets
 * must run before ComputeNodeFunctionalities or TripletsGraphReshuffle reads their triplets. The
 * tests share the single form and mesh view from App.Form, and App.Get and App.Call reach that
 * form's members by name. Most tests that synthesize or browse clear the view at the end, so the
 * next test starts with no results and no shown components.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FunctionalSubstructure;
using IsolineSegmentation;
using MyGeometry;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so the tests that share App.Form
    /// never touch it at the same time.
    /// </summary>
    [Collection("App")]
    public class SubstructureTests
    {
        static ComponentGraph Shape(string name)
        {
            // Graphs are read from the shapes folder under the base directory, where their part
            // meshes sit too.
            return ComponentGraph.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shapes", name + ".graph"));
        }

        /// <summary>A shipped shape's graph with more lines; written beside shapes/, so its parts are still found.</summary>
        static ComponentGraph Shape(string name, params string[] more)
        {
            // The copy is written one level up from shapes/ and is overwritten on each call, so
            // every graph built this way is read from a fresh file.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + "_more.graph");
            // Only the shipped lines are rewritten, so a part reference such as " table_top.obj"
            // becomes " shapes/table_top.obj". The appended lines are added after the Select, so
            // they must already carry the shapes/ prefix themselves.
            File.WriteAllLines(file, File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shapes", name + ".graph"))
                .Select(l => l.Replace(" " + name + "_", " shapes/" + name + "_")).Concat(more));
            return ComponentGraph.Load(file);
        }

        /// <summary>The table with a shelf at y -0.3 held by all four legs.</summary>
        static ComponentGraph TableWithShelf()
        {
            // The shelf node reuses the top's mesh, and one Underneath edge and one slot join it
            // to each of nodes 1 to 4, which are the four legs.
            ComponentGraph table = Shape("table", "node 5 shelf shapes/table_top.obj 0 -0.3 0 0.8 0.05 0.5 false",
                "edge 1 5 Underneath false", "edge 2 5 Underneath false", "edge 3 5 Underneath false", "edge 4 5 Underneath false",
                "slot 1 5 4 -0.35 -0.3 0.2", "slot 2 5 5 0.35 -0.3 0.2", "slot 3 5 6 -0.35 -0.3 -0.2", "slot 4 5 7 0.35 -0.3 -0.2");
            // Triplets are built here, so callers can read symmtryTriplets straight away.
            table.GetSymmetryTriplets();
            return table;
        }

        /// <summary>A unit square at height z, with its 2D corners and their 3D places.</summary>
        static Polygon Square(double z)
        {
            // The 2D corners are raised by z in y, so Square(1) has 2D corners (0,1), (1,1), (1,2)
            // and (0,2), while its 3D corners lie in the plane z = 1.
            double[] xs = { 0, 1, 1, 0 }, ys = { 0, 0, 1, 1 };
            Polygon square = new Polygon(Enumerable.Range(0, 4).Select(i => new Point2(new Vector2d(xs[i], ys[i] + z))).ToList());
            square.points3.AddRange(Enumerable.Range(0, 4).Select(i => new Point3(new Vector3d(xs[i], ys[i], z))));
            return square;
        }

        /// <summary>
        /// Axis-aligned box test against the mesh's min and max corners; the 1e-9 margin lets a
        /// slot centre that lies exactly on a face still count as inside.
        /// </summary>
        static bool Inside(Vector3d p, Mesh m)
        {
            double e = 1e-9;
            return p.x >= m.minCoord.x - e && p.y >= m.minCoord.y - e && p.z >= m.minCoord.z - e
                && p.x <= m.maxCoord.x + e && p.y <= m.maxCoord.y + e && p.z <= m.maxCoord.z + e;
        }

        /// <summary>
        /// Each part taken from an anchor touches one of idl's parts at each of its slots, and the
        /// new shape stands on idl's floor.
        /// </summary>
        static void AssertSlotsTouch(List<CuboidMeshComponent> shape, ComponentGraph idl)
        {
            // The floor is the lowest node bottom, pos.y minus half of scale.y. A table leg at y
            // -0.175 with height 0.4 gives -0.375, and the new shape's lowest mesh point must
            // match that to nine places.
            Assert.Equal(idl.nodes.Min(n => n.pos.y - n.scale.y / 2), shape.Min(c => c.mesh.minCoord.y), 9);
            // Only parts brought in from the other shapes are checked, since idl's own parts keep
            // their original contacts.
            foreach (CuboidMeshComponent c in shape.Where(c => !idl.nodes.Contains(c.node)))
                foreach (Slot s in c.node.contactSlots)
                {
                    // A slot centre must lie inside the part itself and also inside at least one
                    // part kept from idl.
                    Assert.True(Inside(s.center, c.mesh));
                    Assert.Contains(shape, d => idl.nodes.Contains(d.node) && Inside(s.center, d.mesh));
                }
        }

        [Fact]
        public void LoaderReadsNodesEdgesAndSlotsOfAShippedShape()
        {
            ComponentGraph table = Shape("table");
            Assert.Equal("table", table.classname);
            Assert.Equal("table.obj", table.meshfile);
            Assert.Equal(5, table.nodes.Count);
            Assert.Equal(6, table.edges.Count);
            ComponentGraphNode top = table.nodes[0], leg = table.nodes[1];
            Assert.Equal("leg_front_left", leg.name);
            Assert.True(leg.isgroundcontact && !top.isgroundcontact);
            Assert.True(File.Exists(leg.meshfile));
            // A leg 0.4 tall centred at y -0.175 spans -0.375 to 0.025. Its top at 0.025 is where
            // the slot centre is expected further down.
            Assert.Equal(new Vector3d(-0.35, -0.175, 0.2), leg.pos);
            Assert.Equal(0.4, leg.scale.y);
            // edges and slots are held by both ends
            Assert.Equal(4, top.edges.Count);
            // The second of the leg's two edges is the Symmetry edge to node 2.
            Assert.Equal(2, leg.edges.Count);
            Assert.Equal(ComponentEdgeType.Symmetry, leg.edges[1].type);
            Assert.Same(table.nodes[2], leg.edges[1].end);
            Assert.Equal(4, top.contactSlots.Count);
            // The leg has one slot, and the same slot appears in the top's list, because slots are
            // stored at both ends.
            Slot slot = leg.contactSlots.Single();
            Assert.Contains(slot, top.contactSlots);
            Assert.Equal(4, slot.contactPoints.Count);
            Assert.Equal(0.025, slot.center.y, 9);
            Assert.Equal(-0.35, slot.center.x, 9);
        }

        [Fact]
        public void TripletsOfShippedShapesAreTheirSymmetricPairsAndTheirMerge()
        {
            ComponentGraph chair = Shape("chair");
            chair.GetSymmetryTriplets();
            // The chair yields two triplets, a supportive one and then an anti_supportive one.
            Assert.Equal(new[] { Functionality.supportive, Functionality.anti_supportive }, chair.symmtryTriplets.Select(t => t.functionality).ToArray());
            // A triplet lists the symmetric pair first and then the node that both of them touch.
            Assert.Equal(new[] { "leg_left", "leg_right", "seat" }, chair.symmtryTriplets[0].nodes.Select(n => n.name));

            // the table's two leg pairs merge into one triplet of supernodes, put first
            ComponentGraph table = Shape("table");
            table.GetSymmetryTriplets();
            // The two leg pairs make two triplets, and their merge makes a third, so there are
            // three.
            Assert.Equal(3, table.symmtryTriplets.Count);
            SymmetryTriplet merged = table.symmtryTriplets[0];
            Assert.Equal(2, merged.kidsTriplets.Count);
            Assert.All(table.symmtryTriplets, t => Assert.Equal(Functionality.supportive, t.functionality));
            ComponentGraphNode left = merged.nodes[0];
            Assert.Equal(new[] { "leg_front_left", "leg_back_left" }, left.kids.Select(n => n.name));
            // The left supernode sits midway between the front leg at z 0.2 and the back leg at z
            // -0.2. Its z size of 0.45 covers both legs, while its height stays the leg's 0.4.
            Assert.Equal(-0.35, left.pos.x, 9);
            Assert.Equal(0, left.pos.z, 9);
            Assert.Equal(0.45, left.scale.z, 9);
            Assert.Equal(0.4, left.scale.y, 9);
            Slot superslot = left.contactSlots.Single();
            Assert.Same(table.nodes[0], superslot.end);
            // The superslot pools the four contact points of each leg's slot, giving eight.
            Assert.Equal(8, superslot.contactPoints.Count);
        }

        [Fact]
        public void BothLegPairsMergeOnTheTopAndOnTheShelf()
        {
            ComponentGraph table = TableWithShelf();
            // Each of the two neighbours, top and shelf, gets two pair triplets and one merged
            // triplet, which makes six. The two merged ones come first, shelf before top.
            Assert.Equal(6, table.symmtryTriplets.Count);
            Assert.Equal(new[] { "shelf", "top" }, table.symmtryTriplets.Take(2).Select(t => t.nodes[2].name));
        }

        [Fact]
        public void ASuperslotPoolsOnlyTheContactsWithItsOwnNeighbour()
        {
            ComponentGraph table = TableWithShelf();
            ComponentGraphNode left = table.symmtryTriplets[0].nodes[0];
            Assert.Equal(2, left.contactSlots.Count);
            // The top slot's centre is at the leg top, 0.025, and the shelf slot's centre is at
            // the shelf height of -0.3 given in TableWithShelf.
            foreach (Slot s in left.contactSlots)
                Assert.Equal(s.end.name == "top" ? 0.025 : -0.3, s.center.y, 9);
        }

        [Fact]
        public void ANodeKeepsTheRolesOfAllItsTriplets()
        {
            // The two added Contact edges put node 4 into a second triplet, so it must keep both
            // roles, in triplet order.
            ComponentGraph chair = Shape("chair", "edge 4 1 Contact false", "edge 5 1 Contact false");
            chair.GetSymmetryTriplets();
            chair.ComputeNodeFunctionalities();
            Assert.Equal(new[] { Functionality.anti_supportive, Functionality.contacting }, chair.nodes[4].functionalities.ToArray());
        }

        [Fact]
        public void APolygonCloneHasItsOwnCornersAndEdges()
        {
            Polygon square = Square(0);
            Polygon copy = (Polygon)square.Clone();
            Assert.Equal(4, copy.linesegments.Count);
            // The clone's first segment starts at corner 1. Only positions are compared, because
            // the clone's corners are its own objects.
            Assert.Equal(square.points[1].pos, copy.linesegments[0].v.pos);
            Assert.Equal(square.points3[1].pos, copy.linesegments[0].v3.pos);
        }

        [Fact]
        public void AProxyFromCornerListsClonesOntoItsOwnCorners()
        {
            Polygon bot = Square(0), top = Square(1);
            // The eight corners are given as the bottom outline followed by the top outline.
            PolyProxy box = new PolyProxy(bot.points.Concat(top.points).ToList(), bot.points3.Concat(top.points3).ToList());
            PolyProxy copy = (PolyProxy)box.Clone();
            for (int f = 0; f < 6; f++)
                for (int j = 0; j < 4; j++)
                {
                    Assert.Equal(box.polygons[f].points3[j].pos, copy.polygons[f].points3[j].pos);
                    // Every corner of every cloned face must be one of the clone's own points3,
                    // not a corner of the original.
                    Assert.Contains(copy.polygons[f].points3[j], copy.points3);
                }
        }

        [Fact]
        public void AProxyFromTwoOutlinesHasOneFacePerSide()
        {
            Assert.Equal(6, PolyProxy.MakePolyProxy(Square(0), Square(1)).polygons.Count);
        }

        [Fact]
        public void MovingAHandleMovesItsRotationCircle()
        {
            RigidTransMetaphor handle = new RigidTransMetaphor(new Vector3d());
            RotationMetaphor turn = new RotationMetaphor(new Vector3d(), new Vector3d(0, 0, 1), 1, 4);
            handle.AddMetaphor(turn);
            handle.Translate(new Vector3d(2, 0, 0));
            handle.TranslateUpdate();
            // The circle's first point ends at (3,0,0) after the handle moves 2 along x. The move
            // reaches the attached rotation circle only through TranslateUpdate.
            Assert.Equal(new Vector3d(3, 0, 0), turn.points[0]);
        }

        [Fact]
        public void SynthesisOnTwoShapesReplacesLegsSoThatTheyMeetTheSeatAndStepsThroughResults()
        {
            MeshView view = App.Form.GetMeshView();
            ComponentGraph chair = Shape("chair"), table = Shape("table");
            chair.GetSymmetryTriplets();
            table.GetSymmetryTriplets();
            // Clear drops anything left from earlier tests, so index 0 below is this test's first
            // result.
            view.Clear();
            view.TripletsGraphReshuffle(chair, new List<ComponentGraph> { table });
            // With one other shape, one result is produced with the chair as the base.
            List<CuboidMeshComponent> shape = view.synthesizedCuboidMeshComponents.Single();
            AssertSlotsTouch(shape, chair);
            // the chair keeps seat, back and arms and stands on the table's four legs, fitted
            // between its seat and the floor at its leg panels
            Assert.Equal(new[] { "seat", "back", "arm_left", "arm_right" }, shape.Where(c => chair.nodes.Contains(c.node)).Select(c => c.node.name));
            List<CuboidMeshComponent> legs = shape.Where(c => table.nodes.Contains(c.node)).ToList();
            Assert.Equal(4, legs.Count);
            foreach (CuboidMeshComponent leg in legs)
            {
                // Each leg from the table spans y -0.43 to -0.03, a height of 0.4. The check on
                // the absolute x centre covers the legs on both sides.
                Assert.Equal(-0.03, leg.mesh.maxCoord.y, 9);
                Assert.Equal(-0.43, leg.mesh.minCoord.y, 9);
                Assert.Equal(0.22, Math.Abs((leg.mesh.maxCoord.x + leg.mesh.minCoord.x) / 2), 9);
            }

            view.TripletsGraphReshuffle(table, new List<ComponentGraph> { chair });
            // Results accumulate, so the second synthesis is at index 1, and it keeps three parts.
            shape = view.synthesizedCuboidMeshComponents[1];
            AssertSlotsTouch(shape, table);
            Assert.Equal(3, shape.Count);
            // A new synthesis leaves the first result on show.
            Assert.Same(view.synthesizedCuboidMeshComponents[0], App.Get<List<CuboidMeshComponent>>(view, "shownComponents"));
            view.NextModel();
            Assert.Same(shape, App.Get<List<CuboidMeshComponent>>(view, "shownComponents"));
            // stepping wraps at both ends
            view.NextModel();
            Assert.Same(view.synthesizedCuboidMeshComponents[0], App.Get<List<CuboidMeshComponent>>(view, "shownComponents"));
            view.PrevModel();
            Assert.Same(shape, App.Get<List<CuboidMeshComponent>>(view, "shownComponents"));
            view.Clear();
            Assert.Empty(view.synthesizedCuboidMeshComponents);
            Assert.Null(App.Get<List<CuboidMeshComponent>>(view, "shownComponents"));
        }

        [Fact]
        public void SynthesisOnThreeShapesMakesTwoShapesPerShape()
        {
            MeshView view = App.Form.GetMeshView();
            // Each of the three shapes acts once as the base, with the other two as sources.
            List<ComponentGraph> shapes = new[] { "chair", "table", "stool" }.Select(Shape).ToList();
            shapes.ForEach(g => g.GetSymmetryTriplets());
            view.Clear();
            foreach (ComponentGraph idl in shapes)
            {
                view.TripletsGraphReshuffle(idl, shapes.Where(g => g != idl).ToList());
                // Each call adds two results, one for each other shape, so only the last two are
                // checked against the current base.
                foreach (List<CuboidMeshComponent> shape in view.synthesizedCuboidMeshComponents.Skip(view.synthesizedCuboidMeshComponents.Count - 2))
                    AssertSlotsTouch(shape, idl);
            }
            // Three bases with two results each give six.
            Assert.Equal(6, view.synthesizedCuboidMeshComponents.Count);
            view.Clear();
        }

        [Fact]
        public void ThumbnailClicksRegisterShapesForSynthesis()
        {
            FormMain form = App.Form;
            // The form is shown so its thumbnail controls exist before they are counted and
            // clicked.
            form.Show();
            ThumbnailsSequence thumbnails = App.Get<ThumbnailsSequence>(form, "flpThumbnails");
            TextBox output = App.Get<TextBox>(form, "textBoxOutputText");
            Assert.Equal(3, thumbnails.Controls.Count);
            Func<int, string> click = i =>
            {
                output.Text = "";
                App.Call(thumbnails, "Thumbnail_Click", thumbnails.Controls[i], EventArgs.Empty);
                return output.Text;
            };
            Func<string> synthesize = () =>
            {
                output.Text = "";
                App.Call(form, "toolStripButton_3Synthesize_Click", null, null);
                return output.Text;
            };

            Assert.Contains("selected object, index = 0", click(0));
            // With one shape selected, synthesis refuses to run.
            Assert.Contains("please select at least 2", synthesize());
            // Clicking an already selected thumbnail is rejected, so the selection still holds one
            // shape.
            Assert.Contains("already in list", click(0));
            click(2);
            // Two selected shapes report two meshes, and three report six further down.
            Assert.Contains("# mesh generated: 2", synthesize());
            // the selection starts anew after a synthesis
            Assert.Contains("index = 0", click(1));
            click(0);
            click(2);
            Assert.Contains("# mesh generated: 6", synthesize());
            form.GetMeshView().Clear();
        }

        [Fact]
        public void AnImageWithNoShapeGetsNoThumbnail()
        {
            string dir = Path.Combine(Path.GetTempPath(), "thumbnails");
            string images = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "model_images");
            Directory.CreateDirectory(Path.Combine(dir, "model_images"));
            // The image named none is a copy of the stool picture, but its name matches no shape.
            foreach (string name in new[] { "chair", "none", "table" })
                File.Copy(Path.Combine(images, name == "none" ? "stool.png" : name + ".png"), Path.Combine(dir, "model_images", name + ".png"), true);
            Assert.NotNull(App.Form); // which loads the shipped shapes
            string cwd = Environment.CurrentDirectory;
            // The new form loads with the temp folder as its working directory. The finally block
            // restores that directory whether or not the asserts pass.
            Environment.CurrentDirectory = dir;
            try
            {
                using (FormMain shown = new FormMain())
                {
                    App.Call(shown, "FormMain_Load", shown, EventArgs.Empty);
                    // Only the chair and table images yield a graph and a thumbnail, so both
                    // counts are two.
                    Assert.Equal(2, App.Get<List<ComponentGraph>>(shown, "_all_shapes").Count);
                    Assert.Equal(2, App.Get<ThumbnailsSequence>(shown, "flpThumbnails").Controls.Count);
                }
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void D0AndD9BrowseTheShippedShapes()
        {
            FormMain form = App.Form;
            // Browsing starts from these three loaded shapes.
            Assert.Equal(3, MeshView.spatialgraphs.Count);
            List<ComponentGraph> seen = new List<ComponentGraph>();
            foreach (Keys key in new[] { Keys.D0, Keys.D0, Keys.D0, Keys.D0, Keys.D9, Keys.D9, Keys.D9 })
            {
                App.Call(form, "FormMain_KeyDown", form, new KeyEventArgs(key));
                List<CuboidMeshComponent> shown = App.Get<List<CuboidMeshComponent>>(form.GetMeshView(), "shownComponents");
                // The shown graph is found through the node of its first component. The next line
                // then checks that every node of that graph is shown, in node order.
                ComponentGraph graph = MeshView.spatialgraphs.Single(g => g.nodes.Contains(shown[0].node));
                Assert.Equal(graph.nodes, shown.Select(c => c.node));
                seen.Add(graph);
            }
            // three steps either way show all three shapes; the fourth D0 wraps round
            Assert.Equal(3, seen.Take(3).Distinct().Count());
            // The fourth D0 shows the same graph as the first one, and the three D9 presses again
            // show three different graphs.
            Assert.Same(seen[0], seen[3]);
            Assert.Equal(3, seen.Skip(4).Distinct().Count());
            form.GetMeshView().Clear();
        }

        [Fact]
        public void MeshIsSplitIntoItsPiecesAndPickedPiecesAreGrouped()
        {
            // CloseAll runs first so the view starts with no mesh or components left from earlier
            // tests, and again at the end so none remain.
            App.CloseAll();
            MeshView view = App.Form.GetMeshView();
            // The three pieces in this file have four vertices and twelve face indices each.
            App.Call(App.Form, "LoadMesh", App.DataPath("pieces.obj"));
            Mesh mesh = view.MeshRecord.Mesh;
            Assert.Equal(3, view.meshComponents.Count);
            foreach (MeshComponent c in view.meshComponents)
            {
                Assert.Equal(4, c.vertexIndex.Length);
                Assert.Equal(12, c.faceIndex.Length);
                // A component's face indices are local to its vertexIndex. Mapped through it, they
                // must equal the mesh's face list from offset index × 12.
                for (int i = 0; i < c.faceIndex.Length; i++)
                    Assert.Equal(mesh.FaceIndex[c.index * 12 + i], c.vertexIndex[c.faceIndex[i]]);
            }
            view.pickedComponents.Add(view.meshComponents[0]);
            view.pickedComponents.Add(view.meshComponents[2]);
            App.Call(App.Form, "groupComponentsToolStripMenuItem_Click", null, null);
            // Grouping pieces 0 and 2 leaves two components, puts the merge after the untouched
            // piece and empties the picks.
            Assert.Equal(2, view.meshComponents.Count);
            Assert.Empty(view.pickedComponents);
            MeshComponent merged = view.meshComponents[1];
            // The merged piece owns vertices 0–3 from piece 0 and 8–11 from piece 2. Its faces are
            // the mesh's first twelve indices followed by those from 24 on.
            Assert.Equal(new[] { 0, 1, 2, 3, 8, 9, 10, 11 }, merged.vertexIndex.OrderBy(v => v));
            Assert.Equal(mesh.FaceIndex.Take(12).Concat(mesh.FaceIndex.Skip(24)), merged.faceIndex.Select(f => merged.vertexIndex[f]));
            // Positions hold three coordinates per vertex, so entry i is coordinate i % 3 of local
            // vertex i / 3. For example, i = 4 is the y of the second vertex.
            for (int i = 0; i < merged.vertexPos.Length; i++)
                Assert.Equal(mesh.VertexPos[merged.vertexIndex[i / 3] * 3 + i % 3], merged.vertexPos[i]);
            App.CloseAll();
        }
    }
}
