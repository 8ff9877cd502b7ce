/* Stand-in for the native library Bradaza (libBradaza.so); not the product's code. */
/* avatar.c: avatars answered from the asset store and the key/value table:
 *   PRIM_AVATAR bodies in the store, plus KV "avatars.user" (key: avatar id, value:
 *   PrimitiveAvatarSchematic bytes; the net side may mirror a user's outfits there);
 *   recipes in KV "avatars.recipe.app" / "avatars.recipe.global" (key "<id_type>:<id>");
 *   the selected avatar id in KV "avatars.selected" (key "selected"); and the outfits the net side
 *   keeps (KV "net.outfits", key "<user>|<id>" or "app|<id>", value "<name>\n" + schematic bytes).
 *   Status 0 everywhere. */
#include "internal.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { PRIM_AVATAR = 7 };

void net_user_key(char out[64]) __attribute__((weak));   /* net_session.c: person id or "guest" */

/* schematic bytes of a net outfit value ("<name>\n" + bytes); NULL if none */
static uint8_t* outfit_body(uint8_t* v, size_t vl, size_t* out_len)
{
    uint8_t* nl = v ? memchr(v, '\n', vl) : NULL;
    if (!nl || (size_t)(nl - v) + 1 >= vl) return NULL;
    size_t off = (size_t)(nl - v) + 1;
    *out_len = vl - off;
    return bz_memdup(v + off, vl - off);
}

static void outfit_prefixes(char user[72], char app[8])
{
    char u[64] = "guest";
    if (net_user_key) net_user_key(u);
    snprintf(user, 72, "%s|", u);
    snprintf(app, 8, "app|");
}

static void fetch_available_work(void* p)
{
    uint32_t id = (uint32_t)(uintptr_t)p;
    size_t n = 0;
    char** all = store_list(PRIM_AVATAR, 0, &n);
    for (size_t i = 0; i < n; i++) {
        uint8_t* b = NULL; size_t bl = 0;
        if (store_get(all[i], NULL, NULL, &b, &bl, NULL) && b && bl) task_list_take(id, 0, b, bl);
        else free(b);
    }
    bz_strv_free(all, n);
    char** keys = kv_keys("avatars.user", &n);
    for (size_t i = 0; i < n; i++) {
        uint8_t* v = NULL; size_t vl = 0;
        if (kv_get("avatars.user", keys[i], &v, &vl) && vl) task_list_take(id, 0, v, vl);
        else free(v);
    }
    bz_strv_free(keys, n);
    char up[72], ap[8];
    outfit_prefixes(up, ap);
    keys = kv_keys("net.outfits", &n);
    for (size_t i = 0; i < n; i++) {
        if (strncmp(keys[i], up, strlen(up)) != 0 && strncmp(keys[i], ap, strlen(ap)) != 0) continue;
        uint8_t* v = NULL; size_t vl = 0, bl = 0;
        if (kv_get("net.outfits", keys[i], &v, &vl)) {
            uint8_t* b = outfit_body(v, vl, &bl);
            if (b) task_list_take(id, 0, b, bl);
        }
        free(v);
    }
    bz_strv_free(keys, n);
    task_set_status(id, 0);
}

BZ_EXPORT uint32_t bradaza_avatars_fetch_available(int32_t refresh)
{
    (void)refresh;
    uint32_t id = task_new();
    return task_run_async(id, fetch_available_work, (void*)(uintptr_t)id);
}

BZ_EXPORT int32_t bradaza_avatars_fetch_available_count(uint32_t task, int32_t* length)
{
    if (length) *length = (int32_t)task_list_count(task, 0);
    return task_exists(task) ? task_get_status(task, 0) : -1;
}

BZ_EXPORT int32_t bradaza_avatars_fetch_available_data(uint32_t task, void** primitives, int32_t* lengths)
{
    list_copy(task, 0, task_list_count(task, 0), primitives, lengths);
    return task_exists(task) ? 0 : -1;
}

