/* Stand-in for the native library Bradaza (libBradaza.so); not the product's code. */
/* asset.c: the asset store entry points (group C): upsert, fetch, download, sync, uninstall,
 * header/all-header fetch, info, search. */
#include "internal.h"
#include <ctype.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef void (*progress_fn)(uint64_t, uint64_t);
/* the server half (net_catalog.c): installs from the catalogue folder into the store */
int net_catalog_install(const char* guid);
int net_catalog_describe(const char* guid);
void net_catalog_sync(int install_missing, progress_fn cb);

enum { PRIM_MESH = 1, PRIM_MORPHABLE = 8, PRIM_COMPAT = 10 };

/* ------------------------------------------------------------------ PrimitiveCompatibility */
typedef struct {
    char* id; char* item_name; char* item_id; int32_t item_type;
    char** rigs; size_t nrigs;
    char** meshes; size_t nmeshes;
    char** tags; size_t ntags;
    const uint8_t* thumb; size_t thumb_len;    /* points into raw */
    uint8_t* raw; size_t raw_len;              /* the whole message */
} compat_t;

static void strv_push(char*** v, size_t* n, char* s)
{
    *v = realloc(*v, (*n + 1) * sizeof(char*));
    (*v)[(*n)++] = s;
}

static void compat_free(compat_t* c)
{
    free(c->id); free(c->item_name); free(c->item_id);
    bz_strv_free(c->rigs, c->nrigs); bz_strv_free(c->meshes, c->nmeshes); bz_strv_free(c->tags, c->ntags);
    free(c->raw);
    memset(c, 0, sizeof *c);
}

/* takes ownership of raw */
static int compat_parse(uint8_t* raw, size_t len, compat_t* c)
{
    memset(c, 0, sizeof *c);
    c->raw = raw; c->raw_len = len;
    pb_reader r; pb_field f;
    pbr_init(&r, raw, len);
    while (pbr_next(&r, &f)) {
        switch (f.field) {
        case 1: free(c->id); c->id = pbf_strdup(&f); break;
        case 2: free(c->item_name); c->item_name = pbf_strdup(&f); break;
        case 3: free(c->item_id); c->item_id = pbf_strdup(&f); break;
        case 4: c->item_type = pbf_int32(&f); break;
        case 5: strv_push(&c->rigs, &c->nrigs, pbf_strdup(&f)); break;
        case 7: strv_push(&c->meshes, &c->nmeshes, pbf_strdup(&f)); break;
        case 8: strv_push(&c->tags, &c->ntags, pbf_strdup(&f)); break;
        case 9: if (f.wire == PB_LEN) { c->thumb = f.data; c->thumb_len = f.len; } break;
        }
    }
    if (r.err) { compat_free(c); return 0; }
    return 1;
}

/* every PRIM_COMPAT record in the store, parsed */
static compat_t* load_compats(size_t* n)
{
    size_t ng = 0;
    char** guids = store_list(PRIM_COMPAT, 0, &ng);
    compat_t* v = calloc(ng ? ng : 1, sizeof(compat_t));
    size_t k = 0;
    for (size_t i = 0; i < ng; i++) {
        uint8_t* body = NULL; size_t blen = 0;
        if (!store_get(guids[i], NULL, NULL, &body, &blen, NULL) || !body) { free(body); continue; }
        if (compat_parse(body, blen, &v[k])) {
            if (!v[k].item_id || !*v[k].item_id) { free(v[k].item_id); v[k].item_id = strdup(guids[i]); }
            k++;
        }
    }
    bz_strv_free(guids, ng);
    *n = k;
    return v;
}

static void compats_free(compat_t* v, size_t n)
{
    for (size_t i = 0; i < n; i++) compat_free(&v[i]);
    free(v);
}

