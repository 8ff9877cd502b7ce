/* Stand-in for the native library Bradaza's remote server (libBradaza.so); not the product's code. */
/* net_shop.c: bradaza_net_request / bradaza_net_response (the shop and session service) and the
 * shop's per-user state: carts, check-out, orders, billing profiles, currency wallets, purchases.
 * Billing answers unpaid: a check-out paid by card is declined unless a test calls
 * bradaza_stub_set_billing(1); coin balances start at 0 unless a test calls
 * bradaza_stub_grant_currency(n). State is kept in the kv store (namespaces net.carts, net.wallets,
 * net.billing, net.purchased, net.orders). */
#include "net_internal.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>
#include <time.h>

#define NS_CARTS     "net.carts"
#define NS_WALLETS   "net.wallets"
#define NS_BILLING   "net.billing"
#define NS_PURCHASED "net.purchased"
#define NS_ORDERS    "net.orders"
#define NS_META      "net.meta"

enum { CHECKOUT_SUCCESS = 0, CHECKOUT_NOT_ENOUGH_CURRENCY = 1 };   /* NetCheckOutInitStatusType */
enum { ORDER_PAID = 1, ORDER_DECLINED = 2 };

static int g_billing_paid;   /* set only by tests */

/* ------------------------------------------------------------------ test-only entry points */
BZ_EXPORT int32_t bradaza_stub_set_billing(int32_t paid)
{
    net_lock(); g_billing_paid = paid != 0; net_unlock();
    return 1;
}

static int64_t wallet_get(const char* user, const char* cur)
{
    char* k = net_fmt("%s|%s", user, cur);
    uint8_t* v = NULL; size_t n = 0; int64_t b = 0;
    if (kv_get(NS_WALLETS, k, &v, &n)) { b = strtoll((char*)v, NULL, 10); free(v); }
    free(k);
    return b;
}

static void wallet_set(const char* user, const char* cur, int64_t b)
{
    char* k = net_fmt("%s|%s", user, cur);
    char buf[32]; snprintf(buf, sizeof buf, "%lld", (long long)(b < 0 ? 0 : b));
    kv_put(NS_WALLETS, k, buf, strlen(buf));
    free(k);
}

/* adds amount (may be negative) to the signed-in user's (or guest's) coin balance; returns it */
BZ_EXPORT int64_t bradaza_stub_grant_currency(int64_t amount)
{
    char u[64]; net_user_key(u);
    net_lock();
    const catalog* c = net_catalog();
    int64_t b = wallet_get(u, c->carts[0].currency) + amount;
    wallet_set(u, c->carts[0].currency, b);
    b = wallet_get(u, c->carts[0].currency);
    net_unlock();
    return b;
}

/* ------------------------------------------------------------------ carts */
typedef struct { uint64_t pid; uint32_t qty; int64_t created; } citem;
typedef struct { int64_t created, modified; uint32_t version; citem* it; size_t n; } cart_t;

static char* cart_key(const char* user, uint64_t cfg, const char* qual)
{
    return net_fmt("%s|%llu|%s", user, (unsigned long long)cfg, qual ? qual : "");
}

static void cart_load(const char* key, cart_t* c)
{
    memset(c, 0, sizeof *c);
    uint8_t* v = NULL; size_t n = 0;
    if (!kv_get(NS_CARTS, key, &v, &n)) { c->created = c->modified = net_now(); return; }
    char* save = NULL; int first = 1;
    for (char* line = strtok_r((char*)v, "\n", &save); line; line = strtok_r(NULL, "\n", &save)) {
        if (first) {
            long long cr = 0, mo = 0; unsigned ver = 0;
            sscanf(line, "%lld %lld %u", &cr, &mo, &ver);
            c->created = cr; c->modified = mo; c->version = ver; first = 0;
        } else {
            unsigned long long pid = 0; unsigned qty = 0; long long cr = 0;
            if (sscanf(line, "%llu %u %lld", &pid, &qty, &cr) == 3) {
                c->it = realloc(c->it, (c->n + 1) * sizeof *c->it);
                c->it[c->n++] = (citem){ pid, qty, cr };
            }
        }
    }
    free(v);
}

static void cart_save(const char* key, cart_t* c)
{
    buf_t b; buf_init(&b);
    char* h = net_fmt("%lld %lld %u\n", (long long)c->created, (long long)c->modified, c->version);
    buf_append(&b, h, strlen(h)); free(h);
    for (size_t i = 0; i < c->n; i++) {
        char* l = net_fmt("%llu %u %lld\n", (unsigned long long)c->it[i].pid, c->it[i].qty, (long long)c->it[i].created);
        buf_append(&b, l, strlen(l)); free(l);
    }
    kv_put(NS_CARTS, key, b.data, b.len);
    buf_free(&b);
}

static void cart_touch(cart_t* c) { c->modified = net_now(); c->version++; }

