/* Stand-in for the native library Bradaza's remote server (libBradaza.so); not the product's code. */
/* net_catalog.c: the catalogue the server serves (a folder), download / sync from it into the
 * asset store, the closet, the app guids, and the shop's product / category requests.
 *
 * Folder: $BRADAZA_CATALOG_DIR, else bradaza_stub_set_catalog_dir(path), else "<folder of the DB
 * file>/catalog". Contents (all optional):
 *   *.mr                      one package per file (read with resource.c's mr_file_read)
 *   <name>.header + <name>.body  one record: PrimitiveBase bytes + body bytes; a pair at the top level
 *                             is a package of its own, the pairs of one sub-folder form one package
 *   catalog.txt               index, one entry per line (see parse_index and native-api.md)
 * Downloading a guid installs its package, the compat records that describe it, and, recursively,
 * every catalogue record whose guid its body names. */
#include "net_internal.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <dirent.h>
#include <sys/stat.h>
#include <libgen.h>

#define ASSET_ROOT_CAT 100
#define COIN_ROOT_CAT  200

static char*    g_dir_override;
static catalog* g_cat;
static char*    g_sig;          /* signature of the folder the cached catalogue was read from */

BZ_EXPORT int32_t bradaza_stub_set_catalog_dir(const char* path)
{
    net_lock();
    free(g_dir_override);
    g_dir_override = bz_strdup(path && *path ? path : NULL);
    net_unlock();
    return 1;
}

char* net_catalog_dir(void)
{
    const char* e = getenv("BRADAZA_CATALOG_DIR");
    if (e && *e) return bz_strdup(e);
    if (g_dir_override) return bz_strdup(g_dir_override);
    char* db = prefs_db_path();
    if (!db) return bz_strdup("catalog");
    char* d = bz_strdup(dirname(db));
    char* r = net_fmt("%s/catalog", d);
    free(d); free(db);
    return r;
}

/* ------------------------------------------------------------------ loading */
static uint8_t* read_file(const char* path, size_t* n)
{
    FILE* f = fopen(path, "rb");
    if (!f) return NULL;
    buf_t b; buf_init(&b);
    uint8_t tmp[65536]; size_t k;
    while ((k = fread(tmp, 1, sizeof tmp, f)) > 0) buf_append(&b, tmp, k);
    fclose(f);
    if (!b.data) buf_append(&b, "", 0);
    return buf_detach(&b, n);
}

static int ends_with(const char* s, const char* suf)
{
    size_t a = strlen(s), b = strlen(suf);
    return a >= b && strcmp(s + a - b, suf) == 0;
}

static int cmp_str(const void* a, const void* b) { return strcmp(*(char* const*)a, *(char* const*)b); }

/* sorted file names of a folder (no dot files) */
static char** list_dir(const char* dir, size_t* n)
{
    *n = 0;
    DIR* d = opendir(dir);
    if (!d) return NULL;
    char** v = NULL; struct dirent* e;
    while ((e = readdir(d))) {
        if (e->d_name[0] == '.') continue;
        v = realloc(v, (*n + 1) * sizeof *v);
        v[(*n)++] = bz_strdup(e->d_name);
    }
    closedir(d);
    if (*n) qsort(v, *n, sizeof *v, cmp_str);
    return v;
}

static void sig_add(buf_t* s, const char* path)
{
    struct stat st;
    if (stat(path, &st) != 0) return;
    char* t = net_fmt("%s|%lld|%lld.%ld\n", path, (long long)st.st_size, (long long)st.st_mtim.tv_sec, st.st_mtim.tv_nsec);
    buf_append(s, t, strlen(t)); free(t);
}

static char* folder_signature(const char* dir)
{
    buf_t s; buf_init(&s);
    size_t n = 0; char** v = list_dir(dir, &n);
    for (size_t i = 0; i < n; i++) {
        char* p = net_fmt("%s/%s", dir, v[i]);
        struct stat st;
        if (stat(p, &st) == 0 && S_ISDIR(st.st_mode)) {
            size_t m = 0; char** w = list_dir(p, &m);
            for (size_t j = 0; j < m; j++) { char* q = net_fmt("%s/%s", p, w[j]); sig_add(&s, q); free(q); }
            bz_strv_free(w, m);
        } else sig_add(&s, p);
        free(p);
    }
    bz_strv_free(v, n);
    buf_byte(&s, 0);
    size_t len; return (char*)buf_detach(&s, &len);
}

