/*
 * librfc32.c - a stand-in for the native RFC library (librfc32), written for this project's
 * tests. It is not the vendor's library: it talks to the backend stand-in (stubs/backend) over
 * TCP on this machine with a framing of its own (see "Wire" below), and does itself what belongs
 * to the library: tables (It*), BCD packing, TIDs, code page conversion and error records.
 *
 * Wire: every frame is  u32 length (LE) | u8 kind | body.  Strings are u32 length + UTF-8 bytes.
 * A value is  u8 tag (an RFCTYPE code) | u32 length | payload:  CHAR/DATE/TIME/NUM/BCD/STRING/
 * XMLDATA as UTF-8 text (BCD as decimal text "-123.45"), BYTE/XSTRING raw, INT/INT2/INT1 as i32,
 * FLOAT as f64, STRUCTURE (17) as a field list, ITAB (5) as u32 count + row values.
 * A field list is u32 count + (string name, value)*.  Kinds: 'L' logon (field list of the
 * connection string's KEY=VALUE pairs), 'G' register a server (PROGID), 'A' accepted (attributes),
 * 'C' call (name, field list), 'T' tRFC (tid, name, fields), 'q' qRFC (tid, queue, count, name,
 * fields), 'F' confirm tid, 'K' reset context, 'R' result (field list), 'X' error (u32 group,
 * key, message).  A 'C' arriving while a call waits for its result is a callback.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <stdarg.h>
#include <ctype.h>
#include <errno.h>
#include <pthread.h>
#include <unistd.h>
#include <time.h>
#include <fcntl.h>
#include <poll.h>
#include <sys/wait.h>
#include <netdb.h>
#include <sys/socket.h>
#include <sys/mman.h>
#include <netinet/in.h>
#include <netinet/tcp.h>

#define EXPORT __attribute__((visibility("default")))

/* ---- public layouts (x86_64, natural alignment; match RfcTypes.cs) ---- */
typedef struct { char *name; unsigned nlen, type, leng; void *addr; } RFC_PARAMETER;
typedef struct { char *name; unsigned nlen, type, leng; int ithandle; } RFC_TABLE;
typedef struct { char *name; unsigned type, length, decimals, offset; } RFC_TYPE_ELEMENT;
typedef struct { uint16_t *name; unsigned type, decimals, c1_length, c1_offset, c2_length, c2_offset,
                 c4_length, c4_offset; } RFC_UNICODE_TYPE_ELEMENT;
typedef struct { int group; char key[33]; char message[513]; } RFC_ERROR_INFO_EX;
typedef struct { char sysid[9], partner_host[101], systnr[3], own_codepage[5], partner_codepage[5],
                 real_partner_codepage[5], partner_rel[5], kernel_rel[5]; } RFC_ATTRIBUTES;
typedef struct { int length; void *content; } RFC_XSTRING;

enum { T_CHAR = 0, T_DATE, T_BCD, T_TIME, T_BYTE, T_ITAB, T_NUM, T_FLOAT, T_INT, T_INT2, T_INT1,
       T_STRUCT = 17, T_XML = 28, T_STRING = 29, T_XSTRING = 30, TYPE_BASE = 64 };
enum { RFC_OK = 0, RFC_FAILURE, RFC_EXCEPTION, RFC_SYS_EXCEPTION, RFC_CALL, RFC_INTERNAL_COM,
       RFC_CLOSED, RFC_RETRY, RFC_NO_TID, RFC_INVALID_HANDLE = 18, RFC_INVALID_PARAMETER = 19 };
enum { E_PROGRAM = 101, E_COMMUNICATION, E_LOGON, E_SYSTEM, E_ABAP, E_RESOURCE, E_PROTOCOL,
       E_INTERNAL, E_CANCELLED, E_BUSY };

typedef int (*RFC_ONCALL)(int);
typedef int (*RFC_ON_TID)(char *, int);
typedef void (*RFC_ON_ROLLBACK)(char *, int, int);

static pthread_mutex_t g_mx = PTHREAD_MUTEX_INITIALIZER;
#define LOCK() pthread_mutex_lock(&g_mx)
#define UNLOCK() pthread_mutex_unlock(&g_mx)

/* ---- error record: one per thread, the last failing call's ---- */
static __thread RFC_ERROR_INFO_EX last_err;

static const char *group_key(int g)
{
    static const char *k[] = { "RFC_ERROR_PROGRAM", "RFC_ERROR_COMMUNICATION", "RFC_ERROR_LOGON_FAILURE",
        "RFC_ERROR_SYSTEM_FAILURE", "RFC_ERROR_APPLICATION_EXCEPTION", "RFC_ERROR_RESOURCE",
        "RFC_ERROR_PROTOCOL", "RFC_ERROR_INTERNAL", "RFC_ERROR_CANCELLED", "RFC_ERROR_BUSY" };
    return (g >= E_PROGRAM && g <= E_BUSY) ? k[g - E_PROGRAM] : "RFC_ERROR";
}

static int set_err(int rc, int group, const char *key, const char *fmt, ...)
{
    va_list ap;
    memset(&last_err, 0, sizeof last_err);
    last_err.group = group;
    snprintf(last_err.key, sizeof last_err.key, "%s", key ? key : group_key(group));
    va_start(ap, fmt);
    vsnprintf(last_err.message, sizeof last_err.message, fmt, ap);
    va_end(ap);
    return rc;
}

EXPORT int RfcLastErrorEx(RFC_ERROR_INFO_EX *e)
{
    if (e) *e = last_err;
    return RFC_OK;
}

/* ---- growing byte buffer and a bounds-checked reader ---- */
typedef struct { uint8_t *p; size_t n, cap; } buf_t;

static void b_put(buf_t *b, const void *d, size_t k)
{
    if (b->n + k + 1 > b->cap) {
        b->cap = (b->n + k + 1) * 2 + 64;
        b->p = realloc(b->p, b->cap);
    }
    if (k) memcpy(b->p + b->n, d, k);
    b->n += k;
    b->p[b->n] = 0;                      /* always zero-terminated */
}
static void b_u8(buf_t *b, int v) { uint8_t c = (uint8_t)v; b_put(b, &c, 1); }
static void b_patch(buf_t *b, size_t at, uint32_t v)
{
    b->p[at] = v; b->p[at + 1] = v >> 8; b->p[at + 2] = v >> 16; b->p[at + 3] = v >> 24;
}
static void b_u32(buf_t *b, uint32_t v) { b_put(b, "\0\0\0\0", 4); b_patch(b, b->n - 4, v); }
static void b_str(buf_t *b, const void *s, size_t k) { b_u32(b, (uint32_t)k); b_put(b, s, k); }
static void b_cstr(buf_t *b, const char *s) { b_str(b, s ? s : "", s ? strlen(s) : 0); }

typedef struct { const uint8_t *p, *e; int bad; } rd_t;
typedef struct { int tag; const uint8_t *p; uint32_t n; } val_t;

static const uint8_t *r_take(rd_t *r, size_t k)
{
    const uint8_t *q = r->p;
    if (r->bad || (size_t)(r->e - r->p) < k) { r->bad = 1; return NULL; }
    r->p += k;
    return q;
}
static int r_u8(rd_t *r) { const uint8_t *q = r_take(r, 1); return q ? *q : 0; }
static uint32_t r_u32(rd_t *r)
{
    const uint8_t *q = r_take(r, 4);
    return q ? (uint32_t)q[0] | q[1] << 8 | q[2] << 16 | (uint32_t)q[3] << 24 : 0;
}
static void r_str(rd_t *r, char *out, size_t cap)     /* copies, truncating, zero-terminated */
{
    uint32_t k = r_u32(r);
    const uint8_t *q = r_take(r, k);
    size_t m = q ? (k < cap - 1 ? k : cap - 1) : 0;
    if (m) memcpy(out, q, m);
    out[m] = 0;
}
static int r_val(rd_t *r, val_t *v)
{
    v->tag = r_u8(r);
    v->n = r_u32(r);
    v->p = r_take(r, v->n);
    return !r->bad;
}

static int name_eq(const uint8_t *a, size_t an, const char *b, size_t bn)
{
    if (an != bn) return 0;
    for (size_t i = 0; i < an; i++)
        if (toupper(a[i]) != toupper((uint8_t)b[i])) return 0;
    return 1;
}

/* finds a field by name (case-insensitive) in a field list */
static int find_field(const uint8_t *list, const uint8_t *end, const char *name, size_t nlen, val_t *out)
{
    rd_t r = { list, end, 0 };
    uint32_t cnt = r_u32(&r);
    for (uint32_t i = 0; i < cnt && !r.bad; i++) {
        uint32_t kl = r_u32(&r);
        const uint8_t *k = r_take(&r, kl);
        val_t v;
        if (!r_val(&r, &v)) break;
        if (name_eq(k, kl, name, nlen)) { *out = v; return 1; }
    }
    return 0;
}

