/*
 * Stand-in for the user32.dll calls of both programs on Linux (Mono maps user32.dll here via App.config):
 * - SendMessage (MessageInfoClass) hands the message to Mono's Windows Forms, XplatUI.SendMessage;
 * - RegisterHotKey/UnregisterHotKey (HotKeySet) grab the key on the X root window, and a thread posts
 *   WM_HOTKEY to the window through XplatUI.PostMessage when it is pressed;
 * - ShowCursor (MainForm) keeps the Win32 display counter and hides/shows the pointer with Cursor.Hide/Show,
 *   and with XFixes where present, because Mono's X11 driver leaves Cursor.Hide empty.
 * The Mono embedding API is exported by the mono binary and looked up at run time.
 */
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <dlfcn.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define WM_HOTKEY 0x0312
#define MAX_HOTKEYS 64

static void *mono(const char *name)
{
    return dlsym(RTLD_DEFAULT, name);
}

/* Attaches the calling thread to Mono (a thread already known to Mono stays as it is). */
static void attach(void)
{
    void *(*root)(void) = mono("mono_get_root_domain");
    void *(*thread_attach)(void *) = mono("mono_thread_attach");
    if (root && thread_attach)
        thread_attach(root());
}

/* Calls a static method of a System.Windows.Forms class; returns the boxed result, or NULL. A P/Invoke caller is
 * in Mono's GC-safe state, where the runtime's own locks must not be taken: the call runs in a GC-unsafe region. */
static void *forms_call(const char *klass, const char *method, int argc, void **args)
{
    void *(*image_loaded)(const char *) = mono("mono_image_loaded");
    void *(*class_from_name)(void *, const char *, const char *) = mono("mono_class_from_name");
    void *(*method_from_name)(void *, const char *, int) = mono("mono_class_get_method_from_name");
    void *(*invoke)(void *, void *, void **, void **) = mono("mono_runtime_invoke");
    void *(*enter_unsafe)(void **) = mono("mono_threads_enter_gc_unsafe_region");
    void (*exit_unsafe)(void *, void **) = mono("mono_threads_exit_gc_unsafe_region");
    void *img, *k, *m, *exc = NULL, *r = NULL, *stackdata, *cookie;
    if (!image_loaded || !class_from_name || !method_from_name || !invoke || !enter_unsafe || !exit_unsafe)
        return NULL;
    cookie = enter_unsafe(&stackdata);
    img = image_loaded("System.Windows.Forms");
    k = img ? class_from_name(img, "System.Windows.Forms", klass) : NULL;
    m = k ? method_from_name(k, method, argc) : NULL;
    if (m)
        r = invoke(m, NULL, args, &exc);
    exit_unsafe(cookie, &stackdata);
    return exc ? NULL : r;
}

/* XplatUI.SendMessage/PostMessage(IntPtr hwnd, Msg msg, IntPtr wParam, IntPtr lParam) */
static void *forms_message(const char *method, intptr_t hwnd, int32_t msg, intptr_t wparam, intptr_t lparam)
{
    void *args[4] = { &hwnd, &msg, &wparam, &lparam };
    return forms_call("XplatUI", method, 4, args);
}

intptr_t SendMessage(intptr_t hwnd, int32_t msg, intptr_t wparam, intptr_t lparam)
{
    void *(*unbox)(void *) = mono("mono_object_unbox");
    void *r;
    attach();
    r = forms_message("SendMessage", hwnd, msg, wparam, lparam);
    return r && unbox ? *(intptr_t *)unbox(r) : 0;
}

/* Hot keys: one X connection of our own, used under xlock by the callers and the event thread. */
struct hotkey { int used; intptr_t hwnd; int id; unsigned mods, vk, mask; KeyCode code; };

static struct hotkey hotkeys[MAX_HOTKEYS];
static pthread_mutex_t xlock = PTHREAD_MUTEX_INITIALIZER;
static Display *dpy;
static int xerror;
static int (*prev_handler)(Display *, XErrorEvent *);