static uint64_t cart_total(const catalog* cat, const cart_t* c)
{
    uint64_t t = 0;
    for (size_t i = 0; i < c->n; i++) {
        const cat_product* p = cat_product_by_id(cat, c->it[i].pid);
        if (p) t += (uint64_t)p->price * c->it[i].qty;
    }
    return t;
}

static void write_currency(buf_t* b, uint32_t field, const cat_currency* k)
{
    if (!k) return;
    size_t m = pbw_begin(b, field);
    net_w_str(b, 1, k->code); net_w_str(b, 2, k->name); net_w_str(b, 3, k->symbol);
    net_w_u64(b, 4, k->decimals); net_w_bool(b, 5, k->is_virtual);
    pbw_end(b, m);
}

/* NetCartResponse fields */
static void write_cart(buf_t* b, const catalog* cat, const cat_cart* cc, const char* qual, const cart_t* c)
{
    uint64_t cust = net_customer_id();
    uint64_t total = cart_total(cat, c);
    char* disp = cat_display(cat, cc->currency, total);
    if (cust) pbw_int_f(b, 1, (int64_t)cust);
    net_w_str(b, 2, qual);
    net_w_u64(b, 3, cc->id);
    net_w_u64(b, 4, total);
    net_w_str(b, 5, disp);
    net_w_u64(b, 6, total);
    net_w_str(b, 7, disp);
    net_w_u64(b, 8, (uint64_t)c->created);
    net_w_u64(b, 9, (uint64_t)c->modified);
    net_w_u64(b, 10, c->version);
    for (size_t i = 0; i < c->n; i++) {
        const cat_product* p = cat_product_by_id(cat, c->it[i].pid);
        if (!p) continue;
        char* sku = p->coins ? net_fmt("coins-%u", p->amount) : net_fmt("asset-%s", p->guid);
        char* pd = cat_display(cat, cc->currency, p->price);
        size_t m = pbw_begin(b, 11);
        net_w_u64(b, 1, p->id);
        net_w_str(b, 2, p->name);
        net_w_str(b, 3, sku);
        net_w_str(b, 4, "default");
        net_w_str(b, 5, p->coins ? "virtual_currency" : "asset");
        net_w_u64(b, 7, p->price);
        net_w_str(b, 8, pd);
        net_w_u64(b, 9, p->price);
        net_w_str(b, 10, pd);
        net_w_u64(b, 11, c->it[i].qty);
        net_w_u64(b, 12, (uint64_t)c->it[i].created);
        pbw_end(b, m);
        free(sku); free(pd);
    }
    net_w_str(b, 12, cc->currency);
    write_currency(b, 13, cat_currency_by_code(cat, cc->currency));
    net_w_bool(b, 14, c->n == 0);
    free(disp);
}

/* common front of the cart requests: reads CartConfigId (field cfg_f) and CartQualifier (qual_f) */
typedef struct { const catalog* cat; const cat_cart* cc; char user[64]; char* qual; char* key; cart_t cart; } cart_ctx;

static int cart_open(const uint8_t* req, size_t len, uint32_t cfg_f, uint32_t qual_f, cart_ctx* x, buf_t* out)
{
    memset(x, 0, sizeof *x);
    uint64_t cfg = (uint64_t)pb_get_int(req, len, cfg_f, 0);
    x->cat = net_catalog();
    x->cc = cat_cart_by_id(x->cat, cfg);
    if (!x->cc) return net_err(out, "unknown cart config %llu", (unsigned long long)cfg);
    net_user_key(x->user);
    x->qual = pb_get_str(req, len, qual_f);
    if (!x->qual) x->qual = bz_strdup("");
    x->key = cart_key(x->user, cfg, x->qual);
    cart_load(x->key, &x->cart);
    return 0;
}

static void cart_close(cart_ctx* x) { free(x->qual); free(x->key); free(x->cart.it); }

static int cart_reply(cart_ctx* x, buf_t* out, int save)
{
    if (save) cart_save(x->key, &x->cart);
    out->len = 0;
    write_cart(out, x->cat, x->cc, x->qual, &x->cart);
    return 0;
}

static int h_get_cart(const uint8_t* req, size_t len, buf_t* out)
{
    cart_ctx x; int rc = cart_open(req, len, 1, 2, &x, out);
    if (!rc) rc = cart_reply(&x, out, 0);
    cart_close(&x);
    return rc;
}

static int h_setup_cart(const uint8_t* req, size_t len, buf_t* out)
{
    cart_ctx x; int rc = cart_open(req, len, 1, 2, &x, out);
    char* cur = pb_get_str(req, len, 3);
    if (!rc && (!cur || strcasecmp(cur, x.cc->currency) != 0))
        rc = net_err(out, "currency %s is not accepted by cart %llu", cur ? cur : "", (unsigned long long)x.cc->id);
    if (!rc) { cart_touch(&x.cart); rc = cart_reply(&x, out, 1); }
    free(cur); cart_close(&x);
    return rc;
}

