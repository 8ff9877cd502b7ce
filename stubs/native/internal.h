/* Stand-in for the native library Bradaza (libBradaza.so); not the product's code. */
/* internal.h: the stand-in's internal API, shared by every .c file of stubs/native/.
 * Nothing here is exported by name to the C# side. */
#ifndef BRADAZA_INTERNAL_H
#define BRADAZA_INTERNAL_H

#include <stdint.h>
#include <stddef.h>

#define BZ_EXPORT __attribute__((visibility("default")))

/* ------------------------------------------------------------------ misc */
void  bz_log(int level, const char* fmt, ...) __attribute__((format(printf, 2, 3)));
/* levels as the C# LogLevel: 100 fatal, 200 error, 300 warn, 400 info, 500 debug, 600 trace */
char* bz_strdup(const char* s);                 /* NULL -> NULL */
void* bz_memdup(const void* p, size_t n);       /* n==0 -> non-NULL 1-byte block */
char** bz_strv_dup(const char* const* v, int n);/* copy of a C# string[] (NULL entries stay NULL) */
void  bz_strv_free(char** v, size_t n);

/* growable byte buffer */
typedef struct { uint8_t* data; size_t len, cap; } buf_t;
void     buf_init(buf_t* b);
void     buf_free(buf_t* b);
void     buf_reserve(buf_t* b, size_t extra);
void     buf_append(buf_t* b, const void* p, size_t n);
void     buf_byte(buf_t* b, uint8_t c);
uint8_t* buf_detach(buf_t* b, size_t* len);    /* caller owns result (malloc), b is reset */

/* ------------------------------------------------------------------ tasks
 * A task is created by task_new(); results live in it until bradaza_task_free(id).
 * Everything stored is copied (or taken) by the task; pointers returned by the
 * getters stay valid until bradaza_task_free(id) (or until the same slot is set again). */
#define TASK_SLOTS 8     /* byte-buffer slots 0..7 */
#define TASK_LISTS 4     /* lists of byte buffers 0..3 */
#define TASK_INTS  8     /* int64 values 0..7 */

uint32_t task_new(void);                 /* fresh id, never 0, never reused; status starts 0 */
int      task_exists(uint32_t id);
void     task_post(uint32_t id);         /* push to the FIFO that bradaza_next_event_wait pops */
/* Run fn(arg) on a worker thread, then task_post(id). fn owns (and frees) arg.
 * Returns id (so a start function can `return task_run_async(id, fn, arg);`). */
uint32_t task_run_async(uint32_t id, void (*fn)(void*), void* arg);
/* For a start function that finishes synchronously: posts id, returns id. */
uint32_t task_done(uint32_t id);

void     task_set_status(uint32_t id, int32_t status);
int32_t  task_get_status(uint32_t id, int32_t dflt);   /* dflt if the id is unknown */
void     task_set_int(uint32_t id, int idx, int64_t v);
int64_t  task_get_int(uint32_t id, int idx, int64_t dflt);

/* byte slots: stored with an extra NUL after the data, so a slot also serves as a C string */
void     task_set_slot(uint32_t id, int slot, const void* data, size_t len);  /* copies */
void     task_take_slot(uint32_t id, int slot, void* data, size_t len);       /* takes a malloc'ed block
                                                                                (must have len+1 bytes if used as string) */
void     task_set_str(uint32_t id, int slot, const char* s);                  /* copies s (NULL -> unset) */
const uint8_t* task_slot(uint32_t id, int slot, size_t* len);                 /* NULL (len 0) if unset */
const char*    task_str(uint32_t id, int slot);                               /* NULL if unset */

/* lists of byte buffers (e.g. one entry per guid); an entry may be NULL/0 (a "missing" item) */
void     task_list_add(uint32_t id, int list, const void* data, size_t len);  /* copies; data NULL -> NULL entry */
void     task_list_take(uint32_t id, int list, void* data, size_t len);       /* takes malloc'ed block */
size_t   task_list_count(uint32_t id, int list);
const uint8_t* task_list_item(uint32_t id, int list, size_t i, size_t* len);  /* NULL if missing */

