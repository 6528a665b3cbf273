using System;
using System.Windows.Forms;
using FunctionalSubstructure;

namespace IsolineSegmentation
{
    /// <summary>
    /// The start of the program, and the static entry points through which the algorithms reach
    /// the main window: output text, data series, the current view and record.
    /// </summary>
    public static class Program
    {
        private static FormMain formMain = null;

        /// <summary>The view the user last clicked.</summary>
        public static MeshView CurrentActiveView = null;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            MeshView.LoadSpatialGraphs(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shapes"));
            formMain = new FormMain();
            Application.Run(formMain);
        }

        /// <summary>The main window, made by Main.</summary>
        public static FormMain GetFormMain()
        {
            return formMain;
        }

        public static void OutputText(string s, bool newLine)
        {
            if (formMain != null)
                formMain.OutputText(s, newLine);
            else if (newLine)
                Console.WriteLine(s);
            else
                Console.Write(s);
        }

        public static void DisplayData(double[] data, int viewIndex)
        {
            if (formMain != null)
                formMain.DisplayData(data, null, viewIndex);
        }

        public static void SetTabObject(MeshRecord rec)
        {
            if (formMain != null)
                formMain.SetTabObject(rec);
        }

        public static void SetPropertyGridObject(MeshRecord rec)
        {
            if (formMain != null)
                formMain.SetPropertyGridObject(rec);
        }
    }
}
