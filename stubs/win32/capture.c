/* Stand-in for the user32/gdi32 calls behind window capture and the meeting program's window
 * finder, working on this machine's X display ($DISPLAY, Xlib):
 *   GetWindowRect, GetWindowDC, ReleaseDC, CreateDC, DeleteDC, BitBlt, StretchBlt - copy the real
 *     pixels of a window or a screen (read from the root window) into the destination; under Mono
 *     the destination HDC of a Bitmap's Graphics is libgdiplus's GpGraphics, drawn into with
 *     libgdiplus's own functions.
 *   GetClassLong(GCL_HICONSM/GCL_HICON) and stub_window_message (WM_GETICON, WM_QUERYDRAGICON,
 *     asked by user32.c's SendMessage[Timeout]) - the window's _NET_WM_ICON as an HICON that
 *     Mono's Bitmap.FromHicon reads (libgdiplus takes a GpBitmap for an HICON; the handle is a
 *     copy of one placed below 2 GB, since callers keep it in 32 bits).
 *   WindowFromPoint, SetCapture, ReleaseCapture, SetForegroundWindow - the deepest window under a
 *     point (a window manager's frame stands for the window it holds, the bare root for the
 *     desktop); capture through Mono's own pointer grab (System.Windows.Forms.XplatUI's
 *     GrabWindow/UngrabWindow), so the capturing form's WndProc gets WM_MOUSEMOVE and
 *     WM_LBUTTONUP from anywhere on the screen.
 *   CreatePen, GetStockObject, SelectObject, DeleteObject, Rectangle, RedrawWindow - a window DC
 *     draws on the X window over its children; RedrawWindow clears it and its children so that
 *     their programs repaint them. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <malloc.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/mman.h>
#include <unistd.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include "win32stub.h"

#define SRCCOPY 0x00CC0020
#define GCL_HICON (-14)
#define GCL_HICONSM (-34)
#define WM_QUERYDRAGICON 0x0037
#define WM_GETICON 0x007F
#define ICON_BIG 1
#define PS_NULL 5
#define RDW_ALLCHILDREN 0x0080
#define RDW_UPDATENOW 0x0100
#define RDW_FRAME 0x0400
#define REPAINT_WAIT_US 80000       /* time given to other programs to repaint after RedrawWindow */
#define FORMAT_32BPP_ARGB 0x26200A  /* GDI+ PixelFormat32bppARGB */
#define GDIP_OBJECT_BUSY 4
#define BORDER_SLACK 8              /* a parent this much larger than its only child is its frame */

typedef struct { int32_t x, y; } POINT;
typedef struct { int32_t left, top, right, bottom; } RECT;

/* ---- the X connection, used under one lock, with X errors caught rather than fatal ---- */

static Display *dpy;
static pthread_mutex_t xlock = PTHREAD_MUTEX_INITIALIZER;
static XErrorHandler previous_handler;
static int x_failed;
static Atom atom_wm_state, atom_wm_icon, atom_active_window;

static int on_x_error(Display *d, XErrorEvent *e)
{
    if (d == dpy) {
        x_failed = 1;
        return 0;
    }
    return previous_handler ? previous_handler(d, e) : 0;
}

static int x_begin(void)
{
    pthread_mutex_lock(&xlock);
    if (dpy == NULL) {
        XInitThreads();
        dpy = XOpenDisplay(NULL);
        if (dpy != NULL) {
            atom_wm_state = XInternAtom(dpy, "WM_STATE", False);
            atom_wm_icon = XInternAtom(dpy, "_NET_WM_ICON", False);
            atom_active_window = XInternAtom(dpy, "_NET_ACTIVE_WINDOW", False);
        }
    }
    if (dpy == NULL) {
        pthread_mutex_unlock(&xlock);
        return 0;
    }
    previous_handler = XSetErrorHandler(on_x_error);
    x_failed = 0;
    return 1;
}

static void x_end(void)
{
    XSync(dpy, False);
    XSetErrorHandler(previous_handler);
    pthread_mutex_unlock(&xlock);
}

/* ---- the window tree ---- */

