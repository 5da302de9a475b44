/*
 * Stand-in for the Windows CryptoAPI calls of BeltCalculator and AvConnector (advapi32.dll,
 * crypt32.dll, kernel32.dll as 001 VellaDor declares them in Advapi32_dll.cs, Crypt32_dll.cs and
 * Kernel32_dll.cs), with the Avest CSP Bel installed. Built as libCapiBelt.so; Mono loads it in
 * place of those libraries through the dllmap in VellaDor.dll.config.
 *
 * One provider is installed: "Avest CSP Bel (stand-in)" of type 423. The BELT hash OID
 * 1.2.112.0.2.0.34.101.31.81 is registered with ALG_ID 0x8031. Honest substitute: BELT
 * (STB 34.101.31) is not in OpenSSL, so the hash object computes SHA-256, which has the same
 * 32-byte size; its values do not match real BELT hashes. The system stores hold no CRLs.
 * Errors are set as the Win32 last error (errno, which Mono reads for SetLastError), and
 * FormatMessageW gives their texts.
 * Strings of the W functions are UTF-16, as Mono marshals CharSet.Unicode.
 */
#include <errno.h>
#include <iconv.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/evp.h>

#define EXPORT __attribute__((visibility("default")))
#define CSP_TYPE 423u
#define CALG_BELT 0x8031u
#define CRYPT_VERIFYCONTEXT 0xF0000000u
#define HP_ALGID 1u
#define HP_HASHVAL 2u
#define HP_HASHSIZE 4u
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define NTE_BAD_HASH 0x80090002u
#define NTE_BAD_ALGID 0x80090008u
#define NTE_BAD_HASH_STATE 0x8009000Cu
#define NTE_BAD_UID 0x80090001u
#define NTE_BAD_TYPE 0x8009000Au
#define NTE_BAD_FLAGS 0x80090009u
#define NTE_KEYSET_NOT_DEF 0x80090019u
#define NTE_PROV_TYPE_NOT_DEF 0x80090017u
#define FORMAT_MESSAGE_ALLOCATE_BUFFER 0x100u

typedef int BOOL;
typedef struct { uint32_t magic; } PROV;
typedef struct { uint32_t magic; EVP_MD_CTX *ctx; int done; unsigned char value[32]; } HASH;
typedef struct { uint32_t cbData; uint8_t *pbData; } CRYPT_DATA_BLOB;
typedef struct {
	uint32_t cbSize;
	const char *pszOID;
	const uint16_t *pwszName;
	uint32_t dwGroupId;
	uint32_t Algid;
	CRYPT_DATA_BLOB ExtraInfo;
	const uint16_t *pwszCNGAlgid, *pwszCNGExtraAlgid;
} CRYPT_OID_INFO;

static const uint16_t belt_name[] = { 'b', 'e', 'l', 't', '-', 'h', 'a', 's', 'h', 0 };
static const uint16_t empty_name[] = { 0 };
static const CRYPT_OID_INFO belt_info = { sizeof(CRYPT_OID_INFO), "1.2.112.0.2.0.34.101.31.81", belt_name,
	1 /* CRYPT_HASH_ALG_OID_GROUP_ID */, CALG_BELT, { 0, NULL }, empty_name, empty_name };
static const char provider[] = "Avest CSP Bel (stand-in)";

static BOOL fail(unsigned int code)
{
	errno = (int)code;
	return 0;
}

static BOOL ok(void)
{
	errno = 0;
	return 1;
}

/* UTF-16 string compare with an ASCII one; NULL or "" means "default" */
static int is_default_or(const uint16_t *w, const char *s)
{
	if (!w || !*w)
		return 1;
	for (; *w && *s; w++, s++)
		if (*w != (unsigned char)*s)
			return 0;
	return !*w && !*s;
}

EXPORT BOOL CryptEnumProvidersW(uint32_t index, uint32_t *reserved, uint32_t flags, uint32_t *type, uint16_t *name, uint32_t *cb)
{
	uint32_t need = (uint32_t)(sizeof provider * 2);
	if (reserved || flags || !type || !cb)
		return fail(ERROR_INVALID_PARAMETER);
	if (index > 0)
		return fail(ERROR_NO_MORE_ITEMS);
	*type = CSP_TYPE;
	if (name && *cb < need) {
		*cb = need;
		return fail(ERROR_MORE_DATA);
	}
	*cb = need;
	for (size_t i = 0; name && i < sizeof provider; i++)
		name[i] = (unsigned char)provider[i];
	return ok();
}

EXPORT BOOL CryptAcquireContextW(void **prov, const uint16_t *container, const uint16_t *name, uint32_t type, uint32_t flags)
{
	PROV *p;
	if (!prov)
		return fail(ERROR_INVALID_PARAMETER);
	if (type != CSP_TYPE)
		return fail(NTE_PROV_TYPE_NOT_DEF);
	if (!is_default_or(name, provider))
		return fail(NTE_KEYSET_NOT_DEF);
	if (flags != CRYPT_VERIFYCONTEXT) /* the stand-in has no key containers */
		return fail(NTE_BAD_FLAGS);
	if (!(p = malloc(sizeof *p)))
		return fail(ERROR_INVALID_PARAMETER);
	p->magic = 0x50524F56;
	*prov = p;
	return ok();
}

EXPORT BOOL CryptReleaseContext(PROV *p, uint32_t flags)
{
	if (!p || p->magic != 0x50524F56)
		return fail(NTE_BAD_UID);
	p->magic = 0;
	free(p);
	return ok();
}

