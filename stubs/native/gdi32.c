/*
 * Stand-in for the Windows DLLs gdi32.dll, user32.dll and kernel32.dll on Linux under Mono: the
 * functions that Gdi32's NativeFunctions (and the program's MessageBeep) call, with the Win32
 * signatures and behaviour.
 *
 * - DIB sections in memory: BI_RGB, 24 or 32 bpp, rows bottom-up for a positive height, each row
 *   padded to a multiple of 4 bytes; the memory starts zeroed.
 * - Memory DCs: they start with the stock 1x1 monochrome bitmap selected, which SelectObject hands
 *   back. A bitmap is selected into at most one DC, and DeleteObject refuses a selected bitmap.
 * - BitBlt / StretchBlt with SRCCOPY, stretching by nearest neighbour (COLORONCOLOR) whatever the
 *   stretch mode: between memory DCs, and from a memory DC onto a window DC.
 * - Window DCs from GetDC(hwnd): under Mono a Control's Handle is an X11 window id, so blits onto
 *   such a DC are converted to the window's (TrueColor) visual and drawn with XPutImage over a
 *   display connection of our own. GetDC(0) gives the root window. Window DCs can not be read.
 * - MessageBeep does nothing, RtlMoveMemory is memmove.
 *
 * Handles index a table of objects (with a reuse counter), so a stale or foreign handle makes a
 * call fail as on Windows instead of crashing. Built by build.sh into stubs/native/bin/libgdi32.so;
 * Gdi32.csproj copies it beside Gdi32.dll as libgdi32.so and libuser32.so, and Gdi32.dll.config maps
 * the DLL names to it.
 */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
	uint32_t biSize;
	int32_t biWidth;
	int32_t biHeight;
	uint16_t biPlanes;
	uint16_t biBitCount;
	uint32_t biCompression;
	uint32_t biSizeImage;
	int32_t biXPelsPerMeter;
	int32_t biYPelsPerMeter;
	uint32_t biClrUsed;
	uint32_t biClrImportant;
} BITMAPINFOHEADER;

#define SRCCOPY 0x00CC0020u
#define BLACKONWHITE 1
#define HALFTONE 4

enum { OBJ_BITMAP = 1, OBJ_MEMDC, OBJ_WINDC };

typedef struct Obj {
	int kind;
	void *handle;
	/* bitmap */
	int width, height, bpp, stride, topDown, stock;
	unsigned char *bits;
	struct Obj *dc;		/* the DC the bitmap is selected into */
	/* DC */
	struct Obj *bmp;	/* memory DC: selected bitmap */
	int stretchMode;
	Window window;		/* window DC */
} Obj;

typedef struct {
	Obj *obj;
	unsigned gen;
} Slot;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Slot *slots;
static int slotCount, slotCap;
static Obj *stockBitmap;
static Display *display;
static int xError;

/* ---- handle table ---- */

#define INDEX_BITS 20
#define INDEX_MASK ((1u << INDEX_BITS) - 1)

static Obj *newObj(int kind) {
	int i;
	Obj *o = calloc(1, sizeof(Obj));
	if (!o)
		return NULL;
	for (i = 0; i < slotCount && slots[i].obj; i++)
		;
	if (i == slotCount) {
		if (slotCount == (int)INDEX_MASK) {
			free(o);
			return NULL;
		}
		if (slotCount == slotCap) {
			int cap = slotCap ? slotCap * 2 : 64;
			Slot *s = realloc(slots, cap * sizeof(Slot));
			if (!s) {
				free(o);
				return NULL;
			}
			slots = s;
			slotCap = cap;
		}
		slots[slotCount].gen = 0;
		slotCount++;
	}
	slots[i].obj = o;
	o->kind = kind;
	o->handle = (void *)(uintptr_t)(((uintptr_t)(slots[i].gen & 0xFFF) << INDEX_BITS) | (uintptr_t)(i + 1));
	return o;
}

static void freeObj(Obj *o) {
	int i = (int)(((uintptr_t)o->handle & INDEX_MASK) - 1);
	slots[i].obj = NULL;
	slots[i].gen++;
	free(o->bits);
	free(o);
}

static Obj *lookup(void *h, int kind) {
	uintptr_t v = (uintptr_t)h;
	int i = (int)(v & INDEX_MASK) - 1;
	if (i < 0 || i >= slotCount || !slots[i].obj || slots[i].obj->handle != h)
		return NULL;
	if (kind && slots[i].obj->kind != kind)
		return NULL;
	return slots[i].obj;
}

static Obj *lookupDC(void *h) {
	Obj *o = lookup(h, 0);
	return o && (o->kind == OBJ_MEMDC || o->kind == OBJ_WINDC) ? o : NULL;
}

