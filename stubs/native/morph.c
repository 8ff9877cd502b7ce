/* Stand-in for the native library Bradaza (libBradaza.so); not the product's code. */
/* morph.c: morph projection stand-ins: generate_morphable copies the morph's deltas onto
 * the target (same mesh: as is; other mesh: from the nearest source vertex, scaled by the mask);
 * find_paired_morphables / paired_morphable look up stored morphables by info.paired_mesh_id. */
#include "internal.h"
#include <float.h>
#include <math.h>
#include <stdlib.h>
#include <string.h>

enum { PRIM_MESH = 1, PRIM_MORPHABLE = 8, PRIM_MASK = 13 };

/* ------------------------------------------------------------------ nearest-vertex grid */
typedef struct {
    const float* p; size_t n;
    float lo[3], cell;
    int g;
    size_t* start;   /* g^3 + 1 */
    size_t* items;
} grid_t;

static int cell_of(const grid_t* G, float x, int axis)
{
    int c = (int)floorf((x - G->lo[axis]) / G->cell);
    return c < 0 ? 0 : c >= G->g ? G->g - 1 : c;
}

static void grid_build(grid_t* G, const float* p, size_t n)
{
    memset(G, 0, sizeof *G);
    G->p = p; G->n = n;
    float hi[3] = { -FLT_MAX, -FLT_MAX, -FLT_MAX };
    G->lo[0] = G->lo[1] = G->lo[2] = FLT_MAX;
    for (size_t i = 0; i < n; i++)
        for (int a = 0; a < 3; a++) { if (p[3 * i + a] < G->lo[a]) G->lo[a] = p[3 * i + a]; if (p[3 * i + a] > hi[a]) hi[a] = p[3 * i + a]; }
    float ext = 0;
    for (int a = 0; a < 3; a++) if (n && hi[a] - G->lo[a] > ext) ext = hi[a] - G->lo[a];
    G->g = (int)cbrt((double)n / 2.0);
    if (G->g < 1) G->g = 1;
    if (G->g > 128) G->g = 128;
    G->cell = ext > 0 ? ext / (float)G->g * 1.0001f : 1.0f;
    size_t nc = (size_t)G->g * G->g * G->g;
    G->start = calloc(nc + 1, sizeof(size_t));
    G->items = malloc((n ? n : 1) * sizeof(size_t));
    size_t* cid = malloc((n ? n : 1) * sizeof(size_t));
    for (size_t i = 0; i < n; i++) {
        cid[i] = ((size_t)cell_of(G, p[3 * i], 0) * G->g + cell_of(G, p[3 * i + 1], 1)) * G->g + cell_of(G, p[3 * i + 2], 2);
        G->start[cid[i] + 1]++;
    }
    for (size_t c = 0; c < nc; c++) G->start[c + 1] += G->start[c];
    size_t* fill = malloc((nc + 1) * sizeof(size_t));
    memcpy(fill, G->start, (nc + 1) * sizeof(size_t));
    for (size_t i = 0; i < n; i++) G->items[fill[cid[i]]++] = i;
    free(fill); free(cid);
}

static void grid_free(grid_t* G) { free(G->start); free(G->items); }

static long grid_nearest(const grid_t* G, const float* q)
{
    if (!G->n) return -1;
    int c[3] = { cell_of(G, q[0], 0), cell_of(G, q[1], 1), cell_of(G, q[2], 2) };
    long best = -1; float bd = FLT_MAX;
    for (int r = 0; r < G->g; r++) {
        for (int x = c[0] - r; x <= c[0] + r; x++) {
            if (x < 0 || x >= G->g) continue;
            for (int y = c[1] - r; y <= c[1] + r; y++) {
                if (y < 0 || y >= G->g) continue;
                for (int z = c[2] - r; z <= c[2] + r; z++) {
                    if (z < 0 || z >= G->g) continue;
                    if (abs(x - c[0]) != r && abs(y - c[1]) != r && abs(z - c[2]) != r) continue;  /* shell only */
                    size_t cc = ((size_t)x * G->g + y) * G->g + z;
                    for (size_t k = G->start[cc]; k < G->start[cc + 1]; k++) {
                        size_t i = G->items[k];
                        float dx = G->p[3 * i] - q[0], dy = G->p[3 * i + 1] - q[1], dz = G->p[3 * i + 2] - q[2];
                        float d = dx * dx + dy * dy + dz * dz;
                        if (d < bd) { bd = d; best = (long)i; }
                    }
                }
            }
        }
        /* anything in shells beyond r is at least r*cell away */
        if (best >= 0 && sqrtf(bd) <= (float)r * G->cell) break;
    }
    return best;
}