static void add_rec(catalog* c, const char* key, uint8_t* hdr, size_t hlen, uint8_t* body, size_t blen, int pkg)
{
    prim_base pb; memset(&pb, 0, sizeof pb);
    int ok = hdr && prim_base_parse(hdr, hlen, &pb);
    const char* guid = ok && pb.id && *pb.id ? pb.id : key;
    if (!guid || !*guid || cat_find(c, guid)) {     /* no id, or a duplicate: the first one wins */
        if (ok) prim_base_free(&pb);
        free(hdr); free(body); return;
    }
    c->recs = realloc(c->recs, (c->nrecs + 1) * sizeof *c->recs);
    cat_rec* r = &c->recs[c->nrecs++];
    memset(r, 0, sizeof *r);
    r->guid = bz_strdup(guid);
    r->hdr = hdr; r->hlen = hlen; r->body = body; r->blen = blen;
    r->type = ok ? pb.type : 0;
    r->name = bz_strdup(ok && pb.name ? pb.name : guid);
    r->pkg = pkg;
    if (ok) prim_base_free(&pb);
    /* keep recs sorted by guid for cat_find */
    for (size_t i = c->nrecs - 1; i > 0 && strcmp(c->recs[i - 1].guid, c->recs[i].guid) > 0; i--) {
        cat_rec t = c->recs[i]; c->recs[i] = c->recs[i - 1]; c->recs[i - 1] = t;
    }
}

static void load_pairs(catalog* c, const char* dir, int one_pkg)
{
    size_t n = 0; char** v = list_dir(dir, &n);
    int pkg = one_pkg ? c->npkgs++ : -1;
    for (size_t i = 0; i < n; i++) {
        if (!ends_with(v[i], ".header")) continue;
        char* hp = net_fmt("%s/%s", dir, v[i]);
        char* bp = bz_strdup(hp); strcpy(bp + strlen(bp) - strlen(".header"), ".body");
        char* key = bz_strdup(v[i]); key[strlen(key) - strlen(".header")] = 0;
        size_t hl = 0, bl = 0;
        uint8_t* h = read_file(hp, &hl);
        uint8_t* b = read_file(bp, &bl);
        if (h) add_rec(c, key, h, hl, b, b ? bl : 0, one_pkg ? pkg : c->npkgs++);
        else free(b);
        free(hp); free(bp); free(key);
    }
    bz_strv_free(v, n);
}

static void load_mr(catalog* c, const char* path)
{
    size_t n = 0; char** keys = NULL; uint8_t** hdrs = NULL; size_t* hl = NULL; uint8_t** bodies = NULL; size_t* bl = NULL;
    if (mr_file_read(path, &n, &keys, &hdrs, &hl, &bodies, &bl) != 1) { bz_log(300, "server: cannot read %s", path); return; }
    int pkg = c->npkgs++;
    for (size_t i = 0; i < n; i++) add_rec(c, keys[i], hdrs[i], hl[i], bodies[i], bl[i], pkg);
    bz_strv_free(keys, n);
    free(hdrs); free(hl); free(bodies); free(bl);
}

static int32_t stype_of(const cat_rec* r)
{
    switch (r->type) {
    case 7: return 6;   case 8: return 7;   case 11: return 8;  case 12: return 9;
    case 13: return 10; case 14: return 11; case 9: return 12;  case 15: return 13;
    case 16: return 14; case 17: return 15; case 18: return 16; case 19: return 17;
    case 4: return r->body ? (int32_t)pb_get_int(r->body, r->blen, 3, 0) : 0;  /* schematic_for_type */
    default: return 0;
    }
}

static char* next_word(char** p)
{
    while (**p == ' ' || **p == '\t') (*p)++;
    if (!**p) return NULL;
    char* w = *p;
    while (**p && **p != ' ' && **p != '\t') (*p)++;
    if (**p) *(*p)++ = 0;
    return w;
}

static char* rest(char* p) { while (*p == ' ' || *p == '\t') p++; return p; }

