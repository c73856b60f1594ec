/* Stand-in for the multi-frame TIFF encoding of Windows' GDI+ (gdiplus.dll): Image.Save with
 * Encoder.SaveFlag MultiFrame, Image.SaveAdd(FrameDimensionPage / Flush) and
 * Image.SaveAdd(image, ...), and the TIFF save of one selected frame. Mono's System.Drawing calls
 * libgdiplus, whose 6.1 returns NotImplemented for GdipSaveAdd/GdipSaveAddImage and whose TIFF
 * encoder writes every frame of a multi-page image whatever frame is selected.
 *
 * libgdiplusshim.so is mapped to the name "gdiplus" by mono.config (MONO_CONFIG) and is linked
 * against libgdiplus.so.0, so Mono's dlsym on its handle finds every other Gdip* function in
 * libgdiplus. It defines only:
 * - GdipSaveImageToFile: for the TIFF encoder, writes the image's active frame as a TIFF page with
 *   libtiff; with SaveFlag MultiFrame the file stays open for the pages that follow. Any other
 *   encoder goes to libgdiplus.
 * - GdipSaveAdd: SaveFlag Flush closes the open file; otherwise the image's active frame is
 *   appended as the next page.
 * - GdipSaveAddImage: appends the other image's active frame as the next page.
 * - GdipDisposeImage: closes a file left open by an image being disposed, then goes to libgdiplus.
 * Pixels are read with libgdiplus's GdipBitmapLockBits as 32bpp ARGB. Compression comes from the
 * Encoder.Compression parameter (default LZW as in GDI+): LZW and None write 8-bit RGB, or RGBA
 * when the image's format has alpha; CCITT3, CCITT4 and Rle (CCITT modified Huffman) write 1 bit
 * per pixel, black where the luminance over white is below half. Resolution is kept.
 * Save to a stream (GdipSaveImageToDelegate_linux on Mono) is not taken over. */
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <tiffio.h>

typedef int GpStatus;
typedef void GpImage;
typedef uint16_t WCHAR;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct { GUID guid; uint32_t count; uint32_t type; void *value; } EncoderParameter;
typedef struct { uint32_t count; EncoderParameter param[1]; } EncoderParameters;
typedef struct { int x, y, width, height; } GpRect;
/* libgdiplus's BitmapData ends with private fields: room for them. */
typedef struct { uint32_t width, height; int32_t stride; int32_t format; uint8_t *scan0; uintptr_t reserved; uint8_t private_fields[128]; } BitmapData;

enum { Ok = 0, GenericError = 1, InvalidParameter = 2, OutOfMemory = 3, WrongState = 8 };
enum { ImageTypeBitmap = 1, ImageLockModeRead = 1 };
#define PixelFormatAlpha 0x40000
#define PixelFormat32bppARGB 0x26200A
#define EncoderParameterValueTypeLong 4
enum { CompressionLZW = 2, CompressionCCITT3 = 3, CompressionCCITT4 = 4, CompressionRle = 5, CompressionNone = 6,
	MultiFrame = 18, Flush = 20 };

static const GUID TiffEncoder = { 0x557cf405, 0x1a04, 0x11d3, { 0x9a, 0x73, 0x00, 0x00, 0xf8, 0x1e, 0xf3, 0x2e } };
static const GUID EncoderCompression = { 0xe09d739d, 0xccd4, 0x44ee, { 0x8e, 0xba, 0x3f, 0xbf, 0x8b, 0xe4, 0xfc, 0x58 } };
static const GUID EncoderSaveFlag = { 0x292266fc, 0xac40, 0x47bf, { 0x8c, 0xfc, 0xa8, 0x5b, 0x89, 0xa6, 0x55, 0xde } };

/* libgdiplus's own functions (the shim's definitions of the same names shadow them). */
GpStatus GdipGetImageType(GpImage *, int *);
GpStatus GdipGetImageWidth(GpImage *, uint32_t *);
GpStatus GdipGetImageHeight(GpImage *, uint32_t *);
GpStatus GdipGetImagePixelFormat(GpImage *, int *);
GpStatus GdipGetImageHorizontalResolution(GpImage *, float *);
GpStatus GdipGetImageVerticalResolution(GpImage *, float *);
GpStatus GdipBitmapLockBits(GpImage *, const GpRect *, unsigned, int, BitmapData *);
GpStatus GdipBitmapUnlockBits(GpImage *, BitmapData *);

static void *real(const char *name)
{
	static void *lib;
	if (!lib)
		lib = dlopen("libgdiplus.so.0", RTLD_LAZY);
	return lib ? dlsym(lib, name) : NULL;
}

/* One open multi-frame file per image that began it with SaveFlag MultiFrame. */
struct session { GpImage *image; TIFF *tif; long compression; struct session *next; };
static struct session *sessions;
/* Recursive: libgdiplus may dispose its own temporary images (through GdipDisposeImage) while
 * a page is written. */
