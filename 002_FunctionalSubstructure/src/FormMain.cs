/*
 * Hosts an OpenGL mesh view with one tab per loaded mesh, a property grid, a thumbnail strip and
 * an output box, and routes toolbar clicks and key presses to the view and to each record's
 * isoline segmenter. Loading a mesh builds a MeshRecord, adds it to the view's meshes list and
 * opens a tab whose Tag holds the record and whose position is mirrored in the record's TabIndex.
 * Segmenter steps (feature points, colours, segmenting, save, load, match) all need the Segmenter
 * button to have built a segmenter on the record first. At load, images in model_images are paired
 * by name with the view's static spatial graphs to fill _all_shapes. RegisterObject then fills a
 * three-slot pick list from those shapes, which the synthesis button consumes and resets.
 */
using Tao.OpenGl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using MyGeometry;
using IsolineSegmentation;


namespace FunctionalSubstructure
{
    /// <summary>
    /// Maintains a mesh viewing window
    /// </summary>
    public class FormMain : System.Windows.Forms.Form
    {
        private ToolStrip toolStrip1;
        private SplitContainer splitContainer1;
        private Button buttonShowHideRightPanel;
        private ToolStripButton toolStripButtonShowHideEdges;
        private TabControl tabControlMain;
        private SplitContainer splitContainer2;
        private TextBox textBoxOutputText;
        private Button buttonShowHideDownPanel;
        private Button buttonClearOutputText;
        private ProgressBar SegProcess;
        private Button buttonCloseModel;
        private MeshView meshView;
        private ThumbnailsSequence flpThumbnails;
        /// <summary>
        /// Mode buttons that SetMode unchecks, so a caller must set Checked on its own button after
        /// calling SetMode or it is cleared again.
        /// </summary>
        private List<ToolStripButton> corelatedbuttons = new List<ToolStripButton>();
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem groupComponentsToolStripMenuItem;
        private ToolStripMenuItem nullToolStripMenuItem;

        /// <summary>
        /// Set by LoadMesh to the chosen path minus its last four characters.
        /// </summary>
        private string objectName = null;
        /// <summary>
        /// Counter stepped by the D0 and D9 keys to walk MeshView.spatialgraphs; starts at 1 and
        /// may go negative.
        /// </summary>
        private int index = 1;

        private ToolStripSeparator toolStripSeparator5;
        private ToolStripButton toolStripButton_3Synthesize;
        private ToolStripButton toolStripButtonPreviousModel;
        private ToolStripButton toolStripButtonNxtModel;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripButton toolStripButtonViewTool;
        private ToolStripButton toolStripButtonPickTool;
        private ToolStripButton toolStripButtonSmoothShading;
        private ToolStripButton toolStripButtonSegmenter;
        private ToolStripButton toolStripButtonPrevFP;
        private ToolStripButton toolStripButtonNextFP;
        private ToolStripButton toolStripButtonSegColor;
        private ToolStripButton toolStripButtonSaveSeg;
        private ToolStripButton toolStripButtonLoadSeg;
        private ToolStripButton toolStripButtonSegment;
        private ToolStripTextBox toolStripTextBoxSegments;
        private ToolStripButton toolStripButtonMatch;
        private PropertyGrid propertyGrid;
        /// <summary>
        /// One options object shared by every segmenter CreateIsolineSegmenter builds; the grid
        /// edits it while a record has no segmenter yet.
        /// </summary>
        private IsolineSegmenter.Options isoOptions = new IsolineSegmenter.Options();
        private StochasticMatching.Options matchOptions = new StochasticMatching.Options();
        /// <summary>
        /// Up to three picked shapes; null until the first RegisterObject call and again after each
        /// synthesis.
        /// </summary>
        private ComponentGraph[] _shape_triplet = null;
        /// <summary>
        /// Shapes that have a matching image, in the order their thumbnails were added, so index i
        /// here is thumbnail i.
        /// </summary>
        private List<ComponentGraph> _all_shapes = new List<ComponentGraph>();
        /// <summary>
        /// Next slot of _shape_triplet to write; cycles 0, 1, 2.
        /// </summary>
        private int _curr_shape_index = 0;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Default constructor to initialize the form
        /// </summary>
        public FormMain()
        {
            InitializeComponent();
            // Only these two buttons take part in the checked-state exclusivity kept by SetMode.
            corelatedbuttons.Add(toolStripButtonViewTool);
            corelatedbuttons.Add(toolStripButtonPickTool);
        }
        /// <summary>
        /// Unchecks every mode button, then switches the view's mode and repaints; the keyboard
        /// path through here leaves no button checked.
        /// </summary>
        public void SetMode(MeshView.EnumOperationMode mode)
        {
            foreach (ToolStripButton button in corelatedbuttons)
                button.Checked = false;
            meshView.CurrentMode = mode;
            meshView.Refresh();
        }
       
        public MeshView GetMeshView()
        {
            return meshView;
        }

        public ContextMenuStrip GetContextMenuStrip()
        {
            return contextMenuStrip;
        }

        /// <summary>
        /// ProgressBar.Increment clamps at Maximum, so extra steps do not overflow the bar.
        /// </summary>
        public void UpdataSegProcess(int step)
        {
            SegProcess.Increment(step);
        }
        public void EndSegProcess()
        {
            SegProcess.Value = SegProcess.Maximum;
            SegProcess.Hide();
        }
        /// <summary>
        /// Resets to Minimum and shows the bar; EndSegProcess is the matching call that fills and
        /// hides it.
        /// </summary>
        public void BeginProcess()
        {
            SegProcess.Value = SegProcess.Minimum;
            SegProcess.Show();
        }

        /// <summary>
        /// Shows the record's segmenter, or before it is built the options it will be built with.
        /// </summary>
        public void SetPropertyGridObject(MeshRecord rec)
        {
            // Once the segmenter exists the grid edits it directly; before that, edits go to the
            // shared isoOptions.
            if (rec.IsoSegmenter != null)
                propertyGrid.SelectedObject = rec.IsoSegmenter;
            else
                propertyGrid.SelectedObject = isoOptions;
        }