static void add_product(catalog* c, int coins, const char* guid, const char* name, uint32_t price, uint32_t amount)
{
    c->prods = realloc(c->prods, (c->nprods + 1) * sizeof *c->prods);
    cat_product* p = &c->prods[c->nprods++];
    memset(p, 0, sizeof *p);
    size_t same = 0;
    for (size_t i = 0; i + 1 < c->nprods; i++) if (c->prods[i].coins == coins) same++;
    p->id = (coins ? 2001 : 1001) + same;
    p->coins = coins;
    p->guid = bz_strdup(guid);
    p->price = price; p->amount = amount;
    const cat_rec* r = guid ? cat_find(c, guid) : NULL;
    p->schematic_type = r ? r->stype : 0;
    p->category = coins ? COIN_ROOT_CAT : (uint64_t)(ASSET_ROOT_CAT + p->schematic_type);
    if (name && *name) p->name = bz_strdup(name);
    else if (coins) p->name = net_fmt("%u coins", amount);
    else p->name = bz_strdup(r ? r->item_name : guid);
}

static void set_currency(catalog* c, const char* code, uint32_t dec, int virt, const char* sym, const char* name)
{
    cat_currency* k = NULL;
    for (size_t i = 0; i < c->ncurs; i++) if (strcmp(c->curs[i].code, code) == 0) k = &c->curs[i];
    if (!k) { if (c->ncurs >= 4) return; k = &c->curs[c->ncurs++]; memset(k, 0, sizeof *k); k->code = bz_strdup(code); }
    free(k->name); free(k->symbol);
    k->name = bz_strdup(name && *name ? name : code); k->symbol = bz_strdup(sym ? sym : "");
    k->decimals = dec; k->is_virtual = virt;
}

static void set_cart(catalog* c, int coins, uint64_t id, const char* tag, const char* cur, const char* name)
{
    cat_cart* k = &c->carts[coins];
    free(k->name); free(k->tag); free(k->currency);
    k->id = id; k->coins = coins;
    k->tag = bz_strdup(tag); k->currency = bz_strdup(cur);
    k->name = bz_strdup(name && *name ? name : (coins ? "Coins" : "Assets"));
    k->root_category = coins ? COIN_ROOT_CAT : ASSET_ROOT_CAT;
}

/* catalog.txt: '#' comments; lines
 *   product <guid> <price in coins> [name]         an asset sold in the asset cart
 *   coins <amount> <price in cents> [name]         a coin pack sold in the coin cart
 *   cart asset|coins <config id> <tag> <currency> [name]
 *   currency <code> <decimals> <virtual 0|1> <symbol> [name]
 *   app <app id> [secret]                          apps SetApp accepts (none listed = any) */
static int parse_index(catalog* c, const char* path)
{
    size_t n = 0;
    char* text = (char*)read_file(path, &n);
    if (!text) return 0;
    char* save = NULL;
    for (char* line = strtok_r(text, "\n", &save); line; line = strtok_r(NULL, "\n", &save)) {
        char* cr = strchr(line, '\r'); if (cr) *cr = 0;
        char* p = line;
        char* kw = next_word(&p);
        if (!kw || kw[0] == '#') continue;
        if (strcmp(kw, "product") == 0) {
            char* g = next_word(&p); char* pr = next_word(&p);
            if (g && pr) add_product(c, 0, g, rest(p), (uint32_t)strtoul(pr, NULL, 10), 0);
        } else if (strcmp(kw, "coins") == 0) {
            char* am = next_word(&p); char* pr = next_word(&p);
            if (am && pr) add_product(c, 1, NULL, rest(p), (uint32_t)strtoul(pr, NULL, 10), (uint32_t)strtoul(am, NULL, 10));
        } else if (strcmp(kw, "cart") == 0) {
            char* kind = next_word(&p); char* id = next_word(&p); char* tag = next_word(&p); char* cur = next_word(&p);
            if (kind && id && tag && cur) set_cart(c, strcmp(kind, "coins") == 0, strtoull(id, NULL, 10), tag, cur, rest(p));
        } else if (strcmp(kw, "currency") == 0) {
            char* code = next_word(&p); char* dec = next_word(&p); char* virt = next_word(&p); char* sym = next_word(&p);
            if (code && dec && virt && sym) set_currency(c, code, (uint32_t)atoi(dec), atoi(virt), sym, rest(p));
        } else if (strcmp(kw, "app") == 0) {
            char* id = next_word(&p); char* sec = next_word(&p);
            if (id && c->napps < 8) { c->app_ids[c->napps] = strtoull(id, NULL, 10); c->app_secrets[c->napps++] = bz_strdup(sec ? sec : ""); }
        } else bz_log(300, "server: %s: unknown line '%s'", path, kw);
    }
    free(text);
    return 1;
}