/* ---- installed structure types ---- */
typedef struct { char name[31]; unsigned type, dec, len[2], off[2]; } fld_t;
typedef struct { char name[64]; int n; fld_t *f; } rtype_t;
#define MAXTYPES 8192
static rtype_t *types[MAXTYPES];
static int ntypes;

static rtype_t *get_type(unsigned h)
{
    h -= TYPE_BASE;
    return (h < (unsigned)ntypes) ? types[h] : NULL;
}

static int add_type(const char *name, rtype_t *t, int *handle)
{
    snprintf(t->name, sizeof t->name, "%s", name ? name : "");
    LOCK();
    if (ntypes >= MAXTYPES) {
        UNLOCK();
        free(t->f); free(t);
        return set_err(RFC_FAILURE, E_RESOURCE, NULL, "too many structure types installed");
    }
    types[ntypes] = t;
    *handle = TYPE_BASE + ntypes++;
    UNLOCK();
    return RFC_OK;
}

EXPORT int RfcInstallStructure2(const char *name, RFC_TYPE_ELEMENT *el, int entries, int *handle)
{
    if (!handle || entries < 0 || (entries && !el))
        return set_err(RFC_INVALID_PARAMETER, E_PROGRAM, NULL, "RfcInstallStructure: invalid arguments");
    rtype_t *t = calloc(1, sizeof *t);
    t->n = entries;
    t->f = calloc(entries ? entries : 1, sizeof(fld_t));
    for (int i = 0; i < entries; i++) {
        fld_t *f = &t->f[i];
        snprintf(f->name, sizeof f->name, "%s", el[i].name ? el[i].name : "");
        f->type = el[i].type; f->dec = el[i].decimals;
        f->len[0] = f->len[1] = el[i].length;
        f->off[0] = f->off[1] = el[i].offset;
    }
    return add_type(name, t, handle);
}

EXPORT int RfcInstallStructure(const char *name, RFC_TYPE_ELEMENT *el, int entries, int *handle)
{
    return RfcInstallStructure2(name, el, entries, handle);
}

/* installs both layouts: c1 (one byte a character) and c2 (UTF-16), chosen per connection */
EXPORT int RfcInstallUnicodeStructure(const char *name, RFC_UNICODE_TYPE_ELEMENT *el, int entries,
                                      int flag, void *identifier, int *handle)
{
    (void)flag; (void)identifier;
    if (!handle || entries < 0 || (entries && !el))
        return set_err(RFC_INVALID_PARAMETER, E_PROGRAM, NULL, "RfcInstallUnicodeStructure: invalid arguments");
    rtype_t *t = calloc(1, sizeof *t);
    t->n = entries;
    t->f = calloc(entries ? entries : 1, sizeof(fld_t));
    for (int i = 0; i < entries; i++) {
        fld_t *f = &t->f[i];
        int k = 0;
        for (const uint16_t *w = el[i].name; w && *w && k < 30; w++) f->name[k++] = (char)*w;
        f->type = el[i].type; f->dec = el[i].decimals;
        f->len[0] = el[i].c1_length; f->off[0] = el[i].c1_offset;
        f->len[1] = el[i].c2_length; f->off[1] = el[i].c2_offset;
    }
    return add_type(name, t, handle);
}

EXPORT int RfcGetStructureInfoFlat(int h, const char *name, int install, int *cntHeads, void **heads,
                                   int *cntFields, void **fields, int *kind, int *b1, int *b2, int *b4,
                                   void **sid, int *typeHandle, char **exception)
{
    (void)h; (void)install;
    int *ints[] = { cntHeads, cntFields, kind, b1, b2, b4, typeHandle };
    for (int i = 0; i < 7; i++) if (ints[i]) *ints[i] = 0;
    if (heads) *heads = NULL;
    if (fields) *fields = NULL;
    if (sid) *sid = NULL;
    if (exception) *exception = NULL;
    return set_err(RFC_FAILURE, E_PROGRAM, "NOT_SUPPORTED",
                   "RfcGetStructureInfoFlat(%s) is not available in this stand-in library", name ? name : "");
}

/* ---- internal tables: rows contiguous, in memory below 2 GB ---- */
typedef struct { unsigned leng, n, cap; uint8_t *rows; size_t mapsz; } tab_t;
#define MAXTAB 65536
static tab_t *tabs[MAXTAB];
static int tab_next;

