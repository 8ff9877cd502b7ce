/* Stand-in for the native library Bradaza (libBradaza.so); not the product's code. */
/* image.c: bradaza_image_process: ImageProcessRequest sources (store texture guids, file
 * paths, raw data) decoded (PNG via libpng, JPEG via libjpeg) to RGBA8, flipped, scaled down to the
 * size limits, with a mip chain when asked, returned as ImageProcessResult{PrimitiveTexture...}. */
#include "internal.h"
#include <png.h>
#include <setjmp.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <jpeglib.h>

enum { UNITY_RGB24 = 3, UNITY_RGBA32 = 4 };

typedef struct { int w, h; uint8_t* px; } rgba_t;   /* 4 bytes per pixel, row 0 = top */

static int is_png(const uint8_t* d, size_t n) { return n >= 8 && memcmp(d, "\x89PNG\r\n\x1a\n", 8) == 0; }
static int is_jpeg(const uint8_t* d, size_t n) { return n >= 3 && d[0] == 0xFF && d[1] == 0xD8 && d[2] == 0xFF; }

static int decode_png(const uint8_t* d, size_t n, rgba_t* out)
{
    png_image img;
    memset(&img, 0, sizeof img);
    img.version = PNG_IMAGE_VERSION;
    if (!png_image_begin_read_from_memory(&img, d, n)) return 0;
    img.format = PNG_FORMAT_RGBA;
    out->w = (int)img.width; out->h = (int)img.height;
    out->px = malloc(PNG_IMAGE_SIZE(img));
    if (!png_image_finish_read(&img, NULL, out->px, 0, NULL)) { free(out->px); out->px = NULL; png_image_free(&img); return 0; }
    return 1;
}

struct jerr { struct jpeg_error_mgr pub; jmp_buf jb; };
static void jerr_exit(j_common_ptr c) { longjmp(((struct jerr*)c->err)->jb, 1); }

static int decode_jpeg(const uint8_t* d, size_t n, rgba_t* out)
{
    struct jpeg_decompress_struct c;
    struct jerr e;
    uint8_t* row = NULL;
    out->px = NULL;
    c.err = jpeg_std_error(&e.pub);
    e.pub.error_exit = jerr_exit;
    if (setjmp(e.jb)) { jpeg_destroy_decompress(&c); free(row); free(out->px); out->px = NULL; return 0; }
    jpeg_create_decompress(&c);
    jpeg_mem_src(&c, (unsigned char*)d, (unsigned long)n);
    jpeg_read_header(&c, TRUE);
    c.out_color_space = JCS_RGB;
    jpeg_start_decompress(&c);
    out->w = (int)c.output_width; out->h = (int)c.output_height;
    out->px = malloc((size_t)out->w * out->h * 4);
    row = malloc((size_t)out->w * 3);
    while (c.output_scanline < c.output_height) {
        int y = (int)c.output_scanline;
        JSAMPROW rp = row;
        jpeg_read_scanlines(&c, &rp, 1);
        for (int x = 0; x < out->w; x++) {
            uint8_t* p = out->px + ((size_t)y * out->w + x) * 4;
            p[0] = row[3 * x]; p[1] = row[3 * x + 1]; p[2] = row[3 * x + 2]; p[3] = 255;
        }
    }
    jpeg_finish_decompress(&c);
    jpeg_destroy_decompress(&c);
    free(row);
    return 1;
}

static int decode(const uint8_t* d, size_t n, rgba_t* out)
{
    if (is_png(d, n)) return decode_png(d, n, out);
    if (is_jpeg(d, n)) return decode_jpeg(d, n, out);
    return 0;
}

