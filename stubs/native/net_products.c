/* Stand-in for the native library Bradaza's remote server (libBradaza.so); not the product's code. */
/* net_products.c: the shop's catalogue requests (app shop info, categories, products, slabs),
 * answered from the catalogue folder (net_catalog.c). Categories: the asset cart's root (100) with
 * one child per SchematicType of the products it sells (100 + type), and the coin cart's root (200). */
#include "net_internal.h"
#include <stdlib.h>
#include <string.h>

static const char* k_type_names[] = {
    "Other", "Figures", "Clothing", "Hair", "Props", "Materials", "Avatars", "Morphs", "Decals",
    "Poses", "Morph masks", "Material variations", "Eyes", "Parts", "Morph animations",
    "Collections", "Material id masks", "Weights"
};

static const cat_cart* cart_of(const catalog* c, const cat_product* p) { return &c->carts[p->coins ? 1 : 0]; }

static int is_root(const catalog* c, uint64_t id) { return id == c->carts[0].root_category || id == c->carts[1].root_category; }

static int cat_exists(const catalog* c, uint64_t id)
{
    if (is_root(c, id)) return 1;
    for (size_t i = 0; i < c->nprods; i++) if (!c->prods[i].coins && c->prods[i].category == id) return 1;
    return 0;
}

/* product ids of a category: its own products, or for a root every product of that cart */
static size_t cat_products(const catalog* c, uint64_t id, uint64_t** out)
{
    size_t n = 0; *out = NULL;
    for (size_t i = 0; i < c->nprods; i++) {
        const cat_product* p = &c->prods[i];
        int in = p->category == id || (is_root(c, id) && cart_of(c, p)->root_category == id);
        if (in) { *out = realloc(*out, (n + 1) * sizeof **out); (*out)[n++] = p->id; }
    }
    return n;
}

static size_t cat_children(const catalog* c, uint64_t id, uint64_t** out)
{
    size_t n = 0; *out = NULL;
    if (id != c->carts[0].root_category) return 0;
    for (size_t i = 0; i < c->nprods; i++) {
        const cat_product* p = &c->prods[i];
        if (p->coins || p->category == id) continue;
        int seen = 0;
        for (size_t j = 0; j < n; j++) if ((*out)[j] == p->category) seen = 1;
        if (!seen) { *out = realloc(*out, (n + 1) * sizeof **out); (*out)[n++] = p->category; }
    }
    return n;
}

static const char* cat_title(const catalog* c, uint64_t id)
{
    if (id == c->carts[0].root_category) return c->carts[0].name;
    if (id == c->carts[1].root_category) return c->carts[1].name;
    uint64_t t = id - c->carts[0].root_category;
    return t < sizeof k_type_names / sizeof *k_type_names ? k_type_names[t] : "Other";
}

static char* sku_of(const cat_product* p)
{
    return p->coins ? net_fmt("coins-%u", p->amount) : net_fmt("asset-%s", p->guid);
}

static void write_price(buf_t* b, uint32_t field, const catalog* c, const cat_product* p)
{
    const char* cur = cart_of(c, p)->currency;
    char* disp = cat_display(c, cur, p->price);
    size_t m = pbw_begin(b, field);
    net_w_u64(b, 1, p->price);
    net_w_str(b, 2, disp);
    net_w_str(b, 3, cur);
    pbw_end(b, m);
    free(disp);
}

void cat_write_slab(buf_t* b, const catalog* c, const cat_product* p)
{
    char* sku = sku_of(p);
    char* hash = net_fmt("%016llx", (unsigned long long)net_hash64(sku, strlen(sku), p->price));
    net_w_u64(b, 1, p->id);
    net_w_str(b, 2, p->name);
    net_w_str(b, 3, sku);
    write_price(b, 4, c, p);
    net_w_str(b, 6, p->coins ? "virtual_currency" : "asset");
    net_w_str(b, 9, p->coins ? "coins" : k_type_names[p->schematic_type >= 0 && p->schematic_type < 18 ? p->schematic_type : 0]);
    net_w_str(b, 10, hash);
    free(sku); free(hash);
}

