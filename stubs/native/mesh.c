/* Stand-in for the native library Bradaza (libBradaza.so); not the product's code. */
/* mesh.c: PrimitiveMesh read/write in plain and packed (PrimitiveMeshBuffer) form; mesh_pack,
 * mesh_unpack, mesh_prepare, mesh_hash; decimation stand-in. */
#include "internal.h"
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { BT_INT32 = 0, BT_UINT32 = 1, BT_FLOAT = 2, BT_V2 = 3, BT_V3 = 4, BT_V4 = 5 };

/* ------------------------------------------------------------------ small helpers */
static void fpush(float** a, size_t* n, size_t* cap, float v)
{
    if (*n == *cap) { *cap = *cap ? *cap * 2 : 64; *a = realloc(*a, *cap * sizeof(float)); }
    (*a)[(*n)++] = v;
}

/* reads a PrimitiveVector2/3/4 message into k floats */
static void read_vec(const pb_field* f, float* out, int k)
{
    for (int i = 0; i < k; i++) out[i] = 0;
    pb_reader r; pb_field g;
    pbr_init(&r, f->data, f->len);
    while (pbr_next(&r, &g))
        if (g.field >= 1 && (int)g.field <= k) out[g.field - 1] = (float)pbf_double(&g);
}

static void write_vec(buf_t* b, uint32_t field, const float* v, int k)
{
    size_t m = pbw_begin(b, field);
    for (int i = 0; i < k; i++) if (v[i] != 0.0f) pbw_float_f(b, (uint32_t)i + 1, v[i]);
    pbw_end(b, m);
}

void mesh_free(bz_mesh* m)
{
    free(m->id); free(m->name); free(m->v); free(m->n); free(m->t); free(m->c); free(m->tri);
    for (size_t i = 0; i < m->nsm; i++) { free(m->sm[i].id); free(m->sm[i].name); free(m->sm[i].idx); }
    for (size_t i = 0; i < m->nsmq; i++) { free(m->smq[i].id); free(m->smq[i].name); free(m->smq[i].idx); }
    for (size_t i = 0; i < m->nuv; i++) { free(m->uv[i].key); free(m->uv[i].uv); }
    free(m->sm); free(m->smq); free(m->uv); free(m->skin); free(m->skinw);
    bz_strv_free(m->slots, m->nslots);
    buf_free(&m->other);
    memset(m, 0, sizeof *m);
}

static void parse_submesh_entry(const pb_field* f, bz_submesh** arr, size_t* n)
{
    bz_submesh s; memset(&s, 0, sizeof s);
    char* key = NULL;
    pb_reader r; pb_field g;
    pbr_init(&r, f->data, f->len);
    while (pbr_next(&r, &g)) {
        if (g.field == 1) { free(key); key = pbf_strdup(&g); }
        else if (g.field == 2 && g.wire == PB_LEN) {
            pb_reader r2; pb_field h;
            pbr_init(&r2, g.data, g.len);
            while (pbr_next(&r2, &h)) {
                if (h.field == 1) { free(s.id); s.id = pbf_strdup(&h); }
                else if (h.field == 2) { free(s.name); s.name = pbf_strdup(&h); }
                else if (h.field == 4) pbf_add_int32s(&h, &s.idx, &s.nidx);
                else if (h.field == 5) s.topo = pbf_int32(&h);
            }
        }
    }
    if (!s.id) s.id = key ? key : strdup(""); else free(key);
    if (!s.name) s.name = strdup("");
    *arr = realloc(*arr, (*n + 1) * sizeof(bz_submesh));
    (*arr)[(*n)++] = s;
}

static void parse_uv_entry(const pb_field* f, bz_mesh* m)
{
    char* key = NULL;
    int32_t* idx = NULL; size_t nidx = 0;
    float* co = NULL; size_t nco = 0, cap = 0;
    pb_reader r; pb_field g;
    pbr_init(&r, f->data, f->len);
    while (pbr_next(&r, &g)) {
        if (g.field == 1) { free(key); key = pbf_strdup(&g); }
        else if (g.field == 2 && g.wire == PB_LEN) {
            pb_reader r2; pb_field h;
            pbr_init(&r2, g.data, g.len);
            while (pbr_next(&r2, &h)) {
                if (h.field == 2) pbf_add_int32s(&h, &idx, &nidx);
                else if (h.field == 3 && h.wire == PB_LEN) { float v[2]; read_vec(&h, v, 2); fpush(&co, &nco, &cap, v[0]); fpush(&co, &nco, &cap, v[1]); }
            }
        }
    }
    bz_uvset u; u.key = key ? key : strdup("");
    size_t npairs = nco / 2;
    if (nidx) {   /* indexed: expand to one uv per index */
        u.n = nidx;
        u.uv = calloc(nidx * 2 + 2, sizeof(float));
        for (size_t i = 0; i < nidx; i++)
            if (idx[i] >= 0 && (size_t)idx[i] < npairs) { u.uv[2 * i] = co[2 * idx[i]]; u.uv[2 * i + 1] = co[2 * idx[i] + 1]; }
        free(co);
    } else { u.n = npairs; u.uv = co ? co : calloc(2, sizeof(float)); }
    free(idx);
    m->uv = realloc(m->uv, (m->nuv + 1) * sizeof(bz_uvset));
    m->uv[m->nuv++] = u;
}

