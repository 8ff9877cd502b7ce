/* Stand-in for the native library Bradaza (libBradaza.so); not the product's code. */
/* core.c: helpers, byte buffers, the task table, the event queue, init/shutdown/logging/utility. */
#include "internal.h"
#include <errno.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

/* ------------------------------------------------------------------ misc */
char* bz_strdup(const char* s) { return s ? strdup(s) : NULL; }

void* bz_memdup(const void* p, size_t n)
{
    void* r = malloc(n ? n + 1 : 1);
    if (!r) return NULL;
    if (n && p) memcpy(r, p, n);
    ((uint8_t*)r)[n] = 0;
    return r;
}

char** bz_strv_dup(const char* const* v, int n)
{
    if (n <= 0) return calloc(1, sizeof(char*));
    char** r = calloc((size_t)n, sizeof(char*));
    for (int i = 0; i < n && v; i++) r[i] = bz_strdup(v[i]);
    return r;
}

void bz_strv_free(char** v, size_t n)
{
    if (!v) return;
    for (size_t i = 0; i < n; i++) free(v[i]);
    free(v);
}

void buf_init(buf_t* b) { b->data = NULL; b->len = b->cap = 0; }
void buf_free(buf_t* b) { free(b->data); buf_init(b); }
void buf_reserve(buf_t* b, size_t extra)
{
    if (b->len + extra + 1 <= b->cap) return;
    size_t nc = b->cap ? b->cap * 2 : 64;
    while (nc < b->len + extra + 1) nc *= 2;
    b->data = realloc(b->data, nc);
    b->cap = nc;
}
void buf_append(buf_t* b, const void* p, size_t n)
{
    buf_reserve(b, n);
    if (n) memcpy(b->data + b->len, p, n);
    b->len += n;
    b->data[b->len] = 0;
}
void buf_byte(buf_t* b, uint8_t c) { buf_append(b, &c, 1); }
uint8_t* buf_detach(buf_t* b, size_t* len)
{
    if (!b->data) buf_reserve(b, 0), b->data[0] = 0;
    uint8_t* r = b->data;
    if (len) *len = b->len;
    buf_init(b);
    return r;
}

/* ------------------------------------------------------------------ logging */
static pthread_mutex_t g_log_mu = PTHREAD_MUTEX_INITIALIZER;
static int g_log_enabled = 0;
static int g_log_level = 400;
static int g_log_echo = 0;
static char* g_log_path = NULL;
static FILE* g_log_file = NULL;

void bz_log_config(int enabled, int level, int echo, const char* path); /* used by prefs.c */
void bz_log_config(int enabled, int level, int echo, const char* path)
{
    pthread_mutex_lock(&g_log_mu);
    if (enabled >= 0) g_log_enabled = enabled;
    if (level >= 0) g_log_level = level;
    if (echo >= 0) g_log_echo = echo;
    if (path) {
        if (g_log_file) { fclose(g_log_file); g_log_file = NULL; }
        free(g_log_path);
        g_log_path = strdup(path);
    }
    pthread_mutex_unlock(&g_log_mu);
}

void bz_log(int level, const char* fmt, ...)
{
    pthread_mutex_lock(&g_log_mu);
    if ((g_log_enabled || g_log_echo) && level <= g_log_level && level > 0) {
        char line[2048];
        va_list ap;
        va_start(ap, fmt);
        vsnprintf(line, sizeof line, fmt, ap);
        va_end(ap);
        if (g_log_enabled && g_log_path) {
            if (!g_log_file) g_log_file = fopen(g_log_path, "a");
            if (g_log_file) { fprintf(g_log_file, "[Bradaza %d] %s\n", level, line); fflush(g_log_file); }
        }
        if (g_log_echo || (g_log_enabled && !g_log_path)) fprintf(stderr, "[Bradaza %d] %s\n", level, line);
    }
    pthread_mutex_unlock(&g_log_mu);
}

