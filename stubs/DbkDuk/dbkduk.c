/*
 * Stand-in for libDbkDukDroid.so, the native script engine that 004's LibWrapper P/Invokes.
 * A small C shim over Duktape (the duktape.c that Debian's duktape-dev ships, built here with
 * its execution-timeout hook turned on). It exports the dbkduk_* functions LibWrapper calls.
 *
 * - Memory: the heap allocator refuses to go past the limit given to dbkduk_create.
 * - Time: pcall/peval/pnew/eval/call_method set a deadline at the outermost level; the engine's
 *   timeout hook then stops the script. Once a limit has tripped (or a timeout is forced) the
 *   reason bits stay set and every later script run fails at once.
 * - Scripts reach the host through the global function syscall(name, ...args); the host handler
 *   sees the called function at index 0, the name at index 1 and the arguments after it.
 * - dbkduk_push_host_callback pushes a JS function that hands its arguments to the host
 *   callback handler, with dbkduk_get_current_host_callback_id telling which one was called.
 * - No engine error may unwind through managed frames: every call that can throw runs
 *   protected; an error it raises (or one set by dbkduk_set_error) is held and thrown into the
 *   script when control comes back from the host handler. At the outermost level it is dropped.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "duktape.h"

#define REASON_TIME 2
#define REASON_MEM 4
#define REASON_FORCED 8

#define PEND_NONE 0
#define PEND_CODE 1
#define PEND_VALUE 2

#define KEY_STORE DUK_HIDDEN_SYMBOL("ucs")
#define KEY_TEMP DUK_HIDDEN_SYMBOL("uts")
#define KEY_PEND DUK_HIDDEN_SYMBOL("pend")
#define KEY_HCB DUK_HIDDEN_SYMBOL("hcb")

typedef int (*host_fn)(void);

typedef struct dbkduk {
	duk_context *ctx;
	size_t used, limit;
	int mem_refused;
	int reason;
	int depth;
	double deadline;
	int pending, pend_code;
	char *pend_msg;
	host_fn syscall, host_callback;
	int64_t current_cb;
} dbkduk;

typedef struct op {
	dbkduk *dd;
	int a, b, c;
	duk_idx_t base;
	const char *s;
	double d;
	void *p;
	int r;
	double rd;
	const char *rs;
	void *rp;
} op;

static double now_ms(void) {
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return ts.tv_sec * 1000.0 + ts.tv_nsec / 1e6;
}

/* Called by the engine (DUK_USE_EXEC_TIMEOUT_CHECK) with the heap's user data. */
int dbkduk_exec_timeout_check(void *udata) {
	dbkduk *dd = udata;
	if (dd == NULL) return 0;
	if (dd->reason & REASON_FORCED) return 1;
	if (dd->depth > 0 && dd->deadline > 0 && now_ms() > dd->deadline) dd->reason |= REASON_TIME;
	return dd->reason != 0;
}

/* Heap allocator: each block carries its size so the running total stays exact. */
#define HDR 16
static void *mem_alloc(void *udata, duk_size_t size) {
	dbkduk *dd = udata;
	if (dd->limit && dd->used + size > dd->limit) { dd->mem_refused = 1; return NULL; }
	unsigned char *p = malloc(size + HDR);
	if (!p) return NULL;
	*(size_t *)p = size;
	dd->used += size;
	return p + HDR;
}
static void mem_free(void *udata, void *ptr) {
	dbkduk *dd = udata;
	if (!ptr) return;
	unsigned char *p = (unsigned char *)ptr - HDR;
	dd->used -= *(size_t *)p;
	free(p);
}
static void *mem_realloc(void *udata, void *ptr, duk_size_t size) {
	dbkduk *dd = udata;
	if (!ptr) return mem_alloc(udata, size);
	if (size == 0) { mem_free(udata, ptr); return NULL; }
	unsigned char *p = (unsigned char *)ptr - HDR;
	size_t old = *(size_t *)p;
	if (dd->limit && size > old && dd->used + (size - old) > dd->limit) { dd->mem_refused = 1; return NULL; }
	unsigned char *q = realloc(p, size + HDR);
	if (!q) return NULL;
	*(size_t *)q = size;
	dd->used = dd->used - old + size;
	return q + HDR;
}

