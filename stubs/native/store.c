/* Stand-in for the native library Bradaza (libBradaza.so); not the product's code. */
/* store.c: the SQLite-backed asset store and key/value table, preferences and DB entry points. */
#include "internal.h"
#include <errno.h>
#include <pthread.h>
#include <sqlite3.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

void bz_log_config(int enabled, int level, int echo, const char* path);  /* core.c */

/* ------------------------------------------------------------------ preferences (in memory) */
static pthread_mutex_t g_pref_mu = PTHREAD_MUTEX_INITIALIZER;
static int g_tex_compression = 0, g_tex_max = 0, g_log_level = 400;
static int g_logging = 0, g_packed = 0, g_retry = 3;
static char* g_temp_dir = NULL;  /* NULL = system temp dir */
static char* g_log_path = NULL;
static char* g_db_path = NULL;   /* NULL = <temp_dir>/Bradaza.db */

static char* sys_temp(void)
{
    const char* t = getenv("TMPDIR");
    return strdup(t && *t ? t : "/tmp");
}

char* prefs_temp_dir(void)
{
    pthread_mutex_lock(&g_pref_mu);
    char* r = g_temp_dir ? strdup(g_temp_dir) : sys_temp();
    pthread_mutex_unlock(&g_pref_mu);
    return r;
}

char* prefs_db_path(void)
{
    pthread_mutex_lock(&g_pref_mu);
    char* r;
    if (g_db_path) r = strdup(g_db_path);
    else {
        char* t = g_temp_dir ? strdup(g_temp_dir) : sys_temp();
        size_t n = strlen(t) + 16;
        r = malloc(n);
        snprintf(r, n, "%s/Bradaza.db", t);
        free(t);
    }
    pthread_mutex_unlock(&g_pref_mu);
    return r;
}

int prefs_texture_max_size(void) { return g_tex_max; }
int prefs_supports_packed_mesh(void) { return g_packed; }
int prefs_networking_retry_count(void) { return g_retry; }

static int mkdirs(const char* path)
{
    if (!path || !*path) return 0;
    char* p = strdup(path);
    for (char* s = p + 1; *s; s++)
        if (*s == '/') { *s = 0; mkdir(p, 0777); *s = '/'; }
    int ok = mkdir(p, 0777) == 0 || errno == EEXIST;
    free(p);
    return ok;
}

static void set_str(char** dst, const char* s)
{
    pthread_mutex_lock(&g_pref_mu);
    free(*dst);
    *dst = s ? strdup(s) : NULL;
    pthread_mutex_unlock(&g_pref_mu);
}

/* string getters hand out a buffer that lives until the next call of the same getter */
static int get_str(char* (*fn)(void), char** keep, void** out, int32_t* len)
{
    char* s = fn();
    pthread_mutex_lock(&g_pref_mu);
    free(*keep);
    *keep = s;
    pthread_mutex_unlock(&g_pref_mu);
    if (out) *out = s;
    if (len) *len = s ? (int32_t)strlen(s) : 0;
    return s != NULL;
}

BZ_EXPORT int32_t bradaza_preferences_set_texture_compression(int32_t v) { g_tex_compression = v; return 1; }
BZ_EXPORT int32_t bradaza_preferences_set_texture_max_size(int32_t size) { g_tex_max = size < 0 ? 0 : size; return 1; }
BZ_EXPORT int32_t bradaza_preferences_get_texture_max_size(void) { return g_tex_max; }

BZ_EXPORT int32_t bradaza_preferences_set_temp_dir(const char* dir)
{
    if (!dir || !*dir || !mkdirs(dir)) return 0;
    set_str(&g_temp_dir, dir);
    return 1;
}
static char* g_temp_keep = NULL;
BZ_EXPORT int32_t bradaza_preferences_get_temp_dir(void** path, int32_t* length)
{
    return get_str(prefs_temp_dir, &g_temp_keep, path, length);
}

BZ_EXPORT int32_t bradaza_preferences_get_log_level(void) { return g_log_level; }
BZ_EXPORT int32_t bradaza_preferences_set_log_level(int32_t level)
{
    if (level < 0) return 0;
    g_log_level = level;
    bz_log_config(-1, level, -1, NULL);
    return 1;
}

BZ_EXPORT int32_t bradaza_preferences_set_log_path(const char* path)
{
    if (!path || !*path) return 0;
    set_str(&g_log_path, path);
    bz_log_config(-1, -1, -1, path);
    return 1;
}
static char* log_path_copy(void)
{
    pthread_mutex_lock(&g_pref_mu);
    char* r = g_log_path ? strdup(g_log_path) : NULL;
    pthread_mutex_unlock(&g_pref_mu);
    return r;
}
static char* g_log_keep = NULL;
BZ_EXPORT int32_t bradaza_preferences_get_log_path(void** path, int32_t* length)
{
    return get_str(log_path_copy, &g_log_keep, path, length);
}