static int attributes(Window w, XWindowAttributes *a)
{
    if (w == 0)
        return 0;
    x_failed = 0;
    int ok = XGetWindowAttributes(dpy, w, a);
    XSync(dpy, False);
    return ok && !x_failed;
}

static Window parent_of(Window w, unsigned *siblings)
{
    Window root, parent = 0, *children = NULL;
    unsigned n = 0;
    if (!XQueryTree(dpy, w, &root, &parent, &children, &n))
        return 0;
    if (children)
        XFree(children);
    if (siblings != NULL) {
        Window r2, p2, *c2 = NULL;
        *siblings = 0;
        if (parent && XQueryTree(dpy, parent, &r2, &p2, &c2, siblings) && c2)
            XFree(c2);
    }
    return parent;
}

static int has_property(Window w, Atom prop)
{
    Atom type = None;
    int format;
    unsigned long n, after;
    unsigned char *data = NULL;
    if (XGetWindowProperty(dpy, w, prop, 0, 0, False, AnyPropertyType, &type, &format, &n, &after,
                           &data) != Success)
        return 0;
    if (data)
        XFree(data);
    return type != None;
}

/* The child of the root that holds w (w itself for a top-level window or the root). */
static Window top_of(Window w)
{
    Window root = DefaultRootWindow(dpy), parent;
    if (w == root)
        return w;
    while ((parent = parent_of(w, NULL)) != 0 && parent != root)
        w = parent;
    return w;
}

/* The window standing for w as a whole, frame included: for a top-level window (one the window
 * manager manages, or Mono's client window inside it) the child of the root holding it, else w. */
static Window outer_of(Window w)
{
    Window top = top_of(w), parent;
    unsigned siblings;
    if (w == top || has_property(w, atom_wm_state))
        return top;
    parent = parent_of(w, &siblings);
    if (siblings == 1 && (parent == top || has_property(parent, atom_wm_state)))
        return top;
    return w;
}

/* The window of a top-level window that carries its properties (WM_STATE, _NET_WM_ICON). */
static Window client_of(Window outer)
{
    Window root, parent, *children = NULL, found = 0;
    unsigned n = 0, i;
    if (has_property(outer, atom_wm_state))
        return outer;
    if (!XQueryTree(dpy, outer, &root, &parent, &children, &n))
        return 0;
    for (i = 0; i < n && found == 0; i++)
        found = client_of(children[i]);
    if (children)
        XFree(children);
    return found;
}

/* The rectangle of w's outer edge, in root coordinates. */
static int window_rect(Window w, RECT *r)
{
    XWindowAttributes a;
    Window child;
    int x, y;
    if (!attributes(w, &a))
        return 0;
    if (!XTranslateCoordinates(dpy, w, DefaultRootWindow(dpy), 0, 0, &x, &y, &child))
        return 0;
    r->left = x - a.border_width;
    r->top = y - a.border_width;
    r->right = x + a.width + a.border_width;
    r->bottom = y + a.height + a.border_width;
    return 1;
}

int GetWindowRect(intptr_t hwnd, RECT *rect)
{
    int ok;
    if (hwnd == 0 || rect == NULL || !x_begin())
        return 0;
    XWindowAttributes a;
    ok = attributes((Window)hwnd, &a) && window_rect(outer_of((Window)hwnd), rect);
    x_end();
    return ok;
}

/* ---- device contexts: a window's or a screen's area of the root window ---- */

struct gdiobj {
    int pen;        /* 1 pen, 0 brush */
    int style;      /* pen style; a brush: 1 hollow */
    int width;
    uint32_t color; /* COLORREF 0x00BBGGRR */
    int stock;
};

struct dc {
    struct dc *next;
    Window win;     /* drawn on; the root for a screen */
    int bw;         /* the window's border: the DC's 0,0 is its outer corner */
    RECT area;      /* root coordinates */
    struct gdiobj *pen, *brush;
};