/* half size, box filter (odd edges clamp) */
static rgba_t half(const rgba_t* s)
{
    rgba_t d;
    d.w = s->w > 1 ? s->w / 2 : 1;
    d.h = s->h > 1 ? s->h / 2 : 1;
    d.px = malloc((size_t)d.w * d.h * 4);
    for (int y = 0; y < d.h; y++)
        for (int x = 0; x < d.w; x++) {
            int x0 = s->w > 1 ? 2 * x : 0, x1 = s->w > 1 ? 2 * x + 1 : 0;
            int y0 = s->h > 1 ? 2 * y : 0, y1 = s->h > 1 ? 2 * y + 1 : 0;
            for (int c = 0; c < 4; c++) {
                int sum = s->px[((size_t)y0 * s->w + x0) * 4 + c] + s->px[((size_t)y0 * s->w + x1) * 4 + c]
                        + s->px[((size_t)y1 * s->w + x0) * 4 + c] + s->px[((size_t)y1 * s->w + x1) * 4 + c];
                d.px[((size_t)y * d.w + x) * 4 + c] = (uint8_t)((sum + 2) / 4);
            }
        }
    return d;
}

typedef struct {
    int mipmap, flip_y, rgb24, raw_out;
    uint32_t max_w, max_h;
} img_opts;

/* processes one decoded image (takes img) into a PrimitiveTexture or a raw data entry */
static void emit(buf_t* out, rgba_t img, const img_opts* o, const char* id, const char* name)
{
    uint32_t lim = (uint32_t)prefs_texture_max_size();
    while ((o->max_w && (uint32_t)img.w > o->max_w) || (o->max_h && (uint32_t)img.h > o->max_h) ||
           (lim && ((uint32_t)img.w > lim || (uint32_t)img.h > lim))) {
        if (img.w <= 1 && img.h <= 1) break;
        rgba_t h = half(&img); free(img.px); img = h;
    }
    if (o->flip_y) {   /* Unity keeps the bottom row first */
        size_t rs = (size_t)img.w * 4;
        uint8_t* tmp = malloc(rs);
        for (int y = 0; y < img.h / 2; y++) {
            memcpy(tmp, img.px + y * rs, rs);
            memcpy(img.px + y * rs, img.px + (size_t)(img.h - 1 - y) * rs, rs);
            memcpy(img.px + (size_t)(img.h - 1 - y) * rs, tmp, rs);
        }
        free(tmp);
    }
    buf_t raw; buf_init(&raw);
    int bpp = o->rgb24 ? 3 : 4;
    rgba_t lvl = img; lvl.px = img.px;
    for (;;) {
        size_t np = (size_t)lvl.w * lvl.h;
        if (bpp == 4) buf_append(&raw, lvl.px, np * 4);
        else for (size_t i = 0; i < np; i++) buf_append(&raw, lvl.px + 4 * i, 3);
        if (!o->mipmap || (lvl.w == 1 && lvl.h == 1)) break;
        rgba_t nx = half(&lvl);
        if (lvl.px != img.px) free(lvl.px);
        lvl = nx;
    }
    if (lvl.px != img.px) free(lvl.px);
    if (o->raw_out) pbw_bytes_f(out, 2, raw.data, raw.len);
    else {
        size_t m = pbw_begin(out, 1);
        if (id && *id) pbw_str_f(out, 1, id);
        if (name && *name) pbw_str_f(out, 2, name);
        pbw_bytes_f(out, 5, raw.data, raw.len);
        pbw_int_f(out, 6, img.w);
        pbw_int_f(out, 7, img.h);
        pbw_int_f(out, 8, o->rgb24 ? UNITY_RGB24 : UNITY_RGBA32);
        if (o->mipmap) pbw_bool_f(out, 9, 1);
        pbw_end(out, m);
    }
    buf_free(&raw);
    free(img.px);
}

typedef struct { uint32_t id; uint8_t* req; size_t len; } img_req;

static int read_file(const char* path, uint8_t** d, size_t* n)
{
    FILE* f = fopen(path, "rb");
    if (!f) return 0;
    fseek(f, 0, SEEK_END);
    long sz = ftell(f);
    fseek(f, 0, SEEK_SET);
    *d = malloc(sz > 0 ? (size_t)sz : 1);
    *n = sz > 0 && fread(*d, 1, (size_t)sz, f) == (size_t)sz ? (size_t)sz : 0;
    fclose(f);
    return *n > 0;
}

