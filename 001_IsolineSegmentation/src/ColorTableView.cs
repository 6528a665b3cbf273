/*
 * Paints a jagged array of doubles as a grid of rectangles coloured by GetCellColor. Setting the
 * data or either display property invalidates the control, so OnPaint redraws it. OnPaint first
 * scans every value for the global minimum and maximum. When NormalizeZeroOne is on, it then maps
 * each value linearly into [0, 1] before colouring it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IsolineSegmentation
{
    /// <summary>
    /// Draws a table of values as a grid of coloured cells, in grey levels or a blue-to-red
    /// colour map; with NormalizeZeroOne the values are scaled to [0, 1] first.
    /// </summary>
    public class ColorTableView : UserControl
    {
        public enum EnumDisplayMode { ColorMap, Grayscale }

        private double[][] data = null;
        private EnumDisplayMode displayMode = EnumDisplayMode.ColorMap;
        private bool normalizeZeroOne = true;

        public ColorTableView()
        {
            // Painting goes to an off-screen buffer first, so the many small FillRectangle calls
            // in OnPaint do not flicker.
            DoubleBuffered = true;
        }

        public EnumDisplayMode DisplayMode
        {
            get { return displayMode; }
            set { displayMode = value; Invalidate(); }
        }

        public bool NormalizeZeroOne
        {
            get { return normalizeZeroOne; }
            set { normalizeZeroOne = value; Invalidate(); }
        }

        public void SetData(double[][] data)
        {
            this.data = data;
            Invalidate();
        }

        /// <summary>The colour of value v, taken in [0, 1].</summary>
        public Color GetCellColor(double v)
        {
            // Values outside [0, 1], which can reach here when normalization is off, saturate at
            // the end colours.
            v = Math.Max(0, Math.Min(1, v));
            if (displayMode == EnumDisplayMode.Grayscale)
            {
                // Example: v = 0.5 gives g = 127, a mid grey.
                int g = (int)(v * 255);
                return Color.FromArgb(g, g, g);
            }
            // blue - cyan - green - yellow - red
            double r = Math.Min(1, Math.Max(0, 4 * v - 2));
            // Green rises over [0, 0.25], stays at 1, and falls over [0.75, 1]. For example, v =
            // 0.5 gives r = 0, gr = 1, b = 0 (pure green), and v = 0.125 gives (0, 127, 255).
            double gr = v < 0.25 ? 4 * v : (v > 0.75 ? 4 - 4 * v : 1);
            double b = Math.Min(1, Math.Max(0, 2 - 4 * v));
            return Color.FromArgb((int)(r * 255), (int)(gr * 255), (int)(b * 255));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (data == null || data.Length == 0) return;
            double min = double.MaxValue, max = double.MinValue;
            int cols = 0;
            foreach (double[] row in data)
            {
                if (row == null) continue;
                // Columns follow the longest row, so a shorter row leaves the right end of its
                // band unpainted.
                cols = Math.Max(cols, row.Length);
                foreach (double v in row)
                {
                    min = Math.Min(min, v);
                    max = Math.Max(max, v);
                }
            }
            // Every row is null or empty, so there is nothing to draw.
            if (cols == 0) return;
            // Example: a 200 x 100 client area with 4 columns and 5 rows gives 50 x 20 pixel
            // cells, and cell (i, j) starts at (j * cw, i * ch).
            float cw = (float)ClientSize.Width / cols, ch = (float)ClientSize.Height / data.Length;
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == null) continue;
                for (int j = 0; j < data[i].Length; j++)
                {
                    double v = data[i][j];
                    if (normalizeZeroOne)
                        v = max > min ? (v - min) / (max - min) : 0;
                    using (SolidBrush brush = new SolidBrush(GetCellColor(v)))
                        e.Graphics.FillRectangle(brush, j * cw, i * ch, cw, ch);
                }
            }
        }
    }
}