static void *low_alloc(size_t sz)
{
    void *p;
#ifdef MAP_32BIT
    p = mmap(NULL, sz, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_32BIT, -1, 0);
#else
    p = mmap((void *)0x40000000, sz, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
    if (p != MAP_FAILED && (uintptr_t)p + sz > 0x7fffffffu) { munmap(p, sz); p = MAP_FAILED; }
#endif
    return p == MAP_FAILED ? NULL : p;
}

static tab_t *get_tab(int h)
{
    return (h >= 1 && h <= MAXTAB) ? tabs[h - 1] : NULL;
}

EXPORT int ItCreate(const char *name, int leng, int occu, int memo)
{
    (void)name; (void)occu; (void)memo;
    if (leng < 0) return set_err(0, E_PROGRAM, NULL, "ItCreate: negative row length");
    tab_t *t = calloc(1, sizeof *t);
    t->leng = leng ? leng : 1;
    LOCK();
    for (int i = 0; i < MAXTAB; i++) {
        int k = (tab_next + i) % MAXTAB;
        if (!tabs[k]) {
            tabs[k] = t;
            tab_next = k + 1;
            UNLOCK();
            return k + 1;
        }
    }
    UNLOCK();
    free(t);
    return set_err(0, E_RESOURCE, NULL, "ItCreate: too many tables");
}

EXPORT int ItFree(int h)
{
    tab_t *t = get_tab(h);
    if (!t) return set_err(1, E_PROGRAM, NULL, "invalid table handle %d", h);
    t->n = 0;
    return 0;
}

EXPORT int ItDelete(int h)
{
    tab_t *t = get_tab(h);
    if (!t) return set_err(1, E_PROGRAM, NULL, "invalid table handle %d", h);
    LOCK();
    tabs[h - 1] = NULL;
    UNLOCK();
    if (t->rows) munmap(t->rows, t->mapsz);
    free(t);
    return 0;
}

EXPORT int ItFill(int h)
{
    tab_t *t = get_tab(h);
    return t ? (int)t->n : 0;
}

EXPORT int ItLeng(int h)
{
    tab_t *t = get_tab(h);
    return t ? (int)t->leng : 0;
}

EXPORT void *ItGetLine(int h, int line)
{
    tab_t *t = get_tab(h);
    if (!t || line < 1 || (unsigned)line > t->n) return NULL;
    return t->rows + (size_t)(line - 1) * t->leng;
}

/* inserts an empty (zeroed) row before row `line` (1-based; n+1 appends) */
static void *it_ins(tab_t *t, unsigned line)
{
    if (t->n == t->cap) {
        unsigned cap = t->cap ? t->cap * 2 : 16;
        size_t sz = ((size_t)cap * t->leng + 4095) & ~(size_t)4095;
        uint8_t *p = low_alloc(sz);
        if (!p) return NULL;
        if (t->rows) { memcpy(p, t->rows, (size_t)t->n * t->leng); munmap(t->rows, t->mapsz); }
        t->rows = p; t->mapsz = sz; t->cap = cap;
    }
    uint8_t *at = t->rows + (size_t)(line - 1) * t->leng;
    memmove(at + t->leng, at, (size_t)(t->n - (line - 1)) * t->leng);
    memset(at, 0, t->leng);
    t->n++;
    return at;
}

EXPORT void *ItInsLine(int h, int line)
{
    tab_t *t = get_tab(h);
    if (!t || line < 1 || (unsigned)line > t->n + 1) return NULL;
    return it_ins(t, line);
}

EXPORT int ItAppLine(int h)
{
    tab_t *t = get_tab(h);
    if (!t) return set_err(0, E_PROGRAM, NULL, "invalid table handle %d", h);
    void *p = it_ins(t, t->n + 1);
    if (!p) return set_err(0, E_RESOURCE, NULL, "no memory below 2 GB for table rows");
    return (int)(intptr_t)p;
}

EXPORT int ItDelLine(int h, int line)
{
    tab_t *t = get_tab(h);
    if (!t || line < 1 || (unsigned)line > t->n) return 1;
    uint8_t *at = t->rows + (size_t)(line - 1) * t->leng;
    memmove(at, at + t->leng, (size_t)(t->n - line) * t->leng);
    t->n--;
    return 0;
}

/* ---- BCD ---- */
EXPORT int RfcConvertCharToBcd(const char *text, int in_len, int *decimals, void *bcd, int out_len)
{
    char ip[64], fp[64], dig[132];
    int ni = 0, nf = 0, neg = 0, dot = 0, n = 0, k;
    if (!text || !bcd || out_len <= 0) return 1;
    const char *s = text, *e = text + (in_len >= 0 ? strnlen(text, in_len) : strlen(text));
    for (; s < e; s++) {
        char ch = *s;
        if (ch == ' ' || ch == '+') continue;
        if (ch == '-') { neg = 1; continue; }
        if (ch == '.') { if (dot++) return 1; continue; }
        if (!isdigit((unsigned char)ch)) return 1;
        if (dot) { if (nf < 60) fp[nf++] = ch; }
        else { if (ni >= 60) return 1; ip[ni++] = ch; }
    }
    int d = (decimals && *decimals >= 0) ? *decimals : nf;
    if (d > 60) d = 60;
    if (decimals) *decimals = d;
    for (k = 0; k < ni; k++) dig[n++] = ip[k];
    for (k = 0; k < d; k++) dig[n++] = k < nf ? fp[k] : '0';
    if (nf > d && fp[d] >= '5') {                 /* round half away from zero */
        for (k = n - 1; k >= 0; k--) {
            if (dig[k] == '9') dig[k] = '0';
            else { dig[k]++; break; }
        }
        if (k < 0) { memmove(dig + 1, dig, n); dig[0] = '1'; n++; }
    }
    int st = 0;
    while (st < n && dig[st] == '0') st++;
    int nd = n - st;
    if (nd > 2 * out_len - 1) return 1;
    uint8_t *b = bcd;
    memset(b, 0, out_len);
    for (int j = 0; j < nd; j++) {
        int nib = 2 * out_len - 2 - j, v = dig[n - 1 - j] - '0';
        b[nib / 2] |= (nib & 1) ? v : v << 4;
    }
    b[out_len - 1] |= (neg && nd > 0) ? 0x0D : 0x0C;
    return 0;
}

EXPORT int RfcConvertBcdToChar(const void *bcd, int in_len, int decimals, char *out, int out_len)
{
    const uint8_t *b = bcd;
    char dig[80], t[100];
    int n = 0, bad = 0, k = 0, nz = 0;
    if (!bcd || !out || in_len <= 0 || in_len > 39) { if (out && out_len > 0) out[0] = 0; return 1; }
    for (int i = 0; i < 2 * in_len - 1; i++) {
        int v = (i & 1) ? b[i / 2] & 15 : b[i / 2] >> 4;
        if (v > 9) { bad = 1; v = 0; }
        nz |= v;
        dig[n++] = (char)('0' + v);
    }
    int sign = b[in_len - 1] & 15;
    if (decimals < 0) decimals = 0;
    if (decimals > 60) decimals = 60;
    int ilen = n - decimals, st = 0;
    while (st < ilen - 1 && dig[st] == '0') st++;
    if (nz && (sign == 0x0D || sign == 0x0B)) t[k++] = '-';
    if (ilen <= 0) t[k++] = '0';
    for (int i = st; i < ilen; i++) t[k++] = dig[i];
    if (decimals > 0) {
        t[k++] = '.';
        for (int i = ilen; i < n; i++) t[k++] = i < 0 ? '0' : dig[i];
    }
    t[k] = 0;
    if (k + 1 > out_len) { if (out_len > 0) out[0] = 0; return 1; }
    memcpy(out, t, k + 1);
    return bad;
}

/* ---- TIDs ---- */
EXPORT int RfcCreateLocalTransID(char *tid)
{
    static uint32_t rnd;
    static uint64_t seq;
    if (!tid) return set_err(RFC_INVALID_PARAMETER, E_PROGRAM, NULL, "RfcCreateLocalTransID: no buffer");
    LOCK();
    if (!seq) {
        int fd = open("/dev/urandom", O_RDONLY);
        if (fd < 0 || read(fd, &rnd, sizeof rnd) != sizeof rnd) rnd = (uint32_t)time(NULL) ^ (uint32_t)getpid() << 16;
        if (fd >= 0) close(fd);
        seq = (uint64_t)time(NULL) << 20;
    }
    uint64_t s = ++seq;
    UNLOCK();
    snprintf(tid, 25, "%08X%016llX", rnd, (unsigned long long)s);
    return RFC_OK;
}

/* 'N' + 23 characters of 6 bits: the 128 GUID bits after 10 leading zero bits */
static const char A64[] = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz-_";

EXPORT int RfcGuidToTid(const void *guid, char *tid)
{
    const uint8_t *g = guid;
    if (!g || !tid) return set_err(RFC_INVALID_PARAMETER, E_PROGRAM, NULL, "RfcGuidToTid: null argument");
    tid[0] = 'N';
    for (int i = 0; i < 23; i++) {
        int v = 0;
        for (int k = 0; k < 6; k++) {
            int bit = i * 6 + k - 10;
            v = v << 1 | (bit < 0 ? 0 : (g[bit / 8] >> (7 - bit % 8)) & 1);
        }
        tid[1 + i] = A64[v];
    }
    tid[24] = 0;
    return RFC_OK;
}

EXPORT int RfcTidToGuid(const char *tid, void *guid)
{
    uint8_t g[16] = { 0 };
    if (!tid || !guid || tid[0] != 'N' || strnlen(tid, 25) < 24)
        return set_err(RFC_INVALID_PARAMETER, E_PROGRAM, NULL, "RfcTidToGuid: not a TID made from a GUID");
    for (int i = 0; i < 23; i++) {
        const char *p = tid[1 + i] ? strchr(A64, tid[1 + i]) : NULL;
        if (!p) return set_err(RFC_INVALID_PARAMETER, E_PROGRAM, NULL, "RfcTidToGuid: invalid character in TID");
        int v = (int)(p - A64);
        for (int k = 0; k < 6; k++) {
            int bit = i * 6 + k - 10, x = (v >> (5 - k)) & 1;
            if (bit < 0 && x) return set_err(RFC_INVALID_PARAMETER, E_PROGRAM, NULL, "RfcTidToGuid: TID out of range");
            if (bit >= 0 && x) g[bit / 8] |= 0x80 >> (bit % 8);
        }
    }
    memcpy(guid, g, 16);
    return RFC_OK;
}

/* ---- strings ---- */
EXPORT void *RfcAllocString(int len) { return calloc(1, (len > 0 ? len : 0) + 1); }
EXPORT void RfcFreeString(void *s) { free(s); }

EXPORT int RfcResizeXString(RFC_XSTRING *x, int length)
{
    if (!x || length < 0) return set_err(RFC_INVALID_PARAMETER, E_PROGRAM, NULL, "RfcResizeXString: invalid arguments");
    void *p = realloc(x->content, length ? length : 1);
    if (!p) return set_err(RFC_FAILURE, E_RESOURCE, NULL, "RfcResizeXString: out of memory");
    if (length > x->length) memset((char *)p + x->length, 0, length - x->length);
    x->content = p;
    x->length = length;
    return RFC_OK;
}

/* upper case, blanks trimmed; returns 0, or 1 when the result does not fit */
EXPORT int RfcNormalizeTabOrFldName(const char *org, int orgsize, char *out, int outsize)
{
    if (!org || !out || outsize <= 0) return 1;
    size_t n = orgsize >= 0 ? strnlen(org, orgsize) : strlen(org);
    while (n && org[n - 1] == ' ') n--;
    while (n && *org == ' ') { org++; n--; }
    if ((int)n + 1 > outsize) { out[0] = 0; return 1; }
    for (size_t i = 0; i < n; i++) out[i] = (char)toupper((unsigned char)org[i]);
    out[n] = 0;
    return 0;
}

/* ---- code pages: 1100 (cp1252) and 4103 (UTF-16LE) <-> UTF-8 on the wire ---- */
static const uint16_t CP1252[32] = { 0x20AC, 0x81, 0x201A, 0x0192, 0x201E, 0x2026, 0x2020, 0x2021,
    0x02C6, 0x2030, 0x0160, 0x2039, 0x0152, 0x8D, 0x017D, 0x8F, 0x90, 0x2018, 0x2019, 0x201C,
    0x201D, 0x2022, 0x2013, 0x2014, 0x02DC, 0x2122, 0x0161, 0x203A, 0x0153, 0x9D, 0x017E, 0x0178 };

static void b_cp(buf_t *b, uint32_t c)
{
    uint8_t u[4];
    if (c < 0x80) { b_u8(b, c); return; }
    if (c < 0x800) { u[0] = 0xC0 | c >> 6; u[1] = 0x80 | (c & 63); b_put(b, u, 2); return; }
    if (c < 0x10000) { u[0] = 0xE0 | c >> 12; u[1] = 0x80 | (c >> 6 & 63); u[2] = 0x80 | (c & 63); b_put(b, u, 3); return; }
    u[0] = 0xF0 | c >> 18; u[1] = 0x80 | (c >> 12 & 63); u[2] = 0x80 | (c >> 6 & 63); u[3] = 0x80 | (c & 63);
    b_put(b, u, 4);
}

static uint32_t utf8_next(const uint8_t **pp, const uint8_t *e)
{
    const uint8_t *p = *pp;
    uint32_t c = *p++;
    int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
    if (c >= 0x80 && !more) { *pp = p; return 0xFFFD; }
    c &= more == 3 ? 7 : more == 2 ? 15 : more == 1 ? 31 : 127;
    while (more-- && p < e && (*p & 0xC0) == 0x80) c = c << 6 | (*p++ & 63);
    *pp = p;
    return c;
}

typedef struct conn conn_t;
static int conn_unicode(conn_t *c);

/* memory (connection's code page) -> UTF-8; CHAR loses its trailing blanks */
static void read_text(conn_t *c, unsigned type, unsigned len, const uint8_t *a, buf_t *b)
{
    size_t start = b->n;
    if (conn_unicode(c)) {
        for (unsigned i = 0; i + 1 < len; i += 2) {
            uint32_t u = a[i] | a[i + 1] << 8;
            if (u >= 0xD800 && u < 0xDC00 && i + 3 < len) {
                uint32_t l = a[i + 2] | a[i + 3] << 8;
                if (l >= 0xDC00 && l < 0xE000) { u = 0x10000 + ((u - 0xD800) << 10) + (l - 0xDC00); i += 2; }
            }
            b_cp(b, u ? u : ' ');
        }
    } else {
        for (unsigned i = 0; i < len; i++) {
            uint32_t u = a[i];
            b_cp(b, !u ? ' ' : (u >= 0x80 && u < 0xA0) ? CP1252[u - 0x80] : u);
        }
    }
    if (type == T_CHAR)
        while (b->n > start && b->p[b->n - 1] == ' ') b->p[--b->n] = 0;
}

/* UTF-8 -> memory: CHAR padded with blanks, NUM right-aligned with zeros, DATE/TIME padded with '0' */
static void write_text(conn_t *c, unsigned type, unsigned len, uint8_t *a, const uint8_t *s, size_t n)
{
    int uni = conn_unicode(c);
    unsigned cap = uni ? len / 2 : len, k = 0, cnt = 0;
    const uint8_t *p = s, *e = s + n;
    uint16_t pad = type == T_CHAR ? ' ' : '0';
    while (p < e) { utf8_next(&p, e); cnt++; }
    if (type == T_NUM) while (cnt + k < cap) { if (uni) { a[2 * k] = '0'; a[2 * k + 1] = 0; } else a[k] = '0'; k++; }
    for (p = s; p < e && k < cap;) {
        uint32_t u = utf8_next(&p, e);
        if (uni) {
            if (u >= 0x10000) {
                if (k + 2 > cap) break;
                u -= 0x10000;
                a[2 * k] = (0xD800 + (u >> 10)) & 255; a[2 * k + 1] = (0xD800 + (u >> 10)) >> 8; k++;
                u = 0xDC00 + (u & 0x3FF);
            }
            a[2 * k] = u & 255; a[2 * k + 1] = u >> 8;
        } else {
            uint8_t o = '?';
            if (u < 0x80 || (u >= 0xA0 && u < 0x100)) o = (uint8_t)u;
            else for (int j = 0; j < 32; j++) if (CP1252[j] == u) o = (uint8_t)(0x80 + j);
            a[k] = o;
        }
        k++;
    }
    for (; k < cap; k++) { if (uni) { a[2 * k] = (uint8_t)pad; a[2 * k + 1] = 0; } else a[k] = (uint8_t)pad; }
    if (uni && (len & 1)) a[len - 1] = 0;
}

/* ---- connections ---- */
struct conn {
    int used, fd, unicode, dead, server;
    int waiting;                         /* a request of ours still awaits its final answer */
    char sysid[9], host[101], sysnr[3], pcp[5], own_cp[5], rel[5], kernel[5];
    char *ticket;
    char exc[34];                        /* last ABAP exception name: stays valid */
    uint8_t *in;                         /* frame of the incoming call being served */
    const uint8_t *in_fields, *in_end;
    char in_name[31], in_tid[25];
    int in_kind, answered;               /* answered: 0 not yet, 1 data, 2 error */
    buf_t pending;                       /* tRFC answer kept until commit/rollback */
};
#define MAXCONN 1024
static conn_t conns[MAXCONN];
static int conn_next;

static int conn_unicode(conn_t *c) { return c && c->unicode; }

static conn_t *get_conn(int h)
{
    if (h < 1 || h > MAXCONN || !conns[h - 1].used) return NULL;
    return &conns[h - 1];
}

#define CONN_OR_FAIL(c, h) conn_t *c = get_conn(h); \
    if (!c) return set_err(RFC_INVALID_HANDLE, E_PROGRAM, NULL, "invalid RFC handle %d", h)

static int comm_fail(conn_t *c, const char *what)
{
    if (c && !c->dead) { c->dead = 1; if (c->fd >= 0) close(c->fd); c->fd = -1; }
    return set_err(RFC_FAILURE, E_COMMUNICATION, NULL, "connection to partner broken (%s)", what);
}

static int send_all(int fd, const uint8_t *p, size_t n)
{
    while (n) {
        ssize_t k = send(fd, p, n, MSG_NOSIGNAL);
        if (k < 0 && errno == EINTR) continue;
        if (k <= 0) return -1;
        p += k; n -= k;
    }
    return 0;
}

static int recv_all(int fd, uint8_t *p, size_t n)
{
    while (n) {
        ssize_t k = recv(fd, p, n, 0);
        if (k < 0 && errno == EINTR) continue;
        if (k <= 0) return -1;
        p += k; n -= k;
    }
    return 0;
}

static void msg_begin(buf_t *b, int kind) { memset(b, 0, sizeof *b); b_u32(b, 0); b_u8(b, kind); }

/* sends and frees the message; returns RFC_OK or a communication failure */
static int send_msg(conn_t *c, buf_t *b)
{
    int rc = RFC_OK;
    b_patch(b, 0, (uint32_t)(b->n - 4));
    if (c->dead) rc = set_err(RFC_FAILURE, E_COMMUNICATION, NULL, "connection is closed");
    else if (send_all(c->fd, b->p, b->n)) rc = comm_fail(c, "send");
    free(b->p);
    memset(b, 0, sizeof *b);
    return rc;
}

static int recv_msg(conn_t *c, uint8_t **f, size_t *n)
{
    uint8_t h[4];
    if (c->dead) return set_err(RFC_FAILURE, E_COMMUNICATION, NULL, "connection is closed");
    if (recv_all(c->fd, h, 4)) return comm_fail(c, "receive");
    *n = h[0] | h[1] << 8 | h[2] << 16 | (size_t)h[3] << 24;
    if (*n < 1 || *n > (1u << 30)) return comm_fail(c, "bad frame");
    *f = malloc(*n + 1);
    if (recv_all(c->fd, *f, *n)) { free(*f); return comm_fail(c, "receive"); }
    return RFC_OK;
}

static void put_error(buf_t *b, int group, const char *key, const char *msg)
{
    msg_begin(b, 'X');
    b_u32(b, group);
    b_cstr(b, key);
    b_cstr(b, msg);
}

/* ---- values: memory <-> wire ---- */
static void pname(const char *name, unsigned nlen, size_t *k) { *k = name ? strnlen(name, nlen) : 0; }

static void enc_value(buf_t *b, conn_t *c, unsigned type, unsigned len, unsigned dec, const uint8_t *a);

static void enc_struct(buf_t *b, conn_t *c, rtype_t *t, const uint8_t *a)
{
    int u = conn_unicode(c);
    b_u32(b, t->n);
    for (int i = 0; i < t->n; i++) {
        fld_t *f = &t->f[i];
        b_cstr(b, f->name);
        enc_value(b, c, f->type, f->len[u], f->dec, a + f->off[u]);
    }
}

static void enc_value(buf_t *b, conn_t *c, unsigned type, unsigned len, unsigned dec, const uint8_t *a)
{
    int32_t i = 0;
    rtype_t *t;
    char txt[100];
    b_u8(b, type < TYPE_BASE ? type : T_STRUCT);
    size_t at = b->n;
    b_u32(b, 0);
    switch (type) {
    case T_CHAR: case T_NUM: case T_DATE: case T_TIME: read_text(c, type, len, a, b); break;
    case T_BCD: RfcConvertBcdToChar(a, len, dec, txt, sizeof txt); b_put(b, txt, strlen(txt)); break;
    case T_INT: memcpy(&i, a, 4); b_put(b, &i, 4); break;
    case T_INT2: { int16_t s; memcpy(&s, a, 2); i = s; b_put(b, &i, 4); break; }
    case T_INT1: i = a[0]; b_put(b, &i, 4); break;
    case T_FLOAT: b_put(b, a, 8); break;
    case T_BYTE: b_put(b, a, len); break;
    case T_STRING: case T_XML: { const char *s = *(char *const *)a; if (s) b_put(b, s, strlen(s)); break; }
    case T_XSTRING: { const RFC_XSTRING *x = (const void *)a; if (x->content && x->length > 0) b_put(b, x->content, x->length); break; }
    default: if ((t = get_type(type))) enc_struct(b, c, t, a); else b_u32(b, 0); break;
    }
    b_patch(b, at, (uint32_t)(b->n - at - 4));
}

static void enc_params(buf_t *b, conn_t *c, RFC_PARAMETER *p, uint32_t *cnt)
{
    for (; p && p->nlen; p++) {
        size_t k;
        pname(p->name, p->nlen, &k);
        b_str(b, p->name, k);
        enc_value(b, c, p->type, p->leng, 0, p->addr);
        ++*cnt;
    }
}

static void enc_tables(buf_t *b, conn_t *c, RFC_TABLE *t, uint32_t *cnt)
{
    for (; t && t->nlen; t++) {
        size_t k;
        tab_t *it = get_tab(t->ithandle);
        pname(t->name, t->nlen, &k);
        b_str(b, t->name, k);
        b_u8(b, T_ITAB);
        size_t at = b->n;
        b_u32(b, 0);
        b_u32(b, it ? it->n : 0);
        for (unsigned r = 0; it && r < it->n; r++)
            enc_value(b, c, t->type, it->leng, 0, it->rows + (size_t)r * it->leng);
        b_patch(b, at, (uint32_t)(b->n - at - 4));
        ++*cnt;
    }
}

static int is_text_tag(int tag)
{
    return tag == T_CHAR || tag == T_DATE || tag == T_TIME || tag == T_NUM || tag == T_BCD || tag == T_STRING || tag == T_XML;
}

/* any scalar value as text, zero-terminated in b */
static void val_text(const val_t *v, buf_t *b)
{
    char t[64];
    int32_t i;
    double d;
    b->n = 0;
    b_put(b, "", 0);
    if (v->tag == T_INT || v->tag == T_INT2 || v->tag == T_INT1) {
        memcpy(&i, v->p, v->n >= 4 ? 4 : 0);
        if (v->n < 4) i = 0;
        snprintf(t, sizeof t, "%d", i);
        b_put(b, t, strlen(t));
    } else if (v->tag == T_FLOAT && v->n == 8) {
        memcpy(&d, v->p, 8);
        snprintf(t, sizeof t, "%.17g", d);
        b_put(b, t, strlen(t));
    } else if (v->tag != T_STRUCT && v->tag != T_ITAB) b_put(b, v->p, v->n);
}

static void init_value(conn_t *c, unsigned type, unsigned len, uint8_t *a)
{
    rtype_t *t;
    int u = conn_unicode(c);
    switch (type) {
    case T_CHAR: case T_NUM: case T_DATE: case T_TIME: write_text(c, type, len, a, (const uint8_t *)"", 0); break;
    case T_BCD: memset(a, 0, len); if (len) a[len - 1] = 0x0C; break;
    case T_STRING: case T_XML: *(char **)a = NULL; break;
    case T_XSTRING: ((RFC_XSTRING *)a)->length = 0; ((RFC_XSTRING *)a)->content = NULL; break;
    default:
        if ((t = get_type(type))) { for (int i = 0; i < t->n; i++) init_value(c, t->f[i].type, t->f[i].len[u], a + t->f[i].off[u]); }
        else memset(a, 0, len);
    }
}

static void dec_value(conn_t *c, unsigned type, unsigned len, unsigned dec, uint8_t *a, const val_t *v)
{
    buf_t s = { 0 };
    rtype_t *t;
    int32_t i;
    int d = (int)dec;
    double f;
    if (!v) { init_value(c, type, len, a); return; }
    if (type < TYPE_BASE && type != T_BYTE && type != T_XSTRING) val_text(v, &s);
    switch (type) {
    case T_CHAR: case T_NUM: case T_DATE: case T_TIME: write_text(c, type, len, a, s.p, s.n); break;
    case T_BCD: if (RfcConvertCharToBcd((char *)s.p, (int)s.n, &d, a, len)) init_value(c, type, len, a); break;
    case T_INT: case T_INT2: case T_INT1:
        if (v->tag == T_INT || v->tag == T_INT2 || v->tag == T_INT1) { i = 0; if (v->n >= 4) memcpy(&i, v->p, 4); }
        else i = (int32_t)strtod((char *)s.p, NULL);
        if (type == T_INT) memcpy(a, &i, 4);
        else if (type == T_INT2) { int16_t h = (int16_t)i; memcpy(a, &h, 2); }
        else a[0] = (uint8_t)i;
        break;
    case T_FLOAT:
        if (v->tag == T_FLOAT && v->n == 8) memcpy(&f, v->p, 8);
        else f = strtod((char *)s.p, NULL);
        memcpy(a, &f, 8);
        break;
    case T_BYTE:
        memset(a, 0, len);
        if (v->tag != T_STRUCT && v->tag != T_ITAB) memcpy(a, v->p, v->n < len ? v->n : len);
        break;
    case T_STRING: case T_XML: {
        char *p = malloc(s.n + 1);
        memcpy(p, s.p, s.n + 1);
        *(char **)a = p;
        break;
    }
    case T_XSTRING: {
        RFC_XSTRING *x = (void *)a;
        x->length = (int)v->n;
        x->content = malloc(v->n ? v->n : 1);
        if (v->n) memcpy(x->content, v->p, v->n);
        break;
    }
    default:
        if (!(t = get_type(type))) break;
        if (v->tag != T_STRUCT) { init_value(c, type, len, a); break; }
        for (int k = 0; k < t->n; k++) {
            fld_t *fl = &t->f[k];
            val_t fv;
            int u = conn_unicode(c), found = find_field(v->p, v->p + v->n, fl->name, strlen(fl->name), &fv);
            dec_value(c, fl->type, fl->len[u], fl->dec, a + fl->off[u], found ? &fv : NULL);
        }
    }
    free(s.p);
}

static void fill_params(conn_t *c, RFC_PARAMETER *p, const uint8_t *list, const uint8_t *end, int init_missing)
{
    for (; p && p->nlen; p++) {
        val_t v;
        size_t k;
        pname(p->name, p->nlen, &k);
        if (!p->addr) continue;
        if (find_field(list, end, p->name, k, &v)) dec_value(c, p->type, p->leng, 0, p->addr, &v);
        else if (init_missing) init_value(c, p->type, p->leng, p->addr);
    }
}

static void fill_tables(conn_t *c, RFC_TABLE *t, const uint8_t *list, const uint8_t *end)
{
    for (; t && t->nlen; t++) {
        val_t v, row;
        size_t k;
        pname(t->name, t->nlen, &k);
        if (!find_field(list, end, t->name, k, &v) || v.tag != T_ITAB) continue;
        if (!get_tab(t->ithandle)) t->ithandle = ItCreate(t->name, t->leng, 0, 0);
        else ItFree(t->ithandle);
        tab_t *it = get_tab(t->ithandle);
        if (!it) continue;
        rd_t r = { v.p, v.p + v.n, 0 };
        uint32_t n = r_u32(&r);
        for (uint32_t i = 0; i < n && r_val(&r, &row); i++) {
            uint8_t *line = it_ins(it, it->n + 1);
            if (line) dec_value(c, t->type, it->leng, 0, line, &row);
        }
    }
}

/* ---- calls ---- */
static int handle_reply(conn_t *c, RFC_PARAMETER *imp, RFC_PARAMETER *chg, RFC_TABLE *tab, const char **exc);
static int answer(conn_t *c, buf_t *b, int how);

/* a request whose answer was never read (e.g. a callback refused without RfcReceive): refuse
   further callbacks and drop its answer, keeping the error record as it was */
static void drain(conn_t *c)
{
    RFC_ERROR_INFO_EX keep = last_err;
    buf_t b;
    while (c->waiting && !c->dead) {
        if (c->in && c->in_kind == 'C' && !c->answered) {
            put_error(&b, E_SYSTEM, "CALLBACK_NOT_SERVED", "the caller did not serve the callback");
            answer(c, &b, 2);
        }
        handle_reply(c, NULL, NULL, NULL, NULL);
    }
    last_err = keep;
}

static int send_req(conn_t *c, buf_t *b)
{
    drain(c);
    int rc = send_msg(c, b);
    c->waiting = !rc;
    return rc;
}

static int send_call(conn_t *c, int kind, const char *tid, const char *qname, int qcount, const char *fn,
                     RFC_PARAMETER *p1, RFC_PARAMETER *p2, RFC_TABLE *tabs_)
{
    buf_t b;
    uint32_t cnt = 0;
    msg_begin(&b, kind);
    if (tid) b_str(&b, tid, strnlen(tid, 24));
    if (kind == 'q') { b_cstr(&b, qname); b_u32(&b, (uint32_t)qcount); }
    b_cstr(&b, fn);
    size_t at = b.n;
    b_u32(&b, 0);
    enc_params(&b, c, p1, &cnt);
    enc_params(&b, c, p2, &cnt);
    enc_tables(&b, c, tabs_, &cnt);
    b_patch(&b, at, cnt);
    return send_req(c, &b);
}

static void set_incoming(conn_t *c, uint8_t *f, size_t n)
{
    rd_t r = { f + 1, f + n, 0 };
    free(c->in);
    c->in = f;
    c->in_kind = f[0];
    c->in_tid[0] = 0;
    if (f[0] == 'T' || f[0] == 'q' || f[0] == 'F') r_str(&r, c->in_tid, sizeof c->in_tid);
    if (f[0] == 'q') { uint32_t k = r_u32(&r); r_take(&r, k); r_u32(&r); }
    c->in_name[0] = 0;
    if (f[0] != 'F' && f[0] != 'K') r_str(&r, c->in_name, sizeof c->in_name);
    c->in_fields = r.p;
    c->in_end = f + n;
    c->answered = 0;
    free(c->pending.p);
    memset(&c->pending, 0, sizeof c->pending);
}

/* reads the answer to a call: result, error, or a callback (RFC_CALL) */
static int handle_reply(conn_t *c, RFC_PARAMETER *imp, RFC_PARAMETER *chg, RFC_TABLE *tab, const char **exc)
{
    uint8_t *f;
    size_t n;
    char key[33], msg[513];
    if (exc) *exc = NULL;
    int rc = recv_msg(c, &f, &n);
    c->waiting = 0;
    if (rc) return rc;
    rd_t r = { f + 1, f + n, 0 };
    switch (f[0]) {
    case 'R':
        fill_params(c, imp, r.p, r.e, 1);
        fill_params(c, chg, r.p, r.e, 0);
        fill_tables(c, tab, r.p, r.e);
        free(f);
        return RFC_OK;
    case 'X': {
        int g = (int)r_u32(&r);
        r_str(&r, key, sizeof key);
        r_str(&r, msg, sizeof msg);
        free(f);
        if (g == E_ABAP) {
            snprintf(c->exc, sizeof c->exc, "%s", key);
            if (exc) *exc = c->exc;
            return set_err(RFC_EXCEPTION, g, key, "%s", msg);
        }
        return set_err(g == E_SYSTEM ? RFC_SYS_EXCEPTION : RFC_FAILURE, g, key, "%s", msg);
    }
    case 'C':
        set_incoming(c, f, n);
        c->waiting = 1;
        return RFC_CALL;
    default:
        rc = f[0];
        free(f);
        return set_err(RFC_FAILURE, E_PROTOCOL, NULL, "unexpected frame '%c' from partner", rc);
    }
}

EXPORT int RfcCallReceive(int h, const char *fn, RFC_PARAMETER *exp, RFC_PARAMETER *imp, RFC_TABLE *tab, const char **exc)
{
    if (exc) *exc = NULL;
    CONN_OR_FAIL(c, h);
    int rc = send_call(c, 'C', NULL, NULL, 0, fn, exp, NULL, tab);
    return rc ? rc : handle_reply(c, imp, NULL, tab, exc);
}

EXPORT int RfcCallReceiveEx(int h, const char *fn, RFC_PARAMETER *exp, RFC_PARAMETER *imp, RFC_PARAMETER *chg,
                            RFC_TABLE *tab, char **exc)
{
    const char *e = NULL;
    if (exc) *exc = NULL;
    CONN_OR_FAIL(c, h);
    int rc = send_call(c, 'C', NULL, NULL, 0, fn, exp, chg, tab);
    if (!rc) rc = handle_reply(c, imp, chg, tab, &e);
    if (exc) *exc = (char *)e;           /* the library's own buffer, as for RfcCallReceive */
    return rc;
}

EXPORT int RfcCall(int h, const char *fn, RFC_PARAMETER *params, RFC_TABLE *tab)
{
    CONN_OR_FAIL(c, h);
    return send_call(c, 'C', NULL, NULL, 0, fn, params, NULL, tab);
}

EXPORT int RfcReceive(int h, RFC_PARAMETER *params, RFC_TABLE *tab, const char **exc)
{
    if (exc) *exc = NULL;
    CONN_OR_FAIL(c, h);
    return handle_reply(c, params, NULL, tab, exc);
}

static int trans_call(conn_t *c, int kind, const char *fn, RFC_PARAMETER *exp, RFC_TABLE *tab,
                      const char *qname, int qcount, const char *tid)
{
    if (!tid || !*tid) return set_err(RFC_NO_TID, E_PROGRAM, NULL, "no transaction ID given");
    int rc = send_call(c, kind, tid, qname, qcount, fn, exp, NULL, tab);
    return rc ? rc : handle_reply(c, NULL, NULL, NULL, NULL);
}

EXPORT int RfcIndirectCallEx(int h, const char *fn, RFC_PARAMETER *exp, RFC_TABLE *tab, const char *tid)
{
    CONN_OR_FAIL(c, h);
    return trans_call(c, 'T', fn, exp, tab, NULL, 0, tid);
}

EXPORT int RfcQueueInsert(int h, const char *fn, RFC_PARAMETER *exp, RFC_TABLE *tab, const char *qname,
                          int qcount, const char *tid)
{
    CONN_OR_FAIL(c, h);
    if (!qname || !*qname) return set_err(RFC_FAILURE, E_PROGRAM, NULL, "RfcQueueInsert: no queue name");
    return trans_call(c, 'q', fn, exp, tab, qname, qcount, tid);
}

EXPORT int RfcConfirmTransID(int h, const char *tid)
{
    buf_t b;
    CONN_OR_FAIL(c, h);
    if (!tid || !*tid) return set_err(RFC_NO_TID, E_PROGRAM, NULL, "no transaction ID given");
    msg_begin(&b, 'F');
    b_str(&b, tid, strnlen(tid, 24));
    int rc = send_req(c, &b);
    return rc ? rc : handle_reply(c, NULL, NULL, NULL, NULL);
}

/* ---- open, attributes, close ---- */
typedef struct { char k[32]; char v[2048]; } kv_t;

static int parse_kv(const char *s, kv_t *kv, int max)
{
    int n = 0;
    while (s && *s && n < max) {
        while (*s == ' ' || *s == '\t' || *s == '\r' || *s == '\n') s++;
        if (!*s) break;
        int k = 0, v = 0;
        while (*s && *s != '=' && !isspace((unsigned char)*s)) { if (k < 31) kv[n].k[k++] = (char)toupper((unsigned char)*s); s++; }
        kv[n].k[k] = 0;
        if (*s == '=') {
            s++;
            int q = *s == '"' ? *s++ : 0;
            while (*s && (q ? *s != '"' : !isspace((unsigned char)*s))) { if (v < 2047) kv[n].v[v++] = *s; s++; }
            if (q && *s) s++;
        }
        kv[n].v[v] = 0;
        if (k) n++;
    }
    return n;
}

static const char *kv_get(kv_t *kv, int n, const char *key)
{
    for (int i = 0; i < n; i++)
        if (!strcmp(kv[i].k, key) && kv[i].v[0]) return kv[i].v;
    return NULL;
}

static int svc_port(const char *svc, const char *sysnr)
{
    if (svc) {
        if (!strncasecmp(svc, "sapgw", 5)) return 3300 + atoi(svc + 5);
        if (isdigit((unsigned char)*svc)) return atoi(svc);
    }
    return 3300 + (sysnr ? atoi(sysnr) : 0);
}

static int tcp_connect(const char *host, int port)
{
    struct addrinfo hints = { 0 }, *res = NULL, *ai;
    char ps[16];
    int fd = -1, one = 1;
    hints.ai_family = AF_UNSPEC;
    hints.ai_socktype = SOCK_STREAM;
    snprintf(ps, sizeof ps, "%d", port);
    if (getaddrinfo(host, ps, &hints, &res)) { errno = EHOSTUNREACH; return -1; }
    for (ai = res; ai; ai = ai->ai_next) {
        fd = socket(ai->ai_family, ai->ai_socktype | SOCK_CLOEXEC, ai->ai_protocol);
        if (fd < 0) continue;
        if (!connect(fd, ai->ai_addr, ai->ai_addrlen)) break;
        close(fd);
        fd = -1;
    }
    freeaddrinfo(res);
    if (fd >= 0) setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);
    return fd;
}