void cat_write_detail(buf_t* b, const catalog* c, const cat_product* p)
{
    char* sku = sku_of(p);
    net_w_u64(b, 1, p->id);
    net_w_str(b, 2, p->name);
    net_w_str(b, 3, sku);
    net_w_str(b, 4, p->coins ? "virtual_currency" : "asset");
    write_price(b, 5, c, p);
    net_w_bool(b, 6, 1);
    net_w_str(b, 14, p->name);
    net_w_str(b, 15, p->coins ? "coins" : k_type_names[p->schematic_type >= 0 && p->schematic_type < 18 ? p->schematic_type : 0]);
    if (p->coins) {
        size_t m = pbw_begin(b, 18);
        net_w_u64(b, 1, p->id);
        net_w_str(b, 2, c->carts[0].currency);      /* the coins credited: the asset cart's currency */
        net_w_u64(b, 3, p->amount);
        pbw_end(b, m);
    } else {
        size_t m = pbw_begin(b, 19);
        net_w_u64(b, 1, p->id);
        net_w_str(b, 2, p->guid);
        net_w_u64(b, 3, p->price);
        pbw_end(b, m);
    }
    free(sku);
}

static uint64_t req_id(const uint8_t* req, size_t len) { return (uint64_t)pb_get_int(req, len, 1, 0); }

static size_t req_ids(const uint8_t* req, size_t len, uint64_t** ids)
{
    pb_reader r; pb_field f; size_t n = 0; *ids = NULL;
    pbr_init(&r, req, len);
    while (pbr_next(&r, &f)) if (f.field == 1) net_add_u64s(&f, ids, &n);
    return n;
}

int net_h_app_info(const uint8_t* req, size_t len, buf_t* out)
{
    uint64_t app = req_id(req, len);
    if (!app) return net_err(out, "invalid app id");
    net_lock();
    const catalog* c = net_catalog();
    int known = c->napps == 0;
    for (size_t i = 0; i < c->napps; i++) if (c->app_ids[i] == app) known = 1;
    if (!known) { net_unlock(); return net_err(out, "unknown app %llu", (unsigned long long)app); }
    for (int k = 0; k < 2; k++) {
        const cat_cart* cc = &c->carts[k];
        size_t m = pbw_begin(out, 2);
        net_w_u64(out, 1, cc->id);
        net_w_str(out, 2, cc->name);
        net_w_str(out, 3, cc->tag);
        net_w_str(out, 4, cc->currency);
        net_w_u64(out, 5, cc->root_category);
        pbw_end(out, m);
    }
    net_w_u64(out, 3, c->carts[0].root_category);
    for (size_t i = 0; i < c->ncurs; i++) {
        const cat_currency* k = &c->curs[i];
        size_t m = pbw_begin(out, 4);
        net_w_str(out, 1, k->code);
        net_w_str(out, 2, k->name);
        net_w_str(out, 3, k->symbol);
        net_w_u64(out, 4, k->decimals);
        net_w_bool(out, 5, k->is_virtual);
        pbw_end(out, m);
    }
    net_unlock();
    return 0;
}

static void write_full(buf_t* out, const catalog* c, uint64_t id)
{
    uint64_t* prods; size_t np = cat_products(c, id, &prods);
    uint64_t* kids; size_t nk = cat_children(c, id, &kids);
    size_t m = pbw_begin(out, 1);
    net_w_u64(out, 1, id);
    if (!is_root(c, id)) { uint64_t parent = c->carts[0].root_category; net_w_u64s(out, 2, &parent, 1); }
    net_w_u64s(out, 3, prods, np);
    net_w_u64s(out, 4, kids, nk);
    net_w_bool(out, 5, is_root(c, id));
    net_w_str(out, 6, cat_title(c, id));
    net_w_bool(out, 7, 1);
    net_w_bool(out, 8, 1);
    pbw_end(out, m);
    for (size_t i = 0; i < nk; i++) write_full(out, c, kids[i]);
    free(prods); free(kids);
}

int net_h_category_full(const uint8_t* req, size_t len, buf_t* out)
{
    uint64_t id = req_id(req, len);
    net_lock();
    const catalog* c = net_catalog();
    int rc = 0;
    if (!cat_exists(c, id)) rc = net_err(out, "category %llu not found", (unsigned long long)id);
    else write_full(out, c, id);
    net_unlock();
    return rc;
}

int net_h_category_detail(const uint8_t* req, size_t len, buf_t* out)
{
    uint64_t id = req_id(req, len);
    net_lock();
    const catalog* c = net_catalog();
    int rc = 0;
    if (!cat_exists(c, id)) rc = net_err(out, "category %llu not found", (unsigned long long)id);
    else {
        uint64_t* prods; size_t np = cat_products(c, id, &prods);
        uint64_t* kids; size_t nk = cat_children(c, id, &kids);
        net_w_u64(out, 1, id);
        net_w_str(out, 2, cat_title(c, id));
        net_w_bool(out, 3, 1);
        net_w_u64s(out, 6, kids, nk);
        net_w_u64s(out, 7, prods, np);
        free(prods); free(kids);
    }
    net_unlock();
    return rc;
}

