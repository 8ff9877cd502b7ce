/* Stand-in for the native library Bradaza's remote server (libBradaza.so); not the product's code. */
/* net_session.c: accounts, sign-in, session, cookie, app / environment / company settings, and the
 * session-type net_request handlers (SetApp, LogOut, WhoAmI, RestoreSession, Track).
 * Accounts and sessions are kept in the kv store (namespaces net.accounts, net.sessions, net.meta). */
#include "net_internal.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdarg.h>
#include <ctype.h>
#include <time.h>
#include <fcntl.h>
#include <unistd.h>

#define NS_ACCOUNTS "net.accounts"
#define NS_SESSIONS "net.sessions"
#define NS_META     "net.meta"
#define COOKIE_NAME "s"

static pthread_mutex_t g_lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
void net_lock(void)   { pthread_mutex_lock(&g_lock); }
void net_unlock(void) { pthread_mutex_unlock(&g_lock); }

/* in-memory session and settings (the product keeps these in the process too) */
static char     g_token[64];        /* session token, "" = signed out */
static char     g_person[64];       /* person id of the session */
static uint64_t g_app_id;
static char     g_app_id_str[32];
static char*    g_base_url;
static char*    g_env_name;
static char*    g_company;
static char*    g_cookie_name;
static char*    g_cookie_value;

/* ------------------------------------------------------------------ helpers */
char* net_fmt(const char* fmt, ...)
{
    va_list ap; va_start(ap, fmt);
    char* s = NULL;
    if (vasprintf(&s, fmt, ap) < 0) s = NULL;
    va_end(ap);
    return s;
}

void net_lower(char* s) { for (; s && *s; s++) *s = (char)tolower((unsigned char)*s); }

uint64_t net_hash64(const void* p, size_t n, uint64_t seed)
{
    const uint8_t* b = p;
    uint64_t h = 1469598103934665603ULL ^ seed;
    for (size_t i = 0; i < n; i++) { h ^= b[i]; h *= 1099511628211ULL; }
    return h;
}

int64_t net_now(void) { return (int64_t)time(NULL); }

void net_new_guid(char out[37])
{
    uint8_t r[16];
    int fd = open("/dev/urandom", O_RDONLY);
    ssize_t got = fd >= 0 ? read(fd, r, sizeof r) : -1;
    if (fd >= 0) close(fd);
    if (got != (ssize_t)sizeof r) {
        struct timespec ts; clock_gettime(CLOCK_REALTIME, &ts);
        uint64_t a = net_hash64(&ts, sizeof ts, (uint64_t)getpid()), b2 = net_hash64(&a, 8, 7);
        memcpy(r, &a, 8); memcpy(r + 8, &b2, 8);
    }
    r[6] = (uint8_t)((r[6] & 0x0f) | 0x40); r[8] = (uint8_t)((r[8] & 0x3f) | 0x80);
    snprintf(out, 37, "%02x%02x%02x%02x-%02x%02x-%02x%02x-%02x%02x-%02x%02x%02x%02x%02x%02x",
             r[0], r[1], r[2], r[3], r[4], r[5], r[6], r[7], r[8], r[9], r[10], r[11], r[12], r[13], r[14], r[15]);
}

int net_err(buf_t* out, const char* fmt, ...)
{
    va_list ap; va_start(ap, fmt);
    char* s = NULL;
    if (vasprintf(&s, fmt, ap) < 0) s = NULL;
    va_end(ap);
    out->len = 0;
    if (s) { buf_append(out, s, strlen(s)); free(s); }
    return 1;
}

void net_add_u64s(const pb_field* f, uint64_t** arr, size_t* n)
{
    if (f->wire == PB_VARINT) {
        *arr = realloc(*arr, (*n + 1) * sizeof **arr); (*arr)[(*n)++] = f->v; return;
    }
    if (f->wire != PB_LEN) return;
    const uint8_t* p = f->data; const uint8_t* e = p + f->len;
    while (p < e) {
        uint64_t v = 0; int s = 0;
        while (p < e) { uint8_t c = *p++; v |= (uint64_t)(c & 0x7f) << s; s += 7; if (!(c & 0x80)) break; }
        *arr = realloc(*arr, (*n + 1) * sizeof **arr); (*arr)[(*n)++] = v;
    }
}

