/* Stand-in for the armarkerless AR SDK's native library (libarmarkerless.so), which the app's ARScript.cs reaches by DllImport.
 * It opens no camera and draws nothing; it answers from what the camera sees:
 * - tracking: the image markers loaded from files get ids; the player says which are in view (ARStandIn_SetInView);
 *   a rendered frame lists those in view, each with a model-view matrix one unit in front of the camera;
 * - marker quality (0..3): how much detail a picture holds: the information in its compressed bytes (their size times
 *   their entropy) per pixel; a blank or plain picture is 0, a detailed photo 2 or 3.
 *   The camera's picture is the image file named by MIMI_CAMERA (none: the camera sees nothing, quality 0). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>

#define MAX_MARKERS 64

static char markerFiles[MAX_MARKERS][1024];
static int loaded[MAX_MARKERS], inView[MAX_MARKERS];
static int frameWidth = 640, frameHeight = 480, concurrent = 6;
static int processing, qualifying, locked;
static float area = 1.0f;
static float lastResult[1 + 17 * MAX_MARKERS];

/* Width and height from a PNG or JPEG header; 0 when the bytes are neither. */
static int imageSize (const unsigned char *b, long n, long *w, long *h)
{
	if (n > 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') {
		*w = (long)b[16] << 24 | (long)b[17] << 16 | b[18] << 8 | b[19];
		*h = (long)b[20] << 24 | (long)b[21] << 16 | b[22] << 8 | b[23];
		return *w > 0 && *h > 0;
	}
	if (n > 4 && b[0] == 0xFF && b[1] == 0xD8) {
		long i = 2;
		while (i + 9 < n && b[i] == 0xFF) {
			int m = b[i + 1];
			long len = b[i + 2] << 8 | b[i + 3];
			if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) {
				*h = b[i + 5] << 8 | b[i + 6];
				*w = b[i + 7] << 8 | b[i + 8];
				return *w > 0 && *h > 0;
			}
			i += 2 + len;
		}
	}
	return 0;
}

/* The quality of a picture file as a marker: -1 when it is not a picture; else 0..3 by bits per pixel. */
static int pictureQuality (const char *path)
{
	FILE *f = path && *path ? fopen (path, "rb") : NULL;
	if (!f)
		return -1;
	fseek (f, 0, SEEK_END);
	long n = ftell (f);
	fseek (f, 0, SEEK_SET);
	unsigned char *b = malloc (n > 0 ? n : 1);
	long got = fread (b, 1, n, f);
	fclose (f);
	long w = 0, h = 0, count[256] = { 0 };
	int ok = imageSize (b, got, &w, &h);
	double entropy = 0;
	for (long i = 0; i < got; i++)
		count[b[i]]++;
	for (int v = 0; v < 256; v++)
		if (count[v])
			entropy -= (double)count[v] / got * log2 ((double)count[v] / got);
	free (b);
	if (!ok)
		return -1;
	double bitsPerPixel = got * entropy / ((double)w * h);
	return bitsPerPixel < 0.5 ? 0 : bitsPerPixel < 1 ? 1 : bitsPerPixel < 2 ? 2 : 3;
}

void AR_Init (int frameW, int frameH, int concurrentCount)
{
	frameWidth = frameW;
	frameHeight = frameH;
	concurrent = concurrentCount > MAX_MARKERS ? MAX_MARKERS : concurrentCount;
	qualifying = 0;
}

void AR_InitExternalTexture (int frameW, int frameH, int photoW, int photoH, void **texIds)
{
	texIds[0] = (void *)1;
	texIds[1] = (void *)2;
}

/* A marker from a picture file: its id, or -1 when the file is not a picture. */
int AR_LoadMarkerFile (const char *imageFile)
{
	if (pictureQuality (imageFile) < 0)
		return -1;
	for (int id = 0; id < MAX_MARKERS; id++) {
		if (!loaded[id]) {
			loaded[id] = 1;
			inView[id] = 0;
			snprintf (markerFiles[id], sizeof markerFiles[id], "%s", imageFile);
			return id;
		}
	}
	return -1;
}

int AR_LoadPreprocessedImage (const char *dataFile)
{
	FILE *f = fopen (dataFile, "rb");
	if (!f)
		return -1;
	fclose (f);
	for (int id = 0; id < MAX_MARKERS; id++) {
		if (!loaded[id]) {
			loaded[id] = 1;
			inView[id] = 0;
			snprintf (markerFiles[id], sizeof markerFiles[id], "%s", dataFile);
			return id;
		}
	}
	return -1;
}

int AR_LoadFrameMarker (int markerId)
{
	if (markerId < 0 || markerId >= MAX_MARKERS)
		return -1;
	loaded[markerId] = 1;
	return markerId;
}

void AR_UnloadMarker (int markerId)
{
	if (markerId >= 0 && markerId < MAX_MARKERS)
		loaded[markerId] = inView[markerId] = 0;
}

/* The frame's result: tracking: [count, then per marker 16 floats of the column-major model-view matrix and its id];
 * qualifying: [quality of the camera's picture]. */
void AR_RenderFrame (int hires, float *result)
{
	if (qualifying) {
		int q = pictureQuality (getenv ("MIMI_CAMERA"));
		result[0] = q < 0 || area < 0.05f ? 0 : q;
		return;
	}
	int count = 0;
	for (int id = 0; processing && id < MAX_MARKERS && count < concurrent; id++) {
		if (!loaded[id] || !inView[id])
			continue;
		float *m = result + 1 + 17 * count;
		memset (m, 0, 16 * sizeof (float));
		m[0] = m[5] = m[10] = m[15] = 1.0f;
		m[14] = -1.0f;
		m[16] = (float)id;
		count++;
	}
	result[0] = (float)count;
	memcpy (lastResult, result, (1 + 17 * count) * sizeof (float));
}

void AR_RenderBackgroundFrame (int hires)
{
}

void AR_Process (void)
{
	processing = 1;
}

void AR_PauseProcessing (void)
{
	processing = 0;
}

void AR_StopProcessing (void)
{
	processing = 0;
}

int AR_GetMatrixArray (float *resultArray)
{
	int count = (int)lastResult[0];
	memcpy (resultArray, lastResult, (1 + 17 * count) * sizeof (float));
	return count;
}

void AR_GetMessage (char *dest)
{
	dest[0] = 0;
}

int AR_ToggleLockedScene (void)
{
	locked = !locked;
	return locked;
}

/* The camera's frame in grey: the stand-in's camera sees no light. */
void AR_CopyCameraImage (unsigned char *imageBuffer)
{
	memset (imageBuffer, 0, (size_t)frameWidth * frameHeight);
}

int AR_QualifyImageFile (const char *imageFile)
{
	int q = pictureQuality (imageFile);
	return q < 0 ? 0 : q;
}

void AR_InitQualifying (int frameW, int frameH)
{
	frameWidth = frameW;
	frameHeight = frameH;
	qualifying = 1;
}

void AR_SetQualifyArea (float left, float right, float top, float bottom)
{
	area = (right - left) * (bottom - top);
}

/* The player: the camera finds (1) or loses (0) the marker of that id. */
void ARStandIn_SetInView (int markerId, int found)
{
	if (markerId >= 0 && markerId < MAX_MARKERS)
		inView[markerId] = found;
}
