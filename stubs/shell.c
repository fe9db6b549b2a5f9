/*
 * Stand-in for the Windows shell's notification area, so that NotificationAreaIcon runs under
 * Mono on X11 where there is no Windows shell. It is not the shell: it provides the two calls
 * the component makes, Shell_NotifyIconA (shell32) and GetMessagePos (user32).
 * Each icon is a small plain X window at the bottom right of the screen, named "tray icon"; a
 * balloon is a window above its icon, named "tray balloon". Mouse and balloon notifications are
 * posted to the icon's hwnd as its callback message, the way Mono's Windows Forms receives posted
 * messages (an X ClientMessage of type "_SWF_PostMessageAtom").
 * Built as libshell32.so; libuser32.so is a link to the same file, so both share one state.
 */
#include <X11/Xlib.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/time.h>

enum { NIM_ADD, NIM_MODIFY, NIM_DELETE };
enum { NIF_MESSAGE = 0x01, NIF_ICON = 0x02, NIF_TIP = 0x04, NIF_INFO = 0x10 };
enum { NIIF_NOSOUND = 0x10 };
enum { WM_MOUSEMOVE = 0x0200, WM_LBUTTONDOWN = 0x0201, WM_RBUTTONDOWN = 0x0204, WM_MBUTTONDOWN = 0x0207 };
enum { NIN_BALLOONSHOW = 0x0402, NIN_BALLOONHIDE, NIN_BALLOONTIMEOUT, NIN_BALLOONUSERCLICK };
enum { MAX_ICONS = 16, ICON_SIZE = 24, BALLOON_WIDTH = 300, BALLOON_HEIGHT = 60, DOUBLE_CLICK_MS = 500 };

/* NOTIFYICONDATA as the component marshals it (ANSI strings, natural alignment). */
typedef struct {
	int32_t cbSize;
	intptr_t hwnd;
	int32_t uID;
	int32_t uFlags;
	intptr_t uCallbackMessage;
	intptr_t hIcon;
	char szTip[128];
	int32_t dwState;
	int32_t dwStateMask;
	char szInfo[256];
	int32_t uVersion;
	char szInfoTitle[64];
	int32_t dwInfoFlags;
} NOTIFYICONDATAA;

typedef struct {
	int used;
	intptr_t hwnd, message, hIcon;
	int uID;
	char tip[128], title[64], text[256];
	int infoFlags;
	Window window, balloon;
	long long balloonDeadline, lastPressTime;
	int lastPressButton;
} TrayIcon;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *display;
static Atom postAtom;
static XErrorHandler previousHandler;
static TrayIcon icons[MAX_ICONS];
static int lastX, lastY;

static long long nowMs(void)
{
	struct timeval tv;
	gettimeofday(&tv, NULL);
	return tv.tv_sec * 1000LL + tv.tv_usec / 1000;
}

static void post(TrayIcon *icon, long lParam)
{
	XEvent e;
	memset(&e, 0, sizeof e);
	e.xclient.type = ClientMessage;
	e.xclient.window = icon->hwnd;
	e.xclient.message_type = postAtom;
	e.xclient.format = 32;
	e.xclient.data.l[0] = icon->hwnd;
	e.xclient.data.l[1] = icon->message;
	e.xclient.data.l[2] = icon->uID;
	e.xclient.data.l[3] = lParam;
	XSendEvent(display, icon->hwnd, False, NoEventMask, &e);
	XFlush(display);
}

static Window createWindow(int x, int y, int width, int height, unsigned long background, const char *name, long events)
{
	XSetWindowAttributes attributes;
	Window w = XCreateSimpleWindow(display, DefaultRootWindow(display), x, y, width, height, 1,
		BlackPixel(display, DefaultScreen(display)), background);
	attributes.override_redirect = True;
	XChangeWindowAttributes(display, w, CWOverrideRedirect, &attributes);
	XStoreName(display, w, name);
	XSelectInput(display, w, events);
	XMapRaised(display, w);
	return w;
}

