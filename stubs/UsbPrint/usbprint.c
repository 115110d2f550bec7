/*
 * Stand-in for the USB printing calls of CommunicationUsb (the USB: port) to setupapi and kernel32
 * (README, "Stand-ins"). Mapped in for Mono by the dllmap in 002_TELRIVIA/MLComponent.dll.config:
 * all of setupapi, and of kernel32 only the five functions that CommunicationUsb declares.
 * One USB printing interface is present while $MLCOMPONENT_USB_TTY names the tty through which the
 * device reaches the printer (e.g. a socat pty served by the printer stand-in). Its path is
 *   \\?\usb#vid_0828&pid_<$MLCOMPONENT_USB_PID>#<$MLCOMPONENT_USB_SERIAL>#{28d78fad-5a12-11d1-ae5b-0000f803a8c2}
 * CreateFile of <path>\PIPE01 (out) and <path>\PIPE00 (in) opens the tty; WriteFile and ReadFile
 * complete at once (never ERROR_IO_PENDING: the OVERLAPPED event is a managed one that this side
 * cannot signal). A read waits for the first byte up to READ_ANSWER_MS when something was written
 * since the last read (the printer's answer), otherwise up to READ_WAIT_MS, and takes what follows
 * without a pause; it gives 0 bytes when nothing comes. Errors are handed back through errno, which Mono
 * reports as the last Win32 error. The pipe handles are not file descriptors, so Mono's closing of
 * them touches nothing; the tty stays open until the next CreateFile of PIPE01.
 * Build: gcc -shared -fPIC -o libUsbPrint.so usbprint.c
 */
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_DEVICE_NOT_CONNECTED 1167
#define INVALID_HANDLE_VALUE ((intptr_t)-1)
#define HANDLE_PIPE00 ((intptr_t)0x7FFF0000)
#define HANDLE_PIPE01 ((intptr_t)0x7FFF0001)
#define READ_WAIT_MS 100
#define READ_ANSWER_MS 2000
#define READ_PAUSE_MS 20

typedef int BOOL;

/* The structures as CommunicationUsb declares them */
typedef struct {
    uint32_t Data1;
    uint16_t Data2, Data3;
    uint8_t Data4[8];
} GUID;

typedef struct {
    uint32_t cbSize;
    GUID InterfaceClassGuid;
    uint32_t Flags;
    uintptr_t Reserved;
} SP_DEVICE_INTERFACE_DATA;

typedef struct {
    intptr_t Internal, InternalHigh;
    uint32_t Offset, OffsetHigh;
    void *hEvent;
} OVERLAPPED;

/* GUID_DEVINTERFACE_USBPRINT */
static const GUID g_oUsbPrint = { 0x28d78fad, 0x5a12, 0x11d1, { 0xae, 0x5b, 0x00, 0x00, 0xf8, 0x03, 0xa8, 0xc2 } };
static int g_nTty = -1;
static int g_bAnswerDue;

static int fail(int nError)
{
    errno = nError;
    return 0;
}

/* The device path, or 0 when no device is present */
static int device_path(char *sPath, size_t nSize)
{
    const char *sPid = getenv("MLCOMPONENT_USB_PID");
    const char *sSerial = getenv("MLCOMPONENT_USB_SERIAL");

    if (!getenv("MLCOMPONENT_USB_TTY")) {
        return 0;
    }
    snprintf(sPath, nSize, "\\\\?\\usb#vid_0828&pid_%s#%s#{28d78fad-5a12-11d1-ae5b-0000f803a8c2}",
             sPid ? sPid : "", sSerial ? sSerial : "");
    return 1;
}

/* Whether input comes within nMs; the runtime's signals do not cut the wait short */
static int wait_input(int nMs)
{
    struct pollfd oPoll = { g_nTty, POLLIN, 0 };
    struct timespec oNow, oEnd;
    int nResult;

    clock_gettime(CLOCK_MONOTONIC, &oEnd);
    oEnd.tv_sec += nMs / 1000;
    oEnd.tv_nsec += (nMs % 1000) * 1000000L;
    while ((nResult = poll(&oPoll, 1, nMs)) < 0 && errno == EINTR) {
        clock_gettime(CLOCK_MONOTONIC, &oNow);
        nMs = (int)((oEnd.tv_sec - oNow.tv_sec) * 1000 + (oEnd.tv_nsec - oNow.tv_nsec) / 1000000L);
        nMs = nMs < 0 ? 0 : nMs;
    }
    return nResult > 0;
}

/* setupapi */

intptr_t SetupDiGetClassDevsA(const GUID *ClassGuid, const char *Enumerator, void *hwndParent, uint32_t Flags)
{
    return 1; /* the one device information set */
}

BOOL SetupDiDestroyDeviceInfoList(intptr_t DeviceInfoSet)
{
    return 1;
}

BOOL SetupDiEnumDeviceInterfaces(intptr_t DeviceInfoSet, void *DeviceInfoData, const GUID *InterfaceClassGuid,
                                 uint32_t MemberIndex, SP_DEVICE_INTERFACE_DATA *DeviceInterfaceData)
{
    char sPath[1024];

    if (MemberIndex != 0 || memcmp(InterfaceClassGuid, &g_oUsbPrint, sizeof(GUID)) != 0 ||
        !device_path(sPath, sizeof(sPath))) {
        return fail(ERROR_NO_MORE_ITEMS);
    }
    DeviceInterfaceData->InterfaceClassGuid = g_oUsbPrint;
    DeviceInterfaceData->Flags = 1; /* SPINT_ACTIVE */
    return 1;
}