static int h_clear_cart(const uint8_t* req, size_t len, buf_t* out)
{
    cart_ctx x; int rc = cart_open(req, len, 1, 2, &x, out);
    if (!rc) { x.cart.n = 0; cart_touch(&x.cart); rc = cart_reply(&x, out, 1); }
    cart_close(&x);
    return rc;
}

static citem* cart_find(cart_t* c, uint64_t pid)
{
    for (size_t i = 0; i < c->n; i++) if (c->it[i].pid == pid) return &c->it[i];
    return NULL;
}

static int product_fits(cart_ctx* x, uint64_t pid, buf_t* out)
{
    const cat_product* p = cat_product_by_id(x->cat, pid);
    if (!p || p->coins != x->cc->coins)
        return net_err(out, "product %llu is not sold in cart %llu", (unsigned long long)pid, (unsigned long long)x->cc->id);
    return 0;
}

static int h_add_to_cart(const uint8_t* req, size_t len, buf_t* out)
{
    cart_ctx x; int rc = cart_open(req, len, 1, 4, &x, out);
    uint64_t pid = (uint64_t)pb_get_int(req, len, 2, 0);
    uint32_t qty = (uint32_t)pb_get_int(req, len, 3, 0);
    if (!rc) rc = product_fits(&x, pid, out);
    if (!rc && !qty) rc = net_err(out, "quantity must be at least 1");
    if (!rc) {
        const cat_product* p = cat_product_by_id(x.cat, pid);
        citem* it = cart_find(&x.cart, pid);
        if (it) it->qty += qty;
        else {
            x.cart.it = realloc(x.cart.it, (x.cart.n + 1) * sizeof *x.cart.it);
            x.cart.it[x.cart.n++] = (citem){ pid, qty, net_now() };
            it = &x.cart.it[x.cart.n - 1];
        }
        if (!p->coins) it->qty = 1;      /* an asset is bought once */
        cart_touch(&x.cart);
        rc = cart_reply(&x, out, 1);
    }
    cart_close(&x);
    return rc;
}

static int h_remove_from_cart(const uint8_t* req, size_t len, buf_t* out)
{
    cart_ctx x; int rc = cart_open(req, len, 1, 4, &x, out);
    uint64_t pid = (uint64_t)pb_get_int(req, len, 2, 0);
    citem* it = rc ? NULL : cart_find(&x.cart, pid);
    if (!rc && !it) rc = net_err(out, "product %llu is not in the cart", (unsigned long long)pid);
    if (!rc) {
        size_t i = (size_t)(it - x.cart.it);
        memmove(&x.cart.it[i], &x.cart.it[i + 1], (x.cart.n - i - 1) * sizeof *it);
        x.cart.n--;
        cart_touch(&x.cart);
        rc = cart_reply(&x, out, 1);
    }
    cart_close(&x);
    return rc;
}

static int h_update_cart(const uint8_t* req, size_t len, buf_t* out)
{
    cart_ctx x; int rc = cart_open(req, len, 1, 5, &x, out);
    uint64_t pid = (uint64_t)pb_get_int(req, len, 2, 0);
    uint32_t qty = (uint32_t)pb_get_int(req, len, 4, 0);
    citem* it = rc ? NULL : cart_find(&x.cart, pid);
    if (!rc && !it) rc = net_err(out, "product %llu is not in the cart", (unsigned long long)pid);
    if (!rc && !qty) rc = net_err(out, "quantity must be at least 1");
    if (!rc) {
        const cat_product* p = cat_product_by_id(x.cat, pid);
        it->qty = (p && !p->coins) ? 1 : qty;
        cart_touch(&x.cart);
        rc = cart_reply(&x, out, 1);
    }
    cart_close(&x);
    return rc;
}

/* ------------------------------------------------------------------ check-out */
static char* checkout_hash(cart_ctx* x, uint64_t total)
{
    buf_t b; buf_init(&b);
    char* h = net_fmt("%s|%llu|%s|%u|%llu|", x->user, (unsigned long long)x->cc->id, x->qual, x->cart.version,
                      (unsigned long long)total);
    buf_append(&b, h, strlen(h)); free(h);
    for (size_t i = 0; i < x->cart.n; i++) {
        char* l = net_fmt("%llu:%u;", (unsigned long long)x->cart.it[i].pid, x->cart.it[i].qty);
        buf_append(&b, l, strlen(l)); free(l);
    }
    char* r = net_fmt("%016llx", (unsigned long long)net_hash64(b.data, b.len, 0xc0ffee));
    buf_free(&b);
    return r;
}

static const char* checkout_type(const cat_cart* cc) { return cc->coins ? "credit_card" : "virtual_currency"; }