static void fatal(void *udata, const char *msg) {
	(void)udata;
	fprintf(stderr, "dbkduk: fatal engine error: %s\n", msg ? msg : "");
	abort();
}

static dbkduk *get_dd(duk_context *ctx) {
	duk_memory_functions funcs;
	duk_get_memory_functions(ctx, &funcs);
	return funcs.udata;
}

static void clear_pending(dbkduk *dd) {
	free(dd->pend_msg);
	dd->pend_msg = NULL;
	dd->pending = PEND_NONE;
}

/* Runs f protected; delta is the change of the stack top the operation makes. The values below
 * the ones it consumes stay as they are; on an error its results are undefined and the error is
 * held as pending (see the top of this file). */
static int run(dbkduk *dd, duk_safe_call_function f, op *o, int delta) {
	duk_context *ctx = dd->ctx;
	duk_idx_t top = duk_get_top(ctx);
	duk_idx_t nargs = delta < 0 ? (-delta > top ? top : -delta) : 0;
	duk_idx_t nrets = nargs + delta < 0 ? 0 : nargs + delta;
	o->dd = dd;
	o->base = top - nargs;
	if (duk_safe_call(ctx, f, o, nargs, nrets > 0 ? nrets : 1) == DUK_EXEC_SUCCESS) {
		if (nrets == 0) duk_pop(ctx);
		return 1;
	}
	duk_push_global_stash(ctx);
	duk_dup(ctx, o->base);
	duk_put_prop_string(ctx, -2, KEY_PEND);
	duk_set_top(ctx, o->base);
	duk_set_top(ctx, o->base + nrets);
	clear_pending(dd);
	dd->pending = PEND_VALUE;
	return 0;
}

/* Throws a held error into the script, else returns the host handler's result. */
static duk_ret_t finish(duk_context *ctx, dbkduk *dd, int rc) {
	if (dd->pending == PEND_CODE) {
		duk_push_error_object(ctx, dd->pend_code, "%s", dd->pend_msg ? dd->pend_msg : "");
		clear_pending(dd);
		(void)duk_throw(ctx);
	}
	if (dd->pending == PEND_VALUE) {
		clear_pending(dd);
		duk_push_global_stash(ctx);
		duk_get_prop_string(ctx, -1, KEY_PEND);
		duk_del_prop_string(ctx, -2, KEY_PEND);
		(void)duk_throw(ctx);
	}
	return rc;
}

static duk_ret_t syscall_fn(duk_context *ctx) {
	dbkduk *dd = get_dd(ctx);
	if (!dd->syscall) return DUK_RET_TYPE_ERROR;
	duk_push_current_function(ctx);
	duk_insert(ctx, 0);
	return finish(ctx, dd, dd->syscall());
}

static duk_ret_t host_callback_fn(duk_context *ctx) {
	dbkduk *dd = get_dd(ctx);
	if (!dd->host_callback) return DUK_RET_TYPE_ERROR;
	duk_push_current_function(ctx);
	duk_get_prop_string(ctx, -1, KEY_HCB);
	int64_t id = (int64_t)duk_get_number(ctx, -1);
	duk_pop_2(ctx);
	int64_t saved = dd->current_cb;
	dd->current_cb = id;
	int rc = dd->host_callback();
	dd->current_cb = saved;
	return finish(ctx, dd, rc);
}

static duk_ret_t safe_tramp(duk_context *ctx, void *udata) {
	host_fn f = (host_fn)udata;
	return finish(ctx, get_dd(ctx), f());
}