/* SchematicType for a PrimitiveBase type when no compat record names it */
static int32_t schematic_of_prim(int32_t t)
{
    switch (t) {
    case 3: return 5;   /* material -> MaterialItem */
    case 7: return 6;   /* avatar */
    case 8: return 7;   /* morphable */
    case 9: return 12;  /* eye */
    case 11: return 8;  /* decal */
    case 12: return 9;  /* pose */
    case 13: return 10; /* mask weights */
    case 14: return 11; /* material variation */
    case 15: return 13; /* part */
    case 16: return 14; /* morphable animation */
    case 17: return 15; /* collection */
    case 18: return 16; /* material id mask */
    case 19: return 17; /* weights */
    default: return 0;
    }
}

/* ------------------------------------------------------------------ upsert */
BZ_EXPORT uint32_t bradaza_asset_upsert(const char* key, const uint8_t* body, uint32_t body_len,
                                        const uint8_t* sub_header, uint32_t sub_header_len)
{
    uint32_t id = task_new();
    int ok = 0;
    if (key && *key) ok = store_put(key, sub_header, sub_header_len, body ? body : (const uint8_t*)"", body ? body_len : 0, 1);
    task_set_status(id, ok ? 1 : 0);
    return task_done(id);
}

/* ------------------------------------------------------------------ fetch */
typedef struct { uint32_t id; char** guids; int n; progress_fn cb; } guids_req;

static guids_req* guids_req_new(uint32_t id, int n, const char* const* guids, progress_fn cb)
{
    guids_req* r = calloc(1, sizeof *r);
    r->id = id; r->n = n < 0 ? 0 : n; r->cb = cb;
    r->guids = bz_strv_dup(guids, r->n);
    return r;
}
static void guids_req_free(guids_req* r) { bz_strv_free(r->guids, (size_t)r->n); free(r); }

static void fetch_work(void* p)
{
    guids_req* r = p;
    for (int i = 0; i < r->n; i++) {
        uint8_t *h = NULL, *b = NULL; size_t hl = 0, bl = 0;
        if (r->guids[i] && store_get(r->guids[i], &h, &hl, &b, &bl, NULL) && h && b) {
            task_list_take(r->id, 0, h, hl);
            task_list_take(r->id, 1, b, bl);
        } else {
            free(h); free(b);
            task_list_add(r->id, 0, NULL, 0);
            task_list_add(r->id, 1, NULL, 0);
        }
        if (r->cb) r->cb((uint64_t)i + 1, (uint64_t)r->n);
    }
    task_set_int(r->id, 0, r->n);
    task_set_status(r->id, 1);
    guids_req_free(r);
}

BZ_EXPORT uint32_t bradaza_asset_fetch(int32_t guid_count, const char* const* guids)
{
    uint32_t id = task_new();
    return task_run_async(id, fetch_work, guids_req_new(id, guid_count, guids, NULL));
}

static int64_t g_zero_block[64];   /* handed out when a task is unknown: the C# needs non-NULL arrays */

/* copies the first n items of task list `list` into the caller's `ptrs` / `lens` (either may be NULL) */
void list_copy(uint32_t id, int list, size_t n, void** ptrs, int32_t* lens)
{
    for (size_t i = 0; i < n; i++) {
        size_t len = 0;
        void* d = (void*)task_list_item(id, list, i, &len);
        if (ptrs) ptrs[i] = d;
        if (lens) lens[i] = d ? (int32_t)len : 0;
    }
}

/* fills an int32 length array and a pointer array (owned by the task) from task list `list` */
void list_arrays(uint32_t id, int list, size_t n, void** lens, void** ptrs)
{
    int32_t* l = task_alloc(id, n * sizeof(int32_t) + 8);
    void** p = task_alloc(id, n * sizeof(void*) + 8);
    if (l && p) list_copy(id, list, n, p, l);
    if (lens) *lens = l ? (void*)l : (void*)g_zero_block;
    if (ptrs) *ptrs = p ? (void*)p : (void*)g_zero_block;
}