BZ_EXPORT int32_t bradaza_preferences_set_logging(int32_t enable)
{
    g_logging = enable != 0;
    bz_log_config(g_logging, -1, -1, NULL);
    return 1;
}
BZ_EXPORT int32_t bradaza_preferences_get_logging(void) { return g_logging; }
BZ_EXPORT int32_t bradaza_preferences_set_supports_packed_mesh(int32_t enable) { g_packed = enable != 0; return 1; }
BZ_EXPORT int32_t bradaza_preferences_get_supports_packed_mesh(void) { return g_packed; }
BZ_EXPORT int32_t bradaza_preferences_get_networking_retry_count(void) { return g_retry; }
BZ_EXPORT int32_t bradaza_preferences_set_networking_retry_count(int32_t count) { if (count < 0) return 0; g_retry = count; return 1; }

/* ------------------------------------------------------------------ SQLite */
static pthread_mutex_t g_db_mu = PTHREAD_MUTEX_INITIALIZER;
static sqlite3* g_db = NULL;
static char* g_db_open_path = NULL;

static const char* SCHEMA =
    "PRAGMA journal_mode=WAL;"
    "CREATE TABLE IF NOT EXISTS assets(guid TEXT PRIMARY KEY, type INTEGER NOT NULL DEFAULT 0,"
    " name TEXT, header BLOB, body BLOB, installed INTEGER NOT NULL DEFAULT 0);"
    "CREATE TABLE IF NOT EXISTS kv(ns TEXT NOT NULL, key TEXT NOT NULL, value BLOB,"
    " PRIMARY KEY(ns, key));";

static void close_locked(void)
{
    if (g_db) sqlite3_close_v2(g_db);
    g_db = NULL;
    free(g_db_open_path);
    g_db_open_path = NULL;
}

/* opens path (creating the parent folder); 1 ok */
static int open_locked(const char* path)
{
    close_locked();
    char* dir = strdup(path);
    char* slash = strrchr(dir, '/');
    if (slash && slash != dir) { *slash = 0; mkdirs(dir); }
    free(dir);
    sqlite3* db = NULL;
    if (sqlite3_open_v2(path, &db, SQLITE_OPEN_READWRITE | SQLITE_OPEN_CREATE | SQLITE_OPEN_FULLMUTEX, NULL) != SQLITE_OK) {
        bz_log(200, "cannot open DB %s: %s", path, db ? sqlite3_errmsg(db) : "?");
        if (db) sqlite3_close_v2(db);
        return 0;
    }
    sqlite3_busy_timeout(db, 5000);
    char* err = NULL;
    if (sqlite3_exec(db, SCHEMA, NULL, NULL, &err) != SQLITE_OK) {
        bz_log(200, "DB schema failed on %s: %s", path, err ? err : "?");
        sqlite3_free(err);
        sqlite3_close_v2(db);
        return 0;
    }
    g_db = db;
    g_db_open_path = strdup(path);
    return 1;
}

/* locks g_db_mu and returns the open DB (NULL on failure, still locked) */
static sqlite3* db_lock(void)
{
    pthread_mutex_lock(&g_db_mu);
    char* want = prefs_db_path();
    if (!g_db || !g_db_open_path || strcmp(want, g_db_open_path) != 0) open_locked(want);
    free(want);
    return g_db;
}
static void db_unlock(void) { pthread_mutex_unlock(&g_db_mu); }

void store_close(void)
{
    pthread_mutex_lock(&g_db_mu);
    close_locked();
    pthread_mutex_unlock(&g_db_mu);
}

BZ_EXPORT int32_t bradaza_db_set_default_path(const char* path)
{
    if (!path || !*path) return -1;
    set_str(&g_db_path, path);
    pthread_mutex_lock(&g_db_mu);
    int ok = open_locked(path);
    pthread_mutex_unlock(&g_db_mu);
    return ok ? 0 : -1;
}

static char* g_db_keep = NULL;
BZ_EXPORT int32_t bradaza_db_get_default_path(void** path, int32_t* length)
{
    return get_str(prefs_db_path, &g_db_keep, path, length);
}

int store_clear(void)
{
    sqlite3* db = db_lock();
    int ok = db && sqlite3_exec(db, "DELETE FROM assets; DELETE FROM kv;", NULL, NULL, NULL) == SQLITE_OK;
    db_unlock();
    return ok;
}

BZ_EXPORT int32_t bradaza_db_clear_all_records(void) { return store_clear() ? 0 : -1; }

/* ------------------------------------------------------------------ assets */
static void bind_blob(sqlite3_stmt* st, int i, const void* p, size_t n)
{
    if (p) sqlite3_bind_blob(st, i, n ? p : "", (int)n, SQLITE_TRANSIENT);
    else sqlite3_bind_null(st, i);
}