typedef struct { uint32_t index, length, stride; char* id; char* name; int set; } marker_t;

static void parse_marker(const uint8_t* d, size_t n, marker_t* mk)
{
    memset(mk, 0, sizeof *mk);
    mk->set = 1;
    pb_reader r; pb_field g;
    pbr_init(&r, d, n);
    while (pbr_next(&r, &g)) {
        switch (g.field) {
        case 1: mk->index = pbf_uint32(&g); break;
        case 2: mk->length = pbf_uint32(&g); break;
        case 4: mk->stride = pbf_uint32(&g); break;
        case 5: free(mk->id); mk->id = pbf_strdup(&g); break;
        case 6: free(mk->name); mk->name = pbf_strdup(&g); break;
        }
    }
}

/* copies `count` elements of `elem` bytes from the buffer at a marker; 0 if out of range */
static void* marker_data(const uint8_t* buf, size_t blen, const marker_t* mk, size_t elem, size_t* count)
{
    *count = 0;
    if (!mk->set || !mk->length) return NULL;
    size_t bytes = (size_t)mk->length * elem;
    if ((size_t)mk->index > blen || bytes > blen - mk->index) return NULL;
    void* p = malloc(bytes);
    memcpy(p, buf + mk->index, bytes);
    *count = mk->length;
    return p;
}

typedef struct { int32_t key; marker_t mk; } keyed_marker;

static int km_cmp(const void* a, const void* b)
{
    const keyed_marker* x = a; const keyed_marker* y = b;
    return (x->key > y->key) - (x->key < y->key);
}

static void parse_buffer(const pb_field* f, bz_mesh* m)
{
    const uint8_t* buf = NULL; size_t blen = 0;
    marker_t mk[8]; memset(mk, 0, sizeof mk);
    keyed_marker *uvs = NULL, *subs = NULL, *quads = NULL; size_t nuvs = 0, nsubs = 0, nquads = 0;
    pb_reader r; pb_field g;
    pbr_init(&r, f->data, f->len);
    while (pbr_next(&r, &g)) {
        if (g.wire != PB_LEN) continue;
        if (g.field == 1) { buf = g.data; blen = g.len; }
        else if (g.field >= 2 && g.field <= 7) { free(mk[g.field].id); free(mk[g.field].name); parse_marker(g.data, g.len, &mk[g.field]); }
        else if (g.field == 8 || g.field == 9 || g.field == 11) {
            keyed_marker km; memset(&km, 0, sizeof km);
            pb_reader r2; pb_field h;
            pbr_init(&r2, g.data, g.len);
            while (pbr_next(&r2, &h)) {
                if (h.field == 1) km.key = pbf_int32(&h);
                else if (h.field == 2 && h.wire == PB_LEN) parse_marker(h.data, h.len, &km.mk);
            }
            keyed_marker** arr = g.field == 8 ? &uvs : g.field == 9 ? &subs : &quads;
            size_t* n = g.field == 8 ? &nuvs : g.field == 9 ? &nsubs : &nquads;
            *arr = realloc(*arr, (*n + 1) * sizeof(keyed_marker));
            (*arr)[(*n)++] = km;
        } else if (g.field == 10) {
            int32_t key = 0; char* val = NULL;
            pb_reader r2; pb_field h;
            pbr_init(&r2, g.data, g.len);
            while (pbr_next(&r2, &h)) {
                if (h.field == 1) key = pbf_int32(&h);
                else if (h.field == 2) { free(val); val = pbf_strdup(&h); }
            }
            if (key >= 0 && key < 65536) {
                if ((size_t)key >= m->nslots) {
                    m->slots = realloc(m->slots, ((size_t)key + 1) * sizeof(char*));
                    for (size_t i = m->nslots; i <= (size_t)key; i++) m->slots[i] = NULL;
                    m->nslots = (size_t)key + 1;
                }
                free(m->slots[key]);
                m->slots[key] = val ? val : strdup("");
            } else free(val);
        }
    }
    for (size_t i = 0; i < m->nslots; i++) if (!m->slots[i]) m->slots[i] = strdup("");
    size_t cnt;
    free(m->v); m->v = marker_data(buf, blen, &mk[2], 12, &cnt); m->nv = cnt;
    free(m->n); m->n = marker_data(buf, blen, &mk[3], 12, &cnt); m->nn = cnt;
    free(m->t); m->t = marker_data(buf, blen, &mk[4], 16, &cnt); m->nt = cnt;
    free(m->c); m->c = marker_data(buf, blen, &mk[5], 16, &cnt); m->nc = cnt;
    size_t ns, nw;
    free(m->skin); free(m->skinw);
    m->skin = marker_data(buf, blen, &mk[6], 4, &ns);
    m->skinw = marker_data(buf, blen, &mk[7], 4, &nw);
    m->nskin = ns < nw ? ns : nw;
    if (nuvs) qsort(uvs, nuvs, sizeof(keyed_marker), km_cmp);
    if (nsubs) qsort(subs, nsubs, sizeof(keyed_marker), km_cmp);
    if (nquads) qsort(quads, nquads, sizeof(keyed_marker), km_cmp);
    for (size_t i = 0; i < nuvs; i++) {
        bz_uvset u;
        u.uv = marker_data(buf, blen, &uvs[i].mk, 8, &u.n);
        if (!u.uv) u.uv = calloc(2, sizeof(float));
        if (uvs[i].mk.id && *uvs[i].mk.id) u.key = strdup(uvs[i].mk.id);
        else { char k[16]; snprintf(k, sizeof k, "%d", uvs[i].key); u.key = strdup(k); }
        m->uv = realloc(m->uv, (m->nuv + 1) * sizeof(bz_uvset));
        m->uv[m->nuv++] = u;
    }
    for (int q = 0; q < 2; q++) {
        keyed_marker* arr = q ? quads : subs; size_t n = q ? nquads : nsubs;
        for (size_t i = 0; i < n; i++) {
            bz_submesh s; memset(&s, 0, sizeof s);
            s.idx = marker_data(buf, blen, &arr[i].mk, 4, &s.nidx);
            s.id = strdup(arr[i].mk.id ? arr[i].mk.id : "");
            s.name = strdup(arr[i].mk.name ? arr[i].mk.name : "");
            s.topo = q ? 1 : 0;
            bz_submesh** dst = q ? &m->smq : &m->sm; size_t* dn = q ? &m->nsmq : &m->nsm;
            *dst = realloc(*dst, (*dn + 1) * sizeof(bz_submesh));
            (*dst)[(*dn)++] = s;
        }
    }
    for (int i = 0; i < 8; i++) { free(mk[i].id); free(mk[i].name); }
    keyed_marker* all[3] = { uvs, subs, quads }; size_t alln[3] = { nuvs, nsubs, nquads };
    for (int a = 0; a < 3; a++) { for (size_t i = 0; i < alln[a]; i++) { free(all[a][i].mk.id); free(all[a][i].mk.name); } free(all[a]); }
}

