/*
 * Stand-in for EdCrypto.dll, the native wrapper around the Avest "AvCm" library that 001 VellaDor
 * calls through DllImport (CryptAPI/Avest/EdCrypto.cs). Built as libEdCrypto.so; Mono loads it in
 * place of EdCrypto.dll through the dllmap in VellaDor.dll.config.
 *
 * It exports the functions EdCrypto.cs imports, cdecl, with the layouts the C# declarations
 * marshal (strings are UTF-8 under Mono). It does the work for real on the stand-in store of
 * edstore.h: sessions, certificate lists (all / personal = param value 270 / root = 271) with
 * their attribute certificates, detached CMS signatures of files made with the token's key,
 * verification of detached signatures (signature, content digest, chain to the root, validity),
 * parsing of signature messages (signers, signing time, certificates, ACs, statuses), result
 * texts. Texts given back through char** are malloc'd: the marshaller or FreeData frees them.
 * Buffers given back through void** (certificate blobs, SYSTEMTIME) belong to the handle.
 * Handles live until AvCmLogout_Custom of their session. There is no PIN dialog and no window:
 * AvCmShowObjectInfo_ED and AvCmMsgSetAttribute_ED answer AVCMR_NOT_IMPLEMENTED. The stand-in keeps
 * no revocation lists. The search parameter id of AvCmOpenCertEnum_Custom is not checked, only
 * the store code its value points at.
 */
#include <dirent.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <openssl/evp.h>
#include <openssl/pem.h>
#include "edstore.h"
#include "avcmr.h"

#define EXPORT __attribute__((visibility("default")))

enum { K_SESSION = 1, K_ENUM, K_CERT, K_AC, K_MSG, K_SIGN };
enum { S_MY = 1, S_OTHER, S_ROOT, S_MSG };
#define AVCMF_STARTUP 1
#define AVCMF_SHUTDOWN 2
#define AVCMF_START 0x80
#define AVCMF_NEXT 0x40
#define AVCM_TYPE_MY 270
#define AVCM_TYPE_ROOT 271
#define AVCMF_VERIFY_ON_SIGN_DATE 1u
#define AVCMF_NO_CERT_VERIFY 0x8000000u

typedef struct { uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds; } SYSTEMTIME;
typedef struct { int32_t param_id, param_spec; int32_t *param; } AvCmEnumGetParam;

typedef struct obj { int kind; struct obj *next; struct session *owner; } OBJ;
typedef struct { OBJ o; int store; X509 *x; unsigned char *der; int derlen; char *keypath; SYSTEMTIME nb, na; } CERT;
typedef struct { OBJ o; ED_AC *ac; unsigned char *der; size_t derlen; SYSTEMTIME nb, na; } AC;
typedef struct { OBJ o; OBJ **items; int n, pos; } ENUMR;
typedef struct { OBJ o; CMS_ContentInfo *cms; unsigned char *content; size_t clen; int has_content; } MSG;
typedef struct { OBJ o; MSG *msg; CMS_SignerInfo *si; SYSTEMTIME st; } SIGN;
typedef struct session { OBJ o; X509 *root; CERT **certs; int ncerts; AC **acs; int nacs; STACK_OF(X509) *chain; } SESSION;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static OBJ *objects;
static int initialized;
static SESSION *current;

static const struct { unsigned int code; const char *text; } texts[] = {
	{ AVCMR_SUCCESS, "Операция выполнена успешно." },
	{ AVCMR_ALLOC_ERROR, "Ошибка при распределении памяти." },
	{ AVCMR_BAD_ATTR, "Идентификатор атрибута неверен." },
	{ AVCMR_BAD_FORMAT, "Неверный формат сообщения." },
	{ AVCMR_BAD_HANDLE, "Дескриптор объекта неверен." },
	{ AVCMR_BAD_HC, "Дескриптор соединения неверен." },
	{ AVCMR_BAD_HCERT, "Дескриптор сертификата неверен." },
	{ AVCMR_BAD_HENUM, "Дескриптор перебора сертификатов неверен." },
	{ AVCMR_BAD_HMSG, "Дескриптор открытого сообщения неверен." },
	{ AVCMR_BAD_HSIGN, "Дескриптор подписи неверен." },
	{ AVCMR_BAD_NUMBER, "В сообщении нет подписи с указанным номером." },
	{ AVCMR_CERT_NOT_FOUND, "Не найден личный сертификат." },
	{ AVCMR_CERT_CA_INVALID, "Подпись под сертификатом издателя неверна." },
	{ AVCMR_CERT_CA_NOT_FOUND, "Сертификат издателя не найден." },
	{ AVCMR_CERT_EXPIRED, "Срок действия сертификата истек." },
	{ AVCMR_CERT_SIGN_INVALID, "Подпись под сертификатом неверна." },
	{ AVCMR_CERT_STORE_NOT_FOUND, "Не найдено или пусто хранилище сертификатов." },
	{ AVCMR_CONTAINER_NOT_FOUND, "Не найден контейнер с личными ключами на носителе." },
	{ AVCMR_NO_INPUT, "Входное сообщение имеет нулевой размер." },
	{ AVCMR_NO_SIGN, "Сообщение не имеет подписи." },
	{ AVCMR_ALREADY_INITIALIZED, "Повторная попытка инициализации библиотеки." },
	{ AVCMR_NOT_INITIALIZED, "Библиотека не была инициализирована." },
	{ AVCMR_BAD_FLAGS, "Функции переданы неверные флаги." },
	{ AVCMR_INTERNAL_ERROR, "Внутренняя ошибка библиотеки." },
	{ AVCMR_NOT_FOUND, "Объект не найден." },
	{ AVCMR_NOT_IMPLEMENTED, "Функция не реализована." },
	{ AVCMR_SIGN_INVALID, "Подпись не действительна." },
	{ AVCMR_BAD_PARAM, "Параметр функции неверен." },
	{ AVCMR_WIN32_ERROR, "Ошибка чтения или записи файла." },
	{ AVCMR_PARAM_SPEC_NOT_FOUND, "Параметр поиска не существует." },
	{ AVCMR_ALREADY_EXISTS, "Объект уже существует." },
	{ AVCMR_NO_CONTENT, "Сообщение не имеет содержимого." },
	{ AVCMR_CERT_NOT_VALID_YET, "Срок действия сертификата не наступил." },
};