/* Script runs: the outermost one sets the deadline and clears stale state. */
static void enter(dbkduk *dd, int time_limit) {
	if (dd->depth++ == 0) {
		dd->deadline = time_limit > 0 ? now_ms() + time_limit : 0;
		dd->mem_refused = 0;
		clear_pending(dd);
	}
}
static int leave(dbkduk *dd, int rc) {
	if (--dd->depth == 0 && rc != 0 && dd->mem_refused) dd->reason |= REASON_MEM;
	return rc;
}

dbkduk *dbkduk_create(int mem_limit) {
	dbkduk *dd = calloc(1, sizeof(dbkduk));
	if (!dd) return NULL;
	dd->limit = mem_limit > 0 ? (size_t)mem_limit : 0;
	dd->ctx = duk_create_heap(mem_alloc, mem_realloc, mem_free, dd, fatal);
	if (!dd->ctx) { free(dd); return NULL; }
	duk_push_c_function(dd->ctx, syscall_fn, DUK_VARARGS);
	duk_put_global_string(dd->ctx, "syscall");
	return dd;
}

void dbkduk_destroy(dbkduk *dd) {
	if (!dd) return;
	duk_destroy_heap(dd->ctx);
	free(dd->pend_msg);
	free(dd);
}

void dbkduk_set_error(dbkduk *dd, int err_code, const char *message) {
	clear_pending(dd);
	dd->pending = PEND_CODE;
	dd->pend_code = err_code;
	dd->pend_msg = strdup(message ? message : "");
}

int dbkduk_get_exec_timeout_reason(dbkduk *dd) { return dd->reason; }
void dbkduk_force_exec_timeout(dbkduk *dd) { dd->reason |= REASON_FORCED; }

/* Operations: each body runs protected inside run(). */
#define OP(name, body) \
	static duk_ret_t op_##name(duk_context *ctx, void *u) { op *o = u; (void)o; body; return duk_get_top(ctx) - o->base; }

OP(call_method, duk_call_method(ctx, o->a))
OP(eval, duk_eval(ctx))
OP(del_prop_string, o->r = duk_del_prop_string(ctx, o->a, o->s))
OP(dup, duk_dup(ctx, o->a))
OP(enum, duk_enum(ctx, o->a, o->b))
OP(get_boolean, o->r = duk_get_boolean(ctx, o->a))
OP(get_global_string, o->r = duk_get_global_string(ctx, o->s))
OP(get_length, o->r = (int)duk_get_length(ctx, o->a))
OP(get_number, o->rd = duk_get_number(ctx, o->a))
OP(get_pointer, o->rp = duk_get_pointer(ctx, o->a))
OP(get_prop_index, o->r = duk_get_prop_index(ctx, o->a, (duk_uarridx_t)o->b))
OP(get_prop_string, o->r = duk_get_prop_string(ctx, o->a, o->s))
OP(get_string, o->rs = duk_get_string(ctx, o->a))
OP(get_type, o->r = duk_get_type(ctx, o->a))
OP(instanceof, o->r = duk_instanceof(ctx, o->a, o->b))
OP(json_decode, duk_json_decode(ctx, o->a))
OP(json_encode, duk_json_encode(ctx, o->a))
OP(next, o->r = duk_next(ctx, o->a, o->b); if (!o->r) { duk_push_undefined(ctx); if (o->b) duk_push_undefined(ctx); })
OP(normalize_index, o->r = duk_normalize_index(ctx, o->a))
OP(pop, duk_pop(ctx))
OP(push_current_function, duk_push_current_function(ctx))
OP(put_global_string, o->r = duk_put_global_string(ctx, o->s))
OP(put_prop_index, o->r = duk_put_prop_index(ctx, o->a, (duk_uarridx_t)o->b))
OP(put_prop_string, o->r = duk_put_prop_string(ctx, o->a, o->s))
OP(remove, duk_remove(ctx, o->a))
OP(replace, duk_replace(ctx, o->a))
OP(safe_to_string, o->rs = duk_safe_to_string(ctx, o->a))
OP(set_finalizer, duk_set_finalizer(ctx, o->a))
OP(set_top, duk_set_top(ctx, o->a))
OP(swap, duk_swap(ctx, o->a, o->b))
OP(to_string, o->rs = duk_to_string(ctx, o->a))
OP(is_array, o->r = duk_is_array(ctx, o->a))
OP(is_boolean, o->r = duk_is_boolean(ctx, o->a))
OP(is_bound_function, o->r = duk_is_bound_function(ctx, o->a))
OP(is_error, o->r = duk_is_error(ctx, o->a))
OP(is_function, o->r = duk_is_function(ctx, o->a))
OP(is_number, o->r = duk_is_number(ctx, o->a))
OP(is_object, o->r = duk_is_object(ctx, o->a))
OP(is_pointer, o->r = duk_is_pointer(ctx, o->a))
OP(is_string, o->r = duk_is_string(ctx, o->a))
OP(is_type_error, o->r = duk_get_error_code(ctx, o->a) == DUK_ERR_TYPE_ERROR)
OP(is_undefined, o->r = duk_is_undefined(ctx, o->a))