static int h_checkout_init(const uint8_t* req, size_t len, buf_t* out)
{
    cart_ctx x; int rc = cart_open(req, len, 1, 2, &x, out);
    if (!rc && x.cart.n == 0) rc = net_err(out, "the cart is empty");
    if (!rc) {
        uint64_t address = (uint64_t)pb_get_int(req, len, 3, 0);
        uint64_t want = (uint64_t)pb_get_int(req, len, 4, 0);
        const char* cur = x.cc->currency;
        uint64_t total = cart_total(x.cat, &x.cart);
        int64_t bal = wallet_get(x.user, cur);
        int status = CHECKOUT_SUCCESS;
        uint64_t used = 0;
        if (!x.cc->coins) {                 /* paid in coins: the balance must cover it */
            if ((uint64_t)bal < total) status = CHECKOUT_NOT_ENOUGH_CURRENCY;
            else used = total;
        } else {                            /* paid by card, optionally with store credit */
            used = want;
            if (used > (uint64_t)bal) used = (uint64_t)bal;
            if (used > total) used = total;
        }
        uint64_t grand = x.cc->coins ? total - used : total;
        char* hash = checkout_hash(&x, total);
        char *dbal = cat_display(x.cat, cur, (uint64_t)bal), *dused = cat_display(x.cat, cur, used),
             *dtot = cat_display(x.cat, cur, total), *dtax = cat_display(x.cat, cur, 0),
             *dgrand = cat_display(x.cat, cur, grand);
        out->len = 0;
        if (status) pbw_int_f(out, 1, status);
        size_t m = pbw_begin(out, 2);
        write_cart(out, x.cat, x.cc, x.qual, &x.cart);
        pbw_end(out, m);
        m = pbw_begin(out, 3);
        net_w_u64(out, 1, address);
        size_t t = pbw_begin(out, 2);
        net_w_str(out, 1, checkout_type(x.cc));
        net_w_bool(out, 3, x.cc->coins);    /* a card needs its CVV */
        pbw_end(out, t);
        net_w_str(out, 3, cur);
        net_w_u64(out, 4, (uint64_t)bal);
        net_w_str(out, 5, dbal);
        net_w_u64(out, 6, used);
        net_w_str(out, 7, dused);
        net_w_bool(out, 8, bal > 0 && (x.cc->coins || (uint64_t)bal >= total));
        net_w_u64(out, 9, total);
        net_w_str(out, 10, dtot);
        net_w_u64(out, 11, total);
        net_w_str(out, 12, dtot);
        net_w_str(out, 14, dtax);
        net_w_u64(out, 15, grand);
        net_w_str(out, 16, dgrand);
        net_w_str(out, 17, hash);
        pbw_end(out, m);
        free(hash); free(dbal); free(dused); free(dtot); free(dtax); free(dgrand);
    }
    cart_close(&x);
    return rc;
}

/* billing profiles: net.billing[user] = lines "id address last4 month year type default cvv" */
typedef struct { char id[32]; uint64_t address; char last4[8]; uint32_t month, year; char type[24]; int def; uint32_t cvv; } card;

static size_t cards_load(const char* user, card** out)
{
    *out = NULL; size_t n = 0;
    uint8_t* v = NULL; size_t len = 0;
    if (!kv_get(NS_BILLING, user, &v, &len)) return 0;
    char* save = NULL;
    for (char* line = strtok_r((char*)v, "\n", &save); line; line = strtok_r(NULL, "\n", &save)) {
        card c; memset(&c, 0, sizeof c);
        unsigned long long a = 0;
        if (sscanf(line, "%31s %llu %7s %u %u %23s %d %u", c.id, &a, c.last4, &c.month, &c.year, c.type, &c.def, &c.cvv) == 8) {
            c.address = a;
            *out = realloc(*out, (n + 1) * sizeof **out); (*out)[n++] = c;
        }
    }
    free(v);
    return n;
}

static void cards_save(const char* user, const card* v, size_t n)
{
    buf_t b; buf_init(&b);
    for (size_t i = 0; i < n; i++) {
        char* l = net_fmt("%s %llu %s %u %u %s %d %u\n", v[i].id, (unsigned long long)v[i].address, v[i].last4,
                          v[i].month, v[i].year, v[i].type, v[i].def, v[i].cvv);
        buf_append(&b, l, strlen(l)); free(l);
    }
    if (n) kv_put(NS_BILLING, user, b.data, b.len); else kv_del(NS_BILLING, user);
    buf_free(&b);
}