static char *result_text(unsigned int code)
{
	char buf[96];
	for (size_t i = 0; i < sizeof texts / sizeof *texts; i++)
		if (texts[i].code == code)
			return strdup(texts[i].text);
	snprintf(buf, sizeof buf, "Код ошибки неизвестен библиотеке: 0x%08X.", code);
	return strdup(buf);
}

/* ---- handles ---- */

static void *new_obj(size_t size, int kind, SESSION *owner)
{
	OBJ *o = calloc(1, size);
	if (!o)
		return NULL;
	o->kind = kind;
	o->owner = owner;
	o->next = objects;
	objects = o;
	return o;
}

static void *find(void *h, int kind)
{
	for (OBJ *o = objects; o && h; o = o->next)
		if (o == h)
			return o->kind == kind ? o : NULL;
	return NULL;
}

static void free_obj(OBJ *o)
{
	switch (o->kind) {
	case K_CERT: X509_free(((CERT *)o)->x); free(((CERT *)o)->der); free(((CERT *)o)->keypath); break;
	case K_AC: ED_AC_free(((AC *)o)->ac); free(((AC *)o)->der); break;
	case K_ENUM: free(((ENUMR *)o)->items); break;
	case K_MSG: CMS_ContentInfo_free(((MSG *)o)->cms); free(((MSG *)o)->content); break;
	case K_SESSION: X509_free(((SESSION *)o)->root); free(((SESSION *)o)->certs); free(((SESSION *)o)->acs);
		sk_X509_free(((SESSION *)o)->chain); break;
	}
	free(o);
}

static void close_session(SESSION *s)
{
	for (OBJ **p = &objects; *p;) {
		OBJ *o = *p;
		if (o->owner == s && o != &s->o) {
			*p = o->next;
			free_obj(o);
		} else
			p = &o->next;
	}
	for (OBJ **p = &objects; *p; p = &(*p)->next)
		if (*p == &s->o) {
			*p = s->o.next;
			break;
		}
	if (current == s)
		current = NULL;
	free_obj(&s->o);
}

static void to_systemtime(const ASN1_TIME *t, SYSTEMTIME *st)
{
	struct tm tm;
	time_t tt;
	if (!ASN1_TIME_to_tm(t, &tm))
		return;
	tt = timegm(&tm);
	localtime_r(&tt, &tm);
	st->wYear = tm.tm_year + 1900;
	st->wMonth = tm.tm_mon + 1;
	st->wDayOfWeek = tm.tm_wday;
	st->wDay = tm.tm_mday;
	st->wHour = tm.tm_hour;
	st->wMinute = tm.tm_min;
	st->wSecond = tm.tm_sec;
}

static CERT *new_cert(SESSION *s, X509 *x, int store)
{
	CERT *c = new_obj(sizeof(CERT), K_CERT, s);
	if (!c)
		return NULL;
	c->store = store;
	c->x = x;
	c->derlen = i2d_X509(x, &c->der);
	to_systemtime(X509_get0_notBefore(x), &c->nb);
	to_systemtime(X509_get0_notAfter(x), &c->na);
	return c;
}

static AC *new_ac(SESSION *s, const unsigned char *der, size_t len)
{
	const unsigned char *p = der;
	ED_AC *a = d2i_ED_AC(NULL, &p, (long)len);
	AC *ac = a ? new_obj(sizeof(AC), K_AC, s) : NULL;
	if (!ac) {
		ED_AC_free(a);
		return NULL;
	}
	ac->ac = a;
	ac->der = malloc(len);
	memcpy(ac->der, der, len);
	ac->derlen = len;
	to_systemtime(a->info->validity->notBefore, &ac->nb);
	to_systemtime(a->info->validity->notAfter, &ac->na);
	return ac;
}

static int add_cert(SESSION *s, X509 *x, int store, const char *keypath)
{
	CERT *c = new_cert(s, x, store), **n = c ? realloc(s->certs, (s->ncerts + 1) * sizeof(CERT *)) : NULL;
	if (!n)
		return 0;
	s->certs = n;
	s->certs[s->ncerts++] = c;
	sk_X509_push(s->chain, x);
	if (keypath)
		c->keypath = strdup(keypath);
	return 1;
}