static uint8_t* col_blob(sqlite3_stmt* st, int i, size_t* n)
{
    if (sqlite3_column_type(st, i) == SQLITE_NULL) { if (n) *n = 0; return NULL; }
    const void* p = sqlite3_column_blob(st, i);
    size_t k = (size_t)sqlite3_column_bytes(st, i);
    if (n) *n = k;
    return bz_memdup(p, k);
}

int store_put(const char* guid, const void* hdr, size_t hlen, const void* body, size_t blen, int installed)
{
    if (!guid || !*guid) return 0;
    prim_base pb;
    int type = 0; char* name = NULL;
    if (hdr && prim_base_parse(hdr, hlen, &pb)) { type = pb.type; name = pb.name; pb.name = NULL; prim_base_free(&pb); }
    sqlite3* db = db_lock();
    int ok = 0;
    if (db) {
        const char* sql = body
            ? "INSERT INTO assets(guid,type,name,header,body,installed) VALUES(?1,?2,?3,?4,?5,?6) "
              "ON CONFLICT(guid) DO UPDATE SET type=CASE WHEN ?4 IS NULL THEN type ELSE ?2 END,name=CASE WHEN ?4 IS NULL THEN name ELSE ?3 END,header=COALESCE(?4,header),body=?5,installed=?6"
            : "INSERT INTO assets(guid,type,name,header,body,installed) VALUES(?1,?2,?3,?4,NULL,?6) "
              "ON CONFLICT(guid) DO UPDATE SET type=CASE WHEN ?4 IS NULL THEN type ELSE ?2 END,name=CASE WHEN ?4 IS NULL THEN name ELSE ?3 END,header=COALESCE(?4,header),installed=?6";
        sqlite3_stmt* st = NULL;
        if (sqlite3_prepare_v2(db, sql, -1, &st, NULL) == SQLITE_OK) {
            sqlite3_bind_text(st, 1, guid, -1, SQLITE_TRANSIENT);
            sqlite3_bind_int(st, 2, type);
            if (name) sqlite3_bind_text(st, 3, name, -1, SQLITE_TRANSIENT); else sqlite3_bind_null(st, 3);
            bind_blob(st, 4, hdr, hlen);
            if (body) bind_blob(st, 5, body, blen);
            sqlite3_bind_int(st, 6, installed ? 1 : 0);
            ok = sqlite3_step(st) == SQLITE_DONE;
        }
        if (!ok) bz_log(200, "store_put %s: %s", guid, sqlite3_errmsg(db));
        sqlite3_finalize(st);
    }
    db_unlock();
    free(name);
    return ok;
}

int store_get(const char* guid, uint8_t** hdr, size_t* hlen, uint8_t** body, size_t* blen, int* installed)
{
    if (hdr) *hdr = NULL;
    if (hlen) *hlen = 0;
    if (body) *body = NULL;
    if (blen) *blen = 0;
    if (installed) *installed = 0;
    if (!guid) return 0;
    sqlite3* db = db_lock();
    int found = 0;
    sqlite3_stmt* st = NULL;
    if (db && sqlite3_prepare_v2(db, "SELECT header, body, installed FROM assets WHERE guid=?1", -1, &st, NULL) == SQLITE_OK) {
        sqlite3_bind_text(st, 1, guid, -1, SQLITE_TRANSIENT);
        if (sqlite3_step(st) == SQLITE_ROW) {
            found = 1;
            if (hdr) *hdr = col_blob(st, 0, hlen);
            if (body) *body = col_blob(st, 1, blen);
            if (installed) *installed = sqlite3_column_int(st, 2);
        }
    }
    sqlite3_finalize(st);
    db_unlock();
    return found;
}

int store_has(const char* guid) { return store_get(guid, NULL, NULL, NULL, NULL, NULL); }

static int exec_guid(const char* sql, const char* guid, int iv)
{
    if (!guid) return 0;
    sqlite3* db = db_lock();
    int n = 0;
    sqlite3_stmt* st = NULL;
    if (db && sqlite3_prepare_v2(db, sql, -1, &st, NULL) == SQLITE_OK) {
        sqlite3_bind_text(st, 1, guid, -1, SQLITE_TRANSIENT);
        sqlite3_bind_int(st, 2, iv);
        if (sqlite3_step(st) == SQLITE_DONE) n = sqlite3_changes(db);
    }
    sqlite3_finalize(st);
    db_unlock();
    return n > 0;
}

int store_set_installed(const char* guid, int installed)
{
    return exec_guid("UPDATE assets SET installed=?2 WHERE guid=?1", guid, installed ? 1 : 0);
}