int mesh_parse(const void* data, size_t len, bz_mesh* m)
{
    memset(m, 0, sizeof *m);
    buf_init(&m->other);
    size_t capv = 0, capn = 0, capt = 0;
    int32_t* colors = NULL; size_t ncolors = 0;
    char** bone_ids = NULL; float* bw = NULL; size_t nbw = 0, capbw = 0;
    const pb_field* bufield = NULL; pb_field bf;
    int packed = 0;
    pb_reader r; pb_field f;
    pbr_init(&r, data, len);
    while (pbr_next(&r, &f)) {
        switch (f.field) {
        case 1: free(m->id); m->id = pbf_strdup(&f); break;
        case 2: free(m->name); m->name = pbf_strdup(&f); break;
        case 3: { float v[3]; read_vec(&f, v, 3); for (int i = 0; i < 3; i++) fpush(&m->v, &m->nv, &capv, v[i]); break; }
        case 4: pbf_add_int32s(&f, &m->tri, &m->ntri); break;
        case 5: { float v[3]; read_vec(&f, v, 3); for (int i = 0; i < 3; i++) fpush(&m->n, &m->nn, &capn, v[i]); break; }
        case 6: { float v[4]; read_vec(&f, v, 4); for (int i = 0; i < 4; i++) fpush(&m->t, &m->nt, &capt, v[i]); break; }
        case 7: pbf_add_int32s(&f, &colors, &ncolors); break;
        case 8: parse_submesh_entry(&f, &m->sm, &m->nsm); break;
        case 21: parse_submesh_entry(&f, &m->smq, &m->nsmq); break;
        case 10: parse_uv_entry(&f, m); break;
        case 13: {
            char* bone = NULL; double w = 0;
            pb_reader r2; pb_field h;
            pbr_init(&r2, f.data, f.len);
            while (pbr_next(&r2, &h)) {
                if (h.field == 2) { free(bone); bone = pbf_strdup(&h); }
                else if (h.field == 3) w = pbf_double(&h);
            }
            if (nbw == capbw) { capbw = capbw ? capbw * 2 : 64; bone_ids = realloc(bone_ids, capbw * sizeof(char*)); bw = realloc(bw, capbw * sizeof(float)); }
            bone_ids[nbw] = bone ? bone : strdup("");
            bw[nbw++] = (float)w;
            break;
        }
        case 17: packed = pbf_bool(&f); break;
        case 18: if (f.wire == PB_LEN) { bf = f; bufield = &bf; } break;
        default: pbw_field_copy(&m->other, &f);
        }
    }
    if (r.err) { free(colors); bz_strv_free(bone_ids, nbw); free(bw); mesh_free(m); return 0; }
    m->nv /= 3; m->nn /= 3; m->nt /= 4;
    if (ncolors) {
        m->nc = ncolors / 4;
        m->c = malloc((m->nc * 4 + 1) * sizeof(float));
        for (size_t i = 0; i < m->nc * 4; i++) m->c[i] = (float)colors[i] / 255.0f;
    }
    free(colors);
    if (nbw) {   /* bone weights -> slot table */
        m->nskin = nbw;
        m->skin = malloc(nbw * sizeof(int32_t));
        m->skinw = bw; bw = NULL;
        for (size_t i = 0; i < nbw; i++) {
            size_t s = 0;
            while (s < m->nslots && strcmp(m->slots[s], bone_ids[i]) != 0) s++;
            if (s == m->nslots) { m->slots = realloc(m->slots, (m->nslots + 1) * sizeof(char*)); m->slots[m->nslots++] = strdup(bone_ids[i]); }
            m->skin[i] = (int32_t)s;
        }
    }
    bz_strv_free(bone_ids, nbw); free(bw);
    if (packed && bufield) {
        /* a packed mesh keeps its data in the buffer; plain fields, if any, are replaced */
        free(m->v); free(m->n); free(m->t); free(m->c); m->v = m->n = m->t = m->c = NULL;
        m->nv = m->nn = m->nt = m->nc = 0;
        parse_buffer(bufield, m);
        /* the plain triangle list is the concatenation of the submeshes */
        free(m->tri); m->tri = NULL; m->ntri = 0;
        for (size_t i = 0; i < m->nsm; i++) {
            m->tri = realloc(m->tri, (m->ntri + m->sm[i].nidx + 1) * sizeof(int32_t));
            if (m->sm[i].nidx) memcpy(m->tri + m->ntri, m->sm[i].idx, m->sm[i].nidx * sizeof(int32_t));
            m->ntri += m->sm[i].nidx;
        }
    }
    if (!m->id) m->id = strdup("");
    if (!m->name) m->name = strdup("");
    return 1;
}