static struct gdiobj stock_objects[] = {
    { 0, 0, 0, 0xFFFFFF, 1 }, { 0, 0, 0, 0xC0C0C0, 1 }, { 0, 0, 0, 0x808080, 1 },
    { 0, 0, 0, 0x404040, 1 }, { 0, 0, 0, 0x000000, 1 }, { 0, 1, 0, 0, 1 },
    { 1, 0, 1, 0xFFFFFF, 1 }, { 1, 0, 1, 0x000000, 1 }, { 1, PS_NULL, 1, 0, 1 },
};
static struct dc *dcs;

static struct dc *find_dc(intptr_t hdc)
{
    struct dc *d;
    for (d = dcs; d != NULL; d = d->next)
        if ((intptr_t)d == hdc)
            return d;
    return NULL;
}

static intptr_t new_dc(Window win, int bw, const RECT *area)
{
    struct dc *d = calloc(1, sizeof *d);
    if (d == NULL)
        return 0;
    d->win = win;
    d->bw = bw;
    d->area = *area;
    d->pen = &stock_objects[7];
    d->brush = &stock_objects[0];
    d->next = dcs;
    dcs = d;
    return (intptr_t)d;
}

static int free_dc(intptr_t hdc)
{
    struct dc **p;
    for (p = &dcs; *p != NULL; p = &(*p)->next)
        if ((intptr_t)*p == hdc) {
            struct dc *d = *p;
            *p = d->next;
            free(d);
            return 1;
        }
    return 0;
}

intptr_t GetWindowDC(intptr_t hwnd)
{
    intptr_t hdc = 0;
    Window w;
    XWindowAttributes a;
    RECT r;
    if (!x_begin())
        return 0;
    w = hwnd == 0 ? DefaultRootWindow(dpy) : outer_of((Window)hwnd);
    if (attributes(w, &a) && window_rect(w, &r))
        hdc = new_dc(w, a.border_width, &r);
    x_end();
    return hdc;
}

int ReleaseDC(intptr_t hwnd, intptr_t hdc)
{
    int ok;
    pthread_mutex_lock(&xlock);
    ok = free_dc(hdc);
    pthread_mutex_unlock(&xlock);
    return ok;
}

int DeleteDC(intptr_t hdc)
{
    return ReleaseDC(0, hdc);
}

typedef struct { int screen_number; short x_org, y_org, width, height; } XineramaScreenInfo;

/* A screen by the name Mono's Screen.DeviceName gives ("Display N", Xinerama's screen N) or
 * Windows' ("\\.\DISPLAYn", n from 1); "DISPLAY" or no name is the whole root window. */
static int screen_rect(const char *device, RECT *r)
{
    int number = -1, count = 0, i, found = 0;
    if (device != NULL && strncasecmp(device, "Display ", 8) == 0)
        number = atoi(device + 8);
    else if (device != NULL && strncasecmp(device, "\\\\.\\DISPLAY", 11) == 0)
        number = atoi(device + 11) - 1;
    else if (device != NULL && *device != '\0' && strcasecmp(device, "DISPLAY") != 0)
        return 0;
    void *xinerama = dlopen("libXinerama.so.1", RTLD_LAZY);
    Bool (*is_active)(Display *) = xinerama ? dlsym(xinerama, "XineramaIsActive") : NULL;
    XineramaScreenInfo *(*query)(Display *, int *) = xinerama ? dlsym(xinerama, "XineramaQueryScreens") : NULL;
    if (number >= 0 && is_active && query && is_active(dpy)) {
        XineramaScreenInfo *screens = query(dpy, &count);
        for (i = 0; i < count; i++)
            if (screens[i].screen_number == number) {
                r->left = screens[i].x_org;
                r->top = screens[i].y_org;
                r->right = r->left + screens[i].width;
                r->bottom = r->top + screens[i].height;
                found = 1;
            }
        if (screens)
            XFree(screens);
    } else if (number <= 0) {
        r->left = r->top = 0;
        r->right = DisplayWidth(dpy, DefaultScreen(dpy));
        r->bottom = DisplayHeight(dpy, DefaultScreen(dpy));
        found = 1;
    }
    if (xinerama)
        dlclose(xinerama);
    return found;
}

intptr_t CreateDC(const char *driver, const char *device, const char *output, const void *init)
{
    intptr_t hdc = 0;
    RECT r;
    if (!x_begin())
        return 0;
    if (screen_rect(device != NULL ? device : driver, &r))
        hdc = new_dc(DefaultRootWindow(dpy), 0, &r);
    x_end();
    return hdc;
}

