using System.IO;
using System.Windows.Forms;
using IsolineSegmentation;
using MyGeometry;
using Tao.OpenGl;
using Xunit;

namespace Tests
{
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
            App.CloseAll();
        }

        private MeshRecord Open(string name)
        {
            App.Call(form, "LoadMesh", App.DataPath(name));
            return view.MeshRecord;
        }

        [Fact]
        public void OpeningMeshesAddsATabPerFileAndSwitchingTabsKeepsEachCamera()
        {
            MeshRecord cube = Open("cube.obj");
            Assert.Equal(12, cube.Mesh.FaceCount);
            Matrix4d turned = Matrix4d.RotationMatrix(new Vector3d(0, 1, 0), 0.5);
            LoadCamera(turned);

            MeshRecord tetra = Open("tetra.off");
            Assert.Equal(2, tabs.TabPages.Count);
            Assert.Equal(1, tetra.TabIndex);
            Assert.Same(tetra, tabs.SelectedTab.Tag);
            Assert.Equal(App.DataPath("tetra.off"), tabs.SelectedTab.Text);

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
            Matrix4d turned = Matrix4d.RotationMatrix(new Vector3d(1, 0, 0), 1.0) * Matrix4d.TranslationMatrix(new Vector3d(0.1, 0, 0));
            LoadCamera(turned);
            string file = Path.GetTempFileName();
            using (StreamWriter sw = new StreamWriter(file))
                view.SaveTransformationMatrix(sw);
            LoadCamera(Matrix4d.IdentityMatrix());
            using (StreamReader sr = new StreamReader(file))
                view.LoadTransformationMatrix(sr);
            AssertCamera(turned);
        }

        [Fact]
        public void TheOpenedMeshIsDrawnInTheViewAndTheEdgesButtonTogglesTheWireframe()
        {
            form.Show();
            Open("cube.obj");
            view.Refresh();
            view.MakeCurrent();
            byte[] pixel = new byte[4];
            Gl.glReadBuffer(Gl.GL_FRONT);
            Gl.glReadPixels(view.Width / 2, view.Height / 2, 1, 1, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, pixel);
            Assert.NotEqual(new byte[] { 255, 255, 255 }, new byte[] { pixel[0], pixel[1], pixel[2] });

            bool before = view.ShowHiddenLine;
            App.Call(form, "toolStripButtonShowHideEdges_Click", null, null);
            Assert.NotEqual(before, view.ShowHiddenLine);

            KeyEventArgs f3 = new KeyEventArgs(Keys.F3);
            App.Call(form, "FormMain_KeyUp", null, f3);
            Assert.Equal(MeshView.EnumOperationMode.Picking, view.CurrentMode);
            App.Call(form, "FormMain_KeyUp", null, new KeyEventArgs(Keys.F2));
            Assert.Equal(MeshView.EnumOperationMode.Viewing, view.CurrentMode);
        }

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