static int on_xerror(Display *d, XErrorEvent *e)
{
    if (d == dpy)
    {
        xerror = 1;
        return 0;
    }
    return prev_handler ? prev_handler(d, e) : 0;
}

/* Windows Keys value to X keysym. */
static KeySym vk_keysym(unsigned vk)
{
    static const struct { unsigned vk; KeySym sym; } map[] = {
        { 0x08, XK_BackSpace }, { 0x09, XK_Tab }, { 0x0D, XK_Return }, { 0x13, XK_Pause },
        { 0x14, XK_Caps_Lock }, { 0x1B, XK_Escape }, { 0x20, XK_space }, { 0x21, XK_Prior },
        { 0x22, XK_Next }, { 0x23, XK_End }, { 0x24, XK_Home }, { 0x25, XK_Left }, { 0x26, XK_Up },
        { 0x27, XK_Right }, { 0x28, XK_Down }, { 0x2C, XK_Print }, { 0x2D, XK_Insert }, { 0x2E, XK_Delete },
        { 0x6A, XK_KP_Multiply }, { 0x6B, XK_KP_Add }, { 0x6D, XK_KP_Subtract }, { 0x6E, XK_KP_Decimal },
        { 0x6F, XK_KP_Divide }, { 0x90, XK_Num_Lock }, { 0x91, XK_Scroll_Lock }, { 0xBA, XK_semicolon },
        { 0xBB, XK_equal }, { 0xBC, XK_comma }, { 0xBD, XK_minus }, { 0xBE, XK_period }, { 0xBF, XK_slash },
        { 0xC0, XK_grave }, { 0xDB, XK_bracketleft }, { 0xDC, XK_backslash }, { 0xDD, XK_bracketright },
        { 0xDE, XK_apostrophe },
    };
    size_t i;
    if (vk >= 0x30 && vk <= 0x39)
        return XK_0 + (vk - 0x30);
    if (vk >= 0x41 && vk <= 0x5A)
        return XK_a + (vk - 0x41);
    if (vk >= 0x60 && vk <= 0x69)
        return XK_KP_0 + (vk - 0x60);
    if (vk >= 0x70 && vk <= 0x87)
        return XK_F1 + (vk - 0x70);
    for (i = 0; i < sizeof(map) / sizeof(map[0]); i++)
        if (map[i].vk == vk)
            return map[i].sym;
    return NoSymbol;
}

/* Grabs or releases the key with its modifiers, also with CapsLock and NumLock on. */
static void grab(struct hotkey *k, int on)
{
    static const unsigned locks[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };
    Window root = DefaultRootWindow(dpy);
    int i;
    for (i = 0; i < 4; i++)
    {
        if (on)
            XGrabKey(dpy, k->code, k->mask | locks[i], root, False, GrabModeAsync, GrabModeAsync);
        else
            XUngrabKey(dpy, k->code, k->mask | locks[i], root);
    }
}

/* Posts WM_HOTKEY (wParam = id, lParam = modifiers | vk << 16) to the window of a pressed hot key. It runs on
 * a short thread attached to Mono, so that the X thread stays unknown to the runtime and never holds it up. */
static void *post_thread(void *arg)
{
    struct hotkey *k = arg;
    attach();
    forms_message("PostMessage", k->hwnd, WM_HOTKEY, k->id, (intptr_t)(k->mods | k->vk << 16));
    free(k);
    return NULL;
}

/* Reads the X events of our connection and hands each pressed hot key to a post_thread. */
static void *hotkey_thread(void *arg)
{
    for (;;)
    {
        struct pollfd p = { ConnectionNumber(dpy), POLLIN, 0 };
        struct hotkey *hit;
        pthread_t t;
        int i;
        poll(&p, 1, 100);
        pthread_mutex_lock(&xlock);
        while (XPending(dpy))
        {
            XEvent ev;
            XNextEvent(dpy, &ev);
            if (ev.type != KeyPress)
                continue;
            for (i = 0; i < MAX_HOTKEYS; i++)
            {
                if (hotkeys[i].used && hotkeys[i].code == ev.xkey.keycode &&
                    hotkeys[i].mask == (ev.xkey.state & (ShiftMask | ControlMask | Mod1Mask | Mod4Mask)) &&
                    (hit = malloc(sizeof(*hit))) != NULL)
                {
                    *hit = hotkeys[i];
                    if (pthread_create(&t, NULL, post_thread, hit) == 0)
                        pthread_detach(t);
                    else
                        free(hit);
                }
            }
        }
        pthread_mutex_unlock(&xlock);
    }
    return NULL;
}