/* The user callback stores are objects in the global stash: a persistent one and a temporary
 * one that lives for one syscall. */
OP(store_create, duk_push_global_stash(ctx); duk_push_object(ctx); duk_put_prop_string(ctx, -2, o->s); duk_pop(ctx))
OP(store_destroy, duk_push_global_stash(ctx); duk_del_prop_string(ctx, -1, o->s); duk_pop(ctx))
OP(store_push, duk_push_global_stash(ctx); duk_get_prop_string(ctx, -1, o->s); duk_remove(ctx, -2))
OP(store_save,
	duk_idx_t idx = duk_normalize_index(ctx, o->a);
	duk_push_global_stash(ctx);
	if (duk_get_prop_string(ctx, -1, (const char *)o->p)) { duk_dup(ctx, idx); duk_put_prop_string(ctx, -2, o->s); }
	duk_pop_2(ctx))
OP(store_remove,
	duk_push_global_stash(ctx);
	if (duk_get_prop_string(ctx, -1, (const char *)o->p)) duk_del_prop_string(ctx, -1, o->s);
	duk_pop_2(ctx))
OP(store_get,
	duk_push_global_stash(ctx);
	if (duk_get_prop_string(ctx, -1, (const char *)o->p)) o->r = duk_get_prop_string(ctx, -1, o->s);
	else duk_push_undefined(ctx);
	duk_remove(ctx, -2);
	duk_remove(ctx, -2))

#define RUN(name, delta) run(dd, op_##name, &o, delta)

