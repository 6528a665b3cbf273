/* Native stand-in for the Windows-only calls MeshView makes (for Mono/X11, mapped in by
 * FunctionalSubstructure.exe.config): opengl32 wglUseFontBitmaps builds the glyph display
 * lists from an X core font with glXUseXFont on the current GLX context (the HDC and the
 * selected HFONT are ignored); GDI32 SelectObject and DeleteObject do nothing (under Mono the
 * font handle belongs to its Font, which frees it).
 * Build: gcc -shared -fPIC -O2 -o libwglstub.so wglstub.c -lGL -lX11 */
#include <X11/Xlib.h>
#include <GL/gl.h>
#include <GL/glx.h>
#include <stdint.h>

int wglUseFontBitmaps(void *hdc, uint32_t first, uint32_t count, uint32_t listBase)
{
    static const char *names[] = {
        "-*-helvetica-bold-r-normal--*-100-75-75-*-*-iso8859-1",
        "-misc-fixed-bold-r-normal--13-*-*-*-*-*-iso8859-1",
        "fixed", 0 };
    static const GLubyte blank = 0;
    Display *dpy = glXGetCurrentDisplay();
    XFontStruct *font = 0;
    uint32_t i;
    (void)hdc;
    if (!dpy || !glXGetCurrentContext()) return 0;
    for (i = 0; names[i] && !font; i++)
        font = XLoadQueryFont(dpy, names[i]);
    if (!font) return 0;
    glXUseXFont(font->fid, (int)first, (int)count, (int)listBase);
    /* Mesa compiles blank glyphs (space) as glBitmap(0,0,...,NULL), which fails with
     * GL_OUT_OF_MEMORY and leaves the list empty, so spaces would not advance: redo those
     * as a 1x1 empty bitmap that only advances the raster position. */
    for (i = first; i < first + count; i++) {
        XCharStruct *ch = 0;
        if (i >= font->min_char_or_byte2 && i <= font->max_char_or_byte2 && font->min_byte1 == 0)
            ch = font->per_char ? &font->per_char[i - font->min_char_or_byte2] : &font->max_bounds;
        if (ch && ch->lbearing != ch->rbearing && ch->ascent + ch->descent > 0)
            continue;
        glNewList(listBase + (i - first), GL_COMPILE);
        glBitmap(1, 1, 0, 0, ch ? (GLfloat)ch->width : 0, 0, &blank);
        glEndList();
    }
    while (glGetError() != GL_NO_ERROR) { }   /* drop the errors glXUseXFont raised */
    XFreeFont(dpy, font);
    return 1;
}

void *SelectObject(void *hdc, void *obj)
{
    (void)hdc;
    return obj;
}

int DeleteObject(void *obj)
{
    (void)obj;
    return 1;
}