static void record_purchase(const char* user, const catalog* cat, const cat_product* p)
{
    if (!p->guid) return;
    uint8_t* v = NULL; size_t n = 0;
    buf_t b; buf_init(&b);
    if (kv_get(NS_PURCHASED, user, &v, &n)) {
        char* pat = net_fmt("\n%s ", p->guid);
        char* hay = net_fmt("\n%s", (char*)v);
        int have = strstr(hay, pat) != NULL;
        free(pat); free(hay);
        buf_append(&b, v, n); free(v);
        if (have) { buf_free(&b); return; }
    }
    const cat_rec* r = cat_find(cat, p->guid);
    char* l = net_fmt("%s %lld %s\n", p->guid, (long long)net_now(), r ? r->item_name : p->name);
    buf_append(&b, l, strlen(l)); free(l);
    kv_put(NS_PURCHASED, user, b.data, b.len);
    buf_free(&b);
}

static uint64_t next_counter(const char* name, uint64_t start)
{
    uint8_t* v = NULL; size_t n = 0; uint64_t c = start;
    if (kv_get(NS_META, name, &v, &n)) { c = strtoull((char*)v, NULL, 10); free(v); }
    char buf[32]; snprintf(buf, sizeof buf, "%llu", (unsigned long long)(c + 1));
    kv_put(NS_META, name, buf, strlen(buf));
    return c;
}

static int h_checkout(const uint8_t* req, size_t len, buf_t* out)
{
    cart_ctx x; int rc = cart_open(req, len, 2, 3, &x, out);
    char* prof = pb_get_str(req, len, 1);
    char* type = pb_get_str(req, len, 4);
    char* hash = pb_get_str(req, len, 5);
    uint64_t want = (uint64_t)pb_get_int(req, len, 7, 0);
    char* cvv = pb_get_str(req, len, 8);
    if (!rc && x.cart.n == 0) rc = net_err(out, "the cart is empty");
    uint64_t total = rc ? 0 : cart_total(x.cat, &x.cart);
    char* now_hash = rc ? NULL : checkout_hash(&x, total);
    if (!rc && (!hash || strcmp(hash, now_hash) != 0)) rc = net_err(out, "the cart changed since check-out init; start again");
    if (!rc && (!type || strcmp(type, checkout_type(x.cc)) != 0))
        rc = net_err(out, "check-out type %s is not offered for this cart", type ? type : "");
    if (!rc) {
        const char* cur = x.cc->currency;
        int64_t bal = wallet_get(x.user, cur);
        int paid = 0; const char* why = "";
        uint64_t used = 0;
        if (!x.cc->coins) {
            if ((uint64_t)bal >= total) { paid = 1; used = total; }
            else why = "not enough currency";
        } else {
            card* cards; size_t nc = cards_load(x.user, &cards);
            card* use = NULL;
            for (size_t i = 0; i < nc; i++)
                if ((prof && *prof && strcmp(cards[i].id, prof) == 0) || ((!prof || !*prof) && cards[i].def)) use = &cards[i];
            used = want > (uint64_t)bal ? (uint64_t)bal : want;
            if (used > total) used = total;
            if (used == total) paid = 1;                         /* store credit covers it */
            else if (!use) why = "no billing profile";
            else if (!cvv || !*cvv || strtoul(cvv, NULL, 10) != use->cvv) why = "card verification failed";
            else if (!g_billing_paid) why = "payment declined";
            else paid = 1;
            free(cards);
        }
        uint64_t order = next_counter("next_order", 5001);
        char oid[32]; snprintf(oid, sizeof oid, "ord-%llu", (unsigned long long)order);
        buf_t ob; buf_init(&ob);
        char* head = net_fmt("%s %d %llu %llu\n", x.user, paid ? ORDER_PAID : ORDER_DECLINED,
                             (unsigned long long)x.cc->id, (unsigned long long)total);
        buf_append(&ob, head, strlen(head)); free(head);
        if (paid) {
            const char* coin_cur = x.cat->carts[0].currency;
            if (used) wallet_set(x.user, cur, wallet_get(x.user, cur) - (int64_t)used);
            for (size_t i = 0; i < x.cart.n; i++) {
                const cat_product* p = cat_product_by_id(x.cat, x.cart.it[i].pid);
                if (!p) continue;
                if (p->coins) wallet_set(x.user, coin_cur, wallet_get(x.user, coin_cur) + (int64_t)p->amount * x.cart.it[i].qty);
                else record_purchase(x.user, x.cat, p);
                char* l = net_fmt("%llu\n", (unsigned long long)p->id);
                buf_append(&ob, l, strlen(l)); free(l);
            }
            x.cart.n = 0;
            cart_touch(&x.cart);
            cart_save(x.key, &x.cart);
        }
        kv_put(NS_ORDERS, oid, ob.data, ob.len);
        buf_free(&ob);
        bz_log(400, "server: order %s %s%s%s", oid, paid ? "paid" : "declined", paid ? "" : ": ", why);
        out->len = 0;
        net_w_bool(out, 1, paid);
        net_w_str(out, 2, oid);
        net_w_u64(out, 3, paid ? ORDER_PAID : ORDER_DECLINED);
        char* st = paid ? bz_strdup("paid") : net_fmt("declined: %s", why);
        net_w_str(out, 4, st); free(st);
        net_w_str(out, 6, type);
    }
    free(now_hash); free(prof); free(type); free(hash); free(cvv);
    cart_close(&x);
    return rc;
}