void dbkduk_call_method(dbkduk *dd, int nargs, int time_limit) {
	op o = {.a = nargs};
	enter(dd, time_limit);
	leave(dd, RUN(call_method, -(nargs + 1)) ? 0 : 1);
}
void dbkduk_eval(dbkduk *dd, int time_limit) {
	op o = {0};
	enter(dd, time_limit);
	leave(dd, RUN(eval, 0) ? 0 : 1);
}
int dbkduk_del_prop_string(dbkduk *dd, int obj_idx, const char *key) { op o = {.a = obj_idx, .s = key}; RUN(del_prop_string, 0); return o.r; }
void dbkduk_dup(dbkduk *dd, int from_idx) { op o = {.a = from_idx}; RUN(dup, 1); }
void dbkduk_enum(dbkduk *dd, int from_idx, int enum_flags) { op o = {.a = from_idx, .b = enum_flags}; RUN(enum, 1); }
int dbkduk_get_boolean(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(get_boolean, 0); return o.r; }
int dbkduk_get_global_string(dbkduk *dd, const char *key) { op o = {.s = key}; RUN(get_global_string, 1); return o.r; }
int dbkduk_get_length(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(get_length, 0); return o.r; }
double dbkduk_get_number(dbkduk *dd, int idx) { op o = {.a = idx, .rd = 0}; RUN(get_number, 0); return o.rd; }
void *dbkduk_get_pointer(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(get_pointer, 0); return o.rp; }
int dbkduk_get_prop_index(dbkduk *dd, int obj_idx, int arr_idx) { op o = {.a = obj_idx, .b = arr_idx}; RUN(get_prop_index, 1); return o.r; }
int dbkduk_get_prop_string(dbkduk *dd, int obj_idx, const char *key) { op o = {.a = obj_idx, .s = key}; RUN(get_prop_string, 1); return o.r; }
const char *dbkduk_get_string(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(get_string, 0); return o.rs; }
int dbkduk_get_top(dbkduk *dd) { return duk_get_top(dd->ctx); }
int dbkduk_get_type(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(get_type, 0); return o.r; }
int dbkduk_instanceof(dbkduk *dd, int idx1, int idx2) { op o = {.a = idx1, .b = idx2}; RUN(instanceof, 0); return o.r; }
int dbkduk_is_array(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(is_array, 0); return o.r; }
int dbkduk_is_boolean(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(is_boolean, 0); return o.r; }
int dbkduk_is_bound_function(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(is_bound_function, 0); return o.r; }
int dbkduk_is_error(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(is_error, 0); return o.r; }
int dbkduk_is_function(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(is_function, 0); return o.r; }
int dbkduk_is_number(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(is_number, 0); return o.r; }
int dbkduk_is_object(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(is_object, 0); return o.r; }
int dbkduk_is_pointer(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(is_pointer, 0); return o.r; }
int dbkduk_is_string(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(is_string, 0); return o.r; }
int dbkduk_is_type_error(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(is_type_error, 0); return o.r; }
int dbkduk_is_undefined(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(is_undefined, 0); return o.r; }
void dbkduk_json_decode(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(json_decode, 0); }
void dbkduk_json_encode(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(json_encode, 0); }
int dbkduk_next(dbkduk *dd, int enum_idx, int get_value) {
	/* Nothing is left pushed when the enumeration has ended. */
	op o = {.a = enum_idx, .b = get_value};
	RUN(next, get_value ? 2 : 1);
	if (!o.r) duk_pop_n(dd->ctx, get_value ? 2 : 1);
	return o.r;
}
int dbkduk_normalize_index(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(normalize_index, 0); return o.r; }

int dbkduk_pcall(dbkduk *dd, int nargs, int time_limit) {
	enter(dd, time_limit);
	return leave(dd, duk_pcall(dd->ctx, nargs));
}
int dbkduk_peval(dbkduk *dd, int time_limit) {
	enter(dd, time_limit);
	return leave(dd, duk_peval(dd->ctx));
}
int dbkduk_pnew(dbkduk *dd, int nargs, int time_limit) {
	enter(dd, time_limit);
	return leave(dd, duk_pnew(dd->ctx, nargs));
}

void dbkduk_pop(dbkduk *dd) { op o = {0}; RUN(pop, -1); }
int dbkduk_push_array(dbkduk *dd) { return duk_push_array(dd->ctx); }
void dbkduk_push_boolean(dbkduk *dd, int val) { duk_push_boolean(dd->ctx, val); }
void dbkduk_push_current_function(dbkduk *dd) { op o = {0}; RUN(push_current_function, 1); }
void dbkduk_push_global_object(dbkduk *dd) { duk_push_global_object(dd->ctx); }
void dbkduk_push_int(dbkduk *dd, int val) { duk_push_int(dd->ctx, val); }
void dbkduk_push_null(dbkduk *dd) { duk_push_null(dd->ctx); }
void dbkduk_push_number(dbkduk *dd, double val) { duk_push_number(dd->ctx, val); }
int dbkduk_push_object(dbkduk *dd) { return duk_push_object(dd->ctx); }
void dbkduk_push_pointer(dbkduk *dd, void *p) { duk_push_pointer(dd->ctx, p); }
void dbkduk_push_string(dbkduk *dd, const char *str) { if (str) duk_push_string(dd->ctx, str); else duk_push_null(dd->ctx); }
void dbkduk_push_undefined(dbkduk *dd) { duk_push_undefined(dd->ctx); }
int dbkduk_put_global_string(dbkduk *dd, const char *key) { op o = {.s = key}; RUN(put_global_string, -1); return o.r; }
int dbkduk_put_prop_index(dbkduk *dd, int obj_idx, int arr_idx) { op o = {.a = obj_idx, .b = arr_idx}; RUN(put_prop_index, -1); return o.r; }
int dbkduk_put_prop_string(dbkduk *dd, int obj_idx, const char *key) { op o = {.a = obj_idx, .s = key}; RUN(put_prop_string, -1); return o.r; }
void dbkduk_remove(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(remove, -1); }
void dbkduk_replace(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(replace, -1); }