/* Loads the .der files of a store folder */
static int load_dir(SESSION *s, const char *sub, int store)
{
	char *dir = ed_path(sub), path[4096];
	DIR *d = dir ? opendir(dir) : NULL;
	struct dirent *e;
	int ok = 1;
	while (d && ok && (e = readdir(d))) {
		size_t l = strlen(e->d_name);
		if (l < 5 || strcmp(e->d_name + l - 4, ".der"))
			continue;
		snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
		if (store == K_AC) {
			size_t len;
			unsigned char *der = ed_read_file(path, &len);
			AC *ac = der ? new_ac(s, der, len) : NULL, **n = ac ? realloc(s->acs, (s->nacs + 1) * sizeof(AC *)) : NULL;
			free(der);
			if ((ok = n != NULL)) {
				s->acs = n;
				s->acs[s->nacs++] = ac;
			}
		} else {
			X509 *x = ed_load_cert(path);
			snprintf(path + strlen(path) - 4, 5, ".key");
			ok = x && add_cert(s, x, store, store == S_MY ? path : NULL);
		}
	}
	if (d)
		closedir(d);
	free(dir);
	return ok && d;
}

static SESSION *open_session(void)
{
	SESSION *s = new_obj(sizeof(SESSION), K_SESSION, NULL);
	char *ca = ed_path("ca.der");
	if (!s)
		return NULL;
	s->o.owner = s;
	s->chain = sk_X509_new_null();
	s->root = ca ? ed_load_cert(ca) : NULL;
	free(ca);
	if (!s->root || !X509_up_ref(s->root) || !load_dir(s, "my", S_MY) || !load_dir(s, "other", S_OTHER)
		|| !add_cert(s, s->root, S_ROOT, NULL) || !load_dir(s, "ac", K_AC)) {
		close_session(s);
		return NULL;
	}
	return s;
}

static ENUMR *new_enum(SESSION *s)
{
	ENUMR *e = new_obj(sizeof(ENUMR), K_ENUM, s);
	if (e)
		e->pos = -1;
	return e;
}

static int enum_add(ENUMR *e, void *item)
{
	OBJ **n = realloc(e->items, (e->n + 1) * sizeof(OBJ *));
	if (!n)
		return 0;
	e->items = n;
	e->items[e->n++] = item;
	return 1;
}

/* ---- checks ---- */

static unsigned int check_obj(void *h, time_t at, int *layer)
{
	CERT *c = find(h, K_CERT);
	AC *a = c ? NULL : find(h, K_AC);
	*layer = 0;
	if (c)
		return ed_check_cert(c->x, c->o.owner->root, at, layer);
	if (a)
		return ed_check_ac(a->ac, a->o.owner->root, at, layer);
	return AVCMR_BAD_HCERT;
}

static CMS_ContentInfo *read_cms(const char *path)
{
	size_t len;
	unsigned char *d = ed_read_file(path, &len), *raw;
	const unsigned char *p = d;
	CMS_ContentInfo *cms = d ? d2i_CMS_ContentInfo(NULL, &p, (long)len) : NULL;
	BIO *b;
	int n, m;
	if (d && !cms && (b = BIO_new_mem_buf(d, (int)len))) {
		cms = PEM_read_bio_CMS(b, NULL, NULL, NULL);
		BIO_free(b);
	}
	if (d && !cms && (raw = malloc(len + 3))) { /* base64 text */
		EVP_ENCODE_CTX *ctx = EVP_ENCODE_CTX_new();
		EVP_DecodeInit(ctx);
		if (EVP_DecodeUpdate(ctx, raw, &n, d, (int)len) >= 0 && EVP_DecodeFinal(ctx, raw + n, &m) > 0) {
			p = raw;
			cms = d2i_CMS_ContentInfo(NULL, &p, n + m);
		}
		EVP_ENCODE_CTX_free(ctx);
		free(raw);
	}
	free(d);
	return cms;
}

static time_t signing_time(CMS_SignerInfo *si, SYSTEMTIME *st)
{
	int i = CMS_signed_get_attr_by_NID(si, NID_pkcs9_signingTime, -1);
	ASN1_TYPE *t = i < 0 ? NULL : X509_ATTRIBUTE_get0_type(CMS_signed_get_attr(si, i), 0);
	struct tm tm;
	if (!t || (t->type != V_ASN1_UTCTIME && t->type != V_ASN1_GENERALIZEDTIME)
		|| !ASN1_TIME_to_tm((ASN1_TIME *)t->value.asn1_string, &tm))
		return 0;
	if (st)
		to_systemtime((ASN1_TIME *)t->value.asn1_string, st);
	return timegm(&tm);
}

/* Signature, content digest, then (unless told not to) the signer's certificate */
static unsigned int verify_signer(SESSION *s, CMS_ContentInfo *cms, CMS_SignerInfo *si,
	const unsigned char *content, size_t clen, int has_content, unsigned int flags)
{
	X509 *signer = NULL;
	BIO *dc = NULL, *cb;
	char buf[4096];
	int ok, layer;
	time_t at = time(NULL);
	CMS_SignerInfo_get0_algs(si, NULL, &signer, NULL, NULL);
	if (!signer)
		return AVCMR_CERT_NOT_FOUND;
	if (CMS_SignerInfo_verify(si) <= 0)
		return AVCMR_SIGN_INVALID;
	if (CMS_is_detached(cms) && !has_content)
		return AVCMR_NO_CONTENT;
	if (CMS_is_detached(cms) && !(dc = BIO_new_mem_buf(content, (int)clen)))
		return AVCMR_ALLOC_ERROR;
	if (!(cb = CMS_dataInit(cms, dc))) {
		BIO_free(dc);
		return AVCMR_BAD_FORMAT;
	}
	while (BIO_read(cb, buf, sizeof buf) > 0)
		;
	ok = CMS_SignerInfo_verify_content(si, cb) > 0;
	while (cb && cb != dc) {
		BIO *next = BIO_pop(cb);
		BIO_free(cb);
		cb = next;
	}
	BIO_free(dc);
	if (!ok)
		return AVCMR_SIGN_INVALID;
	if (flags & AVCMF_NO_CERT_VERIFY)
		return AVCMR_SUCCESS;
	if ((flags & AVCMF_VERIFY_ON_SIGN_DATE) && signing_time(si, NULL))
		at = signing_time(si, NULL);
	return ed_check_cert(signer, s->root, at, &layer);
}

