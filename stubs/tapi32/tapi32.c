/*
 * Stand-in for Windows' telephony service (tapi32.dll, TAPI 2.2), built as libtapi32.so so that
 * Mono resolves [DllImport("tapi32.dll")] to it. Not Windows code: it implements only the
 * functions Welralin.ATapiLib imports, over a simulated switch kept in this process:
 *   - line devices with one address each (voice, interactive voice), opened by applications that
 *     get their messages through lineGetMessage (event mode) or a callback called from a thread
 *     of this library (hidden-window mode);
 *   - calls with TAPI's states, features and call info; asynchronous functions return a request
 *     ID and post LINE_REPLY;
 *   - dialing locations, calling cards and countries with TAPI's dialing rules.
 * The far end is played through a text control port on 127.0.0.1, opened when the environment
 * variable TAPI32_STUB_PORT holds a port number; one command a line, one answer line (OK or ERR):
 *   ring <device> <number> [name]   answer <device>   busy <device>   hangup <device>
 *   addline                         removeline <device>
 * Strings are UTF-16 (uint16_t); structures have TAPI's field order (tapi_structs.h).
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <pthread.h>
#include <time.h>
#include <errno.h>
#include <unistd.h>
#include <sys/socket.h>
#include <netinet/in.h>
#include <arpa/inet.h>
#include "tapi_structs.h"
#include "../utf16.h"

typedef int32_t LONG;
typedef uint16_t WCHAR;
typedef uintptr_t HANDLE_T;
typedef void (*LINECALLBACK)(DWORD, DWORD, uintptr_t, uintptr_t, uintptr_t, uintptr_t);

typedef struct { DWORD hDevice, dwMessageID; uintptr_t dwCallbackInstance, dwParam1, dwParam2, dwParam3; } LINEMESSAGE;
typedef struct { DWORD dwTotalSize, dwNeededSize, dwUsedSize, dwOptions; uintptr_t hEvent; DWORD dwCompletionKey; } LINEINITIALIZEEXPARAMS;

/* messages */
enum { LINE_ADDRESSSTATE = 0, LINE_CALLINFO = 1, LINE_CALLSTATE = 2, LINE_CLOSE = 3, LINE_GENERATE = 7,
       LINE_LINEDEVSTATE = 8, LINE_REPLY = 12, LINE_CREATE = 19, LINE_APPNEWCALL = 23, LINE_REMOVE = 25 };
/* call states */
#define CS_IDLE 0x1
#define CS_OFFERING 0x2
#define CS_DIALTONE 0x8
#define CS_DIALING 0x10
#define CS_RINGBACK 0x20
#define CS_BUSY 0x40
#define CS_CONNECTED 0x100
#define CS_PROCEEDING 0x200
#define CS_ONHOLD 0x400
#define CS_CONFERENCED 0x800
#define CS_ONHOLDPENDCONF 0x1000
#define CS_ONHOLDPENDTRANSFER 0x2000
#define CS_DISCONNECTED 0x4000
#define CS_ALL 0xFF7F
#define CS_ACTIVE (CS_ALL & ~(CS_IDLE | CS_ONHOLD | CS_ONHOLDPENDCONF | CS_ONHOLDPENDTRANSFER))
/* call info states */
#define CI_APPSPECIFIC 0x20
#define CI_MEDIAMODE 0x10
#define CI_ORIGIN 0x100
#define CI_REASON 0x200
#define CI_CALLERID 0x8000
#define CI_CALLEDID 0x10000
#define CI_CONNECTEDID 0x20000
#define CI_REDIRECTIONID 0x40000
#define CI_CALLDATA 0x40000000
/* call features */
#define CF_ADDTOCONF 0x2
#define CF_ANSWER 0x4
#define CF_BLINDTRANSFER 0x8
#define CF_COMPLETETRANSF 0x20
#define CF_DROP 0x80
#define CF_GENERATEDIGITS 0x200
#define CF_PREPAREADDCONF 0x10000
#define CF_REDIRECT 0x20000
#define CF_SETUPCONF 0x1000000
#define CF_SETUPTRANSFER 0x2000000
#define CF_SWAPHOLD 0x4000000
#define CF_SETCALLDATA 0x80000000u
/* misc constants */
#define PRIV_NONE 1
#define PRIV_MONITOR 2
#define PRIV_OWNER 4
#define MEDIA_INTERACTIVEVOICE 0x4
#define MEDIA_ALL 0xFFFE
#define DEVSTATE_RINGING 0x2
#define DEVSTATE_OPEN 0x200
#define DEVSTATE_CLOSE 0x400
#define DEVSTATE_TRANSLATECHANGE 0x400000
#define DEVSTATE_ALL 0x01FFFFFF
#define ADDRSTATE_INUSEZERO 0x4
#define ADDRSTATE_INUSEONE 0x8
#define ADDRSTATE_NUMCALLS 0x20
#define ADDRSTATE_ALL 0x1FF
#define PARTYID_NAME 0x4
#define PARTYID_ADDRESS 0x8
#define PARTYID_UNKNOWN 0x20
#define ORIGIN_OUTBOUND 0x1
#define ORIGIN_INBOUND 0x80
#define ORIGIN_CONFERENCE 0x40
#define REASON_DIRECT 0x1
#define REASON_TRANSFER 0x100
#define TRANSL_CARDOVERRIDE 0x1
#define TRANSL_FORCELOCAL 0x4
#define TRANSL_FORCELD 0x8
#define TRES_CANONICAL 0x1
#define TRES_INTERNATIONAL 0x2
#define TRES_LONGDISTANCE 0x4
#define TRES_LOCAL 0x8
#define API_LOW 0x00010003u
#define API_HIGH 0x00020002u

/* errors */
#define LINEERR_BADDEVICEID ((LONG)0x80000002)
#define LINEERR_INCOMPATIBLEAPIVERSION ((LONG)0x8000000C)
#define LINEERR_INCOMPATIBLEEXTVERSION ((LONG)0x8000000D)
#define LINEERR_INVALADDRESS ((LONG)0x80000010)
#define LINEERR_INVALADDRESSID ((LONG)0x80000011)
#define LINEERR_INVALADDRESSSTATE ((LONG)0x80000013)
#define LINEERR_INVALAPPHANDLE ((LONG)0x80000014)
#define LINEERR_INVALCALLHANDLE ((LONG)0x80000018)
#define LINEERR_INVALCALLPRIVILEGE ((LONG)0x8000001A)
#define LINEERR_INVALCALLSELECT ((LONG)0x8000001B)
#define LINEERR_INVALCALLSTATE ((LONG)0x8000001C)
#define LINEERR_INVALCARD ((LONG)0x8000001E)
#define LINEERR_INVALCONFCALLHANDLE ((LONG)0x80000020)
#define LINEERR_INVALCONSULTCALLHANDLE ((LONG)0x80000021)
#define LINEERR_INVALCOUNTRYCODE ((LONG)0x80000022)
#define LINEERR_INVALDIGITMODE ((LONG)0x80000027)
#define LINEERR_INVALDIGITS ((LONG)0x80000028)
#define LINEERR_INVALLINEHANDLE ((LONG)0x8000002B)
#define LINEERR_INVALLINESTATE ((LONG)0x8000002C)
#define LINEERR_INVALLOCATION ((LONG)0x8000002D)
#define LINEERR_INVALMEDIAMODE ((LONG)0x8000002F)
#define LINEERR_INVALPARAM ((LONG)0x80000032)
#define LINEERR_INVALPOINTER ((LONG)0x80000035)
#define LINEERR_INVALTRANSFERMODE ((LONG)0x8000003F)
#define LINEERR_CONFERENCEFULL ((LONG)0x80000007)
#define LINEERR_NODEVICE ((LONG)0x80000042)
#define LINEERR_OPERATIONFAILED ((LONG)0x80000048)
#define LINEERR_RESOURCEUNAVAIL ((LONG)0x8000004B)
#define LINEERR_STRUCTURETOOSMALL ((LONG)0x8000004D)

#define MAX_APPS 64
#define MAX_DEVS 16
#define MAX_OPENS 64
#define MAX_CALLS 256
#define QLEN 1024
#define STR 1024

typedef struct {
    int used, shut;
    DWORD h;
    LINECALLBACK cb;
    LINEMESSAGE q[QLEN];
    int qh, qn;
} app_t;

typedef struct {
    int present;
    char name[STR], number[STR];
    DWORD permid;
} dev_t_;

typedef struct {
    int used, app, dev;
    DWORD h, priv, media, devstates, addrstates;
    uintptr_t inst;
} open_t;

enum { P_CALLER, P_CALLED, P_CONNECTED, P_REDIRECTION, P_REDIRECTING, P_COUNT };

typedef struct {
    int used, dev, owner, first;
    DWORD h, state, mode, origin, reason, media, appspec, callid, priv;
    DWORD related;      /* the call this consultation call belongs to, or the conference call */
    int conf, parties, maxparties;
    char num[P_COUNT][STR], name[P_COUNT][STR];
    unsigned char data[256];
    DWORD datalen;
} call_t;

typedef struct { DWORD id; const char *name, *city, *local, *ld, *toll, *ccw; DWORD country, card; } location_t;
typedef struct { DWORD id; const char *name; DWORD digits; const char *same, *ld, *intl; DWORD options; } card_t;
typedef struct { DWORD id, code; const char *name, *same, *ld, *intl; } country_t;

