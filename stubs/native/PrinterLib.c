/*
 * Stand-in for the receipt printer's driver DLL (PrinterLib.dll), which is a device
 * and not on this machine. Mono loads it as libPrinterLib.so for DllImport("PrinterLib.dll").
 * What would go on paper is appended to the file named by the setting PRINTERLIB_PAPER
 * (default: paper.txt in the working folder).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { PRN_NORMAL = 0, PRN_NOTOPEN = 1, PRN_ALREADY_OPEN = 3, PRN_FILE_NOTEXIST = 6,
       PRN_PARAMETER_ERROR = 9, PRN_DECODE_ERROR = 19 };

static int opened = 0;
static int last_error = PRN_NORMAL;
static int paper_width = 576;
static int properties[7] = { 0, 3, 2, 0, 0, 0, 0 };
static char last_barcode[256] = "";

static int result(int code)
{
    if (code != PRN_NORMAL) last_error = code;
    return code;
}

static int paper(const char *format, const char *text, int a, int b, int c)
{
    const char *path = getenv("PRINTERLIB_PAPER");
    FILE *f = fopen(path && *path ? path : "paper.txt", "a");
    if (!f) return result(PRN_PARAMETER_ERROR);
    fprintf(f, format, text, a, b, c);
    fputc('\n', f);
    fclose(f);
    return PRN_NORMAL;
}

#define NEED_OPEN if (!opened) return result(PRN_NOTOPEN)

int PRNOpen(void) { if (opened) return result(PRN_ALREADY_OPEN); opened = 1; return PRN_NORMAL; }
int PRNClose(void) { NEED_OPEN; opened = 0; return PRN_NORMAL; }
int PRNInitializePrinter(void) { NEED_OPEN; return paper("%s", "[initialise]", 0, 0, 0); }
int PRNPrintScreen(void) { NEED_OPEN; return paper("%s", "[screen]", 0, 0, 0); }
int PRNPrintWindow(void *window) { NEED_OPEN; if (!window) return result(PRN_PARAMETER_ERROR); return paper("%s", "[window]", 0, 0, 0); }
int PRNCheckMarker(void) { NEED_OPEN; return paper("%s", "[cut]", 0, 0, 0); }
int PRNGetStatus(void) { NEED_OPEN; return PRN_NORMAL; }
int PRNGetLastError(void) { return last_error; }
int PRNResetDecoder(void) { NEED_OPEN; return PRN_NORMAL; }

int PRNTextOut(int length, const char *text)
{
    NEED_OPEN;
    if (!text || length < 0 || (size_t)length > strlen(text)) return result(PRN_PARAMETER_ERROR);
    char line[4096];
    snprintf(line, sizeof line, "%.*s", length, text);
    return paper("%s", line, 0, 0, 0);
}

int PRNImageOut(int width, int height, int feed, const unsigned char *data)
{
    NEED_OPEN;
    if (!data || width <= 0 || height <= 0 || feed < 0) return result(PRN_PARAMETER_ERROR);
    return paper("%s %dx%d feed %d", "[image]", width, height, feed);
}

int PRNBarcodeOut(int code, int height, int checkDigit, int font, int leftMargin, int direction,
                  int length, const char *data)
{
    NEED_OPEN;
    if (!data || length <= 0 || (size_t)length > strlen(data) || length >= (int)sizeof last_barcode || height <= 0)
        return result(PRN_PARAMETER_ERROR);
    snprintf(last_barcode, sizeof last_barcode, "%.*s", length, data);
    return paper("[barcode %s] type %d height %d", last_barcode, code, height, 0);
}

int PRNBMPOut(const char *filename)
{
    NEED_OPEN;
    if (!filename) return result(PRN_PARAMETER_ERROR);
    FILE *f = fopen(filename, "rb");
    if (!f) return result(PRN_FILE_NOTEXIST);
    fclose(f);
    return paper("[bmp %s]", filename, 0, 0, 0);
}

int PRNSetPaperWidth(int width) { NEED_OPEN; if (width <= 0) return result(PRN_PARAMETER_ERROR); paper_width = width; return PRN_NORMAL; }
int PRNGetPaperWidth(int *width) { NEED_OPEN; if (!width) return result(PRN_PARAMETER_ERROR); *width = paper_width; return PRN_NORMAL; }

int PRNSetPrinterProperty(int a, int b, int c, int d, int e, int f, int g)
{
    int v[7] = { a, b, c, d, e, f, g };
    NEED_OPEN;
    for (int i = 0; i < 7; i++) if (v[i] < 0) return result(PRN_PARAMETER_ERROR);
    memcpy(properties, v, sizeof v);
    return PRN_NORMAL;
}

int PRNGetPrinterProperty(int *a, int *b, int *c, int *d, int *e, int *f, int *g)
{
    int *v[7] = { a, b, c, d, e, f, g };
    NEED_OPEN;
    for (int i = 0; i < 7; i++) *v[i] = properties[i];
    return PRN_NORMAL;
}

int PRNDecodeBarcode(int *length, char *data)
{
    NEED_OPEN;
    if (!length || !data) return result(PRN_PARAMETER_ERROR);
    if (!last_barcode[0]) return result(PRN_DECODE_ERROR);
    strcpy(data, last_barcode);
    *length = (int)strlen(last_barcode);
    return PRN_NORMAL;
}