/* ------------------------------------------------------------------ writers */
static void write_marker(buf_t* b, uint32_t field, uint32_t index, uint32_t length, int type, uint32_t stride,
                         const char* id, const char* name)
{
    size_t m = pbw_begin(b, field);
    pbw_uint_f(b, 1, index);
    pbw_uint_f(b, 2, length);
    pbw_int_f(b, 3, type);
    pbw_uint_f(b, 4, stride);
    if (id && *id) pbw_str_f(b, 5, id);
    if (name && *name) pbw_str_f(b, 6, name);
    pbw_end(b, m);
}

static void write_map_marker(buf_t* b, uint32_t field, int32_t key, uint32_t index, uint32_t length, int type,
                             uint32_t stride, const char* id, const char* name)
{
    size_t m = pbw_begin(b, field);
    pbw_int_f(b, 1, key);
    write_marker(b, 2, index, length, type, stride, id, name);
    pbw_end(b, m);
}

static void write_packed(const bz_mesh* m, buf_t* out)
{
    buf_t data; buf_init(&data);
    buf_t mb; buf_init(&mb);
    /* the fixed buffers, each present even when empty */
    uint32_t at;
    at = (uint32_t)data.len; buf_append(&data, m->v, m->nv * 12); uint32_t iv = at;
    at = (uint32_t)data.len; buf_append(&data, m->n, m->nn * 12); uint32_t in = at;
    at = (uint32_t)data.len; buf_append(&data, m->t, m->nt * 16); uint32_t it = at;
    at = (uint32_t)data.len; buf_append(&data, m->c, m->nc * 16); uint32_t ic = at;
    at = (uint32_t)data.len; buf_append(&data, m->skin, m->nskin * 4); uint32_t isk = at;
    at = (uint32_t)data.len; buf_append(&data, m->skinw, m->nskin * 4); uint32_t isw = at;
    uint32_t* iuv = calloc(m->nuv + 1, sizeof(uint32_t));
    for (size_t i = 0; i < m->nuv; i++) { iuv[i] = (uint32_t)data.len; buf_append(&data, m->uv[i].uv, m->uv[i].n * 8); }
    uint32_t* ism = calloc(m->nsm + 1, sizeof(uint32_t));
    int32_t* whole = NULL; size_t nwhole = 0;
    for (size_t i = 0; i < m->nsm; i++) { ism[i] = (uint32_t)data.len; buf_append(&data, m->sm[i].idx, m->sm[i].nidx * 4); }
    if (m->nsm == 0 && m->ntri) { whole = m->tri; nwhole = m->ntri; ism[0] = (uint32_t)data.len; buf_append(&data, whole, nwhole * 4); }
    uint32_t* isq = calloc(m->nsmq + 1, sizeof(uint32_t));
    for (size_t i = 0; i < m->nsmq; i++) { isq[i] = (uint32_t)data.len; buf_append(&data, m->smq[i].idx, m->smq[i].nidx * 4); }

    pbw_bytes_f(&mb, 1, data.data, data.len);
    write_marker(&mb, 2, iv, (uint32_t)m->nv, BT_V3, 12, NULL, NULL);
    write_marker(&mb, 3, in, (uint32_t)m->nn, BT_V3, 12, NULL, NULL);
    write_marker(&mb, 4, it, (uint32_t)m->nt, BT_V4, 16, NULL, NULL);
    write_marker(&mb, 5, ic, (uint32_t)m->nc, BT_V4, 16, NULL, NULL);
    write_marker(&mb, 6, isk, (uint32_t)m->nskin, BT_INT32, 4, NULL, NULL);
    write_marker(&mb, 7, isw, (uint32_t)m->nskin, BT_FLOAT, 4, NULL, NULL);
    for (size_t i = 0; i < m->nuv; i++) write_map_marker(&mb, 8, (int32_t)i, iuv[i], (uint32_t)m->uv[i].n, BT_V2, 8, m->uv[i].key, NULL);
    for (size_t i = 0; i < m->nsm; i++) write_map_marker(&mb, 9, (int32_t)i, ism[i], (uint32_t)m->sm[i].nidx, BT_INT32, 4, m->sm[i].id, m->sm[i].name);
    if (whole) write_map_marker(&mb, 9, 0, ism[0], (uint32_t)nwhole, BT_INT32, 4, "", "");
    for (size_t i = 0; i < m->nslots; i++) {
        size_t e = pbw_begin(&mb, 10);
        pbw_int_f(&mb, 1, (int64_t)i);
        pbw_str_f(&mb, 2, m->slots[i]);
        pbw_end(&mb, e);
    }
    for (size_t i = 0; i < m->nsmq; i++) write_map_marker(&mb, 11, (int32_t)i, isq[i], (uint32_t)m->smq[i].nidx, BT_INT32, 4, m->smq[i].id, m->smq[i].name);
    pbw_bool_f(out, 17, 1);
    pbw_bytes_f(out, 18, mb.data, mb.len);
    free(iuv); free(ism); free(isq);
    buf_free(&data); buf_free(&mb);
}