static void catalog_free(catalog* c)
{
    if (!c) return;
    for (size_t i = 0; i < c->nrecs; i++) {
        cat_rec* r = &c->recs[i];
        free(r->guid); free(r->hdr); free(r->body); free(r->name); free(r->item_name); free(r->compat_of);
    }
    free(c->recs);
    for (size_t i = 0; i < c->nprods; i++) { free(c->prods[i].guid); free(c->prods[i].name); }
    free(c->prods);
    for (int i = 0; i < 2; i++) { free(c->carts[i].name); free(c->carts[i].tag); free(c->carts[i].currency); }
    for (size_t i = 0; i < c->ncurs; i++) { free(c->curs[i].code); free(c->curs[i].name); free(c->curs[i].symbol); }
    for (size_t i = 0; i < c->napps; i++) free(c->app_secrets[i]);
    free(c->dir);
    free(c);
}

static catalog* catalog_load(const char* dir)
{
    catalog* c = calloc(1, sizeof *c);
    c->dir = bz_strdup(dir);
    size_t n = 0; char** v = list_dir(dir, &n);
    for (size_t i = 0; i < n; i++) {
        char* p = net_fmt("%s/%s", dir, v[i]);
        struct stat st;
        if (stat(p, &st) == 0 && S_ISDIR(st.st_mode)) load_pairs(c, p, 1);
        else if (ends_with(v[i], ".mr")) load_mr(c, p);
        free(p);
    }
    load_pairs(c, dir, 0);
    bz_strv_free(v, n);

    /* compat records describe items: name, type */
    for (size_t i = 0; i < c->nrecs; i++) {
        cat_rec* r = &c->recs[i];
        r->stype = stype_of(r);
        if (r->type == 10 && r->body) r->compat_of = pb_get_str(r->body, r->blen, 3);
    }
    for (size_t i = 0; i < c->nrecs; i++) {
        cat_rec* k = &c->recs[i];
        if (!k->compat_of) continue;
        cat_rec* it = (cat_rec*)cat_find(c, k->compat_of);
        if (!it) continue;
        it->is_item = 1;
        char* nm = pb_get_str(k->body, k->blen, 2);
        if (nm && *nm && !it->item_name) it->item_name = nm; else free(nm);
        int32_t t = (int32_t)pb_get_int(k->body, k->blen, 4, 0);
        if (t) it->stype = t;
    }
    int any = 0;
    for (size_t i = 0; i < c->nrecs; i++) {
        cat_rec* r = &c->recs[i];
        if (r->type == 7) r->is_item = 1;
        if (!r->item_name) r->item_name = bz_strdup(r->name);
        any |= r->is_item;
    }
    if (!any)   /* no compat records: every record that is not a building block is an item */
        for (size_t i = 0; i < c->nrecs; i++) {
            int t = c->recs[i].type;
            c->recs[i].is_item = !(t == 1 || t == 2 || t == 3 || t == 5 || t == 6 || t == 10);
        }

    set_currency(c, "VRC", 0, 1, "C", "Coins");
    set_currency(c, "USD", 2, 0, "$", "US Dollar");
    set_cart(c, 0, 1, "AssetCartV1", "VRC", "Assets");
    set_cart(c, 1, 2, "CoinCartV1", "USD", "Coins");
    char* idx = net_fmt("%s/catalog.txt", dir);
    if (!parse_index(c, idx)) {
        /* no index: every item is sold for 100 coins, and two coin packs */
        for (size_t i = 0; i < c->nrecs; i++)
            if (c->recs[i].is_item) add_product(c, 0, c->recs[i].guid, NULL, 100, 0);
        add_product(c, 1, NULL, NULL, 499, 500);
        add_product(c, 1, NULL, NULL, 999, 1200);
    }
    free(idx);
    bz_log(400, "server: catalogue %s: %zu records, %zu products", dir, c->nrecs, c->nprods);
    return c;
}

