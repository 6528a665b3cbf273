using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using IsolineSegmentation;
using MyGeometry;
using Xunit;

namespace Tests
{
    /// <summary>Segmentation into parts by cut rings, ring picking and the symmetry sketch.</summary>
    [Collection("App")]
    public class SegmentationTests
    {
        /// <summary>Shows the segmenter's mesh in the main window's view, turned by rotation.</summary>
        private static MeshView ShowInView(IsolineSegmenter s, Matrix4d rotation)
        {
            MeshRecord rec = new MeshRecord(s.mesh);
            rec.IsoSegmenter = s;
            rec.AlgorithmObjects.Add(s);
            rec.CurrentTransformation = rotation;
            App.Form.Show();
            MeshView view = App.Form.GetMeshView();
            view.MeshRecord = rec;
            view.Refresh();
            Application.DoEvents();
            return view;
        }

        private static void Release(MeshView view)
        {
            view.CurrentMode = MeshView.EnumOperationMode.Viewing;
            view.MeshRecord = null;
        }

        /// <summary>Window position of a point in the view as drawn, in mouse coordinates (y down).</summary>
        private static System.Drawing.Point OnScreen(MeshView view, Vector3d p)
        {
            view.ObtainGLProjector();
            Vector3d w = App.Get<OpenGLProjector>(view, "glProjector").Project(new[] { p.x, p.y, p.z }, 0);
            return new System.Drawing.Point((int)Math.Round(w.x), view.Height - (int)Math.Round(w.y));
        }

        private static double Depth(MeshView view, Vector3d p)
        {
            view.ObtainGLProjector();
            return App.Get<OpenGLProjector>(view, "glProjector").Project(new[] { p.x, p.y, p.z }, 0).z;
        }