BZ_EXPORT int32_t bradaza_asset_fetch_data(uint32_t task_id, void** sub_header_lens, void** ptr_sub_headers,
                                           void** body_lens, void** body_data)
{
    if (!task_exists(task_id)) {
        if (sub_header_lens) *sub_header_lens = g_zero_block;
        if (ptr_sub_headers) *ptr_sub_headers = g_zero_block;
        if (body_lens) *body_lens = g_zero_block;
        if (body_data) *body_data = g_zero_block;
        return 0;
    }
    size_t n = task_list_count(task_id, 0);
    list_arrays(task_id, 0, n, sub_header_lens, ptr_sub_headers);
    list_arrays(task_id, 1, n, body_lens, body_data);
    return task_get_status(task_id, 0);
}

/* ------------------------------------------------------------------ header fetch */
static void header_work(void* p)
{
    guids_req* r = p;
    int32_t found = 0;
    if (r->n < 0 || !r->guids) r->n = 0;
    if (r->n == 0 && r->cb == (progress_fn)1) {   /* all headers */
        size_t ng = 0;
        char** all = store_list(-1, 0, &ng);
        for (size_t i = 0; i < ng; i++) {
            uint8_t* h = NULL; size_t hl = 0;
            if (store_get(all[i], &h, &hl, NULL, NULL, NULL) && h) { task_list_take(r->id, 0, h, hl); found++; }
            else free(h);
        }
        bz_strv_free(all, ng);
    } else {
        for (int i = 0; i < r->n; i++) {
            uint8_t* h = NULL; size_t hl = 0;
            if (r->guids[i] && store_get(r->guids[i], &h, &hl, NULL, NULL, NULL) && h) { task_list_take(r->id, 0, h, hl); found++; }
            else { free(h); task_list_add(r->id, 0, NULL, 0); }
        }
    }
    task_set_int(r->id, 0, (int64_t)task_list_count(r->id, 0));
    task_set_status(r->id, 1);
    r->cb = NULL;
    guids_req_free(r);
}

BZ_EXPORT uint32_t bradaza_asset_header_fetch(int32_t guid_count, const char* const* guids)
{
    uint32_t id = task_new();
    return task_run_async(id, header_work, guids_req_new(id, guid_count, guids, NULL));
}

/* the C# declares the second out as `out IntPtr` once issue 5 mends `out IntPtr[]` */
BZ_EXPORT int32_t bradaza_asset_header_fetch_data(uint32_t task_id, void** sub_header_lens, void** ptr_sub_headers)
{
    size_t n = task_list_count(task_id, 0);
    list_arrays(task_id, 0, n, sub_header_lens, ptr_sub_headers);
    return task_exists(task_id) ? task_get_status(task_id, 0) : 0;
}

BZ_EXPORT uint32_t bradaza_asset_all_header_fetch(void)
{
    uint32_t id = task_new();
    return task_run_async(id, header_work, guids_req_new(id, 0, NULL, (progress_fn)1));
}

BZ_EXPORT int32_t bradaza_asset_all_header_status(uint32_t task_id, int32_t* header_count)
{
    if (header_count) *header_count = (int32_t)task_list_count(task_id, 0);
    return task_get_status(task_id, 0);
}

BZ_EXPORT int32_t bradaza_asset_all_header_fetch_data(uint32_t task_id, void** sub_header_lens, void** ptr_sub_headers)
{
    return bradaza_asset_header_fetch_data(task_id, sub_header_lens, ptr_sub_headers);
}

/* ------------------------------------------------------------------ download / sync / uninstall
 * The store is the catalogue: a record present locally is "downloaded" (marked installed),
 * one that is absent cannot be had (status 0). */