/* ---- exports: library and session ---- */

#define LOCKED(body) do { unsigned int r_; pthread_mutex_lock(&lock); r_ = (body); pthread_mutex_unlock(&lock); return r_; } while (0)

static unsigned int init(int flags)
{
	char *ca;
	X509 *x;
	if (flags == AVCMF_SHUTDOWN) {
		if (!initialized)
			return AVCMR_NOT_INITIALIZED;
		initialized = 0;
		return AVCMR_SUCCESS;
	}
	if (flags != AVCMF_STARTUP)
		return AVCMR_BAD_FLAGS;
	if (initialized)
		return AVCMR_ALREADY_INITIALIZED;
	if (!ed_init())
		return AVCMR_INTERNAL_ERROR;
	ca = ed_path("ca.der");
	x = ca ? ed_load_cert(ca) : NULL;
	free(ca);
	if (!x)
		return AVCMR_CERT_STORE_NOT_FOUND;
	X509_free(x);
	initialized = 1;
	return AVCMR_SUCCESS;
}

static unsigned int login(void **hc)
{
	SESSION *s;
	if (!initialized)
		return AVCMR_NOT_INITIALIZED;
	if (!(s = open_session()))
		return AVCMR_CERT_STORE_NOT_FOUND;
	*hc = current = s;
	return AVCMR_SUCCESS;
}

static unsigned int logout(void *hc)
{
	SESSION *s = find(hc, K_SESSION);
	if (!s)
		return AVCMR_BAD_HC;
	close_session(s);
	return AVCMR_SUCCESS;
}

EXPORT unsigned int AvCmInit_Custom(int flags) { LOCKED(init(flags)); }

EXPORT unsigned int AvCmLogin_Custom(int count, void *params, void **hc, int flags)
{
	LOCKED(hc ? login(hc) : AVCMR_BAD_PARAM);
}

EXPORT unsigned int AvCmLogout_Custom(void **hc)
{
	LOCKED(!hc ? AVCMR_BAD_PARAM : logout(*hc) == AVCMR_SUCCESS ? (*hc = NULL, AVCMR_SUCCESS) : AVCMR_BAD_HC);
}

EXPORT unsigned int SessionOpen(void) { LOCKED(init(AVCMF_STARTUP)); }

EXPORT unsigned int SessionClose(void)
{
	pthread_mutex_lock(&lock);
	for (OBJ *o = objects; o;)
		if (o->kind == K_SESSION) {
			close_session((SESSION *)o);
			o = objects;
		} else
			o = o->next;
	unsigned int r = init(AVCMF_SHUTDOWN);
	pthread_mutex_unlock(&lock);
	return r;
}

EXPORT unsigned int LoginSilent(void **hc) { LOCKED(hc ? login(hc) : AVCMR_BAD_PARAM); }

EXPORT unsigned int Logout(void *hc, char **err)
{
	pthread_mutex_lock(&lock);
	unsigned int r = logout(hc);
	if (err)
		*err = result_text(r);
	pthread_mutex_unlock(&lock);
	return r;
}

EXPORT unsigned int CheckAvest(void)
{
	char *ca = (ed_init(), ed_path("ca.der"));
	X509 *x = ca ? ed_load_cert(ca) : NULL;
	unsigned int r = x ? AVCMR_SUCCESS : AVCMR_CERT_STORE_NOT_FOUND;
	X509_free(x);
	free(ca);
	return r;
}

/* ---- exports: certificates ---- */

static unsigned int open_cert_enum(void *hc, int n, AvCmEnumGetParam *params, void **henum)
{
	SESSION *s = find(hc, K_SESSION);
	int want = 0;
	ENUMR *e;
	if (!s)
		return AVCMR_BAD_HC;
	if (!henum || (n > 0 && !params))
		return AVCMR_BAD_PARAM;
	for (int i = 0; i < n; i++) {
		if (!params[i].param)
			return AVCMR_BAD_PARAM;
		if (*params[i].param == AVCM_TYPE_MY)
			want = S_MY;
		else if (*params[i].param == AVCM_TYPE_ROOT)
			want = S_ROOT;
		else
			return AVCMR_PARAM_SPEC_NOT_FOUND;
	}
	if (!(e = new_enum(s)))
		return AVCMR_ALLOC_ERROR;
	for (int i = 0; i < s->ncerts; i++)
		if ((!want || s->certs[i]->store == want) && !enum_add(e, s->certs[i]))
			return AVCMR_ALLOC_ERROR;
	*henum = e;
	return AVCMR_SUCCESS;
}

EXPORT unsigned int AvCmOpenCertEnum_Custom(void *hc, int n, AvCmEnumGetParam *params, void **henum, int flags)
{
	LOCKED(open_cert_enum(hc, n, params, henum));
}

static unsigned int enum_get(void *henum, void **h, int flags)
{
	ENUMR *e = find(henum, K_ENUM);
	if (!e)
		return AVCMR_BAD_HENUM;
	if (!h || (flags != AVCMF_START && flags != AVCMF_NEXT))
		return AVCMR_BAD_FLAGS;
	e->pos = flags == AVCMF_START ? 0 : e->pos + 1;
	if (e->pos >= e->n)
		return AVCMR_NOT_FOUND;
	*h = e->items[e->pos];
	return AVCMR_SUCCESS;
}