/* ------------------------------------------------------------------ morphable pieces */
typedef struct {
    const uint8_t* info; size_t info_len; int has_info;
    char* paired_mesh_id;
    char** regions; size_t nregions;
} morph_info;

static void morph_info_read(const uint8_t* body, size_t len, morph_info* mi)
{
    memset(mi, 0, sizeof *mi);
    pb_field f;
    if (!pb_find(body, len, 1, &f) || f.wire != PB_LEN) return;
    mi->info = f.data; mi->info_len = f.len; mi->has_info = 1;
    pb_reader r; pb_field g;
    pbr_init(&r, f.data, f.len);
    while (pbr_next(&r, &g)) {
        if (g.field == 9) { free(mi->paired_mesh_id); mi->paired_mesh_id = pbf_strdup(&g); }
        else if (g.field == 4) {
            mi->regions = realloc(mi->regions, (mi->nregions + 1) * sizeof(char*));
            mi->regions[mi->nregions++] = pbf_strdup(&g);
        }
    }
}

static void morph_info_free(morph_info* mi) { free(mi->paired_mesh_id); bz_strv_free(mi->regions, mi->nregions); }

/* dense delta array (3 * nverts floats, zeroed) from a PrimitiveMeshTarget */
static float* target_deltas(const uint8_t* mt, size_t len, size_t nverts)
{
    float* d = calloc(nverts * 3 + 3, sizeof(float));
    size_t dense = 0;
    pb_reader r; pb_field f;
    pbr_init(&r, mt, len);
    while (pbr_next(&r, &f)) {
        if (f.wire != PB_LEN) continue;
        if (f.field == 2) {   /* vertices */
            if (dense < nverts) {
                pb_reader r2; pb_field g;
                pbr_init(&r2, f.data, f.len);
                while (pbr_next(&r2, &g)) if (g.field >= 1 && g.field <= 3) d[3 * dense + g.field - 1] = pbf_float(&g);
            }
            dense++;
        } else if (f.field == 5) {   /* sparse_vertices entry */
            int32_t key = -1; pb_field v; memset(&v, 0, sizeof v); int hv = 0;
            pb_reader r2; pb_field g;
            pbr_init(&r2, f.data, f.len);
            while (pbr_next(&r2, &g)) {
                if (g.field == 1) key = pbf_int32(&g);
                else if (g.field == 2 && g.wire == PB_LEN) { v = g; hv = 1; }
            }
            if (hv && key >= 0 && (size_t)key < nverts) {
                pb_reader r3; pb_field h;
                pbr_init(&r3, v.data, v.len);
                while (pbr_next(&r3, &h)) if (h.field >= 1 && h.field <= 3) d[3 * key + h.field - 1] = pbf_float(&h);
            }
        }
    }
    return d;
}

static void write_v3(buf_t* b, uint32_t field, const float* v)
{
    size_t m = pbw_begin(b, field);
    for (int i = 0; i < 3; i++) if (v[i] != 0.0f) pbw_float_f(b, (uint32_t)i + 1, v[i]);
    pbw_end(b, m);
}

/* ------------------------------------------------------------------ generate_morphable */
typedef struct { uint32_t id; char *src_mesh, *morph, *tgt_mesh, *mask; } gen_req;

static int load_mesh(const char* guid, bz_mesh* m)
{
    uint8_t* b = NULL; size_t bl = 0;
    int ok = guid && store_get(guid, NULL, NULL, &b, &bl, NULL) && b && mesh_parse(b, bl, m);
    free(b);
    return ok;
}