/* ------------------------------------------------------------------ tasks */
typedef struct { uint8_t* p; size_t n; } item_t;
typedef struct { item_t* v; size_t n, cap; } list_t;
typedef struct task {
    uint32_t id;
    int32_t status;
    int64_t ints[TASK_INTS];
    item_t slots[TASK_SLOTS];
    list_t lists[TASK_LISTS];
    void** allocs; size_t nallocs, capallocs;
    struct task* next;
} task_t;

#define NBUCKETS 1024
static pthread_mutex_t g_task_mu = PTHREAD_MUTEX_INITIALIZER;
static task_t* g_buckets[NBUCKETS];
static uint32_t g_next_id = 0;

static task_t* find_locked(uint32_t id)
{
    if (!id) return NULL;
    for (task_t* t = g_buckets[id % NBUCKETS]; t; t = t->next)
        if (t->id == id) return t;
    return NULL;
}

uint32_t task_new(void)
{
    task_t* t = calloc(1, sizeof *t);
    pthread_mutex_lock(&g_task_mu);
    do { g_next_id++; } while (g_next_id == 0 || find_locked(g_next_id));
    t->id = g_next_id;
    t->next = g_buckets[t->id % NBUCKETS];
    g_buckets[t->id % NBUCKETS] = t;
    pthread_mutex_unlock(&g_task_mu);
    return t->id;
}

int task_exists(uint32_t id)
{
    pthread_mutex_lock(&g_task_mu);
    int r = find_locked(id) != NULL;
    pthread_mutex_unlock(&g_task_mu);
    return r;
}

static void task_destroy(task_t* t)
{
    for (int i = 0; i < TASK_SLOTS; i++) free(t->slots[i].p);
    for (int l = 0; l < TASK_LISTS; l++) {
        for (size_t i = 0; i < t->lists[l].n; i++) free(t->lists[l].v[i].p);
        free(t->lists[l].v);
    }
    for (size_t i = 0; i < t->nallocs; i++) free(t->allocs[i]);
    free(t->allocs);
    free(t);
}

BZ_EXPORT int32_t bradaza_task_free(uint32_t task_id)
{
    if (!task_id) return 0;
    pthread_mutex_lock(&g_task_mu);
    task_t** pp = &g_buckets[task_id % NBUCKETS];
    task_t* found = NULL;
    for (; *pp; pp = &(*pp)->next)
        if ((*pp)->id == task_id) { found = *pp; *pp = found->next; break; }
    pthread_mutex_unlock(&g_task_mu);
    if (!found) return 0;
    task_destroy(found);
    return 1;
}

void task_set_status(uint32_t id, int32_t status)
{
    pthread_mutex_lock(&g_task_mu);
    task_t* t = find_locked(id);
    if (t) t->status = status;
    pthread_mutex_unlock(&g_task_mu);
}

int32_t task_get_status(uint32_t id, int32_t dflt)
{
    pthread_mutex_lock(&g_task_mu);
    task_t* t = find_locked(id);
    int32_t r = t ? t->status : dflt;
    pthread_mutex_unlock(&g_task_mu);
    return r;
}

void task_set_int(uint32_t id, int idx, int64_t v)
{
    if (idx < 0 || idx >= TASK_INTS) return;
    pthread_mutex_lock(&g_task_mu);
    task_t* t = find_locked(id);
    if (t) t->ints[idx] = v;
    pthread_mutex_unlock(&g_task_mu);
}

int64_t task_get_int(uint32_t id, int idx, int64_t dflt)
{
    if (idx < 0 || idx >= TASK_INTS) return dflt;
    pthread_mutex_lock(&g_task_mu);
    task_t* t = find_locked(id);
    int64_t r = t ? t->ints[idx] : dflt;
    pthread_mutex_unlock(&g_task_mu);
    return r;
}