/* ---- pixels ---- */

static int rowStride(int width, int bpp) {
	return ((width * bpp + 31) / 32) * 4;
}

/* y counts from the top of the image. */
static unsigned char *rowPtr(Obj *b, int y) {
	return b->bits + (size_t)(b->topDown ? y : b->height - 1 - y) * b->stride;
}

/* Returns 0xAARRGGBB; alpha is only kept by 32 bpp. */
static uint32_t getPixel(Obj *b, int x, int y) {
	unsigned char *p = rowPtr(b, y);
	switch (b->bpp) {
	case 32:
		p += x * 4;
		return (uint32_t)p[0] | (uint32_t)p[1] << 8 | (uint32_t)p[2] << 16 | (uint32_t)p[3] << 24;
	case 24:
		p += x * 3;
		return (uint32_t)p[0] | (uint32_t)p[1] << 8 | (uint32_t)p[2] << 16;
	default: /* 1 bpp: a set bit is white */
		return (p[x / 8] >> (7 - x % 8)) & 1 ? 0xFFFFFFu : 0;
	}
}

static void putPixel(Obj *b, int x, int y, uint32_t c) {
	unsigned char *p = rowPtr(b, y);
	if (b->bpp >= 24) {
		p += x * (b->bpp / 8);
		p[0] = (unsigned char)c;
		p[1] = (unsigned char)(c >> 8);
		p[2] = (unsigned char)(c >> 16);
		if (b->bpp == 32)
			p[3] = (unsigned char)(c >> 24);
	} else if ((c & 0xFFFFFFu) == 0xFFFFFFu) { /* 1 bpp: the white background gives a set bit */
		p[x / 8] |= (unsigned char)(0x80 >> (x % 8));
	} else {
		p[x / 8] &= (unsigned char)~(0x80 >> (x % 8));
	}
}

static Obj *getStockBitmap(void) {
	if (!stockBitmap) {
		Obj *b = newObj(OBJ_BITMAP);
		if (!b)
			return NULL;
		b->width = b->height = 1;
		b->bpp = 1;
		b->stride = rowStride(1, 1);
		b->stock = 1;
		b->bits = calloc(1, b->stride);
		stockBitmap = b;
	}
	return stockBitmap;
}

/* ---- X11 ---- */

static int onXError(Display *d, XErrorEvent *e) {
	(void)d;
	(void)e;
	xError = 1;
	return 0;
}

static int maskShift(unsigned long mask) {
	int s = 0;
	while (mask && !(mask & 1)) {
		mask >>= 1;
		s++;
	}
	return s;
}

static unsigned long toVisual(unsigned long mask, unsigned v) {
	int shift = maskShift(mask);
	unsigned long max = mask >> shift;
	return ((v * max + 127) / 255) << shift;
}

/*
 * Draws the dest rectangle (dx, dy, dw, dh) of the window; (mapX[i], mapY[j]) is the source pixel
 * of the dest pixel (dx + i, dy + j).
 */
static int drawToWindow(Obj *dc, int dx, int dy, int dw, int dh, Obj *src, const int *mapX, const int *mapY) {
	XWindowAttributes attr;
	XErrorHandler previous;
	XImage *img;
	GC gc;
	int i, j, ok = 0;

	previous = XSetErrorHandler(onXError);
	xError = 0;
	if (!XGetWindowAttributes(display, dc->window, &attr) || xError)
		goto done;
	if (attr.visual->class != TrueColor && attr.visual->class != DirectColor)
		goto done;
	img = XCreateImage(display, attr.visual, attr.depth, ZPixmap, 0, NULL, dw, dh, 32, 0);
	if (!img)
		goto done;
	img->data = malloc((size_t)img->bytes_per_line * dh);
	if (!img->data) {
		XDestroyImage(img);
		goto done;
	}
	for (j = 0; j < dh; j++) {
		for (i = 0; i < dw; i++) {
			uint32_t c = getPixel(src, mapX[i], mapY[j]);
			XPutPixel(img, i, j, toVisual(attr.visual->red_mask, (c >> 16) & 0xFF) |
						 toVisual(attr.visual->green_mask, (c >> 8) & 0xFF) |
						 toVisual(attr.visual->blue_mask, c & 0xFF));
		}
	}
	gc = XCreateGC(display, dc->window, 0, NULL);
	XPutImage(display, dc->window, gc, img, 0, 0, dx, dy, dw, dh);
	XFreeGC(display, gc);
	XDestroyImage(img);
	XSync(display, False);
	ok = !xError;
done:
	XSetErrorHandler(previous);
	return ok;
}

/* ---- blits ---- */