        private static void Mouse(MeshView view, string handler, System.Drawing.Point at)
        {
            App.Call(view, handler, new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
        }

        [Fact]
        public void LimbsAreCutIntoTheAskedNumberOfParts()
        {
            IsolineSegmenter s = SegmenterTests.Build("limbs.obj", IsolineSegmenter.Algorithm.ShapeCorrespondence);
            s.RunSegmentation(2);
            Assert.Single(s.allFinalRings);
            SegmenterTests.AssertLabelsCoverEveryFace(s, 2);

            s.RunSegmentation(4);
            Assert.Equal(3, s.allFinalRings.Count);
            SegmenterTests.AssertLabelsCoverEveryFace(s, 4);
            // each arm and the head is a part of its own: a ring closes around each
            int[] labels = App.Get<int[]>(s, "segFaceIndex");
            int body = labels.GroupBy(l => l).OrderByDescending(g => g.Count()).First().Key;
            Assert.All(labels.Where(l => l != body).GroupBy(l => l), g => Assert.True(g.Count() < labels.Length / 4));

            // more parts than there are rings: the segmentation stays as it was
            var rings = new List<IsolineSegmenter.Isoline>(s.allFinalRings);
            s.RunSegmentation(s.allCandidateRings.Count + 2);
            Assert.Equal(rings, s.allFinalRings);
            Assert.Equal(labels, App.Get<int[]>(s, "segFaceIndex"));
        }

        [Fact]
        public void ACoarseMeshWhosePartsAreAllTooSmallStaysOnePart()
        {
            IsolineSegmenter s = SegmenterTests.Build("waist.obj", IsolineSegmenter.Algorithm.ShapeCorrespondence);
            // the ring at the waist leaves two parts of 16 faces, both dissolved as too small
            Assert.True(System.Threading.Tasks.Task.Run(() => s.RunSegmentation(2)).Wait(TimeSpan.FromSeconds(60)));
            Assert.Single(s.allFinalRings);
            SegmenterTests.AssertLabelsCoverEveryFace(s, 1);
        }

        [Fact]
        public void ClickingACutRingInPickingModeRemovesItAndJoinsItsParts()
        {
            IsolineSegmenter s = SegmenterTests.Build("limbs.obj", IsolineSegmenter.Algorithm.ShapeCorrespondence);
            s.RunSegmentation(4);
            // seen from behind, so the click has to be mapped through the view's own turn
            MeshView view = ShowInView(s, Matrix4d.RotationMatrix(new Vector3d(0, 1, 0), 2.6));
            try
            {
                // the left arm's ring, clicked on its segment nearest to the eye
                IsolineSegmenter.Isoline ring = s.allFinalRings.OrderBy(r => r.centroid.x).First();
                view.CurrentMode = MeshView.EnumOperationMode.Picking;
                System.Drawing.Point at = ring.segments.Select(g => (g.P1 + g.P2) / 2)
                    .OrderBy(c => Depth(view, c)).Select(c => OnScreen(view, c)).First();
                Mouse(view, "OnMouseDown", at);
                Mouse(view, "OnMouseUp", at);

                Assert.DoesNotContain(ring, s.allFinalRings);
                Assert.DoesNotContain(ring, s.allCandidateRings);
                Assert.Equal(2, s.allFinalRings.Count);
                SegmenterTests.AssertLabelsCoverEveryFace(s, 3);
            }
            finally
            {
                Release(view);
            }
        }

        [Fact]
        public void AStrokeAlongTheSymmetryPlaneColoursBothSidesAndVotesAcrossIt()
        {
            IsolineSegmenter s = SegmenterTests.Build("quadruped.obj", IsolineSegmenter.Algorithm.IntrinsicSymmetry);
            // seen from above, the plane z = 0 between the left and right legs runs across the view
            MeshView view = ShowInView(s, Matrix4d.RotationMatrix(new Vector3d(1, 0, 0), Math.PI / 2));
            try
            {
                view.CurrentMode = MeshView.EnumOperationMode.Sketching;
                System.Drawing.Point from = OnScreen(view, new Vector3d(-0.25, 0.05, 0));
                System.Drawing.Point to = OnScreen(view, new Vector3d(0.25, 0.05, 0));
                // a click without a drag is no stroke: it leaves the segmenter as it was
                double[] votes = (double[])s.vertexVotes.Clone();
                Mouse(view, "OnMouseDown", from);
                Mouse(view, "OnMouseUp", from);
                Assert.Equal(votes, s.vertexVotes);

                Mouse(view, "OnMouseDown", from);
                for (int x = from.X + 10; x < to.X; x += 10)
                    Mouse(view, "OnMouseMove", new System.Drawing.Point(x, from.Y));
                Mouse(view, "OnMouseUp", to);

                double[] colours = App.Get<double[]>(s, "vtxDisplayColor");
                Func<int, Vector3d> colour = v => new Vector3d(colours, v * 3);
                Mesh m = s.mesh;
                var left = Enumerable.Range(0, m.VertexCount).Where(v => m.VertexPos[v * 3 + 2] > 0.05).ToList();
                var right = Enumerable.Range(0, m.VertexCount).Where(v => m.VertexPos[v * 3 + 2] < -0.05).ToList();
                Assert.NotEmpty(left);
                Assert.NotEmpty(right);
                Assert.All(left, v => Assert.Equal(colour(left[0]), colour(v)));
                Assert.All(right, v => Assert.Equal(colour(right[0]), colour(v)));
                Assert.NotEqual(colour(left[0]), colour(right[0]));

                // the symmetric pairs voted for join points on the two sides
                var pairs = App.Get<IsolineSegmenter.VertexPair[]>(s, "featurePairs");
                byte[] side = App.Get<byte[]>(s, "vertexIndices");
                Assert.NotEmpty(pairs);
                Assert.All(pairs, p => Assert.NotEqual(side[s.FeaturePoints[p.I]], side[s.FeaturePoints[p.J]]));
                Assert.True(s.vertexVotes.Max() > 0);
            }
            finally
            {
                Release(view);
            }
        }
    }
}