void task_take_slot(uint32_t id, int slot, void* data, size_t len)
{
    if (slot < 0 || slot >= TASK_SLOTS) { free(data); return; }
    pthread_mutex_lock(&g_task_mu);
    task_t* t = find_locked(id);
    if (t) {
        free(t->slots[slot].p);
        t->slots[slot].p = data;
        t->slots[slot].n = data ? len : 0;
        data = NULL;
    }
    pthread_mutex_unlock(&g_task_mu);
    free(data);
}

void task_set_slot(uint32_t id, int slot, const void* data, size_t len)
{
    task_take_slot(id, slot, data ? bz_memdup(data, len) : NULL, len);
}

void task_set_str(uint32_t id, int slot, const char* s)
{
    task_take_slot(id, slot, s ? strdup(s) : NULL, s ? strlen(s) : 0);
}

const uint8_t* task_slot(uint32_t id, int slot, size_t* len)
{
    const uint8_t* r = NULL; size_t n = 0;
    if (slot >= 0 && slot < TASK_SLOTS) {
        pthread_mutex_lock(&g_task_mu);
        task_t* t = find_locked(id);
        if (t) { r = t->slots[slot].p; n = t->slots[slot].n; }
        pthread_mutex_unlock(&g_task_mu);
    }
    if (len) *len = n;
    return r;
}

const char* task_str(uint32_t id, int slot) { return (const char*)task_slot(id, slot, NULL); }

void task_list_take(uint32_t id, int list, void* data, size_t len)
{
    if (list < 0 || list >= TASK_LISTS) { free(data); return; }
    pthread_mutex_lock(&g_task_mu);
    task_t* t = find_locked(id);
    if (t) {
        list_t* l = &t->lists[list];
        if (l->n == l->cap) {
            l->cap = l->cap ? l->cap * 2 : 8;
            l->v = realloc(l->v, l->cap * sizeof(item_t));
        }
        l->v[l->n].p = data;
        l->v[l->n].n = data ? len : 0;
        l->n++;
        data = NULL;
    }
    pthread_mutex_unlock(&g_task_mu);
    free(data);
}

void task_list_add(uint32_t id, int list, const void* data, size_t len)
{
    task_list_take(id, list, data ? bz_memdup(data, len) : NULL, len);
}

size_t task_list_count(uint32_t id, int list)
{
    size_t n = 0;
    if (list < 0 || list >= TASK_LISTS) return 0;
    pthread_mutex_lock(&g_task_mu);
    task_t* t = find_locked(id);
    if (t) n = t->lists[list].n;
    pthread_mutex_unlock(&g_task_mu);
    return n;
}

const uint8_t* task_list_item(uint32_t id, int list, size_t i, size_t* len)
{
    const uint8_t* r = NULL; size_t n = 0;
    if (list >= 0 && list < TASK_LISTS) {
        pthread_mutex_lock(&g_task_mu);
        task_t* t = find_locked(id);
        if (t && i < t->lists[list].n) { r = t->lists[list].v[i].p; n = t->lists[list].v[i].n; }
        pthread_mutex_unlock(&g_task_mu);
    }
    if (len) *len = n;
    return r;
}

void* task_alloc(uint32_t id, size_t n)
{
    void* p = calloc(1, n ? n : 1);
    pthread_mutex_lock(&g_task_mu);
    task_t* t = find_locked(id);
    if (t) {
        if (t->nallocs == t->capallocs) {
            t->capallocs = t->capallocs ? t->capallocs * 2 : 4;
            t->allocs = realloc(t->allocs, t->capallocs * sizeof(void*));
        }
        t->allocs[t->nallocs++] = p;
    }
    pthread_mutex_unlock(&g_task_mu);
    if (!t) { free(p); return NULL; }
    return p;
}

/* ------------------------------------------------------------------ event queue */
static pthread_mutex_t g_ev_mu = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_ev_cv;
static pthread_once_t g_ev_once = PTHREAD_ONCE_INIT;
static uint32_t* g_ev_q = NULL;
static size_t g_ev_head = 0, g_ev_tail = 0, g_ev_cap = 0; /* ring buffer */
static uint64_t g_ev_gen = 0;

