/* Stand-in for the native library Bradaza (libBradaza.so); not the product's code. */
/* resource.c: .mr resource files.
 * File layout (the stand-in's own): "BZMR" | uint32 LE version (1) | uint32 LE header length |
 * MRHeader protobuf {file_path, directory_path, sub_headers[{key, primitive_meta_info, data_position,
 * data_length}]} | bodies, concatenated; data_position counts from the start of the bodies. */
#include "internal.h"
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { char* key; uint8_t* hdr; size_t hlen; uint8_t* body; size_t blen; } mr_entry;
typedef struct mr_res {
    uint32_t handle;
    char* path;
    mr_entry* e; size_t n, cap;
    void** ptrs; int32_t* lens;       /* last get_sub_headers arrays */
    struct mr_res* next;
} mr_res;

static pthread_mutex_t g_res_mu = PTHREAD_MUTEX_INITIALIZER;
static mr_res* g_res = NULL;
static uint32_t g_res_next = 0;

static void res_clear(mr_res* r)
{
    for (size_t i = 0; i < r->n; i++) { free(r->e[i].key); free(r->e[i].hdr); free(r->e[i].body); }
    free(r->e); r->e = NULL; r->n = r->cap = 0;
    free(r->ptrs); free(r->lens); r->ptrs = NULL; r->lens = NULL;
}

static void res_upsert(mr_res* r, const char* key, const void* body, size_t blen, const void* hdr, size_t hlen)
{
    mr_entry* e = NULL;
    for (size_t i = 0; i < r->n; i++) if (strcmp(r->e[i].key, key) == 0) { e = &r->e[i]; break; }
    if (!e) {
        if (r->n == r->cap) { r->cap = r->cap ? r->cap * 2 : 16; r->e = realloc(r->e, r->cap * sizeof(mr_entry)); }
        e = &r->e[r->n++];
        memset(e, 0, sizeof *e);
        e->key = strdup(key);
    }
    free(e->hdr); free(e->body);
    e->hdr = bz_memdup(hdr, hdr ? hlen : 0); e->hlen = hdr ? hlen : 0;
    e->body = bz_memdup(body, body ? blen : 0); e->blen = body ? blen : 0;
}

static int res_write(mr_res* r)
{
    buf_t h; buf_init(&h);
    pbw_str_f(&h, 1, r->path);
    char* dir = strdup(r->path);
    char* sl = strrchr(dir, '/');
    if (sl) { *sl = 0; pbw_str_f(&h, 2, dir); }
    free(dir);
    size_t pos = 0;
    for (size_t i = 0; i < r->n; i++) {
        size_t m = pbw_begin(&h, 4);
        pbw_str_f(&h, 1, r->e[i].key);
        pbw_bytes_f(&h, 2, r->e[i].hdr, r->e[i].hlen);
        pbw_int_f(&h, 3, (int64_t)pos);
        pbw_int_f(&h, 4, (int64_t)r->e[i].blen);
        pbw_end(&h, m);
        pos += r->e[i].blen;
    }
    FILE* f = fopen(r->path, "wb");
    int ok = f != NULL;
    if (f) {
        uint8_t pre[12] = { 'B', 'Z', 'M', 'R', 1, 0, 0, 0 };
        uint32_t hl = (uint32_t)h.len;
        for (int i = 0; i < 4; i++) pre[8 + i] = (uint8_t)(hl >> (8 * i));
        ok = fwrite(pre, 1, 12, f) == 12 && (h.len == 0 || fwrite(h.data, 1, h.len, f) == h.len);
        for (size_t i = 0; i < r->n && ok; i++)
            if (r->e[i].blen) ok = fwrite(r->e[i].body, 1, r->e[i].blen, f) == r->e[i].blen;
        ok = (fclose(f) == 0) && ok;
    }
    if (!ok) bz_log(200, "cannot write resource %s", r->path);
    buf_free(&h);
    return ok;
}

