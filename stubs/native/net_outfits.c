/* Stand-in for the native library Bradaza's remote server (libBradaza.so); not the product's code. */
/* net_outfits.c: the user's saved avatars (outfits, PrimitiveAvatarSchematic bodies) and the app's
 * outfits, and per-app, per-user app data. Kept in the kv store:
 *   net.outfits["<user>|<id>"] = "<name>\n" + schematic bytes   (<user> = person id, guest, or "app"
 *                                                                 for schematics saved with is_app)
 *   net.appdata["<app id>|<user>"] = the app's blob */
#include "net_internal.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define NS_OUTFITS "net.outfits"
#define NS_APPDATA "net.appdata"

/* ------------------------------------------------------------------ outfits */
static int parses(const uint8_t* p, size_t n)
{
    pb_reader r; pb_field f;
    pbr_init(&r, p, n);
    while (pbr_next(&r, &f)) if (f.field == 0) return 0;
    return !r.err;
}

BZ_EXPORT uint32_t bradaza_net_outfit_update(const char* id, const char* name, const uint8_t* def, int32_t def_len)
{
    uint32_t task = task_new();
    if (!def || def_len <= 0 || !parses(def, (size_t)def_len)) {
        task_set_status(task, 0);
        task_set_str(task, 0, "");
        return task_done(task);
    }
    char gid[37];
    if (!id || !*id) { net_new_guid(gid); id = gid; }
    int is_app = (int)pb_get_int(def, (size_t)def_len, 21, 0);
    char u[64];
    if (is_app) snprintf(u, sizeof u, "app"); else net_user_key(u);
    char* key = net_fmt("%s|%s", u, id);
    buf_t b; buf_init(&b);
    for (const char* p = name && *name ? name : id; *p; p++) buf_byte(&b, *p == '\n' ? ' ' : (uint8_t)*p);
    buf_byte(&b, '\n');
    buf_append(&b, def, (size_t)def_len);
    net_lock();
    int ok = kv_put(NS_OUTFITS, key, b.data, b.len);
    net_unlock();
    buf_free(&b); free(key);
    task_set_status(task, ok ? 1 : 0);
    task_set_str(task, 0, id);
    return task_done(task);
}

/* nonzero = saved; id receives the outfit's id (a new guid when none was given) */
BZ_EXPORT int32_t bradaza_net_outfit_update_status(uint32_t task, void** id)
{
    const char* s = task_str(task, 0);
    if (id) *id = (void*)(s ? s : "");
    return task_get_status(task, 0);
}

static void collect_ns(const char* prefix, size_t* n, char*** ids, char*** names, uint8_t*** defs, size_t** lens)
{
    size_t nk = 0;
    char** keys = kv_keys(NS_OUTFITS, &nk);
    size_t pl = strlen(prefix);
    for (size_t i = 0; i < nk; i++) {
        if (strncmp(keys[i], prefix, pl) != 0) continue;
        uint8_t* v = NULL; size_t len = 0;
        if (!kv_get(NS_OUTFITS, keys[i], &v, &len)) continue;
        uint8_t* nl = memchr(v, '\n', len);
        size_t namelen = nl ? (size_t)(nl - v) : len;
        size_t off = nl ? namelen + 1 : len;
        *ids = realloc(*ids, (*n + 1) * sizeof **ids);
        *names = realloc(*names, (*n + 1) * sizeof **names);
        *defs = realloc(*defs, (*n + 1) * sizeof **defs);
        *lens = realloc(*lens, (*n + 1) * sizeof **lens);
        (*ids)[*n] = bz_strdup(keys[i] + pl);
        (*names)[*n] = calloc(1, namelen + 1); memcpy((*names)[*n], v, namelen);
        (*defs)[*n] = bz_memdup(v + off, len - off);
        (*lens)[*n] = len - off;
        (*n)++;
        free(v);
    }
    bz_strv_free(keys, nk);
}

int net_outfits_collect(int app, size_t* n, char*** ids, char*** names, uint8_t*** defs, size_t** lens)
{
    *n = 0; *ids = NULL; *names = NULL; *defs = NULL; *lens = NULL;
    net_lock();
    if (app) {
        /* the app's outfits: the catalogue's avatars, then the ones saved as app outfits */
        const catalog* c = net_catalog();
        for (size_t i = 0; i < c->nrecs; i++) {
            const cat_rec* r = &c->recs[i];
            if (r->type != 7 || !r->body) continue;
            *ids = realloc(*ids, (*n + 1) * sizeof **ids);
            *names = realloc(*names, (*n + 1) * sizeof **names);
            *defs = realloc(*defs, (*n + 1) * sizeof **defs);
            *lens = realloc(*lens, (*n + 1) * sizeof **lens);
            (*ids)[*n] = bz_strdup(r->guid);
            (*names)[*n] = bz_strdup(r->item_name);
            (*defs)[*n] = bz_memdup(r->body, r->blen);
            (*lens)[*n] = r->blen;
            (*n)++;
        }
        collect_ns("app|", n, ids, names, defs, lens);
    } else {
        char u[64]; net_user_key(u);
        char* pre = net_fmt("%s|", u);
        collect_ns(pre, n, ids, names, defs, lens);
        free(pre);
    }
    net_unlock();
    return 1;
}