        public void AddTabObject(MeshRecord rec)
        {
            
            string strPath = rec.Filename;
            TabPage page = new TabPage(strPath);

            page.Tag = rec;

            // Read before Add, so the count equals the new page's position: with two tabs open the
            // new record gets 2. The byte cast wraps past 255 tabs.
            rec.TabIndex = (byte)tabControlMain.TabPages.Count;

            tabControlMain.TabPages.Add(page);

            // Selecting the page raises SelectedIndexChanged, which looks the record up in
            // meshView.meshes, so the record must already be there.
            tabControlMain.SelectedTab = page;
        }

        public void SetTabObject(MeshRecord rec)
        {
            if (rec == null)
                return;

            int TabIndex = rec.TabIndex;
            if (TabIndex < 0)
                return;
            // Relies on TabIndex matching the page position, which AddTabObject and the close
            // handler keep in step.
            TabPage page = tabControlMain.TabPages[TabIndex];
            
            tabControlMain.SelectedTab = page;  
        }
        /// <summary>
        /// Writes the view's transformation matrix to a chosen file. The writer opens the file
        /// before the ".cam" test, which is case-sensitive, so any other chosen name is still
        /// created.
        /// </summary>
        private void SaveCrtCam()
        {
            if (meshView.MeshRecord == null)
                return;
           SaveFileDialog dlg = new SaveFileDialog();
           dlg.FileName = "";
           dlg.Filter = "Exist Segmentation File (*.cam)|*.cam|All files (*.*)|*.*";
           dlg.CheckFileExists = false;
           DialogResult result = dlg.ShowDialog(this);
           if (result == DialogResult.OK)
           {
               string filepath = dlg.FileName;
               string suffix = filepath.Substring(filepath.Length - 4, 4);
               string filename = Path.GetFileName(filepath);

               using (StreamWriter sr = new StreamWriter(filepath))
                   if (suffix.Equals(".cam"))// save .cam file
                       meshView.SaveTransformationMatrix(sr);
               meshView.Refresh();

           }
        }
        /// <summary>
        /// Reads a transformation matrix back into the view; only names ending exactly in ".cam"
        /// are parsed, others are opened and ignored.
        /// </summary>
        private void LoadCrtCam()
        {
            if (meshView.MeshRecord == null)
                return;
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = "";
            dlg.Filter = "Exist Segmentation File (*.cam)|*.cam|All files (*.*)|*.*";
            dlg.CheckFileExists = true;
            DialogResult result = dlg.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                string filepath = dlg.FileName;
                string suffix = filepath.Substring(filepath.Length - 4, 4);
                string filename = Path.GetFileName(filepath);

                using (StreamReader sr = new StreamReader(filepath))
                    if (suffix.Equals(".cam"))// load .cam file
                        meshView.LoadTransformationMatrix(sr);
                meshView.Refresh();

            }
        }