static pthread_mutex_t lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

static struct session **find(GpImage *image)
{
	struct session **s = &sessions;
	while (*s && (*s)->image != image)
		s = &(*s)->next;
	return s;
}

static void end(struct session **s)
{
	struct session *gone = *s;
	TIFFClose(gone->tif);
	*s = gone->next;
	free(gone);
}

/* The value of one Long encoder parameter, or -1 when it is not given. */
static long param(const EncoderParameters *params, const GUID *which)
{
	uint32_t i;
	for (i = 0; params && i < params->count; i++) {
		const EncoderParameter *p = &params->param[i];
		if (!memcmp(&p->guid, which, sizeof(GUID)) && p->type == EncoderParameterValueTypeLong && p->count >= 1 && p->value)
			return *(const uint32_t *)p->value;
	}
	return -1;
}

/* Writes the image's active frame as one more page (directory) of tif. */
static GpStatus write_page(TIFF *tif, GpImage *image, long compression)
{
	int type, format, bilevel, alpha, ok = 1;
	uint32_t w, h, x, y;
	float xres, yres;
	GpRect rect;
	BitmapData data;
	uint8_t *row;
	GpStatus st;

	if (GdipGetImageType(image, &type) != Ok || type != ImageTypeBitmap)
		return InvalidParameter;
	GdipGetImageWidth(image, &w);
	GdipGetImageHeight(image, &h);
	GdipGetImagePixelFormat(image, &format);
	if (GdipGetImageHorizontalResolution(image, &xres) != Ok || xres <= 0) xres = 96;
	if (GdipGetImageVerticalResolution(image, &yres) != Ok || yres <= 0) yres = 96;
	bilevel = compression == CompressionCCITT3 || compression == CompressionCCITT4 || compression == CompressionRle;
	alpha = !bilevel && (format & PixelFormatAlpha);
	if (!bilevel && compression != CompressionLZW && compression != CompressionNone)
		return InvalidParameter;

	rect.x = rect.y = 0;
	rect.width = w;
	rect.height = h;
	memset(&data, 0, sizeof data);
	if ((st = GdipBitmapLockBits(image, &rect, ImageLockModeRead, PixelFormat32bppARGB, &data)) != Ok)
		return st;
	if (!(row = calloc(w, 4))) {
		GdipBitmapUnlockBits(image, &data);
		return OutOfMemory;
	}

	TIFFSetField(tif, TIFFTAG_SUBFILETYPE, FILETYPE_PAGE);
	TIFFSetField(tif, TIFFTAG_IMAGEWIDTH, w);
	TIFFSetField(tif, TIFFTAG_IMAGELENGTH, h);
	TIFFSetField(tif, TIFFTAG_ORIENTATION, ORIENTATION_TOPLEFT);
	TIFFSetField(tif, TIFFTAG_PLANARCONFIG, PLANARCONFIG_CONTIG);
	TIFFSetField(tif, TIFFTAG_XRESOLUTION, xres);
	TIFFSetField(tif, TIFFTAG_YRESOLUTION, yres);
	TIFFSetField(tif, TIFFTAG_RESOLUTIONUNIT, RESUNIT_INCH);
	if (bilevel) {
		TIFFSetField(tif, TIFFTAG_BITSPERSAMPLE, 1);
		TIFFSetField(tif, TIFFTAG_SAMPLESPERPIXEL, 1);
		TIFFSetField(tif, TIFFTAG_PHOTOMETRIC, PHOTOMETRIC_MINISWHITE);
		TIFFSetField(tif, TIFFTAG_COMPRESSION, compression == CompressionCCITT3 ? COMPRESSION_CCITTFAX3
			: compression == CompressionCCITT4 ? COMPRESSION_CCITTFAX4 : COMPRESSION_CCITTRLE);
		TIFFSetField(tif, TIFFTAG_ROWSPERSTRIP, h);
	} else {
		uint16_t extra = EXTRASAMPLE_UNASSALPHA;
		TIFFSetField(tif, TIFFTAG_BITSPERSAMPLE, 8);
		TIFFSetField(tif, TIFFTAG_SAMPLESPERPIXEL, alpha ? 4 : 3);
		if (alpha)
			TIFFSetField(tif, TIFFTAG_EXTRASAMPLES, 1, &extra);
		TIFFSetField(tif, TIFFTAG_PHOTOMETRIC, PHOTOMETRIC_RGB);
		TIFFSetField(tif, TIFFTAG_COMPRESSION, compression == CompressionLZW ? COMPRESSION_LZW : COMPRESSION_NONE);
		TIFFSetField(tif, TIFFTAG_ROWSPERSTRIP, TIFFDefaultStripSize(tif, 0));
	}

	for (y = 0; y < h && ok; y++) {
		/* 32bpp ARGB rows are B, G, R, A bytes. */
		const uint8_t *src = data.scan0 + (size_t)y * data.stride;
		uint8_t *dst = row;
		if (bilevel)
			memset(row, 0, (w + 7) / 8);
		for (x = 0; x < w; x++, src += 4) {
			if (bilevel) {
				unsigned a = src[3], lum = (299u * src[2] + 587u * src[1] + 114u * src[0]) / 1000;
				lum = (lum * a + 255 * (255 - a)) / 255;
				if (lum < 128)
					row[x / 8] |= 0x80 >> (x % 8);
			} else {
				*dst++ = src[2];
				*dst++ = src[1];
				*dst++ = src[0];
				if (alpha)
					*dst++ = src[3];
			}
		}
		ok = TIFFWriteScanline(tif, row, y, 0) >= 0;
	}
	free(row);
	GdipBitmapUnlockBits(image, &data);
	return ok && TIFFWriteDirectory(tif) ? Ok : GenericError;
}

