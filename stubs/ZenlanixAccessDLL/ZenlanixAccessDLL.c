/* Stand-in for the GC2 native access library (ZenlanixAccessDLL): it reports one USB launch monitor and
 * calls the registered event callback with the event buffers the host hands to FS_Test_RaiseEvent.
 * Only the functions SDKGC2 calls, plus that one host-side export. The device is not rebuilt. */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define FS_EXPORT __attribute__((visibility("default")))

#define FS_SUCCESS 0
#define FS_ERROR (-1)
#define FS_NOT_INITALIZED (-2)
#define FS_NO_LAUNCH_MON (-5)
#define FS_INVALID_ARGUMENTS (-6)

#define LM_STATUS_CONNECTED 0x00000001u

#define FS_MAX_SERIAL_NUM 30
#define FS_MAX_FIRMWARE_VER 20
#define FS_MAX_HW_VER 10

/* The launch monitor record, packed: 20 + 30 + 10 + 4 + 4 = 68 bytes (SDKGC2.FS_LMON_STATUS). */
#pragma pack(push, 1)
typedef struct
{
    char FirmwareVers[FS_MAX_FIRMWARE_VER];
    char SerialNum[FS_MAX_SERIAL_NUM];
    char HardwareVers[FS_MAX_HW_VER];
    uint32_t StatusFlags;
    int32_t LMIndex;
} FS_LMON_STATUS;
#pragma pack(pop)

_Static_assert(sizeof(FS_LMON_STATUS) == 68, "FS_LMON_STATUS must be 68 bytes");

/* The event callback: the event record (it starts with its 32-bit event id) and the registered context. */
typedef int (*FS_EventCallback)(const void *pEventInfo, void *pContext);

/* The one launch monitor: a USB GC2 at index 0 with an HMT attached. */
static const char MonitorFirmware[] = "4.0.0";
static const char MonitorSerial[] = "GC2-10001";
static const char MonitorHardware[] = "3";
static const int MonitorIndex = 0;
static const int HmtSerialNumber = 20001;

static pthread_mutex_t state_lock = PTHREAD_MUTEX_INITIALIZER;
static int initialized = 0;
static FS_EventCallback event_callback = NULL;
static void *event_context = NULL;

static void fill_monitor_status(FS_LMON_STATUS *status)
{
    memset(status, 0, sizeof(*status));
    strncpy(status->FirmwareVers, MonitorFirmware, FS_MAX_FIRMWARE_VER - 1);
    strncpy(status->SerialNum, MonitorSerial, FS_MAX_SERIAL_NUM - 1);
    strncpy(status->HardwareVers, MonitorHardware, FS_MAX_HW_VER - 1);
    status->StatusFlags = LM_STATUS_CONNECTED;
    status->LMIndex = MonitorIndex;
}

static int is_initialized(void)
{
    pthread_mutex_lock(&state_lock);
    int result = initialized;
    pthread_mutex_unlock(&state_lock);
    return result;
}

/* Starts the library. The configuration folder and the credentials (UTF-16) are not needed. */
FS_EXPORT int FS_Initialize(const uint16_t *configDirPath, uint32_t flags, const uint16_t *username, const uint16_t *password)
{
    (void)configDirPath;
    (void)flags;
    (void)username;
    (void)password;

    pthread_mutex_lock(&state_lock);
    initialized = 1;
    pthread_mutex_unlock(&state_lock);
    return FS_SUCCESS;
}

/* Stops the library and forgets the event callback. */
FS_EXPORT int FS_Shutdown(uint32_t reserved)
{
    (void)reserved;

    pthread_mutex_lock(&state_lock);
    initialized = 0;
    event_callback = NULL;
    event_context = NULL;
    pthread_mutex_unlock(&state_lock);
    return FS_SUCCESS;
}

/* Registers the callback and its context (a null callback unregisters). */
FS_EXPORT int FS_SetEventCallback(FS_EventCallback callback, void *pContext)
{
    pthread_mutex_lock(&state_lock);
    event_callback = callback;
    event_context = callback != NULL ? pContext : NULL;
    pthread_mutex_unlock(&state_lock);
    return FS_SUCCESS;
}

/* Writes the records of the attached launch monitors (one, if there is room) and their count. */
FS_EXPORT int FS_GetLaunchMonitors(void *pLaunchMonInfo, int maxLaunchMons, int *pNumLaunchMons)
{
    if (pNumLaunchMons == NULL)
    {
        return FS_INVALID_ARGUMENTS;
    }

    *pNumLaunchMons = 0;
    if (!is_initialized())
    {
        return FS_NOT_INITALIZED;
    }

    if (maxLaunchMons < 1)
    {
        return FS_SUCCESS;
    }

    if (pLaunchMonInfo == NULL)
    {
        return FS_INVALID_ARGUMENTS;
    }

    fill_monitor_status((FS_LMON_STATUS *)pLaunchMonInfo);
    *pNumLaunchMons = 1;
    return FS_SUCCESS;
}

/* Writes the record of the launch monitor at LMIndex into pLmStatus[0]. */
FS_EXPORT int FS_GetLaunchMonitorStatus(int LMIndex, FS_LMON_STATUS *pLmStatus)
{
    if (pLmStatus == NULL)
    {
        return FS_INVALID_ARGUMENTS;
    }

    if (!is_initialized())
    {
        return FS_NOT_INITALIZED;
    }

    if (LMIndex != MonitorIndex)
    {
        return FS_NO_LAUNCH_MON;
    }

    fill_monitor_status(pLmStatus);
    return FS_SUCCESS;
}

/* Writes the serial number of the HMT attached to the launch monitor at LMIndex (0 when there is none). */
FS_EXPORT int FS_GetHMTSerialNumber(int LMIndex, int *hmtSerialNumber)
{
    if (hmtSerialNumber == NULL)
    {
        return FS_INVALID_ARGUMENTS;
    }

    *hmtSerialNumber = 0;
    if (!is_initialized())
    {
        return FS_NOT_INITALIZED;
    }

    if (LMIndex != MonitorIndex)
    {
        return FS_NO_LAUNCH_MON;
    }

    *hmtSerialNumber = HmtSerialNumber;
    return FS_SUCCESS;
}

/* Host side (the device's part): hands a copy of the event record the host gives (size bytes, starting
 * with the 32-bit event id) to the registered callback with its registered context, on the caller's
 * thread, and returns what the callback returns. FS_NO_LAUNCH_MON when no callback is registered. */
FS_EXPORT int FS_Test_RaiseEvent(const void *buffer, int size)
{
    if (buffer == NULL || size < (int)sizeof(int32_t))
    {
        return FS_INVALID_ARGUMENTS;
    }

    pthread_mutex_lock(&state_lock);
    FS_EventCallback callback = event_callback;
    void *context = event_context;
    pthread_mutex_unlock(&state_lock);

    if (callback == NULL)
    {
        return FS_NO_LAUNCH_MON;
    }

    void *event = malloc((size_t)size);
    if (event == NULL)
    {
        return FS_ERROR;
    }

    memcpy(event, buffer, (size_t)size);
    int result = callback(event, context);
    free(event);
    return result;
}
