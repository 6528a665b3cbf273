/*
 * A WinForms OpenGL control that draws the triangle mesh of the current MeshRecord and turns mouse
 * input into camera moves, removal of a candidate isoline, or a sketched stroke that is handed to
 * the record's isoline segmenter. The mouse down, move and up handlers share the mouse positions,
 * isMouseDown, the trackball and the stroke lists, and they branch on CurrentMode. When a Viewing
 * drag is released, the trackball matrix is folded into currTransformation, and OnPaint draws with
 * the live trackball matrix times that product. Picking projects vertices or DualVertexPos points
 * to window pixels through a projector built under that same product. Points that lie off-screen
 * or behind the depth buffer are skipped.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using Tao.OpenGl;
using Tao.Platform.Windows;
using System.Runtime.InteropServices;

using Accord.Statistics;

using HungarianAlgorithm;


namespace IsolineSegmentation
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Set in OnSizeChanged to the shorter side of the control in pixels, for example 600 for
        /// an 800x600 view. Middle-button panning divides mouse positions by it, so a pan is
        /// measured in units of the shorter side. It stays 0 until the first resize to a non-zero
        /// size.
        /// </summary>
        private double scaleRatio = 0;
        /// <summary>
        /// Vertex indices nearest the two offset lines that GetFrontsFromStroke builds on either
        /// side of the stroke; OnMouseUp passes them to ApplyPropagation. Locals in
        /// GetFrontsFromStroke use the same names, which is why that method writes these through
        /// this.front1 and this.front2.
        /// </summary>
        private List<int> front1 = null;
        private List<int> front2 = null;

        /// <summary>
        /// The type of the items in meshRecord.AlgorithmObjects. OnPaint calls Display on each one
        /// after the mesh is drawn, while the model transform is still on the modelview stack.
        /// </summary>
        public interface IMeshDisplay
        {
            void Display();
            void SetData();
        }

        public delegate void OnPickingHandler(object sender, int index);

        /// <summary>
        /// When this is null, or its Mesh is null, every mouse handler returns early and OnPaint
        /// only clears the view.
        /// </summary>
        private MeshRecord meshRecord = null;
        private EnumOperationMode currentMode = EnumOperationMode.Viewing;

        /// <summary>
        /// Win32 call that builds one display list of bitmap glyphs per character code, taken from
        /// the font selected into the device context, starting at listBase.
        /// </summary>
        [DllImport("opengl32")]
        public static extern bool wglUseFontBitmaps(
             IntPtr hDC,
             [MarshalAs(UnmanagedType.U4)] UInt32 first,
             [MarshalAs(UnmanagedType.U4)] UInt32 count,
             [MarshalAs(UnmanagedType.U4)] UInt32 listBase
        );

        /// <summary>
        /// Returns the object that was selected before, so BuildFont can put it back before it
        /// deletes its own font.
        /// </summary>
        [DllImport("GDI32.DLL")]
        public static extern IntPtr SelectObject([In] IntPtr hDC, [In] IntPtr font);

        [DllImport("GDI32.DLL")]
        public static extern bool DeleteObject([In] IntPtr hObject);

        /// <summary>
        /// Set once BuildFont has returned, so the glyph lists are built a single time; if
        /// BuildFont throws, it stays false and the next paint tries again.
        /// </summary>
        bool initFont = false;

        /// <summary>
        /// First of the 128 display list names reserved in BuildFont; list fontBase + k holds the
        /// glyph for character code k.
        /// </summary>
        public uint fontBase = 0;

        /// <summary>
        /// Needs a device context, so it runs from OnPaint using the paint's Graphics. It selects a
        /// bold 10 point Arial into that context, builds the glyph lists, restores the old font,
        /// deletes the created HFONT and releases the context. The exception is thrown only after
        /// this clean-up, so a failure does not leave the context held.
        /// </summary>
        private void BuildFont(PaintEventArgs pe)
        {
            IntPtr hFontOld = IntPtr.Zero;
            IntPtr hDC = pe.Graphics.GetHdc();

            Font font = new Font("Arial", 10, FontStyle.Bold, GraphicsUnit.Point, 0);
            // Reserves 128 consecutive list names, one for each character code from 0 to 127.
            fontBase = (uint)Gl.glGenLists(128);
            IntPtr h = font.ToHfont();
            hFontOld = SelectObject(hDC, h);

            bool b = wglUseFontBitmaps(hDC, 0, 128, fontBase);

            SelectObject(hDC, hFontOld);
            DeleteObject(h);
            font.Dispose();
            pe.Graphics.ReleaseHdc(hDC);

            if (b == false) throw new Exception();

        }

        public MeshRecord MeshRecord
        {
            // Saves the view's current transformation into the outgoing record and takes up the
            // incoming record's, so every record keeps its own camera when records are swapped. A
            // null value keeps the transformation already in the view.
            set
            {
                if (meshRecord != null)
                    meshRecord.CurrentTransformation = currTransformation;
                meshRecord = value;
                if (meshRecord != null)
                    currTransformation = meshRecord.CurrentTransformation;

                Refresh();
            }
            get
            {
                return meshRecord;
            }
        }

        public EnumOperationMode CurrentMode
        {
            // Only stores the mode: there is no redraw here and the stroke state is not reset.
            set
            {
                currentMode = value;
            }
            get
            {
                return currentMode;
            }
        }

        /// <summary>
        /// The mouse handlers switch on this. Viewing drives the trackball, Selection and Picking
        /// remove an isoline on release, Sketching builds a stroke, and ComponentGrouping passes
        /// the release to ComponentGroupingClick.
        /// </summary>
        public enum EnumOperationMode
        {
            Viewing = 0,
            Selection = 1,
            Picking = 2,
            Sketching = 3,
            ComponentGrouping = 4
        }

        bool showVertices = false;

        public bool ShowVertices
        {
            set
            {
                showVertices = value;
                Refresh();
            }
            get
            {
                return showVertices;
            }
        }

        bool showHiddenLine = false;
        float pointSize = 4.0f;
        float lineWidth = 1.0f;
        Color pointColor = Color.Red;
        Color lineColor = Color.Black;

        /// <summary>
        /// -1 means no face is selected; SelectFaceByPoint writes it, leaving -1 when no face
        /// centre is visible.
        /// </summary>
        public int selectedFace = -1;

        public bool ShowHiddenLine
        {
            set
            {
                showHiddenLine = value;
                Refresh();
            }
            get
            {
                return showHiddenLine;
            }
        }

        bool smoothShading = false;
        public bool SmoothShading
        {
            set
            {
                smoothShading = value;
                Refresh();
            }
            get
            {
                return smoothShading;
            }
        }

        bool antialiasing = true;
        public bool Antialiasing
        {
            // Changes the GL state of the current context at once. The initial true matches
            // InitOpenGL, which turns on the same three capabilities.
            set
            {
                antialiasing = value;

                if (antialiasing)
                {
                    Gl.glEnable(Gl.GL_POINT_SMOOTH);
                    Gl.glEnable(Gl.GL_LINE_SMOOTH);
                    Gl.glEnable(Gl.GL_BLEND);
                }
                else
                {
                    Gl.glDisable(Gl.GL_POINT_SMOOTH);
                    Gl.glDisable(Gl.GL_LINE_SMOOTH);
                    Gl.glDisable(Gl.GL_BLEND);
                }

                Refresh();
            }
            get
            {
                return antialiasing;
            }
        }

        /// <summary>
        /// Created with 100x100 bounds, which the first non-empty resize replaces through
        /// SetBounds.
        /// </summary>
        MyGeometry.Trackball ball = new MyGeometry.Trackball(100, 100);

        /// <summary>
        /// Mouse positions are stored in window pixels with y flipped (Height - e.Y) to match
        /// OpenGL's bottom-left origin.
        /// </summary>
        MyGeometry.Vector2d currMousePosition = new MyGeometry.Vector2d();
        MyGeometry.Vector2d prevMousePosition = new MyGeometry.Vector2d();
        MyGeometry.Vector2d mouseDownPosition = new MyGeometry.Vector2d();

        bool isMouseDown = false;
        /// <summary>
        /// A projected point counts as hidden when the depth buffer value minus the point's own
        /// depth is below this value. That means it lies more than 0.0001 behind the stored
        /// surface. The small negative slack lets points on the visible surface pass despite
        /// rounding.
        /// </summary>
        double depthTolerance = -0.0001;

        /// <summary>
        /// Holds the rotation, pan and scale of all completed drags. Drags are composed on the
        /// left, and the matrix is saved and loaded by the Mat IO methods.
        /// </summary>
        MyGeometry.Matrix4d currTransformation = MyGeometry.Matrix4d.IdentityMatrix();

        /// <summary>
        /// The stroke being drawn. It holds at most two points, the press position and the latest
        /// position: after the first move OnMouseMove replaces index 1 instead of appending.
        /// </summary>
        List<MyGeometry.Vector2d> screenStrokePoints = null;
        List<List<MyGeometry.Vector2d>> allScreenStrokePoints = new List<List<MyGeometry.Vector2d>>();

        List<List<int>> allStrokeFaces3d = new List<List<int>>();
        List<List<int>> allStrokePoints3d = new List<List<int>>();
        /// <summary>
        /// Filled by GetMeshPointsFromStroke: the faces hit by stroke points and, for each new
        /// face, its corner nearest the point. Both are replaced with empty lists at every left
        /// press in Sketching mode.
        /// </summary>
        List<int> currStrokeFaces = null;
        List<int> currStrokePoints = null;

        public List<MeshRecord> meshes = new List<MeshRecord>();

        /// <summary>
        /// Chooses between the orthographic camera and the perspective camera. It also decides
        /// whether OnPaint multiplies the model matrix onto a pushed modelview or loads it
        /// directly.
        /// </summary>
        bool useGLOrthoProjection = false;
        /// <summary>
        /// Rebuilt by every ObtainGLProjector call and read right afterwards by the picking
        /// methods.
        /// </summary>
        OpenGLProjector glProjector = null;

        /// <summary>
        /// InitializeContexts creates the GL context that the GL calls in InitOpenGL need. With
        /// AutoMakeCurrent set, the control makes that context current.
        /// </summary>
        public MeshView()
        {
            InitializeComponent();
            AutoMakeCurrent = true;
            InitializeContexts();
            InitOpenGL();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ResumeLayout(false);

        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            Size size = Size;

            // A zero size is ignored, so scaleRatio never becomes 0 through a resize and the
            // trackball never gets empty bounds.
            if (size.Width == 0 || size.Height == 0) return;

            scaleRatio = (size.Width > size.Height) ? size.Height : size.Width;
            ball.SetBounds(size.Width * 1.0, size.Height * 1.0);

            Refresh();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // The active view and the tab object are updated on any click, even when no mesh is
            // loaded; the property grid only changes when a record exists.
            Program.CurrentActiveView = this;
            Program.SetTabObject(MeshRecord);

            if (meshRecord != null)
            {
                Program.SetPropertyGridObject(meshRecord);
            }
            if (meshRecord == null) return;
            if (meshRecord.Mesh == null) return;

            // Example: with Height 600, a click at e.Y = 100 is stored with y = 500.
            currMousePosition = new MyGeometry.Vector2d(e.X, Height - e.Y);
            mouseDownPosition = currMousePosition;

            isMouseDown = true;

            switch (currentMode)
            {
                case EnumOperationMode.Viewing:
                    switch ((MouseButtons)e.Button)
                    {
                        case MouseButtons.Left:
                            ball.Click(currMousePosition, MyGeometry.Trackball.MotionType.Rotation);
                            break;
                        case MouseButtons.Middle:
                            // Panning works in scaled coordinates: on an 800x600 view, a click at
                            // (400, 300) becomes (0.667, 0.5). OnMouseMove divides in the same
                            // way, so press and drag agree.
                            ball.Click(currMousePosition / scaleRatio, MyGeometry.Trackball.MotionType.Pan);
                            break;
                        case MouseButtons.Right:
                            ball.Click(currMousePosition, MyGeometry.Trackball.MotionType.Scale);
                            break;
                    }
                    break;
                case EnumOperationMode.Sketching:
                    // Each left press starts a new stroke, and the faces and points of the
                    // previous stroke are dropped. front1 and front2 keep their values until
                    // GetFrontsFromStroke rebuilds them.
                    if ((MouseButtons)e.Button == MouseButtons.Left)
                    {
                        currStrokeFaces = new List<int>();
                        currStrokePoints = new List<int>();
                        screenStrokePoints = new List<MyGeometry.Vector2d>();
                        screenStrokePoints.Add(currMousePosition);

                        prevMousePosition.x = currMousePosition.x;
                        prevMousePosition.y = currMousePosition.y;
                    }
                    break;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (meshRecord == null) return;
            if (meshRecord.Mesh == null) return;

            // Updated on every move, even with no button held, so OnMouseUp and the picking code
            // always see the latest pointer position.
            currMousePosition = new MyGeometry.Vector2d(e.X, Height - e.Y);

            switch (currentMode)
            {
                case EnumOperationMode.Viewing:
                    if (isMouseDown)
                    {
                        switch ((MouseButtons)e.Button)
                        {
                            case MouseButtons.Left:
                                ball.Drag(currMousePosition);
                                break;
                            case MouseButtons.Middle:
                                ball.Drag(currMousePosition / scaleRatio);
                                break;
                            case MouseButtons.Right:
                                ball.Drag(currMousePosition);
                                break;
                        }

                        Refresh();
                    }
                    break;
                case EnumOperationMode.Selection:
                    if (isMouseDown) Refresh();
                    break;
                case EnumOperationMode.Sketching:
                    if ((MouseButtons)e.Button == MouseButtons.Left)
                    {
                        // Moves of 2 pixels or less are ignored, and prevMousePosition is left as
                        // it is. For example, (100,100) to (101,101) is 1.41 and is skipped; small
                        // moves then add up until the pointer is more than 2 pixels from the last
                        // accepted point.
                        if ((currMousePosition - prevMousePosition).Length() > 2)
                        {
                            // The stroke is kept as a straight segment from the press point to the
                            // latest accepted point.
                            if (screenStrokePoints.Count < 2)
                            {
                                screenStrokePoints.Add(currMousePosition);
                            }
                            else
                            {
                                screenStrokePoints[1] = currMousePosition;
                            }

                            prevMousePosition.x = currMousePosition.x;
                            prevMousePosition.y = currMousePosition.y;
                        }

                        Refresh();
                    }
                    break;
            }
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (meshRecord == null) return;
            if (meshRecord.Mesh == null) return;

            currMousePosition = new MyGeometry.Vector2d(e.X, Height - e.Y);
            isMouseDown = false;

            switch (currentMode)
            {
                case EnumOperationMode.Viewing:
                    // A click without movement returns before the trackball matrix is folded in or
                    // the view is redrawn.
                    if (currMousePosition == mouseDownPosition) return;

                    MyGeometry.Matrix4d m = ball.GetMatrix();
                    // The finished drag is put on the left, so it acts after the earlier ones.
                    // This is the same order OnPaint uses while the drag is in progress.
                    currTransformation = m * currTransformation;
                    ball.End();

                    Refresh();
                    break;

                case EnumOperationMode.Selection:
                    // Selection also regroups the mesh flags after the isoline is removed;
                    // Picking, below, only removes it.
                    SelectIsolineByPoint();
                    meshRecord.Mesh.GroupingFlags();
                    Refresh();
                    break;

                case EnumOperationMode.Picking:
                    SelectIsolineByPoint();

                    Refresh();
                    break;

                case EnumOperationMode.Sketching:
                    if ((MouseButtons)e.Button == MouseButtons.Left)
                    {
                        // Vertices are found first, then the two fronts; both read the same
                        // projector, and the segmenter is fed only if one exists and the stroke
                        // has the two points that fronts are built from.
                        GetMeshPointsFromStroke();
                        GetFrontsFromStroke();

                        if (this.MeshRecord.IsoSegmenter != null && screenStrokePoints.Count > 1)
                        {
                            this.MeshRecord.IsoSegmenter.GetVrtOnStroke(currStrokePoints);
                            this.MeshRecord.IsoSegmenter.ApplyPropagation(front1, front2);
                            this.MeshRecord.IsoSegmenter.FindSymmetry();
                        }

                        Refresh();
                    }
                    break;

                case EnumOperationMode.ComponentGrouping:
                    ComponentGroupingClick(e);
                    break;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The glyph lists need a device context, which only paint arguments supply here, so
            // they are built lazily on the first paint.
            if (!initFont)
            {
                BuildFont(e);
                initFont = true;
            }

            Color back = SystemColors.Control;

            if (DesignMode)
            {
                base.OnPaint(e);
            }
            else
            {
                MakeCurrent();

                if (meshRecord == null || meshRecord.Mesh == null)
                {

                    // With no mesh the view is cleared to the system control color and shows only
                    // the shapes of the functional substructure part.
                    Gl.glClearColor(back.R / 255f, back.G / 255f, back.B / 255f, 0);
                    Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
                    DrawSubstructure(true);
                    SwapBuffers();
                }
                else
                {
                    // Projection and modelview are reset on every frame, so transforms never build
                    // up from one frame to the next.
                    InitMatrix();

                    // The live trackball drag is put on top of the stored transformation, so the
                    // model follows the mouse before the release commits the drag.
                    MyGeometry.Matrix4d m = ball.GetMatrix() * currTransformation;

                    Gl.glClearColor((float)meshRecord.BackgroundColor.R / 255f, (float)meshRecord.BackgroundColor.G / 255f, (float)meshRecord.BackgroundColor.B / 255f, 0);
                    Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);

                    Gl.glMatrixMode(Gl.GL_MODELVIEW);

                    if (!useGLOrthoProjection)
                    {
                        Gl.glPushMatrix();
                        // OpenGL reads the 16 values in column-major order, so the matrix is
                        // transposed before ToArray. The push here is matched by the pop after the
                        // strokes are drawn.
                        Gl.glMultMatrixd(m.Transpose().ToArray());
                    }
                    else
                    {
                        // The orthographic path replaces the identity that InitMatrix_Ortho loaded
                        // and pushes nothing, which is why the pop below is skipped for it.
                        Gl.glLoadMatrixd(m.Transpose().ToArray());
                    }

                    // With the 1,1 offset set in InitOpenGL, filled faces are pushed slightly back
                    // in depth, so wireframe lines and points drawn at the same depth win the
                    // depth test.
                    Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);

                    // Smooth shading is lit with per-vertex normals; the other path is an unlit
                    // fill blended by the alpha of ModelColor.
                    if (smoothShading)
                    {
                        DrawSmoothShaded();
                    }
                    else
                    {
                        DrawTansparent();
                    }

                    if (showHiddenLine)
                    {
                        DrawWireframe();
                    }
                    if (showVertices)
                    {
                        DrawPoints();
                    }
                    // Algorithm overlays are drawn after the mesh and under the same model
                    // transform, so they line up with it.
                    foreach (IMeshDisplay id in meshRecord.AlgorithmObjects)
                    {
                        id.Display();
                    }
                    DrawSubstructure(false);

                    // Strokes are drawn last, in window pixels with depth testing off, so they
                    // always show on top of the mesh.
                    DrawStrokes();

                    if (!useGLOrthoProjection) Gl.glPopMatrix();

                    SwapBuffers();
                }
            }
        }



        //<<obtain the OpenGLProjector 
        public void ObtainGLProjector()
        {
            // The projector is built while the modelview holds the same product of trackball and
            // transformation that OnPaint draws with; the pop then restores the previous
            // modelview. In the orthographic branch the modelview is left as it is.
            if (!useGLOrthoProjection)
            {
                Gl.glPushMatrix();

                MyGeometry.Matrix4d m = ball.GetMatrix() * currTransformation;
                Gl.glMultMatrixd(m.Transpose().ToArray());

                glProjector = new OpenGLProjector();

                Gl.glPopMatrix();
            }
            else
            {
                glProjector = new OpenGLProjector();
            }
        }
        //>>

        //<<sketching
        public void GetMeshPointsFromStroke()
        {
            // An empty stroke adds nothing. Otherwise each stroke point is mapped to at most one
            // face.
            if (screenStrokePoints.Count < 1) return;

            ObtainGLProjector();
            OpenGLProjector p = glProjector;
            Rectangle viewport = new Rectangle(0, 0, Width, Height);
            MyGeometry.Mesh mesh = this.MeshRecord.Mesh;

            // This local has the same value as the field and hides it within this method.
            double depthTolerance = -0.0001;
            foreach (MyGeometry.Vector2d pt in screenStrokePoints)
            {
                int selectedface = -1;
                // Faces are tested in index order, and the first visible face whose projected
                // triangle contains the point is taken.
                for (int i = 0, f = 0; i < mesh.FaceCount; i++, f += 3)
                {
                    int idx1 = mesh.FaceIndex[f];
                    int idx2 = mesh.FaceIndex[f + 1];
                    int idx3 = mesh.FaceIndex[f + 2];

                    MyGeometry.Vector3d v3 = p.Project(mesh.VertexPos, idx1 * 3);
                    MyGeometry.Vector3d v4 = p.Project(mesh.VertexPos, idx2 * 3);
                    MyGeometry.Vector3d v5 = p.Project(mesh.VertexPos, idx3 * 3);

                    MyGeometry.Vector2d v31 = new MyGeometry.Vector2d(v3.x, v3.y);
                    MyGeometry.Vector2d v32 = new MyGeometry.Vector2d(v4.x, v4.y);
                    MyGeometry.Vector2d v33 = new MyGeometry.Vector2d(v5.x, v5.y);

                    // Visibility is judged by the first corner alone. If vertex idx1 is off-screen
                    // or hidden, the whole face is skipped, even when its other corners are
                    // visible.
                    if (!viewport.Contains((int)v3.x, (int)v3.y))
                    {
                        continue;
                    }
                    // Example: with a buffer depth of 0.50 and v3.z of 0.5002, the difference is
                    // -0.0002, below -0.0001, so the face is treated as hidden.
                    if (p.GetDepthValue((int)v3.x, (int)v3.y) - v3.z < depthTolerance)
                    {
                        continue;
                    }

                    if (PointInTriangle(pt, v31, v32, v33) == true)
                    {
                        selectedface = i;
                        // A face already recorded is not added again. The break below still ends
                        // the scan for this point on that face.
                        if (!currStrokeFaces.Contains(selectedface))
                        {
                            currStrokeFaces.Add(selectedface);
                            double l1 = (pt - v31).Length();
                            double l2 = (pt - v32).Length();
                            double l3 = (pt - v33).Length();
                            
                            // Picks the corner nearest the point. With l1=3, l2=5 and l3=4, m is
                            // idx1, and since 3 < 4, n is idx1; with l3=2, n is idx3. Ties go to
                            // the later corner: l1 == l2 picks idx2, and a minimum equal to l3
                            // picks idx3.
                            int m = l1 < l2 ? idx1 : idx2;
                            int n = Math.Min(l1, l2) < l3 ? m : idx3;
                            if (!currStrokePoints.Contains(n)) currStrokePoints.Add(n);
                        }
                        // One face per stroke point: the scan stops at the first hit.
                        break;
                    }

                }
            }

        }

        /// <summary>
        /// A 2D inside test: p must lie on the same side of each edge as the opposite vertex.
        /// Points on an edge count as inside because SameSide accepts zero. If a, b and c are
        /// collinear, every test gives zero and any p is reported inside.
        /// </summary>
        private bool PointInTriangle(MyGeometry.Vector2d p, MyGeometry.Vector2d a, MyGeometry.Vector2d b, MyGeometry.Vector2d c)//2D
        {
            if (SameSide(p, a, b, c) && SameSide(p, b, a, c) && SameSide(p, c, a, b))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Compares the cross product of edge a-&gt;b with a-&gt;p1 against the cross product with
        /// a-&gt;p2. A non-negative dot product means both points lie on the same side of the line
        /// through a and b, or on it.
        /// </summary>
        private bool SameSide(MyGeometry.Vector2d p1, MyGeometry.Vector2d p2, MyGeometry.Vector2d a, MyGeometry.Vector2d b)//2D
        {
            MyGeometry.Vector3d pn1 = new MyGeometry.Vector3d(a);
            MyGeometry.Vector3d pn2 = new MyGeometry.Vector3d(b);
            MyGeometry.Vector3d pn3 = new MyGeometry.Vector3d(p1);
            MyGeometry.Vector3d pn4 = new MyGeometry.Vector3d(p2);

            MyGeometry.Vector3d cp1 = (pn2 - pn1).Cross(pn3 - pn1);
            MyGeometry.Vector3d cp2 = (pn2 - pn1).Cross(pn4 - pn1);
            if (cp1.Dot(cp2) >= 0) return true;
            else return false;
        }

        public void GetFrontsFromStroke()
        {
            // A stroke of one point has no direction, so no fronts are built and front1 and front2
            // keep their values from the previous stroke; OnMouseUp then leaves the segmenter be.
            if (screenStrokePoints.Count < 2) return;
            // Builds a fresh projector so the vertex picks below use the current view.
            ObtainGLProjector();
            OpenGLProjector p = glProjector;
            Rectangle viewport = new Rectangle(0, 0, Width, Height);
            MyGeometry.Mesh mesh = this.MeshRecord.Mesh;

            // Each offset point lies 20 pixels from its stroke point, one on each side of the
            // stroke.
            double dist = 20;
            List<MyGeometry.Vector2d> front1 = new List<MyGeometry.Vector2d>();
            List<MyGeometry.Vector2d> front2 = new List<MyGeometry.Vector2d>();
            int l = screenStrokePoints.Count;
            for (int i = 0; i < l; i++)
            {
                MyGeometry.Vector2d normal = new MyGeometry.Vector2d();

                // use the normal of the closest two points to form stroke
                MyGeometry.Vector2d curr = screenStrokePoints[i];
                // Mouse handling keeps at most two stroke points, so in practice only the
                // first-point and last-point branches run. Example: stroke (100,100) to (140,100)
                // gives direction (40,0) and normal (0,-1). front1 then gets (100,80) and
                // (140,80), and front2 gets (100,120) and (140,120).
                if (i == 0)
                {
                    MyGeometry.Vector2d dir1 = screenStrokePoints[i + 1] - curr;
                    normal = new MyGeometry.Vector2d(dir1.y, -dir1.x).Normalize();
                }
                else if (i == l - 1)
                {
                    MyGeometry.Vector2d dir1 = curr - screenStrokePoints[i - 1];
                    normal = new MyGeometry.Vector2d(dir1.y, -dir1.x).Normalize();
                }
                else
                {
                    // For an inner point, the two unit directions are added to give the bisector
                    // of the turn, and the normal is taken at right angles to that bisector.
                    MyGeometry.Vector2d dir1 = (screenStrokePoints[i + 1] - curr).Normalize();
                    MyGeometry.Vector2d dir2 = (curr - screenStrokePoints[i - 1]).Normalize();
                    MyGeometry.Vector2d mid = dir1 + dir2;
                    normal = new MyGeometry.Vector2d(mid.y, -mid.x).Normalize();
                }


                MyGeometry.Vector2d pt1 = curr + dist * normal;
                MyGeometry.Vector2d pt2 = curr - dist * normal;
                front1.Add(pt1);
                front2.Add(pt2);
            }
            // Each offset point is mapped to the nearest visible vertex. Points with no visible
            // vertex are dropped, so a front can be shorter than the stroke and can repeat an
            // index. Each pick also clears mesh.Flag and flags its own result, so only the last
            // picked vertex stays flagged.
            this.front1 = new List<int>();
            foreach (MyGeometry.Vector2d pt in front1)
            {
                MyGeometry.Vector2d u = pt;
                int oldflag = PickSelectedVertexByPoint(u);
                if (oldflag == -1) continue;
                this.front1.Add(oldflag);//the idx of closest vtx to front1
            }

            this.front2 = new List<int>();
            foreach (MyGeometry.Vector2d pt in front2)
            {
                MyGeometry.Vector2d u = pt;
                int oldflag = PickSelectedVertexByPoint(u);
                if (oldflag == -1) continue;
                this.front2.Add(oldflag);//the idx of closest vtx to front2
            }
        }
        //>>sketching

        #region Call Back Functions
        private void InitOpenGL()
        {
            // Sets the fixed GL state used by all drawing: depth test with LEQUAL, back-face
            // culling, the polygon offset that OnPaint turns on for fills, alpha blending with
            // smoothing, and one light. The projection set at the end is replaced by InitMatrix on
            // every frame that has a mesh.
            Color back = SystemColors.Control;
            Gl.glClearColor(back.R / 255f, back.G / 255f, back.B / 255f, 0);
            Gl.glShadeModel(Gl.GL_SMOOTH);

            Gl.glClearDepth(1.0f);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthFunc(Gl.GL_LEQUAL);
            Gl.glHint(Gl.GL_PERSPECTIVE_CORRECTION_HINT, Gl.GL_NICEST);

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glPolygonOffset(1.0f, 1.0f);

            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_POINT_SMOOTH);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glEnable(Gl.GL_BLEND);

            float[] light0_ambient = new float[] { 1, 1, 1, 0 };
            float[] light0_diffuse = new float[] { 0.7f, 0.7f, 0.7f, 1.0f };
            float[] light0_spot_ambient = new float[] { 0.5f, 0.5f, 0.5f, 1.0f };

            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, light0_ambient);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_SPECULAR, light0_diffuse);

            Gl.glEnable(Gl.GL_LIGHT0);
            Gl.glEnable(Gl.GL_COLOR_MATERIAL);
            // With GL_COLOR_MATERIAL on, each glColor call sets the front diffuse material, so
            // ModelColor is the lit colour in the shaded modes.
            Gl.glColorMaterial(Gl.GL_FRONT, Gl.GL_DIFFUSE);

            Gl.glMaterialfv(Gl.GL_FRONT, Gl.GL_SPECULAR, light0_spot_ambient);
            // 128 is the largest shininess exponent fixed-function OpenGL accepts.
            Gl.glMateriali(Gl.GL_FRONT, Gl.GL_SHININESS, 128);


            Gl.glClearColor(0, 0, 0, 0);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            Gl.glOrtho(0, 1, 0, 1, -1, 1);
        }

        private void InitMatrix_Ortho()
        {
            // The shorter side always spans -0.5 to 0.5. Example: 800x600 gives a ratio of 0.667,
            // so x runs from -0.667 to 0.667 and y from -0.5 to 0.5; depth covers -100 to 100.
            Size s = Size;
            double w = s.Width;
            double h = s.Height;

            Gl.glViewport(0, 0, s.Width, s.Height);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();

            if (w > h)
            {
                double ratio = w / h / 2;
                Gl.glOrtho(-ratio, ratio, -0.5, 0.5, -100, 100);
            }
            else
            {
                double ratio = h / w / 2;
                Gl.glOrtho(-0.5, 0.5, -ratio, ratio, -100, 100);
            }

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
        }

        private void InitMatrix()
        {
            if (useGLOrthoProjection)
            {
                InitMatrix_Ortho();
            }
            else
            {
                double w = Size.Width;
                double h = Size.Height;

                Gl.glViewport(0, 0, Size.Width, Size.Height);
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glLoadIdentity();

                // A 60 degree vertical field of view with the window's aspect ratio, near plane
                // 0.01 and far plane 100. The eye sits at z=1 looking at the origin with y up.
                Glu.gluPerspective(60.0f, w / h, 0.01, 100);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glLoadIdentity();

                Glu.gluLookAt(0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f);
            }
        }

        private void DrawPoints()
        {
            MyGeometry.Mesh mesh = meshRecord.Mesh;

            unsafe
            {
                MakeCurrent();
                Gl.glPointSize(pointSize);
                Color c = pointColor;
                Gl.glColor3ub(c.R, c.G, c.B);

                Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);

                // VertexPos is read as tightly packed x, y, z doubles. The array only needs to be
                // pinned during glDrawArrays, because OpenGL reads client arrays during the draw
                // call.
                fixed (double* p = mesh.VertexPos)
                {
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(p));
                    Gl.glDrawArrays(Gl.GL_POINTS, 0, mesh.VertexCount);
                }

                Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            }
        }

        private unsafe void DrawWireframe()
        {
            // Culling is turned off so back-facing edges are drawn too, and it is turned back on
            // afterwards. The polygon mode is left at LINE, and the fill methods set FILL again
            // themselves.
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);

            Color c = lineColor;
            Gl.glColor3ub(c.R, c.G, c.B);

            MyGeometry.Mesh mesh = meshRecord.Mesh;

            Gl.glLineWidth(lineWidth);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);

            fixed (double* p = mesh.VertexPos)
            {
                fixed (int* q = mesh.FaceIndex)
                {
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(p));
                    // FaceIndex holds three unsigned vertex indices per face, so FaceCount * 3
                    // elements are drawn.
                    Gl.glDrawElements(Gl.GL_TRIANGLES, mesh.FaceCount * 3, Gl.GL_UNSIGNED_INT, new IntPtr(q));

                }
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnable(Gl.GL_CULL_FACE);
        }

        private unsafe void DrawFlatShaded()
        {
            // Flat shading with one normal per face, read from FaceNormal at offset 3 * face. The
            // vertices are fetched through FaceIndex in immediate mode.
            Gl.glShadeModel(Gl.GL_FLAT);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);

            MyGeometry.Mesh mesh = meshRecord.Mesh;
            Color c = meshRecord.ModelColor;
            Gl.glColor3ub(c.R, c.G, c.B);

            fixed (double* p = mesh.VertexPos)
            {
                fixed (double* n = mesh.FaceNormal)
                {
                    fixed (int* q = mesh.FaceIndex)
                    {
                        Gl.glBegin(Gl.GL_TRIANGLES);
                        for (int i = 0, j = 0; i < mesh.FaceCount; i++, j += 3)
                        {
                            Gl.glNormal3dv(new IntPtr(n + j));
                            Gl.glVertex3dv(new IntPtr(p + q[j] * 3));
                            Gl.glVertex3dv(new IntPtr(p + q[j + 1] * 3));
                            Gl.glVertex3dv(new IntPtr(p + q[j + 2] * 3));
                        }
                        Gl.glEnd();

                    }
                }
            }

            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draws the mesh in the record's ModelColor, blended by its alpha, without lighting.
        /// </summary>
        private unsafe void DrawTansparent()
        {
            // Lighting is not turned on here. Blending is turned off when this method ends,
            // whatever the Antialiasing setting, so later draws in the same frame are not blended.
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            MyGeometry.Mesh mesh = meshRecord.Mesh;
            Color c = meshRecord.ModelColor;
            Gl.glColor4ub(c.R, c.G, c.B, c.A);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);

            fixed (double* p = mesh.VertexPos)
            {
                fixed (int* q = mesh.FaceIndex)
                {
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(p));
                    Gl.glDrawElements(Gl.GL_TRIANGLES, mesh.FaceCount * 3, Gl.GL_UNSIGNED_INT, new IntPtr(q));
                }
            }

            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisable(Gl.GL_BLEND);
        }

        private unsafe void DrawSmoothShaded()
        {
            // Each vertex uses the normal at the same index in VertexNormal, so that array must
            // line up with VertexPos.
            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);

            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);

            MyGeometry.Mesh mesh = meshRecord.Mesh;
            Color c = meshRecord.ModelColor;
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);

            fixed (double* p = mesh.VertexPos)
            {
                fixed (double* n = mesh.VertexNormal)
                {
                    fixed (int* q = mesh.FaceIndex)
                    {
                        Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(p));
                        Gl.glNormalPointer(Gl.GL_DOUBLE, 0, new IntPtr(n));
                        Gl.glDrawElements(Gl.GL_TRIANGLES, mesh.FaceCount * 3, Gl.GL_UNSIGNED_INT, new IntPtr(q));
                    }
                }
            }

            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);
            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draws only vertices with a non-zero Flag, in a colour chosen by Flag mod 12: for
        /// example, flag 1 or 13 gives red and flag 12 gives magenta. Each point is drawn 4 pixels
        /// larger than the normal point size.
        /// </summary>
        private unsafe void DrawSelectedVertice_ByPoint()
        {
            MyGeometry.Mesh mesh = meshRecord.Mesh;

            Gl.glColor3f(1f, 0.4f, 0.4f);
            Gl.glPointSize(pointSize + 4f);
            fixed (double* q = mesh.VertexPos)
            {
                Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(q));

                Gl.glBegin(Gl.GL_POINTS);
                for (int i = 0; i < mesh.VertexCount; ++i)
                {
                    if (mesh.Flag[i] == 0) continue;
                    else
                    {
                        switch (mesh.Flag[i] % 12)
                        {
                            case 0:
                                Gl.glColor3f(1.0f, 0.0f, 1.0f);
                                break;
                            case 1:
                                Gl.glColor3f(1.0f, 0.0f, 0.0f);
                                break;
                            case 2:
                                Gl.glColor3f(0.0f, 1.0f, 0.0f);
                                break;
                            case 3:
                                Gl.glColor3f(0.0f, 0.0f, 1.0f);
                                break;
                            case 4:
                                Gl.glColor3f(1.0f, 1.0f, 0.0f);
                                break;
                            case 5:
                                Gl.glColor3f(0.0f, 1.0f, 1.0f);
                                break;
                            case 6:
                                Gl.glColor3f(0.5f, 0.0f, 0.0f);
                                break;
                            case 7:
                                Gl.glColor3f(0.0f, 0.5f, 0.0f);
                                break;
                            case 8:
                                Gl.glColor3f(0.0f, 0.0f, 0.5f);
                                break;
                            case 9:
                                Gl.glColor3f(0.5f, 0.5f, 0.0f);
                                break;
                            case 10:
                                Gl.glColor3f(0.0f, 0.5f, 0.5f);
                                break;
                            case 11:
                                Gl.glColor3f(0.5f, 0.0f, 0.5f);
                                break;
                        }
                        Gl.glVertex3dv(new IntPtr(q + i * 3));
                    }
                }
                Gl.glEnd();
                Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            }
        }

        private void DrawSelectionRect()
        {
            // Both matrices are pushed and switched to window pixels, so the stored mouse
            // positions map directly; both are popped afterwards to restore the 3D transforms.
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0, Width, 0, Height);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glColor3f(0, 0, 0);
            Gl.glRectd(mouseDownPosition.x, mouseDownPosition.y, currMousePosition.x, currMousePosition.y);

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }

        private void SelectVertexByRect()
        {
            // Taking the min and max corners lets the drag go in any direction.
            MyGeometry.Vector2d min = MyGeometry.Vector2d.Min(mouseDownPosition, currMousePosition);
            MyGeometry.Vector2d max = MyGeometry.Vector2d.Max(mouseDownPosition, currMousePosition);
            MyGeometry.Vector2d d = max - min;

            Rectangle selectionRect = new Rectangle((int)min.x, (int)min.y, (int)d.x, (int)d.y);
            Rectangle viewport = new Rectangle(0, 0, Width, Height);

            OpenGLProjector p = new OpenGLProjector();

            MyGeometry.Mesh mesh = meshRecord.Mesh;

            bool frontOnly = true;
            double depthTolerance = this.depthTolerance;

            // Shift adds vertices inside the rectangle to the selection, Control removes them, and
            // with neither key the selection is replaced by exactly the vertices inside.
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                for (int i = 0, j = 0; i < mesh.VertexCount; i++, j += 3)
                {
                    MyGeometry.Vector3d v = p.Project(mesh.VertexPos, j);

                    if (!viewport.Contains((int)v.x, (int)v.y))
                    {
                        continue;
                    }

                    bool b = selectionRect.Contains((int)v.x, (int)v.y);
                    b &= frontOnly || (p.GetDepthValue((int)v.x, (int)v.y) - v.z >= depthTolerance);

                    if (b)
                        mesh.Flag[i] = 1;
                }
            }
            else if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                for (int i = 0, j = 0; i < mesh.VertexCount; i++, j += 3)
                {
                    MyGeometry.Vector3d v = p.Project(mesh.VertexPos, j);

                    if (!viewport.Contains((int)v.x, (int)v.y))
                    {
                        continue;
                    }

                    bool b = selectionRect.Contains((int)v.x, (int)v.y);
                    b &= frontOnly || (p.GetDepthValue((int)v.x, (int)v.y) - v.z >= depthTolerance);

                    if (b) mesh.Flag[i] = 0;
                }
            }
            else
            {
                for (int i = 0, j = 0; i < mesh.VertexCount; i++, j += 3)
                {
                    MyGeometry.Vector3d v = p.Project(mesh.VertexPos, j);

                    if (!viewport.Contains((int)v.x, (int)v.y))
                    {
                        continue;
                    }

                    bool b = selectionRect.Contains((int)v.x, (int)v.y);
                    b &= frontOnly || (p.GetDepthValue((int)v.x, (int)v.y) - v.z >= depthTolerance);

                    mesh.Flag[i] = (Byte)(b ? 1 : 0);
                }
            }
        }

        /// <summary>
        /// Clears every flag while scanning, including those of skipped vertices, and then flags
        /// only the nearest visible vertex. Squared distance is enough for the comparison, so no
        /// square root is taken.
        /// </summary>
        private void SelectVertexByPoint(MyGeometry.Vector2d u)
        {
            MyGeometry.Mesh mesh = meshRecord.Mesh;

            double depthTolerance = this.depthTolerance;
            ObtainGLProjector();
            OpenGLProjector p = glProjector;

            Rectangle viewport = new Rectangle(0, 0, Width, Height);

            double closestDist = double.MaxValue;
            int selectedvertex = -1;
            for (int i = 0, j = 0; i < mesh.VertexCount; i++, j += 3)
            {
                mesh.Flag[i] = 0;
                MyGeometry.Vector3d v = p.Project(mesh.VertexPos, j);

                if (!viewport.Contains((int)v.x, (int)v.y))
                {
                    continue;
                }
                if (p.GetDepthValue((int)v.x, (int)v.y) - v.z < depthTolerance)
                {
                    continue;
                }

                {
                    double dx = u.x - v.x;
                    double dy = u.y - v.y;
                    double dist = dx * dx + dy * dy;

                    if (dist < closestDist)
                    {
                        closestDist = dist;
                        selectedvertex = i;
                    }
                }
            }

            if (selectedvertex != -1) mesh.Flag[selectedvertex] = 1;
        }

        /// <summary>
        /// Tests one DualVertexPos point per face, at offset 3 * face. This method builds its own
        /// projector instead of calling ObtainGLProjector.
        /// </summary>
        private void SelectFaceByPoint()
        {
            MyGeometry.Mesh mesh = meshRecord.Mesh;

            double depthTolerance = this.depthTolerance;
            OpenGLProjector p = new OpenGLProjector();

            Rectangle viewport = new Rectangle(0, 0, Width, Height);

            double closestDist = double.MaxValue;
            int selectedface = -1;
            MyGeometry.Vector2d u = currMousePosition;

            for (int i = 0, j = 0; i < mesh.FaceCount; i++, j += 3)
            {
                MyGeometry.Vector3d v = p.Project(mesh.DualVertexPos, j);

                if (!viewport.Contains((int)v.x, (int)v.y))
                {
                    continue;
                }

                if (p.GetDepthValue((int)v.x, (int)v.y) - v.z < depthTolerance)
                {
                    continue;
                }

                {
                    double dx = u.x - v.x;
                    double dy = u.y - v.y;
                    double dist = dx * dx + dy * dy;

                    if (dist < closestDist)
                    {
                        closestDist = dist;
                        selectedface = i;
                    }
                }
            }

            this.selectedFace = selectedface;
            Program.OutputText("Selected face: " + selectedface.ToString(), true);
        }

        /// <summary>
        /// Finds the candidate ring with a segment nearest the mouse, measured by the DualVertexPos
        /// point of the segment's face. That ring is taken out of both the candidate and final
        /// lists, and the segmentation is updated. List.Remove does nothing when the ring is not in
        /// allFinalRings.
        /// </summary>
        private void SelectIsolineByPoint()
        {
            MyGeometry.Mesh mesh = meshRecord.Mesh;

            if (this.meshRecord.IsoSegmenter == null) return;

            List<IsolineSegmenter.Isoline> rings = this.meshRecord.IsoSegmenter.allCandidateRings;
            
            // With no segmenter, or no candidate rings, a click does nothing.
            if (rings == null || rings.Count < 1) return;

            double depthTolerance = this.depthTolerance;
            ObtainGLProjector();
            OpenGLProjector p = glProjector;

            Rectangle viewport = new Rectangle(0, 0, Width, Height);

            double closestDist = double.MaxValue;
            IsolineSegmenter.Isoline closestIso = null;

            MyGeometry.Vector2d u = currMousePosition;
            foreach (IsolineSegmenter.Isoline iso in rings)
            {
                foreach (IsolineSegmenter.IsolineSegment seg in iso.segments)
                {
                    int j = seg.FaceIndex * 3;//p1
                    MyGeometry.Vector3d v = p.Project(mesh.DualVertexPos, j);

                    if (!viewport.Contains((int)v.x, (int)v.y))
                    {
                        continue;
                    }

                    if (p.GetDepthValue((int)v.x, (int)v.y) - v.z < depthTolerance)
                    {
                        continue;
                    }

                    {
                        double dx = u.x - v.x;
                        double dy = u.y - v.y;
                        double dist = dx * dx + dy * dy;

                        if (dist < closestDist)
                        {
                            closestDist = dist;
                            closestIso = iso;
                        }
                    }
                }
            }

            if (closestIso != null)
            {
                this.meshRecord.IsoSegmenter.allCandidateRings.Remove(closestIso);
                this.meshRecord.IsoSegmenter.allFinalRings.Remove(closestIso);
                this.meshRecord.IsoSegmenter.UpdateSegmentation();
                this.Refresh();
            }
        }


        /// <summary>
        /// Works like SelectVertexByPoint but also returns the index, or -1 when no vertex is
        /// on-screen and visible. It has the same side effect on mesh.Flag: all flags are cleared
        /// and the result is flagged.
        /// </summary>
        private int PickSelectedVertexByPoint(MyGeometry.Vector2d u)
        {
            MyGeometry.Mesh mesh = meshRecord.Mesh;

            double depthTolerance = this.depthTolerance;
            ObtainGLProjector();
            OpenGLProjector p = glProjector;

            Rectangle viewport = new Rectangle(0, 0, Width, Height);

            double closestDist = double.MaxValue;
            int selectedvertex = -1;
            for (int i = 0, j = 0; i < mesh.VertexCount; i++, j += 3)
            {
                mesh.Flag[i] = 0;
                MyGeometry.Vector3d v = p.Project(mesh.VertexPos, j);

                if (!viewport.Contains((int)v.x, (int)v.y))
                {
                    continue;
                }
                if (p.GetDepthValue((int)v.x, (int)v.y) - v.z < depthTolerance)
                {
                    continue;
                }

                {
                    double dx = u.x - v.x;
                    double dy = u.y - v.y;
                    double dist = dx * dx + dy * dy;

                    if (dist < closestDist)
                    {
                        closestDist = dist;
                        selectedvertex = i;
                    }
                }
            }

            if (selectedvertex != -1) mesh.Flag[selectedvertex] = 1;
            return selectedvertex;
        }

        #endregion
        #region Mat IO
        public void SaveTransformationMatrix(StreamWriter sw)
        {
            // Writes 16 lines, row by row: entry [i, j] for i from 0 to 3 and j from 0 to 3.
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                    sw.WriteLine(currTransformation[i, j]);
            }
        }

        public void LoadTransformationMatrix(StreamReader sw)
        {
            currTransformation = new MyGeometry.Matrix4d();
            for (int i = 0; i < (4 * 4); i++)
            {
                string str = sw.ReadLine();
                int i1 = i / 4;
                int i2 = i % 4;
                currTransformation[i1, i2] = double.Parse(str);
            }
        }
        #endregion

        /// <summary>
        /// Used for both the current stroke and every stroke in allScreenStrokePoints.
        /// </summary>
        Color strokeColor = Color.Red;
        public void SetMainStrokeColor(Color c)
        {
            strokeColor = c;
        }
        private void DrawStrokes()
        {
            DrawStroke(screenStrokePoints, strokeColor);
            foreach (List<MyGeometry.Vector2d> gl in allScreenStrokePoints)
            {
                DrawStroke(gl, strokeColor);
            }
        }

        private void DrawStroke(List<MyGeometry.Vector2d> stroke, Color c)
        {
            // A null or empty stroke draws nothing. A single point gives only the point marker,
            // since a line strip needs two vertices.
            if (stroke == null || stroke.Count < 1) return;
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0, Width, 0, Height);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glColor3ub(c.R, c.G, c.B);
            
            // The 10-pixel line width is left set after this method returns; DrawWireframe sets
            // its own width before drawing.
            Gl.glLineWidth(10);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glBegin(Gl.GL_LINE_STRIP);
            foreach (MyGeometry.Vector2d u in stroke)
            {
                MyGeometry.Vector2d v = u;
                Gl.glVertex2d(v.x, v.y);
            }
            Gl.glEnd();

            Gl.glPointSize(10);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (MyGeometry.Vector2d u in stroke)
            {
                MyGeometry.Vector2d v = u;
                Gl.glVertex2d(v.x, v.y);
            }
            Gl.glEnd();
            Gl.glDisable(Gl.GL_LINE_SMOOTH);

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }
    }

}