/* ---- pixels: from the root window into a GDI+ bitmap ---- */

static int mask_shift(unsigned long mask)
{
    int s = 0;
    while (mask && !(mask & 1)) {
        mask >>= 1;
        s++;
    }
    return s;
}

static int channel(unsigned long pixel, unsigned long mask)
{
    unsigned long max = mask >> mask_shift(mask);
    return max ? (int)(((pixel & mask) >> mask_shift(mask)) * 255 / max) : 0;
}

/* w x h ARGB pixels of the root window from x,y; what lies off the screen is black. */
static uint32_t *read_root(int x, int y, int w, int h)
{
    uint32_t *out = malloc((size_t)w * h * 4);
    int cx0, cy0, cx1, cy1, i, j;
    if (out == NULL)
        return NULL;
    for (i = 0; i < w * h; i++)
        out[i] = 0xFF000000;
    cx0 = x < 0 ? 0 : x;
    cy0 = y < 0 ? 0 : y;
    cx1 = x + w > DisplayWidth(dpy, DefaultScreen(dpy)) ? DisplayWidth(dpy, DefaultScreen(dpy)) : x + w;
    cy1 = y + h > DisplayHeight(dpy, DefaultScreen(dpy)) ? DisplayHeight(dpy, DefaultScreen(dpy)) : y + h;
    if (cx1 <= cx0 || cy1 <= cy0)
        return out;
    XImage *img = XGetImage(dpy, DefaultRootWindow(dpy), cx0, cy0, cx1 - cx0, cy1 - cy0, AllPlanes, ZPixmap);
    if (img == NULL)
        return out;
    int fast = img->bits_per_pixel == 32 && img->byte_order == LSBFirst && img->red_mask == 0xFF0000
               && img->green_mask == 0xFF00 && img->blue_mask == 0xFF;
    for (j = 0; j < cy1 - cy0; j++) {
        uint32_t *row = out + (size_t)(j + cy0 - y) * w + (cx0 - x);
        if (fast) {
            const uint32_t *src = (const uint32_t *)(img->data + (size_t)j * img->bytes_per_line);
            for (i = 0; i < cx1 - cx0; i++)
                row[i] = src[i] | 0xFF000000;
        } else {
            for (i = 0; i < cx1 - cx0; i++) {
                unsigned long p = XGetPixel(img, i, j);
                row[i] = 0xFF000000 | channel(p, img->red_mask) << 16
                         | channel(p, img->green_mask) << 8 | channel(p, img->blue_mask);
            }
        }
    }
    XDestroyImage(img);
    return out;
}

static struct {
    int (*create)(int, int, int, int, void *, void **);
    int (*draw)(void *, void *, int, int, int, int);
    int (*dispose)(void *);
    int (*get_dc)(void *, void **);
    int (*release_dc)(void *, void *);
} gdip;

static int gdiplus_ready(void)
{
    if (gdip.release_dc == NULL) {
        void *lib = dlopen("libgdiplus.so.0", RTLD_LAZY | RTLD_NOLOAD);
        if (lib == NULL)
            lib = dlopen("libgdiplus.so.0", RTLD_LAZY);
        if (lib == NULL)
            return 0;
        gdip.create = dlsym(lib, "GdipCreateBitmapFromScan0");
        gdip.draw = dlsym(lib, "GdipDrawImageRectI");
        gdip.dispose = dlsym(lib, "GdipDisposeImage");
        gdip.get_dc = dlsym(lib, "GdipGetDC");
        if (gdip.create && gdip.draw && gdip.dispose && gdip.get_dc)
            gdip.release_dc = dlsym(lib, "GdipReleaseDC");
    }
    return gdip.release_dc != NULL;
}

/* The destination is the HDC Mono's Graphics.GetHdc gives: libgdiplus's GpGraphics itself, which
 * stays busy until ReleaseHdc, so it is let go for the drawing and taken again. */