static void download_work(void* p)
{
    guids_req* r = p;
    int32_t* st = task_alloc(r->id, (size_t)r->n * sizeof(int32_t) + 8);
    for (int i = 0; i < r->n; i++) {
        uint8_t* b = NULL;
        if (r->guids[i]) net_catalog_install(r->guids[i]);
        int ok = r->guids[i] && store_get(r->guids[i], NULL, NULL, &b, NULL, NULL) && b;
        free(b);
        if (ok) store_set_installed(r->guids[i], 1);
        if (st) st[i] = ok ? 1 : 0;
        if (r->cb) r->cb((uint64_t)i + 1, (uint64_t)r->n);
    }
    task_set_slot(r->id, 0, &st, sizeof st);     /* remember the array pointer */
    task_set_status(r->id, 1);
    guids_req_free(r);
}

BZ_EXPORT uint32_t bradaza_asset_download(int32_t guid_count, const char* const* guids)
{
    uint32_t id = task_new();
    return task_run_async(id, download_work, guids_req_new(id, guid_count, guids, NULL));
}

BZ_EXPORT uint32_t bradaza_asset_download_with_progress_callback(int32_t guid_count, const char* const* guids, progress_fn cb)
{
    uint32_t id = task_new();
    return task_run_async(id, download_work, guids_req_new(id, guid_count, guids, cb));
}

BZ_EXPORT int32_t bradaza_asset_download_data(uint32_t task_id, void** statuses)
{
    size_t n = 0;
    const uint8_t* s = task_slot(task_id, 0, &n);
    void* arr = NULL;
    if (s && n == sizeof(void*)) memcpy(&arr, s, sizeof arr);
    if (statuses) *statuses = arr ? arr : (void*)g_zero_block;
    return arr ? task_get_status(task_id, 0) : 0;
}

typedef struct { uint32_t id; int install_missing; progress_fn cb; } sync_req;

static void sync_work(void* p)
{
    sync_req* r = p;
    net_catalog_sync(r->install_missing, NULL);
    size_t n = 0;
    char** all = store_list(-1, 0, &n);
    size_t done = 0;
    for (size_t i = 0; i < n; i++) {
        if (r->install_missing) {
            uint8_t* b = NULL;
            if (store_get(all[i], NULL, NULL, &b, NULL, NULL) && b) store_set_installed(all[i], 1);
            free(b);
        }
        done++;
        if (r->cb) r->cb(done, n);
    }
    if (r->cb && n == 0) r->cb(0, 0);
    bz_strv_free(all, n);
    task_set_status(r->id, 1);
    free(r);
}

static uint32_t sync_start(int32_t install_missing, progress_fn cb)
{
    uint32_t id = task_new();
    sync_req* r = calloc(1, sizeof *r);
    r->id = id; r->install_missing = install_missing != 0; r->cb = cb;
    return task_run_async(id, sync_work, r);
}

BZ_EXPORT uint32_t bradaza_asset_sync(int32_t install_missing) { return sync_start(install_missing, NULL); }
BZ_EXPORT uint32_t bradaza_asset_sync_with_progress_callback(int32_t install_missing, progress_fn cb) { return sync_start(install_missing, cb); }
BZ_EXPORT int32_t bradaza_asset_sync_data(uint32_t task) { return task_get_status(task, 0); }

BZ_EXPORT uint32_t bradaza_asset_uninstall(const char* guid, int32_t include_meta)
{
    uint32_t id = task_new();
    task_set_status(id, (guid && store_remove(guid, include_meta)) ? 1 : 0);
    return task_done(id);
}

BZ_EXPORT int32_t bradaza_asset_uninstall_status(uint32_t task_id) { return task_get_status(task_id, 0); }

/* ------------------------------------------------------------------ info */
typedef struct { uint32_t id; char* guid; } one_req;