static void attr_copy(const uint8_t *l, const uint8_t *e, const char *name, char *out, size_t cap)
{
    val_t v;
    out[0] = 0;
    if (find_field(l, e, name, strlen(name), &v) && is_text_tag(v.tag)) {
        size_t m = v.n < cap - 1 ? v.n : cap - 1;
        memcpy(out, v.p, m);
        out[m] = 0;
    }
}

/* connects, sends a logon ('L') or registration ('G') and reads the answer; returns a handle or 0 */
static int open_conn(const char *host, int port, int kind, kv_t *kv, int n)
{
    int fd = tcp_connect(host, port);
    if (fd < 0)
        return set_err(0, E_COMMUNICATION, NULL, "partner '%s:%d' not reached: %s", host, port, strerror(errno));
    conn_t tmp = { 0 }, *c;
    tmp.fd = fd;
    buf_t b;
    msg_begin(&b, kind);
    b_u32(&b, n);
    for (int i = 0; i < n; i++) {
        b_cstr(&b, kv[i].k);
        b_u8(&b, T_CHAR);
        b_cstr(&b, kv[i].v);
    }
    uint8_t *f = NULL;
    size_t flen;
    if (send_msg(&tmp, &b) || recv_msg(&tmp, &f, &flen)) { if (!tmp.dead) close(fd); return 0; }
    rd_t r = { f + 1, f + flen, 0 };
    if (f[0] != 'A') {
        char key[33], msg[513];
        int g = f[0] == 'X' ? (int)r_u32(&r) : E_PROTOCOL;
        r_str(&r, key, sizeof key);
        r_str(&r, msg, sizeof msg);
        free(f);
        close(fd);
        return set_err(0, g, key, "%s", msg);
    }
    LOCK();
    int h = 0;
    for (int i = 0; i < MAXCONN && !h; i++) {
        int k = (conn_next + i) % MAXCONN;
        if (!conns[k].used) { h = k + 1; conn_next = h; conns[k].used = 1; }
    }
    UNLOCK();
    if (!h) { free(f); close(fd); return set_err(0, E_RESOURCE, NULL, "too many open connections"); }
    c = &conns[h - 1];
    memset(c, 0, sizeof *c);
    c->used = 1;
    c->fd = fd;
    c->server = kind == 'G';
    attr_copy(r.p, r.e, "SYSID", c->sysid, sizeof c->sysid);
    attr_copy(r.p, r.e, "HOST", c->host, sizeof c->host);
    attr_copy(r.p, r.e, "SYSNR", c->sysnr, sizeof c->sysnr);
    attr_copy(r.p, r.e, "CODEPAGE", c->pcp, sizeof c->pcp);
    attr_copy(r.p, r.e, "REL", c->rel, sizeof c->rel);
    attr_copy(r.p, r.e, "KERNEL", c->kernel, sizeof c->kernel);
    strcpy(c->own_cp, "1100");
    val_t v;
    if (find_field(r.p, r.e, "TICKET", 6, &v) && v.n) {
        c->ticket = malloc(v.n + 1);
        memcpy(c->ticket, v.p, v.n);
        c->ticket[v.n] = 0;
    }
    free(f);
    return h;
}