/* zeroed memory owned by the task, freed by bradaza_task_free (for native arrays handed to C#) */
void*    task_alloc(uint32_t id, size_t n);
/* task list `list` -> caller arrays (either NULL-able) / task-owned arrays handed out through lens/ptrs (asset.c) */
void     list_copy(uint32_t id, int list, size_t n, void** ptrs, int32_t* lens);
void     list_arrays(uint32_t id, int list, size_t n, void** lens, void** ptrs);

/* ------------------------------------------------------------------ protobuf wire codec */
enum { PB_VARINT = 0, PB_FIXED64 = 1, PB_LEN = 2, PB_FIXED32 = 5 };

/* writer: appends to a buf_t. *_f functions write tag+value; proto3-style "skip default"
 * is the caller's choice (these always write). */
void   pbw_tag(buf_t* b, uint32_t field, int wire);
void   pbw_varint(buf_t* b, uint64_t v);
void   pbw_uint_f(buf_t* b, uint32_t field, uint64_t v);
void   pbw_int_f(buf_t* b, uint32_t field, int64_t v);        /* int32/int64/enum (negative = 10 bytes) */
void   pbw_bool_f(buf_t* b, uint32_t field, int v);
void   pbw_fixed32_f(buf_t* b, uint32_t field, uint32_t v);
void   pbw_fixed64_f(buf_t* b, uint32_t field, uint64_t v);
void   pbw_float_f(buf_t* b, uint32_t field, float v);
void   pbw_double_f(buf_t* b, uint32_t field, double v);
void   pbw_bytes_f(buf_t* b, uint32_t field, const void* p, size_t n);
void   pbw_str_f(buf_t* b, uint32_t field, const char* s);   /* NULL -> nothing written */
void   pbw_packed_int32_f(buf_t* b, uint32_t field, const int32_t* v, size_t n);   /* n==0 -> nothing */
void   pbw_packed_float_f(buf_t* b, uint32_t field, const float* v, size_t n);
/* nested message: size_t m = pbw_begin(b, field); ...write fields...; pbw_end(b, m); */
size_t pbw_begin(buf_t* b, uint32_t field);
void   pbw_end(buf_t* b, size_t mark);

/* reader */
typedef struct { const uint8_t* p; const uint8_t* end; int err; } pb_reader;
typedef struct {
    uint32_t field; int wire;
    uint64_t v;                    /* VARINT value, FIXED32/64 raw bits */
    const uint8_t* data; size_t len; /* LEN payload */
} pb_field;
void     pbr_init(pb_reader* r, const void* data, size_t len);
int      pbr_next(pb_reader* r, pb_field* f);        /* 1 = got a field; 0 = end or error (r->err != 0) */
int32_t  pbf_int32(const pb_field* f);
int64_t  pbf_int64(const pb_field* f);
uint32_t pbf_uint32(const pb_field* f);
int      pbf_bool(const pb_field* f);
float    pbf_float(const pb_field* f);               /* FIXED32 */
double   pbf_double(const pb_field* f);              /* FIXED64 */
char*    pbf_strdup(const pb_field* f);              /* malloc'ed, NUL-terminated copy of a LEN field */
/* repeated scalars, packed or not: appends to *arr (realloc'ed), updates *n */
void     pbf_add_int32s(const pb_field* f, int32_t** arr, size_t* n);
void     pbf_add_floats(const pb_field* f, float** arr, size_t* n);
/* first occurrence of field in a message; 1 found */
int      pb_find(const void* msg, size_t len, uint32_t field, pb_field* out);
/* string field of a message (first occurrence), malloc'ed; NULL if absent */
char*    pb_get_str(const void* msg, size_t len, uint32_t field);
int64_t  pb_get_int(const void* msg, size_t len, uint32_t field, int64_t dflt);

/* PrimitiveBase (the asset header) helpers */
typedef struct { char* id; char* name; int32_t type; } prim_base;  /* fields 1,2,3 */
int      prim_base_parse(const void* hdr, size_t len, prim_base* out); /* 1 ok; free with prim_base_free */
void     prim_base_free(prim_base* b);
/* builds a PrimitiveBase {id, name, primitive_data_type, primitive_data_size=body_len} */
void     prim_base_write(buf_t* b, const char* id, const char* name, int32_t type, int32_t body_len);