static int32_t generate(gen_req* q)
{
    bz_mesh src, tgt;
    if (!load_mesh(q->src_mesh, &src)) return -1;
    uint8_t* mb = NULL; size_t ml = 0;
    if (!q->morph || !store_get(q->morph, NULL, NULL, &mb, &ml, NULL) || !mb) { free(mb); mesh_free(&src); return -201; }
    int same = q->tgt_mesh && q->src_mesh && strcmp(q->tgt_mesh, q->src_mesh) == 0;
    if (!load_mesh(q->tgt_mesh, &tgt)) { free(mb); mesh_free(&src); return -202; }
    float* weights = NULL; size_t nweights = 0;
    if (q->mask && *q->mask) {
        uint8_t* kb = NULL; size_t kl = 0;
        if (!store_get(q->mask, NULL, NULL, &kb, &kl, NULL) || !kb) { free(kb); free(mb); mesh_free(&src); mesh_free(&tgt); return -203; }
        pb_reader r; pb_field f;
        pbr_init(&r, kb, kl);
        while (pbr_next(&r, &f)) if (f.field == 10) pbf_add_floats(&f, &weights, &nweights);
        free(kb);
    }
    /* the morph's target for the source mesh (or its only target) */
    const uint8_t* mt = NULL; size_t mtl = 0; int ntargets = 0;
    const uint8_t* first = NULL; size_t firstl = 0;
    pb_reader r; pb_field f;
    pbr_init(&r, mb, ml);
    while (pbr_next(&r, &f)) {
        if (f.field != 2 || f.wire != PB_LEN) continue;
        ntargets++;
        if (!first) { first = f.data; firstl = f.len; }
        char* mid = pb_get_str(f.data, f.len, 1);
        if (mid && q->src_mesh && strcmp(mid, q->src_mesh) == 0 && !mt) { mt = f.data; mtl = f.len; }
        free(mid);
    }
    if (r.err) { free(mb); free(weights); mesh_free(&src); mesh_free(&tgt); return -14; }
    if (!mt && ntargets == 1) { mt = first; mtl = firstl; }
    float* sd = mt ? target_deltas(mt, mtl, src.nv) : calloc(src.nv * 3 + 3, sizeof(float));
    if (!same && src.nv == tgt.nv && src.nv && memcmp(src.v, tgt.v, src.nv * 12) == 0) same = 1;
    float* td = calloc(tgt.nv * 3 + 3, sizeof(float));
    if (same) {
        for (size_t i = 0; i < tgt.nv && i < src.nv; i++) {
            float w = (weights && i < nweights) ? weights[i] : 1.0f;
            for (int a = 0; a < 3; a++) td[3 * i + a] = sd[3 * i + a] * w;
        }
    } else {
        grid_t G; grid_build(&G, src.v, src.nv);
        for (size_t i = 0; i < tgt.nv; i++) {
            long s = grid_nearest(&G, tgt.v + 3 * i);
            if (s < 0) continue;
            float w = (weights && (size_t)s < nweights) ? weights[s] : 1.0f;
            for (int a = 0; a < 3; a++) td[3 * i + a] = sd[3 * s + a] * w;
        }
        grid_free(&G);
    }
    /* PrimitiveMorphable { info, mesh_targets = [target], rig_targets, material_targets } */
    buf_t out; buf_init(&out);
    morph_info mi; morph_info_read(mb, ml, &mi);
    if (mi.has_info) pbw_bytes_f(&out, 1, mi.info, mi.info_len);
    else { size_t m = pbw_begin(&out, 1); pbw_str_f(&out, 1, q->morph); pbw_end(&out, m); }
    morph_info_free(&mi);
    size_t m = pbw_begin(&out, 2);
    pbw_str_f(&out, 1, q->tgt_mesh);
    for (size_t i = 0; i < tgt.nv; i++) {
        if (td[3 * i] == 0.0f && td[3 * i + 1] == 0.0f && td[3 * i + 2] == 0.0f) continue;
        size_t e = pbw_begin(&out, 5);
        pbw_int_f(&out, 1, (int64_t)i);
        write_v3(&out, 2, td + 3 * i);
        pbw_end(&out, e);
    }
    pbw_int_f(&out, 8, (int64_t)tgt.nv);
    pbw_end(&out, m);
    pbr_init(&r, mb, ml);
    while (pbr_next(&r, &f)) if (f.field == 3 || f.field == 4) pbw_field_copy(&out, &f);
    size_t len = 0;
    uint8_t* d = buf_detach(&out, &len);
    task_take_slot(q->id, 0, d, len);
    free(sd); free(td); free(mb); free(weights);
    mesh_free(&src); mesh_free(&tgt);
    return 0;
}

static void gen_work(void* p)
{
    gen_req* q = p;
    task_set_status(q->id, generate(q));
    free(q->src_mesh); free(q->morph); free(q->tgt_mesh); free(q->mask); free(q);
}

BZ_EXPORT uint32_t bradaza_projection_generate_morphable(const char* mesh_source_id, const char* morphable_source_id,
                                                         const char* mesh_target_id, const char* mesh_source_mask_weights_id,
                                                         int32_t refresh)
{
    (void)refresh;   /* nothing is cached */
    uint32_t id = task_new();
    gen_req* q = calloc(1, sizeof *q);
    q->id = id;
    q->src_mesh = bz_strdup(mesh_source_id); q->morph = bz_strdup(morphable_source_id);
    q->tgt_mesh = bz_strdup(mesh_target_id); q->mask = bz_strdup(mesh_source_mask_weights_id);
    return task_run_async(id, gen_work, q);
}

