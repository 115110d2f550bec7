/*
 * Stand-in for the Windows print spooler winspool.drv (README, "Stand-ins"), for the P/Invoke
 * declarations of TELRIVIA.MLV5.Win32APIs.WinSpool that CommunicationDriver (the DRV: port) calls.
 * Mapped in for Mono by the dllmap in 002_TELRIVIA/MLComponent.dll.config.
 * A printer "X" exists when the folder $MLCOMPONENT_SPOOL_DIR/X exists (default <temp>/mlspool/X,
 * <temp> being $TMPDIR, $TMP, $TEMP or /tmp, as Mono's Path.GetTempPath).
 * StartDocPrinterW creates <yyyyMMdd-HHmmss-fff>_<document name>.raw in that folder, WritePrinter
 * appends to it and EndDocPrinter closes it; pages are not marked in the file. Strings come as
 * UTF-16 (CharSet.Unicode); errors are handed back through errno, which Mono reports as the last
 * Win32 error.
 * Build: gcc -shared -fPIC -o libWinSpool.so winspool.c -lpthread
 */
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_LEVEL 124
#define ERROR_INVALID_PRINTER_NAME 1801
#define MAX_HANDLES 16

typedef int BOOL;

/* DOC_INFO_1 as WinSpool.DOC_INFO declares it */
typedef struct {
    const uint16_t *pDocName;
    const uint16_t *pOutputFile;
    const uint16_t *pDataType;
} DOC_INFO_1W;

/* An open printer: its handle (0: free slot), spool folder and the spool file of the document in
 * progress (-1: none). Handles are never given out twice, so a handle already closed is refused. */
static struct {
    intptr_t hHandle;
    char sFolder[4096];
    int nFile;
} g_aPrinters[MAX_HANDLES];
static intptr_t g_hLastHandle;
static pthread_mutex_t g_oLock = PTHREAD_MUTEX_INITIALIZER;

static int fail(int nError)
{
    errno = nError;
    return 0;
}