EXPORT unsigned int AvCmEnumGet_Custom(void *henum, void **h, int flags) { LOCKED(enum_get(henum, h, flags)); }

static int holder_of(AC *a, X509 *x)
{
	const ASN1_INTEGER *serial = ed_ac_holder_serial(a->ac);
	const X509_NAME *issuer = ed_ac_holder_issuer(a->ac);
	return serial && issuer && !ASN1_INTEGER_cmp(serial, X509_get0_serialNumber(x))
		&& !X509_NAME_cmp(issuer, X509_get_issuer_name(x));
}

static unsigned int open_ac_enum(void *hc, void **henum, void *hcert)
{
	SESSION *s = find(hc, K_SESSION);
	CERT *c = find(hcert, K_CERT);
	ENUMR *e;
	if (!s)
		return AVCMR_BAD_HC;
	if (!c)
		return AVCMR_BAD_HCERT;
	if (!henum || !(e = new_enum(s)))
		return AVCMR_BAD_PARAM;
	for (int i = 0; i < s->nacs; i++)
		if (holder_of(s->acs[i], c->x) && !enum_add(e, s->acs[i]))
			return AVCMR_ALLOC_ERROR;
	*henum = e;
	return AVCMR_SUCCESS;
}

EXPORT unsigned int AvCmOpenAtrCertEnum_ED(void *hc, void **henum, void *hcert, int flags)
{
	LOCKED(open_ac_enum(hc, henum, hcert));
}

static unsigned int set_string(void *buf, void *len, char *s)
{
	if (!s)
		return AVCMR_ALLOC_ERROR;
	*(char **)buf = s;
	if (len)
		*(uint32_t *)len = (uint32_t)strlen(s);
	return AVCMR_SUCCESS;
}

static unsigned int ac_attr(AC *a, int attr, int index, void *buf, void *len)
{
	STACK_OF(X509_ATTRIBUTE) *attrs = a->ac->info->attrs;
	X509_ATTRIBUTE *at;
	ASN1_TYPE *t;
	unsigned char *utf8 = NULL, *count;
	char name[128];
	if (attr == 804) {
		if (!(count = malloc(1)))
			return AVCMR_ALLOC_ERROR;
		*count = (unsigned char)sk_X509_ATTRIBUTE_num(attrs);
		*(unsigned char **)buf = count;
		*(uint32_t *)len = 1;
		return AVCMR_SUCCESS;
	}
	if (index < 0 || index >= sk_X509_ATTRIBUTE_num(attrs))
		return AVCMR_BAD_NUMBER;
	at = sk_X509_ATTRIBUTE_value(attrs, index);
	if (attr == 4162 || attr == 4164) {
		OBJ_obj2txt(name, sizeof name, X509_ATTRIBUTE_get0_object(at), attr == 4162);
		return set_string(buf, len, strdup(name));
	}
	t = X509_ATTRIBUTE_get0_type(at, 0);
	if (!t || t->type == V_ASN1_OBJECT || t->type == V_ASN1_SEQUENCE || t->type == V_ASN1_SET
		|| ASN1_STRING_to_UTF8(&utf8, t->value.asn1_string) < 0)
		return AVCMR_BAD_FORMAT;
	unsigned int r = set_string(buf, len, strdup((char *)utf8));
	OPENSSL_free(utf8);
	return r;
}

static unsigned int get_attr(void *h, int attr, void *param, void **buf, void *len)
{
	CERT *c = find(h, K_CERT);
	AC *a = c ? NULL : find(h, K_AC);
	if (!c && !a)
		return AVCMR_BAD_HANDLE;
	if (!buf || !len)
		return AVCMR_BAD_PARAM;
	switch (attr) {
	case 45: /* AVCM_BLOB */
		*buf = c ? c->der : a->der;
		*(uint32_t *)len = c ? (uint32_t)c->derlen : (uint32_t)a->derlen;
		return AVCMR_SUCCESS;
	case 26: /* AVCM_NOT_BEFORE */
	case 27: /* AVCM_NOT_AFTER */
		*buf = attr == 26 ? (c ? &c->nb : &a->nb) : (c ? &c->na : &a->na);
		*(uint32_t *)len = sizeof(SYSTEMTIME);
		return AVCMR_SUCCESS;
	case 4110: /* AVCM_SERIAL_AS_STRING */
		return set_string(buf, len, ed_serial_hex(c ? X509_get0_serialNumber(c->x) : a->ac->info->serial));
	case 4177: /* AVCM_BASE_SERIAL_AS_STRING */
		if (c || !ed_ac_holder_serial(a->ac))
			return AVCMR_NOT_FOUND;
		return set_string(buf, len, ed_serial_hex(ed_ac_holder_serial(a->ac)));
	case 804: /* AVCM_ATTR_COUNT; param is an int by value here */
		return a ? ac_attr(a, attr, 0, buf, len) : AVCMR_BAD_ATTR;
	case 4162: /* AVCM_ATTR_OID */
	case 4163: /* AVCM_ATTR_AS_STRING */
	case 4164: /* AVCM_ATTR_OID_NAME; param points at the attribute index */
		if (!a)
			return AVCMR_BAD_ATTR;
		return param ? ac_attr(a, attr, *(int32_t *)param, buf, len) : AVCMR_BAD_PARAM;
	}
	return AVCMR_BAD_ATTR;
}

