/*
 * Stand-in for the GDI calls of coredll.dll (Windows CE) that the screen capture makes:
 * GetWindowDC, GetDesktopWindow, CreateCompatibleDC, GetDeviceCaps, CreateCompatibleBitmap,
 * SelectObject, BitBlt, DeleteDC, ReleaseDC, DeleteObject.
 * A window DC is an X connection of its own to the display ($DISPLAY) and a window (the root
 * window for the desktop). A bitmap is a libgdiplus GpBitmap over pixels kept here, which is what
 * libgdiplus takes an HBITMAP to be, so the program's Image.FromHbitmap reads it. BitBlt copies
 * from a window DC into the bitmap selected into a memory DC, with XGetImage.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

#define HORZRES 8
#define VERTRES 10
#define SRCCOPY 0x00CC0020
#define PixelFormat32bppRGB 0x00022009

int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, uint8_t *scan0, void **bitmap);
int GdipDisposeImage(void *image);

typedef struct bitmap {
    void *gp;               /* the GpBitmap, handed out as the HBITMAP */
    uint32_t *pixels;       /* 0x00RRGGBB, width * height */
    int width, height;
    struct bitmap *next;
} bitmap;

typedef struct dc {
    Display *display;       /* window DC: its own connection; memory DC: NULL */
    Window window;
    int width, height;      /* device size: the screen's */
    bitmap *selected;       /* memory DC: the bitmap drawn into */
} dc;

static bitmap *bitmaps;

static bitmap *find_bitmap(void *gp)
{
    bitmap *b;
    for (b = bitmaps; b != NULL && b->gp != gp; b = b->next)
        ;
    return b;
}

void *GetDesktopWindow(void)
{
    Display *display = XOpenDisplay(NULL);
    Window root;
    if (display == NULL)
        return NULL;
    root = DefaultRootWindow(display);
    XCloseDisplay(display);
    return (void *)root;
}

void *GetWindowDC(void *hwnd)
{
    dc *d;
    Display *display = XOpenDisplay(NULL);
    if (display == NULL)
        return NULL;
    d = calloc(1, sizeof(dc));
    d->display = display;
    /* No window: the whole screen. */
    d->window = hwnd != NULL ? (Window)hwnd : DefaultRootWindow(display);
    d->width = DisplayWidth(display, DefaultScreen(display));
    d->height = DisplayHeight(display, DefaultScreen(display));
    return d;
}

int ReleaseDC(void *hwnd, void *hdc)
{
    dc *d = hdc;
    if (d == NULL || d->display == NULL)
        return 0;
    XCloseDisplay(d->display);
    free(d);
    return 1;
}

void *CreateCompatibleDC(void *hdc)
{
    dc *src = hdc, *d = calloc(1, sizeof(dc));
    if (src != NULL) {
        d->width = src->width;
        d->height = src->height;
    }
    return d;
}

int DeleteDC(void *hdc)
{
    dc *d = hdc;
    if (d == NULL || d->display != NULL)
        return 0;
    free(d);
    return 1;
}

int GetDeviceCaps(void *hdc, int index)
{
    dc *d = hdc;
    if (d == NULL)
        return 0;
    if (index == HORZRES)
        return d->width;
    if (index == VERTRES)
        return d->height;
    return 0;
}

void *CreateCompatibleBitmap(void *hdc, int width, int height)
{
    bitmap *b;
    if (width <= 0 || height <= 0)
        return NULL;
    b = calloc(1, sizeof(bitmap));
    b->pixels = calloc((size_t)width * height, 4);
    b->width = width;
    b->height = height;
    if (GdipCreateBitmapFromScan0(width, height, width * 4, PixelFormat32bppRGB,
                                  (uint8_t *)b->pixels, &b->gp) != 0) {
        free(b->pixels);
        free(b);
        return NULL;
    }
    b->next = bitmaps;
    bitmaps = b;
    return b->gp;
}

void *SelectObject(void *hdc, void *object)
{
    dc *d = hdc;
    bitmap *old, *b = find_bitmap(object);
    if (d == NULL || b == NULL)
        return NULL;
    old = d->selected;
    d->selected = b;
    return old != NULL ? old->gp : NULL;
}

static int shift_of(unsigned long mask)
{
    int s = 0;
    while (mask != 0 && !(mask & 1)) {
        mask >>= 1;
        s++;
    }
    return s;
}

/* A colour channel of an X pixel, scaled to 8 bits. */
static uint32_t channel(unsigned long pixel, unsigned long mask)
{
    unsigned long max = mask >> shift_of(mask);
    return max == 0 ? 0 : (uint32_t)(((pixel & mask) >> shift_of(mask)) * 255 / max);
}

int BitBlt(void *hdcDest, int xDest, int yDest, int width, int height,
           void *hdcSrc, int xSrc, int ySrc, int rop)
{
    dc *dest = hdcDest, *src = hdcSrc;
    bitmap *b;
    XImage *image;
    int x, y;
    if (dest == NULL || dest->selected == NULL || src == NULL || src->display == NULL || rop != SRCCOPY)
        return 0;
    b = dest->selected;
    /* Only the part inside both the screen and the bitmap. */
    if (xSrc < 0) { xDest -= xSrc; width += xSrc; xSrc = 0; }
    if (ySrc < 0) { yDest -= ySrc; height += ySrc; ySrc = 0; }
    if (xDest < 0) { xSrc -= xDest; width += xDest; xDest = 0; }
    if (yDest < 0) { ySrc -= yDest; height += yDest; yDest = 0; }
    if (width > src->width - xSrc) width = src->width - xSrc;
    if (height > src->height - ySrc) height = src->height - ySrc;
    if (width > b->width - xDest) width = b->width - xDest;
    if (height > b->height - yDest) height = b->height - yDest;
    if (width <= 0 || height <= 0)
        return 1;
    image = XGetImage(src->display, src->window, xSrc, ySrc, width, height, AllPlanes, ZPixmap);
    if (image == NULL)
        return 0;
    for (y = 0; y < height; y++)
        for (x = 0; x < width; x++) {
            unsigned long p = XGetPixel(image, x, y);
            b->pixels[(size_t)(yDest + y) * b->width + xDest + x] =
                channel(p, image->red_mask) << 16 | channel(p, image->green_mask) << 8 | channel(p, image->blue_mask);
        }
    XDestroyImage(image);
    return 1;
}

int DeleteObject(void *object)
{
    bitmap **p, *b;
    for (p = &bitmaps; *p != NULL && (*p)->gp != object; p = &(*p)->next)
        ;
    if (*p == NULL)
        return 0;
    b = *p;
    *p = b->next;
    GdipDisposeImage(b->gp);
    free(b->pixels);
    free(b);
    return 1;
}