static void ev_init(void)
{
    pthread_condattr_t a;
    pthread_condattr_init(&a);
    pthread_condattr_setclock(&a, CLOCK_MONOTONIC);
    pthread_cond_init(&g_ev_cv, &a);
    pthread_condattr_destroy(&a);
}

static size_t ev_count(void) { return g_ev_tail - g_ev_head; }

void task_post(uint32_t id)
{
    if (!id) return;
    pthread_once(&g_ev_once, ev_init);
    pthread_mutex_lock(&g_ev_mu);
    if (ev_count() == g_ev_cap) {
        size_t nc = g_ev_cap ? g_ev_cap * 2 : 64;
        uint32_t* nq = malloc(nc * sizeof(uint32_t));
        for (size_t i = 0; i < g_ev_cap; i++) nq[i] = g_ev_q[(g_ev_head + i) % g_ev_cap];
        g_ev_tail = ev_count();
        g_ev_head = 0;
        free(g_ev_q);
        g_ev_q = nq;
        g_ev_cap = nc;
    }
    g_ev_q[g_ev_tail % g_ev_cap] = id;
    g_ev_tail++;
    pthread_cond_signal(&g_ev_cv);
    pthread_mutex_unlock(&g_ev_mu);
}

static uint32_t ev_pop_locked(void)
{
    uint32_t id = g_ev_q[g_ev_head % g_ev_cap];
    g_ev_head++;
    if (g_ev_head == g_ev_tail) g_ev_head = g_ev_tail = 0;
    return id;
}

/* ms < 0: wait forever */
static uint32_t ev_wait(int32_t ms)
{
    pthread_once(&g_ev_once, ev_init);
    struct timespec dl;
    clock_gettime(CLOCK_MONOTONIC, &dl);
    if (ms > 0) {
        dl.tv_sec += ms / 1000;
        dl.tv_nsec += (long)(ms % 1000) * 1000000L;
        if (dl.tv_nsec >= 1000000000L) { dl.tv_sec++; dl.tv_nsec -= 1000000000L; }
    }
    uint32_t id = 0;
    pthread_mutex_lock(&g_ev_mu);
    uint64_t gen = g_ev_gen;
    for (;;) {
        if (ev_count() > 0) { id = ev_pop_locked(); break; }
        if (gen != g_ev_gen || ms == 0) break;
        if (ms < 0) pthread_cond_wait(&g_ev_cv, &g_ev_mu);
        else if (pthread_cond_timedwait(&g_ev_cv, &g_ev_mu, &dl) == ETIMEDOUT) {
            if (ev_count() > 0) id = ev_pop_locked();
            break;
        }
    }
    pthread_mutex_unlock(&g_ev_mu);
    return id;
}

BZ_EXPORT uint32_t bradaza_next_event_wait(int32_t ms) { return ev_wait(ms < 0 ? 0 : ms); }

BZ_EXPORT void bradaza_event_wake_all(void)
{
    pthread_once(&g_ev_once, ev_init);
    pthread_mutex_lock(&g_ev_mu);
    g_ev_gen++;
    pthread_cond_broadcast(&g_ev_cv);
    pthread_mutex_unlock(&g_ev_mu);
}

/* ------------------------------------------------------------------ workers */
typedef struct { uint32_t id; void (*fn)(void*); void* arg; } job_t;

static void* job_main(void* p)
{
    job_t j = *(job_t*)p;
    free(p);
    j.fn(j.arg);
    task_post(j.id);
    return NULL;
}

uint32_t task_run_async(uint32_t id, void (*fn)(void*), void* arg)
{
    job_t* j = malloc(sizeof *j);
    j->id = id; j->fn = fn; j->arg = arg;
    pthread_t th;
    pthread_attr_t a;
    pthread_attr_init(&a);
    pthread_attr_setdetachstate(&a, PTHREAD_CREATE_DETACHED);
    pthread_attr_setstacksize(&a, 2u << 20);
    if (pthread_create(&th, &a, job_main, j) != 0) job_main(j);   /* fall back: run inline */
    pthread_attr_destroy(&a);
    return id;
}