EXPORT int RfcOpenEx(const char *cs, RFC_ERROR_INFO_EX *err)
{
    kv_t *kv = calloc(48, sizeof *kv);   /* 100 KB: kept off the caller's stack */
    int h, n = parse_kv(cs, kv, 48);
    const char *host = kv_get(kv, n, "ASHOST");
    if (kv_get(kv, n, "TPNAME")) {
        const char *gw = kv_get(kv, n, "GWHOST");
        h = open_conn(gw ? gw : host ? host : "localhost", svc_port(kv_get(kv, n, "GWSERV"), kv_get(kv, n, "SYSNR")), 'L', kv, n);
    } else if (!host && kv_get(kv, n, "MSHOST"))
        h = set_err(0, E_PROGRAM, NULL, "load balancing (MSHOST) is not supported here: use ASHOST and SYSNR");
    else
        h = open_conn(host ? host : "localhost", svc_port(NULL, kv_get(kv, n, "SYSNR")), 'L', kv, n);
    free(kv);
    if (!h && err) *err = last_err;
    return h;
}

EXPORT int RfcClose(int h)
{
    conn_t *c = get_conn(h);
    if (!c) return set_err(RFC_INVALID_HANDLE, E_PROGRAM, NULL, "invalid RFC handle %d", h);
    if (c->fd >= 0 && !c->dead) close(c->fd);
    free(c->ticket);
    free(c->in);
    free(c->pending.p);
    LOCK();
    memset(c, 0, sizeof *c);
    c->fd = -1;
    UNLOCK();
    return RFC_OK;
}