/* one product by id, written by `write` (slab or detail) */
static int product_one(const uint8_t* req, size_t len, buf_t* out, void (*write)(buf_t*, const catalog*, const cat_product*))
{
    uint64_t id = req_id(req, len);
    net_lock();
    const catalog* c = net_catalog();
    const cat_product* p = cat_product_by_id(c, id);
    int rc = 0;
    if (!p) rc = net_err(out, "product %llu not found", (unsigned long long)id);
    else write(out, c, p);
    net_unlock();
    return rc;
}

int net_h_product_slab(const uint8_t* req, size_t len, buf_t* out)   { return product_one(req, len, out, cat_write_slab); }
int net_h_product_detail(const uint8_t* req, size_t len, buf_t* out) { return product_one(req, len, out, cat_write_detail); }

int net_h_products_by_assets(const uint8_t* req, size_t len, buf_t* out)
{
    pb_reader r; pb_field f;
    net_lock();
    const catalog* c = net_catalog();
    pbr_init(&r, req, len);
    while (pbr_next(&r, &f)) {
        if (f.field != 1 || f.wire != PB_LEN) continue;
        char* g = pbf_strdup(&f);
        uint64_t* ids = NULL; size_t n = 0;
        for (size_t i = 0; i < c->nprods; i++)
            if (!c->prods[i].coins && c->prods[i].guid && strcmp(c->prods[i].guid, g) == 0) {
                ids = realloc(ids, (n + 1) * sizeof *ids); ids[n++] = c->prods[i].id;
            }
        if (n) {
            size_t m = pbw_begin(out, 1);
            pbw_str_f(out, 1, g);
            size_t v = pbw_begin(out, 2);
            net_w_u64s(out, 1, ids, n);
            pbw_end(out, v);
            pbw_end(out, m);
        }
        free(ids); free(g);
    }
    net_unlock();
    return 0;
}

int net_h_assets_by_products(const uint8_t* req, size_t len, buf_t* out)
{
    uint64_t* ids; size_t n = req_ids(req, len, &ids);
    net_lock();
    const catalog* c = net_catalog();
    for (size_t i = 0; i < n; i++) {
        const cat_product* p = cat_product_by_id(c, ids[i]);
        if (!p) continue;
        size_t m = pbw_begin(out, 1);
        pbw_uint_f(out, 1, p->id);
        size_t v = pbw_begin(out, 2);
        if (p->guid) pbw_str_f(out, 1, p->guid);
        pbw_end(out, v);
        pbw_end(out, m);
    }
    net_unlock();
    free(ids);
    return 0;
}

int net_h_slabs_by_product_ids(const uint8_t* req, size_t len, buf_t* out)
{
    uint64_t* ids; size_t n = req_ids(req, len, &ids);
    net_lock();
    const catalog* c = net_catalog();
    for (size_t i = 0; i < n; i++) {
        const cat_product* p = cat_product_by_id(c, ids[i]);
        if (!p) continue;
        size_t m = pbw_begin(out, 1);
        cat_write_slab(out, c, p);
        pbw_end(out, m);
    }
    net_unlock();
    free(ids);
    return 0;
}

int net_h_slabs_by_category(const uint8_t* req, size_t len, buf_t* out)
{
    uint64_t id = req_id(req, len);
    net_lock();
    const catalog* c = net_catalog();
    int rc = 0;
    if (!cat_exists(c, id)) rc = net_err(out, "category %llu not found", (unsigned long long)id);
    else {
        uint64_t* prods; size_t np = cat_products(c, id, &prods);
        for (size_t i = 0; i < np; i++) {
            size_t m = pbw_begin(out, 1);
            cat_write_slab(out, c, cat_product_by_id(c, prods[i]));
            pbw_end(out, m);
        }
        free(prods);
    }
    net_unlock();
    return rc;
}

int net_h_products_by_category(const uint8_t* req, size_t len, buf_t* out)
{
    uint64_t id = req_id(req, len);
    net_lock();
    const catalog* c = net_catalog();
    int rc = 0;
    if (!cat_exists(c, id)) rc = net_err(out, "category %llu not found", (unsigned long long)id);
    else {
        uint64_t* prods; size_t np = cat_products(c, id, &prods);
        for (size_t i = 0; i < np; i++) {
            size_t m = pbw_begin(out, 1);
            cat_write_detail(out, c, cat_product_by_id(c, prods[i]));
            pbw_end(out, m);
        }
        free(prods);
    }
    net_unlock();
    return rc;
}
