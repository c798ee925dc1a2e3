/*
 * Stand-in for the Windows API DLLs that Interop declares (setupapi, kernel32, user32, wininet,
 * shell32, ole32) and for the USB toy. The build copies this library beside the client's, the
 * tray's and the tests' binaries under each name Mono looks up (libsetupapi.so, libUser32.so ...).
 *
 * The plugged-in USB drives are the subfolders of the folder named by VELSAVEX_TOY_DIR. A
 * subfolder's name is the drive's disk instance ID with '#' for '\', for example
 * USBSTOR#Disk&Ven_Calvirel&Prod_VelsaVex#TOY1&0; its hardware ID is that ID less the last part.
 * Each drive is a device tree volume -> disk -> USB device, and its one volume's root is the
 * subfolder. A window registered through RegisterDeviceNotification is sent WM_DEVICECHANGE when
 * a drive folder appears or goes, through Mono's X11 driver (_SWF_PostMessageAtom). A window that
 * holds the capture (SetCapture) is sent WM_MOUSEMOVE the same way while the pointer moves.
 */
#include <X11/Xlib.h>
#include <dirent.h>
#include <errno.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_INVALID_DATA 13
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_INVALID_USER_BUFFER 1784
#define CR_NO_SUCH_DEVNODE 0x0D
#define WM_MOUSEMOVE 0x0200
#define WM_DEVICECHANGE 0x0219
#define DBT_DEVICEARRIVAL 0x8000
#define DBT_DEVICEREMOVECOMPLETE 0x8004
#define E_NOTIMPL ((int32_t)0x80004001)
#define MAX_DRIVES 64
#define MAX_NAME 512

static const unsigned char VOLUME_GUID[16] = { 0x0d, 0x63, 0xf5, 0x53, 0xbf, 0xb6, 0xd0, 0x11,
                                               0x94, 0xf2, 0x00, 0xa0, 0xc9, 0x1e, 0xfb, 0x8b };
static const char VOLUME_PREFIX[] = "STORAGE\\Volume\\";
static const char USB_PREFIX[] = "USB\\VID_Stub\\";
static const char PATH_PREFIX[] = "\\\\?\\STORAGE#Volume#";
static const char PATH_SUFFIX[] = "#{53f5630d-b6bf-11d0-94f2-00a0c91efb8b}";
static const char VOLNAME_PREFIX[] = "\\\\?\\Volume{";

typedef struct { uint32_t cbSize; unsigned char guid[16]; uint32_t flags; uintptr_t reserved; } ITF_DATA;
typedef struct { uint32_t cbSize; unsigned char guid[16]; uint32_t devInst; uintptr_t reserved; } DEVINFO_DATA;

/* As setupapi does, a structure whose cbSize is not its size is refused. */
#define CHECK_SIZE(data) if ((data) && (data)->cbSize != sizeof *(data)) { errno = ERROR_INVALID_USER_BUFFER; return 0; }

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* ---- the toy folder ---- */

static int list_drives(char names[][MAX_NAME], int max)
{
    const char *root = getenv("VELSAVEX_TOY_DIR");
    int n = 0;
    DIR *dir = root ? opendir(root) : NULL;
    if (!dir) return 0;
    struct dirent *e;
    while ((e = readdir(dir)) && n < max) {
        char path[2048];
        struct stat st;
        if (e->d_name[0] == '.' || strlen(e->d_name) >= MAX_NAME) continue;
        snprintf(path, sizeof path, "%s/%s", root, e->d_name);
        if (stat(path, &st) == 0 && S_ISDIR(st.st_mode)) strcpy(names[n++], e->d_name);
    }
    closedir(dir);
    return n;
}

/* ---- device instances: every ID seen gets a number for good ---- */

static char *ids[4096];
static uint32_t id_count;

static uint32_t intern(const char *id)
{
    uint32_t i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < id_count && strcmp(ids[i], id) != 0; i++) {}
    if (i == id_count && id_count < 4096) ids[id_count++] = strdup(id);
    pthread_mutex_unlock(&lock);
    return i + 1;
}

static const char *id_of(uint32_t inst)
{
    return (inst >= 1 && inst <= id_count) ? ids[inst - 1] : NULL;
}

static int starts(const char *s, const char *prefix) { return strncmp(s, prefix, strlen(prefix)) == 0; }

/* The disk ID of a drive folder name: '#' becomes '\'. */
static void disk_id(const char *name, char *out)
{
    for (; *name; name++) *out++ = (*name == '#') ? '\\' : *name;
    *out = 0;
}

/* The drive folder name of a disk ID: '\' becomes '#'. */
static void drive_name(const char *disk, char *out)
{
    for (; *disk; disk++) *out++ = (*disk == '\\') ? '#' : *disk;
    *out = 0;
}