static void info_work(void* p)
{
    one_req* r = p;
    uint8_t *h = NULL, *b = NULL; size_t hl = 0;
    int installed = 0;
    if (!store_has(r->guid)) net_catalog_describe(r->guid);   /* the server tells of a guid the store lacks */
    int have = store_get(r->guid, &h, &hl, &b, NULL, &installed);
    size_t nc = 0;
    compat_t* cs = load_compats(&nc);
    compat_t* c = NULL;
    for (size_t i = 0; i < nc && !c; i++)
        if (cs[i].item_id && strcmp(cs[i].item_id, r->guid) == 0) c = &cs[i];
    char* name = NULL; int32_t stype = 0;
    if (c) {
        name = bz_strdup(c->item_name);
        stype = c->item_type;
        if (c->thumb) task_set_slot(r->id, 1, c->thumb, c->thumb_len);
        task_set_slot(r->id, 2, c->raw, c->raw_len);
    }
    if (have) {
        prim_base pb;
        if (prim_base_parse(h, hl, &pb)) {
            if (!name || !*name) { free(name); name = pb.name; pb.name = NULL; }
            if (!stype) stype = schematic_of_prim(pb.type);
            prim_base_free(&pb);
        }
    }
    if (have || c) {
        task_set_str(r->id, 0, name ? name : "");
        task_set_int(r->id, 0, have && installed && b ? 1 : 0);
        task_set_int(r->id, 1, stype);
        task_set_status(r->id, 1);
    }
    free(name); free(h); free(b);
    compats_free(cs, nc);
    free(r->guid); free(r);
}

BZ_EXPORT uint32_t bradaza_asset_info_get(const char* guid)
{
    uint32_t id = task_new();
    one_req* r = calloc(1, sizeof *r);
    r->id = id; r->guid = strdup(guid ? guid : "");
    return task_run_async(id, info_work, r);
}

BZ_EXPORT int32_t bradaza_asset_info_data(uint32_t task, void** name, int32_t* name_len, void** thumb,
                                          int32_t* thumb_len, int32_t* is_installed, int32_t* schematic_type)
{
    size_t nl = 0, tl = 0;
    const uint8_t* n = task_slot(task, 0, &nl);
    const uint8_t* t = task_slot(task, 1, &tl);
    if (name) *name = (void*)(n ? n : (const uint8_t*)"");
    if (name_len) *name_len = (int32_t)nl;
    if (thumb) *thumb = (void*)t;
    if (thumb_len) *thumb_len = t ? (int32_t)tl : 0;
    if (is_installed) *is_installed = (int32_t)task_get_int(task, 0, 0);
    if (schematic_type) *schematic_type = (int32_t)task_get_int(task, 1, 0);
    return task_get_status(task, 0);
}

BZ_EXPORT int32_t bradaza_asset_info_compat(uint32_t task, void** compat_data, int32_t* compat_len)
{
    size_t cl = 0;
    const uint8_t* c = task_slot(task, 2, &cl);
    if (compat_data) *compat_data = (void*)c;
    if (compat_len) *compat_len = c ? (int32_t)cl : 0;
    return c ? 1 : 0;
}

/* ------------------------------------------------------------------ search */
typedef struct {
    char** guids; size_t nguids;
    int32_t* types; size_t ntypes;
    int installed_type, logic_or, search_type, case_sensitive;
    char** tags; size_t ntags;
    char** meshes; size_t nmeshes;
    char** rigs; size_t nrigs;
    char* name;
    int sort_col, sort_desc, full;
} search_req;

typedef struct { compat_t* c; int installed; } hit_t;

static int str_match(const char* value, const char* pat, int type, int cs)
{
    if (!value) value = "";
    if (!pat) pat = "";
    size_t lv = strlen(value), lp = strlen(pat);
    int (*ncmp)(const char*, const char*, size_t) = cs ? strncmp : strncasecmp;
    int pos;
    switch (type) {
    case 0: pos = lv == lp && ncmp(value, pat, lv) == 0; break;
    case 1: case 4: {
        pos = 0;
        for (size_t i = 0; i + lp <= lv && !pos; i++) pos = ncmp(value + i, pat, lp) == 0;
        break;
    }
    case 2: case 5: pos = lp <= lv && ncmp(value, pat, lp) == 0; break;
    case 3: case 6: pos = lp <= lv && ncmp(value + lv - lp, pat, lp) == 0; break;
    default: pos = 0;
    }
    return type >= 4 ? !pos : pos;
}