void net_w_u64(buf_t* b, uint32_t field, uint64_t v) { if (v) pbw_uint_f(b, field, v); }
void net_w_bool(buf_t* b, uint32_t field, int v) { if (v) pbw_bool_f(b, field, 1); }
void net_w_str(buf_t* b, uint32_t field, const char* s) { if (s && *s) pbw_str_f(b, field, s); }
void net_w_u64s(buf_t* b, uint32_t field, const uint64_t* v, size_t n)
{
    if (!n) return;
    buf_t t; buf_init(&t);
    for (size_t i = 0; i < n; i++) pbw_varint(&t, v[i]);
    pbw_bytes_f(b, field, t.data, t.len);
    buf_free(&t);
}

/* ------------------------------------------------------------------ accounts
 * net.accounts[lower(remote id or e-mail)] = "person_id\nremote_type\nhandle\npwhash\nemail\ncustomer_id\n" */
typedef struct { char person[64]; char type[64]; char handle[256]; char pw[32]; char email[256]; uint64_t customer; } account;

static void acc_line(char** p, char* out, size_t cap)
{
    char* e = strchr(*p, '\n');
    size_t n = e ? (size_t)(e - *p) : strlen(*p);
    if (n >= cap) n = cap - 1;
    memcpy(out, *p, n); out[n] = 0;
    *p = e ? e + 1 : *p + strlen(*p);
}

static int acc_get(const char* key, account* a)
{
    char* k = bz_strdup(key ? key : ""); net_lower(k);
    uint8_t* v = NULL; size_t n = 0;
    int ok = kv_get(NS_ACCOUNTS, k, &v, &n);
    free(k);
    if (!ok) return 0;
    char* p = (char*)v; char cust[32];
    memset(a, 0, sizeof *a);
    acc_line(&p, a->person, sizeof a->person); acc_line(&p, a->type, sizeof a->type);
    acc_line(&p, a->handle, sizeof a->handle); acc_line(&p, a->pw, sizeof a->pw);
    acc_line(&p, a->email, sizeof a->email);  acc_line(&p, cust, sizeof cust);
    a->customer = strtoull(cust, NULL, 10);
    free(v);
    return 1;
}

static void acc_put(const char* key, const account* a)
{
    char* k = bz_strdup(key); net_lower(k);
    char* v = net_fmt("%s\n%s\n%s\n%s\n%s\n%llu\n", a->person, a->type, a->handle, a->pw, a->email,
                      (unsigned long long)a->customer);
    kv_put(NS_ACCOUNTS, k, v, strlen(v));
    free(k); free(v);
}

static int acc_by_person(const char* person, account* out)
{
    size_t n = 0; int found = 0;
    char** keys = kv_keys(NS_ACCOUNTS, &n);
    for (size_t i = 0; i < n && !found; i++)
        if (acc_get(keys[i], out) && strcmp(out->person, person) == 0) found = 1;
    bz_strv_free(keys, n);
    return found;
}

static void pw_hash(const char* person, const char* pw, char out[32])
{
    char* s = net_fmt("%s:%s", person, pw ? pw : "");
    uint64_t h = net_hash64(s, strlen(s), 0x5eed);
    for (int i = 0; i < 1000; i++) h = net_hash64(&h, sizeof h, i);
    snprintf(out, 32, "%016llx", (unsigned long long)h);
    free(s);
}

static uint64_t next_customer(void)
{
    uint8_t* v = NULL; size_t n = 0; uint64_t c = 1000;
    if (kv_get(NS_META, "next_customer", &v, &n)) { c = strtoull((char*)v, NULL, 10); free(v); }
    char buf[32]; snprintf(buf, sizeof buf, "%llu", (unsigned long long)(c + 1));
    kv_put(NS_META, "next_customer", buf, strlen(buf));
    return c;
}

/* 0 ok, -1 invalid id or password, -2 id in use */
static int do_register(const char* type, const char* id, const char* handle, const char* pw)
{
    if (!id || !*id || !pw || !*pw) return -1;
    account a;
    if (acc_get(id, &a)) return -2;
    memset(&a, 0, sizeof a);
    char g[37]; net_new_guid(g);
    snprintf(a.person, sizeof a.person, "%s", g);
    snprintf(a.type, sizeof a.type, "%s", type ? type : "");
    snprintf(a.handle, sizeof a.handle, "%s", handle && *handle ? handle : id);
    if (strchr(id, '@')) snprintf(a.email, sizeof a.email, "%s", id);
    pw_hash(a.person, pw, a.pw);
    a.customer = next_customer();
    acc_put(id, &a);
    bz_log(400, "server: registered account %s (%s)", id, a.person);
    return 0;
}