EXPORT unsigned int AvCmGetCertAttr_ED(void *h, int attr, void *param, void **buf, void *len, int flags)
{
	LOCKED(get_attr(h, attr, param, buf, len));
}

static unsigned int verify_status(void *h, int32_t *ok)
{
	int layer;
	unsigned int r = check_obj(h, time(NULL), &layer);
	if (r == AVCMR_BAD_HCERT)
		return r;
	if (!ok)
		return AVCMR_BAD_PARAM;
	*ok = r == AVCMR_SUCCESS;
	return AVCMR_SUCCESS;
}

EXPORT unsigned int AvCmVerifyAcCertStatus_ED(void *h, int32_t *ok) { LOCKED(verify_status(h, ok)); }

static unsigned int cert_valid(void *h, int32_t *layer)
{
	int l;
	unsigned int r = check_obj(h, time(NULL), &l);
	if (layer)
		*layer = l;
	return r;
}

EXPORT unsigned int GetCertValid(void *h, int32_t *layer) { LOCKED(cert_valid(h, layer)); }

EXPORT unsigned int VerifyCertV1(void *h) { LOCKED(cert_valid(h, NULL)); }

static unsigned int check_validation(void *hc, unsigned int code, char **msg)
{
	char *t, *m;
	if (!find(hc, K_SESSION))
		return AVCMR_BAD_HC;
	if (!msg || !(t = result_text(code)) || !(m = malloc(strlen(t) + 64))) 
		return AVCMR_BAD_PARAM;
	sprintf(m, "Сертификат не прошел проверку: %s", t);
	free(t);
	*msg = m;
	return AVCMR_SUCCESS;
}

EXPORT unsigned int CheckCertValidation(void *hc, unsigned int code, char **msg) { LOCKED(check_validation(hc, code, msg)); }

EXPORT void FreeData(void *p) { free(p); }

EXPORT unsigned int DecodeResult(unsigned int code, char **text)
{
	return text && (*text = result_text(code)) ? AVCMR_SUCCESS : AVCMR_BAD_PARAM;
}

EXPORT unsigned int DecodeResultV2(unsigned int code, char **buf, int64_t *len)
{
	if (!buf || !(*buf = result_text(code)))
		return AVCMR_BAD_PARAM;
	if (len)
		*len = (int64_t)strlen(*buf);
	return AVCMR_SUCCESS;
}

static unsigned int import_sok(void *hc, const unsigned char *buf, int size)
{
	SESSION *s = find(hc, K_SESSION);
	const unsigned char *p = buf;
	X509 *x;
	char *hex, rel[300], *path;
	unsigned char *der = NULL;
	int n, ok;
	if (!s)
		return AVCMR_BAD_HC;
	if (!buf || size <= 0 || !(x = d2i_X509(NULL, &p, size)))
		return AVCMR_BAD_FORMAT;
	for (int i = 0; i < s->ncerts; i++)
		if (!X509_cmp(s->certs[i]->x, x)) {
			X509_free(x);
			return AVCMR_ALREADY_EXISTS;
		}
	hex = ed_serial_hex(X509_get0_serialNumber(x));
	snprintf(rel, sizeof rel, "other/%.250s.der", hex ? hex : "imported");
	path = ed_path(rel);
	n = i2d_X509(x, &der);
	ok = path && n > 0 && ed_write_file(path, der, n);
	free(hex);
	free(path);
	OPENSSL_free(der);
	if (!ok || !add_cert(s, x, S_OTHER, NULL)) {
		X509_free(x);
		return AVCMR_WIN32_ERROR;
	}
	return AVCMR_SUCCESS;
}

EXPORT unsigned int ImportSok(void *hc, const unsigned char *buf, int size) { LOCKED(import_sok(hc, buf, size)); }

/* ---- exports: signing and verifying ---- */

static int skid_matches(X509 *x, const char *hex)
{
	const ASN1_OCTET_STRING *id = X509_get0_subject_key_id(x);
	const unsigned char *d = id ? ASN1_STRING_get0_data(id) : NULL;
	int n = id ? ASN1_STRING_length(id) : 0, i = 0;
	char byte[3] = { 0 };
	for (const char *p = hex; d && *p; p++) {
		if (*p == ' ' || *p == ':' || *p == '-')
			continue;
		if (i >= 2 * n || !p[1])
			return 0;
		byte[0] = p[0];
		byte[1] = p[1];
		if (strtol(byte, NULL, 16) != d[i / 2])
			return 0;
		i += 2;
		p++;
	}
	return d && i == 2 * n;
}