/* ------------------------------------------------------------------ asset store
 * key (guid) -> PrimitiveBase header bytes, body bytes, installed flag; exact bytes kept.
 * Persisted in SQLite at the DB path (bradaza_db_set_default_path; default <temp_dir>/Bradaza.db).
 * All functions are thread-safe. Returned blocks are malloc'ed copies owned by the caller. */
int   store_put(const char* guid, const void* hdr, size_t hlen,
                const void* body, size_t blen, int installed);     /* upsert; body NULL = header only
                                                                      (keeps an existing body). 1 ok */
int   store_get(const char* guid, uint8_t** hdr, size_t* hlen,
                uint8_t** body, size_t* blen, int* installed);     /* 1 found; any out may be NULL;
                                                                      *body NULL if no body */
int   store_has(const char* guid);                                 /* 1 if a record exists */
int   store_set_installed(const char* guid, int installed);        /* 1 if the record exists */
int   store_remove(const char* guid, int include_meta);            /* drops body (+header if include_meta) */
/* guids of records, optionally only one primitive_data_type (type < 0 = all) and/or installed only;
 * malloc'ed array of malloc'ed strings, free with bz_strv_free(v, n) */
char** store_list(int type, int installed_only, size_t* n);
int   store_clear(void);                                           /* empty the asset and kv tables */

/* ------------------------------------------------------------------ key/value (same SQLite DB)
 * namespaced blobs for anything else that must persist (accounts, outfits, session, prefs...) */
int    kv_put(const char* ns, const char* key, const void* v, size_t len);  /* 1 ok */
int    kv_get(const char* ns, const char* key, uint8_t** v, size_t* len);   /* 1 found; *v malloc'ed + NUL */
int    kv_del(const char* ns, const char* key);                             /* 1 if removed */
char** kv_keys(const char* ns, size_t* n);                                  /* sorted; bz_strv_free */

/* ------------------------------------------------------------------ preferences (in memory) */
int    prefs_texture_max_size(void);
int    prefs_supports_packed_mesh(void);
int    prefs_networking_retry_count(void);
char*  prefs_temp_dir(void);             /* malloc'ed copy */
char*  prefs_db_path(void);              /* malloc'ed copy of the effective DB file path */

/* ------------------------------------------------------------------ meshes (mesh.c)
 * PrimitiveMesh in either form (plain fields or is_packed + PrimitiveMeshBuffer) read into one struct. */
typedef struct { char* id; char* name; int32_t* idx; size_t nidx; int32_t topo; } bz_submesh;
typedef struct { char* key; float* uv; size_t n; /* n pairs */ } bz_uvset;
typedef struct {
    char* id; char* name;
    float* v; size_t nv;          /* nv vertices, xyz */
    float* n; size_t nn;          /* normals xyz */
    float* t; size_t nt;          /* tangents xyzw */
    float* c; size_t nc;          /* colours rgba 0..1 */
    int32_t* tri; size_t ntri;    /* all triangle indices (plain form) */
    bz_submesh* sm; size_t nsm;   /* triangle submeshes, in order */
    bz_submesh* smq; size_t nsmq; /* quad submeshes */
    bz_uvset* uv; size_t nuv;     /* per-vertex uv channels, in order */
    int32_t* skin; float* skinw; size_t nskin;   /* 4 per vertex: slot index and weight */
    char** slots; size_t nslots;  /* slot -> bone guid */
    buf_t other;                  /* every other field, copied through unchanged */
} bz_mesh;
int  mesh_parse(const void* data, size_t len, bz_mesh* m);   /* 1 ok; free with mesh_free */
void mesh_free(bz_mesh* m);
void mesh_write(const bz_mesh* m, int packed, buf_t* out); /* PrimitiveMesh bytes, packed or plain */
void mesh_hashes(bz_mesh* m);                              /* replaces the *_hash fields in other */
void pbw_field_copy(buf_t* b, const pb_field* f);          /* re-emit a field read by pbr_next */
uint64_t bz_xxh64(const void* data, size_t len, uint64_t seed);

/* .mr file reader (resource.c): keys, PrimitiveBase headers and bodies in file order; every array
 * and element malloc'ed, owned by the caller. 1 ok, 0 unreadable. */
int mr_file_read(const char* path, size_t* n, char*** keys, uint8_t*** hdrs, size_t** hlens,
                 uint8_t*** bodies, size_t** blens);

#endif