static void session_start(const account* a)
{
    char g[37]; net_new_guid(g);
    char tok[64]; snprintf(tok, sizeof tok, "%s", g);
    for (char* p = tok; *p; p++) if (*p == '-') *p = 'x';
    kv_put(NS_SESSIONS, tok, a->person, strlen(a->person));
    snprintf(g_token, sizeof g_token, "%s", tok);
    snprintf(g_person, sizeof g_person, "%s", a->person);
}

/* 0 ok (a filled), -1 unknown id or wrong password; type NULL = any type */
static int do_login(const char* type, const char* id, const char* pw, account* a)
{
    if (!id || !*id || !pw || !*pw) return -1;
    if (!acc_get(id, a)) return -1;
    if (type && *type && a->type[0] && strcasecmp(type, a->type) != 0) return -1;
    char h[32]; pw_hash(a->person, pw, h);
    if (strcmp(h, a->pw) != 0) return -1;
    session_start(a);
    return 0;
}

int net_current_person(char out[64])
{
    net_lock();
    snprintf(out, 64, "%s", g_person);
    net_unlock();
    return out[0] != 0;
}

void net_user_key(char out[64])
{
    if (!net_current_person(out)) snprintf(out, 64, "guest");
}

uint64_t net_customer_id(void)
{
    char p[64]; account a;
    if (!net_current_person(p)) return 0;
    net_lock();
    uint64_t c = acc_by_person(p, &a) ? a.customer : 0;
    net_unlock();
    return c;
}

uint64_t net_current_app(void) { return g_app_id; }

/* ------------------------------------------------------------------ entry points: accounts */
BZ_EXPORT uint32_t bradaza_net_login(const char* email, const char* password)
{
    uint32_t id = task_new();
    account a;
    net_lock();
    int st = do_login(NULL, email, password, &a);
    net_unlock();
    task_set_status(id, st);
    if (st == 0) task_set_slot(id, 0, a.handle, strlen(a.handle));
    return task_done(id);
}

BZ_EXPORT int32_t bradaza_net_login_status(uint32_t task, int32_t* handle_len, void** handle_ptr)
{
    size_t n = 0;
    const uint8_t* p = task_slot(task, 0, &n);
    if (handle_len) *handle_len = (int32_t)n;
    if (handle_ptr) *handle_ptr = (void*)(p ? p : (const uint8_t*)"");
    return task_get_status(task, -3);
}

BZ_EXPORT uint32_t bradaza_net_login_remote(const char* remoteType, const char* remoteId, const char* password)
{
    uint32_t id = task_new();
    account a;
    net_lock();
    int st = do_login(remoteType, remoteId, password, &a);
    net_unlock();
    task_set_status(id, st);
    if (st == 0) task_set_slot(id, 0, a.handle, strlen(a.handle));
    return task_done(id);
}

BZ_EXPORT uint32_t bradaza_net_register(const char* email, const char* handle, const char* password)
{
    uint32_t id = task_new();
    net_lock();
    int st = (email && strchr(email, '@')) ? do_register("email", email, handle, password) : -1;
    net_unlock();
    task_set_status(id, st);
    return task_done(id);
}

BZ_EXPORT uint32_t bradaza_net_register_remote(const char* remoteType, const char* remoteId,
                                               const char* handle, const char* password)
{
    uint32_t id = task_new();
    net_lock();
    int st = do_register(remoteType, remoteId, handle, password);
    net_unlock();
    task_set_status(id, st);
    return task_done(id);
}

BZ_EXPORT int32_t bradaza_net_register_status(uint32_t task) { return task_get_status(task, -3); }

BZ_EXPORT uint32_t bradaza_net_login_register_remote(const char* remoteType, const char* remoteId,
                                                     const char* handle, const char* password)
{
    uint32_t id = task_new();
    account a;
    net_lock();
    int st = do_register(remoteType, remoteId, handle, password);
    if (st == 0 || st == -2) st = do_login(remoteType, remoteId, password, &a);
    net_unlock();
    task_set_status(id, st);
    return task_done(id);
}