static unsigned int create_sign(const char *dat, const char *sig, const char *skid, int n, void **hacs, const char **sers)
{
	SESSION *s = current;
	CERT *c = NULL;
	EVP_PKEY *key;
	unsigned char **acs, *data, *out;
	size_t *lens, dlen, olen;
	unsigned int r;
	int layer, found = 0;
	if (!initialized || !s)
		return AVCMR_NOT_INITIALIZED;
	if (!dat || !sig || n < 0 || (n > 0 && !hacs))
		return AVCMR_BAD_PARAM;
	for (int i = 0; i < s->ncerts; i++)
		if (s->certs[i]->store == S_MY && (skid && *skid ? skid_matches(s->certs[i]->x, skid) : 1)) {
			c = s->certs[i];
			found++;
		}
	if (found != 1)
		return AVCMR_CERT_NOT_FOUND;
	if ((r = ed_check_cert(c->x, s->root, time(NULL), &layer)) != AVCMR_SUCCESS)
		return r;
	acs = calloc(n + 1, sizeof *acs);
	lens = calloc(n + 1, sizeof *lens);
	for (int i = 0; i < n && r == AVCMR_SUCCESS; i++) {
		AC *a = find(hacs[i], K_AC);
		char *hex = a ? ed_serial_hex(a->ac->info->serial) : NULL;
		if (!a)
			r = AVCMR_BAD_HANDLE;
		else if (!holder_of(a, c->x) || (sers && sers[i] && strcasecmp(sers[i], hex ? hex : "")))
			r = AVCMR_BAD_PARAM;
		else {
			acs[i] = a->der;
			lens[i] = a->derlen;
		}
		free(hex);
	}
	if (r == AVCMR_SUCCESS && !(key = c->keypath ? ed_load_key(c->keypath) : NULL))
		r = AVCMR_CONTAINER_NOT_FOUND;
	if (r == AVCMR_SUCCESS) {
		if (!(data = ed_read_file(dat, &dlen)))
			r = AVCMR_WIN32_ERROR;
		else if (!(out = ed_cms_sign(c->x, key, data, dlen, acs, lens, n, 1, &olen)))
			r = AVCMR_INTERNAL_ERROR;
		else {
			if (!ed_write_file(sig, out, olen))
				r = AVCMR_WIN32_ERROR;
			OPENSSL_free(out);
		}
		free(data);
		EVP_PKEY_free(key);
	}
	free(acs);
	free(lens);
	return r;
}

EXPORT unsigned int CreateSignWithACs(const char *dat, const char *sig, const char *skid, int n, void **hacs, const char **sers)
{
	LOCKED(create_sign(dat, sig, skid, n, hacs, sers));
}

EXPORT unsigned int CreateSign(const char *dat, const char *sig, const char *skid)
{
	LOCKED(create_sign(dat, sig, skid, 0, NULL, NULL));
}

static unsigned int verify_full(void *hc, const char *dat, const char *sig, unsigned int flags)
{
	SESSION *s = find(hc, K_SESSION);
	CMS_ContentInfo *cms;
	STACK_OF(CMS_SignerInfo) *sis;
	unsigned char *data;
	size_t len;
	unsigned int r = AVCMR_SUCCESS;
	if (!s)
		return AVCMR_BAD_HC;
	if (!dat || !sig)
		return AVCMR_BAD_PARAM;
	if (!(cms = read_cms(sig)))
		return AVCMR_BAD_FORMAT;
	if (!(data = ed_read_file(dat, &len)))
		r = AVCMR_WIN32_ERROR;
	else if (CMS_set1_signers_certs(cms, s->chain, 0) < 0 || !(sis = CMS_get0_SignerInfos(cms)) || !sk_CMS_SignerInfo_num(sis))
		r = AVCMR_NO_SIGN;
	else
		for (int i = 0; i < sk_CMS_SignerInfo_num(sis) && r == AVCMR_SUCCESS; i++)
			r = verify_signer(s, cms, sk_CMS_SignerInfo_value(sis, i), data, len, 1, flags);
	free(data);
	CMS_ContentInfo_free(cms);
	return r;
}

EXPORT unsigned int VerifySignFull(void *hc, const char *dat, const char *sig, unsigned int flags)
{
	LOCKED(verify_full(hc, dat, sig, flags));
}

/* ---- exports: signature messages ---- */

static unsigned int open_msg(void *hc, const char *sig, void **hmsg)
{
	SESSION *s = find(hc, K_SESSION);
	CMS_ContentInfo *cms;
	MSG *m;
	if (!s)
		return AVCMR_BAD_HC;
	if (!sig || !hmsg)
		return AVCMR_BAD_PARAM;
	if (!(cms = read_cms(sig)) || OBJ_obj2nid(CMS_get0_type(cms)) != NID_pkcs7_signed) {
		CMS_ContentInfo_free(cms);
		return AVCMR_BAD_FORMAT;
	}
	CMS_set1_signers_certs(cms, s->chain, 0);
	if (!(m = new_obj(sizeof(MSG), K_MSG, s))) {
		CMS_ContentInfo_free(cms);
		return AVCMR_ALLOC_ERROR;
	}
	m->cms = cms;
	*hmsg = m;
	return AVCMR_SUCCESS;
}

EXPORT unsigned int AvCmOpenMsg_AsVerifyDetached(void *hc, const char *sig, void **hmsg) { LOCKED(open_msg(hc, sig, hmsg)); }

static unsigned int set_content(const char *dat, void *hmsg)
{
	MSG *m = find(hmsg, K_MSG);
	unsigned char *d;
	size_t len;
	if (!m)
		return AVCMR_BAD_HMSG;
	if (!dat || !(d = ed_read_file(dat, &len)))
		return AVCMR_WIN32_ERROR;
	free(m->content);
	m->content = d;
	m->clen = len;
	m->has_content = 1;
	return AVCMR_SUCCESS;
}

EXPORT unsigned int SetMsgContent_ED(const char *dat, void *hmsg) { LOCKED(set_content(dat, hmsg)); }

EXPORT int GetSignCount(void *hmsg)
{
	pthread_mutex_lock(&lock);
	MSG *m = find(hmsg, K_MSG);
	int n = m ? sk_CMS_SignerInfo_num(CMS_get0_SignerInfos(m->cms)) : 0;
	pthread_mutex_unlock(&lock);
	return n < 0 ? 0 : n;
}