/* exact membership of any of `have` in `want` */
static int any_in(char** have, size_t nh, char** want, size_t nw)
{
    for (size_t i = 0; i < nh; i++)
        for (size_t j = 0; j < nw; j++)
            if (have[i] && want[j] && strcmp(have[i], want[j]) == 0) return 1;
    return 0;
}

static int tags_match(const compat_t* c, const search_req* q)
{
    int positive = q->search_type < 4;
    int base = positive ? q->search_type : q->search_type - 3;   /* the positive form */
    int any = 0;
    for (size_t i = 0; i < c->ntags && !any; i++)
        for (size_t j = 0; j < q->ntags && !any; j++)
            any = str_match(c->tags[i], q->tags[j], base, q->case_sensitive);
    return positive ? any : !any;
}

static int hit_pass(const hit_t* h, const search_req* q)
{
    const compat_t* c = h->c;
    /* structural filters, always AND */
    if (q->ntypes) {
        int ok = 0;
        for (size_t i = 0; i < q->ntypes; i++) if (q->types[i] == c->item_type) ok = 1;
        if (!ok) return 0;
    }
    if (q->installed_type == 1 && !h->installed) return 0;
    if (q->installed_type == 2 && h->installed) return 0;
    /* criteria, combined by ConditionLogic */
    int n = 0, passed = 0;
    if (q->nguids) { n++; char* id = c->item_id; passed += any_in(&id, 1, q->guids, q->nguids); }
    if (q->ntags) { n++; passed += tags_match(c, q); }
    if (q->nmeshes) { n++; passed += any_in(c->meshes, c->nmeshes, q->meshes, q->nmeshes); }
    if (q->nrigs) { n++; passed += any_in(c->rigs, c->nrigs, q->rigs, q->nrigs); }
    if (q->name && *q->name) { n++; passed += str_match(c->item_name, q->name, q->search_type, q->case_sensitive); }
    if (!n) return 1;
    return q->logic_or ? passed > 0 : passed == n;
}

static const search_req* g_sort_q;   /* qsort context; search sorting is serialised below */
static int hit_cmp(const void* a, const void* b)
{
    const hit_t* x = a; const hit_t* y = b;
    int r = 0;
    switch (g_sort_q->sort_col) {
    case 1: r = strcmp(x->c->item_id ? x->c->item_id : "", y->c->item_id ? y->c->item_id : ""); break;
    case 2: r = strcasecmp(x->c->item_name ? x->c->item_name : "", y->c->item_name ? y->c->item_name : ""); break;
    case 3: r = x->installed - y->installed; break;
    }
    if (!r) r = (x < y) ? -1 : (x > y);   /* stable: keep store order */
    else if (g_sort_q->sort_desc) r = -r;
    return r;
}

static void search_req_free(search_req* q)
{
    bz_strv_free(q->guids, q->nguids); free(q->types);
    bz_strv_free(q->tags, q->ntags); bz_strv_free(q->meshes, q->nmeshes); bz_strv_free(q->rigs, q->nrigs);
    free(q->name);
}

typedef struct { uint32_t id; uint8_t* msg; size_t len; } search_job;

#include <pthread.h>
static pthread_mutex_t g_sort_mu = PTHREAD_MUTEX_INITIALIZER;