static int draw_pixels(void *graphics, uint32_t *pixels, int sw, int sh, int dx, int dy, int dw, int dh)
{
    void *bitmap = NULL, *hdc = NULL;
    int status;
    if (!gdiplus_ready() || gdip.create(sw, sh, sw * 4, FORMAT_32BPP_ARGB, pixels, &bitmap) != 0)
        return 0;
    status = gdip.draw(graphics, bitmap, dx, dy, dw, dh);
    if (status == GDIP_OBJECT_BUSY && gdip.release_dc(graphics, graphics) == 0) {
        status = gdip.draw(graphics, bitmap, dx, dy, dw, dh);
        gdip.get_dc(graphics, &hdc);
    }
    gdip.dispose(bitmap);
    return status == 0;
}

int StretchBlt(intptr_t dest, int dx, int dy, int dw, int dh, intptr_t src, int sx, int sy, int sw,
               int sh, uint32_t rop)
{
    int ok = 0;
    struct dc *from;
    uint32_t *pixels = NULL;
    if (rop != SRCCOPY || sw <= 0 || sh <= 0 || dw <= 0 || dh <= 0 || !x_begin())
        return 0;
    from = find_dc(src);
    if (from != NULL && find_dc(dest) == NULL)
        pixels = read_root(from->area.left + sx, from->area.top + sy, sw, sh);
    x_end();
    if (pixels != NULL)
        ok = draw_pixels((void *)dest, pixels, sw, sh, dx, dy, dw, dh);
    free(pixels);
    return ok;
}

int BitBlt(intptr_t dest, int dx, int dy, int w, int h, intptr_t src, int sx, int sy, uint32_t rop)
{
    return StretchBlt(dest, dx, dy, w, h, src, sx, sy, w, h, rop);
}

/* ---- icons: _NET_WM_ICON as an HICON Mono's Bitmap.FromHicon reads ---- */

#define ICON_CACHE 32
static struct icon {
    Window win;
    int big;
    uint32_t sum;
    uint32_t *pixels;
    void *bitmap;   /* the GpBitmap */
    void *low;      /* its copy below 2 GB: the handle */
    size_t low_size;
} icons[ICON_CACHE];
static int next_icon;

static intptr_t icon_handle(Window win, int big, const unsigned long *icon, int w, int h)
{
    uint32_t sum = (uint32_t)(w * 31 + h), *pixels;
    int i;
    void *bitmap = NULL;
    for (i = 0; i < w * h; i++)
        sum = sum * 16777619u ^ (uint32_t)icon[i];
    for (i = 0; i < ICON_CACHE; i++)
        if (icons[i].low != NULL && icons[i].win == win && icons[i].big == big && icons[i].sum == sum)
            return (intptr_t)icons[i].low;
    if (!gdiplus_ready() || (pixels = malloc((size_t)w * h * 4)) == NULL)
        return 0;
    for (i = 0; i < w * h; i++)
        pixels[i] = (uint32_t)icon[i];
    if (gdip.create(w, h, w * 4, FORMAT_32BPP_ARGB, pixels, &bitmap) != 0) {
        free(pixels);
        return 0;
    }
    /* libgdiplus allocates with malloc: the copy takes the whole block. */
    size_t size = malloc_usable_size(bitmap);
    void *low = mmap(NULL, size, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_32BIT, -1, 0);
    if (low == MAP_FAILED || (uintptr_t)low + size > 0x7FFFFFFF) {
        if (low != MAP_FAILED)
            munmap(low, size);
        gdip.dispose(bitmap);
        free(pixels);
        return 0;
    }
    memcpy(low, bitmap, size);
    struct icon *slot = &icons[next_icon];
    next_icon = (next_icon + 1) % ICON_CACHE;
    if (slot->low != NULL) {
        munmap(slot->low, slot->low_size);
        gdip.dispose(slot->bitmap);
        free(slot->pixels);
    }
    slot->win = win;
    slot->big = big;
    slot->sum = sum;
    slot->pixels = pixels;
    slot->bitmap = bitmap;
    slot->low = low;
    slot->low_size = size;
    return (intptr_t)low;
}

/* The small icon is the smallest at least 16 pixels wide (else the largest); the big one the
 * largest. A child window has no icon of its own. */