BZ_EXPORT int32_t bradaza_net_login_register_status(uint32_t task) { return task_get_status(task, -3); }

BZ_EXPORT uint32_t bradaza_net_forgot_pass(const char* email)
{
    uint32_t id = task_new();
    account a;
    net_lock();
    int st = (email && *email && acc_get(email, &a)) ? 0 : -1;
    net_unlock();
    if (st == 0) bz_log(400, "server: password reset mail for %s (not sent: stand-in)", email);
    task_set_status(id, st);
    return task_done(id);
}

BZ_EXPORT int32_t bradaza_net_forgot_pass_status(uint32_t task) { return task_get_status(task, -3); }

BZ_EXPORT uint32_t bradaza_net_ping(void)
{
    uint32_t id = task_new();
    task_set_status(id, 1);     /* the stand-in server is always reachable */
    return task_done(id);
}

BZ_EXPORT int32_t bradaza_net_ping_status(uint32_t task) { return task_get_status(task, 0); }

/* ------------------------------------------------------------------ entry points: settings */
static void set_str(char** dst, const char* v) { char* o = *dst; *dst = bz_strdup(v ? v : ""); free(o); }

BZ_EXPORT int32_t bradaza_net_get_app_id(void** app_id, int64_t* len)
{
    net_lock();
    if (g_app_id) snprintf(g_app_id_str, sizeof g_app_id_str, "%llu", (unsigned long long)g_app_id);
    else g_app_id_str[0] = 0;
    if (app_id) *app_id = g_app_id_str;
    if (len) *len = (int64_t)strlen(g_app_id_str);
    int ok = g_app_id != 0;
    net_unlock();
    return ok;
}

static int32_t set_env(const char* name, const char* url)
{
    net_lock();
    set_str(&g_env_name, name);
    set_str(&g_base_url, url);
    net_unlock();
    return 1;
}

BZ_EXPORT int32_t bradaza_net_get_base_url(void** base_url)
{
    net_lock();
    if (!g_base_url) set_str(&g_base_url, "http://127.0.0.1");
    if (base_url) *base_url = g_base_url;
    net_unlock();
    return 1;
}

/* the presets name no real address: every preset points at the local stand-in */
BZ_EXPORT int32_t bradaza_net_set_environment_production(void)  { return set_env("production", "http://127.0.0.1"); }
BZ_EXPORT int32_t bradaza_net_set_environment_development(void) { return set_env("development", "http://127.0.0.1"); }
BZ_EXPORT int32_t bradaza_net_set_environment_prototype(void)   { return set_env("prototype", "http://127.0.0.1"); }
BZ_EXPORT int32_t bradaza_net_set_environment_custom(const char* uri)
{
    if (!uri || !*uri) return 0;
    return set_env("custom", uri);
}

BZ_EXPORT int32_t bradaza_net_set_company_guid(const char* guid)
{
    if (!guid || !*guid) return 0;
    net_lock(); set_str(&g_company, guid); net_unlock();
    return 1;
}

BZ_EXPORT int32_t bradaza_net_get_company_guid(void** company_guid, int64_t* len)
{
    net_lock();
    if (!g_company) set_str(&g_company, "");
    if (company_guid) *company_guid = g_company;
    if (len) *len = (int64_t)strlen(g_company);
    int ok = g_company[0] != 0;
    net_unlock();
    return ok;
}

/* cookie of the session: name "s", value the session token (both NUL-terminated);
 * returns 1 when signed in, else 0 with an empty value */
BZ_EXPORT int32_t bradaza_net_get_cookie(void** cookie_name, void** cookie_value)
{
    net_lock();
    set_str(&g_cookie_name, COOKIE_NAME);
    set_str(&g_cookie_value, g_token);
    if (cookie_name) *cookie_name = g_cookie_name;
    if (cookie_value) *cookie_value = g_cookie_value;
    int ok = g_token[0] != 0;
    net_unlock();
    return ok;
}