EXPORT int RfcGetAttributes(int h, RFC_ATTRIBUTES *a)
{
    CONN_OR_FAIL(c, h);
    if (!a) return set_err(RFC_INVALID_PARAMETER, E_PROGRAM, NULL, "RfcGetAttributes: no buffer");
    memset(a, 0, sizeof *a);
    strcpy(a->sysid, c->sysid);
    strcpy(a->partner_host, c->host);
    strcpy(a->systnr, c->sysnr);
    strcpy(a->own_codepage, c->own_cp);
    strcpy(a->partner_codepage, c->pcp);
    strcpy(a->real_partner_codepage, c->pcp);
    strcpy(a->partner_rel, c->rel);
    strcpy(a->kernel_rel, c->kernel);
    return RFC_OK;
}

EXPORT int RfcSetCodePage(int h, const char *cp)
{
    CONN_OR_FAIL(c, h);
    if (!cp || !*cp) return RFC_OK;
    snprintf(c->own_cp, sizeof c->own_cp, "%s", cp);
    c->unicode = !strcmp(cp, "4103");
    return RFC_OK;
}

EXPORT int RfcCleanupContext(int h)
{
    buf_t b;
    CONN_OR_FAIL(c, h);
    msg_begin(&b, 'K');
    int rc = send_req(c, &b);
    return rc ? rc : handle_reply(c, NULL, NULL, NULL, NULL);
}