static void closeBalloon(TrayIcon *icon, long notification)
{
	XDestroyWindow(display, icon->balloon);
	icon->balloon = 0;
	post(icon, notification);
}

static void showBalloon(TrayIcon *icon, const NOTIFYICONDATAA *data)
{
	XWindowAttributes at;
	const char *timeout = getenv("BALLOON_TIMEOUT_MS");
	int x, y;

	if (icon->balloon)
		closeBalloon(icon, NIN_BALLOONHIDE);
	snprintf(icon->title, sizeof icon->title, "%.63s", data->szInfoTitle);
	snprintf(icon->text, sizeof icon->text, "%.255s", data->szInfo);
	icon->infoFlags = data->dwInfoFlags;
	XGetWindowAttributes(display, icon->window, &at);
	x = at.x + ICON_SIZE - BALLOON_WIDTH;
	y = at.y - BALLOON_HEIGHT - 4;
	icon->balloon = createWindow(x < 0 ? 0 : x, y, BALLOON_WIDTH, BALLOON_HEIGHT,
		WhitePixel(display, DefaultScreen(display)), "tray balloon", ButtonPressMask | ExposureMask);
	icon->balloonDeadline = nowMs() + (timeout ? atoll(timeout) : 10000);
	post(icon, NIN_BALLOONSHOW);
}

static TrayIcon *find(intptr_t hwnd, int uID)
{
	for (int i = 0; i < MAX_ICONS; i++)
		if (icons[i].used && icons[i].hwnd == hwnd && icons[i].uID == uID)
			return &icons[i];
	return NULL;
}

static TrayIcon *findWindow(Window w)
{
	for (int i = 0; i < MAX_ICONS; i++)
		if (icons[i].used && (icons[i].window == w || icons[i].balloon == w))
			return &icons[i];
	return NULL;
}

/* The Windows message of the first press of an X button: 1 left, 2 middle, 3 right. */
static long buttonDown(unsigned int button)
{
	return button == 1 ? WM_LBUTTONDOWN : button == 2 ? WM_MBUTTONDOWN : button == 3 ? WM_RBUTTONDOWN : 0;
}

static void handle(XEvent *e)
{
	TrayIcon *icon = findWindow(e->xany.window);
	long down;

	if (!icon)
		return;
	if (e->type == Expose && e->xexpose.window == icon->balloon) {
		GC gc = DefaultGC(display, DefaultScreen(display));
		XDrawString(display, icon->balloon, gc, 8, 20, icon->title, strlen(icon->title));
		XDrawString(display, icon->balloon, gc, 8, 42, icon->text, strlen(icon->text));
	} else if (e->type == ButtonPress && e->xbutton.window == icon->balloon) {
		closeBalloon(icon, NIN_BALLOONUSERCLICK);
	} else if (e->type == ButtonPress || e->type == ButtonRelease) {
		if (!(down = buttonDown(e->xbutton.button)))
			return;
		lastX = e->xbutton.x_root;
		lastY = e->xbutton.y_root;
		if (e->type == ButtonRelease) {
			post(icon, down + 1);
		} else if (icon->lastPressButton == (int)e->xbutton.button && nowMs() - icon->lastPressTime <= DOUBLE_CLICK_MS) {
			icon->lastPressTime = 0;
			post(icon, down + 2);
		} else {
			icon->lastPressButton = e->xbutton.button;
			icon->lastPressTime = nowMs();
			post(icon, down);
		}
	} else if (e->type == MotionNotify) {
		lastX = e->xmotion.x_root;
		lastY = e->xmotion.y_root;
		post(icon, WM_MOUSEMOVE);
	}
}