const catalog* net_catalog(void)
{
    net_lock();
    char* dir = net_catalog_dir();
    char* sig = folder_signature(dir);
    if (!g_cat || !g_sig || strcmp(sig, g_sig) != 0 || strcmp(dir, g_cat->dir) != 0) {
        catalog_free(g_cat);
        g_cat = catalog_load(dir);
        free(g_sig); g_sig = sig; sig = NULL;
    }
    free(sig); free(dir);
    const catalog* c = g_cat;
    net_unlock();
    return c;
}

const cat_rec* cat_find(const catalog* c, const char* guid)
{
    if (!guid) return NULL;
    size_t lo = 0, hi = c->nrecs;
    while (lo < hi) {
        size_t mid = (lo + hi) / 2;
        int k = strcmp(c->recs[mid].guid, guid);
        if (k == 0) return &c->recs[mid];
        if (k < 0) lo = mid + 1; else hi = mid;
    }
    return NULL;
}

const cat_product* cat_product_by_id(const catalog* c, uint64_t id)
{
    for (size_t i = 0; i < c->nprods; i++) if (c->prods[i].id == id) return &c->prods[i];
    return NULL;
}

const cat_cart* cat_cart_by_id(const catalog* c, uint64_t id)
{
    for (int i = 0; i < 2; i++) if (c->carts[i].id == id) return &c->carts[i];
    return NULL;
}

const cat_currency* cat_currency_by_code(const catalog* c, const char* code)
{
    for (size_t i = 0; code && i < c->ncurs; i++) if (strcasecmp(c->curs[i].code, code) == 0) return &c->curs[i];
    return NULL;
}

char* cat_display(const catalog* c, const char* currency, uint64_t amount)
{
    const cat_currency* k = cat_currency_by_code(c, currency);
    if (!k || !k->decimals) return net_fmt("%s%llu", k && !k->is_virtual ? k->symbol : "", (unsigned long long)amount);
    uint64_t div = 1;
    for (uint32_t i = 0; i < k->decimals; i++) div *= 10;
    return net_fmt("%s%llu.%0*llu", k->symbol, (unsigned long long)(amount / div), (int)k->decimals,
                   (unsigned long long)(amount % div));
}

/* ------------------------------------------------------------------ install */
/* every catalogue guid named by a length-delimited field of msg (searched through nested messages) */
static void find_refs(const catalog* c, const uint8_t* msg, size_t len, int depth, char*** out, size_t* n)
{
    if (depth > 8) return;
    pb_reader r; pb_field f;
    pbr_init(&r, msg, len);
    while (pbr_next(&r, &f)) {
        if (f.wire != PB_LEN || !f.len) continue;
        if (f.len <= 128) {
            char* s = pbf_strdup(&f);
            if (cat_find(c, s)) { *out = realloc(*out, (*n + 1) * sizeof **out); (*out)[(*n)++] = s; continue; }
            free(s);
        }
        pb_reader t; pb_field g; int ok = 1;
        pbr_init(&t, f.data, f.len);
        while (pbr_next(&t, &g)) if (g.field == 0) { ok = 0; break; }
        if (ok && !t.err) find_refs(c, f.data, f.len, depth + 1, out, n);
    }
}

static void put_rec(const cat_rec* r, int with_body)
{
    if (with_body) store_put(r->guid, r->hdr, r->hlen, r->body ? r->body : (const uint8_t*)"", r->blen, 1);
    else if (!store_has(r->guid)) store_put(r->guid, r->hdr, r->hlen, NULL, 0, 0);
}

/* installs the package of guid and everything it names; 1 if guid is in the catalogue */
static int install(const catalog* c, const char* guid, char* pkg_done, char* rec_done)
{
    const cat_rec* r = cat_find(c, guid);
    if (!r) return 0;
    size_t ri = (size_t)(r - c->recs);
    if (rec_done[ri]) return 1;
    rec_done[ri] = 1;
    char** todo = NULL; size_t nt = 0;
    if (!pkg_done[r->pkg]) {
        pkg_done[r->pkg] = 1;
        for (size_t i = 0; i < c->nrecs; i++)
            if (c->recs[i].pkg == r->pkg) {
                put_rec(&c->recs[i], 1);
                todo = realloc(todo, (nt + 1) * sizeof *todo); todo[nt++] = bz_strdup(c->recs[i].guid);
            }
    }
    for (size_t i = 0; i < c->nrecs; i++)   /* the compat records that describe it */
        if (c->recs[i].compat_of && strcmp(c->recs[i].compat_of, guid) == 0) {
            todo = realloc(todo, (nt + 1) * sizeof *todo); todo[nt++] = bz_strdup(c->recs[i].guid);
        }
    if (r->body) find_refs(c, r->body, r->blen, 0, &todo, &nt);
    for (size_t i = 0; i < nt; i++) install(c, todo[i], pkg_done, rec_done);
    bz_strv_free(todo, nt);
    return 1;
}