/* ---- setupapi ---- */

typedef struct { int count; char names[MAX_DRIVES][MAX_NAME]; int interfaces; } DEVSET;

void *SetupDiGetClassDevs(const unsigned char *guid, int enumerator, void *hwnd, uint32_t flags)
{
    DEVSET *set = calloc(1, sizeof(DEVSET));
    set->count = list_drives(set->names, MAX_DRIVES);
    set->interfaces = memcmp(guid, VOLUME_GUID, 16) == 0;
    return set;
}

uint32_t SetupDiDestroyDeviceInfoList(void *set)
{
    free(set);
    return 1;
}

int SetupDiEnumDeviceInterfaces(DEVSET *set, void *devInfo, const unsigned char *guid, uint32_t index, ITF_DATA *itf)
{
    CHECK_SIZE(itf);
    if (!set->interfaces || memcmp(guid, VOLUME_GUID, 16) != 0 || index >= (uint32_t)set->count) {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    memcpy(itf->guid, guid, 16);
    itf->flags = 1;
    itf->reserved = index;
    return 1;
}

int SetupDiGetDeviceInterfaceDetail(DEVSET *set, ITF_DATA *itf, char *detail, uint32_t size, uint32_t *required, DEVINFO_DATA *devInfo)
{
    CHECK_SIZE(itf);
    CHECK_SIZE(devInfo);
    const char *name = set->names[itf->reserved];
    char id[MAX_NAME + 32];
    uint32_t need = 4 + strlen(PATH_PREFIX) + strlen(name) + strlen(PATH_SUFFIX) + 1;
    *required = need;
    if (!detail || size < need) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    sprintf(detail + 4, "%s%s%s", PATH_PREFIX, name, PATH_SUFFIX);
    sprintf(id, "%s%s", VOLUME_PREFIX, name);
    memcpy(devInfo->guid, VOLUME_GUID, 16);
    devInfo->devInst = intern(id);
    return 1;
}

int SetupDiOpenDeviceInfo(DEVSET *set, const char *id, void *hwnd, int flags, DEVINFO_DATA *devInfo)
{
    CHECK_SIZE(devInfo);
    devInfo->devInst = intern(id);
    return 1;
}

/* Writes the property as UTF-8; a multi-string ends with an empty string. */
int SetupDiGetDeviceRegistryProperty(DEVSET *set, DEVINFO_DATA *devInfo, uint32_t property, uint32_t *type, char *buffer, uint32_t size, uint32_t *required)
{
    CHECK_SIZE(devInfo);
    const char *id = id_of(devInfo->devInst);
    char value[MAX_NAME + 32];
    uint32_t len;
    if (!id) { errno = ERROR_INVALID_DATA; return 0; }
    if (property == 1) { /* SPDRP_HARDWAREID: the ID less its last part */
        strcpy(value, id);
        *strrchr(value, '\\') = 0;
        len = strlen(value) + 2;
        value[len - 1] = 0;
        *type = 7;
    } else if (property == 0) { /* SPDRP_DEVICEDESC */
        strcpy(value, starts(id, VOLUME_PREFIX) ? "Volume" : starts(id, USB_PREFIX) ? "USB Mass Storage Device" : "Disk drive");
        len = strlen(value) + 1;
        *type = 1;
    } else {
        errno = ERROR_INVALID_DATA;
        return 0;
    }
    *required = len;
    if (!buffer || size < len) { errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
    memcpy(buffer, value, len);
    return 1;
}

int CM_Get_Device_ID(uint32_t inst, char *buffer, int length, int flags)
{
    const char *id = id_of(inst);
    if (!id) return CR_NO_SUCH_DEVNODE;
    strncpy(buffer, id, length - 1);
    buffer[length - 1] = 0;
    return 0;
}

/* volume -> disk -> USB device -> none */
int CM_Get_Parent(uint32_t *parent, uint32_t inst, int flags)
{
    const char *id = id_of(inst);
    char out[MAX_NAME + 64];
    if (!id || starts(id, USB_PREFIX)) return CR_NO_SUCH_DEVNODE;
    if (starts(id, VOLUME_PREFIX)) {
        disk_id(id + strlen(VOLUME_PREFIX), out);
    } else {
        char name[MAX_NAME + 32];
        drive_name(id, name);
        sprintf(out, "%s%s", USB_PREFIX, name);
    }
    *parent = intern(out);
    return 0;
}

/* ---- kernel32: interface path -> volume name -> the drive's folder ---- */

int GetVolumeNameForVolumeMountPoint(const char *mountPoint, char *volume, int capacity)
{
    size_t pre = strlen(PATH_PREFIX), suf = strlen(PATH_SUFFIX), len = strlen(mountPoint);
    if (len > 0 && mountPoint[len - 1] == '\\') len--;
    if (!starts(mountPoint, PATH_PREFIX) || len < pre + suf || (int)(len - pre - suf + 16) > capacity) {
        errno = ERROR_INVALID_DATA;
        return 0;
    }
    sprintf(volume, "%s%.*s}\\", VOLNAME_PREFIX, (int)(len - pre - suf), mountPoint + pre);
    return 1;
}

int GetVolumePathNamesForVolumeName(const char *volume, char *paths, uint32_t length, uint32_t *returned)
{
    const char *root = getenv("VELSAVEX_TOY_DIR");
    size_t pre = strlen(VOLNAME_PREFIX), len = strlen(volume);
    char path[2048];
    if (!root || !starts(volume, VOLNAME_PREFIX) || len < pre + 2) { errno = ERROR_INVALID_DATA; return 0; }
    snprintf(path, sizeof path, "%s/%.*s/", root, (int)(len - pre - 2), volume + pre);
    *returned = strlen(path) + 2;
    if (length < *returned) { errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
    memcpy(paths, path, strlen(path) + 1);
    paths[strlen(path) + 1] = 0;
    return 1;
}

/* ---- the stand-in's own X connections ---- */

static Display *display, *pointer_display;
static int (*previous_handler)(Display *, XErrorEvent *);

/* Errors on the stand-in's own connections (a window that is gone) are dropped. */
static int on_x_error(Display *d, XErrorEvent *e)
{
    if (d == display || d == pointer_display) return 0;
    return previous_handler ? previous_handler(d, e) : 0;
}

/* Opens a connection of the stand-in's own; called with the lock held. */
static Display *open_display(void)
{
    static int handler_set;
    Display *d = XOpenDisplay(NULL);
    if (d && !handler_set) { previous_handler = XSetErrorHandler(on_x_error); handler_set = 1; }
    return d;
}

/* Sends a window message through Mono's X11 driver. */
static void post(Display *d, unsigned long window, long message, long wparam, long lparam)
{
    XEvent ev;
    memset(&ev, 0, sizeof ev);
    ev.xclient.type = ClientMessage;
    ev.xclient.window = window;
    ev.xclient.message_type = XInternAtom(d, "_SWF_PostMessageAtom", False);
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = (long)window;
    ev.xclient.data.l[1] = message;
    ev.xclient.data.l[2] = wparam;
    ev.xclient.data.l[3] = lparam;
    XSendEvent(d, window, False, 0, &ev);
    XFlush(d);
}

/* ---- user32: capture ---- */

static void *capture;

/* While a window holds the capture, every change of the pointer's position relative to it (the
   pointer moving, or the window moving under it) is posted to it as WM_MOUSEMOVE. */
static void *follow_pointer(void *unused)
{
    unsigned long last_window = 0;
    int last[4] = { 0 };
    for (;;) {
        usleep(20000);
        unsigned long window = (unsigned long)capture;
        Window root, child;
        int pos[4];
        unsigned int mask;
        if (!window || !XQueryPointer(pointer_display, window, &root, &child, &pos[0], &pos[1], &pos[2], &pos[3], &mask))
            continue;
        if (window == last_window && memcmp(pos, last, sizeof pos) == 0) continue;
        last_window = window;
        memcpy(last, pos, sizeof pos);
        post(pointer_display, window, WM_MOUSEMOVE, 0, ((long)(pos[3] & 0xFFFF) << 16) | (pos[2] & 0xFFFF));
    }
    return NULL;
}

void *SetCapture(void *hwnd)
{
    pthread_mutex_lock(&lock);
    void *last = capture;
    capture = hwnd;
    if (!pointer_display && (pointer_display = open_display())) {
        pthread_t thread;
        pthread_create(&thread, NULL, follow_pointer, NULL);
    }
    pthread_mutex_unlock(&lock);
    return last;
}

void *GetCapture(void) { return capture; }
int ReleaseCapture(void) { capture = NULL; return 1; }

/* ---- user32: device notification ---- */

typedef struct { unsigned long window; unsigned char guid[16]; } LISTENER;
static LISTENER listeners[256];
static int listener_count;

/* lParam must point below 2 GiB: the X protocol carries 32 bits. */
static char *broadcast_slots;
static int next_slot;

static void notify(const char *name, long event)
{
    for (int i = 0; i < listener_count; i++) {
        char *msg = broadcast_slots + 512 * (next_slot++ % 64);
        memset(msg, 0, 512);
        *(int32_t *)msg = 12 + 16 + 128;
        *(int32_t *)(msg + 4) = 5; /* DBT_DEVTYP_DEVICEINTERFACE */
        memcpy(msg + 12, listeners[i].guid, 16);
        strncpy(msg + 28, name, 127);
        post(display, listeners[i].window, WM_DEVICECHANGE, event, (long)(intptr_t)msg);
    }
}

static int contains(char names[][MAX_NAME], int count, const char *name)
{
    for (int i = 0; i < count; i++) if (strcmp(names[i], name) == 0) return 1;
    return 0;
}

static char (*seen)[MAX_NAME];
static int seen_count;

static void *watch(void *unused)
{
    char (*now)[MAX_NAME] = malloc(MAX_DRIVES * MAX_NAME);
    for (;;) {
        usleep(200000);
        int count = list_drives(now, MAX_DRIVES);
        pthread_mutex_lock(&lock);
        for (int i = 0; i < count; i++)
            if (!contains(seen, seen_count, now[i])) notify(now[i], DBT_DEVICEARRIVAL);
        for (int i = 0; i < seen_count; i++)
            if (!contains(now, count, seen[i])) notify(seen[i], DBT_DEVICEREMOVECOMPLETE);
        memcpy(seen, now, (size_t)count * MAX_NAME);
        seen_count = count;
        pthread_mutex_unlock(&lock);
    }
    return NULL;
}

void *RegisterDeviceNotification(void *hwnd, const char *filter, int flags)
{
    pthread_mutex_lock(&lock);
    if (!display) {
        display = open_display();
        if (!display) { pthread_mutex_unlock(&lock); errno = ERROR_INVALID_DATA; return NULL; }
        broadcast_slots = mmap((void *)0x10000000, 512 * 64, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
        seen = malloc(MAX_DRIVES * MAX_NAME);
        seen_count = list_drives(seen, MAX_DRIVES);
        pthread_t thread;
        pthread_create(&thread, NULL, watch, NULL);
    }
    if (listener_count < 256) {
        listeners[listener_count].window = (unsigned long)hwnd;
        memcpy(listeners[listener_count].guid, filter + 12, 16);
        listener_count++;
    }
    pthread_mutex_unlock(&lock);
    return (void *)(intptr_t)listener_count;
}

/* ---- wininet ---- */

int InternetGetConnectedState(int *description, int reserved)
{
    struct ifaddrs *list, *a;
    int up = 0;
    if (getifaddrs(&list) == 0) {
        for (a = list; a; a = a->ifa_next)
            if ((a->ifa_flags & IFF_UP) && !(a->ifa_flags & IFF_LOOPBACK)) up = 1;
        freeifaddrs(list);
    }
    *description = up ? 0x02 : 0; /* INTERNET_CONNECTION_LAN */
    return up;
}

/* ---- ole32 / shell32: plain COM objects for the running object table ---- */

typedef struct { void **vtbl; } COMOBJ;
typedef int32_t (*UNKNOWN_CALL)(COMOBJ *);

static int32_t query_interface(COMOBJ *self, const void *iid, void **out) { *out = self; return 0; }
static uint32_t add_ref(COMOBJ *self) { return 1; }
static uint32_t release(COMOBJ *self) { return 1; }
static int32_t not_implemented(void) { return E_NOTIMPL; }

static COMOBJ *registered[64];
static uint32_t cookies;

static int32_t rot_register(COMOBJ *self, uint32_t flags, COMOBJ *object, COMOBJ *moniker, uint32_t *cookie)
{
    if (object && cookies < 64) {
        ((UNKNOWN_CALL)object->vtbl[1])(object); /* AddRef: the table keeps the object */
        registered[cookies] = object;
    }
    *cookie = ++cookies;
    return 0;
}

static void *rot_vtbl[] = { query_interface, add_ref, release, rot_register, not_implemented, not_implemented,
                            not_implemented, not_implemented, not_implemented, not_implemented };
static COMOBJ rot = { rot_vtbl };

static int32_t get_running_object_table(COMOBJ *self, COMOBJ **out) { *out = &rot; return 0; }

static void *bindctx_vtbl[] = { query_interface, add_ref, release, not_implemented, not_implemented, not_implemented,
                                not_implemented, not_implemented, get_running_object_table, not_implemented,
                                not_implemented, not_implemented, not_implemented };
static COMOBJ bindctx = { bindctx_vtbl };

static void *moniker_vtbl[] = { query_interface, add_ref, release, not_implemented, not_implemented, not_implemented,
                                not_implemented, not_implemented, not_implemented, not_implemented, not_implemented,
                                not_implemented, not_implemented, not_implemented, not_implemented, not_implemented,
                                not_implemented, not_implemented, not_implemented, not_implemented, not_implemented,
                                not_implemented, not_implemented };
static COMOBJ moniker = { moniker_vtbl };

int32_t CreateBindCtx(uint32_t reserved, COMOBJ **out) { *out = &bindctx; return 0; }
int32_t SHCreateQueryCancelAutoPlayMoniker(COMOBJ **out) { *out = &moniker; return 0; }
