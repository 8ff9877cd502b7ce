/* Stand-in for the native library Bradaza (libBradaza.so); not the product's code. */
/* pb.c: a small protobuf wire-format codec (writer and reader) and PrimitiveBase helpers. */
#include "internal.h"
#include <stdlib.h>
#include <string.h>

/* ------------------------------------------------------------------ writer */
void pbw_varint(buf_t* b, uint64_t v)
{
    uint8_t tmp[10]; int n = 0;
    do { uint8_t c = v & 0x7f; v >>= 7; if (v) c |= 0x80; tmp[n++] = c; } while (v);
    buf_append(b, tmp, (size_t)n);
}
void pbw_tag(buf_t* b, uint32_t field, int wire) { pbw_varint(b, ((uint64_t)field << 3) | (uint32_t)wire); }
void pbw_uint_f(buf_t* b, uint32_t field, uint64_t v) { pbw_tag(b, field, PB_VARINT); pbw_varint(b, v); }
void pbw_int_f(buf_t* b, uint32_t field, int64_t v) { pbw_tag(b, field, PB_VARINT); pbw_varint(b, (uint64_t)v); }
void pbw_bool_f(buf_t* b, uint32_t field, int v) { pbw_uint_f(b, field, v ? 1 : 0); }
void pbw_fixed32_f(buf_t* b, uint32_t field, uint32_t v)
{
    uint8_t t[4] = { v & 0xff, (v >> 8) & 0xff, (v >> 16) & 0xff, v >> 24 };
    pbw_tag(b, field, PB_FIXED32); buf_append(b, t, 4);
}
void pbw_fixed64_f(buf_t* b, uint32_t field, uint64_t v)
{
    uint8_t t[8];
    for (int i = 0; i < 8; i++) t[i] = (uint8_t)(v >> (8 * i));
    pbw_tag(b, field, PB_FIXED64); buf_append(b, t, 8);
}
void pbw_float_f(buf_t* b, uint32_t field, float v) { uint32_t u; memcpy(&u, &v, 4); pbw_fixed32_f(b, field, u); }
void pbw_double_f(buf_t* b, uint32_t field, double v) { uint64_t u; memcpy(&u, &v, 8); pbw_fixed64_f(b, field, u); }
void pbw_bytes_f(buf_t* b, uint32_t field, const void* p, size_t n)
{
    pbw_tag(b, field, PB_LEN); pbw_varint(b, n); if (n) buf_append(b, p, n);
}
void pbw_str_f(buf_t* b, uint32_t field, const char* s) { if (s) pbw_bytes_f(b, field, s, strlen(s)); }
void pbw_packed_int32_f(buf_t* b, uint32_t field, const int32_t* v, size_t n)
{
    if (!n) return;
    size_t m = pbw_begin(b, field);
    for (size_t i = 0; i < n; i++) pbw_varint(b, (uint64_t)(int64_t)v[i]);
    pbw_end(b, m);
}
void pbw_packed_float_f(buf_t* b, uint32_t field, const float* v, size_t n)
{
    if (!n) return;
    pbw_tag(b, field, PB_LEN); pbw_varint(b, n * 4);
    buf_reserve(b, n * 4);
    for (size_t i = 0; i < n; i++) { uint32_t u; memcpy(&u, &v[i], 4);
        uint8_t t[4] = { u & 0xff, (u >> 8) & 0xff, (u >> 16) & 0xff, u >> 24 }; buf_append(b, t, 4); }
}
/* begin: writes the tag, remembers where the payload starts */
size_t pbw_begin(buf_t* b, uint32_t field)
{
    pbw_tag(b, field, PB_LEN);
    buf_reserve(b, 0);
    return b->len;
}
void pbw_end(buf_t* b, size_t mark)
{
    size_t n = b->len - mark;
    uint8_t tmp[10]; int k = 0; uint64_t v = n;
    do { uint8_t c = v & 0x7f; v >>= 7; if (v) c |= 0x80; tmp[k++] = c; } while (v);
    buf_reserve(b, (size_t)k);
    memmove(b->data + mark + k, b->data + mark, n);
    memcpy(b->data + mark, tmp, (size_t)k);
    b->len += (size_t)k;
    b->data[b->len] = 0;
}

/* ------------------------------------------------------------------ reader */
void pbr_init(pb_reader* r, const void* data, size_t len)
{
    r->p = data; r->end = r->p + (data ? len : 0); r->err = 0;
}

static int rd_varint(pb_reader* r, uint64_t* out)
{
    uint64_t v = 0; int shift = 0;
    while (r->p < r->end && shift < 70) {
        uint8_t c = *r->p++;
        v |= (uint64_t)(c & 0x7f) << shift;
        if (!(c & 0x80)) { *out = v; return 1; }
        shift += 7;
    }
    r->err = 1;
    return 0;
}

int pbr_next(pb_reader* r, pb_field* f)
{
    if (r->err || r->p >= r->end) return 0;
    uint64_t key;
    if (!rd_varint(r, &key)) return 0;
    memset(f, 0, sizeof *f);
    f->field = (uint32_t)(key >> 3);
    f->wire = (int)(key & 7);
    switch (f->wire) {
    case PB_VARINT: if (!rd_varint(r, &f->v)) return 0; break;
    case PB_FIXED64:
        if (r->end - r->p < 8) { r->err = 1; return 0; }
        for (int i = 0; i < 8; i++) f->v |= (uint64_t)r->p[i] << (8 * i);
        r->p += 8; break;
    case PB_FIXED32:
        if (r->end - r->p < 4) { r->err = 1; return 0; }
        for (int i = 0; i < 4; i++) f->v |= (uint64_t)r->p[i] << (8 * i);
        r->p += 4; break;
    case PB_LEN: {
        uint64_t n;
        if (!rd_varint(r, &n)) return 0;
        if ((uint64_t)(r->end - r->p) < n) { r->err = 1; return 0; }
        f->data = r->p; f->len = (size_t)n; r->p += n; break;
    }
    default: r->err = 1; return 0;   /* groups are not used by these schemas */
    }
    if (f->field == 0) { r->err = 1; return 0; }
    return 1;
}