static intptr_t window_icon(intptr_t hwnd, int big)
{
    intptr_t handle = 0;
    Window w = (Window)hwnd, outer, client = 0;
    XWindowAttributes a;
    if (hwnd == 0 || !x_begin())
        return 0;
    if (w != DefaultRootWindow(dpy) && attributes(w, &a) && (outer = outer_of(w)) == top_of(w)
        && ((client = client_of(outer)) != 0 || (client = outer) != 0)) {
        Atom type = None;
        int format;
        unsigned long n = 0, after, at, best = 0, best_w = 0;
        unsigned char *data = NULL;
        if (XGetWindowProperty(dpy, client, atom_wm_icon, 0, 0x1000000, False, XA_CARDINAL, &type,
                               &format, &n, &after, &data) == Success && data != NULL && format == 32) {
            const unsigned long *v = (const unsigned long *)data;
            for (at = 0; at + 2 <= n && v[at] > 0 && v[at + 1] > 0
                         && at + 2 + v[at] * v[at + 1] <= n; at += 2 + v[at] * v[at + 1]) {
                unsigned long w = v[at];
                int better = best_w == 0 || (big ? w > best_w
                                                 : (w >= 16 && (best_w < 16 || w < best_w)) || (best_w < 16 && w > best_w));
                if (better) {
                    best = at;
                    best_w = w;
                }
            }
            if (best_w > 0)
                handle = icon_handle(client, big, v + best + 2, (int)v[best], (int)v[best + 1]);
        }
        if (data)
            XFree(data);
    }
    x_end();
    return handle;
}

uint32_t GetClassLong(intptr_t hwnd, int index)
{
    if (index == GCL_HICONSM || index == GCL_HICON)
        return (uint32_t)window_icon(hwnd, index == GCL_HICON);
    return 0;
}

intptr_t stub_window_message(intptr_t hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam)
{
    if (msg == WM_GETICON)
        return window_icon(hwnd, wparam == ICON_BIG);
    if (msg == WM_QUERYDRAGICON)
        return window_icon(hwnd, 1);
    return 0;
}

/* ---- the finder: the window under a point, capture, raising ---- */

/* The topmost viewable child of parent (whose inside starts at ox,oy on the root) holding x,y. */
static Window child_at(Window parent, int ox, int oy, int x, int y, int *cox, int *coy)
{
    Window root, p, *children = NULL, found = 0;
    unsigned n = 0;
    int i;
    if (!XQueryTree(dpy, parent, &root, &p, &children, &n))
        return 0;
    for (i = (int)n - 1; i >= 0 && found == 0; i--) {
        XWindowAttributes a;
        if (!attributes(children[i], &a) || a.map_state != IsViewable || a.class != InputOutput)
            continue;
        int left = ox + a.x, top = oy + a.y;
        if (x >= left && y >= top && x < left + a.width + 2 * a.border_width
            && y < top + a.height + 2 * a.border_width) {
            found = children[i];
            *cox = left + a.border_width;
            *coy = top + a.border_width;
        }
    }
    if (children)
        XFree(children);
    return found;
}

/* The only viewable child of w when it fills w but for a thin edge (Mono's client window inside
 * its whole window, a client inside a frame), else 0. */
static Window framed_child(Window w)
{
    Window root, p, *children = NULL, only = 0;
    unsigned n = 0;
    XWindowAttributes pa, ca;
    if (!XQueryTree(dpy, w, &root, &p, &children, &n))
        return 0;
    if (n == 1 && attributes(w, &pa) && attributes(children[0], &ca) && ca.map_state == IsViewable
        && ca.class == InputOutput && pa.width - ca.width <= 2 * BORDER_SLACK
        && pa.height - ca.height <= 2 * BORDER_SLACK)
        only = children[0];
    if (children)
        XFree(children);
    return only;
}