static int blit(void *hdcDest, int dx, int dy, int dw, int dh, void *hdcSrc, int sx, int sy, int sw, int sh,
		unsigned rop) {
	Obj *dst, *srcDC, *src, *dstBmp = NULL, srcCopy;
	int *mapX = NULL, *mapY = NULL;
	int i, j, i0, i1, j0, j1, ok = 0;
	unsigned char *snapshot = NULL;

	pthread_mutex_lock(&lock);
	dst = lookupDC(hdcDest);
	srcDC = lookup(hdcSrc, OBJ_MEMDC);
	if (!dst || !srcDC || rop != SRCCOPY || dw < 0 || dh < 0 || sw < 0 || sh < 0)
		goto done;
	ok = 1;
	if (dw == 0 || dh == 0 || sw == 0 || sh == 0)
		goto done;
	src = srcDC->bmp;

	/* The dest pixels whose source pixel lies inside the source bitmap, clipped to a memory
	 * DC's bitmap; a window clips for itself. */
	i0 = 0, i1 = dw, j0 = 0, j1 = dh;
	if (dst->kind == OBJ_MEMDC) {
		dstBmp = dst->bmp;
		if (dx < 0)
			i0 = -dx;
		if (dx + dw > dstBmp->width)
			i1 = dstBmp->width - dx;
		if (dy < 0)
			j0 = -dy;
		if (dy + dh > dstBmp->height)
			j1 = dstBmp->height - dy;
	}
	mapX = malloc(sizeof(int) * dw);
	mapY = malloc(sizeof(int) * dh);
	if (!mapX || !mapY) {
		ok = 0;
		goto done;
	}
	for (i = 0; i < dw; i++)
		mapX[i] = sx + (int)((int64_t)i * sw / dw);
	for (j = 0; j < dh; j++)
		mapY[j] = sy + (int)((int64_t)j * sh / dh);
	while (i0 < i1 && (mapX[i0] < 0 || mapX[i0] >= src->width))
		i0++;
	while (i1 > i0 && (mapX[i1 - 1] < 0 || mapX[i1 - 1] >= src->width))
		i1--;
	while (j0 < j1 && (mapY[j0] < 0 || mapY[j0] >= src->height))
		j0++;
	while (j1 > j0 && (mapY[j1 - 1] < 0 || mapY[j1 - 1] >= src->height))
		j1--;
	if (i0 >= i1 || j0 >= j1)
		goto done;

	if (dst->kind == OBJ_WINDC) {
		ok = drawToWindow(dst, dx + i0, dy + j0, i1 - i0, j1 - j0, src, mapX + i0, mapY + j0);
		goto done;
	}

	/* Source and dest may be the same bitmap: read from a copy of it then. */
	if (src == dstBmp) {
		size_t size = (size_t)src->stride * src->height;
		snapshot = malloc(size);
		if (!snapshot) {
			ok = 0;
			goto done;
		}
		memcpy(snapshot, src->bits, size);
		srcCopy = *src;
		srcCopy.bits = snapshot;
		src = &srcCopy;
	}
	if (sw == dw && src->bpp == dstBmp->bpp && src->bpp >= 24) {
		int bytes = src->bpp / 8;
		for (j = j0; j < j1; j++)
			memcpy(rowPtr(dstBmp, dy + j) + (size_t)(dx + i0) * bytes,
			       rowPtr(src, mapY[j]) + (size_t)mapX[i0] * bytes, (size_t)(i1 - i0) * bytes);
	} else {
		for (j = j0; j < j1; j++)
			for (i = i0; i < i1; i++)
				putPixel(dstBmp, dx + i, dy + j, getPixel(src, mapX[i], mapY[j]));
	}
done:
	free(snapshot);
	free(mapX);
	free(mapY);
	pthread_mutex_unlock(&lock);
	return ok;
}

/* ---- gdi32.dll ---- */

void *CreateDIBSection(void *hdc, const BITMAPINFOHEADER *bmi, unsigned usage, void **bits, void *section,
		       unsigned offset) {
	Obj *b = NULL;
	int height;
	(void)hdc;
	(void)usage;
	(void)offset;

	if (bits)
		*bits = NULL;
	if (!bmi || bmi->biSize < sizeof(BITMAPINFOHEADER) || section || bmi->biCompression != 0 ||
	    (bmi->biBitCount != 24 && bmi->biBitCount != 32) || bmi->biWidth <= 0 || bmi->biHeight == 0 ||
	    bmi->biHeight == INT32_MIN)
		return NULL;
	height = bmi->biHeight < 0 ? -bmi->biHeight : bmi->biHeight;

	pthread_mutex_lock(&lock);
	b = newObj(OBJ_BITMAP);
	if (b) {
		b->width = bmi->biWidth;
		b->height = height;
		b->topDown = bmi->biHeight < 0;
		b->bpp = bmi->biBitCount;
		b->stride = rowStride(b->width, b->bpp);
		b->bits = calloc((size_t)b->stride, (size_t)height);
		if (!b->bits) {
			freeObj(b);
			b = NULL;
		} else if (bits) {
			*bits = b->bits;
		}
	}
	pthread_mutex_unlock(&lock);
	return b ? b->handle : NULL;
}