static int res_read(mr_res* r)
{
    FILE* f = fopen(r->path, "rb");
    if (!f) return 0;
    fseek(f, 0, SEEK_END);
    long sz = ftell(f);
    fseek(f, 0, SEEK_SET);
    uint8_t* d = malloc(sz > 0 ? (size_t)sz : 1);
    int ok = sz >= 12 && fread(d, 1, (size_t)sz, f) == (size_t)sz;
    fclose(f);
    if (ok) ok = memcmp(d, "BZMR", 4) == 0;
    uint32_t hl = 0;
    if (ok) { for (int i = 0; i < 4; i++) hl |= (uint32_t)d[8 + i] << (8 * i); ok = 12 + (size_t)hl <= (size_t)sz; }
    if (ok) {
        const uint8_t* bodies = d + 12 + hl;
        size_t bsz = (size_t)sz - 12 - hl;
        pb_reader rd; pb_field fl;
        pbr_init(&rd, d + 12, hl);
        while (pbr_next(&rd, &fl)) {
            if (fl.field != 4 || fl.wire != PB_LEN) continue;
            pb_reader s; pb_field g;
            pbr_init(&s, fl.data, fl.len);
            char* key = NULL; const uint8_t* hdr = NULL; size_t hlen = 0; int64_t pos = 0, len = 0;
            while (pbr_next(&s, &g)) {
                if (g.field == 1) { free(key); key = pbf_strdup(&g); }
                else if (g.field == 2 && g.wire == PB_LEN) { hdr = g.data; hlen = g.len; }
                else if (g.field == 3) pos = pbf_int32(&g);
                else if (g.field == 4) len = pbf_int32(&g);
            }
            if (key && pos >= 0 && len >= 0 && (size_t)(pos + len) <= bsz)
                res_upsert(r, key, bodies + pos, (size_t)len, hdr ? hdr : (const uint8_t*)"", hlen);
            else ok = 0;
            free(key);
        }
        if (rd.err) ok = 0;
    }
    free(d);
    return ok;
}

static uint32_t res_add(mr_res* r)
{
    pthread_mutex_lock(&g_res_mu);
    if (++g_res_next == 0) g_res_next = 1;
    r->handle = g_res_next;
    r->next = g_res;
    g_res = r;
    pthread_mutex_unlock(&g_res_mu);
    return r->handle;
}

/* caller holds g_res_mu */
static mr_res* res_find(uint32_t h)
{
    for (mr_res* r = g_res; r; r = r->next) if (r->handle == h) return r;
    return NULL;
}

static mr_res* res_new(const char* path)
{
    mr_res* r = calloc(1, sizeof *r);
    r->path = strdup(path);
    return r;
}

static void res_destroy(mr_res* r) { res_clear(r); free(r->path); free(r); }

BZ_EXPORT uint32_t bradaza_resource_open(const char* path)
{
    if (!path || !*path) return 0;
    mr_res* r = res_new(path);
    if (!res_read(r)) { res_destroy(r); return 0; }
    return res_add(r);
}

BZ_EXPORT void bradaza_resource_close(uint32_t resource)
{
    pthread_mutex_lock(&g_res_mu);
    mr_res** pp = &g_res;
    mr_res* found = NULL;
    for (; *pp; pp = &(*pp)->next) if ((*pp)->handle == resource) { found = *pp; *pp = found->next; break; }
    pthread_mutex_unlock(&g_res_mu);
    if (found) res_destroy(found);
}

BZ_EXPORT void bradaza_resource_get_meta(uint32_t resource, int32_t* count)
{
    pthread_mutex_lock(&g_res_mu);
    mr_res* r = res_find(resource);
    if (count) *count = r ? (int32_t)r->n : 0;
    pthread_mutex_unlock(&g_res_mu);
}

/* Resource.GetPrimitiveBases reads the third argument as the array of header pointers and the
 * fourth as the array of int32 lengths (the declaration names them the other way round). */
BZ_EXPORT int32_t bradaza_resource_get_sub_headers(uint32_t resource, int32_t* count, void** ptr_sub_headers, void** ptr_sub_headers_len)
{
    pthread_mutex_lock(&g_res_mu);
    mr_res* r = res_find(resource);
    int ok = 0;
    if (r) {
        free(r->ptrs); free(r->lens);
        r->ptrs = calloc(r->n + 1, sizeof(void*));
        r->lens = calloc(r->n + 1, sizeof(int32_t));
        for (size_t i = 0; i < r->n; i++) { r->ptrs[i] = r->e[i].hdr; r->lens[i] = (int32_t)r->e[i].hlen; }
        if (count) *count = (int32_t)r->n;
        if (ptr_sub_headers) *ptr_sub_headers = r->ptrs;
        if (ptr_sub_headers_len) *ptr_sub_headers_len = r->lens;
        ok = 1;
    } else if (count) *count = 0;
    pthread_mutex_unlock(&g_res_mu);
    return ok;
}

BZ_EXPORT int32_t bradaza_resource_fetch(uint32_t resource, const char* key, void** sub_header, uint32_t* sub_head_len,
                                         void** body, uint32_t* body_len)
{
    int ok = 0;
    pthread_mutex_lock(&g_res_mu);
    mr_res* r = res_find(resource);
    for (size_t i = 0; r && key && i < r->n; i++) {
        if (strcmp(r->e[i].key, key) != 0) continue;
        if (sub_header) *sub_header = r->e[i].hdr;
        if (sub_head_len) *sub_head_len = (uint32_t)r->e[i].hlen;
        if (body) *body = r->e[i].body;
        if (body_len) *body_len = (uint32_t)r->e[i].blen;
        ok = 1;
        break;
    }
    pthread_mutex_unlock(&g_res_mu);
    return ok;
}