        private void FormMain_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
        }

        /// <summary>
        /// Because the form has KeyPreview set, these keys reach it before the focused control. F2
        /// and F3 set the mode directly, so the toolbar buttons' checked state is left untouched;
        /// keys without a branch do nothing.
        /// </summary>
        private void FormMain_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (IsTyping()) return;
            switch (e.KeyData)
            {
                case Keys.F1:
                    LoadMesh();
                    break;
                case Keys.F2:
                    meshView.CurrentMode = MeshView.EnumOperationMode.Viewing;
                    break;
                case Keys.F3:
                    meshView.CurrentMode = MeshView.EnumOperationMode.Picking;
                    break;
                case Keys.F4:
                    break;
                case Keys.F5:
                    toolStripButtonShowHideEdges_Click(sender, e);
                    break;
                case Keys.F6:
                    break;
                case Keys.F7:
                    break;
                case Keys.F8:
                    break;
                case Keys.F9:
                    break;
                case Keys.F10:
                    break;
            }
        }

        /// <summary>Keys typed into the property grid or the parts box only edit the text there.</summary>
        private bool IsTyping()
        {
            return propertyGrid.ContainsFocus || toolStripTextBoxSegments.Focused;
        }

        /// <summary>
        /// S toggles between Viewing and ComponentGrouping, C and L save and load the camera, and
        /// D0 and D9 step backwards and forwards through the spatial graphs.
        /// </summary>
        private void FormMain_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (IsTyping()) return;
            switch (e.KeyData)
            {
                case Keys.S:
                    MeshView a_view;
                    a_view = Program.CurrentActiveView;
                    if (meshView.CurrentMode == MeshView.EnumOperationMode.Viewing)
                        SetMode(MeshView.EnumOperationMode.ComponentGrouping);
                    else
                        SetMode(MeshView.EnumOperationMode.Viewing);
                    break;
                case Keys.C:
                    SaveCrtCam();
                    break;
                case Keys.L:
                    LoadCrtCam();
                    break;
                case Keys.D:
                    break;
                // Shows graphs in reverse order as index grows. C# % keeps the sign of the
                // dividend, so the second "+ total) % total" brings negatives into range. With
                // total 5: index 1 gives 3, index 2 gives 2, and index 5 gives (-1 % 5 + 5) % 5 =
                // 4.
                case Keys.D0:
                    {

                        // With no graphs there is nothing to load, and the modulo below would
                        // divide by zero.
                        if (MeshView.spatialgraphs == null || MeshView.spatialgraphs.Count == 0) return;


                        int total = MeshView.spatialgraphs.Count;
                        // Post-increment: the old value of index is used, then index grows by one.
                        int nextid = ((total - 1 - (index++)) % total + total) % total;
                        Program.OutputText(nextid.ToString(),true);
                        meshView.LoadComponentGraph2Mesh(MeshView.spatialgraphs[nextid]);
                        meshView.Refresh();

                    }
                    break;
                case Keys.D9:
                    {


                        if (MeshView.spatialgraphs == null || MeshView.spatialgraphs.Count == 0) return;


                        int total = MeshView.spatialgraphs.Count;
                        // Post-decrement walks the other way: with total 5, index 1 gives 3, then
                        // 0 gives 4, then -1 gives 0.
                        int nextid = ((total - 1 - (index--)) % total + total) % total;
                        Program.OutputText(nextid.ToString(), true);
                        meshView.LoadComponentGraph2Mesh(MeshView.spatialgraphs[nextid]);
                        meshView.Refresh();

                    }
                    break;
            }
        }

        private void toolStripButtonViewTool_Click(object sender, EventArgs e)
        {
            SetMode(MeshView.EnumOperationMode.Viewing);
            toolStripButtonViewTool.Checked = true;
        }

        /// <summary>
        /// Sets Sketching mode, not the Picking mode that F3 sets.
        /// </summary>
        private void toolStripButtonPickTool_Click(object sender, EventArgs e)
        {
            SetMode(MeshView.EnumOperationMode.Sketching);
            toolStripButtonPickTool.Checked = true;
        }

        private void toolStripButtonSmoothShading_Click(object sender, EventArgs e)
        {
            meshView.SmoothShading = !meshView.SmoothShading;
            // The button's check mirrors the view's flag instead of toggling on its own, so the
            // two cannot drift apart.
            toolStripButtonSmoothShading.Checked = meshView.SmoothShading;
        }

 

        private void tabControlMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControlMain.SelectedTab != null)
            {
                
                // Each tab's Tag holds its MeshRecord, set in AddTabObject.
                MeshRecord rec = (MeshRecord)tabControlMain.SelectedTab.Tag;

                // The view switches only to a record it still holds, so a tab whose record was
                // removed leaves the current record in place.
                if (meshView.meshes.Contains(rec))
                    meshView.MeshRecord = rec;

                // Each algorithm object of the now-current record is asked to push its data again,
                // so the view draws that record's results.
                foreach (MeshView.IMeshDisplay obj in meshView.MeshRecord.AlgorithmObjects)
                {
                    obj.SetData();
                }

            }
            else
            {
                meshView.MeshRecord = null;
            }
        }

        /// <summary>
        /// Clears the view, removes the selected tab and its record, and renumbers the remaining
        /// tabs.
        /// </summary>
        private void buttonCloseModel_Click(object sender, EventArgs e)
        {
            meshView.Clear();

            if (tabControlMain.SelectedTab == null)
                return;

            MeshRecord meshRec = (MeshRecord)tabControlMain.SelectedTab.Tag;
            if (meshRec != null)
            {
                // Removing the selected page can move the selection and run the tab-change handler
                // before the record leaves meshes.
                tabControlMain.TabPages.Remove(tabControlMain.SelectedTab);
                //reorder
                int TabIndex = 0;

                // Renumbers so TabIndex again equals page position: closing the middle of three
                // tabs turns the last tab's 2 into 1.
                foreach (TabPage page in tabControlMain.TabPages)
                {
                    MeshRecord rec = (MeshRecord)page.Tag;
                    rec.TabIndex = (byte)TabIndex++;
                }

                if (meshView.meshes.Contains(meshRec))
                {
                    meshView.meshes.Remove(meshRec);

                    // The current record is cleared only when no mesh remains; otherwise the view
                    // keeps whichever record the tab change chose.
                    if (meshView.meshes.Count < 1)
                        meshView.MeshRecord = null;

                    meshView.Refresh();
                }
            }
        }

        private void buttonShowHideRightPanel_Click(object sender, EventArgs e)
        {
            splitContainer1.Panel2Collapsed = !splitContainer1.Panel2Collapsed;
        }

        private void buttonShowHideDownPanel_Click(object sender, EventArgs e)
        {
            splitContainer2.Panel2Collapsed = !splitContainer2.Panel2Collapsed;
        }

        private void buttonClearOutputText_Click(object sender, EventArgs e)
        {
            textBoxOutputText.Text = "";
        }
        /// <summary>
        /// Let the user choose a mesh file, load it, and display the mesh in mesh view panel
        /// </summary>
        /// <returns>
        /// the mesh just loaded.
        /// </returns>
        private Mesh LoadMesh()
        {
            // Returns null when the dialog is cancelled.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = "";
            dlg.Filter = "Wavefront Object File (*.obj;*.off)|*.obj;*.off|All files (*.*)|*.*";
            dlg.CheckFileExists = true;
            DialogResult result = dlg.ShowDialog(this);
            if (result == DialogResult.OK)
                return LoadMesh(dlg.FileName);
            return null;
        }

        /// <summary>
        /// Loads the mesh file at filepath and shows it in a new tab.
        /// </summary>
        private Mesh LoadMesh(string filepath)
        {
            // The suffix is the text after the last dot in the whole path: "C:\m\chair.off" gives
            // "off", and a path with no dot gives the path itself.
            string[] temp = filepath.Split('.');
            string suffix;
            if (temp.Length > 0)
                suffix = temp[temp.Length - 1];
            else
                suffix = "obj";
            string filename = Path.GetFileName(filepath);
            // Assumes a three-letter extension: "C:\m\chair.obj" gives "C:\m\chair".
            objectName = filepath.Substring(0, filepath.Length - 4);
            Mesh mesh;
            using (StreamReader sr = new StreamReader(filepath))
                mesh = new Mesh(sr,suffix);
            MeshRecord rec = new MeshRecord(mesh);
            rec.Filename = filepath;
            //add to the meshview
            meshView.meshes.Add(rec);
            meshView.MeshRecord = rec;
            
            meshView.DividMeshIntoCompnents();
               
            AddTabObject(rec);
            return mesh;
        }

        /// <summary>
        /// Builds the segmenter of the current record with the options as they are now, and
        /// hands it to the view to draw.
        /// </summary>
        private void CreateIsolineSegmenter()
        {
            MeshRecord rec = meshView.MeshRecord;
            if (rec == null)
                return;
            // The old segmenter leaves AlgorithmObjects first, so the view does not keep drawing
            // two for the same record.
            if (rec.IsoSegmenter != null)
                rec.AlgorithmObjects.Remove(rec.IsoSegmenter);
            // Built from isoOptions as they stand now; later edits to isoOptions reach a segmenter
            // only when this runs again.
            rec.IsoSegmenter = new IsolineSegmenter(rec.Mesh, isoOptions, (byte)rec.TabIndex);
            rec.AlgorithmObjects.Add(rec.IsoSegmenter);
            // After the build the grid shows the segmenter itself rather than the options.
            SetPropertyGridObject(rec);
            meshView.Refresh();
        }
        private void CreateRandomWalkSegmenter()
        {

        }

        public void OutputText(string s, bool newLine)
        {
            if (newLine)
                textBoxOutputText.AppendText(s + System.Environment.NewLine);
            else
                textBoxOutputText.AppendText(s);
        }

        /// <summary>
        /// Writes the series, and the second one when given, to the output box.
        /// </summary>
        public void DisplayData(double[] data1, double[] data2, int index)
        {
            OutputText("view " + index + ": " + string.Join(" ", data1), true);
            if (data2 != null)
                OutputText("view " + index + ": " + string.Join(" ", data2), true);
        }
        /// <summary>
        /// These three handlers do nothing until the current record has a segmenter, then step or
        /// recolour it and repaint.
        /// </summary>
        private void PrevFP_Click(object sender, EventArgs e)
        {
            if (meshView.MeshRecord == null || meshView.MeshRecord.IsoSegmenter == null)
                return;
            meshView.MeshRecord.IsoSegmenter.PrevFP();
            meshView.Refresh();
        }
        private void NextFP_Click(object sender, EventArgs e)
        {
            if (meshView.MeshRecord == null || meshView.MeshRecord.IsoSegmenter == null)
                return;
            meshView.MeshRecord.IsoSegmenter.NextFP();
            meshView.Refresh();
        }

        private void RefreshSegColor_Click(object sender, EventArgs e)
        {
            if (meshView.MeshRecord == null || meshView.MeshRecord.IsoSegmenter == null)
                return;
            meshView.MeshRecord.IsoSegmenter.GetSegColor();
            meshView.Refresh();
        }
        /// <summary>
        /// Segments the current mesh into the number of parts in the box beside the button.
        /// </summary>
        private void runSegmentation_Click(object sender, EventArgs e)
        {
            if (meshView.MeshRecord == null || meshView.MeshRecord.IsoSegmenter == null)
                return;
            int parts;
            // Text that is not an integer ignores the click; any integer, including zero or a
            // negative one, goes to the segmenter unchanged.
            if (!int.TryParse(toolStripTextBoxSegments.Text, out parts))
                return;
            meshView.MeshRecord.IsoSegmenter.RunSegmentation(parts);
            // SetData after segmenting so the view draws the new regions.
            meshView.MeshRecord.IsoSegmenter.SetData();
            meshView.Refresh();
        }
        private void saveSegmentation_Click(object sender, EventArgs e)
        {
            // Saving needs at least one region, so a segmenter that has not yet segmented writes
            // nothing.
            if (meshView.MeshRecord == null || meshView.MeshRecord.IsoSegmenter == null || meshView.MeshRecord.IsoSegmenter.SegRegtionNum < 1)
                return;
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = "";
            dlg.Filter = "Segmentation File (*.seg)|*.seg|All files (*.*)|*.*";
            dlg.CheckFileExists = false;
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                StreamWriter sw = new StreamWriter(dlg.FileName);
                meshView.MeshRecord.IsoSegmenter.SaveSegmentation(sw);
                sw.Close();
            }
        }
        /// <summary>
        /// Loads a segmentation into the current record's existing segmenter; a segmenter must have
        /// been built first.
        /// </summary>
        private void loadSegmentation_Click(object sender, EventArgs e)
        {
            if (meshView.MeshRecord == null || meshView.MeshRecord.IsoSegmenter == null)
                return;
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = "";
            dlg.Filter = "Segmentation File (*.seg)|*.seg|All files (*.*)|*.*";
            dlg.CheckFileExists = true;
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                StreamReader sr = new StreamReader(dlg.FileName);
                meshView.MeshRecord.IsoSegmenter.LoadSegmentation(sr);
                sr.Close();
                meshView.Refresh();
            }
        }

        /// <summary>
        /// Matches the segmenters of the first two open meshes with the options shown in the
        /// grid, then shows the match's tables.
        /// </summary>
        private void buttonMatch_Click(object sender, EventArgs e)
        {
            // Uses the first two meshes in load order, not the selected tab, and both need a
            // segmenter already built.
            if (meshView.meshes.Count < 2)
                return;
            IsolineSegmenter m1 = meshView.meshes[0].IsoSegmenter;
            IsolineSegmenter m2 = meshView.meshes[1].IsoSegmenter;
            if (m1 == null || m2 == null)
                return;
            // The grid switches to the match options just used, so edits made there take effect on
            // the next Match.
            propertyGrid.SelectedObject = matchOptions;
            StochasticMatching match = new StochasticMatching(m1, m2, matchOptions);
            meshView.Refresh();
            List<double[][]> tables = new List<double[][]>();
            if (match.DistMatrix != null)
                tables.Add(match.DistMatrix);
            if (match.votingtable != null)
                tables.Add(match.votingtable);
            // The distance table comes before the voting table when both exist; no window opens
            // when neither does.
            if (tables.Count > 0)
                new FormVoteTable(tables).Show(this);
        }

        private void propertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Only repaints; a change made while the grid shows isoOptions does not rebuild any
            // segmenter.
            meshView.Refresh();
        }

        private void runUpdateIsosegmentor_Click(object sender, EventArgs e)
        {
            CreateIsolineSegmenter();
        }

        public void MakeThumnails(List<Image> images)
        {
            // Any thumbnail generation in progress is stopped before the new list is shown.
            flpThumbnails.StopThumbnailsGeneration();
            flpThumbnails.ShowThumbnails(images);
        }

        private void groupComponentsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            meshView.GroupComponents();
            meshView.Refresh();
        }

        private void toolStripButtonShowHideEdges_Click(object sender, EventArgs e)
        {
            meshView.ShowHiddenLine = !meshView.ShowHiddenLine;
            toolStripButtonShowHideEdges.Checked = meshView.ShowHiddenLine;
            meshView.Refresh();
        }

        /// <summary>
        /// Requires MeshView.spatialgraphs to be filled before the form loads, since every image is
        /// compared against it.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            string imagedir = ".\\model_images\\";
            string[] filepaths = Directory.Exists(imagedir) ? Directory.GetFiles(imagedir, "*.png") : new string[0];

            List<Image> images = new List<Image>();
            int idx = 0;
            foreach (string filepath in filepaths)
            {
                //load the corresponding component graph
                // Mono lists the files as .\model_images\/name.png, so the last of either separator counts.
                int gr_idx = Math.Max(filepath.LastIndexOf('\\'), filepath.LastIndexOf('/'));
                int gr_ix2 = filepath.LastIndexOf('.');
                 
                // The file name without its extension: ".\model_images\Chair01.png" gives
                // "Chair01".
                string id = filepath.Substring(gr_idx + 1, gr_ix2 - gr_idx - 1);

                foreach (ComponentGraph graph in MeshView.spatialgraphs)
                {
                    ComponentGraph graphinlist = graph;
                    string fname = graphinlist.meshfile;
                    int ka = fname.LastIndexOf('\\');
                    // Drops the folder and the last four characters of the graph's mesh file:
                    // "D:\data\chair01.obj" gives "chair01", which matches "Chair01" because the
                    // comparison below ignores case.
                    string gs_name = fname.Substring(ka + 1, fname.Length - ka - 1 - 4);
 


                    if (gs_name.ToLower() == id.ToLower())
                    {
                        // Only an image with a shape gets a thumbnail, so thumbnail i shows shape i.
                        // Read through File, which MONO_IOMAP serves; GDI+ opens the path itself and cannot.
                        images.Add(new Bitmap(new MemoryStream(File.ReadAllBytes(filepath))));
                        _all_shapes.Add(graphinlist);
                        // Stops at the first matching graph, so each image adds at most one shape,
                        // while a graph named by two images is added twice.
                        break;
                    }
                }
                idx++;
            }

            MakeThumnails(images);
           




            // Symmetry triplets are computed only for shapes that got a thumbnail.
            foreach (ComponentGraph graph in _all_shapes)
            {
                ComponentGraph graphinlist = graph;
                graphinlist.GetSymmetryTriplets();
            }
            // The view, not the property grid, holds the focus at start, so the shortcuts work at once.
            ActiveControl = meshView;
        }

        /// <summary>
        /// Ignores an index outside _all_shapes and a shape already picked, compared by reference.
        /// Slots fill round-robin, so picking A, B, C, D leaves [D, B, C] with the next write going
        /// to slot 1.
        /// </summary>
        public void RegisterObject(int thumbIndex)
        {
            if (_all_shapes == null || thumbIndex < 0 || thumbIndex >= _all_shapes.Count)
                return;
            if (_shape_triplet == null)
            {
                _shape_triplet = new ComponentGraph[3];
                _curr_shape_index = 0;
            }
            ComponentGraph shape = _all_shapes[thumbIndex];

            for (int i = 0; i < 3; i++)
            {
                if (_shape_triplet[i] == shape)
                {
                    Program.OutputText("object already in list ...", true);
                    return;
                }
            }

            Program.OutputText(" -- selected object, index = " + _curr_shape_index, true);

            _shape_triplet[_curr_shape_index] = shape;

            _curr_shape_index = (_curr_shape_index + 1) % 3;
        }

        private void toolStripButton_3Synthesize_Click(object sender, EventArgs e)
        {

            // The view is cleared before the pick count is checked, so even a rejected run leaves
            // it empty.
            meshView.Clear();


            int anchorCount = 0;
            if (_shape_triplet != null)
            {
                foreach (ComponentGraph g in _shape_triplet)
                {
                    if (g != null) anchorCount++;
                }
            }

            if (anchorCount < 2)
            {
                Program.OutputText("please select at least 2 objects!", true);
                return;
            }

            // Always 3, since the only array assigned here is created with three slots in
            // RegisterObject.
            int count = _shape_triplet.Length;

            Program.OutputText( "--------------------------------------------", true);

            // Each picked shape in turn is the subject and the other picked shapes are its
            // anchors: with [A, B, null] the view reshuffles A against [B], then B against [A].
            for (int caseId = 0; caseId < count; caseId++)
            {

                ComponentGraph idl = _shape_triplet[caseId];

                if (idl == null) continue;
   
                List<ComponentGraph> anchors = new List<ComponentGraph>();
                for (int j = 0; j < count; j++)
                {
                    if (j == caseId) continue;
                    ComponentGraph anchor = _shape_triplet[j];
                    if (anchor != null)
                        anchors.Add(anchor);
                }

                meshView.TripletsGraphReshuffle(idl, anchors);
                
                meshView.Refresh();
            }

            // Reports the size of the view's synthesized component list after all subjects have
            // run.
            Program.OutputText("# mesh generated: "+meshView.synthesizedCuboidMeshComponents.Count , true);

            Program.OutputText("--------------------------------------------", true);

            // Resetting means the next synthesis needs fresh picks, starting from slot 0.
            _shape_triplet = null;
            _curr_shape_index = 0;
           
        }

        private void toolStripButtonPreviousModel_Click(Object sender, EventArgs e)
        {
            meshView.PrevModel();
        }

        private void toolStripButtonNxtModel_Click(Object sender, EventArgs e)
        {
            meshView.NextModel();
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the controls it does not hold are
            // disposed by the base form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton_3Synthesize = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonPreviousModel = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonNxtModel = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonShowHideEdges = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonViewTool = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonPickTool = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSmoothShading = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSegmenter = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonPrevFP = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonNextFP = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSegColor = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSaveSeg = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonLoadSeg = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSegment = new System.Windows.Forms.ToolStripButton();
            this.toolStripTextBoxSegments = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripButtonMatch = new System.Windows.Forms.ToolStripButton();
            this.propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.buttonShowHideDownPanel = new System.Windows.Forms.Button();
            this.buttonCloseModel = new System.Windows.Forms.Button();
            this.buttonShowHideRightPanel = new System.Windows.Forms.Button();
            this.meshView = new IsolineSegmentation.MeshView();
            this.buttonClearOutputText = new System.Windows.Forms.Button();
            this.textBoxOutputText = new System.Windows.Forms.TextBox();
            this.tabControlMain = new System.Windows.Forms.TabControl();
            this.flpThumbnails = new FunctionalSubstructure.ThumbnailsSequence();
            this.SegProcess = new System.Windows.Forms.ProgressBar();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.groupComponentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nullToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(48, 48);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton_3Synthesize,
            this.toolStripButtonPreviousModel,
            this.toolStripButtonNxtModel,
            this.toolStripSeparator5,
            this.toolStripButtonShowHideEdges,
            this.toolStripSeparator6,
            this.toolStripButtonViewTool,
            this.toolStripButtonPickTool,
            this.toolStripButtonSmoothShading,
            this.toolStripButtonSegmenter,
            this.toolStripButtonPrevFP,
            this.toolStripButtonNextFP,
            this.toolStripButtonSegColor,
            this.toolStripButtonSaveSeg,
            this.toolStripButtonLoadSeg,
            this.toolStripButtonSegment,
            this.toolStripTextBoxSegments,
            this.toolStripButtonMatch});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.toolStrip1.Size = new System.Drawing.Size(1277, 55);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButton_3Synthesize
            // 
            this.toolStripButton_3Synthesize.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_3Synthesize.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_3Synthesize.Image")));
            this.toolStripButton_3Synthesize.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_3Synthesize.Name = "toolStripButton_3Synthesize";
            this.toolStripButton_3Synthesize.Size = new System.Drawing.Size(52, 52);
            this.toolStripButton_3Synthesize.Text = "toolStripButton2";
            this.toolStripButton_3Synthesize.ToolTipText = "start synthesis";
            this.toolStripButton_3Synthesize.Click += new System.EventHandler(this.toolStripButton_3Synthesize_Click);
            // 
            // toolStripButtonPreviousModel
            // 
            this.toolStripButtonPreviousModel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonPreviousModel.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonPreviousModel.Image")));
            this.toolStripButtonPreviousModel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonPreviousModel.Name = "toolStripButtonPreviousModel";
            this.toolStripButtonPreviousModel.Size = new System.Drawing.Size(52, 52);
            this.toolStripButtonPreviousModel.Text = "toolStripButton3";
            this.toolStripButtonPreviousModel.ToolTipText = "Nevigate to the previous model";
            this.toolStripButtonPreviousModel.Click += new System.EventHandler(this.toolStripButtonPreviousModel_Click);
            // 
            // toolStripButtonNxtModel
            // 
            this.toolStripButtonNxtModel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonNxtModel.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonNxtModel.Image")));
            this.toolStripButtonNxtModel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonNxtModel.Name = "toolStripButtonNxtModel";
            this.toolStripButtonNxtModel.Size = new System.Drawing.Size(52, 52);
            this.toolStripButtonNxtModel.Text = "toolStripButton2";
            this.toolStripButtonNxtModel.ToolTipText = "Nevigate to the next model";
            this.toolStripButtonNxtModel.Click += new System.EventHandler(this.toolStripButtonNxtModel_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 55);
            // 
            // toolStripButtonShowHideEdges
            // 
            this.toolStripButtonShowHideEdges.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonShowHideEdges.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonShowHideEdges.Image")));
            this.toolStripButtonShowHideEdges.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonShowHideEdges.Name = "toolStripButtonShowHideEdges";
            this.toolStripButtonShowHideEdges.Size = new System.Drawing.Size(52, 52);
            this.toolStripButtonShowHideEdges.Text = "Show/Hide Edges";
            this.toolStripButtonShowHideEdges.ToolTipText = "F5: Show/Hide Edges";
            this.toolStripButtonShowHideEdges.Click += new System.EventHandler(this.toolStripButtonShowHideEdges_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 55);
            // 
            // toolStripButtonViewTool
            // 
            this.toolStripButtonViewTool.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonViewTool.Name = "toolStripButtonViewTool";
            this.toolStripButtonViewTool.Text = "View";
            this.toolStripButtonViewTool.ToolTipText = "F2: Viewing mode";
            this.toolStripButtonViewTool.Click += new System.EventHandler(this.toolStripButtonViewTool_Click);
            // 
            // toolStripButtonPickTool
            // 
            this.toolStripButtonPickTool.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonPickTool.Name = "toolStripButtonPickTool";
            this.toolStripButtonPickTool.Text = "Sketch";
            this.toolStripButtonPickTool.ToolTipText = "Sketching mode: draw a stroke across a symmetric shape";
            this.toolStripButtonPickTool.Click += new System.EventHandler(this.toolStripButtonPickTool_Click);
            // 
            // toolStripButtonSmoothShading
            // 
            this.toolStripButtonSmoothShading.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonSmoothShading.Name = "toolStripButtonSmoothShading";
            this.toolStripButtonSmoothShading.Text = "Smooth";
            this.toolStripButtonSmoothShading.ToolTipText = "Smooth shading";
            this.toolStripButtonSmoothShading.Click += new System.EventHandler(this.toolStripButtonSmoothShading_Click);
            // 
            // toolStripButtonSegmenter
            // 
            this.toolStripButtonSegmenter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonSegmenter.Name = "toolStripButtonSegmenter";
            this.toolStripButtonSegmenter.Text = "Segmenter";
            this.toolStripButtonSegmenter.ToolTipText = "Build the isoline segmenter of the current mesh with the options in the grid";
            this.toolStripButtonSegmenter.Click += new System.EventHandler(this.runUpdateIsosegmentor_Click);
            // 
            // toolStripButtonPrevFP
            // 
            this.toolStripButtonPrevFP.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonPrevFP.Name = "toolStripButtonPrevFP";
            this.toolStripButtonPrevFP.Text = "Prev FP";
            this.toolStripButtonPrevFP.ToolTipText = "Previous feature point";
            this.toolStripButtonPrevFP.Click += new System.EventHandler(this.PrevFP_Click);
            // 
            // toolStripButtonNextFP
            // 
            this.toolStripButtonNextFP.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonNextFP.Name = "toolStripButtonNextFP";
            this.toolStripButtonNextFP.Text = "Next FP";
            this.toolStripButtonNextFP.ToolTipText = "Next feature point";
            this.toolStripButtonNextFP.Click += new System.EventHandler(this.NextFP_Click);
            // 
            // toolStripButtonSegColor
            // 
            this.toolStripButtonSegColor.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonSegColor.Name = "toolStripButtonSegColor";
            this.toolStripButtonSegColor.Text = "Colors";
            this.toolStripButtonSegColor.ToolTipText = "Refresh the segment colors";
            this.toolStripButtonSegColor.Click += new System.EventHandler(this.RefreshSegColor_Click);
            // 
            // toolStripButtonSaveSeg
            // 
            this.toolStripButtonSaveSeg.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonSaveSeg.Name = "toolStripButtonSaveSeg";
            this.toolStripButtonSaveSeg.Text = "Save Seg";
            this.toolStripButtonSaveSeg.ToolTipText = "Save the segmentation";
            this.toolStripButtonSaveSeg.Click += new System.EventHandler(this.saveSegmentation_Click);
            // 
            // toolStripButtonLoadSeg
            // 
            this.toolStripButtonLoadSeg.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonLoadSeg.Name = "toolStripButtonLoadSeg";
            this.toolStripButtonLoadSeg.Text = "Load Seg";
            this.toolStripButtonLoadSeg.ToolTipText = "Load a segmentation";
            this.toolStripButtonLoadSeg.Click += new System.EventHandler(this.loadSegmentation_Click);
            // 
            // toolStripButtonSegment
            // 
            this.toolStripButtonSegment.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonSegment.Name = "toolStripButtonSegment";
            this.toolStripButtonSegment.Text = "Segment";
            this.toolStripButtonSegment.ToolTipText = "Segment into the number of parts beside";
            this.toolStripButtonSegment.Click += new System.EventHandler(this.runSegmentation_Click);
            // 
            // toolStripTextBoxSegments
            // 
            this.toolStripTextBoxSegments.Name = "toolStripTextBoxSegments";
            this.toolStripTextBoxSegments.Size = new System.Drawing.Size(30, 55);
            this.toolStripTextBoxSegments.Text = "2";
            this.toolStripTextBoxSegments.ToolTipText = "Number of segments";
            // 
            // toolStripButtonMatch
            // 
            this.toolStripButtonMatch.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonMatch.Name = "toolStripButtonMatch";
            this.toolStripButtonMatch.Text = "Match";
            this.toolStripButtonMatch.ToolTipText = "Match the first two meshes with the options in the grid";
            this.toolStripButtonMatch.Click += new System.EventHandler(this.buttonMatch_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 55);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
            this.splitContainer1.Panel1.Controls.Add(this.tabControlMain);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Control;
            this.splitContainer1.Panel2.Controls.Add(this.flpThumbnails);
            this.splitContainer1.Panel2.Controls.Add(this.propertyGrid);
            this.splitContainer1.Size = new System.Drawing.Size(1277, 707);
            this.splitContainer1.SplitterDistance = 877;
            this.splitContainer1.SplitterWidth = 6;
            this.splitContainer1.TabIndex = 1;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 30);
            this.splitContainer2.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.buttonShowHideDownPanel);
            this.splitContainer2.Panel1.Controls.Add(this.buttonCloseModel);
            this.splitContainer2.Panel1.Controls.Add(this.buttonShowHideRightPanel);
            this.splitContainer2.Panel1.Controls.Add(this.meshView);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.buttonClearOutputText);
            this.splitContainer2.Panel2.Controls.Add(this.textBoxOutputText);
            this.splitContainer2.Size = new System.Drawing.Size(875, 675);
            this.splitContainer2.SplitterDistance = 560;
            this.splitContainer2.SplitterWidth = 5;
            this.splitContainer2.TabIndex = 4;
            // 
            // buttonShowHideDownPanel
            // 
            this.buttonShowHideDownPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonShowHideDownPanel.Image = ((System.Drawing.Image)(resources.GetObject("buttonShowHideDownPanel.Image")));
            this.buttonShowHideDownPanel.Location = new System.Drawing.Point(825, 519);
            this.buttonShowHideDownPanel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonShowHideDownPanel.Name = "buttonShowHideDownPanel";
            this.buttonShowHideDownPanel.Size = new System.Drawing.Size(42, 36);
            this.buttonShowHideDownPanel.TabIndex = 4;
            this.buttonShowHideDownPanel.UseVisualStyleBackColor = true;
            this.buttonShowHideDownPanel.Click += new System.EventHandler(this.buttonShowHideDownPanel_Click);
            // 
            // buttonCloseModel
            // 
            this.buttonCloseModel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCloseModel.Image = ((System.Drawing.Image)(resources.GetObject("buttonCloseModel.Image")));
            this.buttonCloseModel.Location = new System.Drawing.Point(781, 10);
            this.buttonCloseModel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonCloseModel.Name = "buttonCloseModel";
            this.buttonCloseModel.Size = new System.Drawing.Size(36, 35);
            this.buttonCloseModel.TabIndex = 11;
            this.buttonCloseModel.UseVisualStyleBackColor = true;
            this.buttonCloseModel.Click += new System.EventHandler(this.buttonCloseModel_Click);
            // 
            // buttonShowHideRightPanel
            // 
            this.buttonShowHideRightPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonShowHideRightPanel.Image = ((System.Drawing.Image)(resources.GetObject("buttonShowHideRightPanel.Image")));
            this.buttonShowHideRightPanel.Location = new System.Drawing.Point(825, 10);
            this.buttonShowHideRightPanel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonShowHideRightPanel.Name = "buttonShowHideRightPanel";
            this.buttonShowHideRightPanel.Size = new System.Drawing.Size(36, 35);
            this.buttonShowHideRightPanel.TabIndex = 0;
            this.buttonShowHideRightPanel.UseVisualStyleBackColor = true;
            this.buttonShowHideRightPanel.Click += new System.EventHandler(this.buttonShowHideRightPanel_Click);
            // 
            // meshView
            // 
            this.meshView.AccumBits = ((byte)(0));
            this.meshView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.meshView.AutoCheckErrors = false;
            this.meshView.AutoFinish = false;
            this.meshView.AutoMakeCurrent = true;
            this.meshView.AutoSwapBuffers = true;
            this.meshView.BackColor = System.Drawing.SystemColors.Control;
            this.meshView.ColorBits = ((byte)(32));
            this.meshView.CurrentMode = IsolineSegmentation.MeshView.EnumOperationMode.Viewing;
            this.meshView.DepthBits = ((byte)(16));
            this.meshView.Location = new System.Drawing.Point(3, 3);
            this.meshView.MeshRecord = null;
            this.meshView.Name = "meshView";
            this.meshView.Size = new System.Drawing.Size(869, 554);
            this.meshView.StencilBits = ((byte)(0));
            this.meshView.TabIndex = 0;
            // 
            // buttonClearOutputText
            // 
            this.buttonClearOutputText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClearOutputText.Location = new System.Drawing.Point(738, 70);
            this.buttonClearOutputText.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonClearOutputText.Name = "buttonClearOutputText";
            this.buttonClearOutputText.Size = new System.Drawing.Size(99, 35);
            this.buttonClearOutputText.TabIndex = 1;
            this.buttonClearOutputText.Text = "Clear";
            this.buttonClearOutputText.UseVisualStyleBackColor = true;
            this.buttonClearOutputText.Click += new System.EventHandler(this.buttonClearOutputText_Click);
            // 
            // textBoxOutputText
            // 
            this.textBoxOutputText.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxOutputText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxOutputText.Location = new System.Drawing.Point(0, 0);
            this.textBoxOutputText.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.textBoxOutputText.Multiline = true;
            this.textBoxOutputText.Name = "textBoxOutputText";
            this.textBoxOutputText.ReadOnly = true;
            this.textBoxOutputText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxOutputText.Size = new System.Drawing.Size(875, 110);
            this.textBoxOutputText.TabIndex = 0;
            // 
            // tabControlMain
            // 
            this.tabControlMain.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabControlMain.Location = new System.Drawing.Point(0, 0);
            this.tabControlMain.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.tabControlMain.Name = "tabControlMain";
            this.tabControlMain.SelectedIndex = 0;
            this.tabControlMain.Size = new System.Drawing.Size(875, 34);
            this.tabControlMain.TabIndex = 1;
            this.tabControlMain.SelectedIndexChanged += new System.EventHandler(this.tabControlMain_SelectedIndexChanged);
            // 
            // flpThumbnails
            // 
            this.flpThumbnails.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flpThumbnails.AutoScroll = true;
            this.flpThumbnails.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpThumbnails.CurrentThumbnail = null;
            this.flpThumbnails.Location = new System.Drawing.Point(0, 0);
            this.flpThumbnails.Name = "flpThumbnails";
            this.flpThumbnails.Size = new System.Drawing.Size(392, 380);
            this.flpThumbnails.TabIndex = 0;
            // 
            // propertyGrid
            // 
            this.propertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.propertyGrid.Location = new System.Drawing.Point(0, 385);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.Size = new System.Drawing.Size(392, 295);
            this.propertyGrid.TabIndex = 1;
            this.propertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGrid_PropertyValueChanged);
            // 
            // SegProcess
            // 
            this.SegProcess.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.SegProcess.Location = new System.Drawing.Point(899, 736);
            this.SegProcess.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.SegProcess.Name = "SegProcess";
            this.SegProcess.Size = new System.Drawing.Size(380, 28);
            this.SegProcess.Step = 5;
            this.SegProcess.TabIndex = 3;
            this.SegProcess.Visible = false;
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Font = new System.Drawing.Font("Microsoft YaHei", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.groupComponentsToolStripMenuItem,
            this.nullToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(192, 48);
            // 
            // groupComponentsToolStripMenuItem
            // 
            this.groupComponentsToolStripMenuItem.Name = "groupComponentsToolStripMenuItem";
            this.groupComponentsToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
            this.groupComponentsToolStripMenuItem.Text = "Group Components";
            this.groupComponentsToolStripMenuItem.Click += new System.EventHandler(this.groupComponentsToolStripMenuItem_Click);
            // 
            // nullToolStripMenuItem
            // 
            this.nullToolStripMenuItem.Name = "nullToolStripMenuItem";
            this.nullToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
            this.nullToolStripMenuItem.Text = "Null";
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1277, 762);
            this.Controls.Add(this.SegProcess);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Font = new System.Drawing.Font("Microsoft YaHei", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "FormMain";
            this.Text = "sFarr_demo";
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormMain_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FormMain_KeyUp);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.FormMain_PreviewKeyDown);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            this.splitContainer2.ResumeLayout(false);
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