int store_remove(const char* guid, int include_meta)
{
    if (include_meta) return exec_guid("DELETE FROM assets WHERE guid=?1 AND ?2=?2", guid, 0);
    return exec_guid("UPDATE assets SET body=NULL, installed=?2 WHERE guid=?1", guid, 0);
}

static char** collect(sqlite3_stmt* st, size_t* n)
{
    size_t cap = 16, k = 0;
    char** v = malloc(cap * sizeof(char*));
    while (sqlite3_step(st) == SQLITE_ROW) {
        if (k == cap) { cap *= 2; v = realloc(v, cap * sizeof(char*)); }
        const unsigned char* s = sqlite3_column_text(st, 0);
        v[k++] = strdup(s ? (const char*)s : "");
    }
    *n = k;
    return v;
}

char** store_list(int type, int installed_only, size_t* n)
{
    *n = 0;
    sqlite3* db = db_lock();
    char** v = NULL;
    sqlite3_stmt* st = NULL;
    if (db && sqlite3_prepare_v2(db,
            "SELECT guid FROM assets WHERE (?1 < 0 OR type=?1) AND (?2 = 0 OR installed<>0) ORDER BY rowid",
            -1, &st, NULL) == SQLITE_OK) {
        sqlite3_bind_int(st, 1, type);
        sqlite3_bind_int(st, 2, installed_only ? 1 : 0);
        v = collect(st, n);
    }
    sqlite3_finalize(st);
    db_unlock();
    return v ? v : calloc(1, sizeof(char*));
}

/* ------------------------------------------------------------------ key/value */
int kv_put(const char* ns, const char* key, const void* v, size_t len)
{
    if (!ns || !key) return 0;
    sqlite3* db = db_lock();
    int ok = 0;
    sqlite3_stmt* st = NULL;
    if (db && sqlite3_prepare_v2(db, "INSERT OR REPLACE INTO kv(ns,key,value) VALUES(?1,?2,?3)", -1, &st, NULL) == SQLITE_OK) {
        sqlite3_bind_text(st, 1, ns, -1, SQLITE_TRANSIENT);
        sqlite3_bind_text(st, 2, key, -1, SQLITE_TRANSIENT);
        bind_blob(st, 3, v ? v : "", v ? len : 0);
        ok = sqlite3_step(st) == SQLITE_DONE;
    }
    sqlite3_finalize(st);
    db_unlock();
    return ok;
}

int kv_get(const char* ns, const char* key, uint8_t** v, size_t* len)
{
    if (v) *v = NULL;
    if (len) *len = 0;
    if (!ns || !key) return 0;
    sqlite3* db = db_lock();
    int found = 0;
    sqlite3_stmt* st = NULL;
    if (db && sqlite3_prepare_v2(db, "SELECT value FROM kv WHERE ns=?1 AND key=?2", -1, &st, NULL) == SQLITE_OK) {
        sqlite3_bind_text(st, 1, ns, -1, SQLITE_TRANSIENT);
        sqlite3_bind_text(st, 2, key, -1, SQLITE_TRANSIENT);
        if (sqlite3_step(st) == SQLITE_ROW) {
            found = 1;
            size_t n = 0;
            uint8_t* b = col_blob(st, 0, &n);
            if (!b) b = bz_memdup("", 0);
            if (v) *v = b; else free(b);
            if (len) *len = n;
        }
    }
    sqlite3_finalize(st);
    db_unlock();
    return found;
}

int kv_del(const char* ns, const char* key)
{
    if (!ns || !key) return 0;
    sqlite3* db = db_lock();
    int n = 0;
    sqlite3_stmt* st = NULL;
    if (db && sqlite3_prepare_v2(db, "DELETE FROM kv WHERE ns=?1 AND key=?2", -1, &st, NULL) == SQLITE_OK) {
        sqlite3_bind_text(st, 1, ns, -1, SQLITE_TRANSIENT);
        sqlite3_bind_text(st, 2, key, -1, SQLITE_TRANSIENT);
        if (sqlite3_step(st) == SQLITE_DONE) n = sqlite3_changes(db);
    }
    sqlite3_finalize(st);
    db_unlock();
    return n > 0;
}

char** kv_keys(const char* ns, size_t* n)
{
    *n = 0;
    sqlite3* db = db_lock();
    char** v = NULL;
    sqlite3_stmt* st = NULL;
    if (ns && db && sqlite3_prepare_v2(db, "SELECT key FROM kv WHERE ns=?1 ORDER BY key", -1, &st, NULL) == SQLITE_OK) {
        sqlite3_bind_text(st, 1, ns, -1, SQLITE_TRANSIENT);
        v = collect(st, n);
    }
    sqlite3_finalize(st);
    db_unlock();
    return v ? v : calloc(1, sizeof(char*));
}