/* lists: 0 ids, 1 names, 2 schematic bytes */
static uint32_t outfit_list(int app)
{
    uint32_t task = task_new();
    size_t n; char** ids; char** names; uint8_t** defs; size_t* lens;
    net_outfits_collect(app, &n, &ids, &names, &defs, &lens);
    for (size_t i = 0; i < n; i++) {
        task_list_take(task, 0, ids[i], strlen(ids[i]));
        task_list_take(task, 1, names[i], strlen(names[i]));
        task_list_take(task, 2, defs[i], lens[i]);
    }
    free(ids); free(names); free(defs); free(lens);
    task_set_status(task, 1);
    return task_done(task);
}

BZ_EXPORT uint32_t bradaza_net_outfit_list(void) { return outfit_list(0); }
BZ_EXPORT uint32_t bradaza_net_app_outfit_list(void) { return outfit_list(1); }

/* nz = answered; the count may be 0 (an empty list) */
BZ_EXPORT int32_t bradaza_net_outfit_list_count(uint32_t task, int32_t* outfit_count)
{
    if (outfit_count) *outfit_count = (int32_t)task_list_count(task, 0);
    return task_exists(task) ? task_get_status(task, 0) : 0;
}

BZ_EXPORT int32_t bradaza_net_outfit_list_contents(uint32_t task, void** ids, void** names, void** defs, int32_t* def_lens)
{
    if (!task_exists(task)) return 0;
    size_t n = task_list_count(task, 0);
    list_copy(task, 0, n, ids, NULL);
    list_copy(task, 1, n, names, NULL);
    list_copy(task, 2, n, defs, def_lens);
    return 1;
}

BZ_EXPORT uint32_t bradaza_net_outfit_delete(const char* id)
{
    uint32_t task = task_new();
    int ok = 0;
    if (id && *id) {
        char u[64]; net_user_key(u);
        char* k = net_fmt("%s|%s", u, id);
        char* ka = net_fmt("app|%s", id);
        net_lock();
        ok = kv_del(NS_OUTFITS, k) || kv_del(NS_OUTFITS, ka);
        net_unlock();
        free(k); free(ka);
    }
    task_set_status(task, ok);
    return task_done(task);
}

/* nz = deleted, 0 = no such outfit */
BZ_EXPORT int32_t bradaza_net_outfit_delete_status(uint32_t task) { return task_get_status(task, 0); }

/* ------------------------------------------------------------------ app data */
static char* appdata_key(void)
{
    char u[64]; net_user_key(u);
    return net_fmt("%llu|%s", (unsigned long long)net_current_app(), u);
}

BZ_EXPORT uint32_t bradaza_net_appdata_save(const uint8_t* data, int32_t data_len)
{
    uint32_t task = task_new();
    int ok = 0;
    if (data_len >= 0 && (data || data_len == 0)) {
        char* k = appdata_key();
        net_lock();
        ok = kv_put(NS_APPDATA, k, data ? data : (const uint8_t*)"", (size_t)data_len);
        net_unlock();
        free(k);
    }
    task_set_status(task, ok);
    return task_done(task);
}

/* nz = saved */
BZ_EXPORT int32_t bradaza_net_appdata_status(uint32_t task) { return task_get_status(task, 0); }

BZ_EXPORT uint32_t bradaza_net_appdata_load(void)
{
    uint32_t task = task_new();
    char* k = appdata_key();
    uint8_t* v = NULL; size_t n = 0;
    net_lock();
    int found = kv_get(NS_APPDATA, k, &v, &n);
    net_unlock();
    free(k);
    task_set_slot(task, 0, found ? v : (const uint8_t*)"", found ? n : 0);
    free(v);
    task_set_status(task, 1);     /* no saved data is an empty blob */
    return task_done(task);
}

/* nz = loaded; data_len may be 0 */
BZ_EXPORT int32_t bradaza_net_appdata_size(uint32_t task, int32_t* data_len)
{
    size_t n = 0;
    task_slot(task, 0, &n);
    if (data_len) *data_len = (int32_t)n;
    return task_exists(task) ? task_get_status(task, 0) : 0;
}

/* The C# declares `out byte[] data`: the marshaller takes the pointer and frees it with free(),
 * so each call hands out its own malloc'ed copy (never the task's memory). 1 = ok. */
BZ_EXPORT int32_t bradaza_net_appdata_data(uint32_t task, uint8_t** data)
{
    size_t n = 0;
    const uint8_t* p = task_slot(task, 0, &n);
    if (data) *data = p ? bz_memdup(p, n) : NULL;
    return p ? 1 : 0;
}
