/*
 * Stand-in for Windows CE's connection manager (cellcore.dll), which brings up the handheld's
 * data connection and is not on this machine. Mono loads it as libcellcore.so.
 * Setting (environment): CELLCORE_FAILURES, how many connect attempts fail before one succeeds
 * (default 0; "always" makes every attempt fail).
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define S_OK 0
#define E_FAIL ((int32_t)0x80004005)
#define E_INVALIDARG ((int32_t)0x80070057)
#define CONNMGR_STATUS_CONNECTED 0x10
#define CONNMGR_STATUS_CONNECTIONFAILED 0x21

static int attempts = 0;
static intptr_t next_connection = 0x4400;

int32_t ConnMgrEstablishConnectionSync(const void *info, intptr_t *connection, uint32_t timeout, uint32_t *status)
{
    const char *failures = getenv("CELLCORE_FAILURES");
    if (!info || !connection) return E_INVALIDARG;
    attempts++;
    if (failures && (strcmp(failures, "always") == 0 || attempts <= atoi(failures))) {
        *connection = 0;
        if (status) *status = CONNMGR_STATUS_CONNECTIONFAILED;
        return E_FAIL;
    }
    *connection = ++next_connection;
    if (status) *status = CONNMGR_STATUS_CONNECTED;
    return S_OK;
}

int32_t ConnMgrReleaseConnection(intptr_t connection, int32_t cache)
{
    return connection ? S_OK : E_INVALIDARG;
}