static const location_t g_locs[] = {
    { 1, "Office", "425", "9", "9", "", "*70", 1, 0 },
    { 2, "Home", "89", "", "", "", "", 49, 0 },
};
static const card_t g_cards[] = {
    { 0, "None (Direct Dial)", 0, "G", "1FG", "011EFG", 1 },
    { 1, "Operator Assisted", 0, "0FG", "0FG", "01EFG", 1 },
};
static const country_t g_countries[] = {
    { 1, 1, "United States of America", "G", "1FG", "011EFG" },
    { 44, 44, "United Kingdom", "G", "0FG", "00EFG" },
    { 49, 49, "Germany", "G", "0FG", "00EFG" },
};
#define NLOCS (sizeof(g_locs) / sizeof(g_locs[0]))
#define NCARDS (sizeof(g_cards) / sizeof(g_cards[0]))
#define NCOUNTRIES (sizeof(g_countries) / sizeof(g_countries[0]))

static pthread_mutex_t g_mx = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_cv = PTHREAD_COND_INITIALIZER;
static app_t g_apps[MAX_APPS];
static dev_t_ g_devs[MAX_DEVS];
static int g_ndev;
static open_t g_opens[MAX_OPENS];
static call_t g_calls[MAX_CALLS];
static DWORD g_nextApp = 0x1000, g_nextLine = 0x20000, g_nextCall = 0x30000, g_nextReq = 1, g_nextCallID = 1;
static DWORD g_curloc = 1;
static int g_started;

/* ---------------------------------------------------------------- helpers */

static void add_dev(void)
{
    dev_t_ *d = &g_devs[g_ndev];
    d->present = 1;
    snprintf(d->number, STR, "%d", 201 + g_ndev);
    snprintf(d->name, STR, "Simulated Line %d", 201 + g_ndev);
    d->permid = 0x1001 + g_ndev;
    g_ndev++;
}

static void init_switch(void)
{
    if (g_ndev == 0) { add_dev(); add_dev(); }
}

static size_t wlen(const WCHAR *w) { size_t n = 0; while (w && w[n]) n++; return n; }

/* UTF-8 to UTF-16, returns the number of code units written (no NUL) */
static size_t u2w(const char *s, WCHAR *out)
{
    size_t o = 0;
    const unsigned char *p = (const unsigned char *)s;
    while (*p) {
        uint32_t c = *p++;
        if (c >= 0xF0 && p[0] && p[1] && p[2]) { c = ((c & 7) << 18) | ((p[0] & 0x3F) << 12) | ((p[1] & 0x3F) << 6) | (p[2] & 0x3F); p += 3; }
        else if (c >= 0xE0 && p[0] && p[1]) { c = ((c & 0xF) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F); p += 2; }
        else if (c >= 0xC0 && p[0]) { c = ((c & 0x1F) << 6) | (p[0] & 0x3F); p += 1; }
        if (c >= 0x10000) { c -= 0x10000; if (out) { out[o] = 0xD800 + (c >> 10); out[o + 1] = 0xDC00 + (c & 0x3FF); } o += 2; }
        else { if (out) out[o] = (WCHAR)c; o++; }
    }
    return o;
}

/* A variable-size TAPI buffer: the fixed part, then strings and arrays appended at 'used'. */
typedef struct { unsigned char *base; DWORD total, used, needed; } buf_t;

static void buf_init(buf_t *b, void *p, DWORD fixed)
{
    b->base = p;
    b->total = ((DWORD *)p)[0];
    memset(b->base + 4, 0, fixed - 4);
    b->used = b->needed = fixed;
}

static void buf_done(buf_t *b)
{
    ((DWORD *)b->base)[1] = b->needed;
    ((DWORD *)b->base)[2] = b->used;
}

/* Reserves n bytes; returns their offset, or 0 when they don't fit (only dwNeededSize grows). */
static DWORD buf_alloc(buf_t *b, DWORD n)
{
    DWORD off = 0;
    if (b->needed == b->used && b->used + n <= b->total) {
        off = b->used;
        b->used += n;
    }
    b->needed += n;
    return off;
}

static void put_str(buf_t *b, DWORD *size, DWORD *offset, const char *s)
{
    if (!s || !*s) return;
    DWORD n = (DWORD)(u2w(s, NULL) + 1) * 2;
    DWORD off = buf_alloc(b, n);
    if (off) {
        WCHAR *w = (WCHAR *)(b->base + off);
        w[u2w(s, w)] = 0;
        *size = n;
        *offset = off;
    }
}

static void put_bytes(buf_t *b, DWORD *size, DWORD *offset, const void *data, DWORD n)
{
    if (!n) return;
    DWORD off = buf_alloc(b, n);
    if (off) {
        memcpy(b->base + off, data, n);
        *size = n;
        *offset = off;
    }
}

static app_t *find_app(uintptr_t h)
{
    for (int i = 0; i < MAX_APPS; i++)
        if (g_apps[i].used && !g_apps[i].shut && g_apps[i].h == h) return &g_apps[i];
    return NULL;
}

static open_t *find_open(uintptr_t h)
{
    for (int i = 0; i < MAX_OPENS; i++)
        if (g_opens[i].used && g_opens[i].h == h) return &g_opens[i];
    return NULL;
}

static call_t *find_call(uintptr_t h)
{
    for (int i = 0; i < MAX_CALLS; i++)
        if (g_calls[i].used && g_calls[i].h == h) return &g_calls[i];
    return NULL;
}

static LONG check_dev(DWORD dev)
{
    if (dev >= (DWORD)g_ndev) return LINEERR_BADDEVICEID;
    if (!g_devs[dev].present) return LINEERR_NODEVICE;
    return 0;
}

static LONG check_api(DWORD v)
{
    return (v < API_LOW || v > API_HIGH) ? LINEERR_INCOMPATIBLEAPIVERSION : 0;
}

static void post(int app, DWORD hDevice, DWORD msg, uintptr_t inst, uintptr_t p1, uintptr_t p2, uintptr_t p3)
{
    app_t *a = &g_apps[app];
    if (!a->used || a->shut || a->qn == QLEN) return;
    LINEMESSAGE *m = &a->q[(a->qh + a->qn++) % QLEN];
    m->hDevice = hDevice; m->dwMessageID = msg; m->dwCallbackInstance = inst;
    m->dwParam1 = p1; m->dwParam2 = p2; m->dwParam3 = p3;
    pthread_cond_broadcast(&g_cv);
}

/* LINE_REPLY comes a little later than the request, from the switch's own thread */
typedef struct { int app; DWORD h, id; LONG result; } reply_t;

static void *reply_thread(void *arg)
{
    reply_t *r = arg;
    usleep(50000);
    pthread_mutex_lock(&g_mx);
    if (g_apps[r->app].used && !g_apps[r->app].shut && g_apps[r->app].h == r->h)
        post(r->app, 0, LINE_REPLY, 0, r->id, (DWORD)r->result, 0);
    pthread_mutex_unlock(&g_mx);
    free(r);
    return NULL;
}

static LONG reply(int app, LONG result)
{
    reply_t *r = malloc(sizeof(reply_t));
    r->app = app; r->h = g_apps[app].h; r->id = g_nextReq++; r->result = result;
    if (g_nextReq > 0x7FFFFFFF) g_nextReq = 1;
    pthread_t t;
    pthread_create(&t, NULL, reply_thread, r);
    pthread_detach(t);
    return (LONG)r->id;
}

/* the opens that see a call on its line */
#define FOR_CALL_OPENS(c, o) \
    for (open_t *o = g_opens; o < g_opens + MAX_OPENS; o++) \
        if (o->used && o->dev == (c)->dev && (o->priv & (PRIV_OWNER | PRIV_MONITOR)))

static int count_calls(int dev, DWORD states)
{
    int n = 0;
    for (int i = 0; i < MAX_CALLS; i++)
        if (g_calls[i].used && g_calls[i].dev == dev && (g_calls[i].state & states)) n++;
    return n;
}

static void address_state(int dev, DWORD state)
{
    for (int i = 0; i < MAX_OPENS; i++)
        if (g_opens[i].used && g_opens[i].dev == dev && (g_opens[i].addrstates & state))
            post(g_opens[i].app, g_opens[i].h, LINE_ADDRESSSTATE, g_opens[i].inst, 0, state, 0);
}

static void dev_state(int dev, DWORD state, DWORD p2, DWORD p3, open_t *except)
{
    for (int i = 0; i < MAX_OPENS; i++)
        if (g_opens[i].used && &g_opens[i] != except && (dev < 0 || g_opens[i].dev == dev) && (g_opens[i].devstates & state))
            post(g_opens[i].app, g_opens[i].h, LINE_LINEDEVSTATE, g_opens[i].inst, state, p2, p3);
}

static void call_info(call_t *c, DWORD info)
{
    FOR_CALL_OPENS(c, o) post(o->app, c->h, LINE_CALLINFO, o->inst, info, 0, 0);
}

static void set_state(call_t *c, DWORD state, DWORD mode)
{
    /* a new call is counted from its first reported state on */
    DWORD busyBefore = count_calls(c->dev, CS_ALL & ~CS_IDLE) - ((c->first && c->state != CS_IDLE) ? 1 : 0);
    c->state = state;
    c->mode = mode;
    FOR_CALL_OPENS(c, o) post(o->app, c->h, LINE_CALLSTATE, o->inst, state, mode, c->first ? o->priv : 0);
    c->first = 0;
    DWORD busyAfter = count_calls(c->dev, CS_ALL & ~CS_IDLE);
    if (busyBefore != busyAfter) {
        address_state(c->dev, ADDRSTATE_NUMCALLS);
        if (busyAfter == 0) address_state(c->dev, ADDRSTATE_INUSEZERO);
        if (busyBefore == 0) address_state(c->dev, ADDRSTATE_INUSEONE);
    }
}