static void write_submesh_map(buf_t* out, uint32_t field, const bz_submesh* s)
{
    size_t e = pbw_begin(out, field);
    pbw_str_f(out, 1, s->id);
    size_t v = pbw_begin(out, 2);
    if (*s->id) pbw_str_f(out, 1, s->id);
    if (*s->name) pbw_str_f(out, 2, s->name);
    pbw_packed_int32_f(out, 4, s->idx, s->nidx);
    if (s->topo) pbw_int_f(out, 5, s->topo);
    pbw_end(out, v);
    pbw_end(out, e);
}

static void write_plain(const bz_mesh* m, buf_t* out)
{
    for (size_t i = 0; i < m->nv; i++) write_vec(out, 3, m->v + 3 * i, 3);
    pbw_packed_int32_f(out, 4, m->tri, m->ntri);
    for (size_t i = 0; i < m->nn; i++) write_vec(out, 5, m->n + 3 * i, 3);
    for (size_t i = 0; i < m->nt; i++) write_vec(out, 6, m->t + 4 * i, 4);
    if (m->nc) {
        int32_t* c = malloc(m->nc * 4 * sizeof(int32_t));
        for (size_t i = 0; i < m->nc * 4; i++) c[i] = (int32_t)lroundf(m->c[i] * 255.0f);
        pbw_packed_int32_f(out, 7, c, m->nc * 4);
        free(c);
    }
    for (size_t i = 0; i < m->nsm; i++) write_submesh_map(out, 8, &m->sm[i]);
    for (size_t i = 0; i < m->nuv; i++) {
        size_t e = pbw_begin(out, 10);
        pbw_str_f(out, 1, m->uv[i].key);
        size_t v = pbw_begin(out, 2);
        if (*m->uv[i].key) pbw_str_f(out, 1, m->uv[i].key);
        int32_t* idx = malloc((m->uv[i].n + 1) * sizeof(int32_t));
        for (size_t k = 0; k < m->uv[i].n; k++) idx[k] = (int32_t)k;
        pbw_packed_int32_f(out, 2, idx, m->uv[i].n);
        free(idx);
        for (size_t k = 0; k < m->uv[i].n; k++) write_vec(out, 3, m->uv[i].uv + 2 * k, 2);
        pbw_end(out, v);
        pbw_end(out, e);
    }
    for (size_t i = 0; i < m->nskin; i++) {
        size_t e = pbw_begin(out, 13);
        int32_t s = m->skin[i];
        pbw_str_f(out, 2, (s >= 0 && (size_t)s < m->nslots) ? m->slots[s] : "");
        if (m->skinw[i] != 0.0f) pbw_double_f(out, 3, m->skinw[i]);
        pbw_end(out, e);
    }
    for (size_t i = 0; i < m->nsmq; i++) write_submesh_map(out, 21, &m->smq[i]);
}

void mesh_write(const bz_mesh* m, int packed, buf_t* out)
{
    if (m->id && *m->id) pbw_str_f(out, 1, m->id);
    if (m->name && *m->name) pbw_str_f(out, 2, m->name);
    buf_append(out, m->other.data, m->other.len);
    if (packed) write_packed(m, out); else write_plain(m, out);
}

/* ------------------------------------------------------------------ hashes */
static uint32_t h32(const void* p, size_t n, uint64_t seed)
{
    uint64_t h = bz_xxh64(p, n, seed);
    return (uint32_t)(h ^ (h >> 32));
}