static int h_checkout_success(const uint8_t* req, size_t len, buf_t* out)
{
    char* oid = pb_get_str(req, len, 1);
    uint8_t* v = NULL; size_t n = 0; int rc = 0;
    char u[64]; net_user_key(u);
    if (!oid || !kv_get(NS_ORDERS, oid, &v, &n)) rc = net_err(out, "order %s not found", oid ? oid : "");
    else {
        char user[64] = ""; int st = 0; unsigned long long cfg = 0, total = 0;
        sscanf((char*)v, "%63s %d %llu %llu", user, &st, &cfg, &total);
        if (strcmp(user, u) != 0) rc = net_err(out, "order %s not found", oid);
        else {
            const catalog* cat = net_catalog();
            const cat_cart* cc = cat_cart_by_id(cat, cfg);
            const char* cur = cc ? cc->currency : "";
            uint64_t* ids = NULL; size_t ni = 0;
            char* p = strchr((char*)v, '\n');
            while (p && *++p) { ids = realloc(ids, (ni + 1) * sizeof *ids); ids[ni++] = strtoull(p, &p, 10); }
            char *dt = cat_display(cat, cur, total), *dz = cat_display(cat, cur, 0);
            net_w_str(out, 1, oid);
            net_w_str(out, 2, st == ORDER_PAID ? "paid" : "declined");
            net_w_u64s(out, 3, ids, ni);
            net_w_u64(out, 4, total);
            net_w_str(out, 5, dt);
            net_w_str(out, 7, dz);
            net_w_u64(out, 8, st == ORDER_PAID ? total : 0);
            char* dg = cat_display(cat, cur, st == ORDER_PAID ? total : 0);
            net_w_str(out, 9, dg);
            free(dt); free(dz); free(dg); free(ids);
        }
    }
    free(v); free(oid);
    return rc;
}

/* ------------------------------------------------------------------ billing */
static int luhn_ok(const char* num, char digits[24])
{
    size_t n = 0;
    for (const char* p = num; p && *p; p++) {
        if (isdigit((unsigned char)*p)) { if (n >= 23) return 0; digits[n++] = *p; }
        else if (*p != ' ' && *p != '-') return 0;
    }
    digits[n] = 0;
    if (n < 12 || n > 19) return 0;
    int sum = 0;
    for (size_t i = 0; i < n; i++) {
        int d = digits[n - 1 - i] - '0';
        if (i % 2 == 1) { d *= 2; if (d > 9) d -= 9; }
        sum += d;
    }
    return sum % 10 == 0;
}

static const char* card_type(const char* d)
{
    int two = (d[0] - '0') * 10 + (d[1] - '0');
    int four = atoi((char[]){ d[0], d[1], d[2], d[3], 0 });
    if (d[0] == '4') return "visa";
    if ((two >= 51 && two <= 55) || (four >= 2221 && four <= 2720)) return "mastercard";
    if (two == 34 || two == 37) return "americanexpress";
    if (four == 6011 || two == 65) return "discover";
    return "unknown";
}

static int h_add_billing(const uint8_t* req, size_t len, buf_t* out)
{
    char* num = pb_get_str(req, len, 1);
    uint32_t month = (uint32_t)pb_get_int(req, len, 2, 0);
    uint32_t year = (uint32_t)pb_get_int(req, len, 3, 0);
    uint32_t cvv = (uint32_t)pb_get_int(req, len, 4, 0);
    int def = (int)pb_get_int(req, len, 13, 0);
    static const uint32_t need[] = { 5, 6, 7, 8, 9, 10, 11 };
    int rc = 0; char digits[24];
    if (year < 100) year += 2000;
    time_t t = time(NULL); struct tm tm; gmtime_r(&t, &tm);
    uint32_t ny = (uint32_t)tm.tm_year + 1900, nm = (uint32_t)tm.tm_mon + 1;
    if (!luhn_ok(num, digits)) rc = net_err(out, "invalid card number");
    else if (month < 1 || month > 12 || year < ny || (year == ny && month < nm)) rc = net_err(out, "the card has expired");
    else if (cvv < 1 || cvv > 9999) rc = net_err(out, "invalid card verification code");
    for (size_t i = 0; !rc && i < sizeof need / sizeof *need; i++) {
        char* s = pb_get_str(req, len, need[i]);
        if (!s || !*s) rc = net_err(out, "billing address incomplete");
        free(s);
    }
    if (!rc) {
        char u[64]; net_user_key(u);
        net_lock();
        card* v; size_t n = cards_load(u, &v);
        card c; memset(&c, 0, sizeof c);
        uint64_t k = next_counter("next_billing", 301);
        snprintf(c.id, sizeof c.id, "bp-%llu", (unsigned long long)k);
        c.address = k;
        snprintf(c.last4, sizeof c.last4, "%s", digits + strlen(digits) - 4);
        c.month = month; c.year = year; c.cvv = cvv;
        snprintf(c.type, sizeof c.type, "%s", card_type(digits));
        c.def = def || n == 0;
        if (c.def) for (size_t i = 0; i < n; i++) v[i].def = 0;
        v = realloc(v, (n + 1) * sizeof *v); v[n++] = c;
        cards_save(u, v, n);
        free(v);
        net_unlock();
        pbw_str_f(out, 1, c.id);
        net_w_u64(out, 2, c.address);
    }
    free(num);
    return rc;
}