intptr_t WindowFromPoint(POINT pt)
{
    Window w, next, top, client = 0, deepest;
    int ox = 0, oy = 0;
    if (!x_begin())
        return 0;
    w = DefaultRootWindow(dpy);
    top = child_at(w, 0, 0, pt.x, pt.y, &ox, &oy);
    deepest = top;
    for (w = top; w != 0; w = next) {
        deepest = w;
        if (client == 0 && has_property(w, atom_wm_state))
            client = w;
        next = child_at(w, ox, oy, pt.x, pt.y, &ox, &oy);
    }
    if (top != 0 && client == 0 && (client = client_of(top)) != 0)
        deepest = client;   /* on a window manager's frame: the window it holds */
    while (deepest != 0 && (next = framed_child(deepest)) != 0)
        deepest = next;
    if (deepest == 0)
        deepest = DefaultRootWindow(dpy);  /* the desktop */
    x_end();
    return (intptr_t)deepest;
}

/* Mono's own capture: XplatUI.GrabWindow/UngrabWindow/GrabInfo, called through user32.c. */
static void *grab_method, *ungrab_method, *info_method;

static int xplatui_ready(void)
{
    if (grab_method == NULL)
        grab_method = stub_xplatui_method("GrabWindow", 2);
    if (ungrab_method == NULL)
        ungrab_method = stub_xplatui_method("UngrabWindow", 1);
    if (info_method == NULL)
        info_method = stub_xplatui_method("GrabInfo", 3);
    return grab_method != NULL && ungrab_method != NULL && info_method != NULL;
}

static intptr_t grabbed_window(void)
{
    intptr_t handle = 0;
    int32_t confined = 0, area[4];
    void *args[3] = { &handle, &confined, area };
    return stub_xplatui_invoke(info_method, args, NULL) ? handle : 0;
}

/* The window losing the capture gets WM_CAPTURECHANGED, as on Windows. */
intptr_t SetCapture(intptr_t hwnd)
{
    intptr_t previous, none = 0;
    void *ungrab_args[1] = { &previous }, *grab_args[2] = { &hwnd, &none };
    if (hwnd == 0 || !xplatui_ready())
        return 0;
    previous = grabbed_window();
    if (previous != 0 && previous != hwnd)
        stub_xplatui_invoke(ungrab_method, ungrab_args, NULL);
    stub_xplatui_invoke(grab_method, grab_args, NULL);
    return previous;
}

int ReleaseCapture(void)
{
    intptr_t current;
    void *args[1] = { &current };
    if (!xplatui_ready())
        return 0;
    current = grabbed_window();
    return current == 0 || stub_xplatui_invoke(ungrab_method, args, NULL);
}

int SetForegroundWindow(intptr_t hwnd)
{
    int ok = 0;
    Window top, client;
    XWindowAttributes a;
    if (hwnd == 0 || !x_begin())
        return 0;
    if (attributes((Window)hwnd, &a)) {
        top = top_of((Window)hwnd);
        client = client_of(top);
        if (client == 0)
            client = top;
        /* A window manager is asked to activate it; without one it is raised and focused. */
        XEvent e;
        memset(&e, 0, sizeof e);
        e.xclient.type = ClientMessage;
        e.xclient.window = client;
        e.xclient.message_type = atom_active_window;
        e.xclient.format = 32;
        e.xclient.data.l[0] = 2;
        XSendEvent(dpy, DefaultRootWindow(dpy), False,
                   SubstructureRedirectMask | SubstructureNotifyMask, &e);
        XRaiseWindow(dpy, top);
        XSetInputFocus(dpy, client, RevertToParent, CurrentTime);
        XSync(dpy, False);
        ok = 1;
    }
    x_end();
    return ok;
}

/* ---- drawing on a window DC, and having windows repaint ---- */

intptr_t CreatePen(int style, int width, uint32_t color)
{
    struct gdiobj *o = calloc(1, sizeof *o);
    if (o == NULL)
        return 0;
    o->pen = 1;
    o->style = style;
    o->width = width < 1 ? 1 : width;
    o->color = color;
    return (intptr_t)o;
}

intptr_t GetStockObject(int index)
{
    if (index < 0 || index >= (int)(sizeof stock_objects / sizeof stock_objects[0]))
        return 0;
    return (intptr_t)&stock_objects[index];
}