EXPORT BOOL CryptCreateHash(PROV *p, uint32_t alg, void *key, uint32_t flags, HASH **ph)
{
	HASH *h;
	if (!p || p->magic != 0x50524F56)
		return fail(NTE_BAD_UID);
	if (alg != CALG_BELT)
		return fail(NTE_BAD_ALGID);
	if (!ph || key || flags)
		return fail(ERROR_INVALID_PARAMETER);
	if (!(h = calloc(1, sizeof *h)) || !(h->ctx = EVP_MD_CTX_new()) || !EVP_DigestInit_ex(h->ctx, EVP_sha256(), NULL)) {
		free(h);
		return fail(NTE_BAD_ALGID);
	}
	h->magic = 0x48415348;
	*ph = h;
	return ok();
}

EXPORT BOOL CryptHashData(HASH *h, const unsigned char *data, uint32_t len, uint32_t flags)
{
	if (!h || h->magic != 0x48415348)
		return fail(NTE_BAD_HASH);
	if (h->done)
		return fail(NTE_BAD_HASH_STATE);
	if ((!data && len) || !EVP_DigestUpdate(h->ctx, data, len))
		return fail(ERROR_INVALID_PARAMETER);
	return ok();
}

EXPORT BOOL CryptGetHashParam(HASH *h, uint32_t param, unsigned char *data, uint32_t *len, uint32_t flags)
{
	uint32_t v;
	if (!h || h->magic != 0x48415348)
		return fail(NTE_BAD_HASH);
	if (!len)
		return fail(ERROR_INVALID_PARAMETER);
	if (param == HP_ALGID || param == HP_HASHSIZE) {
		v = param == HP_ALGID ? CALG_BELT : 32;
		if (data && *len < 4)
			return *len = 4, fail(ERROR_MORE_DATA);
		if (data)
			memcpy(data, &v, 4);
		*len = 4;
		return ok();
	}
	if (param != HP_HASHVAL)
		return fail(NTE_BAD_TYPE);
	if (data && *len < 32)
		return *len = 32, fail(ERROR_MORE_DATA);
	if (data && !h->done) {
		if (!EVP_DigestFinal_ex(h->ctx, h->value, NULL))
			return fail(NTE_BAD_HASH_STATE);
		h->done = 1;
	}
	if (data)
		memcpy(data, h->value, 32);
	*len = 32;
	return ok();
}

EXPORT BOOL CryptDestroyHash(HASH *h)
{
	if (!h || h->magic != 0x48415348)
		return fail(NTE_BAD_HASH);
	h->magic = 0;
	EVP_MD_CTX_free(h->ctx);
	free(h);
	return ok();
}

EXPORT const CRYPT_OID_INFO *CryptFindOIDInfo(uint32_t keytype, const char *key, uint32_t group)
{
	/* CRYPT_OID_INFO_OID_KEY = 1; group 0 = any */
	if (keytype == 1 && key && !strcmp(key, belt_info.pszOID) && (group == 0 || group == belt_info.dwGroupId))
		return &belt_info;
	return NULL;
}

/* System stores of the stand-in hold no revocation lists */
EXPORT void *CertOpenSystemStoreW(void *prov, const uint16_t *name)
{
	static uint32_t store = 0x53544F52;
	if (!name || !*name)
		return fail(ERROR_INVALID_PARAMETER), NULL;
	errno = 0;
	return &store;
}

EXPORT void *CertEnumCRLsInStore(void *store, void *prev)
{
	errno = (int)0x80092004u; /* CRYPT_E_NOT_FOUND */
	return NULL;
}

EXPORT BOOL CertCloseStore(void *store, uint32_t flags)
{
	return store ? ok() : fail(ERROR_INVALID_PARAMETER);
}

/* ---- kernel32 ---- */

static const struct { unsigned int code; const char *text; } messages[] = {
	{ ERROR_INVALID_PARAMETER, "Параметр задан неверно." },
	{ ERROR_MORE_DATA, "Имеются дополнительные данные." },
	{ ERROR_NO_MORE_ITEMS, "Больше данных нет." },
	{ NTE_BAD_UID, "Неправильный дескриптор криптопровайдера." },
	{ NTE_BAD_HASH, "Неправильный хеш." },
	{ NTE_BAD_ALGID, "Указан неправильный алгоритм." },
	{ NTE_BAD_FLAGS, "Указан неправильный флаг." },
	{ NTE_BAD_TYPE, "Указан неправильный тип." },
	{ NTE_BAD_HASH_STATE, "Хеш не допускает этой операции." },
	{ NTE_KEYSET_NOT_DEF, "Криптопровайдер не найден." },
	{ NTE_PROV_TYPE_NOT_DEF, "Тип криптопровайдера не определен." },
};

EXPORT uint32_t FormatMessageW(uint32_t flags, const void *source, uint32_t id, uint32_t lang, uint16_t **buf, uint32_t size, void *args)
{
	const char *text = NULL;
	char *in;
	size_t inlen, outlen;
	uint16_t *out;
	iconv_t cd;
	for (size_t i = 0; i < sizeof messages / sizeof *messages; i++)
		if (messages[i].code == id)
			text = messages[i].text;
	if (!text || !buf || !(flags & FORMAT_MESSAGE_ALLOCATE_BUFFER))
		return fail(ERROR_INVALID_PARAMETER), 0;
	inlen = strlen(text);
	outlen = 2 * inlen + 2;
	if (!(out = calloc(1, outlen)) || (cd = iconv_open("UTF-16LE", "UTF-8")) == (iconv_t)-1) {
		free(out);
		return fail(ERROR_INVALID_PARAMETER), 0;
	}
	in = (char *)text;
	char *o = (char *)out;
	iconv(cd, &in, &inlen, &o, &outlen);
	iconv_close(cd);
	*buf = out;
	errno = 0;
	return (uint32_t)((uint16_t *)o - out);
}

EXPORT void *LocalFree(void *p)
{
	free(p);
	return NULL;
}