static void image_work(void* p)
{
    img_req* q = p;
    img_opts o; memset(&o, 0, sizeof o);
    int format = 0, output = 0;
    pb_reader r; pb_field f;
    pbr_init(&r, q->req, q->len);
    while (pbr_next(&r, &f)) {
        switch (f.field) {
        case 10: o.mipmap = pbf_bool(&f); break;
        case 11: o.max_w = pbf_uint32(&f); break;
        case 12: o.max_h = pbf_uint32(&f); break;
        case 13: o.flip_y = pbf_bool(&f); break;
        case 21: format = pbf_int32(&f); break;
        case 30: output = pbf_int32(&f); break;
        }
    }
    if (r.err) { task_set_status(q->id, -14); free(q->req); free(q); return; }
    o.rgb24 = format == 2;       /* ImageFormatRGB24; compressed formats come back as RGBA32 */
    o.raw_out = output == 1;     /* ImageProcessOutputTypeRaw */
    buf_t out; buf_init(&out);
    int sources = 0, made = 0;
    pbr_init(&r, q->req, q->len);
    while (pbr_next(&r, &f)) {
        if (f.wire != PB_LEN || f.field < 1 || f.field > 3) continue;
        sources++;
        rgba_t img;
        if (f.field == 1) {   /* texture guid from the store */
            char* guid = pbf_strdup(&f);
            uint8_t* body = NULL; size_t bl = 0;
            if (store_get(guid, NULL, NULL, &body, &bl, NULL) && body) {
                pb_field rd;
                char* name = pb_get_str(body, bl, 2);
                if (pb_find(body, bl, 5, &rd) && rd.wire == PB_LEN && decode(rd.data, rd.len, &img)) {
                    emit(&out, img, &o, guid, name); made++;
                } else if (!o.raw_out) {   /* already raw texture data: passed through as stored */
                    pbw_bytes_f(&out, 1, body, bl); made++;
                } else if (pb_find(body, bl, 5, &rd) && rd.wire == PB_LEN) {
                    pbw_bytes_f(&out, 2, rd.data, rd.len); made++;
                }
                free(name);
            } else bz_log(300, "image_process: texture %s not in the store", guid);
            free(body); free(guid);
        } else if (f.field == 2) {   /* file path */
            char* path = pbf_strdup(&f);
            uint8_t* d = NULL; size_t n = 0;
            if (read_file(path, &d, &n) && decode(d, n, &img)) { emit(&out, img, &o, NULL, NULL); made++; }
            else bz_log(300, "image_process: cannot decode %s", path);
            free(d); free(path);
        } else {   /* raw PNG/JPEG bytes */
            if (decode(f.data, f.len, &img)) { emit(&out, img, &o, NULL, NULL); made++; }
            else bz_log(300, "image_process: data source %d is not PNG/JPEG", sources);
        }
    }
    size_t len = 0;
    uint8_t* d = buf_detach(&out, &len);
    task_take_slot(q->id, 0, d, len);
    task_set_status(q->id, (sources > 0 && made == 0) ? -1 : 0);
    free(q->req); free(q);
}

BZ_EXPORT uint32_t bradaza_image_process(const uint8_t* request, uint32_t request_length)
{
    uint32_t id = task_new();
    img_req* q = calloc(1, sizeof *q);
    q->id = id; q->req = bz_memdup(request, request ? request_length : 0); q->len = request ? request_length : 0;
    return task_run_async(id, image_work, q);
}

BZ_EXPORT int32_t bradaza_image_process_data(uint32_t task, void** data, uint32_t* data_length)
{
    size_t n = 0;
    const uint8_t* d = task_slot(task, 0, &n);
    if (data) *data = (void*)(d ? d : (const uint8_t*)"");
    if (data_length) *data_length = (uint32_t)n;
    return task_exists(task) ? task_get_status(task, -1) : -1;
}