void *CreateCompatibleDC(void *hdc) {
	Obj *dc = NULL, *stock;
	(void)hdc;

	pthread_mutex_lock(&lock);
	stock = getStockBitmap();
	if (stock)
		dc = newObj(OBJ_MEMDC);
	if (dc) {
		dc->bmp = stock;
		dc->stretchMode = BLACKONWHITE;
	}
	pthread_mutex_unlock(&lock);
	return dc ? dc->handle : NULL;
}

void *SelectObject(void *hdc, void *h) {
	Obj *dc, *b;
	void *res = NULL;

	pthread_mutex_lock(&lock);
	dc = lookup(hdc, OBJ_MEMDC);
	b = lookup(h, OBJ_BITMAP);
	if (dc && b && (b->stock || !b->dc || b->dc == dc)) {
		res = dc->bmp->handle;
		if (!dc->bmp->stock)
			dc->bmp->dc = NULL;
		dc->bmp = b;
		if (!b->stock)
			b->dc = dc;
	}
	pthread_mutex_unlock(&lock);
	return res;
}

int SetStretchBltMode(void *hdc, int mode) {
	Obj *dc;
	int res = 0;

	pthread_mutex_lock(&lock);
	dc = lookupDC(hdc);
	if (dc && mode >= BLACKONWHITE && mode <= HALFTONE) {
		res = dc->stretchMode;
		dc->stretchMode = mode;
	}
	pthread_mutex_unlock(&lock);
	return res;
}

int BitBlt(void *hdcDest, int x, int y, int cx, int cy, void *hdcSrc, int x1, int y1, unsigned rop) {
	return blit(hdcDest, x, y, cx, cy, hdcSrc, x1, y1, cx, cy, rop);
}

int StretchBlt(void *hdcDest, int xDest, int yDest, int wDest, int hDest, void *hdcSrc, int xSrc, int ySrc,
	       int wSrc, int hSrc, unsigned rop) {
	return blit(hdcDest, xDest, yDest, wDest, hDest, hdcSrc, xSrc, ySrc, wSrc, hSrc, rop);
}

int DeleteObject(void *h) {
	Obj *b;
	int res = 0;

	pthread_mutex_lock(&lock);
	b = lookup(h, OBJ_BITMAP);
	if (b && (b->stock || !b->dc)) {
		if (!b->stock)
			freeObj(b);
		res = 1;
	}
	pthread_mutex_unlock(&lock);
	return res;
}

int DeleteDC(void *hdc) {
	Obj *dc;
	int res = 0;

	pthread_mutex_lock(&lock);
	dc = lookup(hdc, OBJ_MEMDC);
	if (dc) {
		if (!dc->bmp->stock)
			dc->bmp->dc = NULL;
		freeObj(dc);
		res = 1;
	}
	pthread_mutex_unlock(&lock);
	return res;
}

/* ---- user32.dll ---- */

void *GetDC(void *hwnd) {
	Obj *dc = NULL;

	pthread_mutex_lock(&lock);
	if (!display)
		display = XOpenDisplay(NULL);
	if (display)
		dc = newObj(OBJ_WINDC);
	if (dc) {
		dc->window = hwnd ? (Window)(uintptr_t)hwnd : DefaultRootWindow(display);
		dc->stretchMode = BLACKONWHITE;
	}
	pthread_mutex_unlock(&lock);
	return dc ? dc->handle : NULL;
}

int ReleaseDC(void *hwnd, void *hdc) {
	Obj *dc;
	int res = 0;

	pthread_mutex_lock(&lock);
	dc = lookup(hdc, OBJ_WINDC);
	if (dc && dc->window == (hwnd ? (Window)(uintptr_t)hwnd : DefaultRootWindow(display))) {
		freeObj(dc);
		res = 1;
	}
	pthread_mutex_unlock(&lock);
	return res;
}

int MessageBeep(unsigned type) {
	(void)type;
	return 1;
}

/* ---- kernel32.dll ---- */

/* Declared with a 32-bit length, as NativeFunctions declares it. */
void RtlMoveMemory(void *dest, const void *src, unsigned length) {
	memmove(dest, src, length);
}