intptr_t SelectObject(intptr_t hdc, intptr_t object)
{
    struct gdiobj *o = (struct gdiobj *)object, *old = NULL;
    struct dc *d;
    pthread_mutex_lock(&xlock);
    if ((d = find_dc(hdc)) != NULL && o != NULL) {
        if (o->pen) {
            old = d->pen;
            d->pen = o;
        } else {
            old = d->brush;
            d->brush = o;
        }
    }
    pthread_mutex_unlock(&xlock);
    return (intptr_t)old;
}

int DeleteObject(intptr_t object)
{
    struct gdiobj *o = (struct gdiobj *)object;
    if (o == NULL)
        return 0;
    if (!o->stock)
        free(o);
    return 1;
}

static unsigned long pixel_of(uint32_t colorref)
{
    XColor c;
    c.red = (unsigned short)((colorref & 0xFF) * 257);
    c.green = (unsigned short)(((colorref >> 8) & 0xFF) * 257);
    c.blue = (unsigned short)(((colorref >> 16) & 0xFF) * 257);
    c.flags = DoRed | DoGreen | DoBlue;
    if (!XAllocColor(dpy, DefaultColormap(dpy, DefaultScreen(dpy)), &c))
        return BlackPixel(dpy, DefaultScreen(dpy));
    return c.pixel;
}

/* The pen's line lies inside the rectangle (right and bottom excluded), over the children. */
int Rectangle(intptr_t hdc, int left, int top, int right, int bottom)
{
    struct dc *d;
    int ok = 0;
    if (!x_begin())
        return 0;
    if ((d = find_dc(hdc)) != NULL && right > left && bottom > top) {
        XGCValues v;
        v.subwindow_mode = IncludeInferiors;
        GC gc = XCreateGC(dpy, d->win, GCSubwindowMode, &v);
        int x = left - d->bw + (d->win == DefaultRootWindow(dpy) ? d->area.left : 0);
        int y = top - d->bw + (d->win == DefaultRootWindow(dpy) ? d->area.top : 0);
        int w = right - left, h = bottom - top, pw = d->pen->width;
        if (d->brush->style == 0) {
            XSetForeground(dpy, gc, pixel_of(d->brush->color));
            XFillRectangle(dpy, d->win, gc, x, y, w, h);
        }
        if (d->pen->style != PS_NULL) {
            if (pw * 2 > w || pw * 2 > h)
                pw = (w < h ? w : h) / 2 + 1;
            XSetForeground(dpy, gc, pixel_of(d->pen->color));
            XRectangle sides[4] = { { x, y, w, pw }, { x, y + h - pw, w, pw },
                                    { x, y, pw, h }, { x + w - pw, y, pw, h } };
            XFillRectangles(dpy, d->win, gc, sides, 4);
        }
        XFreeGC(dpy, gc);
        ok = 1;
    }
    x_end();
    return ok;
}

static void clear_tree(Window w, int children)
{
    Window root, parent, *kids = NULL;
    unsigned n = 0, i;
    XWindowAttributes a;
    if (!attributes(w, &a) || a.map_state != IsViewable || a.class != InputOutput)
        return;
    XClearArea(dpy, w, 0, 0, 0, 0, True);
    if (children && XQueryTree(dpy, w, &root, &parent, &kids, &n)) {
        for (i = 0; i < n; i++)
            clear_tree(kids[i], children);
    }
    if (kids)
        XFree(kids);
}

/* The window (with RDW_FRAME its frame too, with RDW_ALLCHILDREN its children) is cleared and
 * exposed, so its program repaints it; with RDW_UPDATENOW there is a moment for that. */
int RedrawWindow(intptr_t hwnd, const RECT *update, intptr_t region, uint32_t flags)
{
    int ok;
    XWindowAttributes a;
    if (!x_begin())
        return 0;
    Window w = hwnd == 0 ? DefaultRootWindow(dpy) : (Window)hwnd;
    ok = attributes(w, &a);
    if (ok) {
        if (flags & RDW_FRAME)
            w = outer_of(w);
        clear_tree(w, (flags & RDW_ALLCHILDREN) != 0);
    }
    x_end();
    if (ok && (flags & RDW_UPDATENOW))
        usleep(REPAINT_WAIT_US);
    return ok;
}