static call_t *new_call(int dev, int owner, DWORD origin, DWORD state)
{
    for (int i = 0; i < MAX_CALLS; i++) {
        if (!g_calls[i].used) {
            call_t *c = &g_calls[i];
            memset(c, 0, sizeof(*c));
            c->used = 1; c->dev = dev; c->owner = owner; c->first = 1;
            c->h = g_nextCall++;
            c->callid = g_nextCallID++;
            c->origin = origin; c->reason = REASON_DIRECT;
            c->media = MEDIA_INTERACTIVEVOICE; c->priv = PRIV_OWNER;
            c->state = state;
            return c;
        }
    }
    return NULL;
}

static void announce_call(call_t *c, open_t *creator)
{
    FOR_CALL_OPENS(c, o)
        if (o != creator) post(o->app, o->h, LINE_APPNEWCALL, o->inst, 0, c->h, o->priv & (PRIV_OWNER | PRIV_MONITOR));
}

static DWORD features(call_t *c)
{
    switch (c->state) {
    case CS_OFFERING: return CF_ANSWER | CF_DROP | CF_REDIRECT | CF_SETCALLDATA;
    case CS_CONNECTED: {
        DWORD f = CF_DROP | CF_SETCALLDATA | CF_GENERATEDIGITS;
        call_t *r = c->related ? find_call(c->related) : NULL;
        if (c->conf) return f | CF_PREPAREADDCONF;
        if (r && r->state == CS_ONHOLDPENDTRANSFER) return f | CF_COMPLETETRANSF | CF_SWAPHOLD;
        if (r && r->state == CS_ONHOLDPENDCONF) return f | CF_SWAPHOLD;
        if (!c->related) f |= CF_BLINDTRANSFER | CF_SETUPTRANSFER | CF_SETUPCONF;
        if (count_calls(c->dev, CS_ONHOLD)) f |= CF_SWAPHOLD;
        return f;
    }
    case CS_ONHOLDPENDCONF: return CF_DROP | CF_ADDTOCONF;
    case CS_IDLE: return 0;
    default: return CF_DROP | CF_SETCALLDATA;
    }
}

static int country_index(DWORD id)
{
    for (size_t i = 0; i < NCOUNTRIES; i++)
        if (g_countries[i].id == id) return (int)i;
    return -1;
}

static const location_t *cur_location(void)
{
    for (size_t i = 0; i < NLOCS; i++)
        if (g_locs[i].id == g_curloc) return &g_locs[i];
    return &g_locs[0];
}

static void *control_thread(void *arg);

static void start_control_port(void)
{
    const char *p = getenv("TAPI32_STUB_PORT");
    if (!p || !*p || atoi(p) <= 0) return;
    int s = socket(AF_INET, SOCK_STREAM, 0);
    int one = 1;
    setsockopt(s, SOL_SOCKET, SO_REUSEADDR, &one, sizeof(one));
    struct sockaddr_in a;
    memset(&a, 0, sizeof(a));
    a.sin_family = AF_INET;
    a.sin_port = htons((uint16_t)atoi(p));
    a.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (bind(s, (struct sockaddr *)&a, sizeof(a)) != 0 || listen(s, 8) != 0) {
        fprintf(stderr, "tapi32 stand-in: cannot listen on 127.0.0.1:%s\n", p);
        close(s);
        return;
    }
    pthread_t t;
    pthread_create(&t, NULL, control_thread, (void *)(intptr_t)s);
    pthread_detach(t);
}

/* hidden-window mode: one thread of this library calls the applications' callbacks while any
   such application is initialised; lineShutdown waits while it is inside the shut application's
   callback */
static pthread_t g_dispatcher;
static int g_dispatcherRunning;
static int g_dispatching = -1;

static void *dispatch_thread(void *arg)
{
    (void)arg;
    for (;;) {
        pthread_mutex_lock(&g_mx);
        app_t *a = NULL;
        for (;;) {
            int live = 0;
            for (int i = 0; i < MAX_APPS && !a; i++)
                if (g_apps[i].used && !g_apps[i].shut && g_apps[i].cb) {
                    live = 1;
                    if (g_apps[i].qn) a = &g_apps[i];
                }
            if (a) break;
            if (!live) {
                g_dispatcherRunning = 0;
                pthread_mutex_unlock(&g_mx);
                return NULL;
            }
            pthread_cond_wait(&g_cv, &g_mx);
        }
        LINEMESSAGE m = a->q[a->qh];
        a->qh = (a->qh + 1) % QLEN; a->qn--;
        LINECALLBACK cb = a->cb;
        g_dispatching = (int)(a - g_apps);
        pthread_mutex_unlock(&g_mx);
        cb(m.hDevice, m.dwMessageID, m.dwCallbackInstance, m.dwParam1, m.dwParam2, m.dwParam3);
        pthread_mutex_lock(&g_mx);
        g_dispatching = -1;
        pthread_cond_broadcast(&g_cv);
        pthread_mutex_unlock(&g_mx);
    }
    return NULL;
}

/* ---------------------------------------------------------------- applications */

LONG lineInitializeExW(uintptr_t *lphLineApp, uintptr_t hInstance, LINECALLBACK callback, const WCHAR *appName,
                       DWORD *lpdwNumDevs, DWORD *lpdwAPIVersion, LINEINITIALIZEEXPARAMS *params)
{
    (void)hInstance; (void)appName;
    if (!lphLineApp || !lpdwNumDevs || !lpdwAPIVersion || !params) return LINEERR_INVALPOINTER;
    if (params->dwTotalSize < sizeof(LINEINITIALIZEEXPARAMS)) return LINEERR_STRUCTURETOOSMALL;
    if (*lpdwAPIVersion < API_LOW) return LINEERR_INCOMPATIBLEAPIVERSION;
    if (params->dwOptions == 1 && !callback) return LINEERR_INVALPOINTER;
    if (params->dwOptions != 1 && params->dwOptions != 2) return LINEERR_INVALPARAM;
    pthread_mutex_lock(&g_mx);
    init_switch();
    if (!g_started) { g_started = 1; start_control_port(); }
    app_t *a = NULL;
    for (int i = 0; i < MAX_APPS && !a; i++) if (!g_apps[i].used) a = &g_apps[i];
    if (!a) { pthread_mutex_unlock(&g_mx); return LINEERR_RESOURCEUNAVAIL; }
    memset(a, 0, sizeof(*a));
    a->used = 1;
    a->h = g_nextApp++;
    if (params->dwOptions == 1) {
        a->cb = callback;
        if (!g_dispatcherRunning) {
            g_dispatcherRunning = 1;
            pthread_create(&g_dispatcher, NULL, dispatch_thread, NULL);
            pthread_detach(g_dispatcher);
        }
    }
    *lphLineApp = a->h;
    *lpdwNumDevs = g_ndev;
    *lpdwAPIVersion = API_HIGH;
    params->dwNeededSize = params->dwUsedSize = sizeof(LINEINITIALIZEEXPARAMS);
    params->hEvent = 0;
    pthread_mutex_unlock(&g_mx);
    return 0;
}

