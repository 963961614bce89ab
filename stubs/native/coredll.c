/*
 * Stand-in for Windows CE's kernel and device manager (coredll.dll) and the devices behind it,
 * none of which are on this machine. Mono loads it as libcoredll.so for DllImport("coredll")
 * and DllImport("coredll.dll"). Only the imports that the project's code calls are here.
 *
 * Settings (environment):
 *   COREDLL_RFID_DEVICES      RFID drivers present, by number, e.g. "1,2" (default none)
 *   COREDLL_RFID_COMPORT      COM port of an enabled RFID connection (default 4)
 *   COREDLL_RFID_ENABLE_ERROR code the reader answers to enable, e.g. 51 (default: enable works)
 *   COREDLL_OEMINFO           OEM info string (SPI_GETOEMINFO)
 *   COREDLL_PLATFORM          platform type string (SPI_GETPLATFORMTYPE)
 *   COREDLL_DEVICE_ID         the handheld's device id (IOCTL_HAL_GET_DEVICEID), default HANDHELD-0001
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define INVALID_HANDLE ((intptr_t)-1)
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_NO_MORE_FILES 18
#define RFID_HANDLE_BASE 0x5200
#define RFID_MAX 9
#define SEARCH_HANDLE_BASE 0x7700

enum { RFID_ERR_ALREADY_ENABLED = 5, RFID_ERR_ALREADY_DISABLED = 6, RFID_ERR_DRIVER_NOT_ENABLED = 7,
       RFID_ERR_UNKNOWN = 10 };

static int last_error = 0;
static int rfid_enabled[RFID_MAX + 1];
static int open_searches = 0;

int GetLastError(void) { return last_error; }

static const char *setting(const char *name, const char *fallback)
{
    const char *value = getenv(name);
    return value && *value ? value : fallback;
}

static int rfid_present(int number)
{
    char list[256];
    snprintf(list, sizeof list, "%s", setting("COREDLL_RFID_DEVICES", ""));
    for (char *item = strtok(list, ", "); item; item = strtok(NULL, ", "))
        if (atoi(item) == number) return 1;
    return 0;
}

/* Strings come as UTF-16 or as 8-bit text depending on the caller's CharSet; both are read. */
static void narrow(const void *text, char *out, size_t size)
{
    const unsigned char *p = text;
    size_t i = 0;
    int wide = p[0] && !p[1];
    for (; i + 1 < size; i++) {
        unsigned ch = wide ? (unsigned)(p[2 * i] | p[2 * i + 1] << 8) : p[i];
        if (!ch) break;
        out[i] = (char)ch;
    }
    out[i] = 0;
}

/* The number n of a device named "RFD<n>" (or "RFD<n>:"), else 0. */
static int rfid_number(const char *name)
{
    int number = 0;
    char rest[8] = "";
    if (sscanf(name, "RFD%d%7s", &number, rest) < 1 || number < 1 || number > RFID_MAX) return 0;
    if (rest[0] && strcmp(rest, ":") != 0) return 0;
    return number;
}

struct devmgr_device_information {
    uint32_t size;
    intptr_t device;
    intptr_t parent;
    /* names follow; this stand-in fills in only the device handle */
};

intptr_t FindFirstDevice(int searchType, const void *searchParam, struct devmgr_device_information *info)
{
    char name[64];
    narrow(searchParam, name, sizeof name);
    int number = rfid_number(name);
    if (searchType != 1 || !number || !rfid_present(number)) {
        last_error = ERROR_NO_MORE_FILES;
        return INVALID_HANDLE;
    }
    info->device = RFID_HANDLE_BASE + number;
    info->parent = 0;
    open_searches++;
    return SEARCH_HANDLE_BASE + number;
}

int FindClose(intptr_t search)
{
    if (search <= SEARCH_HANDLE_BASE || search > SEARCH_HANDLE_BASE + RFID_MAX || !open_searches) {
        last_error = ERROR_INVALID_HANDLE;
        return 0;
    }
    open_searches--;
    return 1;
}

/* For tests: how many search handles from FindFirstDevice are not yet closed. */
int CoredllOpenSearches(void) { return open_searches; }