typedef void (*progress_fn)(uint64_t, uint64_t);

typedef struct { uint32_t id; progress_fn cb; } closet_req;

/* Hooks for the asset store's download / sync (asset.c, N1): install one guid from the
 * catalogue (1 if the catalogue has it), and bring the whole catalogue into the store. */
int net_catalog_install(const char* guid)
{
    net_lock();
    const catalog* c = net_catalog();
    char* pkg_done = calloc((size_t)c->npkgs + 1, 1);
    char* rec_done = calloc(c->nrecs + 1, 1);
    int ok = guid ? install(c, guid, pkg_done, rec_done) : 0;
    free(pkg_done); free(rec_done);
    net_unlock();
    return ok;
}

/* what the server tells of a guid (the asset info of one the store lacks): its record and the
 * compat records that describe it, complete as the sync puts them (compat records and avatars),
 * else the header; 1 if the catalogue has either */
int net_catalog_describe(const char* guid)
{
    net_lock();
    const catalog* c = net_catalog();
    int found = 0;
    for (size_t i = 0; i < c->nrecs; i++)
        if (strcmp(c->recs[i].guid, guid) == 0 || (c->recs[i].compat_of && strcmp(c->recs[i].compat_of, guid) == 0)) {
            put_rec(&c->recs[i], c->recs[i].type == 10 || c->recs[i].type == 7);
            found = 1;
        }
    net_unlock();
    return found;
}

void net_catalog_sync(int install_missing, progress_fn cb)
{
    net_lock();
    const catalog* c = net_catalog();
    uint64_t total = c->nrecs, done = 0;
    for (size_t i = 0; i < c->nrecs; i++) {
        const cat_rec* r = &c->recs[i];
        int inst = 0; uint8_t* body = NULL;
        int had = store_get(r->guid, NULL, NULL, &body, NULL, &inst);
        free(body);
        /* compat records are the searchable metadata and avatars the app's avatar list
         * (bradaza_avatars_fetch_available reads their bodies): always complete; installed records
         * are refreshed; the rest gets its header, and its body with install_missing */
        put_rec(r, r->type == 10 || r->type == 7 || (had && inst) || install_missing);
        if (cb) cb(++done, total);
    }
    net_unlock();
}

/* ------------------------------------------------------------------ closet
 * list 0: guids the store holds as installed; list 1 (the account's items): what the signed-in
 * account owns, the assets it bought and the catalogue's items that cost nothing (no asset product
 * of catalog.txt sells them for more than 0); list 2 (new): catalogue items not installed yet.
 * Each string is padded with NULs to at least 37 bytes (the C# reads exactly 36 chars). */
static void closet_add(uint32_t id, int list, const char* g)
{
    size_t n = strlen(g), cap = n < 37 ? 37 : n + 1;
    char* s = calloc(1, cap + 1);
    memcpy(s, g, n);
    task_list_take(id, list, s, cap);
}

static int costs_nothing(const catalog* c, const char* guid)
{
    for (size_t i = 0; i < c->nprods; i++)
        if (!c->prods[i].coins && c->prods[i].price > 0 && c->prods[i].guid && strcmp(c->prods[i].guid, guid) == 0) return 0;
    return 1;
}