/* The file name arrives as UTF-16; libtiff takes UTF-8. */
static char *utf8(const WCHAR *s)
{
	size_t n = 0, i;
	char *out, *o;
	while (s[n])
		n++;
	if (!(o = out = malloc(n * 3 + 1)))
		return NULL;
	for (i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xd800 && c < 0xdc00 && s[i + 1] >= 0xdc00 && s[i + 1] < 0xe000)
			c = 0x10000 + ((c - 0xd800) << 10) + (s[++i] - 0xdc00);
		if (c < 0x80) *o++ = c;
		else if (c < 0x800) { *o++ = 0xc0 | c >> 6; *o++ = 0x80 | (c & 0x3f); }
		else if (c < 0x10000) { *o++ = 0xe0 | c >> 12; *o++ = 0x80 | (c >> 6 & 0x3f); *o++ = 0x80 | (c & 0x3f); }
		else { *o++ = 0xf0 | c >> 18; *o++ = 0x80 | (c >> 12 & 0x3f); *o++ = 0x80 | (c >> 6 & 0x3f); *o++ = 0x80 | (c & 0x3f); }
	}
	*o = 0;
	return out;
}

GpStatus GdipSaveImageToFile(GpImage *image, const WCHAR *file, const GUID *encoder, const EncoderParameters *params)
{
	GpStatus (*forward)(GpImage *, const WCHAR *, const GUID *, const EncoderParameters *);
	long compression;
	char *name;
	TIFF *tif;
	GpStatus st;
	struct session **s, *open;

	if (!image || !file || !encoder)
		return InvalidParameter;
	if (memcmp(encoder, &TiffEncoder, sizeof(GUID))) {
		forward = real("GdipSaveImageToFile");
		return forward ? forward(image, file, encoder, params) : GenericError;
	}
	if ((compression = param(params, &EncoderCompression)) < 0)
		compression = CompressionLZW;
	if (!(name = utf8(file)))
		return OutOfMemory;
	tif = TIFFOpen(name, "w");
	free(name);
	if (!tif)
		return GenericError;

	pthread_mutex_lock(&lock);
	if (*(s = find(image)))
		end(s);
	st = write_page(tif, image, compression);
	if (st == Ok && param(params, &EncoderSaveFlag) == MultiFrame && (open = malloc(sizeof *open))) {
		open->image = image;
		open->tif = tif;
		open->compression = compression;
		open->next = sessions;
		sessions = open;
	} else
		TIFFClose(tif);
	pthread_mutex_unlock(&lock);
	return st;
}

/* Appends page's active frame to the file image began; Flush closes it instead. */
static GpStatus add(GpImage *image, GpImage *page, const EncoderParameters *params)
{
	struct session **s;
	long compression;
	GpStatus st;

	if (!image || (page == NULL && params == NULL))
		return InvalidParameter;
	pthread_mutex_lock(&lock);
	if (!*(s = find(image)))
		st = WrongState;
	else if (!page && param(params, &EncoderSaveFlag) == Flush) {
		end(s);
		st = Ok;
	} else {
		if ((compression = param(params, &EncoderCompression)) < 0)
			compression = (*s)->compression;
		st = write_page((*s)->tif, page ? page : image, compression);
	}
	pthread_mutex_unlock(&lock);
	return st;
}

GpStatus GdipSaveAdd(GpImage *image, const EncoderParameters *params)
{
	return add(image, NULL, params);
}

GpStatus GdipSaveAddImage(GpImage *image, GpImage *page, const EncoderParameters *params)
{
	return page ? add(image, page, params) : InvalidParameter;
}

GpStatus GdipDisposeImage(GpImage *image)
{
	GpStatus (*forward)(GpImage *) = real("GdipDisposeImage");
	struct session **s;

	pthread_mutex_lock(&lock);
	if (*(s = find(image)))
		end(s);
	pthread_mutex_unlock(&lock);
	return forward ? forward(image) : GenericError;
}
