/* Native stand-in for the Windows-only calls MeshView makes (for Mono/X11, mapped in by
 * FunctionalSubstructure.exe.config): opengl32 wglUseFontBitmaps builds the glyph display
 * lists from an X core font with glXUseXFont on the current GLX context; GDI32 SelectObject
 * does nothing. Build: gcc -shared -fPIC -O2 -o libwglstub.so wglstub.c -lGL -lX11 */
#include <X11/Xlib.h>
#include <GL/glx.h>
#include <stdint.h>

int wglUseFontBitmaps(void *hdc, uint32_t first, uint32_t count, uint32_t listBase)
{
    static const char *names[] = {
        "-*-helvetica-bold-r-normal--*-100-75-75-*-*-iso8859-1",
        "-misc-fixed-bold-r-normal--13-*-*-*-*-*-iso8859-1",
        "fixed", 0 };
    Display *dpy = glXGetCurrentDisplay();
    XFontStruct *font = 0;
    int i;
    (void)hdc;
    if (!dpy) return 0;
    for (i = 0; names[i] && !font; i++)
        font = XLoadQueryFont(dpy, names[i]);
    if (!font) return 0;
    glXUseXFont(font->fid, (int)first, (int)count, (int)listBase);
    XFreeFont(dpy, font);
    return 1;
}

void *SelectObject(void *hdc, void *obj)
{
    (void)hdc;
    return obj;
}