static int h_billing_list(const uint8_t* req, size_t len, buf_t* out)
{
    (void)req; (void)len;
    char u[64]; net_user_key(u);
    uint64_t cust = net_customer_id();
    net_lock();
    card* v; size_t n = cards_load(u, &v);
    net_unlock();
    for (size_t i = 0; i < n; i++) {
        size_t m = pbw_begin(out, 1);
        net_w_u64(out, 1, cust);
        net_w_str(out, 2, v[i].id);
        net_w_str(out, 3, v[i].last4);
        net_w_u64(out, 4, v[i].month);
        net_w_u64(out, 5, v[i].year);
        net_w_str(out, 6, v[i].type);
        net_w_u64(out, 7, v[i].address);
        net_w_bool(out, 8, v[i].def);
        pbw_end(out, m);
    }
    free(v);
    return 0;
}

static int h_billing_change(const uint8_t* req, size_t len, buf_t* out, int remove)
{
    char* id = pb_get_str(req, len, 1);
    char u[64]; net_user_key(u);
    net_lock();
    card* v; size_t n = cards_load(u, &v);
    size_t at = n;
    for (size_t i = 0; id && i < n; i++) if (strcmp(v[i].id, id) == 0) at = i;
    int rc = 0;
    if (at == n) rc = net_err(out, "billing profile %s not found", id ? id : "");
    else if (remove) {
        int was_def = v[at].def;
        memmove(&v[at], &v[at + 1], (n - at - 1) * sizeof *v); n--;
        if (was_def && n) v[0].def = 1;
        cards_save(u, v, n);
    } else {
        for (size_t i = 0; i < n; i++) v[i].def = i == at;
        cards_save(u, v, n);
    }
    net_unlock();
    free(v); free(id);
    return rc;
}

/* ------------------------------------------------------------------ balance, purchases */
static int h_currency_balance(const uint8_t* req, size_t len, buf_t* out)
{
    char* code = pb_get_str(req, len, 1);
    char u[64]; net_user_key(u);
    net_lock();
    const catalog* cat = net_catalog();
    const cat_currency* k = cat_currency_by_code(cat, code);
    int rc = 0;
    if (!k) rc = net_err(out, "unknown currency %s", code ? code : "");
    else {
        int64_t b = wallet_get(u, k->code);
        char* d = cat_display(cat, k->code, (uint64_t)b);
        net_w_str(out, 1, k->code);
        net_w_u64(out, 2, (uint64_t)(b > 0xffffffffLL ? 0xffffffffLL : b));
        net_w_str(out, 3, d);
        free(d);
    }
    net_unlock();
    free(code);
    return rc;
}

char** net_purchased(size_t* n)
{
    char u[64]; net_user_key(u);
    *n = 0; char** r = NULL;
    uint8_t* v = NULL; size_t len = 0;
    if (!kv_get(NS_PURCHASED, u, &v, &len)) return NULL;
    char* save = NULL;
    for (char* line = strtok_r((char*)v, "\n", &save); line; line = strtok_r(NULL, "\n", &save)) {
        r = realloc(r, (*n + 1) * sizeof *r); r[(*n)++] = bz_strdup(line);
    }
    free(v);
    return r;
}

static int h_purchased(const uint8_t* req, size_t len, buf_t* out)
{
    (void)req; (void)len;
    net_lock();
    size_t n = 0; char** lines = net_purchased(&n);
    net_unlock();
    net_w_u64(out, 1, n);
    for (size_t i = 0; i < n; i++) {
        char* p = lines[i];
        char* sp = strchr(p, ' ');
        if (!sp) continue;
        *sp = 0;
        long long mt = strtoll(sp + 1, &sp, 10);
        if (*sp == ' ') sp++;
        size_t m = pbw_begin(out, 2);
        net_w_str(out, 1, p);
        net_w_str(out, 2, sp);
        net_w_u64(out, 4, (uint64_t)mt);
        pbw_end(out, m);
    }
    bz_strv_free(lines, n);
    return 0;
}