void mesh_hashes(bz_mesh* m)
{
    uint32_t hv = h32(m->v, m->nv * 12, 0), hn = h32(m->n, m->nn * 12, 0), ht = h32(m->t, m->nt * 16, 0);
    uint32_t hc = h32(m->c, m->nc * 16, 0), hs = h32(m->skinw, m->nskin * 4, h32(m->skin, m->nskin * 4, 0));
    uint32_t hu = 0;
    for (size_t i = 0; i < m->nuv; i++) hu = h32(m->uv[i].uv, m->uv[i].n * 8, hu);
    uint32_t htri = 0;
    for (size_t i = 0; i < m->nsm; i++) htri = h32(m->sm[i].idx, m->sm[i].nidx * 4, htri);
    if (!m->nsm) htri = h32(m->tri, m->ntri * 4, 0);
    uint32_t geo = hv ^ (htri * 31u);
    uint32_t partial = geo ^ (hu * 131u);
    uint32_t complete = partial ^ (hn * 7u) ^ (ht * 17u) ^ (hc * 37u) ^ (hs * 61u);
    /* drop old hash fields, then append the new ones */
    buf_t keep; buf_init(&keep);
    pb_reader r; pb_field f;
    pbr_init(&r, m->other.data, m->other.len);
    while (pbr_next(&r, &f))
        if (!((f.field >= 100 && f.field <= 105) || (f.field >= 120 && f.field <= 122))) pbw_field_copy(&keep, &f);
    pbw_uint_f(&keep, 100, hv); pbw_uint_f(&keep, 101, hn); pbw_uint_f(&keep, 102, hu);
    pbw_uint_f(&keep, 103, ht); pbw_uint_f(&keep, 104, hc); pbw_uint_f(&keep, 105, hs);
    pbw_uint_f(&keep, 120, geo); pbw_uint_f(&keep, 121, partial); pbw_uint_f(&keep, 122, complete);
    buf_free(&m->other);
    m->other = keep;
}

/* ------------------------------------------------------------------ entry points */
typedef struct { uint32_t type; uint32_t len; void* data; } bz_handle;

static int32_t hand_out(buf_t* b, void** dst)
{
    if (!dst) { buf_free(b); return -1; }
    bz_handle* h = malloc(sizeof *h);
    size_t len = 0;
    h->type = 1;
    h->data = buf_detach(b, &len);
    h->len = (uint32_t)len;
    *dst = h;
    return 0;
}

static int32_t convert(const void* src, uint32_t len, void** dst, int mode /* 0 pack, 1 unpack, 2 prepare */)
{
    if (dst) *dst = NULL;
    bz_mesh m;
    if (!src || !len || !mesh_parse(src, len, &m)) return -14;
    if (mode == 2) mesh_hashes(&m);
    buf_t out; buf_init(&out);
    int packed = mode == 0 ? 1 : mode == 1 ? 0 : prefs_supports_packed_mesh();
    mesh_write(&m, packed, &out);
    mesh_free(&m);
    return hand_out(&out, dst);
}

BZ_EXPORT int32_t bradaza_mesh_pack(void* src, uint32_t src_len, void** dst) { return convert(src, src_len, dst, 0); }
BZ_EXPORT int32_t bradaza_mesh_unpack(void* src, uint32_t src_len, void** dst) { return convert(src, src_len, dst, 1); }
BZ_EXPORT int32_t bradaza_mesh_prepare(void* src, uint32_t src_len, void** dst) { return convert(src, src_len, dst, 2); }

BZ_EXPORT uint32_t bradaza_mesh_hash(const char* primitive_mesh, uint32_t len, int32_t hash_verts, int32_t hash_norms,
                                     int32_t hash_uvs, int32_t hash_tangents, int32_t hash_colors)
{
    if (!primitive_mesh) return 0;
    bz_mesh m;
    if (!mesh_parse(primitive_mesh, len, &m)) return h32(primitive_mesh, len, 0);
    uint32_t h = 0;
    if (hash_verts) h = h32(m.v, m.nv * 12, h);
    if (hash_norms) h = h32(m.n, m.nn * 12, h);
    if (hash_uvs) for (size_t i = 0; i < m.nuv; i++) h = h32(m.uv[i].uv, m.uv[i].n * 8, h);
    if (hash_tangents) h = h32(m.t, m.nt * 16, h);
    if (hash_colors) h = h32(m.c, m.nc * 16, h);
    mesh_free(&m);
    return h;
}

/* ------------------------------------------------------------------ decimation stand-in
 * The source mesh (from the store), reduced by edge collapse, comes back under the new id, packed,
 * with its submesh ids; saved as PRIM_MESH when `save`. From the DecimationOptions it reads
 * triangle_reduction (2), the share of the triangles to remove, and max_cost (3), the longest edge
 * that may collapse (0: no limit). Edges collapse shortest first: the second vertex of an edge goes
 * onto the first, whose channels (position, normal, tangent, colour, uvs, bone weights) its corners
 * take; triangles left with two equal corners are dropped, then the vertices no triangle uses.
 * Status 1 ok, 0 source missing or unreadable. */
typedef struct { uint32_t id; char* src; char* dst; int save; double reduction, max_cost; } decim_req;
typedef struct { int32_t a, b; float len; } decim_edge;

static int edge_cmp(const void* x, const void* y)
{
    float a = ((const decim_edge*)x)->len, b = ((const decim_edge*)y)->len;
    return (a > b) - (a < b);
}

static int32_t decim_rep(const int32_t* to, int32_t v) { while (to[v] != v) v = to[v]; return v; }