static void search_work(void* p)
{
    search_job* j = p;
    search_req q; memset(&q, 0, sizeof q);
    pb_reader r; pb_field f;
    pbr_init(&r, j->msg, j->len);
    while (pbr_next(&r, &f)) {
        switch (f.field) {
        case 1: strv_push(&q.guids, &q.nguids, pbf_strdup(&f)); break;
        case 2: pbf_add_int32s(&f, &q.types, &q.ntypes); break;
        case 3: q.installed_type = pbf_int32(&f); break;
        case 4: q.logic_or = pbf_int32(&f) == 1; break;
        case 5: strv_push(&q.tags, &q.ntags, pbf_strdup(&f)); break;
        case 6: q.search_type = pbf_int32(&f); break;
        case 7: q.case_sensitive = pbf_bool(&f); break;
        case 8: strv_push(&q.meshes, &q.nmeshes, pbf_strdup(&f)); break;
        case 9: strv_push(&q.rigs, &q.nrigs, pbf_strdup(&f)); break;
        case 10: free(q.name); q.name = pbf_strdup(&f); break;
        case 11: q.sort_col = pbf_int32(&f); break;
        case 12: q.sort_desc = pbf_int32(&f) == 1; break;
        case 13: q.full = pbf_int32(&f) == 1; break;
        }
    }
    if (r.err) {
        task_set_status(j->id, -14);
    } else {
        size_t nc = 0;
        compat_t* cs = load_compats(&nc);
        hit_t* hits = calloc(nc ? nc : 1, sizeof(hit_t));
        size_t nh = 0;
        for (size_t i = 0; i < nc; i++) {
            /* one entry per item: a later compat record for the same item is skipped */
            int dup = 0;
            for (size_t k = 0; k < nh && !dup; k++) dup = strcmp(hits[k].c->item_id, cs[i].item_id) == 0;
            if (dup) continue;
            hit_t h = { &cs[i], 0 };
            uint8_t* b = NULL; int inst = 0;
            if (store_get(cs[i].item_id, NULL, NULL, &b, NULL, &inst)) h.installed = inst && b;
            free(b);
            if (hit_pass(&h, &q)) hits[nh++] = h;
        }
        if (q.sort_col) {
            pthread_mutex_lock(&g_sort_mu);
            g_sort_q = &q;
            qsort(hits, nh, sizeof(hit_t), hit_cmp);
            pthread_mutex_unlock(&g_sort_mu);
        }
        buf_t out; buf_init(&out);
        for (size_t i = 0; i < nh; i++) {
            const compat_t* c = hits[i].c;
            size_t m = pbw_begin(&out, 1);
            pbw_str_f(&out, 1, c->item_id);
            if (c->item_name && *c->item_name) pbw_str_f(&out, 2, c->item_name);
            if (hits[i].installed) pbw_bool_f(&out, 3, 1);
            if (q.full) {
                if (c->item_type) pbw_int_f(&out, 4, c->item_type);
                if (c->thumb) pbw_bytes_f(&out, 5, c->thumb, c->thumb_len);
                pbw_bytes_f(&out, 6, c->raw, c->raw_len);   /* always present */
                for (size_t t = 0; t < c->ntags; t++) pbw_str_f(&out, 7, c->tags[t]);
            }
            pbw_end(&out, m);
        }
        size_t len = 0;
        uint8_t* data = buf_detach(&out, &len);
        task_take_slot(j->id, 0, data, len);
        task_set_status(j->id, 0);
        free(hits);
        compats_free(cs, nc);
    }
    search_req_free(&q);
    free(j->msg); free(j);
}

BZ_EXPORT uint32_t bradaza_asset_search(void* data, uint32_t data_length)
{
    uint32_t id = task_new();
    search_job* j = calloc(1, sizeof *j);
    j->id = id; j->msg = bz_memdup(data, data ? data_length : 0); j->len = data ? data_length : 0;
    task_set_status(id, -1);
    return task_run_async(id, search_work, j);
}

BZ_EXPORT int32_t bradaza_asset_search_result(uint32_t task_id, void** data, int32_t* data_length)
{
    size_t n = 0;
    const uint8_t* d = task_slot(task_id, 0, &n);
    if (data) *data = (void*)d;
    if (data_length) *data_length = d ? (int32_t)n : 0;
    return task_get_status(task_id, -1);
}