/* ------------------------------------------------------------------ net_request / net_response */
typedef int (*net_handler)(const uint8_t*, size_t, buf_t*);

static int h_remove_billing(const uint8_t* r, size_t l, buf_t* o) { return h_billing_change(r, l, o, 1); }
static int h_default_billing(const uint8_t* r, size_t l, buf_t* o) { return h_billing_change(r, l, o, 0); }

/* indexed by Bradaza.Core.Net.Type */
static const net_handler k_handlers[] = {
    net_h_set_app,              /*  0 SetApp */
    net_h_app_info,             /*  1 GetAppInfo */
    net_h_category_full,        /*  2 GetCategoryFull */
    net_h_category_detail,      /*  3 GetCategoryDetail */
    net_h_product_slab,         /*  4 GetProductSlab */
    net_h_product_detail,       /*  5 GetProductDetail */
    net_h_products_by_assets,   /*  6 GetProductsByAssets */
    net_h_assets_by_products,   /*  7 GetAssetsByProducts */
    h_billing_list,             /*  8 GetBillingList */
    h_add_billing,              /*  9 AddBilling */
    h_remove_billing,           /* 10 RemoveBilling */
    h_default_billing,          /* 11 SetDefaultBilling */
    h_currency_balance,         /* 12 GetCurrencyBalance */
    h_get_cart,                 /* 13 GetCart */
    h_setup_cart,               /* 14 SetupCart */
    h_add_to_cart,              /* 15 AddToCart */
    h_clear_cart,               /* 16 ClearCart */
    h_remove_from_cart,         /* 17 RemoveFromCart */
    h_update_cart,              /* 18 UpdateCart */
    h_checkout_init,            /* 19 CheckOutInit */
    h_checkout,                 /* 20 CheckOut */
    h_checkout_success,         /* 21 CheckOutSuccess */
    net_h_slabs_by_product_ids, /* 22 GetSlabsByProductId */
    net_h_slabs_by_category,    /* 23 GetSlabsByCategoryId */
    h_purchased,                /* 24 GetPurchasedProducts */
    net_h_track,                /* 25 Track */
    net_h_products_by_category, /* 26 GetProductsByCategoryId */
    net_h_logout,               /* 27 LogOut */
    net_h_restore_session,      /* 28 RestoreSession */
    net_h_whoami,               /* 29 WhoAmI */
};

typedef struct { uint32_t id; int32_t type; uint8_t* data; size_t len; } net_req;

static void request_work(void* arg)
{
    net_req* q = arg;
    buf_t out; buf_init(&out);
    int rc;
    if (q->type < 0 || (size_t)q->type >= sizeof k_handlers / sizeof *k_handlers)
        rc = net_err(&out, "unsupported request type %d", q->type);
    else {
        net_lock();                 /* one request at a time, as a server session would */
        rc = k_handlers[q->type](q->data, q->len, &out);
        net_unlock();
    }
    if (rc && !out.len) net_err(&out, "request %d failed", q->type);
    task_set_slot(q->id, 0, out.data ? out.data : (const uint8_t*)"", out.len);
    task_set_status(q->id, rc ? 1 : 0);
    buf_free(&out);
    free(q->data); free(q);
}

/* starts request `type` (Bradaza.Core.Net.Type) with a serialized request message (NULL/0 = none) */
BZ_EXPORT uint32_t bradaza_net_request(int32_t type, void* data, uint32_t data_length)
{
    uint32_t id = task_new();
    net_req* q = calloc(1, sizeof *q);
    q->id = id; q->type = type; q->len = data ? data_length : 0;
    q->data = bz_memdup(data ? data : "", q->len);
    task_set_int(id, 0, type);
    return task_run_async(id, request_work, q);
}

/* 0 = success, data/len the response message (len 0 = an empty message or none);
 * non-zero = failure, data/len a UTF-8 error text. data stays valid until bradaza_task_free. */
BZ_EXPORT int32_t bradaza_net_response(uint32_t task_id, int32_t type, void** data, int32_t* data_length)
{
    static const char unknown[] = "unknown task";
    static const char mismatch[] = "response type does not match the request";
    if (!task_exists(task_id)) {
        if (data) *data = (void*)unknown;
        if (data_length) *data_length = (int32_t)strlen(unknown);
        return -1;
    }
    if (task_get_int(task_id, 0, -1) != type) {
        if (data) *data = (void*)mismatch;
        if (data_length) *data_length = (int32_t)strlen(mismatch);
        return 2;
    }
    size_t n = 0;
    const uint8_t* p = task_slot(task_id, 0, &n);
    if (data) *data = (void*)(p ? p : (const uint8_t*)"");
    if (data_length) *data_length = (int32_t)n;
    return task_get_status(task_id, 1);
}