intptr_t CreateFile(const void *fileName, uint32_t access, uint32_t share, void *security,
                    uint32_t creation, uint32_t flags, void *templateFile)
{
    char name[64];
    narrow(fileName, name, sizeof name);
    int number = rfid_number(name);
    if (!number || !strchr(name, ':') || !rfid_present(number)) {
        last_error = ERROR_FILE_NOT_FOUND;
        return INVALID_HANDLE;
    }
    return RFID_HANDLE_BASE + number;
}

static int rfid_handle(intptr_t handle)
{
    int number = (int)(handle - RFID_HANDLE_BASE);
    return number >= 1 && number <= RFID_MAX && rfid_present(number) ? number : 0;
}

int CloseHandle(intptr_t handle)
{
    if (!rfid_handle(handle)) { last_error = ERROR_INVALID_HANDLE; return 0; }
    return 1;
}

static int refuse(int32_t *out, int code)
{
    if (out) out[0] = code;
    return 0;
}

int DeviceIoControl(intptr_t handle, int32_t code, const int32_t *in, int32_t inSize,
                    int32_t *out, int32_t outSize, int32_t *returned, void *overlapped)
{
    int number = rfid_handle(handle);
    if (!number) { last_error = ERROR_INVALID_HANDLE; return 0; }
    if (returned) *returned = 0;
    switch ((uint32_t)code) {
    case 0x82002807u: /* enable */
        if (rfid_enabled[number]) return refuse(out, RFID_ERR_ALREADY_ENABLED);
        if (atoi(setting("COREDLL_RFID_ENABLE_ERROR", "0"))) return refuse(out, atoi(getenv("COREDLL_RFID_ENABLE_ERROR")));
        rfid_enabled[number] = 1;
        return 1;
    case 0x8200280Bu: /* disable */
        if (!rfid_enabled[number]) return refuse(out, RFID_ERR_ALREADY_DISABLED);
        rfid_enabled[number] = 0;
        return 1;
    case 0x8200280Fu: /* COM port number */
        if (!rfid_enabled[number]) return refuse(out, RFID_ERR_DRIVER_NOT_ENABLED);
        if (!out || outSize < 1) return 0;
        out[0] = atoi(setting("COREDLL_RFID_COMPORT", "4"));
        if (returned) *returned = sizeof(int32_t);
        return 1;
    }
    return refuse(out, RFID_ERR_UNKNOWN);
}

static int battery_idle_timeout = 180;

int SystemParametersInfo(uint32_t action, uint32_t param, char *value, uint32_t winIni)
{
    const char *text;
    if (action == 251) { battery_idle_timeout = (int)param; return 1; }           /* SPI_SETBATTERYIDLETIMEOUT */
    if (action == 252) { if (!value) return 0; memcpy(value, &battery_idle_timeout, sizeof(int)); return 1; }
    if (action == 0x0102) text = setting("COREDLL_OEMINFO", "Generic CE device");
    else if (action == 0x0101) text = setting("COREDLL_PLATFORM", "PocketPC");
    else return 0;
    if (!value || param == 0) return 0;
    snprintf(value, param, "%s", text);
    return 1;
}

int KernelIoControl(uint32_t code, void *in, uint32_t inSize, unsigned char *out, uint32_t outSize, uint32_t *returned)
{
    const char *id = setting("COREDLL_DEVICE_ID", "HANDHELD-0001");
    size_t length = strlen(id);
    if (code != 0x01010054u) { last_error = 50; return 0; }                  /* IOCTL_HAL_GET_DEVICEID */
    if (!out || outSize < length) { last_error = 122; return 0; }
    memcpy(out, id, length);
    if (returned) *returned = (uint32_t)length;
    return 1;
}

#define TASKBAR_WINDOW ((intptr_t)0x7B00)
static int taskbar_visible = 1;

intptr_t FindWindow(const void *className, const void *windowName)
{
    char name[64] = "";
    if (className) narrow(className, name, sizeof name);
    return strcmp(name, "HHTaskBar") == 0 ? TASKBAR_WINDOW : 0;
}

int ShowWindow(intptr_t window, int command)
{
    int was = taskbar_visible;
    if (window != TASKBAR_WINDOW) return 0;
    taskbar_visible = command != 0;
    return was;
}
