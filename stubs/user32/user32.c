/*
 * Stand-in for RegisterHotKey and UnregisterHotKey of Windows' user32.dll, built as libuser32.so
 * so that Mono resolves [DllImport("user32.dll")] to it. Not Windows code: on X11 a hotkey is a
 * key grab (XGrabKey) on the root window, through a display connection of its own; on a press it
 * posts WM_HOTKEY (wParam = id, lParam = modifiers | key << 16, as Windows packs them) to the
 * registered window as the ClientMessage "_SWF_PostMessageAtom" that Mono's Windows Forms turns
 * into a window message. A combination already taken, an unknown key or no display gives FALSE.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>

#define MOD_ALT 0x1
#define MOD_CONTROL 0x2
#define MOD_SHIFT 0x4
#define MOD_WIN 0x8
#define WM_HOTKEY 0x0312
#define MAX_KEYS 64

typedef struct { int used; unsigned long hwnd; int id; unsigned mods, vk; KeyCode code; unsigned xmods; } hotkey_t;

static pthread_mutex_t g_mx = PTHREAD_MUTEX_INITIALIZER;
static Display *g_dpy;
static hotkey_t g_keys[MAX_KEYS];
static int g_grabError;

/* the lock-key states a grab must ignore */
static const unsigned IGNORED[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };

static KeySym vk_to_keysym(unsigned vk)
{
    if (vk >= 'A' && vk <= 'Z') return XK_a + (vk - 'A');
    if (vk >= '0' && vk <= '9') return XK_0 + (vk - '0');
    if (vk >= 0x60 && vk <= 0x69) return XK_KP_0 + (vk - 0x60);
    if (vk >= 0x70 && vk <= 0x87) return XK_F1 + (vk - 0x70);
    if (vk == 0x20) return XK_space;
    return NoSymbol;
}

static unsigned x_mods(unsigned mods)
{
    return ((mods & MOD_ALT) ? Mod1Mask : 0) | ((mods & MOD_CONTROL) ? ControlMask : 0) |
           ((mods & MOD_SHIFT) ? ShiftMask : 0) | ((mods & MOD_WIN) ? Mod4Mask : 0);
}

static int on_error(Display *d, XErrorEvent *e)
{
    (void)d;
    if (e->error_code == BadAccess) g_grabError = 1;
    return 0;
}

static void *event_thread(void *arg)
{
    (void)arg;
    Atom post = XInternAtom(g_dpy, "_SWF_PostMessageAtom", False);
    for (;;) {
        XEvent ev;
        XNextEvent(g_dpy, &ev);
        if (ev.type != KeyPress) continue;
        unsigned state = ev.xkey.state & (ShiftMask | ControlMask | Mod1Mask | Mod4Mask);
        pthread_mutex_lock(&g_mx);
        for (int i = 0; i < MAX_KEYS; i++) {
            hotkey_t *k = &g_keys[i];
            if (!k->used || k->code != ev.xkey.keycode || k->xmods != state) continue;
            XEvent msg;
            memset(&msg, 0, sizeof(msg));
            msg.xclient.type = ClientMessage;
            msg.xclient.window = k->hwnd;
            msg.xclient.message_type = post;
            msg.xclient.format = 32;
            msg.xclient.data.l[0] = (long)k->hwnd;
            msg.xclient.data.l[1] = WM_HOTKEY;
            msg.xclient.data.l[2] = k->id;
            msg.xclient.data.l[3] = (long)(k->mods | (k->vk << 16));
            XSendEvent(g_dpy, k->hwnd, False, NoEventMask, &msg);
            XFlush(g_dpy);
        }
        pthread_mutex_unlock(&g_mx);
    }
    return NULL;
}

static int open_display(void)
{
    if (g_dpy) return 1;
    XInitThreads();
    g_dpy = XOpenDisplay(NULL);
    if (!g_dpy) return 0;
    pthread_t t;
    pthread_create(&t, NULL, event_thread, NULL);
    pthread_detach(t);
    return 1;
}

static void grab(hotkey_t *k, int on)
{
    Window root = DefaultRootWindow(g_dpy);
    for (int i = 0; i < 4; i++) {
        if (on) XGrabKey(g_dpy, k->code, k->xmods | IGNORED[i], root, True, GrabModeAsync, GrabModeAsync);
        else XUngrabKey(g_dpy, k->code, k->xmods | IGNORED[i], root);
    }
}

int RegisterHotKey(void *hwnd, int id, unsigned mods, unsigned vk)
{
    pthread_mutex_lock(&g_mx);
    int ok = open_display();
    KeySym sym = vk_to_keysym(vk);
    KeyCode code = (ok && sym != NoSymbol) ? XKeysymToKeycode(g_dpy, sym) : 0;
    hotkey_t *k = NULL;
    for (int i = 0; code && i < MAX_KEYS; i++) {
        hotkey_t *h = &g_keys[i];
        if (h->used && ((h->code == code && h->xmods == x_mods(mods)) || (h->hwnd == (unsigned long)hwnd && h->id == id))) {
            code = 0;
            k = NULL;
            break;
        }
        if (!h->used && !k) k = h;
    }
    ok = code && k;
    if (ok) {
        k->used = 1; k->hwnd = (unsigned long)hwnd; k->id = id; k->mods = mods; k->vk = vk;
        k->code = code; k->xmods = x_mods(mods);
        XLockDisplay(g_dpy);
        XSync(g_dpy, False);
        g_grabError = 0;
        int (*old)(Display *, XErrorEvent *) = XSetErrorHandler(on_error);
        grab(k, 1);
        XSync(g_dpy, False);
        XSetErrorHandler(old);
        XUnlockDisplay(g_dpy);
        if (g_grabError) {      /* another program holds the combination */
            grab(k, 0);
            XFlush(g_dpy);
            k->used = 0;
            ok = 0;
        }
    }
    pthread_mutex_unlock(&g_mx);
    return ok;
}

int UnregisterHotKey(void *hwnd, int id)
{
    int ok = 0;
    pthread_mutex_lock(&g_mx);
    for (int i = 0; g_dpy && i < MAX_KEYS; i++) {
        hotkey_t *k = &g_keys[i];
        if (k->used && k->hwnd == (unsigned long)hwnd && k->id == id) {
            grab(k, 0);
            XFlush(g_dpy);
            k->used = 0;
            ok = 1;
        }
    }
    pthread_mutex_unlock(&g_mx);
    return ok;
}
