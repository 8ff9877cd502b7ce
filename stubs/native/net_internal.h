/* Stand-in for the native library Bradaza's remote server (libBradaza.so); not the product's code. */
/* net_internal.h: shared by the net_*.c files (the "server" half of the stand-in).
 * State lives in N1's key/value store (kv_*, namespaces "net.*"), so a second run sees it.
 * Doc: /work/coord/native-api.md, heading "Server (net_*.c)". */
#ifndef BRADAZA_NET_INTERNAL_H
#define BRADAZA_NET_INTERNAL_H

#include "internal.h"
#include <pthread.h>

/* one lock for all server state (accounts, session, carts, wallets, outfits) */
void net_lock(void);
void net_unlock(void);

/* ---- small text helpers (net_session.c) */
char*  net_fmt(const char* fmt, ...) __attribute__((format(printf, 1, 2)));  /* malloc'ed */
void   net_lower(char* s);
void   net_new_guid(char out[37]);           /* random 8-4-4-4-12 lowercase hex */
uint64_t net_hash64(const void* p, size_t n, uint64_t seed);  /* FNV-1a 64 */
int64_t  net_now(void);                      /* unix seconds */

/* ---- session (net_session.c) */
/* the signed-in person's id ("" when nobody is signed in); copies into out */
int    net_current_person(char out[64]);     /* 1 if signed in */
/* key under which per-user state is kept: person id or "guest" */
void   net_user_key(char out[64]);
uint64_t net_customer_id(void);              /* numeric id of the signed-in person, 0 = guest */
uint64_t net_current_app(void);              /* app id given by SetApp (0 = none) */
/* net_request handlers for the session types; each returns 0 and sets *out (response bytes,
 * may be empty), or non-zero and sets *out to an error text */
int    net_h_set_app(const uint8_t* req, size_t len, buf_t* out);
int    net_h_logout(const uint8_t* req, size_t len, buf_t* out);
int    net_h_whoami(const uint8_t* req, size_t len, buf_t* out);
int    net_h_restore_session(const uint8_t* req, size_t len, buf_t* out);
int    net_h_track(const uint8_t* req, size_t len, buf_t* out);

/* ---- catalogue (net_catalog.c) */
typedef struct {
    char*    guid;
    uint8_t* hdr;  size_t hlen;
    uint8_t* body; size_t blen;
    int32_t  type;          /* PrimitiveBase.primitive_data_type */
    char*    name;          /* header name */
    int      pkg;           /* package index: records of one package install together */
    int32_t  stype;         /* SchematicType of the item (compat item_type, else from the header type) */
    char*    item_name;     /* compat item_name, else header name */
    int      is_item;       /* a catalogue item (has a compat record, or is an avatar) */
    char*    compat_of;     /* PRIM_COMPAT records: the item_id they describe */
} cat_rec;

typedef struct {
    uint64_t id;
    int      coins;         /* 0 = asset product (sold for the virtual currency), 1 = coin pack */
    char*    guid;          /* asset products: the asset's guid */
    char*    name;
    uint32_t price;         /* in the cart currency's smallest unit (coins, or cents) */
    uint32_t amount;        /* coin packs: coins granted */
    int32_t  schematic_type;/* asset products: SchematicType (category) */
    uint64_t category;      /* leaf category id */
} cat_product;

typedef struct {
    uint64_t id;
    int      coins;         /* which products it sells (as cat_product.coins) */
    char*    name;
    char*    tag;
    char*    currency;
    uint64_t root_category;
} cat_cart;

typedef struct {
    char*    code;
    char*    name;
    char*    symbol;
    uint32_t decimals;
    int      is_virtual;
} cat_currency;

typedef struct {
    char*        dir;
    cat_rec*     recs;     size_t nrecs;
    int          npkgs;
    cat_product* prods;    size_t nprods;
    cat_cart     carts[2]; /* [0] asset cart, [1] coin cart */
    cat_currency curs[4];  size_t ncurs;
    uint64_t     app_ids[8]; char* app_secrets[8]; size_t napps;
} catalog;

/* loads (or reuses, if the folder did not change) the catalogue; never NULL; caller must hold
 * net_lock() while using the returned pointer */
const catalog* net_catalog(void);
char*          net_catalog_dir(void);                        /* malloc'ed */
const cat_rec*     cat_find(const catalog* c, const char* guid);
const cat_product* cat_product_by_id(const catalog* c, uint64_t id);
const cat_cart*    cat_cart_by_id(const catalog* c, uint64_t id);
const cat_currency* cat_currency_by_code(const catalog* c, const char* code);
/* "150" / "$4.99" style text of an amount in a currency */
char*          cat_display(const catalog* c, const char* currency, uint64_t amount);
/* install hooks called by asset.c's download / sync: install guid (its package, the compat records
 * describing it, every catalogue record its body names), 1 if the catalogue has it; copy the
 * catalogue into the store (progress cb per record) */
int    net_catalog_install(const char* guid);
int    net_catalog_describe(const char* guid);
void   net_catalog_sync(int install_missing, void (*cb)(uint64_t, uint64_t));
/* shop handlers (catalogue side) */
int    net_h_app_info(const uint8_t* req, size_t len, buf_t* out);
int    net_h_category_full(const uint8_t* req, size_t len, buf_t* out);
int    net_h_category_detail(const uint8_t* req, size_t len, buf_t* out);
int    net_h_product_slab(const uint8_t* req, size_t len, buf_t* out);
int    net_h_product_detail(const uint8_t* req, size_t len, buf_t* out);
int    net_h_products_by_assets(const uint8_t* req, size_t len, buf_t* out);
int    net_h_assets_by_products(const uint8_t* req, size_t len, buf_t* out);
int    net_h_slabs_by_product_ids(const uint8_t* req, size_t len, buf_t* out);
int    net_h_slabs_by_category(const uint8_t* req, size_t len, buf_t* out);
int    net_h_products_by_category(const uint8_t* req, size_t len, buf_t* out);
/* writes a NetGetProductDetailResponse body (fields only) / a NetGetProductSlabResponse body */
void   cat_write_detail(buf_t* b, const catalog* c, const cat_product* p);
void   cat_write_slab(buf_t* b, const catalog* c, const cat_product* p);

/* ---- outfits (net_outfits.c); also for N1's group H */
/* app = 0: the signed-in user's outfits; app = 1: the app's outfits (catalogue avatars +
 * outfits saved with is_app). All out arrays malloc'ed (free each item, then the arrays). 1 = ok */
int    net_outfits_collect(int app, size_t* n, char*** ids, char*** names, uint8_t*** defs, size_t** lens);

/* ---- shop state (net_shop.c) */
/* purchased asset guids of the signed-in user (or guest); bz_strv_free */
char** net_purchased(size_t* n);

/* ---- repeated uint64 helper (packed or not) */
void   net_add_u64s(const pb_field* f, uint64_t** arr, size_t* n);
/* proto3 writers that skip default values */
void   net_w_u64(buf_t* b, uint32_t field, uint64_t v);
void   net_w_bool(buf_t* b, uint32_t field, int v);
void   net_w_str(buf_t* b, uint32_t field, const char* s);
void   net_w_u64s(buf_t* b, uint32_t field, const uint64_t* v, size_t n);  /* packed */
int    net_err(buf_t* out, const char* fmt, ...) __attribute__((format(printf, 2, 3))); /* returns 1 */

#endif