static void closet_work(void* arg)
{
    closet_req* q = arg;
    uint32_t id = q->id;
    net_lock();
    const catalog* c = net_catalog();
    size_t n = 0;
    char** inst = store_list(-1, 1, &n);
    for (size_t i = 0; i < n; i++) {
        closet_add(id, 0, inst[i]);
        if (q->cb) q->cb((uint64_t)(i + 1), (uint64_t)n);
    }
    size_t np = 0;
    char** bought = net_purchased(&np);           /* lines "<guid> <mtime> <name>" */
    for (size_t i = 0; i < np; i++) {
        char* sp = strchr(bought[i], ' ');
        if (sp) *sp = 0;
        if (!cat_find(c, bought[i]) || !costs_nothing(c, bought[i])) closet_add(id, 1, bought[i]);
    }
    bz_strv_free(bought, np);
    for (size_t i = 0; i < c->nrecs; i++) {
        if (!c->recs[i].is_item) continue;
        if (costs_nothing(c, c->recs[i].guid)) closet_add(id, 1, c->recs[i].guid);
        int have = 0;
        for (size_t j = 0; j < n && !have; j++) have = strcmp(inst[j], c->recs[i].guid) == 0;
        if (!have) closet_add(id, 2, c->recs[i].guid);
    }
    net_unlock();
    bz_strv_free(inst, n);
    task_set_status(id, 1);
    free(q);
}

static uint32_t start_closet(progress_fn cb)
{
    uint32_t id = task_new();
    closet_req* q = calloc(1, sizeof *q);
    q->id = id; q->cb = cb;
    return task_run_async(id, closet_work, q);
}

BZ_EXPORT uint32_t bradaza_net_closet(void) { return start_closet(NULL); }
BZ_EXPORT uint32_t bradaza_net_closet_callback(progress_fn cb) { return start_closet(cb); }
BZ_EXPORT uint32_t bradaza_net_closet_with_progress(uint64_t* current, uint64_t* total)
{
    if (current) *current = 0;
    if (total) *total = 0;
    return start_closet(NULL);
}

static int32_t closet_count(uint32_t task, int list, int32_t* n)
{
    if (n) *n = (int32_t)task_list_count(task, list);
    return task_exists(task) ? 1 : 0;
}

static int32_t closet_fill(uint32_t task, int list, void** out)
{
    if (!task_exists(task) || !out) return 0;
    list_copy(task, list, task_list_count(task, list), out, NULL);
    return 1;
}

BZ_EXPORT int32_t bradaza_net_closet_count(uint32_t task, int32_t* n)         { return closet_count(task, 0, n); }
BZ_EXPORT int32_t bradaza_net_closet_guids(uint32_t task, void** g)           { return closet_fill(task, 0, g); }
BZ_EXPORT int32_t bradaza_net_closet_count_updated(uint32_t task, int32_t* n) { return closet_count(task, 1, n); }
BZ_EXPORT int32_t bradaza_net_closet_guids_updated(uint32_t task, void** g)   { return closet_fill(task, 1, g); }
BZ_EXPORT int32_t bradaza_net_closet_count_new(uint32_t task, int32_t* n)     { return closet_count(task, 2, n); }
BZ_EXPORT int32_t bradaza_net_closet_guids_new(uint32_t task, void** g)       { return closet_fill(task, 2, g); }

/* ------------------------------------------------------------------ app guids: the catalogue's items */
BZ_EXPORT uint32_t bradaza_net_get_app_guids(void)
{
    uint32_t id = task_new();
    net_lock();
    const catalog* c = net_catalog();
    for (size_t i = 0; i < c->nrecs; i++)
        if (c->recs[i].is_item) {
            task_list_add(id, 0, c->recs[i].guid, strlen(c->recs[i].guid) + 1);
            task_list_add(id, 1, c->recs[i].item_name, strlen(c->recs[i].item_name) + 1);
        }
    net_unlock();
    task_set_status(id, 0);
    return task_done(id);
}

BZ_EXPORT int32_t bradaza_net_get_app_guids_data(uint32_t task, int64_t* len, void** guids, void** names)
{
    if (!task_exists(task)) return -1;
    size_t n = task_list_count(task, 0);
    const void** g = task_alloc(task, (n + 1) * sizeof *g);
    const void** m = task_alloc(task, (n + 1) * sizeof *m);
    for (size_t i = 0; i < n; i++) { g[i] = task_list_item(task, 0, i, NULL); m[i] = task_list_item(task, 1, i, NULL); }
    if (len) *len = (int64_t)n;
    if (guids) *guids = (void*)g;
    if (names) *names = (void*)m;
    return task_get_status(task, -1);
}