static void upsert_many(mr_res* r, int32_t count, const char* const* keys, const uint8_t* bytes, const uint32_t* bytes_len,
                        const uint8_t* sub_header, const uint32_t* sub_header_len)
{
    size_t bo = 0, ho = 0;
    for (int32_t i = 0; i < count; i++) {
        uint32_t bl = bytes_len ? bytes_len[i] : 0, hl = sub_header_len ? sub_header_len[i] : 0;
        if (keys && keys[i]) res_upsert(r, keys[i], bytes ? bytes + bo : NULL, bl, sub_header ? sub_header + ho : NULL, hl);
        bo += bl; ho += hl;
    }
}

BZ_EXPORT uint32_t bradaza_resource_create_with_data(const char* path, int32_t count, const char* const* keys, const uint8_t* bytes,
                                                     const uint32_t* bytes_len, const uint8_t* sub_header, const uint32_t* sub_header_len)
{
    if (!path || !*path || count < 0) return 0;
    mr_res* r = res_new(path);
    upsert_many(r, count, keys, bytes, bytes_len, sub_header, sub_header_len);
    if (!res_write(r)) { res_destroy(r); return 0; }
    return res_add(r);
}

/* ------------------------------------------------------------------ import into the asset store
 * status: 1 ok (count = records imported), 0 unreadable file; data: int32 lens[count] and
 * header pointers[count] (PrimitiveBase bytes), in file order. */
typedef struct { uint32_t id; char* path; } import_req;

static void import_work(void* p)
{
    import_req* q = p;
    mr_res* r = res_new(q->path);
    if (res_read(r)) {
        int32_t n = 0;
        for (size_t i = 0; i < r->n; i++) {
            if (store_put(r->e[i].key, r->e[i].hdr, r->e[i].hlen, r->e[i].body, r->e[i].blen, 1)) {
                task_list_add(q->id, 0, r->e[i].hdr, r->e[i].hlen);
                n++;
            }
        }
        task_set_int(q->id, 0, n);
        task_set_status(q->id, 1);
    } else bz_log(200, "resource_import: cannot read %s", q->path);
    res_destroy(r);
    free(q->path); free(q);
}

BZ_EXPORT uint32_t bradaza_resource_import(const char* path)
{
    uint32_t id = task_new();
    import_req* q = calloc(1, sizeof *q);
    q->id = id; q->path = strdup(path ? path : "");
    return task_run_async(id, import_work, q);
}

BZ_EXPORT int32_t bradaza_resource_import_status(uint32_t task_id, int32_t* resource_count)
{
    if (resource_count) *resource_count = (int32_t)task_get_int(task_id, 0, 0);
    return task_get_status(task_id, 0);
}

/* header: an `out IntPtr` to the pointer array */
BZ_EXPORT int32_t bradaza_resource_import_data(uint32_t task, void** header_len, void** header)
{
    list_arrays(task, 0, task_list_count(task, 0), header_len, header);
    return task_get_status(task, 0);
}

/* Reads a .mr file for other parts of the stand-in (the net catalogue). All arrays and their
 * elements are malloc'ed and owned by the caller. 1 ok, 0 unreadable. */
int mr_file_read(const char* path, size_t* n, char*** keys, uint8_t*** hdrs, size_t** hlens,
                 uint8_t*** bodies, size_t** blens)
{
    *n = 0;
    if (!path) return 0;
    mr_res* r = res_new(path);
    if (!res_read(r)) { res_destroy(r); return 0; }
    size_t k = r->n;
    *keys = calloc(k + 1, sizeof(char*));
    *hdrs = calloc(k + 1, sizeof(uint8_t*));
    *hlens = calloc(k + 1, sizeof(size_t));
    *bodies = calloc(k + 1, sizeof(uint8_t*));
    *blens = calloc(k + 1, sizeof(size_t));
    for (size_t i = 0; i < k; i++) {   /* hand the entries over */
        (*keys)[i] = r->e[i].key; r->e[i].key = NULL;
        (*hdrs)[i] = r->e[i].hdr; r->e[i].hdr = NULL; (*hlens)[i] = r->e[i].hlen;
        (*bodies)[i] = r->e[i].body; r->e[i].body = NULL; (*blens)[i] = r->e[i].blen;
    }
    *n = k;
    res_destroy(r);
    return 1;
}