int dbkduk_safe_call(dbkduk *dd, host_fn safe_call_function, int nargs, int nrets) {
	return duk_safe_call(dd->ctx, safe_tramp, (void *)safe_call_function, nargs, nrets);
}

const char *dbkduk_safe_to_string(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(safe_to_string, 0); return o.rs; }
void dbkduk_set_finalizer(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(set_finalizer, -1); }
void dbkduk_set_top(dbkduk *dd, int idx) {
	op o = {.a = idx};
	duk_idx_t top = duk_get_top(dd->ctx);
	int target = idx < 0 ? top + idx : idx;
	RUN(set_top, target - top);
}
void dbkduk_swap(dbkduk *dd, int idx1, int idx2) { op o = {.a = idx1, .b = idx2}; RUN(swap, 0); }
const char *dbkduk_to_string(dbkduk *dd, int idx) { op o = {.a = idx}; RUN(to_string, 0); return o.rs; }

void dbkduk_set_syscall_handler(dbkduk *dd, host_fn handler) { dd->syscall = handler; }
void dbkduk_set_host_callback_handler(dbkduk *dd, host_fn handler) { dd->host_callback = handler; }

void dbkduk_create_user_callback_temp_store(dbkduk *dd) { op o = {.s = KEY_TEMP}; RUN(store_create, 0); }
void dbkduk_destroy_user_callback_temp_store(dbkduk *dd) { op o = {.s = KEY_TEMP}; RUN(store_destroy, 0); }
void dbkduk_save_user_callback_in_temp_store(dbkduk *dd, int idx, const char *key) { op o = {.a = idx, .s = key, .p = KEY_TEMP}; RUN(store_save, 0); }
int dbkduk_push_user_callback_from_temp_store(dbkduk *dd, const char *key) { op o = {.s = key, .p = KEY_TEMP}; RUN(store_get, 1); return o.r; }
void dbkduk_create_user_callback_store(dbkduk *dd) { op o = {.s = KEY_STORE}; RUN(store_create, 0); }
void dbkduk_push_user_callback_store(dbkduk *dd) { op o = {.s = KEY_STORE}; RUN(store_push, 1); }
void dbkduk_save_user_callback_in_store(dbkduk *dd, int idx, const char *key) { op o = {.a = idx, .s = key, .p = KEY_STORE}; RUN(store_save, 0); }
void dbkduk_remove_user_callback_from_store(dbkduk *dd, const char *key) { op o = {.s = key, .p = KEY_STORE}; RUN(store_remove, 0); }
int dbkduk_push_user_callback_from_store(dbkduk *dd, const char *key) { op o = {.s = key, .p = KEY_STORE}; RUN(store_get, 1); return o.r; }

void dbkduk_push_host_callback(dbkduk *dd, int64_t id) {
	duk_push_c_function(dd->ctx, host_callback_fn, DUK_VARARGS);
	duk_push_number(dd->ctx, (double)id);
	duk_put_prop_string(dd->ctx, -2, KEY_HCB);
}
int64_t dbkduk_get_current_host_callback_id(dbkduk *dd) { return dd->current_cb; }
