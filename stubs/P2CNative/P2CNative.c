/*
 * P2CNative.c - a stand-in for the program's native evidence engine, the library that the
 * P2CModel.NativeWrappers classes call by DllImport("P2CNative"). It also stands in for the one
 * Windows call the code makes, kernel32's GlobalMemoryStatusEx, which P2CModel.dll.config maps
 * to this library.
 *
 * It computes every answer from its input:
 *   - An evidence source is a folder or file on this machine; every directory and file under it
 *     is a storage. A sibling descriptor "X.p2c" gives entry X its storage type, display name
 *     and typed value streams; a descriptor without its X is a leaf storage named X. A plain
 *     file carries the data stream "binary_file".
 *   - Mount plugins come from the table below; each has a detector by file signature or name.
 *   - Export copies the exported storages (files, folders recursively, with their descriptors)
 *     under the target path.
 *   - The agent keeps a skip list of storages (host paths) that enumeration leaves out.
 *   - Memory figures come from /proc.
 * Strings cross the boundary as UTF-16 (what Mono marshals for LPWStr); every entry point
 * returns NULL on success or an error handle that BaseNativeException.Dispatch reads and frees.
 * Buffers go back through the caller's allocation callback; integers are little-endian, a
 * string is an Int32 char count followed by UTF-16LE chars.
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/resource.h>
#include <sys/stat.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

typedef uint16_t wchar16;
typedef void *(*AllocFn)(int size);
typedef void (*StringFn)(const wchar16 *str);
typedef void (*FoundFn)(void *storage, int *cont);
typedef void (*ProgressFn)(const unsigned char *buffer, int size, int *cont);
typedef void (*FinishedFn)(int status);

enum { K_ERROR = 0x5e01, K_CONNECTION, K_STORAGE_PROC, K_AGENT_PROC, K_DETECTORS, K_EXPORT_PROC,
	K_CONTEXT, K_STORAGE, K_STREAM, K_OBSERVER, K_CONTAINER };
/* error codes, as BaseNativeException.Dispatch maps them */
enum { E_FAILED = 1, E_OPEN_FAILED, E_WIN32, E_NOT_SUPPORTED, E_INTERRUPTED };
/* NativeStatus */
enum { ST_OK = 0, ST_CANCELLED, ST_FAILED };
/* P2CTypes.DetectCategoryType */
enum { CAT_UNKNOWN = 0, CAT_CHAT, CAT_MAIL, CAT_BROWSER, CAT_ARCHIVE, CAT_REGISTRY, CAT_DOCUMENT };

typedef struct { int kind; } Obj;

void Release_IUnknown(Obj *o);

#define HEAD_SIZE 4096
#define ENCODING_WINDOW 65536

/* ------------------------------------------------------------------ errors */

typedef struct { Obj h; int code; wchar16 *msg; } Error;

static wchar16 *to16(const char *s);

static Error *fail(int code, const char *fmt, ...)
{
	char text[1536];
	va_list ap;
	Error *e = calloc(1, sizeof(Error));
	va_start(ap, fmt);
	vsnprintf(text, sizeof(text), fmt, ap);
	va_end(ap);
	e->h.kind = K_ERROR;
	e->code = code;
	e->msg = to16(text);
	return e;
}

static Error *fail_errno(const char *what, const char *path)
{
	int code = errno;
	return fail(E_WIN32, "%s '%s': %s (errno %d)", what, path, strerror(code), code);
}