/* The stand-in's own thread: X events of its windows, and balloons that time out. */
static void *run(void *unused)
{
	struct pollfd fd = { ConnectionNumber(display), POLLIN, 0 };
	(void)unused;
	for (;;) {
		pthread_mutex_lock(&lock);
		while (XPending(display)) {
			XEvent e;
			XNextEvent(display, &e);
			handle(&e);
		}
		for (int i = 0; i < MAX_ICONS; i++)
			if (icons[i].used && icons[i].balloon && nowMs() >= icons[i].balloonDeadline)
				closeBalloon(&icons[i], NIN_BALLOONTIMEOUT);
		pthread_mutex_unlock(&lock);
		poll(&fd, 1, 20);
	}
	return NULL;
}

/* Errors on the stand-in's own connection (a post to a window that is gone) are dropped here;
 * the handler is one for the whole process, so the others go on to the one it replaced. */
static int onError(Display *d, XErrorEvent *e)
{
	return d == display ? 0 : previousHandler ? previousHandler(d, e) : 0;
}

static int start(void)
{
	pthread_t thread;
	if (!(display = XOpenDisplay(NULL)))
		return 0;
	previousHandler = XSetErrorHandler(onError);
	postAtom = XInternAtom(display, "_SWF_PostMessageAtom", False);
	pthread_create(&thread, NULL, run, NULL);
	pthread_detach(thread);
	return 1;
}

static int apply(int message, const NOTIFYICONDATAA *data)
{
	TrayIcon *icon = find(data->hwnd, data->uID);
	int slot;

	if (message == NIM_ADD) {
		if (icon)
			return 0;
		for (slot = 0; slot < MAX_ICONS && icons[slot].used; slot++)
			;
		if (slot == MAX_ICONS)
			return 0;
		icon = &icons[slot];
		memset(icon, 0, sizeof *icon);
		icon->used = 1;
		icon->hwnd = data->hwnd;
		icon->uID = data->uID;
		icon->window = createWindow(DisplayWidth(display, DefaultScreen(display)) - (slot + 1) * (ICON_SIZE + 4),
			DisplayHeight(display, DefaultScreen(display)) - ICON_SIZE - 4, ICON_SIZE, ICON_SIZE,
			0x3366cc, "tray icon", ButtonPressMask | ButtonReleaseMask | PointerMotionMask);
	} else if (message == NIM_DELETE && icon) {
		if (icon->balloon)
			closeBalloon(icon, NIN_BALLOONHIDE);
		XDestroyWindow(display, icon->window);
		XFlush(display);
		icon->used = 0;
		return 1;
	} else if (message != NIM_MODIFY || !icon) {
		return 0;
	}
	if (data->uFlags & NIF_MESSAGE)
		icon->message = data->uCallbackMessage;
	if (data->uFlags & NIF_ICON)
		icon->hIcon = data->hIcon;
	if (data->uFlags & NIF_TIP)
		snprintf(icon->tip, sizeof icon->tip, "%.127s", data->szTip);
	if (data->uFlags & NIF_INFO)
		showBalloon(icon, data);
	XFlush(display);
	return 1;
}

int Shell_NotifyIconA(int message, NOTIFYICONDATAA *data)
{
	static const char *names[] = { "NIM_ADD", "NIM_MODIFY", "NIM_DELETE" };
	TrayIcon *icon;
	int result;

	pthread_mutex_lock(&lock);
	result = (display || start()) && apply(message, data);
	printf("shell32: %s hwnd=0x%lx uID=%d", message >= 0 && message <= NIM_DELETE ? names[message] : "?",
		(long)data->hwnd, data->uID);
	if ((icon = find(data->hwnd, data->uID))) {
		printf(" tip=\"%s\"", icon->tip);
		if (icon->balloon)
			printf(" balloon=\"%s\" \"%s\" type=%d sound=%s", icon->title, icon->text,
				icon->infoFlags & 0x0f, icon->infoFlags & NIIF_NOSOUND ? "off" : "on");
	}
	printf(" -> %d\n", result);
	fflush(stdout);
	pthread_mutex_unlock(&lock);
	return result;
}

int GetMessagePos(void)
{
	int pos;
	pthread_mutex_lock(&lock);
	pos = (lastY << 16) | (lastX & 0xffff);
	pthread_mutex_unlock(&lock);
	return pos;
}