LONG lineGetMessage(uintptr_t hLineApp, LINEMESSAGE *msg, DWORD timeout)
{
    if (!msg) return LINEERR_INVALPOINTER;
    struct timespec until;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += timeout / 1000;
    until.tv_nsec += (long)(timeout % 1000) * 1000000L;
    if (until.tv_nsec >= 1000000000L) { until.tv_sec++; until.tv_nsec -= 1000000000L; }
    pthread_mutex_lock(&g_mx);
    LONG r = 0;
    for (;;) {
        app_t *a = find_app(hLineApp);
        if (!a || a->cb) { r = LINEERR_INVALAPPHANDLE; break; }
        if (a->qn) {
            *msg = a->q[a->qh];
            a->qh = (a->qh + 1) % QLEN; a->qn--;
            break;
        }
        int w = timeout == 0xFFFFFFFF ? pthread_cond_wait(&g_cv, &g_mx) : pthread_cond_timedwait(&g_cv, &g_mx, &until);
        if (w == ETIMEDOUT) {
            a = find_app(hLineApp);
            if (a && a->qn) continue;
            r = a ? LINEERR_OPERATIONFAILED : LINEERR_INVALAPPHANDLE;
            break;
        }
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

static void drop_dev_calls(int dev)
{
    for (int i = 0; i < MAX_CALLS; i++)
        if (g_calls[i].used && g_calls[i].dev == dev) g_calls[i].used = 0;
}

static void close_open(open_t *o)
{
    int dev = o->dev, others = 0;
    o->used = 0;
    for (int i = 0; i < MAX_OPENS; i++)
        if (g_opens[i].used && g_opens[i].dev == dev) others = 1;
    if (!others) drop_dev_calls(dev);
    dev_state(dev, DEVSTATE_CLOSE, 0, 0, NULL);
}

LONG lineShutdown(uintptr_t hLineApp)
{
    pthread_mutex_lock(&g_mx);
    app_t *a = find_app(hLineApp);
    if (!a) { pthread_mutex_unlock(&g_mx); return LINEERR_INVALAPPHANDLE; }
    int idx = (int)(a - g_apps);
    for (int i = 0; i < MAX_OPENS; i++)
        if (g_opens[i].used && g_opens[i].app == idx) close_open(&g_opens[i]);
    a->shut = 1;
    if (!pthread_equal(pthread_self(), g_dispatcher))
        while (g_dispatching == idx) pthread_cond_wait(&g_cv, &g_mx);
    int eventMode = !a->cb;
    a->used = 0;
    pthread_cond_broadcast(&g_cv);
    pthread_mutex_unlock(&g_mx);
    /* like the service's own round trip: the application's lineGetMessage has returned by now */
    if (eventMode) usleep(100000);
    return 0;
}

LONG lineNegotiateAPIVersion(uintptr_t hLineApp, DWORD dev, DWORD lo, DWORD hi, DWORD *ver, DWORD *ext)
{
    if (!ver || !ext) return LINEERR_INVALPOINTER;
    pthread_mutex_lock(&g_mx);
    LONG r = find_app(hLineApp) ? check_dev(dev) : LINEERR_INVALAPPHANDLE;
    if (!r && (lo > hi || hi < API_LOW || lo > API_HIGH)) r = LINEERR_INCOMPATIBLEAPIVERSION;
    if (!r) {
        *ver = hi < API_HIGH ? hi : API_HIGH;
        memset(ext, 0, 16);
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

/* ---------------------------------------------------------------- lines */

LONG lineOpenW(uintptr_t hLineApp, DWORD dev, uintptr_t *lphLine, DWORD apiVersion, DWORD extVersion,
               uintptr_t inst, DWORD privileges, DWORD mediaModes, LINECALLPARAMS *params)
{
    (void)params;
    if (!lphLine) return LINEERR_INVALPOINTER;
    pthread_mutex_lock(&g_mx);
    app_t *a = find_app(hLineApp);
    LONG r = a ? check_dev(dev) : LINEERR_INVALAPPHANDLE;
    if (!r) r = check_api(apiVersion);
    if (!r && extVersion) r = LINEERR_INCOMPATIBLEEXTVERSION;
    if (!r && privileges != PRIV_NONE && (!privileges || (privileges & ~(PRIV_MONITOR | PRIV_OWNER))))
        r = LINEERR_INVALCALLPRIVILEGE;
    if (!r && (privileges & PRIV_OWNER) && (!mediaModes || (mediaModes & ~MEDIA_ALL))) r = LINEERR_INVALMEDIAMODE;
    open_t *o = NULL;
    for (int i = 0; !r && i < MAX_OPENS && !o; i++) if (!g_opens[i].used) o = &g_opens[i];
    if (!r && !o) r = LINEERR_RESOURCEUNAVAIL;
    if (!r) {
        memset(o, 0, sizeof(*o));
        o->used = 1; o->app = (int)(a - g_apps); o->dev = dev;
        o->h = g_nextLine++; o->inst = inst; o->priv = privileges; o->media = mediaModes;
        *lphLine = o->h;
        dev_state(dev, DEVSTATE_OPEN, 0, 0, o);
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineClose(uintptr_t hLine)
{
    pthread_mutex_lock(&g_mx);
    open_t *o = find_open(hLine);
    if (o) close_open(o);
    pthread_mutex_unlock(&g_mx);
    return o ? 0 : LINEERR_INVALLINEHANDLE;
}

LONG lineGetDevCapsW(uintptr_t hLineApp, DWORD dev, DWORD apiVersion, DWORD extVersion, LINEDEVCAPS *caps)
{
    if (!caps) return LINEERR_INVALPOINTER;
    pthread_mutex_lock(&g_mx);
    LONG r = find_app(hLineApp) ? check_dev(dev) : LINEERR_INVALAPPHANDLE;
    if (!r) r = check_api(apiVersion);
    if (!r && extVersion) r = LINEERR_INCOMPATIBLEEXTVERSION;
    if (!r && caps->dwTotalSize < sizeof(LINEDEVCAPS)) r = LINEERR_STRUCTURETOOSMALL;
    if (!r) {
        dev_t_ *d = &g_devs[dev];
        buf_t b;
        buf_init(&b, caps, sizeof(LINEDEVCAPS));
        put_str(&b, &caps->dwProviderInfoSize, &caps->dwProviderInfoOffset, "Simulated Switch TSP");
        put_str(&b, &caps->dwSwitchInfoSize, &caps->dwSwitchInfoOffset, "Simulated switch");
        put_str(&b, &caps->dwLineNameSize, &caps->dwLineNameOffset, d->name);
        caps->dwPermanentLineID = d->permid;
        caps->dwStringFormat = 3;
        caps->dwAddressModes = 1;
        caps->dwNumAddresses = 1;
        caps->dwBearerModes = 1;
        caps->dwMediaModes = MEDIA_INTERACTIVEVOICE;
        caps->dwGenerateDigitModes = 0x3;
        caps->dwMaxNumActiveCalls = 1;
        caps->dwAnswerMode = 0x4;
        caps->dwRingModes = 1;
        caps->dwLineStates = DEVSTATE_ALL;
        caps->dwLineFeatures = 0x8;
        caps->PermanentLineGuid0 = d->permid;
        buf_done(&b);
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineGetLineDevStatusW(uintptr_t hLine, LINEDEVSTATUS *st)
{
    if (!st) return LINEERR_INVALPOINTER;
    pthread_mutex_lock(&g_mx);
    open_t *o = find_open(hLine);
    LONG r = o ? 0 : LINEERR_INVALLINEHANDLE;
    if (!r && st->dwTotalSize < sizeof(LINEDEVSTATUS)) r = LINEERR_STRUCTURETOOSMALL;
    if (!r) {
        buf_t b;
        buf_init(&b, st, sizeof(LINEDEVSTATUS));
        for (int i = 0; i < MAX_OPENS; i++)
            if (g_opens[i].used && g_opens[i].dev == o->dev) { st->dwNumOpens++; st->dwOpenMediaModes |= g_opens[i].media; }
        st->dwNumActiveCalls = count_calls(o->dev, CS_ACTIVE);
        st->dwNumOnHoldCalls = count_calls(o->dev, CS_ONHOLD);
        st->dwNumOnHoldPendCalls = count_calls(o->dev, CS_ONHOLDPENDCONF | CS_ONHOLDPENDTRANSFER);
        st->dwLineFeatures = st->dwNumActiveCalls ? 0 : 0x8;
        st->dwRingMode = 1;
        st->dwDevStatusFlags = 0x1 | 0x4;
        st->dwAvailableMediaModes = MEDIA_INTERACTIVEVOICE;
        buf_done(&b);
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineGetAddressCapsW(uintptr_t hLineApp, DWORD dev, DWORD addr, DWORD apiVersion, DWORD extVersion, LINEADDRESSCAPS *caps)
{
    if (!caps) return LINEERR_INVALPOINTER;
    pthread_mutex_lock(&g_mx);
    LONG r = find_app(hLineApp) ? check_dev(dev) : LINEERR_INVALAPPHANDLE;
    if (!r && addr != 0) r = LINEERR_INVALADDRESSID;
    if (!r) r = check_api(apiVersion);
    if (!r && extVersion) r = LINEERR_INCOMPATIBLEEXTVERSION;
    if (!r && caps->dwTotalSize < sizeof(LINEADDRESSCAPS)) r = LINEERR_STRUCTURETOOSMALL;
    if (!r) {
        buf_t b;
        buf_init(&b, caps, sizeof(LINEADDRESSCAPS));
        caps->dwLineDeviceID = dev;
        put_str(&b, &caps->dwAddressSize, &caps->dwAddressOffset, g_devs[dev].number);
        caps->dwAddressSharing = 1;
        caps->dwAddressStates = ADDRSTATE_ALL;
        caps->dwCallInfoStates = 0x7FFFFFFF;
        caps->dwCallerIDFlags = caps->dwCalledIDFlags = caps->dwConnectedIDFlags =
            caps->dwRedirectionIDFlags = caps->dwRedirectingIDFlags = PARTYID_NAME | PARTYID_ADDRESS | PARTYID_UNKNOWN;
        caps->dwCallStates = CS_ALL;
        caps->dwMaxNumActiveCalls = 1;
        caps->dwMaxNumOnHoldCalls = 1;
        caps->dwMaxNumOnHoldPendingCalls = 1;
        caps->dwMaxNumConference = 3;
        caps->dwMaxNumTransConf = 3;
        caps->dwCallFeatures = CF_ADDTOCONF | CF_ANSWER | CF_BLINDTRANSFER | CF_COMPLETETRANSF | CF_DROP | CF_GENERATEDIGITS |
            CF_PREPAREADDCONF | CF_REDIRECT | CF_SETUPCONF | CF_SETUPTRANSFER | CF_SWAPHOLD | CF_SETCALLDATA;
        caps->dwTransferModes = 0x3;
        caps->dwAddressFeatures = 0x10;
        caps->dwMaxCallDataSize = sizeof(((call_t *)0)->data);
        caps->dwAvailableMediaModes = MEDIA_INTERACTIVEVOICE;
        buf_done(&b);
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineGetAddressStatusW(uintptr_t hLine, DWORD addr, LINEADDRESSSTATUS *st)
{
    if (!st) return LINEERR_INVALPOINTER;
    pthread_mutex_lock(&g_mx);
    open_t *o = find_open(hLine);
    LONG r = o ? 0 : LINEERR_INVALLINEHANDLE;
    if (!r && addr != 0) r = LINEERR_INVALADDRESSID;
    if (!r && st->dwTotalSize < sizeof(LINEADDRESSSTATUS)) r = LINEERR_STRUCTURETOOSMALL;
    if (!r) {
        buf_t b;
        buf_init(&b, st, sizeof(LINEADDRESSSTATUS));
        st->dwNumActiveCalls = count_calls(o->dev, CS_ACTIVE);
        st->dwNumOnHoldCalls = count_calls(o->dev, CS_ONHOLD);
        st->dwNumOnHoldPendCalls = count_calls(o->dev, CS_ONHOLDPENDCONF | CS_ONHOLDPENDTRANSFER);
        st->dwNumInUse = st->dwNumActiveCalls ? 1 : 0;
        st->dwAddressFeatures = st->dwNumActiveCalls ? 0 : 0x10;
        buf_done(&b);
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineSetStatusMessages(uintptr_t hLine, DWORD lineStates, DWORD addressStates)
{
    pthread_mutex_lock(&g_mx);
    open_t *o = find_open(hLine);
    LONG r = o ? 0 : LINEERR_INVALLINEHANDLE;
    if (!r && (lineStates & ~DEVSTATE_ALL)) r = LINEERR_INVALLINESTATE;
    if (!r && (addressStates & ~ADDRSTATE_ALL)) r = LINEERR_INVALADDRESSSTATE;
    if (!r) { o->devstates = lineStates; o->addrstates = addressStates; }
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineGetStatusMessages(uintptr_t hLine, DWORD *lineStates, DWORD *addressStates)
{
    if (!lineStates || !addressStates) return LINEERR_INVALPOINTER;
    pthread_mutex_lock(&g_mx);
    open_t *o = find_open(hLine);
    if (o) { *lineStates = o->devstates; *addressStates = o->addrstates; }
    pthread_mutex_unlock(&g_mx);
    return o ? 0 : LINEERR_INVALLINEHANDLE;
}

LONG lineGetNewCalls(uintptr_t hLine, DWORD addr, DWORD select, LINECALLLIST *list)
{
    if (!list) return LINEERR_INVALPOINTER;
    pthread_mutex_lock(&g_mx);
    open_t *o = find_open(hLine);
    LONG r = o ? 0 : LINEERR_INVALLINEHANDLE;
    if (!r && select != 1 && select != 2) r = LINEERR_INVALCALLSELECT;
    if (!r && select == 2 && addr != 0) r = LINEERR_INVALADDRESSID;
    if (!r && list->dwTotalSize < sizeof(LINECALLLIST)) r = LINEERR_STRUCTURETOOSMALL;
    if (!r) {
        buf_t b;
        buf_init(&b, list, sizeof(LINECALLLIST));
        uintptr_t handles[MAX_CALLS];
        DWORD n = 0;
        for (int i = 0; i < MAX_CALLS; i++)
            if (g_calls[i].used && g_calls[i].dev == o->dev) handles[n++] = g_calls[i].h;
        list->dwCallsNumEntries = n;
        put_bytes(&b, &list->dwCallsSize, &list->dwCallsOffset, handles, n * sizeof(uintptr_t));
        buf_done(&b);
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

/* ---------------------------------------------------------------- calls */

static void call_progress_step(DWORD h, DWORD from, DWORD to)
{
    pthread_mutex_lock(&g_mx);
    call_t *c = find_call(h);
    if (c && c->state == from) {
        set_state(c, to, 0);
        if (to == CS_DIALTONE) call_info(c, CI_ORIGIN | CI_REASON | CI_CALLEDID);
    }
    pthread_mutex_unlock(&g_mx);
}

/* an outgoing call goes DIALTONE, DIALING, PROCEEDING, RINGBACK, one step at a time */
static void *dial_thread(void *arg)
{
    DWORD h = (DWORD)(uintptr_t)arg;
    usleep(80000);
    call_progress_step(h, CS_DIALTONE, CS_DIALTONE);
    usleep(50000);
    call_progress_step(h, CS_DIALTONE, CS_DIALING);
    usleep(50000);
    call_progress_step(h, CS_DIALING, CS_PROCEEDING);
    usleep(50000);
    call_progress_step(h, CS_PROCEEDING, CS_RINGBACK);
    return NULL;
}

LONG lineMakeCallW(uintptr_t hLine, uintptr_t *lphCall, const WCHAR *dest, DWORD countryCode, LINECALLPARAMS *params)
{
    (void)countryCode; (void)params;
    if (!lphCall) return LINEERR_INVALPOINTER;
    pthread_mutex_lock(&g_mx);
    open_t *o = find_open(hLine);
    LONG r = o ? 0 : LINEERR_INVALLINEHANDLE;
    if (!r && !(o->priv & PRIV_OWNER) && o->priv != PRIV_NONE) r = LINEERR_INVALCALLPRIVILEGE;
    if (!r && count_calls(o->dev, CS_ACTIVE & ~CS_CONFERENCED))
        r = LINEERR_RESOURCEUNAVAIL;
    call_t *c = NULL;
    if (!r && !(c = new_call(o->dev, o->app, ORIGIN_OUTBOUND, CS_DIALTONE))) r = LINEERR_RESOURCEUNAVAIL;
    if (!r) {
        char num[STR];
        w2u(dest, num, sizeof(num));
        strcpy(c->num[P_CALLED], num);
        *lphCall = c->h;
        r = reply(o->app, 0);
        announce_call(c, o);
        pthread_t t;
        if (num[0]) {
            pthread_create(&t, NULL, dial_thread, (void *)(uintptr_t)c->h);
            pthread_detach(t);
        } else {
            set_state(c, CS_DIALTONE, 0);
            call_info(c, CI_ORIGIN | CI_REASON);
        }
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineGetCallInfoW(uintptr_t hCall, LINECALLINFO *ci)
{
    if (!ci) return LINEERR_INVALPOINTER;
    pthread_mutex_lock(&g_mx);
    call_t *c = find_call(hCall);
    LONG r = c ? 0 : LINEERR_INVALCALLHANDLE;
    if (!r && ci->dwTotalSize < sizeof(LINECALLINFO)) r = LINEERR_STRUCTURETOOSMALL;
    if (!r) {
        buf_t b;
        buf_init(&b, ci, sizeof(LINECALLINFO));
        for (int i = 0; i < MAX_OPENS; i++)
            if (g_opens[i].used && g_opens[i].dev == c->dev && g_opens[i].app == c->owner) { ci->hLine = g_opens[i].h; break; }
        ci->dwLineDeviceID = c->dev;
        ci->dwBearerMode = 1;
        ci->dwMediaMode = c->media;
        ci->dwAppSpecific = c->appspec;
        ci->dwCallID = c->callid;
        ci->dwCallStates = CS_ALL;
        ci->dwOrigin = c->origin;
        ci->dwReason = c->reason;
        ci->dwNumOwners = 1;
        ci->dwCountryCode = g_countries[country_index(cur_location()->country)].code;
        DWORD *flags[P_COUNT] = { &ci->dwCallerIDFlags, &ci->dwCalledIDFlags, &ci->dwConnectedIDFlags,
                                  &ci->dwRedirectionIDFlags, &ci->dwRedirectingIDFlags };
        for (int p = 0; p < P_COUNT; p++) {
            DWORD *f = flags[p];          /* Flags, Size, Offset, NameSize, NameOffset follow each other */
            *f = (c->num[p][0] ? PARTYID_ADDRESS : 0) | (c->name[p][0] ? PARTYID_NAME : 0);
            if (!*f) *f = PARTYID_UNKNOWN;
            put_str(&b, f + 1, f + 2, c->num[p]);
            put_str(&b, f + 3, f + 4, c->name[p]);
        }
        put_bytes(&b, &ci->dwCallDataSize, &ci->dwCallDataOffset, c->data, c->datalen);
        buf_done(&b);
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineGetCallStatus(uintptr_t hCall, LINECALLSTATUS *cs)
{
    if (!cs) return LINEERR_INVALPOINTER;
    pthread_mutex_lock(&g_mx);
    call_t *c = find_call(hCall);
    LONG r = c ? 0 : LINEERR_INVALCALLHANDLE;
    if (!r && cs->dwTotalSize < sizeof(LINECALLSTATUS)) r = LINEERR_STRUCTURETOOSMALL;
    if (!r) {
        buf_t b;
        buf_init(&b, cs, sizeof(LINECALLSTATUS));
        cs->dwCallState = c->state;
        cs->dwCallStateMode = c->mode;
        cs->dwCallPrivilege = c->priv;
        cs->dwCallFeatures = features(c);
        if (c->state == CS_CONNECTED || c->state == CS_ONHOLDPENDTRANSFER) cs->dwCallFeatures2 = 0xC0;
        time_t now = time(NULL);
        struct tm t;
        gmtime_r(&now, &t);
        cs->wYear = t.tm_year + 1900; cs->wMonth = t.tm_mon + 1; cs->wDayOfWeek = t.tm_wday; cs->wDay = t.tm_mday;
        cs->wHour = t.tm_hour; cs->wMinute = t.tm_min; cs->wSecond = t.tm_sec;
        buf_done(&b);
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineDeallocateCall(uintptr_t hCall)
{
    pthread_mutex_lock(&g_mx);
    call_t *c = find_call(hCall);
    LONG r = c ? 0 : LINEERR_INVALCALLHANDLE;
    if (!r && c->state != CS_IDLE) r = LINEERR_INVALCALLSTATE;
    if (!r) c->used = 0;
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineSetCallPrivilege(uintptr_t hCall, DWORD priv)
{
    pthread_mutex_lock(&g_mx);
    call_t *c = find_call(hCall);
    LONG r = c ? 0 : LINEERR_INVALCALLHANDLE;
    if (!r && priv != PRIV_MONITOR && priv != PRIV_OWNER && priv != (PRIV_MONITOR | PRIV_OWNER)) r = LINEERR_INVALCALLPRIVILEGE;
    if (!r) c->priv = (priv & PRIV_OWNER) ? PRIV_OWNER : PRIV_MONITOR;
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineSetMediaMode(uintptr_t hCall, DWORD modes)
{
    pthread_mutex_lock(&g_mx);
    call_t *c = find_call(hCall);
    LONG r = c ? 0 : LINEERR_INVALCALLHANDLE;
    if (!r && (!modes || (modes & ~MEDIA_ALL))) r = LINEERR_INVALMEDIAMODE;
    if (!r) { c->media = modes; call_info(c, CI_MEDIAMODE); }
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineSetAppSpecific(uintptr_t hCall, DWORD value)
{
    pthread_mutex_lock(&g_mx);
    call_t *c = find_call(hCall);
    if (c) { c->appspec = value; call_info(c, CI_APPSPECIFIC); }
    pthread_mutex_unlock(&g_mx);
    return c ? 0 : LINEERR_INVALCALLHANDLE;
}

LONG lineSetCallData(uintptr_t hCall, const void *data, DWORD size)
{
    pthread_mutex_lock(&g_mx);
    call_t *c = find_call(hCall);
    LONG r = c ? 0 : LINEERR_INVALCALLHANDLE;
    if (!r && size > sizeof(c->data)) r = LINEERR_INVALPARAM;
    if (!r && size && !data) r = LINEERR_INVALPOINTER;
    if (!r) {
        memcpy(c->data, data, size);
        c->datalen = size;
        r = reply(c->owner, 0);
        call_info(c, CI_CALLDATA);
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

static void end_call(call_t *c)
{
    call_t *r = c->related ? find_call(c->related) : NULL;
    set_state(c, CS_IDLE, 0);
    /* a dropped consultation call gives its held call back */
    if (r && !r->conf && (r->state == CS_ONHOLDPENDTRANSFER || r->state == CS_ONHOLDPENDCONF)) set_state(r, CS_CONNECTED, 1);
    /* a dropped conference ends its parties */
    if (c->conf)
        for (int i = 0; i < MAX_CALLS; i++)
            if (g_calls[i].used && g_calls[i].related == c->h && g_calls[i].state != CS_IDLE) set_state(&g_calls[i], CS_IDLE, 0);
}

LONG lineDrop(uintptr_t hCall, const void *uui, DWORD size)
{
    (void)uui; (void)size;
    pthread_mutex_lock(&g_mx);
    call_t *c = find_call(hCall);
    LONG r = c ? 0 : LINEERR_INVALCALLHANDLE;
    if (!r && c->state == CS_IDLE) r = LINEERR_INVALCALLSTATE;
    if (!r) {
        r = reply(c->owner, 0);
        end_call(c);
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineAnswer(uintptr_t hCall, const void *uui, DWORD size)
{
    (void)uui; (void)size;
    pthread_mutex_lock(&g_mx);
    call_t *c = find_call(hCall);
    LONG r = c ? 0 : LINEERR_INVALCALLHANDLE;
    if (!r && c->state != CS_OFFERING) r = LINEERR_INVALCALLSTATE;
    if (!r) {
        r = reply(c->owner, 0);
        strcpy(c->num[P_CONNECTED], c->num[P_CALLER]);
        strcpy(c->name[P_CONNECTED], c->name[P_CALLER]);
        set_state(c, CS_CONNECTED, 1);
        call_info(c, CI_CONNECTEDID);
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

/* blind transfer and redirect pass the call on: it goes idle with the destination as redirection ID */
static LONG pass_on(uintptr_t hCall, const WCHAR *dest, DWORD allowed)
{
    pthread_mutex_lock(&g_mx);
    call_t *c = find_call(hCall);
    LONG r = c ? 0 : LINEERR_INVALCALLHANDLE;
    if (!r && !(c->state & allowed)) r = LINEERR_INVALCALLSTATE;
    if (!r && (!dest || !wlen(dest))) r = LINEERR_INVALADDRESS;
    if (!r) {
        r = reply(c->owner, 0);
        w2u(dest, c->num[P_REDIRECTION], STR);
        call_info(c, CI_REDIRECTIONID);
        set_state(c, CS_IDLE, 0);
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineBlindTransferW(uintptr_t hCall, const WCHAR *dest, DWORD countryCode)
{
    (void)countryCode;
    return pass_on(hCall, dest, CS_CONNECTED | CS_ONHOLD);
}

LONG lineRedirectW(uintptr_t hCall, const WCHAR *dest, DWORD countryCode)
{
    (void)countryCode;
    return pass_on(hCall, dest, CS_OFFERING);
}

LONG lineGenerateDigitsW(uintptr_t hCall, DWORD mode, const WCHAR *digits, DWORD duration)
{
    (void)duration;
    pthread_mutex_lock(&g_mx);
    call_t *c = find_call(hCall);
    LONG r = c ? 0 : LINEERR_INVALCALLHANDLE;
    if (!r && mode != 1 && mode != 2 && mode != 4) r = LINEERR_INVALDIGITMODE;
    if (!r && c->state != CS_CONNECTED) r = LINEERR_INVALCALLSTATE;
    for (size_t i = 0; !r && digits && digits[i]; i++)
        if (digits[i] > 0x7F || !strchr(mode == 1 ? "0123456789" : "0123456789ABCDabcd*#!,", digits[i])) r = LINEERR_INVALDIGITS;
    if (!r && digits)
        FOR_CALL_OPENS(c, o) post(o->app, c->h, LINE_GENERATE, o->inst, 1 /* LINEGENERATETERM_DONE */, 0, (uintptr_t)time(NULL));
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineSetupTransferW(uintptr_t hCall, uintptr_t *lphConsultCall, LINECALLPARAMS *params)
{
    (void)params;
    if (!lphConsultCall) return LINEERR_INVALPOINTER;
    pthread_mutex_lock(&g_mx);
    call_t *c = find_call(hCall), *k = NULL;
    LONG r = c ? 0 : LINEERR_INVALCALLHANDLE;
    if (!r && (c->state != CS_CONNECTED || c->conf || c->related)) r = LINEERR_INVALCALLSTATE;
    if (!r && !(k = new_call(c->dev, c->owner, ORIGIN_OUTBOUND, CS_DIALTONE))) r = LINEERR_RESOURCEUNAVAIL;
    if (!r) {
        k->related = c->h;
        *lphConsultCall = k->h;
        r = reply(c->owner, 0);
        set_state(c, CS_ONHOLDPENDTRANSFER, 0);
        announce_call(k, NULL);
        set_state(k, CS_DIALTONE, 0);
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineCompleteTransfer(uintptr_t hCall, uintptr_t hConsultCall, uintptr_t *lphConfCall, DWORD mode)
{
    pthread_mutex_lock(&g_mx);
    call_t *c = find_call(hCall), *k = find_call(hConsultCall), *f = NULL;
    LONG r = c ? 0 : LINEERR_INVALCALLHANDLE;
    if (!r && (!k || k->related != c->h)) r = LINEERR_INVALCONSULTCALLHANDLE;
    if (!r && mode != 1 && mode != 2) r = LINEERR_INVALTRANSFERMODE;
    if (!r && mode == 2 && !lphConfCall) r = LINEERR_INVALPOINTER;
    if (!r && (c->state != CS_ONHOLDPENDTRANSFER || k->state == CS_IDLE)) r = LINEERR_INVALCALLSTATE;
    if (!r && mode == 2 && !(f = new_call(c->dev, c->owner, ORIGIN_CONFERENCE, CS_CONNECTED))) r = LINEERR_RESOURCEUNAVAIL;
    if (!r) {
        r = reply(c->owner, 0);
        if (mode == 1) {
            /* transfer: both parties are joined by the switch and leave this line */
            strcpy(c->num[P_REDIRECTION], k->num[P_CALLED]);
            c->reason = REASON_TRANSFER;
            call_info(c, CI_REDIRECTIONID | CI_REASON);
            k->related = 0;
            set_state(k, CS_IDLE, 0);
            set_state(c, CS_IDLE, 0);
        } else {
            f->conf = 1; f->parties = 3; f->maxparties = 3;
            *lphConfCall = f->h;
            announce_call(f, NULL);
            c->related = k->related = f->h;
            set_state(c, CS_CONFERENCED, 0);
            set_state(k, CS_CONFERENCED, 0);
            set_state(f, CS_CONNECTED, 1);
        }
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineSetupConferenceW(uintptr_t hCall, uintptr_t hLine, uintptr_t *lphConfCall, uintptr_t *lphConsultCall,
                          DWORD numParties, LINECALLPARAMS *params)
{
    (void)params;
    if (!lphConfCall || !lphConsultCall) return LINEERR_INVALPOINTER;
    pthread_mutex_lock(&g_mx);
    call_t *c = find_call(hCall), *f = NULL, *k = NULL;
    open_t *o = find_open(hLine);
    LONG r = c ? 0 : LINEERR_INVALCALLHANDLE;
    if (!r && (!o || o->dev != c->dev)) r = LINEERR_INVALLINEHANDLE;
    if (!r && numParties < 3) r = LINEERR_INVALPARAM;
    if (!r && (c->state != CS_CONNECTED || c->conf || c->related)) r = LINEERR_INVALCALLSTATE;
    if (!r && !(f = new_call(c->dev, c->owner, ORIGIN_CONFERENCE, CS_ONHOLDPENDCONF))) r = LINEERR_RESOURCEUNAVAIL;
    if (!r && !(k = new_call(c->dev, c->owner, ORIGIN_OUTBOUND, CS_DIALTONE))) { f->used = 0; r = LINEERR_RESOURCEUNAVAIL; }
    if (!r) {
        f->conf = 1; f->parties = 2; f->maxparties = numParties;
        c->related = k->related = f->h;
        *lphConfCall = f->h;
        *lphConsultCall = k->h;
        r = reply(c->owner, 0);
        announce_call(f, NULL);
        announce_call(k, NULL);
        set_state(c, CS_CONFERENCED, 0);
        set_state(f, CS_ONHOLDPENDCONF, 0);
        set_state(k, CS_DIALTONE, 0);
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG linePrepareAddToConferenceW(uintptr_t hConfCall, uintptr_t *lphConsultCall, LINECALLPARAMS *params)
{
    (void)params;
    if (!lphConsultCall) return LINEERR_INVALPOINTER;
    pthread_mutex_lock(&g_mx);
    call_t *f = find_call(hConfCall), *k = NULL;
    LONG r = (f && f->conf) ? 0 : LINEERR_INVALCONFCALLHANDLE;
    if (!r && f->state != CS_CONNECTED) r = LINEERR_INVALCALLSTATE;
    if (!r && f->parties >= (int)f->maxparties) r = LINEERR_CONFERENCEFULL;
    if (!r && !(k = new_call(f->dev, f->owner, ORIGIN_OUTBOUND, CS_DIALTONE))) r = LINEERR_RESOURCEUNAVAIL;
    if (!r) {
        k->related = f->h;
        *lphConsultCall = k->h;
        r = reply(f->owner, 0);
        announce_call(k, NULL);
        set_state(f, CS_ONHOLDPENDCONF, 0);
        set_state(k, CS_DIALTONE, 0);
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineAddToConference(uintptr_t hConfCall, uintptr_t hConsultCall)
{
    pthread_mutex_lock(&g_mx);
    call_t *f = find_call(hConfCall), *k = find_call(hConsultCall);
    LONG r = (f && f->conf) ? 0 : LINEERR_INVALCONFCALLHANDLE;
    if (!r && (!k || k->related != f->h || k->state == CS_CONFERENCED)) r = LINEERR_INVALCONSULTCALLHANDLE;
    if (!r && (f->state != CS_ONHOLDPENDCONF || k->state == CS_IDLE)) r = LINEERR_INVALCALLSTATE;
    if (!r && f->parties >= (int)f->maxparties) r = LINEERR_CONFERENCEFULL;
    if (!r) {
        r = reply(f->owner, 0);
        f->parties++;
        set_state(k, CS_CONFERENCED, 0);
        set_state(f, CS_CONNECTED, 1);
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineSwapHold(uintptr_t hActiveCall, uintptr_t hHeldCall)
{
    pthread_mutex_lock(&g_mx);
    call_t *a = find_call(hActiveCall), *h = find_call(hHeldCall);
    LONG r = (a && h && a != h) ? 0 : LINEERR_INVALCALLHANDLE;
    if (!r && (!(a->state & (CS_DIALTONE | CS_DIALING | CS_PROCEEDING | CS_RINGBACK | CS_BUSY | CS_CONNECTED)) ||
               !(h->state & (CS_ONHOLD | CS_ONHOLDPENDTRANSFER | CS_ONHOLDPENDCONF))))
        r = LINEERR_INVALCALLSTATE;
    if (!r) {
        r = reply(a->owner, 0);
        DWORD held = h->state;
        set_state(h, CS_CONNECTED, 1);
        set_state(a, held, 0);
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

/* ---------------------------------------------------------------- dialing locations */

LONG lineGetTranslateCapsW(uintptr_t hLineApp, DWORD apiVersion, LINETRANSLATECAPS *tc)
{
    if (!tc) return LINEERR_INVALPOINTER;
    pthread_mutex_lock(&g_mx);
    LONG r = find_app(hLineApp) ? check_api(apiVersion) : LINEERR_INVALAPPHANDLE;
    if (!r && tc->dwTotalSize < sizeof(LINETRANSLATECAPS)) r = LINEERR_STRUCTURETOOSMALL;
    if (!r) {
        buf_t b;
        buf_init(&b, tc, sizeof(LINETRANSLATECAPS));
        tc->dwNumLocations = NLOCS;
        tc->dwLocationListSize = NLOCS * sizeof(LINELOCATIONENTRY);
        tc->dwLocationListOffset = buf_alloc(&b, tc->dwLocationListSize);
        tc->dwNumCards = NCARDS;
        tc->dwCardListSize = NCARDS * sizeof(LINECARDENTRY);
        tc->dwCardListOffset = buf_alloc(&b, tc->dwCardListSize);
        tc->dwCurrentLocationID = g_curloc;
        tc->dwCurrentPreferredCardID = cur_location()->card;
        LINELOCATIONENTRY *le = tc->dwLocationListOffset ? (LINELOCATIONENTRY *)(b.base + tc->dwLocationListOffset) : NULL;
        LINECARDENTRY *ce = tc->dwCardListOffset ? (LINECARDENTRY *)(b.base + tc->dwCardListOffset) : NULL;
        LINELOCATIONENTRY dummyl;
        LINECARDENTRY dummyc;
        for (size_t i = 0; i < NLOCS; i++) {
            LINELOCATIONENTRY *e = le ? &le[i] : &dummyl;
            const location_t *l = &g_locs[i];
            memset(e, 0, sizeof(*e));
            e->dwPermanentLocationID = l->id;
            e->dwCountryCode = g_countries[country_index(l->country)].code;
            e->dwCountryID = l->country;
            e->dwPreferredCardID = l->card;
            put_str(&b, &e->dwLocationNameSize, &e->dwLocationNameOffset, l->name);
            put_str(&b, &e->dwCityCodeSize, &e->dwCityCodeOffset, l->city);
            put_str(&b, &e->dwLocalAccessCodeSize, &e->dwLocalAccessCodeOffset, l->local);
            put_str(&b, &e->dwLongDistanceAccessCodeSize, &e->dwLongDistanceAccessCodeOffset, l->ld);
            put_str(&b, &e->dwTollPrefixListSize, &e->dwTollPrefixListOffset, l->toll);
            put_str(&b, &e->dwCancelCallWaitingSize, &e->dwCancelCallWaitingOffset, l->ccw);
        }
        for (size_t i = 0; i < NCARDS; i++) {
            LINECARDENTRY *e = ce ? &ce[i] : &dummyc;
            const card_t *k = &g_cards[i];
            memset(e, 0, sizeof(*e));
            e->dwPermanentCardID = k->id;
            e->dwCardNumberDigits = k->digits;
            e->dwOptions = k->options;
            put_str(&b, &e->dwCardNameSize, &e->dwCardNameOffset, k->name);
            put_str(&b, &e->dwSameAreaRuleSize, &e->dwSameAreaRuleOffset, k->same);
            put_str(&b, &e->dwLongDistanceRuleSize, &e->dwLongDistanceRuleOffset, k->ld);
            put_str(&b, &e->dwInternationalRuleSize, &e->dwInternationalRuleOffset, k->intl);
        }
        buf_done(&b);
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineGetCountryW(DWORD countryID, DWORD apiVersion, LINECOUNTRYLIST *cl)
{
    if (!cl) return LINEERR_INVALPOINTER;
    LONG r = check_api(apiVersion);
    int only = countryID ? country_index(countryID) : -1;
    if (!r && countryID && only < 0) r = LINEERR_INVALCOUNTRYCODE;
    if (!r && cl->dwTotalSize < sizeof(LINECOUNTRYLIST)) r = LINEERR_STRUCTURETOOSMALL;
    if (!r) {
        buf_t b;
        buf_init(&b, cl, sizeof(LINECOUNTRYLIST));
        DWORD n = countryID ? 1 : NCOUNTRIES;
        cl->dwNumCountries = n;
        cl->dwCountryListSize = n * sizeof(LINECOUNTRYENTRY);
        cl->dwCountryListOffset = buf_alloc(&b, cl->dwCountryListSize);
        LINECOUNTRYENTRY dummy;
        for (DWORD i = 0; i < n; i++) {
            const country_t *c = &g_countries[countryID ? (DWORD)only : i];
            LINECOUNTRYENTRY *e = cl->dwCountryListOffset ? (LINECOUNTRYENTRY *)(b.base + cl->dwCountryListOffset) + i : &dummy;
            memset(e, 0, sizeof(*e));
            e->dwCountryID = c->id;
            e->dwCountryCode = c->code;
            e->dwNextCountryID = (!countryID && i + 1 < NCOUNTRIES) ? g_countries[i + 1].id : 0;
            put_str(&b, &e->dwCountryNameSize, &e->dwCountryNameOffset, c->name);
            put_str(&b, &e->dwSameAreaRuleSize, &e->dwSameAreaRuleOffset, c->same);
            put_str(&b, &e->dwLongDistanceRuleSize, &e->dwLongDistanceRuleOffset, c->ld);
            put_str(&b, &e->dwInternationalRuleSize, &e->dwInternationalRuleOffset, c->intl);
        }
        buf_done(&b);
    }
    return r;
}

LONG lineSetCurrentLocation(uintptr_t hLineApp, DWORD location)
{
    pthread_mutex_lock(&g_mx);
    LONG r = find_app(hLineApp) ? LINEERR_INVALLOCATION : LINEERR_INVALAPPHANDLE;
    for (size_t i = 0; r == LINEERR_INVALLOCATION && i < NLOCS; i++)
        if (g_locs[i].id == location) r = 0;
    if (!r && g_curloc != location) {
        g_curloc = location;
        dev_state(-1, DEVSTATE_TRANSLATECHANGE, 0, 0, NULL);
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

/* applies a TAPI dialing rule: E country code, F area code, G subscriber number */
static void apply_rule(char *out, const char *rule, const char *e, const char *f, const char *g)
{
    for (; *rule; rule++) {
        const char *part = *rule == 'E' ? e : *rule == 'F' ? f : *rule == 'G' ? g : NULL;
        if (part) strcat(out, part);
        else strncat(out, rule, 1);
    }
}

LONG lineTranslateAddressW(uintptr_t hLineApp, DWORD dev, DWORD apiVersion, const WCHAR *addrIn, DWORD card,
                           DWORD options, LINETRANSLATEOUTPUT *out)
{
    if (!addrIn || !out) return LINEERR_INVALPOINTER;
    pthread_mutex_lock(&g_mx);
    LONG r = find_app(hLineApp) ? check_dev(dev) : LINEERR_INVALAPPHANDLE;
    if (!r) r = check_api(apiVersion);
    if (!r && !wlen(addrIn)) r = LINEERR_INVALADDRESS;
    if (!r && (options & TRANSL_CARDOVERRIDE) && card >= NCARDS) r = LINEERR_INVALCARD;
    if (!r && (options & TRANSL_FORCELOCAL) && (options & TRANSL_FORCELD)) r = LINEERR_INVALPARAM;
    if (!r && out->dwTotalSize < sizeof(LINETRANSLATEOUTPUT)) r = LINEERR_STRUCTURETOOSMALL;
    if (!r) {
        const location_t *loc = cur_location();
        const country_t *home = &g_countries[country_index(loc->country)];
        char in[STR], dial[2 * STR] = "", cc[16] = "", area[32] = "", local[STR] = "";
        DWORD results = 0, dest = home->code;
        w2u(addrIn, in, sizeof(in));
        if (in[0] != '+') {
            strcpy(dial, in);           /* not canonical: dialed as it is */
        } else {
            /* canonical: "+C (A) N" or "+C N" */
            const char *p = in + 1;
            size_t n = 0;
            while (*p >= '0' && *p <= '9' && n < sizeof(cc) - 1) cc[n++] = *p++;
            while (*p == ' ') p++;
            if (*p == '(') {
                n = 0;
                for (p++; *p && *p != ')'; p++) if (*p >= '0' && *p <= '9' && n < sizeof(area) - 1) area[n++] = *p;
                if (*p == ')') p++;
            }
            n = 0;
            for (; *p; p++) if (strchr("0123456789*#ABCDabcd", *p) && n < sizeof(local) - 1) local[n++] = *p;
            if (!cc[0] || !local[0]) r = LINEERR_INVALADDRESS;
            dest = (DWORD)atoi(cc);
            DWORD usecard = (options & TRANSL_CARDOVERRIDE) ? card : loc->card;
            const card_t *k = usecard ? &g_cards[usecard] : NULL;
            results = TRES_CANONICAL;
            if (dest != home->code) {
                results |= TRES_INTERNATIONAL;
                strcat(dial, loc->ld);
                apply_rule(dial, k ? k->intl : home->intl, cc, area, local);
            } else if ((options & TRANSL_FORCELOCAL) || (!(options & TRANSL_FORCELD) && (!area[0] || !strcmp(area, loc->city)))) {
                char g[STR + 32] = "";
                if (area[0] && strcmp(area, loc->city)) strcat(g, area);
                strcat(g, local);
                results |= TRES_LOCAL;
                strcat(dial, loc->local);
                apply_rule(dial, k ? k->same : home->same, cc, area, g);
            } else {
                results |= TRES_LONGDISTANCE;
                strcat(dial, loc->ld);
                apply_rule(dial, k ? k->ld : home->ld, cc, area[0] ? area : loc->city, local);
            }
        }
        if (!r) {
            buf_t b;
            buf_init(&b, out, sizeof(LINETRANSLATEOUTPUT));
            put_str(&b, &out->dwDialableStringSize, &out->dwDialableStringOffset, dial);
            put_str(&b, &out->dwDisplayableStringSize, &out->dwDisplayableStringOffset, dial);
            out->dwCurrentCountry = home->code;
            out->dwDestCountry = dest;
            out->dwTranslateResults = results;
            buf_done(&b);
        }
    }
    pthread_mutex_unlock(&g_mx);
    return r;
}

LONG lineTranslateDialogW(uintptr_t hLineApp, DWORD dev, DWORD apiVersion, uintptr_t hwndOwner, const WCHAR *addrIn)
{
    (void)hwndOwner; (void)addrIn;
    pthread_mutex_lock(&g_mx);
    LONG r = find_app(hLineApp) ? check_dev(dev) : LINEERR_INVALAPPHANDLE;
    if (!r) r = check_api(apiVersion);
    pthread_mutex_unlock(&g_mx);
    return r;
}

/* ---------------------------------------------------------------- the far end */

static call_t *dev_call(int dev, DWORD states)
{
    for (int i = 0; i < MAX_CALLS; i++)
        if (g_calls[i].used && g_calls[i].dev == dev && (g_calls[i].state & states)) return &g_calls[i];
    return NULL;
}

static void command(char *line, char *answer, size_t size)
{
    char cmd[32] = "";
    int dev = -1, n = 0;
    sscanf(line, "%31s %d%n", cmd, &dev, &n);
    pthread_mutex_lock(&g_mx);
    init_switch();
    if (!strcmp(cmd, "addline")) {
        if (g_ndev == MAX_DEVS) snprintf(answer, size, "ERR no room for another line");
        else {
            add_dev();
            for (int i = 0; i < MAX_APPS; i++) post(i, 0, LINE_CREATE, 0, g_ndev - 1, 0, 0);
            snprintf(answer, size, "OK %d", g_ndev - 1);
        }
    } else if (!cmd[0] || (strcmp(cmd, "ring") && strcmp(cmd, "answer") && strcmp(cmd, "busy") && strcmp(cmd, "hangup") &&
                           strcmp(cmd, "removeline"))) {
        snprintf(answer, size, "ERR unknown command");
    } else if (dev < 0 || check_dev(dev)) {
        snprintf(answer, size, "ERR no such line device");
    } else if (!strcmp(cmd, "removeline")) {
        for (int i = 0; i < MAX_OPENS; i++)
            if (g_opens[i].used && g_opens[i].dev == dev) {
                post(g_opens[i].app, g_opens[i].h, LINE_CLOSE, g_opens[i].inst, 0, 0, 0);
                g_opens[i].used = 0;
            }
        drop_dev_calls(dev);
        g_devs[dev].present = 0;
        for (int i = 0; i < MAX_APPS; i++) post(i, 0, LINE_REMOVE, 0, dev, 0, 0);
        snprintf(answer, size, "OK");
    } else if (!strcmp(cmd, "ring")) {
        char number[STR] = "";
        int m = 0;
        sscanf(line + n, "%1023s%n", number, &m);
        const char *name = line + n + m;
        while (*name == ' ') name++;
        int owner = -1;
        for (int i = 0; i < MAX_OPENS; i++)
            if (g_opens[i].used && g_opens[i].dev == dev && (g_opens[i].priv & PRIV_OWNER)) { owner = g_opens[i].app; break; }
        call_t *c;
        if (!number[0]) snprintf(answer, size, "ERR no number");
        else if (owner < 0) snprintf(answer, size, "ERR line not open by an owner");
        else if (!(c = new_call(dev, owner, ORIGIN_INBOUND, CS_OFFERING))) snprintf(answer, size, "ERR too many calls");
        else {
            snprintf(c->num[P_CALLER], STR, "%s", number);
            snprintf(c->name[P_CALLER], STR, "%s", name);
            snprintf(c->num[P_CALLED], STR, "%s", g_devs[dev].number);
            dev_state(dev, DEVSTATE_RINGING, 1, 1, NULL);
            announce_call(c, NULL);
            set_state(c, CS_OFFERING, 1);
            call_info(c, CI_ORIGIN | CI_REASON | CI_CALLERID | CI_CALLEDID);
            snprintf(answer, size, "OK");
        }
    } else if (!strcmp(cmd, "answer")) {
        call_t *c = dev_call(dev, CS_RINGBACK);
        if (!c) snprintf(answer, size, "ERR no call in ringback");
        else {
            strcpy(c->num[P_CONNECTED], c->num[P_CALLED]);
            set_state(c, CS_CONNECTED, 1);
            call_info(c, CI_CONNECTEDID);
            snprintf(answer, size, "OK");
        }
    } else if (!strcmp(cmd, "busy")) {
        call_t *c = dev_call(dev, CS_DIALING | CS_PROCEEDING | CS_RINGBACK);
        if (!c) snprintf(answer, size, "ERR no outgoing call");
        else { set_state(c, CS_BUSY, 1); snprintf(answer, size, "OK"); }
    } else {    /* hangup */
        int ended = 0;
        for (int i = 0; i < MAX_CALLS; i++) {
            call_t *c = &g_calls[i];
            if (!c->used || c->dev != dev || c->state == CS_IDLE || c->state == CS_DISCONNECTED) continue;
            if (c->state & (CS_OFFERING | CS_RINGBACK | CS_BUSY | CS_DIALTONE | CS_DIALING | CS_PROCEEDING)) set_state(c, CS_IDLE, 0);
            else set_state(c, CS_DISCONNECTED, 1);
            ended++;
        }
        if (ended) snprintf(answer, size, "OK");
        else snprintf(answer, size, "ERR no call");
    }
    pthread_mutex_unlock(&g_mx);
}

static void *client_thread(void *arg)
{
    int s = (int)(intptr_t)arg;
    char buf[4096];
    size_t len = 0;
    for (;;) {
        ssize_t n = recv(s, buf + len, sizeof(buf) - 1 - len, 0);
        if (n <= 0) break;
        len += (size_t)n;
        buf[len] = 0;
        char *nl;
        while ((nl = strchr(buf, '\n'))) {
            *nl = 0;
            if (nl > buf && nl[-1] == '\r') nl[-1] = 0;
            char answer[256];
            command(buf, answer, sizeof(answer) - 1);
            strcat(answer, "\n");
            send(s, answer, strlen(answer), MSG_NOSIGNAL);
            len -= (size_t)(nl + 1 - buf);
            memmove(buf, nl + 1, len + 1);
        }
        if (len == sizeof(buf) - 1) len = 0;
    }
    close(s);
    return NULL;
}

static void *control_thread(void *arg)
{
    int ls = (int)(intptr_t)arg;
    for (;;) {
        int s = accept(ls, NULL, NULL);
        if (s < 0) continue;
        pthread_t t;
        pthread_create(&t, NULL, client_thread, (void *)(intptr_t)s);
        pthread_detach(t);
    }
    return NULL;
}