static float decim_len(const bz_mesh* m, int32_t a, int32_t b)
{
    const float* p = m->v + 3 * (size_t)a; const float* q = m->v + 3 * (size_t)b;
    return sqrtf((p[0] - q[0]) * (p[0] - q[0]) + (p[1] - q[1]) * (p[1] - q[1]) + (p[2] - q[2]) * (p[2] - q[2]));
}

/* moves the rows (`size` bytes each) of the kept vertices of a per-vertex channel down to their new index */
static void decim_rows(void* a, size_t count, size_t nv, size_t size, const int32_t* newidx)
{
    if (!a || count != nv) return;
    for (size_t v = 0; v < nv; v++)
        if (newidx[v] >= 0) memmove((uint8_t*)a + (size_t)newidx[v] * size, (uint8_t*)a + v * size, size);
}

static void decimate(bz_mesh* m, double reduction, double max_cost)
{
    /* the triangle lists: the submeshes, or the whole list when there are none */
    size_t nlists = m->nsm ? m->nsm : 1, total = 0;
    for (size_t l = 0; l < nlists; l++) total += (m->nsm ? m->sm[l].nidx : m->ntri) / 3;
    if (!m->nv || !total || reduction <= 0) return;
    int32_t* corner = malloc(total * 3 * sizeof(int32_t));
    int32_t* to = malloc(m->nv * sizeof(int32_t));
    int32_t** adj = calloc(m->nv, sizeof(int32_t*));   /* triangles at each vertex */
    size_t* nadj = calloc(m->nv, sizeof(size_t));
    char* alive = malloc(total);
    decim_edge* edges = malloc(total * 3 * sizeof(decim_edge));
    size_t t = 0, ne = 0;
    for (int32_t v = 0; v < (int32_t)m->nv; v++) to[v] = v;
    for (size_t l = 0; l < nlists; l++) {
        int32_t* idx = m->nsm ? m->sm[l].idx : m->tri; size_t n = (m->nsm ? m->sm[l].nidx : m->ntri) / 3;
        for (size_t i = 0; i < n; i++, t++) {
            int ok = 1;
            for (int k = 0; k < 3; k++) ok &= idx[3 * i + k] >= 0 && (size_t)idx[3 * i + k] < m->nv;
            alive[t] = (char)ok;
            for (int k = 0; k < 3; k++) corner[3 * t + k] = ok ? idx[3 * i + k] : 0;
            if (!ok) continue;
            for (int k = 0; k < 3; k++) {
                int32_t a = corner[3 * t + k], b = corner[3 * t + (k + 1) % 3];
                adj[a] = realloc(adj[a], (nadj[a] + 1) * sizeof(int32_t));
                adj[a][nadj[a]++] = (int32_t)t;
                edges[ne].a = a < b ? a : b; edges[ne].b = a < b ? b : a; edges[ne].len = decim_len(m, a, b); ne++;
            }
        }
    }
    qsort(edges, ne, sizeof(decim_edge), edge_cmp);
    size_t live = 0;
    for (size_t i = 0; i < total; i++) live += (size_t)alive[i];
    size_t target = total - (size_t)(total * (reduction < 1 ? reduction : 1));
    for (size_t e = 0; e < ne && live > target; e++) {
        int32_t a = decim_rep(to, edges[e].a), b = decim_rep(to, edges[e].b);
        if (a == b || (max_cost > 0 && decim_len(m, a, b) > max_cost)) continue;
        to[b] = a;
        for (size_t i = 0; i < nadj[b]; i++) {   /* b's triangles that also hold a lose their area */
            int32_t tr = adj[b][i];
            if (!alive[tr]) continue;
            int has = 0;
            for (int k = 0; k < 3; k++) has += decim_rep(to, corner[3 * tr + k]) == a;
            if (has > 1) { alive[tr] = 0; live--; }
        }
        adj[a] = realloc(adj[a], (nadj[a] + nadj[b] + 1) * sizeof(int32_t));
        memcpy(adj[a] + nadj[a], adj[b], nadj[b] * sizeof(int32_t));
        nadj[a] += nadj[b];
    }
    /* the vertices the remaining triangles and quads use, renumbered in order */
    int32_t* newidx = malloc(m->nv * sizeof(int32_t));
    for (size_t v = 0; v < m->nv; v++) newidx[v] = -1;
    for (size_t i = 0; i < total; i++)
        if (alive[i]) for (int k = 0; k < 3; k++) newidx[decim_rep(to, corner[3 * i + k])] = 0;
    for (size_t q = 0; q < m->nsmq; q++)
        for (size_t i = 0; i < m->smq[q].nidx; i++)
            if (m->smq[q].idx[i] >= 0 && (size_t)m->smq[q].idx[i] < m->nv) newidx[decim_rep(to, m->smq[q].idx[i])] = 0;
    size_t nv = 0;
    for (size_t v = 0; v < m->nv; v++) if (newidx[v] == 0) newidx[v] = (int32_t)nv++;
    t = 0;
    for (size_t l = 0; l < nlists; l++) {
        int32_t* idx = m->nsm ? m->sm[l].idx : m->tri; size_t n = (m->nsm ? m->sm[l].nidx : m->ntri) / 3, kept = 0;
        for (size_t i = 0; i < n; i++, t++)
            if (alive[t]) { for (int k = 0; k < 3; k++) idx[3 * kept + k] = newidx[decim_rep(to, corner[3 * t + k])]; kept++; }
        if (m->nsm) m->sm[l].nidx = kept * 3; else m->ntri = kept * 3;
    }
    for (size_t q = 0; q < m->nsmq; q++) {   /* quads keep four distinct corners */
        size_t kept = 0;
        for (size_t i = 0; i + 3 < m->smq[q].nidx; i += 4) {
            int32_t c[4]; int ok = 1;
            for (int k = 0; k < 4; k++) {
                int32_t v = m->smq[q].idx[i + k];
                ok &= v >= 0 && (size_t)v < m->nv;
                c[k] = ok ? newidx[decim_rep(to, v)] : -1;
                for (int j = 0; j < k; j++) ok &= c[j] != c[k];
            }
            if (ok) { memcpy(m->smq[q].idx + kept, c, sizeof c); kept += 4; }
        }
        m->smq[q].nidx = kept;
    }
    if (m->nsm) {   /* the plain triangle list is the concatenation of the submeshes */
        free(m->tri); m->tri = NULL; m->ntri = 0;
        for (size_t i = 0; i < m->nsm; i++) {
            m->tri = realloc(m->tri, (m->ntri + m->sm[i].nidx + 1) * sizeof(int32_t));
            if (m->sm[i].nidx) memcpy(m->tri + m->ntri, m->sm[i].idx, m->sm[i].nidx * sizeof(int32_t));
            m->ntri += m->sm[i].nidx;
        }
    }
    for (size_t v = 0; v < m->nv; v++) free(adj[v]);
    size_t k = m->nskin % m->nv == 0 ? m->nskin / m->nv : 0;   /* bone weights per vertex */
    decim_rows(m->n, m->nn, m->nv, 12, newidx); if (m->nn == m->nv) m->nn = nv;
    decim_rows(m->t, m->nt, m->nv, 16, newidx); if (m->nt == m->nv) m->nt = nv;
    decim_rows(m->c, m->nc, m->nv, 16, newidx); if (m->nc == m->nv) m->nc = nv;
    for (size_t i = 0; i < m->nuv; i++) { decim_rows(m->uv[i].uv, m->uv[i].n, m->nv, 8, newidx); if (m->uv[i].n == m->nv) m->uv[i].n = nv; }
    if (k) { decim_rows(m->skin, m->nv, m->nv, 4 * k, newidx); decim_rows(m->skinw, m->nv, m->nv, 4 * k, newidx); m->nskin = nv * k; }
    decim_rows(m->v, m->nv, m->nv, 12, newidx); m->nv = nv;
    free(newidx); free(edges); free(alive); free(corner); free(to); free(adj); free(nadj);
}