static unsigned int get_sign(void *hmsg, int i, void **hsign)
{
	MSG *m = find(hmsg, K_MSG);
	STACK_OF(CMS_SignerInfo) *sis = m ? CMS_get0_SignerInfos(m->cms) : NULL;
	SIGN *g;
	if (!m)
		return AVCMR_BAD_HMSG;
	if (i < 0 || i >= sk_CMS_SignerInfo_num(sis))
		return AVCMR_BAD_NUMBER;
	if (!hsign || !(g = new_obj(sizeof(SIGN), K_SIGN, m->o.owner)))
		return AVCMR_BAD_PARAM;
	g->msg = m;
	g->si = sk_CMS_SignerInfo_value(sis, i);
	*hsign = g;
	return AVCMR_SUCCESS;
}

EXPORT unsigned int AvCmGetMsgSign_ED(void *hmsg, int i, void **hsign) { LOCKED(get_sign(hmsg, i, hsign)); }

static unsigned int sign_time(void *hsign, void **buf, int64_t *len)
{
	SIGN *g = find(hsign, K_SIGN);
	if (!g)
		return AVCMR_BAD_HSIGN;
	if (!buf || !len)
		return AVCMR_BAD_PARAM;
	if (!find(g->msg, K_MSG) || !signing_time(g->si, &g->st))
		return AVCMR_NOT_FOUND;
	*buf = &g->st;
	*len = sizeof(SYSTEMTIME);
	return AVCMR_SUCCESS;
}

EXPORT unsigned int GetSignDateTime(void *hsign, void **buf, int64_t *len) { LOCKED(sign_time(hsign, buf, len)); }

static unsigned int cert_by_sign(void *hsign, void **hcert)
{
	SIGN *g = find(hsign, K_SIGN);
	SESSION *s = g ? g->o.owner : NULL;
	X509 *x = NULL;
	CERT *c;
	if (!g || !find(g->msg, K_MSG))
		return AVCMR_BAD_HSIGN;
	if (!hcert)
		return AVCMR_BAD_PARAM;
	CMS_SignerInfo_get0_algs(g->si, NULL, &x, NULL, NULL);
	if (!x)
		return AVCMR_CERT_NOT_FOUND;
	for (int i = 0; i < s->ncerts; i++)
		if (!X509_cmp(s->certs[i]->x, x)) {
			*hcert = s->certs[i];
			return AVCMR_SUCCESS;
		}
	if (!X509_up_ref(x) || !(c = new_cert(s, x, S_MSG)))
		return AVCMR_ALLOC_ERROR;
	*hcert = c;
	return AVCMR_SUCCESS;
}

EXPORT unsigned int AvCmFindCertBySign_ED(void *hsign, void **hcert) { LOCKED(cert_by_sign(hsign, hcert)); }

static unsigned int msg_verify_sign(void *hmsg, void *hcert, unsigned int flags)
{
	MSG *m = find(hmsg, K_MSG);
	CERT *c = find(hcert, K_CERT);
	STACK_OF(CMS_SignerInfo) *sis = m ? CMS_get0_SignerInfos(m->cms) : NULL;
	if (!m)
		return AVCMR_BAD_HMSG;
	if (!c)
		return AVCMR_BAD_HCERT;
	for (int i = 0; i < sk_CMS_SignerInfo_num(sis); i++)
		if (CMS_SignerInfo_cert_cmp(sk_CMS_SignerInfo_value(sis, i), c->x) == 0)
			return verify_signer(m->o.owner, m->cms, sk_CMS_SignerInfo_value(sis, i), m->content, m->clen, m->has_content, flags);
	return AVCMR_NO_SIGN;
}

EXPORT unsigned int AvCmMsgVerifySign_ED(void *hmsg, void *hcert, unsigned int flags) { LOCKED(msg_verify_sign(hmsg, hcert, flags)); }

static unsigned int open_sig_ac_enum(void *hc, void **henum, void *hsign)
{
	SESSION *s = find(hc, K_SESSION);
	SIGN *g = find(hsign, K_SIGN);
	unsigned char **acs;
	size_t *lens;
	unsigned int r = AVCMR_SUCCESS;
	ENUMR *e;
	int n;
	if (!s)
		return AVCMR_BAD_HC;
	if (!g || !find(g->msg, K_MSG))
		return AVCMR_BAD_HSIGN;
	if (!henum || !(e = new_enum(s)))
		return AVCMR_BAD_PARAM;
	if ((n = ed_signer_acs(g->si, &acs, &lens)) < 0)
		return AVCMR_BAD_FORMAT;
	for (int i = 0; i < n; i++) {
		AC *a = r == AVCMR_SUCCESS ? new_ac(s, acs[i], lens[i]) : NULL;
		if (r == AVCMR_SUCCESS && (!a || !enum_add(e, a)))
			r = AVCMR_BAD_FORMAT;
		free(acs[i]);
	}
	free(acs);
	free(lens);
	if (r == AVCMR_SUCCESS)
		*henum = e;
	return r;
}

EXPORT unsigned int AvCmOpenSigAtrCertEnum_ED(void *hc, void **henum, void *hsign, int flags)
{
	LOCKED(open_sig_ac_enum(hc, henum, hsign));
}

/* The native info window and message attributes have no stand-in */
EXPORT unsigned int AvCmShowObjectInfo_ED(void *h, const char *title, const char *label, const char *ok)
{
	return AVCMR_NOT_IMPLEMENTED;
}

EXPORT unsigned int AvCmMsgSetAttribute_ED(void *hmsg, int attr, const char *param, void **buf, int32_t *len, int flags)
{
	return AVCMR_NOT_IMPLEMENTED;
}
