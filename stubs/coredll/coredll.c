/*
 * STAND-IN for the Windows CE system library coredll.dll, built as libcoredll.so beside
 * galneTra.exe (Mono looks up [DllImport("coredll.dll")] as libcoredll.so).
 * Only the entry points src/ imports:
 *   GlobalMemoryStatus      reports this machine's memory (sysinfo)
 *   keybd_event             delivers the key to the focused X window (XTest, $DISPLAY)
 *   SetLocalTime, SetTimeZoneInformation, SetDaylightTime, SetSystemMemoryDivision,
 *   GetSystemMemoryDivision, GetDeviceUniqueID, AddFontResource, SendMessage, SetCursorPos
 *                           leave this machine as it is and answer success
 * Build: gcc -shared -fPIC -O2 -o libcoredll.so coredll.c -lX11 -lXtst
 */
#include <stdint.h>
#include <string.h>
#include <sys/sysinfo.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <X11/extensions/XTest.h>

typedef int32_t BOOL;   /* C# bool is marshalled as a 4-byte Win32 BOOL */

/* OSMemoryInformation.MEMORYSTATUS: int nLength, int nMemoryLoad, then six uint byte counts */
typedef struct {
    int32_t  nLength;
    int32_t  nMemoryLoad;
    uint32_t uTotalPhys, uAvailPhys, uTotalPageFile, uAvailPageFile, uTotalVirtual, uAvailVirtual;
} MEMORYSTATUS;

static uint32_t clamp32(unsigned long long v) { return v > 0xFFFFFFFFull ? 0xFFFFFFFFu : (uint32_t)v; }

void GlobalMemoryStatus(MEMORYSTATUS *ms)
{
    struct sysinfo si;
    unsigned long long unit, tot, avail;
    if (!ms) return;
    memset(ms, 0, sizeof *ms);
    ms->nLength = sizeof *ms;
    if (sysinfo(&si) != 0) return;
    unit = si.mem_unit ? si.mem_unit : 1;
    tot = (unsigned long long)si.totalram * unit;
    avail = (unsigned long long)(si.freeram + si.bufferram) * unit;
    ms->nMemoryLoad = tot ? (int32_t)(100 - avail * 100 / tot) : 0;
    ms->uTotalPhys = clamp32(tot);
    ms->uAvailPhys = clamp32(avail);
    ms->uTotalPageFile = clamp32((unsigned long long)si.totalswap * unit);
    ms->uAvailPageFile = clamp32((unsigned long long)si.freeswap * unit);
    ms->uTotalVirtual = 0x7FFFFFFFu;          /* a 32-bit CE process: 2 GB of address space */
    ms->uAvailVirtual = clamp32(avail < 0x7FFFFFFFull ? avail : 0x7FFFFFFFull);
}

/* ---- calls that leave this machine as it is ---- */
BOOL SetLocalTime(const void *st) { (void)st; return 1; }
BOOL SetTimeZoneInformation(const void *tzi) { (void)tzi; return 1; }
void SetDaylightTime(int32_t dst) { (void)dst; }
uint32_t SetSystemMemoryDivision(uint32_t storePages) { (void)storePages; return 0; /* SYSMEM_CHANGED */ }
BOOL GetSystemMemoryDivision(uint32_t *store, uint32_t *ram, uint32_t *pageSize)
{
    if (store) *store = 512;
    if (ram) *ram = 512;
    if (pageSize) *pageSize = 4096;
    return 1;
}
/* fills the output with a fixed id (the caller ignores the return code); returns S_OK */
int32_t GetDeviceUniqueID(const uint8_t *app, int32_t appLen, int32_t ver, uint8_t *out, uint32_t *outLen)
{
    uint32_t n = outLen ? *outLen : 0, i;
    (void)ver;
    for (i = 0; out && i < n; i++)
        out[i] = (uint8_t)(0x5A ^ i ^ (app && appLen > 0 ? app[i % (uint32_t)appLen] : 0));
    return 0;
}
int32_t AddFontResource(const void *path) { (void)path; return 1; /* number of fonts added */ }
int32_t SendMessage(void *hwnd, int32_t msg, void *wp, void *lp) { (void)hwnd; (void)msg; (void)wp; (void)lp; return 0; }
BOOL SetCursorPos(int32_t x, int32_t y) { (void)x; (void)y; return 1; }

/* ---- keybd_event: Windows virtual-key code -> X keysym, pressed (and released) via XTest ---- */
static KeySym vk_to_keysym(uint8_t vk)
{
    if (vk >= '0' && vk <= '9') return XK_0 + (vk - '0');
    if (vk >= 'A' && vk <= 'Z') return XK_a + (vk - 'A');
    if (vk >= 0x60 && vk <= 0x69) return XK_KP_0 + (vk - 0x60);
    if (vk >= 0x70 && vk <= 0x7B) return XK_F1 + (vk - 0x70);
    switch (vk) {
    case 0x08: return XK_BackSpace;
    case 0x09: return XK_Tab;
    case 0x0D: return XK_Return;
    case 0x10: return XK_Shift_L;
    case 0x11: return XK_Control_L;
    case 0x12: return XK_Alt_L;
    case 0x1B: return XK_Escape;
    case 0x20: return XK_space;
    case 0x21: return XK_Page_Up;
    case 0x22: return XK_Page_Down;
    case 0x23: return XK_End;
    case 0x24: return XK_Home;
    case 0x25: return XK_Left;
    case 0x26: return XK_Up;
    case 0x27: return XK_Right;
    case 0x28: return XK_Down;
    case 0x2D: return XK_Insert;
    case 0x2E: return XK_Delete;
    case 0x6B: return XK_KP_Add;
    case 0x6D: return XK_KP_Subtract;
    case 0xBB: return XK_plus;
    case 0xBD: return XK_minus;
    }
    return NoSymbol;
}

#define KEYEVENTF_KEYUP 0x0002

/*
 * The program (FormProg01) sends only key-down events, as Windows CE completes the press; so a
 * key-down here is a press and a release, and an explicit KEYEVENTF_KEYUP is a release only.
 */
void keybd_event(uint8_t vk, uint8_t scan, int32_t flags, int32_t extra)
{
    static Display *dpy;
    KeySym ks;
    KeyCode kc;
    (void)scan; (void)extra;
    if (!dpy && !(dpy = XOpenDisplay(NULL)))
        return;
    ks = vk_to_keysym(vk);
    if (ks == NoSymbol || !(kc = XKeysymToKeycode(dpy, ks)))
        return;
    if (!(flags & KEYEVENTF_KEYUP))
        XTestFakeKeyEvent(dpy, kc, True, CurrentTime);
    XTestFakeKeyEvent(dpy, kc, False, CurrentTime);
    XFlush(dpy);
}