static void decim_work(void* p)
{
    decim_req* q = p;
    uint8_t* body = NULL; size_t blen = 0;
    bz_mesh m;
    if (q->src && store_get(q->src, NULL, NULL, &body, &blen, NULL) && body && mesh_parse(body, blen, &m)) {
        free(m.id);
        m.id = strdup(q->dst && *q->dst ? q->dst : q->src);
        decimate(&m, q->reduction, q->max_cost);
        mesh_hashes(&m);
        buf_t out; buf_init(&out);
        mesh_write(&m, 1, &out);
        if (q->save) {
            buf_t hdr; buf_init(&hdr);
            prim_base_write(&hdr, m.id, m.name, 1, (int32_t)out.len);
            store_put(m.id, hdr.data, hdr.len, out.data, out.len, 1);
            buf_free(&hdr);
        }
        size_t len = 0;
        uint8_t* d = buf_detach(&out, &len);
        task_take_slot(q->id, 0, d, len);
        task_set_status(q->id, 1);
        mesh_free(&m);
    } else bz_log(300, "decimation: source mesh %s not found", q->src ? q->src : "(null)");
    free(body);
    free(q->src); free(q->dst); free(q);
}

BZ_EXPORT uint32_t bradaza_decimation_generate_mesh(const char* source_mesh_guid, const char* decimated_guid,
                                                    uint64_t options_length, void* options_data, int32_t save)
{
    uint32_t id = task_new();
    decim_req* q = calloc(1, sizeof *q);
    q->id = id; q->src = bz_strdup(source_mesh_guid); q->dst = bz_strdup(decimated_guid); q->save = save != 0;
    pb_reader r; pb_field f;
    pbr_init(&r, options_data, options_data ? (size_t)options_length : 0);
    while (pbr_next(&r, &f)) {   /* DecimationOptions */
        if (f.field == 2 && f.wire == PB_FIXED64) q->reduction = pbf_double(&f);
        else if (f.field == 3 && f.wire == PB_FIXED64) q->max_cost = pbf_double(&f);
    }
    return task_run_async(id, decim_work, q);
}

BZ_EXPORT int32_t bradaza_decimation_generate_mesh_data(uint32_t task_id, uint64_t* mesh_length, void** mesh_data)
{
    size_t n = 0;
    const uint8_t* d = task_slot(task_id, 0, &n);
    if (mesh_length) *mesh_length = d ? n : 0;
    if (mesh_data) *mesh_data = (void*)d;
    return task_get_status(task_id, 0);
}