/* slot 0 / slot 1 as (pointer, length) */
static int32_t slot_out(uint32_t task, int slot, void** data, int32_t* length)
{
    size_t n = 0;
    const uint8_t* d = task_slot(task, slot, &n);
    if (data) *data = (void*)d;
    if (length) *length = d ? (int32_t)n : 0;
    return task_exists(task) ? task_get_status(task, 0) : -1;
}

BZ_EXPORT uint32_t bradaza_avatars_recipe_fetch(const char* id, const char* id_type)
{
    uint32_t t = task_new();
    size_t kl = strlen(id ? id : "") + strlen(id_type ? id_type : "") + 2;
    char* key = malloc(kl);
    snprintf(key, kl, "%s:%s", id_type ? id_type : "", id ? id : "");
    uint8_t* v = NULL; size_t vl = 0;
    if (kv_get("avatars.recipe.app", key, &v, &vl) && vl) task_take_slot(t, 0, v, vl); else free(v);
    v = NULL;
    if (kv_get("avatars.recipe.global", key, &v, &vl) && vl) task_take_slot(t, 1, v, vl); else free(v);
    free(key);
    task_set_status(t, 0);
    return task_done(t);
}

BZ_EXPORT int32_t bradaza_avatars_recipe_fetch_app_data(uint32_t task, void** schematic, int32_t* length)
{
    return slot_out(task, 0, schematic, length);
}

BZ_EXPORT int32_t bradaza_avatars_recipe_fetch_global_data(uint32_t task, void** schematic, int32_t* length)
{
    return slot_out(task, 1, schematic, length);
}

BZ_EXPORT uint32_t bradaza_avatars_schematic_fetch(const char* guid)
{
    uint32_t t = task_new();
    uint8_t* b = NULL; size_t bl = 0;
    if (guid && store_get(guid, NULL, NULL, &b, &bl, NULL) && b && bl) task_take_slot(t, 0, b, bl);
    else {
        free(b); b = NULL;
        if (guid && kv_get("avatars.user", guid, &b, &bl) && bl) task_take_slot(t, 0, b, bl);
        else if (guid) {
            free(b); b = NULL;
            char up[72], ap[8], key[512];
            outfit_prefixes(up, ap);
            uint8_t* v = NULL; size_t vl = 0, ol = 0;
            snprintf(key, sizeof key, "%s%s", up, guid);
            int found = kv_get("net.outfits", key, &v, &vl);
            if (!found) { snprintf(key, sizeof key, "%s%s", ap, guid); found = kv_get("net.outfits", key, &v, &vl); }
            uint8_t* o = found ? outfit_body(v, vl, &ol) : NULL;
            if (o) task_take_slot(t, 0, o, ol);
            free(v);
        } else free(b);
    }
    task_set_status(t, 0);
    return task_done(t);
}

BZ_EXPORT int32_t bradaza_avatars_schematic_fetch_data(uint32_t task, void** schematic, int32_t* length)
{
    return slot_out(task, 0, schematic, length);
}

BZ_EXPORT uint32_t bradaza_avatars_set_selected_avatar(const char* avatar_id)
{
    uint32_t t = task_new();
    int ok = avatar_id && kv_put("avatars.selected", "selected", avatar_id, strlen(avatar_id));
    task_set_status(t, ok ? 0 : -1);
    return task_done(t);
}

BZ_EXPORT int32_t bradaza_avatars_set_selected_avatar_data(uint32_t task)
{
    return task_exists(task) ? task_get_status(task, 0) : -1;
}

BZ_EXPORT uint32_t bradaza_avatars_get_selected_avatar(int32_t refresh)
{
    (void)refresh;
    uint32_t t = task_new();
    uint8_t* v = NULL; size_t vl = 0;
    if (kv_get("avatars.selected", "selected", &v, &vl) && vl) task_take_slot(t, 0, v, vl); else free(v);
    task_set_status(t, 0);
    return task_done(t);
}

BZ_EXPORT int32_t bradaza_avatars_get_selected_avatar_data(uint32_t task, void** avatar_id, int32_t* length)
{
    return slot_out(task, 0, avatar_id, length);
}