uint32_t task_done(uint32_t id) { task_post(id); return id; }

/* ------------------------------------------------------------------ init / utility */
void store_close(void);   /* store.c */

BZ_EXPORT int32_t bradaza_init(void)
{
    bz_log(400, "bradaza_init");
    return 1;
}

BZ_EXPORT int32_t bradaza_shutdown(void)
{
    bz_log(400, "bradaza_shutdown");
    bradaza_event_wake_all();
    store_close();
    return 1;
}

BZ_EXPORT int32_t bradaza_enable_logging(void)
{
    bz_log_config(1, -1, -1, NULL);
    return 1;
}

BZ_EXPORT void bradaza_version(uint32_t* major, uint32_t* minor, uint32_t* patch)
{
    if (major) *major = 1;
    if (minor) *minor = 0;
    if (patch) *patch = 0;
}

/* Handle struct handed to C# by mesh pack/unpack/prepare */
typedef struct { uint32_t type; uint32_t len; void* data; } bz_handle;

BZ_EXPORT int32_t bradaza_free_handle(void* handle)
{
    if (!handle) return 0;
    bz_handle* h = handle;
    free(h->data);
    free(h);
    return 1;
}

/* XXH64, seed 0 (reference algorithm) */
#define P1 11400714785074694791ULL
#define P2 14029467366897019727ULL
#define P3 1609587929392839161ULL
#define P4 9650029242287828579ULL
#define P5 2870177450012600261ULL
static uint64_t rotl64(uint64_t x, int r) { return (x << r) | (x >> (64 - r)); }
static uint64_t rd64(const uint8_t* p) { uint64_t v; memcpy(&v, p, 8); return v; }
static uint32_t rd32(const uint8_t* p) { uint32_t v; memcpy(&v, p, 4); return v; }
static uint64_t xround(uint64_t acc, uint64_t in) { acc += in * P2; acc = rotl64(acc, 31); return acc * P1; }
static uint64_t xmerge(uint64_t acc, uint64_t v) { acc ^= xround(0, v); return acc * P1 + P4; }

uint64_t bz_xxh64(const void* data, size_t len, uint64_t seed);
uint64_t bz_xxh64(const void* data, size_t len, uint64_t seed)
{
    const uint8_t* p = data; const uint8_t* end = p + len;
    uint64_t h;
    if (len >= 32) {
        uint64_t v1 = seed + P1 + P2, v2 = seed + P2, v3 = seed, v4 = seed - P1;
        const uint8_t* lim = end - 32;
        do {
            v1 = xround(v1, rd64(p)); p += 8;
            v2 = xround(v2, rd64(p)); p += 8;
            v3 = xround(v3, rd64(p)); p += 8;
            v4 = xround(v4, rd64(p)); p += 8;
        } while (p <= lim);
        h = rotl64(v1, 1) + rotl64(v2, 7) + rotl64(v3, 12) + rotl64(v4, 18);
        h = xmerge(h, v1); h = xmerge(h, v2); h = xmerge(h, v3); h = xmerge(h, v4);
    } else h = seed + P5;
    h += (uint64_t)len;
    while (p + 8 <= end) { h ^= xround(0, rd64(p)); h = rotl64(h, 27) * P1 + P4; p += 8; }
    if (p + 4 <= end) { h ^= (uint64_t)rd32(p) * P1; h = rotl64(h, 23) * P2 + P3; p += 4; }
    while (p < end) { h ^= (*p) * P5; h = rotl64(h, 11) * P1; p++; }
    h ^= h >> 33; h *= P2; h ^= h >> 29; h *= P3; h ^= h >> 32;
    return h;
}

BZ_EXPORT int32_t bradaza_hash_xxhash(const uint8_t* data, uint64_t length, uint64_t* hash)
{
    if (!hash) return 0;
    *hash = bz_xxh64(data, data ? (size_t)length : 0, 0);
    return 1;
}