static int32_t slot0_data(uint32_t task_id, uint64_t* len, void** data)
{
    size_t n = 0;
    const uint8_t* d = task_slot(task_id, 0, &n);
    if (len) *len = d ? n : 0;
    if (data) *data = (void*)d;
    return task_get_status(task_id, -1);
}

BZ_EXPORT int32_t bradaza_projection_generate_morphable_data(uint32_t task_id, uint64_t* len, void** data)
{
    return slot0_data(task_id, len, data);
}

/* ------------------------------------------------------------------ paired morphables */
typedef struct { uint32_t id; char** meshes; int nmeshes; char** tags; int ntags; char* one; } pair_req;

static int in_list(const char* s, char** v, int n)
{
    for (int i = 0; s && i < n; i++) if (v[i] && strcmp(v[i], s) == 0) return 1;
    return 0;
}

static void find_work(void* p)
{
    pair_req* q = p;
    size_t n = 0;
    char** all = store_list(PRIM_MORPHABLE, 0, &n);
    for (size_t i = 0; i < n; i++) {
        uint8_t* b = NULL; size_t bl = 0;
        if (!store_get(all[i], NULL, NULL, &b, &bl, NULL) || !b) { free(b); continue; }
        morph_info mi; morph_info_read(b, bl, &mi);
        int ok = mi.paired_mesh_id && *mi.paired_mesh_id && in_list(mi.paired_mesh_id, q->meshes, q->nmeshes);
        if (ok && q->ntags > 0) {
            int any = 0;
            for (size_t k = 0; k < mi.nregions && !any; k++) any = in_list(mi.regions[k], q->tags, q->ntags);
            ok = any;
        }
        morph_info_free(&mi);
        if (ok) task_list_take(q->id, 0, b, bl); else free(b);
    }
    bz_strv_free(all, n);
    task_set_status(q->id, 0);
    bz_strv_free(q->meshes, (size_t)q->nmeshes); bz_strv_free(q->tags, (size_t)q->ntags); free(q);
}

BZ_EXPORT uint32_t bradaza_projection_find_paired_morphables(const char* const* mesh_guids, int32_t mesh_guid_count,
                                                             const char* const* tags, int32_t tags_count)
{
    uint32_t id = task_new();
    pair_req* q = calloc(1, sizeof *q);
    q->id = id;
    q->nmeshes = mesh_guid_count > 0 ? mesh_guid_count : 0; q->meshes = bz_strv_dup(mesh_guids, q->nmeshes);
    q->ntags = tags_count > 0 ? tags_count : 0; q->tags = bz_strv_dup(tags, q->ntags);
    return task_run_async(id, find_work, q);
}

BZ_EXPORT int32_t bradaza_projection_find_paired_morphables_count(uint32_t task, int32_t* count)
{
    if (count) *count = (int32_t)task_list_count(task, 0);
    return task_exists(task) ? task_get_status(task, 0) : -1;
}

BZ_EXPORT int32_t bradaza_projection_find_paired_morphables_data(uint32_t task_id, void** primitives, int32_t* lengths)
{
    list_copy(task_id, 0, task_list_count(task_id, 0), primitives, lengths);
    return task_exists(task_id) ? 0 : -1;
}

static void paired_work(void* p)
{
    pair_req* q = p;
    uint8_t* b = NULL; size_t bl = 0;
    if (q->one && store_get(q->one, NULL, NULL, &b, &bl, NULL) && b) {
        morph_info mi; morph_info_read(b, bl, &mi);
        if (mi.paired_mesh_id && in_list(mi.paired_mesh_id, q->meshes, q->nmeshes)) { task_take_slot(q->id, 0, b, bl); b = NULL; }
        morph_info_free(&mi);
    }
    free(b);
    task_set_status(q->id, 0);
    bz_strv_free(q->meshes, (size_t)q->nmeshes); free(q->one); free(q);
}

BZ_EXPORT uint32_t bradaza_projection_paired_morphable(const char* mesh_target_id, const char* morphable_paired_id)
{
    uint32_t id = task_new();
    pair_req* q = calloc(1, sizeof *q);
    q->id = id; q->nmeshes = 1; q->meshes = bz_strv_dup(&mesh_target_id, 1); q->one = bz_strdup(morphable_paired_id);
    return task_run_async(id, paired_work, q);
}

BZ_EXPORT int32_t bradaza_projection_paired_morphable_data(uint32_t task_id, uint64_t* len, void** data)
{
    return slot0_data(task_id, len, data);
}