/* Opens the X connection and starts the event thread on first use; call under xlock. */
static int open_display(void)
{
    pthread_t t;
    if (dpy)
        return 1;
    XInitThreads();
    dpy = XOpenDisplay(NULL);
    if (!dpy)
        return 0;
    prev_handler = XSetErrorHandler(on_xerror);
    pthread_create(&t, NULL, hotkey_thread, NULL);
    pthread_detach(t);
    return 1;
}

int RegisterHotKey(intptr_t hwnd, int id, unsigned mods, unsigned vk)
{
    KeySym sym = vk_keysym(vk & 0xFFFF);
    struct hotkey *k = NULL;
    unsigned mask = (mods & 1 ? Mod1Mask : 0) | (mods & 2 ? ControlMask : 0) | (mods & 4 ? ShiftMask : 0) |
                    (mods & 8 ? Mod4Mask : 0);
    KeyCode code;
    int i, ok = 0;
    if (sym == NoSymbol)
        return 0;
    pthread_mutex_lock(&xlock);
    code = open_display() ? XKeysymToKeycode(dpy, sym) : 0;
    for (i = 0; i < MAX_HOTKEYS && code; i++)
    {
        if (hotkeys[i].used && hotkeys[i].code == code && hotkeys[i].mask == mask)
            code = 0; /* the same keystroke is registered already */
        else if (!hotkeys[i].used && !k)
            k = &hotkeys[i];
    }
    if (code && k)
    {
        k->hwnd = hwnd;
        k->id = id;
        k->mods = mods & 0xF;
        k->vk = vk & 0xFFFF;
        k->code = code;
        k->mask = mask;
        xerror = 0;
        grab(k, 1);
        XSync(dpy, False);
        /* Another X client holding the key gives BadAccess. */
        if (xerror)
            grab(k, 0);
        k->used = ok = !xerror;
        XFlush(dpy);
    }
    pthread_mutex_unlock(&xlock);
    return ok;
}

int UnregisterHotKey(intptr_t hwnd, int id)
{
    int i, ok = 0;
    pthread_mutex_lock(&xlock);
    for (i = 0; i < MAX_HOTKEYS; i++)
    {
        if (hotkeys[i].used && hotkeys[i].hwnd == hwnd && hotkeys[i].id == id)
        {
            grab(&hotkeys[i], 0);
            hotkeys[i].used = 0;
            ok = 1;
        }
    }
    if (ok)
        XFlush(dpy);
    pthread_mutex_unlock(&xlock);
    return ok;
}

/* Win32 display counter: the pointer shows while it is 0 or more. */
static int cursor_count;

int ShowCursor(int show)
{
    void *xfixes;
    void (*xfixes_cursor)(Display *, Window);
    int count;
    pthread_mutex_lock(&xlock);
    count = cursor_count += show ? 1 : -1;
    pthread_mutex_unlock(&xlock);
    if (count != (show ? 0 : -1))
        return count;
    attach();
    forms_call("Cursor", show ? "Show" : "Hide", 0, NULL);
    xfixes = dlopen("libXfixes.so.3", RTLD_LAZY);
    xfixes_cursor = xfixes ? dlsym(xfixes, show ? "XFixesShowCursor" : "XFixesHideCursor") : NULL;
    pthread_mutex_lock(&xlock);
    if (xfixes_cursor && open_display())
    {
        xfixes_cursor(dpy, DefaultRootWindow(dpy));
        XFlush(dpy);
    }
    pthread_mutex_unlock(&xlock);
    return count;
}
