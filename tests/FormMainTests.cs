/*
 * Drives the shared main window through its private handlers and checks tabs, per-tab cameras,
 * drawing, keyboard shortcuts and the segmenter and matching buttons. Every test uses the one
 * window made by App.Form, and the constructor closes all tabs first, so each test starts with no
 * meshes open. Meshes open through the private LoadMesh, and cameras are set and read only through
 * the view's transformation-matrix text, sixteen numbers one per line.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IsolineSegmentation;
using MyGeometry;
using Tao.OpenGl;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Sharing one xUnit collection makes these tests run one at a time rather than in parallel,
    /// which matters because they all use the same window.
    /// </summary>
    [Collection("App")]
    public class FormMainTests
    {
        private readonly FunctionalSubstructure.FormMain form = App.Form;
        private readonly MeshView view;
        private readonly TabControl tabs;

        public FormMainTests()
        {
            view = form.GetMeshView();
            tabs = App.Get<TabControl>(form, "tabControlMain");
            // xUnit makes a new instance per test, so this runs before each test; tabs left over
            // from an earlier test would otherwise shift the tab counts and indices checked here.
            App.CloseAll();
        }

        /// <summary>
        /// App.Call finds LoadMesh by name and argument count; the returned record is whatever the
        /// view shows after the load, which the tests expect to be the new mesh.
        /// </summary>
        private MeshRecord Open(string name)
        {
            App.Call(form, "LoadMesh", App.DataPath(name));
            return view.MeshRecord;
        }

        [Fact]
        public void OpeningMeshesAddsATabPerFileAndSwitchingTabsKeepsEachCamera()
        {
            // The cube's six square faces load as twelve triangles; its camera is turned 0.5
            // radian about y before the second mesh opens, so the two tabs hold different cameras.
            MeshRecord cube = Open("cube.obj");
            Assert.Equal(12, cube.Mesh.FaceCount);
            Matrix4d turned = Matrix4d.RotationMatrix(new Vector3d(0, 1, 0), 0.5);
            LoadCamera(turned);

            MeshRecord tetra = Open("tetra.off");
            Assert.Equal(2, tabs.TabPages.Count);
            // The second mesh gets tab index 1, is tagged with its record and is titled with its
            // full path.
            Assert.Equal(1, tetra.TabIndex);
            Assert.Same(tetra, tabs.SelectedTab.Tag);
            Assert.Equal(App.DataPath("tetra.off"), tabs.SelectedTab.Text);
            // Mono leaves a page of no height where it was made, over the headers
            Assert.True(tabs.SelectedTab.Height > 0);

            // Selecting tab 0 must bring back the cube and its turned camera, and tab 1 the
            // tetrahedron's untouched identity camera.
            tabs.SelectedIndex = 0;
            Assert.Same(cube, view.MeshRecord);
            AssertCamera(turned);
            tabs.SelectedIndex = 1;
            AssertCamera(Matrix4d.IdentityMatrix());
        }

        [Fact]
        public void ClosingATabRemovesItsRecordAndRenumbersTheRest()
        {
            MeshRecord cube = Open("cube.obj");
            MeshRecord tetra = Open("tetra.off");
            // Closing the first tab renumbers the tetrahedron to index 0 and shows it; closing the
            // last tab leaves no record shown.
            tabs.SelectedIndex = 0;
            App.Call(form, "buttonCloseModel_Click", null, null);
            Assert.Single(tabs.TabPages);
            Assert.DoesNotContain(cube, view.meshes);
            Assert.Equal(0, tetra.TabIndex);
            Assert.Same(tetra, view.MeshRecord);

            App.Call(form, "buttonCloseModel_Click", null, null);
            Assert.Empty(view.meshes);
            Assert.Null(view.MeshRecord);
        }

        [Fact]
        public void TheCameraSavedToACamFileLoadsBack()
        {
            Open("cube.obj");
            // A rotation of 1 radian about x times a translation, so both the turning entries and
            // the offset entries must survive the round trip.
            Matrix4d turned = Matrix4d.RotationMatrix(new Vector3d(1, 0, 0), 1.0) * Matrix4d.TranslationMatrix(new Vector3d(0.1, 0, 0));
            LoadCamera(turned);
            string file = Path.GetTempFileName();
            using (StreamWriter sw = new StreamWriter(file))
                view.SaveTransformationMatrix(sw);
            // Resetting to identity first means a later match can only come from reading the saved
            // file back.
            LoadCamera(Matrix4d.IdentityMatrix());
            using (StreamReader sr = new StreamReader(file))
                view.LoadTransformationMatrix(sr);
            AssertCamera(turned);
        }

        [Fact]
        public void TheOpenedMeshIsDrawnInTheViewAndTheEdgesButtonTogglesTheWireframe()
        {
            // The window is shown so the view can draw; MakeCurrent directs the following GL calls
            // to the view's context.
            form.Show();
            Open("cube.obj");
            view.Refresh();
            view.MakeCurrent();
            byte[] pixel = new byte[4];
            Gl.glReadBuffer(Gl.GL_FRONT);
            // Reads one RGBA pixel at the view's centre from the front buffer that Refresh just
            // drew; only the three colour bytes are compared, and they must not all be 255.
            Gl.glReadPixels(view.Width / 2, view.Height / 2, 1, 1, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, pixel);
            Assert.NotEqual(new byte[] { 255, 255, 255 }, new byte[] { pixel[0], pixel[1], pixel[2] });

            bool before = view.ShowHiddenLine;
            // The edges button and F5 on key-up each flip ShowHiddenLine, so the two calls
            // together bring it back.
            App.Call(form, "toolStripButtonShowHideEdges_Click", null, null);
            Assert.NotEqual(before, view.ShowHiddenLine);
            App.Call(form, "FormMain_KeyUp", null, new KeyEventArgs(Keys.F5));
            Assert.Equal(before, view.ShowHiddenLine);

            // keys typed into the grid or the parts box are no shortcuts
            Control[] boxes = { App.Get<PropertyGrid>(form, "propertyGrid"), App.Get<ToolStripTextBox>(form, "toolStripTextBoxSegments").Control };
            // index is read before the keys are sent so the loop can check they left it unchanged.
            int index = App.Get<int>(form, "index");
            foreach (Control box in boxes)
            {
                // With the property grid or the segments box focused, S, 0 and F3 must change
                // neither the mode nor index.
                box.Focus();
                App.Call(form, "FormMain_KeyDown", null, new KeyEventArgs(Keys.S));
                App.Call(form, "FormMain_KeyDown", null, new KeyEventArgs(Keys.D0));
                App.Call(form, "FormMain_KeyUp", null, new KeyEventArgs(Keys.F3));
                Assert.Equal(MeshView.EnumOperationMode.Viewing, view.CurrentMode);
                Assert.Equal(index, App.Get<int>(form, "index"));
            }
            // Focus returns to the view so the F3 below acts as a shortcut: F3 switches to Picking
            // and F2 back to Viewing.
            view.Focus();

            KeyEventArgs f3 = new KeyEventArgs(Keys.F3);
            App.Call(form, "FormMain_KeyUp", null, f3);
            Assert.Equal(MeshView.EnumOperationMode.Picking, view.CurrentMode);
            App.Call(form, "FormMain_KeyUp", null, new KeyEventArgs(Keys.F2));
            Assert.Equal(MeshView.EnumOperationMode.Viewing, view.CurrentMode);
        }

        [Fact]
        public void TheShortcutsWorkAsSoonAsTheWindowIsShown()
        {
            // A fresh window rather than the shared one, shown and given one DoEvents pass, so F5
            // is tried right after showing; using disposes it afterwards.
            using (FunctionalSubstructure.FormMain shown = new FunctionalSubstructure.FormMain())
            {
                shown.Show();
                Application.DoEvents();
                MeshView own = shown.GetMeshView();
                bool before = own.ShowHiddenLine;
                App.Call(shown, "FormMain_KeyUp", null, new KeyEventArgs(Keys.F5));
                Assert.NotEqual(before, own.ShowHiddenLine);
            }
        }

        [Fact]
        public void SegmenterButtonsBuildSegmentAndMatchTheOpenMeshesAndDoNothingWithoutOne()
        {
            string[] handlers = { "runUpdateIsosegmentor_Click", "PrevFP_Click", "NextFP_Click", "RefreshSegColor_Click",
                "saveSegmentation_Click", "loadSegmentation_Click", "runSegmentation_Click", "buttonMatch_Click" };
            // With no mesh open, each handler is called once and must neither throw nor open a
            // mesh.
            foreach (string h in handlers)
                App.Call(form, h, null, null);
            Assert.Empty(view.meshes);

            PropertyGrid grid = App.Get<PropertyGrid>(form, "propertyGrid");
            IsolineSegmenter.Options options = App.Get<IsolineSegmenter.Options>(form, "isoOptions");
            // isoOptions is the form's own options object, so the algorithm set here decides what
            // runUpdateIsosegmentor_Click builds.
            options.Algo = IsolineSegmenter.Algorithm.ShapeCorrespondence;
            MeshRecord first = Open("limbs.obj");
            // Before a segmenter exists, selecting the record shows the segmenter options in the
            // grid.
            form.SetPropertyGridObject(first);
            Assert.Same(options, grid.SelectedObject);
            App.Call(form, "runUpdateIsosegmentor_Click", null, null);
            Assert.NotNull(first.IsoSegmenter);
            Assert.Contains(first.IsoSegmenter, first.AlgorithmObjects);
            Assert.Same(first.IsoSegmenter, grid.SelectedObject);

            // runSegmentation_Click takes its part count from the segments box, 3 here.
            App.Get<ToolStripTextBox>(form, "toolStripTextBoxSegments").Text = "3";
            App.Call(form, "runSegmentation_Click", null, null);
            Assert.Equal(3, first.IsoSegmenter.SegRegtionNum);

            // a rebuild replaces the segmenter the view draws
            IsolineSegmenter old = first.IsoSegmenter;
            App.Call(form, "runUpdateIsosegmentor_Click", null, null);
            Assert.DoesNotContain(old, first.AlgorithmObjects);

            // With one mesh open, matching opens no vote table; once a second limbs mesh has its
            // own segmenter, matching opens one and marks matched points on both.
            App.Call(form, "buttonMatch_Click", null, null);
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is FormVoteTable);
            MeshRecord second = Open("limbs.obj");
            App.Call(form, "runUpdateIsosegmentor_Click", null, null);
            App.Call(form, "buttonMatch_Click", null, null);
            Assert.Same(App.Get<StochasticMatching.Options>(form, "matchOptions"), grid.SelectedObject);
            Assert.True(first.IsoSegmenter.showMatchedFeaturePoints && second.IsoSegmenter.showMatchedFeaturePoints);
            // Single fails unless exactly one table is open; closing it keeps it out of
            // Application.OpenForms for later tests.
            Form table = Application.OpenForms.Cast<Form>().Single(f => f is FormVoteTable);
            table.Close();
            // The options object lives as long as the shared window, so the algorithm set here
            // carries into later tests.
            options.Algo = IsolineSegmenter.Algorithm.IntrinsicSymmetry;
        }

        /// <summary>
        /// Writes the sixteen ToArray entries one per line in the round-trip format R, so the view
        /// reads back the exact doubles.
        /// </summary>
        private void LoadCamera(Matrix4d m)
        {
            string file = Path.GetTempFileName();
            using (StreamWriter sw = new StreamWriter(file))
                foreach (double d in m.ToArray())
                    sw.WriteLine(d.ToString("R"));
            using (StreamReader sr = new StreamReader(file))
                view.LoadTransformationMatrix(sr);
        }

        private void AssertCamera(Matrix4d expected)
        {
            double[] saved = SavedCamera();
            for (int i = 0; i < 16; i++)
                Assert.Equal(expected.ToArray()[i], saved[i], 12);
        }

        /// <summary>
        /// Saves the view's camera to a temporary file and parses its first sixteen lines, the same
        /// layout LoadCamera writes.
        /// </summary>
        private double[] SavedCamera()
        {
            string file = Path.GetTempFileName();
            using (StreamWriter sw = new StreamWriter(file))
                view.SaveTransformationMatrix(sw);
            double[] m = new double[16];
            string[] lines = File.ReadAllLines(file);
            for (int i = 0; i < 16; i++)
                m[i] = double.Parse(lines[i]);
            return m;
        }
    }
}