/* SP_DEVICE_INTERFACE_DETAIL_DATA_W: cbSize, then the path in UTF-16 */
BOOL SetupDiGetDeviceInterfaceDetailW(intptr_t DeviceInfoSet, SP_DEVICE_INTERFACE_DATA *DeviceInterfaceData,
                                      uint8_t *DeviceInterfaceDetailData, uint32_t DeviceInterfaceDetailDataSize,
                                      uint32_t *RequiredSize, void *DeviceInfoData)
{
    char sPath[1024];
    uint32_t nLength, nNeed, n;

    if (!device_path(sPath, sizeof(sPath))) {
        return fail(ERROR_NO_MORE_ITEMS);
    }
    nLength = (uint32_t)strlen(sPath);
    nNeed = 4 + (nLength + 1) * 2;
    if (RequiredSize) {
        *RequiredSize = nNeed;
    }
    if (!DeviceInterfaceDetailData || DeviceInterfaceDetailDataSize < nNeed) {
        return fail(ERROR_INSUFFICIENT_BUFFER);
    }
    for (n = 0; n <= nLength; n++) {
        uint16_t c = (uint8_t)sPath[n];
        memcpy(DeviceInterfaceDetailData + 4 + n * 2, &c, 2);
    }
    return 1;
}

/* kernel32 */

intptr_t CreateFileA(const char *lpFileName, uint32_t dwDesiredAccess, uint32_t dwShareMode, void *lpSecurityAttributes,
                     uint32_t dwCreationDisposition, uint32_t dwFlagsAndAttributes, intptr_t hTemplateFile)
{
    char sPath[1024];
    size_t nLength;
    const char *sPipe;

    if (!device_path(sPath, sizeof(sPath)) || strncmp(lpFileName, sPath, nLength = strlen(sPath)) != 0 ||
        (lpFileName[nLength] != '\\' && lpFileName[nLength] != '/')) {
        return (fail(ERROR_FILE_NOT_FOUND), INVALID_HANDLE_VALUE);
    }
    sPipe = lpFileName + nLength + 1;
    if (strcmp(sPipe, "PIPE01") != 0 && strcmp(sPipe, "PIPE00") != 0) {
        return (fail(ERROR_FILE_NOT_FOUND), INVALID_HANDLE_VALUE);
    }
    if (g_nTty >= 0 && strcmp(sPipe, "PIPE01") == 0) {
        close(g_nTty);
        g_nTty = -1;
        g_bAnswerDue = 0;
    }
    if (g_nTty < 0 && (g_nTty = open(getenv("MLCOMPONENT_USB_TTY"), O_RDWR | O_NOCTTY)) < 0) {
        return (fail(ERROR_FILE_NOT_FOUND), INVALID_HANDLE_VALUE);
    }
    return strcmp(sPipe, "PIPE01") == 0 ? HANDLE_PIPE01 : HANDLE_PIPE00;
}

BOOL WriteFile(intptr_t hFile, const uint8_t *lpBuffer, uint32_t nNumberOfBytesToWrite,
               uint32_t *lpNumberOfBytesWritten, OVERLAPPED *lpOverlapped)
{
    uint32_t nDone = 0;
    ssize_t n;

    if (hFile != HANDLE_PIPE01 || g_nTty < 0) {
        return fail(ERROR_INVALID_HANDLE);
    }
    while (nDone < nNumberOfBytesToWrite) {
        while ((n = write(g_nTty, lpBuffer + nDone, nNumberOfBytesToWrite - nDone)) < 0 && errno == EINTR) {
        }
        if (n <= 0) {
            return fail(ERROR_DEVICE_NOT_CONNECTED);
        }
        nDone += (uint32_t)n;
    }
    g_bAnswerDue = 1;
    if (lpNumberOfBytesWritten) {
        *lpNumberOfBytesWritten = nDone;
    }
    if (lpOverlapped) {
        lpOverlapped->Internal = 0;
        lpOverlapped->InternalHigh = nDone;
    }
    return 1;
}

BOOL ReadFile(intptr_t hFile, uint8_t *lpBuffer, uint32_t nNumberOfBytesToRead,
              uint32_t *lpNumberOfBytesRead, OVERLAPPED *lpOverlapped)
{
    uint32_t nDone = 0;
    int nWait = g_bAnswerDue ? READ_ANSWER_MS : READ_WAIT_MS;
    ssize_t n;

    if (hFile != HANDLE_PIPE00 || g_nTty < 0) {
        return fail(ERROR_INVALID_HANDLE);
    }
    g_bAnswerDue = 0;
    while (nDone < nNumberOfBytesToRead && wait_input(nWait)) {
        while ((n = read(g_nTty, lpBuffer + nDone, nNumberOfBytesToRead - nDone)) < 0 && errno == EINTR) {
        }
        if (n <= 0) {
            return fail(ERROR_DEVICE_NOT_CONNECTED);
        }
        nDone += (uint32_t)n;
        nWait = READ_PAUSE_MS;
    }
    if (lpNumberOfBytesRead) {
        *lpNumberOfBytesRead = nDone;
    }
    if (lpOverlapped) {
        lpOverlapped->Internal = 0;
        lpOverlapped->InternalHigh = nDone;
    }
    return 1;
}

/* Only for a pending operation, which this stand-in never leaves */
BOOL GetOverlappedResult(intptr_t hFile, OVERLAPPED *lpOverlapped, uint32_t *lpNumberOfBytesTransferred, BOOL bWait)
{
    *lpNumberOfBytesTransferred = (uint32_t)lpOverlapped->InternalHigh;
    return 1;
}

BOOL CancelIo(intptr_t hFile)
{
    return 1;
}