EXPORT int RfcGetTicket(int h, char *buf)
{
    CONN_OR_FAIL(c, h);
    if (!buf) return set_err(RFC_INVALID_PARAMETER, E_PROGRAM, NULL, "RfcGetTicket: no buffer");
    if (!c->ticket) return set_err(RFC_FAILURE, E_PROGRAM, "NO_TICKET", "no SSO ticket: the logon did not ask for one (GETSSO2=1)");
    snprintf(buf, 2048, "%s", c->ticket);
    return RFC_OK;
}

/* ---- serving calls: callbacks on a client handle, and registered servers ---- */
typedef struct { char name[31]; RFC_ONCALL f; } func_t;
#define MAXFUNC 512
static func_t funcs[MAXFUNC];
static int nfuncs;
static RFC_ON_TID on_check, on_commit, on_confirm;
static RFC_ON_ROLLBACK on_rollback;
static char *allowed_programs;

EXPORT int RfcInstallFunction(const char *name, RFC_ONCALL f, const char *docu)
{
    (void)docu;
    if (!name || !*name) return set_err(RFC_INVALID_PARAMETER, E_PROGRAM, NULL, "RfcInstallFunction: no name");
    LOCK();
    int i = 0;
    while (i < nfuncs && strcmp(funcs[i].name, name)) i++;
    if (i == MAXFUNC) { UNLOCK(); return set_err(RFC_FAILURE, E_RESOURCE, NULL, "too many functions installed"); }
    if (i == nfuncs) nfuncs++;
    snprintf(funcs[i].name, sizeof funcs[i].name, "%s", name);
    funcs[i].f = f;
    UNLOCK();
    return RFC_OK;
}

static RFC_ONCALL find_func(const char *name)
{
    RFC_ONCALL f = NULL, g = NULL;
    LOCK();
    for (int i = 0; i < nfuncs; i++) {
        if (!strcmp(funcs[i].name, name)) f = funcs[i].f;
        if (!strcmp(funcs[i].name, "%%USER_GLOBAL_SERVER")) g = funcs[i].f;
    }
    UNLOCK();
    return f ? f : g;
}

EXPORT void RfcInstallTransactionControl2(RFC_ON_TID check, RFC_ON_TID commit, RFC_ON_ROLLBACK rollback, RFC_ON_TID confirm)
{
    LOCK();
    on_check = check; on_commit = commit; on_rollback = rollback; on_confirm = confirm;
    UNLOCK();
}

EXPORT int RfcAllowStartProgram(const char *list)
{
    LOCK();
    free(allowed_programs);
    allowed_programs = list ? strdup(list) : NULL;
    UNLOCK();
    return RFC_OK;
}

EXPORT int RfcGetNameEx(int h, char *buf)
{
    CONN_OR_FAIL(c, h);
    if (!c->in || !c->in_name[0]) return set_err(RFC_FAILURE, E_PROGRAM, NULL, "no incoming call on handle %d", h);
    if (buf) strcpy(buf, c->in_name);
    return RFC_OK;
}