#define CHECK(p, k) do { if (!(p) || ((Obj *)(p))->kind != (k)) \
	return fail(E_FAILED, "invalid handle passed for %s", #k); } while (0)

EXPORT int GetInfo_INativeError(Error *e, StringFn message)
{
	if (!e || e->h.kind != K_ERROR)
		return E_FAILED;
	message(e->msg);
	return e->code;
}

EXPORT void Release_INativeError(Error *e)
{
	if (e && e->h.kind == K_ERROR) {
		free(e->msg);
		free(e);
	}
}

/* ------------------------------------------------------------------ strings and buffers */

static char *to8(const wchar16 *s)
{
	size_t n = 0, i, o = 0;
	char *r;
	if (!s)
		return NULL;
	while (s[n])
		n++;
	r = malloc(n * 3 + 1);
	for (i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000) {
			c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
			i++;
		}
		if (c < 0x80) {
			r[o++] = (char)c;
		} else if (c < 0x800) {
			r[o++] = (char)(0xC0 | (c >> 6));
			r[o++] = (char)(0x80 | (c & 0x3F));
		} else if (c < 0x10000) {
			r[o++] = (char)(0xE0 | (c >> 12));
			r[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
			r[o++] = (char)(0x80 | (c & 0x3F));
		} else {
			r[o++] = (char)(0xF0 | (c >> 18));
			r[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
			r[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
			r[o++] = (char)(0x80 | (c & 0x3F));
		}
	}
	r[o] = 0;
	return r;
}

/* Decodes one UTF-8 sequence at s (n bytes left); returns its length, 0 if invalid, -1 if cut. */
static int utf8_seq(const unsigned char *s, size_t n, uint32_t *cp)
{
	int len, i;
	uint32_t c = s[0];
	if (c < 0x80) { *cp = c; return 1; }
	if (c >= 0xC2 && c <= 0xDF) { len = 2; c &= 0x1F; }
	else if (c >= 0xE0 && c <= 0xEF) { len = 3; c &= 0x0F; }
	else if (c >= 0xF0 && c <= 0xF4) { len = 4; c &= 0x07; }
	else return 0;
	for (i = 1; i < len; i++) {
		if ((size_t)i >= n)
			return -1;
		if ((s[i] & 0xC0) != 0x80)
			return 0;
		c = (c << 6) | (s[i] & 0x3F);
	}
	if ((len == 3 && (c < 0x800 || (c >= 0xD800 && c < 0xE000))) || (len == 4 && (c < 0x10000 || c > 0x10FFFF)))
		return 0;
	*cp = c;
	return len;
}

/* UTF-8 to UTF-16; a byte that is not valid UTF-8 is taken as Latin-1. */
static wchar16 *to16n(const char *s, size_t n, size_t *units)
{
	size_t i = 0, o = 0;
	wchar16 *r = malloc((n + 1) * sizeof(wchar16));
	while (i < n) {
		uint32_t c;
		int len = utf8_seq((const unsigned char *)s + i, n - i, &c);
		if (len <= 0) {
			c = (unsigned char)s[i];
			len = 1;
		}
		i += len;
		if (c >= 0x10000) {
			c -= 0x10000;
			r[o++] = (wchar16)(0xD800 + (c >> 10));
			r[o++] = (wchar16)(0xDC00 + (c & 0x3FF));
		} else {
			r[o++] = (wchar16)c;
		}
	}
	r[o] = 0;
	if (units)
		*units = o;
	return r;
}

static wchar16 *to16(const char *s)
{
	return s ? to16n(s, strlen(s), NULL) : NULL;
}

typedef struct { unsigned char *p; size_t n, cap; } Buf;

static void put(Buf *b, const void *d, size_t n)
{
	if (b->n + n > b->cap) {
		b->cap = (b->n + n) * 2 + 64;
		b->p = realloc(b->p, b->cap);
	}
	memcpy(b->p + b->n, d, n);
	b->n += n;
}

static void put_i32(Buf *b, int32_t v) { put(b, &v, 4); }
static void put_i64(Buf *b, int64_t v) { put(b, &v, 8); }
static void put_u8(Buf *b, unsigned char v) { put(b, &v, 1); }

static void put_wstr(Buf *b, const char *s)
{
	size_t units = 0;
	wchar16 *w = to16n(s ? s : "", s ? strlen(s) : 0, &units);
	put_i32(b, (int32_t)units);
	put(b, w, units * 2);
	free(w);
}

/* Hands the buffer (never empty: it starts with a count) to the caller's allocator and frees it. */
static Error *deliver(Buf *b, AllocFn alloc)
{
	memcpy(alloc((int)b->n), b->p, b->n);
	free(b->p);
	return NULL;
}

static void free_names(char **names, int n)
{
	while (n > 0)
		free(names[--n]);
	free(names);
}

/* Reads an Int32-counted UTF-16LE string from the buffer; NULL when it runs past the end. */
static char *take_wstr(const unsigned char *buf, int64_t size, int64_t *pos)
{
	int32_t n;
	wchar16 *w;
	char *r;
	if (*pos + 4 > size)
		return NULL;
	memcpy(&n, buf + *pos, 4);
	if (n < 0 || *pos + 4 + (int64_t)n * 2 > size)
		return NULL;
	w = malloc(((size_t)n + 1) * 2);
	memcpy(w, buf + *pos + 4, (size_t)n * 2);
	w[n] = 0;
	*pos += 4 + (int64_t)n * 2;
	r = to8(w);
	free(w);
	return r;
}

/* Reads an Int32 count and that many strings; NULL when the buffer runs out first. */
static char **take_list(const unsigned char *buf, int64_t size, int64_t *pos, int *count)
{
	int32_t n = -1;
	int i;
	char **list;
	if (*pos + 4 <= size)
		memcpy(&n, buf + *pos, 4);
	*pos += 4;
	if (n < 0 || n > (size - *pos) / 4)
		return NULL;
	list = calloc(n + 1, sizeof(char *));
	for (i = 0; i < n; i++)
		if (!(list[i] = take_wstr(buf, size, pos))) {
			free_names(list, i);
			return NULL;
		}
	*count = n;
	return list;
}

static int ends_with_ci(const char *s, const char *suffix)
{
	size_t n = strlen(s), m = strlen(suffix);
	return n >= m && strcasecmp(s + n - m, suffix) == 0;
}

static const char *base_name(const char *path)
{
	const char *p = strrchr(path, '/');
	return p && p[1] ? p + 1 : path;
}

static char *join(const char *a, const char *b)
{
	char *r;
	if (!b || !*b)
		return strdup(a);
	if (asprintf(&r, "%s/%s", a, b) < 0)
		return NULL;
	return r;
}

/* Backslashes become slashes and trailing slashes go. */
static char *norm_path(const wchar16 *w)
{
	char *p = to8(w), *c;
	size_t n;
	if (!p)
		return NULL;
	for (c = p; *c; c++)
		if (*c == '\\')
			*c = '/';
	n = strlen(p);
	while (n > 1 && p[n - 1] == '/')
		p[--n] = 0;
	return p;
}

static char *read_all(const char *path, size_t *len)
{
	FILE *f = fopen(path, "rb");
	Buf b = { 0 };
	char chunk[8192];
	size_t n;
	if (!f)
		return NULL;
	while ((n = fread(chunk, 1, sizeof(chunk), f)) > 0)
		put(&b, chunk, n);
	fclose(f);
	put_u8(&b, 0);
	*len = b.n - 1;
	return (char *)b.p;
}

/* ------------------------------------------------------------------ mount plugins */

typedef struct {
	const char *path;           /* host path */
	const char *name;           /* entry name */
	const unsigned char *head;  /* first bytes of a file */
	size_t len;
	int isDir;
} Probe;

typedef int (*DetectFn)(const Probe *p);

static int head_is(const Probe *p, const char *sig, size_t n, size_t off)
{
	return p->len >= off + n && memcmp(p->head + off, sig, n) == 0;
}

static int head_has(const Probe *p, const char *needle)
{
	return memmem(p->head, p->len, needle, strlen(needle)) != NULL;
}

/* "From:" as a header line before the blank line that ends the headers */
static int has_from_header(const Probe *p)
{
	size_t i = 0;
	while (i < p->len) {
		if (p->len - i >= 5 && strncasecmp((const char *)p->head + i, "From:", 5) == 0)
			return 1;
		if (p->head[i] == '\n' || (p->head[i] == '\r' && i + 1 < p->len && p->head[i + 1] == '\n'))
			return 0;
		while (i < p->len && p->head[i] != '\n')
			i++;
		i++;
	}
	return 0;
}

static int is_sub_dir(const char *dir, const char *sub)
{
	struct stat st;
	char *p = join(dir, sub);
	int r = stat(p, &st) == 0 && S_ISDIR(st.st_mode);
	free(p);
	return r;
}

/* Archive files named YYYYMMDD-user.dat */
static int det_yahoo(const Probe *p)
{
	int i;
	if (p->isDir || strlen(p->name) < 14 || p->name[8] != '-' || !ends_with_ci(p->name, ".dat"))
		return 0;
	for (i = 0; i < 8; i++)
		if (p->name[i] < '0' || p->name[i] > '9')
			return 0;
	return 1;
}

static int det_skype(const Probe *p)
{
	return !p->isDir && strcasecmp(p->name, "main.db") == 0 && head_is(p, "SQLite format 3", 16, 0);
}

static int det_icq03b(const Probe *p) { return !p->isDir && ends_with_ci(p->name, ".fdt"); }
static int det_icq99(const Probe *p) { return !p->isDir && ends_with_ci(p->name, ".idx"); }
static int det_icq6(const Probe *p) { return !p->isDir && strcasecmp(p->name, "Messages.qdb") == 0; }

static int det_icq7(const Probe *p)
{
	return !p->isDir && strcasecmp(p->name, "Messages.db") == 0 && head_is(p, "SQLite format 3", 16, 0);
}

static int det_miranda(const Probe *p)
{
	return !p->isDir && ends_with_ci(p->name, ".dat") && head_is(p, "Miranda ICQ DB", 14, 0);
}

static int det_hello(const Probe *p)
{
	return !p->isDir && ends_with_ci(p->name, ".xml") && head_has(p, "<HelloHistory");
}

static int det_trillian(const Probe *p)
{
	return !p->isDir && ends_with_ci(p->name, ".log") && head_is(p, "Session Start (", 15, 0);
}

static int det_msn(const Probe *p)
{
	return !p->isDir && ends_with_ci(p->name, ".xml") && head_has(p, "<Log FirstSessionID=");
}

static int det_aol(const Probe *p) { return !p->isDir && ends_with_ci(p->name, ".pfc"); }

/* an ESE database: the signature 0x89ABCDEF after the header checksum */
static int det_edb(const Probe *p)
{
	return !p->isDir && ends_with_ci(p->name, ".edb") && head_is(p, "\xEF\xCD\xAB\x89", 4, 4);
}

static int det_gw(const Probe *p) { return !p->isDir && strcasecmp(p->name, "ngwguard.db") == 0; }

static int det_nsf(const Probe *p)
{
	return !p->isDir && (ends_with_ci(p->name, ".nsf") || ends_with_ci(p->name, ".ntf")) && head_is(p, "\x1A\x00", 2, 0);
}

static int det_pst(const Probe *p)
{
	return !p->isDir && (ends_with_ci(p->name, ".pst") || ends_with_ci(p->name, ".ost")) && head_is(p, "!BDN", 4, 0);
}

static int det_eml(const Probe *p) { return !p->isDir && ends_with_ci(p->name, ".eml") && has_from_header(p); }

/* the first line holds the byte count of the message that follows */
static int det_emx(const Probe *p)
{
	size_t i = 0;
	if (p->isDir || !ends_with_ci(p->name, ".emlx"))
		return 0;
	while (i < p->len && p->head[i] >= '0' && p->head[i] <= '9')
		i++;
	return i > 0 && i < p->len && (p->head[i] == '\n' || p->head[i] == '\r' || p->head[i] == ' ');
}

/* a folder holding cur, new and tmp, or a message file named "<unique>:2,<flags>" */
static int det_maildir(const Probe *p)
{
	if (p->isDir)
		return is_sub_dir(p->path, "cur") && is_sub_dir(p->path, "new") && is_sub_dir(p->path, "tmp");
	return strstr(p->name, ":2,") != NULL;
}

static int det_winmail(const Probe *p) { return !p->isDir && ends_with_ci(p->name, ".MSMessageStore"); }

typedef struct {
	const char *id, *description, *storageType;
	int type, mountLevel, dualMount, category;
	DetectFn detect;
	long live, total;   /* bytes this plugin's storages hold now, and have ever taken */
} Plugin;

static Plugin plugins[] = {
	{ "yahoo_import", "Yahoo Messenger archives (YYYYMMDD-user.dat)", "chat/yahoo", 0x101, 0, 0, CAT_CHAT, det_yahoo },
	{ "skype_import", "Skype history database (main.db)", "chat/skype", 0x102, 0, 1, CAT_CHAT, det_skype },
	{ "icq03bImport", "ICQ 2003b message base (*.fdt)", "chat/icq", 0x103, 0, 0, CAT_CHAT, det_icq03b },
	{ "icq_1999-2003a_import", "ICQ 1999-2003a database (*.idx, *.dat)", "chat/icq", 0x104, 0, 0, CAT_CHAT, det_icq99 },
	{ "icq6Import", "ICQ 6 history (Messages.qdb)", "chat/icq", 0x105, 0, 0, CAT_CHAT, det_icq6 },
	{ "icq7Import", "ICQ 7 history (Messages.db)", "chat/icq", 0x106, 0, 0, CAT_CHAT, det_icq7 },
	{ "miranda_import", "Miranda IM profile (*.dat)", "chat/miranda", 0x107, 0, 0, CAT_CHAT, det_miranda },
	{ "hello_import", "Hello chat history (*.xml)", "chat/hello", 0x108, 0, 0, CAT_CHAT, det_hello },
	{ "trillian_import", "Trillian logs (*.log)", "chat/trillian", 0x109, 0, 0, CAT_CHAT, det_trillian },
	{ "msnImport", "MSN Messenger history (*.xml)", "chat/msn", 0x10A, 0, 0, CAT_CHAT, det_msn },
	{ "aol_import", "AOL personal filing cabinet (*.pfc)", "mail/aol", 0x201, 0, 0, CAT_MAIL, det_aol },
	{ "edb_import", "Exchange database (*.edb)", "mail/edb", 0x202, 0, 1, CAT_MAIL, det_edb },
	{ "gw_import", "GroupWise post office (ngwguard.db)", "mail/groupwise", 0x203, 1, 0, CAT_MAIL, det_gw },
	{ "nsf_import", "Lotus Notes database (*.nsf)", "mail/nsf", 0x204, 0, 1, CAT_MAIL, det_nsf },
	{ "pst_import", "Outlook data file (*.pst, *.ost)", "mail/pst", 0x205, 0, 1, CAT_MAIL, det_pst },
	{ "eml_plugin", "Mail message (*.eml)", "mail/eml", 0x206, 0, 0, CAT_MAIL, det_eml },
	{ "emx_plugin", "Apple Mail message (*.emlx)", "mail/emlx", 0x207, 0, 0, CAT_MAIL, det_emx },
	{ "maildir_plugin", "Maildir folder (cur, new, tmp)", "mail/maildir", 0x208, 1, 0, CAT_MAIL, det_maildir },
	{ "windows_mail_plugin", "Windows Mail store (*.MSMessageStore)", "mail/windows_mail", 0x209, 0, 0, CAT_MAIL, det_winmail },
};

#define PLUGIN_COUNT ((int)(sizeof(plugins) / sizeof(plugins[0])))

static int find_plugin(const char *id)
{
	int i;
	for (i = 0; id && i < PLUGIN_COUNT; i++)
		if (strcmp(plugins[i].id, id) == 0)
			return i;
	return -1;
}

static void plugin_account(int plugin, long bytes)
{
	if (plugin < 0)
		return;
	__sync_fetch_and_add(&plugins[plugin].live, bytes);
	if (bytes > 0)
		__sync_fetch_and_add(&plugins[plugin].total, bytes);
}

/* Fills a probe for a host file (or folder); head must hold HEAD_SIZE bytes. */
static int probe_path(Probe *p, const char *path, unsigned char *head)
{
	struct stat st;
	memset(p, 0, sizeof(*p));
	if (stat(path, &st) != 0)
		return 0;
	p->path = path;
	p->name = base_name(path);
	p->head = head;
	p->isDir = S_ISDIR(st.st_mode);
	if (S_ISREG(st.st_mode)) {
		int fd = open(path, O_RDONLY);
		ssize_t n = fd >= 0 ? read(fd, head, HEAD_SIZE) : -1;
		p->len = n > 0 ? (size_t)n : 0;
		if (fd >= 0)
			close(fd);
	}
	return 1;
}

/* A file source is accepted when the detector takes it; a folder when it or a file directly
   in it is taken. */
static int source_accepted(const char *path, int plugin)
{
	unsigned char head[HEAD_SIZE];
	Probe p;
	DIR *d;
	struct dirent *de;
	int found = 0;
	if (!probe_path(&p, path, head))
		return 0;
	if (plugins[plugin].detect(&p))
		return 1;
	if (!p.isDir || !(d = opendir(path)))
		return 0;
	while (!found && (de = readdir(d))) {
		char *child = join(path, de->d_name);
		Probe c;
		if (probe_path(&c, child, head) && !c.isDir)
			found = plugins[plugin].detect(&c);
		free(child);
	}
	closedir(d);
	return found;
}

/* ------------------------------------------------------------------ connection and helpers */

typedef struct { Obj h; } Processor;
typedef struct { Obj h; Processor storage, agent, detectors, exporter; } Connection;
typedef struct { Obj h; } Context;
typedef struct { Obj h; FoundFn found; ProgressFn progress; FinishedFn finished; } Observer;
typedef struct { Obj h; } Container;

/* A connection lives as long as the process. */
EXPORT Error *Connect_IConnection(const wchar16 *address, int port, void **out)
{
	unsigned char addr[16];
	char *a = to8(address);
	Connection *c;
	Error *e = NULL;
	if (!a || (inet_pton(AF_INET, a, addr) != 1 && inet_pton(AF_INET6, a, addr) != 1) || port <= 0 || port > 65535)
		e = fail(E_OPEN_FAILED, "cannot connect to '%s' port %d: not an address", a ? a : "", port);
	free(a);
	if (e)
		return e;
	c = calloc(1, sizeof(Connection));
	c->h.kind = K_CONNECTION;
	c->storage.h.kind = K_STORAGE_PROC;
	c->agent.h.kind = K_AGENT_PROC;
	c->detectors.h.kind = K_DETECTORS;
	c->exporter.h.kind = K_EXPORT_PROC;
	*out = c;
	return NULL;
}

/* which: 0 storage processor, 1 agent info processor, 2 stream detectors manager, 3 export processor;
   they live as long as their connection */
EXPORT Error *GetProcessor_IConnection(Connection *c, int which, void **out)
{
	CHECK(c, K_CONNECTION);
	switch (which) {
	case 0: *out = &c->storage; break;
	case 1: *out = &c->agent; break;
	case 2: *out = &c->detectors; break;
	case 3: *out = &c->exporter; break;
	default: return fail(E_NOT_SUPPORTED, "no processor %d", which);
	}
	return NULL;
}

EXPORT Error *Create_IUserContext(Connection *c, void **out)
{
	Context *x;
	CHECK(c, K_CONNECTION);
	x = calloc(1, sizeof(Context));
	x->h.kind = K_CONTEXT;
	*out = x;
	return NULL;
}

EXPORT Error *Create_IStorageContainer(void **out)
{
	Container *x = calloc(1, sizeof(Container));
	x->h.kind = K_CONTAINER;
	*out = x;
	return NULL;
}

/* an EnumObserver (of an enumeration, a direct export or an export session); its callbacks come
   with Advise */
EXPORT Error *Create_IObserver(void **out)
{
	Observer *o = calloc(1, sizeof(Observer));
	o->h.kind = K_OBSERVER;
	*out = o;
	return NULL;
}

EXPORT Error *Advise_IObserver(Observer *o, FoundFn found, ProgressFn progress, FinishedFn finished)
{
	CHECK(o, K_OBSERVER);
	o->found = found;
	o->progress = progress;
	o->finished = finished;
	return NULL;
}

static void notify_finished(Observer *o, int status)
{
	if (o && o->h.kind == K_OBSERVER)
		o->finished(status);
}

/* Reports stage 0, current of total; returns 0 when the observer asks to stop. */
static int notify_progress(Observer *o, int64_t current, int64_t total)
{
	int cont = 1;
	Buf b = { 0 };
	if (!o || o->h.kind != K_OBSERVER)
		return 1;
	put_i32(&b, 0);
	put_i64(&b, current);
	put_i64(&b, total);
	o->progress(b.p, (int)b.n, &cont);
	free(b.p);
	return cont;
}

/* ------------------------------------------------------------------ skip list */

static char **skipped;
static int skippedCount;
static pthread_mutex_t skipLock = PTHREAD_MUTEX_INITIALIZER;

static int is_skipped(const char *path)
{
	int i, r = 0;
	pthread_mutex_lock(&skipLock);
	for (i = 0; i < skippedCount && !r; i++)
		r = strcmp(skipped[i], path) == 0;
	pthread_mutex_unlock(&skipLock);
	return r;
}

/* buffer: Int32 count, then the host paths of the storages to skip; replace drops the paths
   kept so far, else the new ones join them. */
EXPORT Error *SetSkipList_IAgentInfoProcessor(Processor *self, int replace, const unsigned char *buffer, int64_t size)
{
	int n, i;
	int64_t pos = 0;
	char **paths;
	CHECK(self, K_AGENT_PROC);
	if (!(paths = take_list(buffer, size, &pos, &n)))
		return fail(E_FAILED, "skip list: bad buffer");
	pthread_mutex_lock(&skipLock);
	while (replace && skippedCount > 0)
		free(skipped[--skippedCount]);
	skipped = realloc(skipped, sizeof(char *) * (skippedCount + n + 1));
	for (i = 0; i < n; i++)
		skipped[skippedCount++] = paths[i];
	pthread_mutex_unlock(&skipLock);
	free(paths);
	return NULL;
}

/* ------------------------------------------------------------------ storages */

typedef struct {
	Obj h;
	char *path;   /* host path of the entry (for a leaf: the descriptor path less ".p2c") */
	char *desc;   /* descriptor path or NULL */
	char *name, *type;
	int isDir, isFile, plugin;
	long bytes;
} Storage;

typedef struct {
	Obj h;
	int fd;
	unsigned char *mem;
	int64_t len, pos;
	char *name;
} Stream;

/* Calls fn for each item line of a descriptor (key, value type or NULL, value); stops on non-zero. */
typedef int (*LineFn)(void *arg, const char *key, const char *vtype, const char *value);

static int desc_lines(const char *desc, LineFn fn, void *arg)
{
	size_t len;
	char *text = desc ? read_all(desc, &len) : NULL, *save = NULL, *line;
	int r = 0;
	if (!text)
		return 0;
	for (line = strtok_r(text, "\n", &save); line && !r; line = strtok_r(NULL, "\n", &save)) {
		size_t n = strlen(line);
		char *eq, *colon;
		while (n && (line[n - 1] == '\r' || line[n - 1] == ' '))
			line[--n] = 0;
		if (!n || line[0] == '#')
			continue;
		eq = strchr(line, '=');
		colon = strchr(line, ':');
		if (!eq)
			continue;
		if (colon && colon < eq) {
			*colon = 0;
			*eq = 0;
			r = fn(arg, line, colon + 1, eq + 1);
		} else {
			*eq = 0;
			r = fn(arg, line, NULL, eq + 1);
		}
	}
	free(text);
	return r;
}

static int header_line(void *arg, const char *key, const char *vtype, const char *value)
{
	Storage *s = arg;
	if (vtype)
		return 0;
	if (strcmp(key, "type") == 0) {
		free(s->type);
		s->type = strdup(value);
	} else if (strcmp(key, "name") == 0) {
		free(s->name);
		s->name = strdup(value);
	}
	return 0;
}

static Storage *storage_make(const char *path, int plugin, const char *defaultType)
{
	struct stat st;
	Storage *s;
	char *desc;
	int exists = stat(path, &st) == 0;
	if (asprintf(&desc, "%s.p2c", path) < 0)
		return NULL;
	if (stat(desc, &(struct stat){ 0 }) != 0) {
		free(desc);
		desc = NULL;
		if (!exists)
			return NULL;
	}
	s = calloc(1, sizeof(Storage));
	s->h.kind = K_STORAGE;
	s->path = strdup(path);
	s->desc = desc;
	s->isDir = exists && S_ISDIR(st.st_mode);
	s->isFile = exists && !s->isDir;
	s->plugin = plugin;
	desc_lines(desc, header_line, s);
	if (!s->name)
		s->name = strdup(base_name(path));
	if (!s->type)
		s->type = strdup(defaultType ? defaultType : (s->isDir ? "Folder" : "File"));
	s->bytes = (long)(sizeof(Storage) + strlen(s->path) * 2 + strlen(s->name) + strlen(s->type) + 8);
	plugin_account(plugin, s->bytes);
	return s;
}

static int cmp_names(const void *a, const void *b)
{
	return strcmp(*(char *const *)a, *(char *const *)b);
}

/* Entry names of the children, in ordinal order; descriptors with a companion and skipped
   storages are left out. */
static int list_children(Storage *s, char ***out)
{
	DIR *d;
	struct dirent *de;
	char **names = NULL;
	int n = 0, cap = 0;
	*out = NULL;
	if (!s->isDir || !(d = opendir(s->path)))
		return 0;
	while ((de = readdir(d))) {
		char *name;
		if (strcmp(de->d_name, ".") == 0 || strcmp(de->d_name, "..") == 0)
			continue;
		name = strdup(de->d_name);
		if (strlen(name) > 4 && strcmp(name + strlen(name) - 4, ".p2c") == 0) {
			char *companion;
			name[strlen(name) - 4] = 0;
			companion = join(s->path, name);
			if (access(companion, F_OK) == 0) {
				free(name);
				name = NULL;
			}
			free(companion);
		}
		if (name) {
			char *p = join(s->path, name);
			if (is_skipped(p)) {
				free(name);
				name = NULL;
			}
			free(p);
		}
		if (!name)
			continue;
		if (n == cap)
			names = realloc(names, sizeof(char *) * (cap = cap * 2 + 16));
		names[n++] = name;
	}
	closedir(d);
	qsort(names, n, sizeof(char *), cmp_names);
	*out = names;
	return n;
}

static Storage *storage_child(Storage *s, const char *name)
{
	char **names;
	int n = list_children(s, &names), i;
	Storage *r = NULL;
	for (i = 0; i < n && !r; i++)
		if (strcasecmp(names[i], name) == 0) {
			char *p = join(s->path, names[i]);
			r = storage_make(p, s->plugin, NULL);
			free(p);
		}
	for (i = 0; i < n && !r; i++) {
		char *p = join(s->path, names[i]);
		r = storage_make(p, s->plugin, NULL);
		free(p);
		if (r && strcasecmp(r->name, name) != 0) {
			Release_IUnknown((Obj *)r);
			r = NULL;
		}
	}
	free_names(names, n);
	return r;
}

EXPORT Error *GetFolderStorage_IStorage(Context *ctx, const wchar16 *path, void **out)
{
	char *p = norm_path(path);
	Storage *s = p ? storage_make(p, -1, NULL) : NULL;
	Error *e = s ? NULL : fail(E_OPEN_FAILED, "cannot open '%s': no such file or folder", p ? p : "");
	free(p);
	*out = s;
	return e;
}

EXPORT Error *GetString_IStorage(Storage *s, int which, StringFn receiver)
{
	wchar16 *w;
	CHECK(s, K_STORAGE);
	w = to16(which == 0 ? s->name : which == 1 ? s->type : s->path);
	receiver(w);
	free(w);
	return NULL;
}

EXPORT Error *GetInfo_IStorage(Storage *s, int *variantType)
{
	CHECK(s, K_STORAGE);
	*variantType = s->isDir ? 0 : 1;
	return NULL;
}

EXPORT Error *EnumStorages_IStorage(Storage *s, Observer *o)
{
	char **names;
	int n, i, cont = 1;
	CHECK(s, K_STORAGE);
	CHECK(o, K_OBSERVER);
	n = list_children(s, &names);
	for (i = 0; i < n && cont; i++) {
		char *p = join(s->path, names[i]);
		Storage *child = storage_make(p, s->plugin, NULL);
		free(p);
		if (child)
			o->found(child, &cont);
		if (cont)
			cont = notify_progress(o, i + 1, n);
	}
	free_names(names, n);
	notify_finished(o, cont ? ST_OK : ST_CANCELLED);
	return NULL;
}

EXPORT Error *OpenStorage_IStorage(Storage *s, const wchar16 *name, void **out)
{
	char *n;
	CHECK(s, K_STORAGE);
	n = to8(name);
	*out = n ? storage_child(s, n) : NULL;
	free(n);
	return NULL;
}

EXPORT Error *Clone_IStorage(Storage *s, void **out)
{
	Storage *c;
	CHECK(s, K_STORAGE);
	c = calloc(1, sizeof(Storage));
	*c = *s;
	c->path = strdup(s->path);
	c->desc = s->desc ? strdup(s->desc) : NULL;
	c->name = strdup(s->name);
	c->type = strdup(s->type);
	plugin_account(c->plugin, c->bytes);
	*out = c;
	return NULL;
}

/* ---- value streams */

enum { V_STRING = 0, V_INT, V_LONG, V_UINT, V_BOOL, V_DOUBLE, V_DATE, V_BINARY };
static const char *vtypes[] = { "string", "int", "long", "uint", "bool", "double", "date", "binary" };

static int hex_digit(char c)
{
	if (c >= '0' && c <= '9') return c - '0';
	if (c >= 'a' && c <= 'f') return c - 'a' + 10;
	if (c >= 'A' && c <= 'F') return c - 'A' + 10;
	return -1;
}

/* Decodes hex (spaces allowed); returns the byte count or -1. */
static long hex_decode(const char *s, unsigned char *out)
{
	long n = 0;
	while (*s) {
		int hi, lo;
		if (*s == ' ') { s++; continue; }
		hi = hex_digit(s[0]);
		lo = hi < 0 ? -1 : hex_digit(s[1]);
		if (lo < 0)
			return -1;
		out[n++] = (unsigned char)(hi * 16 + lo);
		s += 2;
	}
	return n;
}

/* days since 1970-01-01 of a proleptic Gregorian date */
static int64_t days_from_civil(int64_t y, int m, int d)
{
	int64_t era, yoe, doy, doe;
	y -= m <= 2;
	era = (y >= 0 ? y : y - 399) / 400;
	yoe = y - era * 400;
	doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1;
	doe = yoe * 365 + yoe / 4 - yoe / 100 + doy;
	return era * 146097 + doe - 719468;
}

typedef struct { Buf *b; int count; Error *err; const char *desc; } ValuesArg;

static int value_line(void *arg, const char *key, const char *vtype, const char *value)
{
	ValuesArg *a = arg;
	Buf *b = a->b;
	int t;
	if (!vtype)
		return 0;
	for (t = 0; t <= V_BINARY; t++)
		if (strcmp(vtype, vtypes[t]) == 0)
			break;
	if (t > V_BINARY) {
		a->err = fail(E_FAILED, "%s: stream '%s' has an unknown value type '%s'", a->desc, key, vtype);
		return 1;
	}
	put_wstr(b, key);
	put_u8(b, (unsigned char)t);
	switch (t) {
	case V_STRING: put_wstr(b, value); break;
	case V_INT: put_i32(b, (int32_t)strtol(value, NULL, 0)); break;
	case V_LONG: put_i64(b, (int64_t)strtoll(value, NULL, 0)); break;
	case V_UINT: put_i32(b, (int32_t)(uint32_t)strtoul(value, NULL, 0)); break;
	case V_BOOL: put_u8(b, strcasecmp(value, "true") == 0 || strcmp(value, "1") == 0 || strcasecmp(value, "yes") == 0); break;
	case V_DOUBLE: { double d = strtod(value, NULL); put(b, &d, 8); break; }
	case V_DATE: {
		int y = 0, mo = 0, d = 0, h = 0, mi = 0, s = 0;
		int64_t secs;
		if (sscanf(value, "%d-%d-%d %d:%d:%d", &y, &mo, &d, &h, &mi, &s) < 3 || mo < 1 || mo > 12 || d < 1 || d > 31) {
			a->err = fail(E_FAILED, "%s: stream '%s' has a bad date '%s' (yyyy-MM-dd HH:mm:ss)", a->desc, key, value);
			return 1;
		}
		secs = days_from_civil(y, mo, d) * 86400 + h * 3600 + mi * 60 + s;
		put_i64(b, (secs + 11644473600LL) * 10000000LL);   /* FILETIME */
		break;
	}
	case V_BINARY: {
		unsigned char *bytes = malloc(strlen(value) / 2 + 1);
		long n = hex_decode(value, bytes);
		if (n < 0) {
			free(bytes);
			a->err = fail(E_FAILED, "%s: stream '%s' has bad hex", a->desc, key);
			return 1;
		}
		put_i32(b, (int32_t)n);
		put(b, bytes, n);
		free(bytes);
		break;
	}
	}
	a->count++;
	return 0;
}

EXPORT Error *GetStreamValues_IStorage(Storage *s, AllocFn alloc)
{
	Buf b = { 0 };
	ValuesArg a = { &b, 0, NULL, NULL };
	CHECK(s, K_STORAGE);
	a.desc = s->desc;
	put_i32(&b, 0);
	desc_lines(s->desc, value_line, &a);
	if (a.err) {
		free(b.p);
		return a.err;
	}
	memcpy(b.p, &a.count, 4);
	return deliver(&b, alloc);
}

typedef struct { Buf *b; int count; const char *find; char *value; int vtype; } NamesArg;

static int name_line(void *arg, const char *key, const char *vtype, const char *value)
{
	NamesArg *a = arg;
	char *at = NULL;
	if (!vtype && strcmp(key, "stream") == 0 && (at = strchr(value, '@'))) {
		*at = 0;
		key = value;
		value = at + 1;
	} else if (!vtype) {
		return 0;
	}
	if (a->find) {
		if (strcmp(a->find, key) != 0)
			return 0;
		a->value = strdup(value);
		a->vtype = at ? -1 : (strcmp(vtype, "binary") == 0 ? V_BINARY : V_STRING);
		return 1;
	}
	put_wstr(a->b, key);
	a->count++;
	return 0;
}

EXPORT Error *GetStreamNames_IStorage(Storage *s, AllocFn alloc)
{
	Buf b = { 0 };
	NamesArg a = { &b, 0, NULL, NULL, 0 };
	CHECK(s, K_STORAGE);
	put_i32(&b, 0);
	desc_lines(s->desc, name_line, &a);
	if (s->isFile) {
		put_wstr(&b, "binary_file");
		a.count++;
	}
	memcpy(b.p, &a.count, 4);
	return deliver(&b, alloc);
}

static Stream *stream_new(const char *name)
{
	Stream *st = calloc(1, sizeof(Stream));
	st->h.kind = K_STREAM;
	st->fd = -1;
	st->name = strdup(name);
	return st;
}

static Error *stream_file(const char *path, const char *name, void **out)
{
	struct stat st;
	Stream *r;
	int fd = open(path, O_RDONLY);
	if (fd < 0)
		return fail_errno("cannot open", path);
	fstat(fd, &st);
	r = stream_new(name);
	r->fd = fd;
	r->len = st.st_size;
	*out = r;
	return NULL;
}

/* A data stream reads a host file; a value stream reads its value (text, or the bytes of a
   binary value). */
EXPORT Error *OpenStream_IStorage(Storage *s, const wchar16 *name, void **out)
{
	char *n;
	NamesArg a = { NULL, 0, NULL, NULL, 0 };
	Error *e = NULL;
	CHECK(s, K_STORAGE);
	*out = NULL;
	a.find = n = to8(name);
	if (!n)
		return NULL;
	if (strcmp(n, "binary_file") == 0 && s->isFile) {
		e = stream_file(s->path, base_name(s->path), out);
	} else if (desc_lines(s->desc, name_line, &a) && a.value) {
		if (a.vtype < 0) {
			/* the file is named relative to the descriptor's folder */
			char *p = malloc(strlen(s->desc) + strlen(a.value) + 1);
			sprintf(p, "%.*s%s", (int)(base_name(s->desc) - s->desc), s->desc, a.value);
			e = stream_file(p, base_name(p), out);
			free(p);
		} else {
			Stream *st = stream_new(n);
			st->mem = malloc(strlen(a.value) + 1);
			st->len = a.vtype == V_BINARY ? hex_decode(a.value, st->mem) : (int64_t)strlen(a.value);
			if (a.vtype != V_BINARY)
				memcpy(st->mem, a.value, st->len);
			if (st->len < 0)
				st->len = 0;
			*out = st;
		}
	}
	free(a.value);
	free(n);
	return e;
}

/* ------------------------------------------------------------------ streams */

static int64_t stream_pread(Stream *st, unsigned char *buf, int64_t count, int64_t pos)
{
	if (pos >= st->len || count <= 0)
		return 0;
	if (count > st->len - pos)
		count = st->len - pos;
	if (st->mem) {
		memcpy(buf, st->mem + pos, count);
		return count;
	}
	return pread(st->fd, buf, count, pos);
}

EXPORT Error *GetLength_IStream(Stream *st, int64_t *length)
{
	CHECK(st, K_STREAM);
	*length = st->len;
	return NULL;
}

EXPORT Error *Read_IStream(Stream *st, unsigned char *buffer, int offset, int count, int *read)
{
	int64_t n;
	CHECK(st, K_STREAM);
	n = stream_pread(st, buffer + offset, count, st->pos);
	if (n < 0)
		return fail_errno("cannot read", st->name);
	st->pos += n;
	*read = (int)n;
	return NULL;
}

EXPORT Error *Seek_IStream(Stream *st, int64_t position)
{
	CHECK(st, K_STREAM);
	if (position < 0)
		return fail(E_FAILED, "cannot seek '%s' to %lld", st->name, (long long)position);
	st->pos = position;
	return NULL;
}

/* ------------------------------------------------------------------ detectors */

EXPORT Error *GetPluginMapData_IStreamDetectorsManager(Processor *self, AllocFn alloc)
{
	Buf b = { 0 };
	int i;
	CHECK(self, K_DETECTORS);
	put_i32(&b, PLUGIN_COUNT);
	for (i = 0; i < PLUGIN_COUNT; i++) {
		put_i32(&b, plugins[i].type);
		put_wstr(&b, plugins[i].id);
		put_i32(&b, plugins[i].mountLevel);
		put_u8(&b, (unsigned char)plugins[i].dualMount);
	}
	return deliver(&b, alloc);
}

EXPORT Error *DetectStream_IStreamDetectorsManager(Processor *self, Stream *st, AllocFn alloc)
{
	unsigned char head[HEAD_SIZE];
	Probe p;
	Buf ids = { 0 }, cats = { 0 };
	int i, n = 0;
	int64_t len;
	CHECK(self, K_DETECTORS);
	CHECK(st, K_STREAM);
	len = stream_pread(st, head, HEAD_SIZE, 0);
	memset(&p, 0, sizeof(p));
	p.path = p.name = st->name;
	p.head = head;
	p.len = len > 0 ? (size_t)len : 0;
	for (i = 0; i < PLUGIN_COUNT; i++)
		if (plugins[i].detect(&p)) {
			put_i32(&ids, plugins[i].type);
			put_u8(&cats, (unsigned char)plugins[i].category);
			n++;
		}
	{
		Buf b = { 0 };
		put_i32(&b, n);
		if (n)
			put(&b, ids.p, ids.n);
		put_i32(&b, n);
		if (n)
			put(&b, cats.p, cats.n);
		free(ids.p);
		free(cats.p);
		return deliver(&b, alloc);
	}
}

EXPORT Error *DetectEncoding_IStreamDetectorsManager(Processor *self, Stream *st, StringFn receiver)
{
	unsigned char *buf;
	int64_t n, i = 0, j, zeros[2] = { 0, 0 };
	const char *name = "utf-8";
	wchar16 *w;
	CHECK(self, K_DETECTORS);
	CHECK(st, K_STREAM);
	buf = malloc(ENCODING_WINDOW);
	n = stream_pread(st, buf, ENCODING_WINDOW, 0);
	for (j = 0; j < n; j++)
		zeros[j % 2] += buf[j] == 0;   /* UTF-16 text without a BOM has its zeros on one side only */
	if (n >= 3 && buf[0] == 0xEF && buf[1] == 0xBB && buf[2] == 0xBF) {
		name = "utf-8";
	} else if (n >= 2 && buf[0] == 0xFF && buf[1] == 0xFE) {
		name = "utf-16le";
	} else if (n >= 2 && buf[0] == 0xFE && buf[1] == 0xFF) {
		name = "utf-16be";
	} else if (zeros[1] && !zeros[0]) {
		name = "utf-16le";
	} else if (zeros[0] && !zeros[1]) {
		name = "utf-16be";
	} else {
		while (i < n) {
			uint32_t c;
			int len = utf8_seq(buf + i, n - i, &c);
			if (len < 0 && n == ENCODING_WINDOW)
				break;   /* a sequence cut by the window's end */
			if (len <= 0) {
				name = "windows-1252";
				break;
			}
			i += len;
		}
	}
	free(buf);
	w = to16(name);
	receiver(w);
	free(w);
	return NULL;
}

/* ------------------------------------------------------------------ storage processor */

EXPORT Error *MountSource_IStorageProcessor(Processor *self, Context *ctx, const wchar16 *source, int sourceType,
	const wchar16 *pluginId, void **out)
{
	char *path, *id;
	int plugin;
	Error *e = NULL;
	CHECK(self, K_STORAGE_PROC);
	path = norm_path(source);
	id = to8(pluginId);
	plugin = find_plugin(id);
	*out = NULL;
	if (!path || access(path, F_OK) != 0)
		e = fail(E_OPEN_FAILED, "cannot mount '%s': no such file or folder", path ? path : "");
	else if (id && plugin < 0)
		e = fail(E_NOT_SUPPORTED, "no mount plugin '%s'", id);
	else if (id && !source_accepted(path, plugin))
		e = fail(E_NOT_SUPPORTED, "plugin '%s' does not accept '%s'", id, path);
	else
		*out = storage_make(path, plugin, plugin >= 0 ? plugins[plugin].storageType : NULL);
	free(path);
	free(id);
	return e;
}

EXPORT Error *CanMountSource_IStorageProcessor(Processor *self, Context *ctx, const wchar16 *source, int sourceType,
	const wchar16 *pluginId, int *result)
{
	char *path, *id;
	int plugin;
	CHECK(self, K_STORAGE_PROC);
	path = norm_path(source);
	id = to8(pluginId);
	plugin = find_plugin(id);
	*result = path && plugin >= 0 && source_accepted(path, plugin);
	free(path);
	free(id);
	return NULL;
}

EXPORT Error *GetPluginIdSource_IStorageProcessor(Processor *self, Context *ctx, const wchar16 *source, int sourceType,
	StringFn receiver)
{
	char *path;
	Error *e = NULL;
	int i;
	CHECK(self, K_STORAGE_PROC);
	path = norm_path(source);
	if (!path || access(path, F_OK) != 0) {
		e = fail(E_OPEN_FAILED, "cannot open '%s': no such file or folder", path ? path : "");
	} else {
		for (i = 0; i < PLUGIN_COUNT && !source_accepted(path, i); i++)
			;
		if (i < PLUGIN_COUNT) {
			wchar16 *w = to16(plugins[i].id);
			receiver(w);
			free(w);
		} else {
			e = fail(E_NOT_SUPPORTED, "no plugin detects '%s'", path);
		}
	}
	free(path);
	return e;
}

EXPORT Error *GetPluginsInfo_IAgentInfoProcessor(Processor *self, AllocFn alloc)
{
	Buf b = { 0 };
	int i;
	CHECK(self, K_AGENT_PROC);
	put_i32(&b, PLUGIN_COUNT);
	for (i = 0; i < PLUGIN_COUNT; i++) {
		long live = plugins[i].live;
		put_wstr(&b, plugins[i].id);
		put_wstr(&b, plugins[i].description);
		put_i64(&b, live);
		put_i64(&b, plugins[i].total - live);
		put_i64(&b, (int64_t)(intptr_t)&plugins[i].live);
	}
	return deliver(&b, alloc);
}

/* ------------------------------------------------------------------ export */

static Error *make_dirs(const char *path)
{
	char *p = strdup(path), *c;
	struct stat st;
	Error *e = NULL;
	for (c = p + 1; !e; c++) {
		char keep = *c;
		if (keep != '/' && keep != 0)
			continue;
		*c = 0;
		if (mkdir(p, 0755) != 0 && (errno != EEXIST || stat(p, &st) != 0 || !S_ISDIR(st.st_mode))) {
			if (errno == EEXIST)
				errno = ENOTDIR;
			e = fail_errno("cannot write", p);
		}
		*c = keep;
		if (!keep)
			break;
	}
	free(p);
	return e;
}

static Error *copy_tree(const char *src, const char *dst)
{
	struct stat st;
	Error *e = NULL;
	if (lstat(src, &st) != 0)
		return fail_errno("cannot read", src);
	if (S_ISDIR(st.st_mode)) {
		DIR *d;
		struct dirent *de;
		if (mkdir(dst, 0755) != 0 && errno != EEXIST)
			return fail_errno("cannot write", dst);
		if (!(d = opendir(src)))
			return fail_errno("cannot read", src);
		while (!e && (de = readdir(d))) {
			char *s, *t;
			if (strcmp(de->d_name, ".") == 0 || strcmp(de->d_name, "..") == 0)
				continue;
			s = join(src, de->d_name);
			t = join(dst, de->d_name);
			e = copy_tree(s, t);
			free(s);
			free(t);
		}
		closedir(d);
	} else if (S_ISREG(st.st_mode)) {
		char chunk[65536];
		ssize_t n = 0;
		int in = open(src, O_RDONLY), out;
		if (in < 0)
			return fail_errno("cannot read", src);
		out = open(dst, O_WRONLY | O_CREAT | O_TRUNC, 0644);
		if (out < 0) {
			e = fail_errno("cannot write", dst);
			close(in);
			return e;
		}
		while (!e && (n = read(in, chunk, sizeof(chunk))) > 0)
			if (write(out, chunk, n) != n)
				e = fail_errno("cannot write", dst);
		if (!e && n < 0)
			e = fail_errno("cannot read", src);
		close(in);
		if (close(out) != 0 && !e)
			e = fail_errno("cannot write", dst);
	}
	return e;
}

/* The real path of a path that may not exist yet: its nearest existing ancestor resolved. */
static char *resolve(const char *path)
{
	char *r = realpath(path, NULL), *parent, *slash, *full;
	if (r || !(slash = strrchr(path, '/')) || slash == path)
		return r;
	parent = strndup(path, slash - path);
	r = resolve(parent);
	free(parent);
	if (!r)
		return NULL;
	full = join(r, slash + 1);
	free(r);
	return full;
}

/* Copies a storage (its entry and its descriptor) into folder dest. */
static Error *export_storage(Storage *s, const char *dest)
{
	char *target, *real = s->isDir ? realpath(s->path, NULL) : NULL, *realDest = real ? resolve(dest) : NULL;
	Error *e = NULL;
	if (real && realDest && strncmp(realDest, real, strlen(real)) == 0
		&& (realDest[strlen(real)] == '/' || realDest[strlen(real)] == 0))
		e = fail(E_NOT_SUPPORTED, "cannot export '%s' into itself ('%s')", s->path, dest);
	free(real);
	free(realDest);
	if (!e)
		e = make_dirs(dest);
	if (e)
		return e;
	if (s->isDir || s->isFile) {
		target = join(dest, base_name(s->path));
		e = copy_tree(s->path, target);
		free(target);
	}
	if (!e && s->desc) {
		target = join(dest, base_name(s->desc));
		e = copy_tree(s->desc, target);
		free(target);
	}
	return e;
}

static Error *check_export(const wchar16 *pluginId, const wchar16 *fullFileName, char **target)
{
	char *id = to8(pluginId);
	Error *e = NULL;
	*target = norm_path(fullFileName);
	if (id && *id && find_plugin(id) < 0)
		e = fail(E_NOT_SUPPORTED, "no export plugin '%s'", id);
	else if (!*target || !**target)
		e = fail(E_FAILED, "no export target given");
	free(id);
	return e;
}

typedef struct { Storage *storage; int32_t variantType; } VariantDescriptor;

/* Storage i goes to target/paths[i] (paths: one sub-path per storage, null or empty for the
   target itself); database URLs are not used by the stand-in. */
static Error *export_list(VariantDescriptor **storages, const wchar16 **paths, int count, const char *target,
	Observer *progress)
{
	Error *e = NULL;
	int i;
	for (i = 0; i < count && !e; i++) {
		Storage *s = storages[i] ? storages[i]->storage : NULL;
		char *sub = paths ? norm_path(paths[i]) : NULL, *dest;
		if (!s || s->h.kind != K_STORAGE) {
			free(sub);
			return fail(E_FAILED, "export: storage %d is not a storage handle", i);
		}
		dest = join(target, sub && strcmp(sub, "/") != 0 ? sub + (sub[0] == '/') : NULL);
		e = export_storage(s, dest);
		free(dest);
		free(sub);
		if (!e && !notify_progress(progress, i + 1, count))
			e = fail(E_INTERRUPTED, "export to '%s' cancelled", target);
	}
	return e;
}

EXPORT Error *ExportByPath_ExportProcessor(Processor *self, Context *ctx, const wchar16 *sessionId,
	const wchar16 *description, const wchar16 *pluginId, VariantDescriptor **storages, const wchar16 **paths,
	int32_t count, Container *options, const wchar16 *fullFileName, Observer *sessionObserver,
	const wchar16 **databaseUrls)
{
	char *target;
	Error *e;
	CHECK(self, K_EXPORT_PROC);
	e = check_export(pluginId, fullFileName, &target);
	if (!e)
		e = export_list(storages, paths, count, target, NULL);
	free(target);
	notify_finished(sessionObserver, e ? ST_FAILED : ST_OK);
	return e;
}

EXPORT Error *ExportByPathDirect_ExportProcessor(Processor *self, Context *ctx, const wchar16 *pluginId,
	VariantDescriptor **storages, const wchar16 **paths, int32_t count, Container *options,
	const wchar16 *fullFileName, Observer *enumObserver, const wchar16 **databaseUrls)
{
	char *target;
	Error *e;
	CHECK(self, K_EXPORT_PROC);
	e = check_export(pluginId, fullFileName, &target);
	if (!e)
		e = export_list(storages, paths, count, target, enumObserver);
	free(target);
	notify_finished(enumObserver, !e ? ST_OK : e->code == E_INTERRUPTED ? ST_CANCELLED : ST_FAILED);
	return e;
}

/* buffer: Int32 URL count, the URLs, Int32 path count, the paths. A URL names a storage under the
   root by its entry names ("a/b/c" or "a\b\c"); path i (if given) is URL i's sub-path under the
   target. No URLs export the root itself. */
EXPORT Error *ExportByURL_ExportProcessor(Processor *self, Context *ctx, const wchar16 *sessionId,
	const wchar16 *description, const wchar16 *pluginId, const unsigned char *buffer, int64_t bufferSize,
	Storage *root, int rootStorageType, Container *options, const wchar16 *fullFileName, Observer *sessionObserver)
{
	char *target, **urls = NULL, **subs = NULL;
	int nu = 0, np = 0, i;
	int64_t pos = 0;
	Error *e;
	CHECK(self, K_EXPORT_PROC);
	CHECK(root, K_STORAGE);
	e = check_export(pluginId, fullFileName, &target);
	if (!e && (!(urls = take_list(buffer, bufferSize, &pos, &nu)) || !(subs = take_list(buffer, bufferSize, &pos, &np))))
		e = fail(E_FAILED, "export: bad URL buffer");
	for (i = 0; !e && i < (nu ? nu : 1); i++) {
		Storage *s = root, *next;
		char *save = NULL, *part, *dest;
		if (nu) {
			for (part = urls[i]; *part; part++)
				if (*part == '\\')
					*part = '/';
			for (part = strtok_r(urls[i], "/", &save); part && s; part = strtok_r(NULL, "/", &save)) {
				next = storage_child(s, part);
				if (s != root)
					Release_IUnknown((Obj *)s);
				s = next;
			}
			if (!s) {
				e = fail(E_OPEN_FAILED, "export: no storage '%s' under '%s'", urls[i], root->path);
				break;
			}
		}
		dest = join(target, i < np && subs[i][0] ? subs[i] : NULL);
		e = export_storage(s, dest);
		free(dest);
		if (s != root)
			Release_IUnknown((Obj *)s);
	}
	free_names(urls, nu);
	free_names(subs, np);
	free(target);
	notify_finished(sessionObserver, e ? ST_FAILED : ST_OK);
	return e;
}

/* ------------------------------------------------------------------ release */

EXPORT void Release_IUnknown(Obj *o)
{
	if (!o)
		return;
	switch (o->kind) {
	case K_STORAGE: {
		Storage *s = (Storage *)o;
		plugin_account(s->plugin, -s->bytes);
		free(s->path);
		free(s->desc);
		free(s->name);
		free(s->type);
		break;
	}
	case K_STREAM: {
		Stream *st = (Stream *)o;
		if (st->fd >= 0)
			close(st->fd);
		free(st->mem);
		free(st->name);
		break;
	}
	case K_CONTEXT: case K_OBSERVER: case K_CONTAINER:
		break;
	default:
		return;   /* connections and their processors stay; unknown pointers are left alone */
	}
	o->kind = 0;
	free(o);
}

/* ------------------------------------------------------------------ memory figures */

/* A "Key:  N kB" line of /proc/self/status (or /proc/meminfo) in bytes; -1 when missing. */
static int64_t proc_value(const char *file, const char *key)
{
	FILE *f = fopen(file, "r");
	char line[256];
	size_t n = strlen(key);
	int64_t r = -1;
	if (!f)
		return -1;
	while (r < 0 && fgets(line, sizeof(line), f))
		if (strncmp(line, key, n) == 0 && line[n] == ':')
			r = strtoll(line + n + 1, NULL, 10) * 1024;
	fclose(f);
	return r;
}

static Error *status_figure(const char *key, int64_t less, uint32_t *out)
{
	int64_t v = proc_value("/proc/self/status", key);
	if (v < 0)
		return fail(E_WIN32, "no %s in /proc/self/status", key);
	v -= less;
	*out = v < 0 ? 0 : v > UINT32_MAX ? UINT32_MAX : (uint32_t)v;
	return NULL;
}

EXPORT Error *P2cGetProcessMemory(uint32_t *processMemory)
{
	return status_figure("VmRSS", 0, processMemory);
}

/* committed heap: the process's resident anonymous memory */
EXPORT Error *P2cGetHeapSize(uint32_t *heapSize)
{
	return status_figure("RssAnon", 0, heapSize);
}

/* flags 0x02, the one RefCounterChecker passes: uncommitted, the data segment not resident */
EXPORT Error *P2cGetHeapSizeEx(uint32_t *heapSize, uint16_t flags)
{
	int64_t anon;
	if (flags != 0x02)
		return fail(E_NOT_SUPPORTED, "heap size flags 0x%x", flags);
	anon = proc_value("/proc/self/status", "RssAnon");
	return status_figure("VmData", anon < 0 ? 0 : anon, heapSize);
}

typedef struct {
	uint32_t dwLength, dwMemoryLoad;
	uint64_t ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile, ullTotalVirtual, ullAvailVirtual,
		ullAvailExtendedVirtual;
} MemoryStatusEx;

/* kernel32's GlobalMemoryStatusEx from /proc/meminfo; returns 0 (FALSE) on failure. */
EXPORT int GlobalMemoryStatusEx(MemoryStatusEx *m)
{
	int64_t total = proc_value("/proc/meminfo", "MemTotal"), avail = proc_value("/proc/meminfo", "MemAvailable");
	int64_t swapTotal = proc_value("/proc/meminfo", "SwapTotal"), swapFree = proc_value("/proc/meminfo", "SwapFree");
	int64_t used = proc_value("/proc/self/status", "VmSize");
	struct rlimit rl;
	uint64_t space = (uint64_t)1 << 47;   /* user address space of x86-64 */
	if (!m || m->dwLength != sizeof(MemoryStatusEx) || total <= 0 || avail < 0) {
		errno = EINVAL;
		return 0;
	}
	if (getrlimit(RLIMIT_AS, &rl) == 0 && rl.rlim_cur != RLIM_INFINITY)
		space = rl.rlim_cur;
	m->dwMemoryLoad = (uint32_t)((total - avail) * 100 / total);
	m->ullTotalPhys = total;
	m->ullAvailPhys = avail;
	m->ullTotalPageFile = total + (swapTotal > 0 ? swapTotal : 0);
	m->ullAvailPageFile = avail + (swapFree > 0 ? swapFree : 0);
	m->ullTotalVirtual = space;
	m->ullAvailVirtual = used > 0 && (uint64_t)used < space ? space - used : 0;
	m->ullAvailExtendedVirtual = 0;
	return 1;
}