int32_t pbf_int32(const pb_field* f) { return (int32_t)(uint32_t)f->v; }
int64_t pbf_int64(const pb_field* f) { return (int64_t)f->v; }
uint32_t pbf_uint32(const pb_field* f) { return (uint32_t)f->v; }
int pbf_bool(const pb_field* f) { return f->v != 0; }
float pbf_float(const pb_field* f) { uint32_t u = (uint32_t)f->v; float x; memcpy(&x, &u, 4); return x; }
double pbf_double(const pb_field* f)
{
    if (f->wire == PB_FIXED32) return pbf_float(f);
    double x; memcpy(&x, &f->v, 8); return x;
}
char* pbf_strdup(const pb_field* f)
{
    if (f->wire != PB_LEN) return strdup("");
    char* s = malloc(f->len + 1);
    if (f->len) memcpy(s, f->data, f->len);
    s[f->len] = 0;
    return s;
}

void pbf_add_int32s(const pb_field* f, int32_t** arr, size_t* n)
{
    if (f->wire == PB_VARINT) {
        *arr = realloc(*arr, (*n + 1) * sizeof(int32_t));
        (*arr)[(*n)++] = pbf_int32(f);
        return;
    }
    if (f->wire != PB_LEN) return;
    pb_reader r; pbr_init(&r, f->data, f->len);
    size_t cap = *n + f->len;   /* upper bound: one byte per value at least */
    *arr = realloc(*arr, (cap ? cap : 1) * sizeof(int32_t));
    uint64_t v;
    while (r.p < r.end && rd_varint(&r, &v)) (*arr)[(*n)++] = (int32_t)(uint32_t)v;
}

void pbf_add_floats(const pb_field* f, float** arr, size_t* n)
{
    if (f->wire == PB_FIXED32) {
        *arr = realloc(*arr, (*n + 1) * sizeof(float));
        (*arr)[(*n)++] = pbf_float(f);
        return;
    }
    if (f->wire != PB_LEN) return;
    size_t k = f->len / 4;
    *arr = realloc(*arr, (*n + k + 1) * sizeof(float));
    for (size_t i = 0; i < k; i++) {
        uint32_t u = (uint32_t)f->data[4 * i] | (uint32_t)f->data[4 * i + 1] << 8 |
                     (uint32_t)f->data[4 * i + 2] << 16 | (uint32_t)f->data[4 * i + 3] << 24;
        memcpy(&(*arr)[(*n)++], &u, 4);
    }
}

int pb_find(const void* msg, size_t len, uint32_t field, pb_field* out)
{
    pb_reader r; pb_field f;
    pbr_init(&r, msg, len);
    while (pbr_next(&r, &f))
        if (f.field == field) { if (out) *out = f; return 1; }
    return 0;
}

char* pb_get_str(const void* msg, size_t len, uint32_t field)
{
    pb_field f;
    if (!pb_find(msg, len, field, &f) || f.wire != PB_LEN) return NULL;
    return pbf_strdup(&f);
}

int64_t pb_get_int(const void* msg, size_t len, uint32_t field, int64_t dflt)
{
    pb_field f;
    if (!pb_find(msg, len, field, &f) || f.wire != PB_VARINT) return dflt;
    return (int64_t)f.v;
}

/* ------------------------------------------------------------------ PrimitiveBase */
int prim_base_parse(const void* hdr, size_t len, prim_base* out)
{
    memset(out, 0, sizeof *out);
    if (!hdr) return 0;
    pb_reader r; pb_field f;
    pbr_init(&r, hdr, len);
    while (pbr_next(&r, &f)) {
        if (f.field == 1 && f.wire == PB_LEN) { free(out->id); out->id = pbf_strdup(&f); }
        else if (f.field == 2 && f.wire == PB_LEN) { free(out->name); out->name = pbf_strdup(&f); }
        else if (f.field == 3 && f.wire == PB_VARINT) out->type = pbf_int32(&f);
    }
    if (r.err) { prim_base_free(out); return 0; }
    return 1;
}

void prim_base_free(prim_base* b) { free(b->id); free(b->name); memset(b, 0, sizeof *b); }

void prim_base_write(buf_t* b, const char* id, const char* name, int32_t type, int32_t body_len)
{
    if (id && *id) pbw_str_f(b, 1, id);
    if (name && *name) pbw_str_f(b, 2, name);
    if (type) pbw_int_f(b, 3, type);
    if (body_len) pbw_int_f(b, 5, body_len);
}

void pbw_field_copy(buf_t* b, const pb_field* f)
{
    switch (f->wire) {
    case PB_VARINT: pbw_uint_f(b, f->field, f->v); break;
    case PB_FIXED32: pbw_fixed32_f(b, f->field, (uint32_t)f->v); break;
    case PB_FIXED64: pbw_fixed64_f(b, f->field, f->v); break;
    case PB_LEN: pbw_bytes_f(b, f->field, f->data, f->len); break;
    }
}