EXPORT int RfcGetData(int h, RFC_PARAMETER *params, RFC_TABLE *tab)
{
    CONN_OR_FAIL(c, h);
    if (!c->in) return set_err(RFC_FAILURE, E_PROGRAM, NULL, "no incoming call on handle %d", h);
    fill_params(c, params, c->in_fields, c->in_end, 1);
    fill_tables(c, tab, c->in_fields, c->in_end);
    return RFC_OK;
}

/* a transactional call's answer waits in c->pending until commit or rollback */
static int answer(conn_t *c, buf_t *b, int how)
{
    if (c->answered) { free(b->p); return set_err(RFC_FAILURE, E_PROGRAM, NULL, "the call was answered already"); }
    c->answered = how;
    if (c->in_kind == 'C') return send_msg(c, b);
    c->pending = *b;
    return RFC_OK;
}

EXPORT int RfcSendData(int h, RFC_PARAMETER *params, RFC_TABLE *tab)
{
    buf_t b;
    uint32_t cnt = 0;
    CONN_OR_FAIL(c, h);
    if (!c->in) return set_err(RFC_FAILURE, E_PROGRAM, NULL, "no incoming call on handle %d", h);
    msg_begin(&b, 'R');
    size_t at = b.n;
    b_u32(&b, 0);
    enc_params(&b, c, params, &cnt);
    enc_tables(&b, c, tab, &cnt);
    b_patch(&b, at, cnt);
    return answer(c, &b, 1);
}

EXPORT int RfcRaiseErrorMessage(int h, const char *exc, RFC_TABLE *tab, const char *msg)
{
    buf_t b;
    (void)tab;
    CONN_OR_FAIL(c, h);
    if (!c->in) return set_err(RFC_FAILURE, E_PROGRAM, NULL, "no incoming call on handle %d", h);
    put_error(&b, E_ABAP, exc ? exc : "", msg && *msg ? msg : exc ? exc : "");
    int rc = answer(c, &b, 2);
    if (!rc && c->waiting)               /* a refused callback: the caller's call fails with this */
        set_err(RFC_OK, E_ABAP, exc, "%s", msg && *msg ? msg : exc ? exc : "");
    return rc;
}

EXPORT int RfcAbort(int h, const char *msg)
{
    buf_t b;
    CONN_OR_FAIL(c, h);
    if (c->in && !c->answered && !c->dead) {
        put_error(&b, E_SYSTEM, "RFC_ABORT", msg ? msg : "connection aborted by partner");
        send_msg(c, &b);
    }
    return RfcClose(h);
}

EXPORT int RfcAcceptExt(const char *cmd)
{
    kv_t kv[1];
    char prog[128] = "", host[128] = "localhost", svc[64] = "";
    const char *s = cmd;
    while (s && *s) {
        while (*s == ' ') s++;
        if (*s != '-' || !s[1]) { while (*s && *s != ' ') s++; continue; }
        char o = s[1], *out = o == 'a' ? prog : o == 'g' ? host : o == 'x' ? svc : NULL;
        size_t cap = o == 'a' ? sizeof prog : o == 'g' ? sizeof host : sizeof svc, k = 0;
        s += 2;
        int q = *s == '"' ? *s++ : 0;
        while (*s && (q ? *s != '"' : *s != ' ')) { if (out && k < cap - 1) out[k++] = *s; s++; }
        if (q && *s) s++;
        if (out) out[k] = 0;
    }
    if (!prog[0])
        return set_err(0, E_PROGRAM, NULL, "RfcAcceptExt: only registered servers (-aPROGID -gHOST -xSERVICE) are supported here");
    strcpy(kv[0].k, "PROGID");
    snprintf(kv[0].v, sizeof kv[0].v, "%s", prog);
    return open_conn(host, svc_port(svc, NULL), 'G', kv, 1);
}

EXPORT int RfcWaitForRequest(int h, int seconds)
{
    CONN_OR_FAIL(c, h);
    if (c->dead) return set_err(RFC_CLOSED, E_COMMUNICATION, NULL, "connection is closed");
    struct pollfd p = { c->fd, POLLIN, 0 };
    int r;
    do r = poll(&p, 1, seconds < 0 ? -1 : seconds * 1000); while (r < 0 && errno == EINTR);
    if (r < 0) return comm_fail(c, "poll");
    return r ? RFC_OK : RFC_RETRY;
}

static int reply_ok(conn_t *c)
{
    buf_t b;
    msg_begin(&b, 'R');
    b_u32(&b, 0);
    return send_msg(c, &b);
}

/* is prog (the first word of a command) in the list RfcAllowStartProgram got ("a;b;\"c d\"")? */
static int start_allowed(const char *prog)
{
    int ok = 0;
    LOCK();
    for (const char *s = allowed_programs; s && *s && !ok; ) {
        int q = *s == '"';
        const char *e = q ? strchr(s + 1, '"') : strchr(s, ';');
        if (!e) e = s + strlen(s);
        ok = (size_t)(e - s - q) == strlen(prog) && !strncmp(s + q, prog, e - s - q);
        s = *e == '"' ? e + 1 : e;
        if (*s == ';') s++;
    }
    UNLOCK();
    return ok;
}

/* RFC_START_PROGRAM (import COMMAND): the partner starts a program here, if it is allowed, and the
   call returns when the program has ended */
static int start_program(conn_t *c)
{
    buf_t t = { 0 }, b;
    val_t v;
    char *argv[16];
    int n = 0;
    if (find_field(c->in_fields, c->in_end, "COMMAND", 7, &v)) val_text(&v, &t);
    else b_put(&t, "", 1);
    for (char *w = strtok((char *)t.p, " "); w && n < 15; w = strtok(NULL, " ")) argv[n++] = w;
    argv[n] = NULL;
    if (!n || !start_allowed(argv[0])) {
        put_error(&b, E_ABAP, "PROGRAM_NOT_ALLOWED", "the program may not be started here");
    } else {
        pid_t pid = fork();
        if (pid == 0) { execvp(argv[0], argv); _exit(127); }
        int st = 0, w = -1;
        if (pid > 0) do w = waitpid(pid, &st, 0); while (w < 0 && errno == EINTR);
        /* the runtime that loaded us may reap children itself (ECHILD): the program did run */
        if (pid > 0 && ((w < 0 && errno == ECHILD) || (w == pid && WIFEXITED(st) && WEXITSTATUS(st) == 0))) { msg_begin(&b, 'R'); b_u32(&b, 0); }
        else put_error(&b, E_ABAP, "PROGRAM_FAILED", "the program failed");
    }
    free(t.p);
    return send_msg(c, &b);
}

/* serves one request: a call, a transactional call (check, call, commit or rollback), a confirm */
EXPORT int RfcDispatch(int h)
{
    uint8_t *f;
    size_t n;
    buf_t b;
    CONN_OR_FAIL(c, h);
    int rc = recv_msg(c, &f, &n);
    if (rc) return RFC_CLOSED;
    set_incoming(c, f, n);
    switch (c->in_kind) {
    case 'K': return reply_ok(c);
    case 'F':
        if (on_confirm) on_confirm(c->in_tid, h);
        return reply_ok(c);
    case 'C': case 'T': case 'q': {
        if (c->in_kind == 'C' && !strcmp(c->in_name, "RFC_START_PROGRAM")) return start_program(c);
        int trans = c->in_kind != 'C', chk = 0;
        RFC_ONCALL fn = find_func(c->in_name);
        if (trans && on_check) chk = on_check(c->in_tid, h);
        if (chk > 0) return reply_ok(c);                      /* executed before */
        if (chk < 0) {
            put_error(&b, E_SYSTEM, "TID_REJECTED", "the server rejected the transaction");
            return send_msg(c, &b);
        }
        if (!fn) {
            char m[80];
            snprintf(m, sizeof m, "Function module %s not found", c->in_name);
            put_error(&b, E_SYSTEM, "FU_NOT_FOUND", m);
            return send_msg(c, &b);
        }
        rc = fn(h);
        if (!c->answered) {
            put_error(&b, E_SYSTEM, "CALL_FAILED", "the server function ended without an answer");
            answer(c, &b, 2);
        }
        if (trans) {
            if (c->answered == 1 && rc == RFC_OK && on_commit) { if (on_commit(c->in_tid, h)) { free(c->pending.p); put_error(&c->pending, E_SYSTEM, "COMMIT_FAILED", "commit failed"); } }
            else if (c->answered != 1 || rc != RFC_OK) { if (on_rollback) on_rollback(c->in_tid, h, 1); }
            b = c->pending;
            memset(&c->pending, 0, sizeof c->pending);
            if (c->answered == 1 && rc != RFC_OK) { free(b.p); put_error(&b, E_SYSTEM, "CALL_FAILED", "the server function failed"); }
            int src = send_msg(c, &b);
            if (src) return src;
        }
        return rc;
    }
    default:
        return set_err(RFC_FAILURE, E_PROTOCOL, NULL, "unexpected frame '%c'", c->in_kind);
    }
}
