// Stand-in for Tao.Platform.Windows.SimpleOpenGlControl (the Tao control is built on WGL and
// cannot run on Mono/X11). Same namespace, name and the members this project uses; the OpenGL
// context is a real GLX context on the control's own X window (Tao.Platform.X11.Glx), on the
// X display that Mono's Windows Forms driver (XplatUIX11) already has open.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Tao.OpenGl;
using Tao.Platform.X11;

namespace Tao.Platform.Windows
{
    public class SimpleOpenGlControl : UserControl
    {
        private IntPtr display = IntPtr.Zero;
        private IntPtr context = IntPtr.Zero;
        private System.Drawing.Size boundSize;   // window size when last bound

        [DllImport("libX11.so.6")] private static extern int XDefaultScreen(IntPtr display);
        [DllImport("libX11.so.6")] private static extern int XFree(IntPtr data);

        public byte AccumBits { get; set; } = 0;
        public byte ColorBits { get; set; } = 32;
        public byte DepthBits { get; set; } = 16;
        public byte StencilBits { get; set; } = 0;
        public bool AutoCheckErrors { get; set; } = false;
        public bool AutoFinish { get; set; } = false;
        public bool AutoMakeCurrent { get; set; } = true;
        public bool AutoSwapBuffers { get; set; } = true;

        public SimpleOpenGlControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.Opaque |
                     ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            DoubleBuffered = false;
        }

        /// <summary>Creates the X window (if needed) and a GLX context on it, and makes it current.</summary>
        public void InitializeContexts()
        {
            if (context != IntPtr.Zero) return;
            IntPtr window = Handle;   // forces creation of the X window (and of Mono's X11 driver)
            Type xplat = Type.GetType("System.Windows.Forms.XplatUIX11, System.Windows.Forms");
            FieldInfo f = xplat?.GetField("DisplayHandle", BindingFlags.Static | BindingFlags.NonPublic);
            display = f == null ? IntPtr.Zero : (IntPtr)f.GetValue(null);
            if (display == IntPtr.Zero)
                throw new PlatformNotSupportedException("SimpleOpenGlControl stand-in needs Mono's X11 driver.");

            int[] attribs = {
                Glx.GLX_RGBA, Glx.GLX_DOUBLEBUFFER,
                Glx.GLX_RED_SIZE, 1, Glx.GLX_GREEN_SIZE, 1, Glx.GLX_BLUE_SIZE, 1,
                Glx.GLX_DEPTH_SIZE, DepthBits > 0 ? DepthBits : 1,
                Glx.GLX_STENCIL_SIZE, StencilBits,
                0 };
            IntPtr visual = Glx.glXChooseVisual(display, XDefaultScreen(display), attribs);
            if (visual == IntPtr.Zero)
                throw new Exception("glXChooseVisual found no RGBA double-buffered visual with depth.");
            context = Glx.glXCreateContext(display, visual, IntPtr.Zero, true);
            XFree(visual);
            if (context == IntPtr.Zero)
                throw new Exception("glXCreateContext failed.");
            MakeCurrent();
        }

        public void DestroyContexts()
        {
            if (context == IntPtr.Zero) return;
            if (Glx.glXGetCurrentContext() == context)
                Glx.glXMakeCurrent(display, IntPtr.Zero, IntPtr.Zero);
            Glx.glXDestroyContext(display, context);
            context = IntPtr.Zero;
        }

        public void MakeCurrent()
        {
            if (context == IntPtr.Zero) return;
            if (!Glx.glXMakeCurrent(display, Handle, context))
                throw new Exception("glXMakeCurrent failed.");
            // Mesa (swrast) re-reads the window size only after a swap, so after a resize one
            // extra swap (re-showing the last frame) keeps the next frame from using the old size.
            if (ClientSize != boundSize)
            {
                Glx.glXSwapBuffers(display, Handle);
                boundSize = ClientSize;
            }
        }

        public void SwapBuffers()
        {
            if (context != IntPtr.Zero)
                Glx.glXSwapBuffers(display, Handle);
        }

        /// <summary>Redraws the control (as the original: invalidates it).</summary>
        public void Draw()
        {
            Invalidate();
        }

        protected override void OnPaintBackground(PaintEventArgs e) { }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (DesignMode || context == IntPtr.Zero)
            {
                e.Graphics.Clear(BackColor);
                base.OnPaint(e);
                return;
            }
            if (AutoMakeCurrent) MakeCurrent();
            base.OnPaint(e);   // raises Paint: user drawing
            if (AutoFinish) Gl.glFinish();
            if (AutoCheckErrors)
            {
                int err = Gl.glGetError();
                if (err != Gl.GL_NO_ERROR)
                    Console.Error.WriteLine("SimpleOpenGlControl: OpenGL error 0x" + err.ToString("X"));
            }
            if (AutoSwapBuffers) SwapBuffers();
        }

        protected override void Dispose(bool disposing)
        {
            DestroyContexts();
            base.Dispose(disposing);
        }
    }
}