/* ------------------------------------------------------------------ net_request handlers */
int net_h_set_app(const uint8_t* req, size_t len, buf_t* out)
{
    uint64_t app = (uint64_t)pb_get_int(req, len, 1, 0);
    char* secret = pb_get_str(req, len, 2);
    int rc = 0;
    if (!app || !secret || !*secret) rc = net_err(out, "invalid app id or secret key");
    else {
        net_lock();
        const catalog* c = net_catalog();
        if (c->napps) {         /* the catalogue's index lists the apps it knows: check id and secret */
            int ok = 0;
            for (size_t i = 0; i < c->napps; i++)
                if (c->app_ids[i] == app && (!c->app_secrets[i][0] || strcmp(c->app_secrets[i], secret) == 0)) ok = 1;
            if (!ok) rc = net_err(out, "unknown app id or wrong secret key");
        }
        if (!rc) g_app_id = app;
        net_unlock();
    }
    free(secret);
    return rc;
}

int net_h_logout(const uint8_t* req, size_t len, buf_t* out)
{
    (void)req; (void)len; (void)out;
    net_lock();
    if (g_token[0]) kv_del(NS_SESSIONS, g_token);
    g_token[0] = 0; g_person[0] = 0;
    net_unlock();
    return 0;
}

static void write_whoami(buf_t* out, const account* a)
{
    out->len = 0;
    net_w_str(out, 1, a->person);
    net_w_str(out, 2, a->handle);
    net_w_str(out, 3, a->email);
}

int net_h_whoami(const uint8_t* req, size_t len, buf_t* out)
{
    (void)req; (void)len;
    account a; int rc;
    net_lock();
    if (!g_person[0]) rc = net_err(out, "not signed in");
    else if (!acc_by_person(g_person, &a)) rc = net_err(out, "account not found");
    else { write_whoami(out, &a); rc = 0; }
    net_unlock();
    return rc;
}

/* the record of the sessions the sign-in service (stubs/server) issued: a file of lines
 * "<session id>\t<user>" in its data folder, named by the host (bradaza_stub_set_sessions_file) */
static char* g_sessions_file;

BZ_EXPORT int32_t bradaza_stub_set_sessions_file(const char* path)
{
    net_lock();
    set_str(&g_sessions_file, path);
    net_unlock();
    return 1;
}

/* the user the sign-in service issued session tok to, NULL if it issued no such session (malloc'ed) */
static char* issued_user(const char* tok)
{
    FILE* f = g_sessions_file && *g_sessions_file ? fopen(g_sessions_file, "r") : NULL;
    if (!f) return NULL;
    char line[1024]; char* user = NULL; size_t n = strlen(tok);
    while (!user && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (strncmp(line, tok, n) == 0 && line[n] == '\t' && line[n + 1]) user = bz_strdup(line + n + 1);
    }
    fclose(f);
    return user;
}

int net_h_restore_session(const uint8_t* req, size_t len, buf_t* out)
{
    char* tok = pb_get_str(req, len, 1);
    uint8_t* person = NULL; size_t n = 0; account a; int rc;
    net_lock();
    char* user = tok && *tok && !kv_get(NS_SESSIONS, tok, &person, &n) ? issued_user(tok) : NULL;
    if (user) {
        /* a session the sign-in service issued: its user becomes an account of its own */
        char* id = net_fmt("oauth:%s", user);
        char g[37]; net_new_guid(g);
        if (acc_get(id, &a) || (do_register("oauth", id, user, g) == 0 && acc_get(id, &a))) {
            kv_put(NS_SESSIONS, tok, a.person, strlen(a.person));
            person = (uint8_t*)bz_strdup(a.person);
        }
        free(id); free(user);
    }
    if (!person) rc = net_err(out, "unknown or expired session");
    else if (!acc_by_person((char*)person, &a)) rc = net_err(out, "account not found");
    else {
        snprintf(g_token, sizeof g_token, "%s", tok);
        snprintf(g_person, sizeof g_person, "%s", a.person);
        write_whoami(out, &a);
        rc = 0;
    }
    net_unlock();
    free(person); free(tok);
    return rc;
}

int net_h_track(const uint8_t* req, size_t len, buf_t* out)
{
    (void)out;
    char* action = pb_get_str(req, len, 5);
    char* sub = pb_get_str(req, len, 6);
    bz_log(500, "server: track %s/%s", action ? action : "", sub ? sub : "");
    free(action); free(sub);
    return 0;
}