/* UTF-16 to UTF-8 */
static void to_utf8(const uint16_t *pText, char *sOut, size_t nSize)
{
    size_t n = 0;
    for (; pText && *pText && n + 5 < nSize; pText++) {
        uint32_t c = *pText;
        if (c >= 0xD800 && c < 0xDC00 && pText[1] >= 0xDC00 && pText[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (*++pText - 0xDC00);
        }
        if (c < 0x80) {
            sOut[n++] = (char)c;
        } else if (c < 0x800) {
            sOut[n++] = (char)(0xC0 | (c >> 6));
            sOut[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            sOut[n++] = (char)(0xE0 | (c >> 12));
            sOut[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            sOut[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            sOut[n++] = (char)(0xF0 | (c >> 18));
            sOut[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            sOut[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            sOut[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    sOut[n] = 0;
}

static int slot(intptr_t hPrinter)
{
    int n;
    for (n = 0; n < MAX_HANDLES; n++) {
        if (hPrinter != 0 && g_aPrinters[n].hHandle == hPrinter) {
            return n;
        }
    }
    return -1;
}

BOOL OpenPrinterW(const uint16_t *pPrinterName, intptr_t *phPrinter, void *pDefault)
{
    char sName[1024], sFolder[4096];
    const char *sRoot = getenv("MLCOMPONENT_SPOOL_DIR");
    const char *sTemp = getenv("TMPDIR") ? getenv("TMPDIR") : getenv("TMP") ? getenv("TMP") : getenv("TEMP");
    struct stat oStat;
    int n;

    *phPrinter = 0;
    to_utf8(pPrinterName, sName, sizeof(sName));
    if (sRoot && *sRoot) {
        snprintf(sFolder, sizeof(sFolder), "%s/%s", sRoot, sName);
    } else {
        snprintf(sFolder, sizeof(sFolder), "%s/mlspool/%s", (sTemp && *sTemp) ? sTemp : "/tmp", sName);
    }
    if (!*sName || strchr(sName, '/') || stat(sFolder, &oStat) != 0 || !S_ISDIR(oStat.st_mode)) {
        return fail(ERROR_INVALID_PRINTER_NAME);
    }

    pthread_mutex_lock(&g_oLock);
    for (n = 0; n < MAX_HANDLES && g_aPrinters[n].hHandle != 0; n++) {
    }
    if (n < MAX_HANDLES) {
        g_aPrinters[n].hHandle = *phPrinter = ++g_hLastHandle;
        g_aPrinters[n].nFile = -1;
        strcpy(g_aPrinters[n].sFolder, sFolder);
    }
    pthread_mutex_unlock(&g_oLock);
    return n < MAX_HANDLES ? 1 : fail(ENOMEM);
}

BOOL StartDocPrinterW(intptr_t hPrinter, int Level, const DOC_INFO_1W *pDocInfo)
{
    char sDocName[1024], sPath[8192], sStamp[32];
    struct timeval oNow;
    struct tm oTime;
    char *p;
    int n = slot(hPrinter);

    if (n < 0 || g_aPrinters[n].nFile >= 0) {
        return fail(ERROR_INVALID_HANDLE);
    }
    if (Level != 1 || !pDocInfo) {
        return fail(ERROR_INVALID_LEVEL);
    }
    to_utf8(pDocInfo->pDocName, sDocName, sizeof(sDocName));
    for (p = sDocName; *p; p++) {
        if (*p == '/') {
            *p = '_';
        }
    }
    gettimeofday(&oNow, NULL);
    localtime_r(&oNow.tv_sec, &oTime);
    strftime(sStamp, sizeof(sStamp), "%Y%m%d-%H%M%S", &oTime);
    snprintf(sPath, sizeof(sPath), "%s/%s-%03d_%s.raw", g_aPrinters[n].sFolder, sStamp,
             (int)(oNow.tv_usec / 1000), sDocName);
    g_aPrinters[n].nFile = open(sPath, O_WRONLY | O_CREAT | O_APPEND, 0644);
    return g_aPrinters[n].nFile >= 0;
}

BOOL StartPagePrinter(intptr_t hPrinter)
{
    int n = slot(hPrinter);
    return (n >= 0 && g_aPrinters[n].nFile >= 0) ? 1 : fail(ERROR_INVALID_HANDLE);
}

BOOL EndPagePrinter(intptr_t hPrinter)
{
    return StartPagePrinter(hPrinter);
}

BOOL WritePrinter(intptr_t hPrinter, const void *pBytes, int dwCount, int *dwWritten)
{
    int n = slot(hPrinter);
    ssize_t nDone;

    *dwWritten = 0;
    if (n < 0 || g_aPrinters[n].nFile < 0) {
        return fail(ERROR_INVALID_HANDLE);
    }
    nDone = write(g_aPrinters[n].nFile, pBytes, dwCount);
    if (nDone < 0) {
        return 0;
    }
    *dwWritten = (int)nDone;
    return 1;
}

BOOL EndDocPrinter(intptr_t hPrinter)
{
    int n = slot(hPrinter);

    if (n < 0 || g_aPrinters[n].nFile < 0) {
        return fail(ERROR_INVALID_HANDLE);
    }
    close(g_aPrinters[n].nFile);
    g_aPrinters[n].nFile = -1;
    return 1;
}

BOOL ClosePrinter(intptr_t hPrinter)
{
    int n = slot(hPrinter);

    if (n < 0) {
        return fail(ERROR_INVALID_HANDLE);
    }
    pthread_mutex_lock(&g_oLock);
    if (g_aPrinters[n].nFile >= 0) {
        close(g_aPrinters[n].nFile);
    }
    g_aPrinters[n].hHandle = 0;
    pthread_mutex_unlock(&g_oLock);
    return 1;
}
