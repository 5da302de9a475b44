/*
 * Stand-in for the Avest certificate store and its crypto (see edstore.h): store files,
 * attribute certificates, signing under the bign label, CMS signatures and chain checks.
 */
#include <errno.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/err.h>
#include <openssl/pem.h>
#include "edstore.h"
#include "avcmr.h"

#ifndef STORE_DIR
#define STORE_DIR "store"
#endif

ASN1_SEQUENCE(ED_ISSUER_SERIAL) = {
	ASN1_SEQUENCE_OF(ED_ISSUER_SERIAL, issuer, GENERAL_NAME),
	ASN1_SIMPLE(ED_ISSUER_SERIAL, serial, ASN1_INTEGER)
} ASN1_SEQUENCE_END(ED_ISSUER_SERIAL)

ASN1_SEQUENCE(ED_HOLDER) = {
	ASN1_IMP_OPT(ED_HOLDER, base, ED_ISSUER_SERIAL, 0)
} ASN1_SEQUENCE_END(ED_HOLDER)

ASN1_SEQUENCE(ED_V2FORM) = {
	ASN1_SEQUENCE_OF_OPT(ED_V2FORM, names, GENERAL_NAME)
} ASN1_SEQUENCE_END(ED_V2FORM)

ASN1_SEQUENCE(ED_ACVALIDITY) = {
	ASN1_SIMPLE(ED_ACVALIDITY, notBefore, ASN1_GENERALIZEDTIME),
	ASN1_SIMPLE(ED_ACVALIDITY, notAfter, ASN1_GENERALIZEDTIME)
} ASN1_SEQUENCE_END(ED_ACVALIDITY)

ASN1_SEQUENCE(ED_ACINFO) = {
	ASN1_SIMPLE(ED_ACINFO, version, ASN1_INTEGER),
	ASN1_SIMPLE(ED_ACINFO, holder, ED_HOLDER),
	ASN1_IMP(ED_ACINFO, issuer, ED_V2FORM, 0),
	ASN1_SIMPLE(ED_ACINFO, sigalg, X509_ALGOR),
	ASN1_SIMPLE(ED_ACINFO, serial, ASN1_INTEGER),
	ASN1_SIMPLE(ED_ACINFO, validity, ED_ACVALIDITY),
	ASN1_SEQUENCE_OF(ED_ACINFO, attrs, X509_ATTRIBUTE)
} ASN1_SEQUENCE_END(ED_ACINFO)

ASN1_SEQUENCE(ED_AC) = {
	ASN1_SIMPLE(ED_AC, info, ED_ACINFO),
	ASN1_SIMPLE(ED_AC, alg, X509_ALGOR),
	ASN1_SIMPLE(ED_AC, sig, ASN1_BIT_STRING)
} ASN1_SEQUENCE_END(ED_AC)

IMPLEMENT_ASN1_FUNCTIONS(ED_ACINFO)
IMPLEMENT_ASN1_FUNCTIONS(ED_AC)

static pthread_once_t once = PTHREAD_ONCE_INIT;
static int init_ok;

static void init_once(void)
{
	/* bign-with-hbelt is taken for ECDSA with SHA-256 (see edstore.h) */
	int nid = OBJ_create(ED_BIGN_OID, "bign-with-hbelt", "bign-with-hbelt (stand-in: ecdsa-with-SHA256)");
	init_ok = nid != NID_undef && OBJ_add_sigid(nid, NID_sha256, NID_X9_62_id_ecPublicKey);
}

int ed_init(void)
{
	pthread_once(&once, init_once);
	return init_ok;
}

const char *ed_store_dir(void)
{
	const char *d = getenv("EDCRYPTO_STORE");
	return d && *d ? d : STORE_DIR;
}

char *ed_path(const char *rel)
{
	const char *d = ed_store_dir();
	char *p = malloc(strlen(d) + strlen(rel) + 2);
	if (p)
		sprintf(p, "%s/%s", d, rel);
	return p;
}

unsigned char *ed_read_file(const char *path, size_t *len)
{
	FILE *f = fopen(path, "rb");
	unsigned char *buf = NULL;
	long n;
	if (!f)
		return NULL;
	if (fseek(f, 0, SEEK_END) == 0 && (n = ftell(f)) >= 0 && fseek(f, 0, SEEK_SET) == 0
		&& (buf = malloc(n ? n : 1)) && fread(buf, 1, n, f) == (size_t)n)
		*len = n;
	else {
		free(buf);
		buf = NULL;
	}
	fclose(f);
	return buf;
}

int ed_write_file(const char *path, const unsigned char *data, size_t len)
{
	FILE *f = fopen(path, "wb");
	int ok = f && fwrite(data, 1, len, f) == len;
	if (f && fclose(f) != 0)
		ok = 0;
	return ok;
}

X509 *ed_load_cert(const char *path)
{
	size_t len;
	unsigned char *der = ed_read_file(path, &len);
	const unsigned char *p = der;
	X509 *x = der ? d2i_X509(NULL, &p, (long)len) : NULL;
	free(der);
	return x;
}

EVP_PKEY *ed_load_key(const char *path)
{
	BIO *b = BIO_new_file(path, "r");
	EVP_PKEY *k = b ? PEM_read_bio_PrivateKey(b, NULL, NULL, NULL) : NULL;
	BIO_free(b);
	return k;
}

/* Signs der with key (SHA-256) into sig, labelling alg(s) with the bign OID */
static int sign_der(const unsigned char *der, int n, EVP_PKEY *key, ASN1_BIT_STRING *sig)
{
	EVP_MD_CTX *ctx = EVP_MD_CTX_new();
	unsigned char *s = NULL;
	size_t slen = 0;
	int ok = ctx && EVP_DigestSignInit(ctx, NULL, EVP_sha256(), NULL, key) > 0
		&& EVP_DigestSign(ctx, NULL, &slen, der, n) > 0 && (s = OPENSSL_malloc(slen))
		&& EVP_DigestSign(ctx, s, &slen, der, n) > 0 && ASN1_BIT_STRING_set(sig, s, (int)slen);
	if (ok) {
		sig->flags &= ~0x07;
		sig->flags |= ASN1_STRING_FLAG_BITS_LEFT;
	}
	OPENSSL_free(s);
	EVP_MD_CTX_free(ctx);
	return ok;
}

static int set_bign(X509_ALGOR *alg)
{
	ASN1_OBJECT *o = OBJ_txt2obj(ED_BIGN_OID, 1);
	return o && X509_ALGOR_set0(alg, o, V_ASN1_UNDEF, NULL);
}

int ed_sign_x509(X509 *x, EVP_PKEY *key)
{
	const ASN1_BIT_STRING *sig;
	const X509_ALGOR *alg;
	unsigned char *der = NULL;
	int n, ok;
	X509_get0_signature(&sig, &alg, x);
	if (!set_bign((X509_ALGOR *)X509_get0_tbs_sigalg(x)) || !set_bign((X509_ALGOR *)alg))
		return 0;
	n = i2d_re_X509_tbs(x, &der);
	ok = n > 0 && sign_der(der, n, key, (ASN1_BIT_STRING *)sig);
	OPENSSL_free(der);
	return ok;
}

int ed_sign_ac(ED_AC *ac, EVP_PKEY *key)
{
	unsigned char *der = NULL;
	int n, ok;
	if (!set_bign(ac->info->sigalg) || !set_bign(ac->alg))
		return 0;
	n = i2d_ED_ACINFO(ac->info, &der);
	ok = n > 0 && sign_der(der, n, key, ac->sig);
	OPENSSL_free(der);
	return ok;
}

char *ed_serial_hex(const ASN1_INTEGER *serial)
{
	const unsigned char *d = ASN1_STRING_get0_data(serial);
	int n = ASN1_STRING_length(serial);
	char *s = malloc(2 * n + 1);
	if (!s)
		return NULL;
	for (int i = 0; i < n; i++)
		sprintf(s + 2 * i, "%02X", d[i]);
	s[2 * n] = 0;
	return s;
}

static const X509_NAME *first_dirname(GENERAL_NAMES *names)
{
	for (int i = 0; i < sk_GENERAL_NAME_num(names); i++) {
		GENERAL_NAME *g = sk_GENERAL_NAME_value(names, i);
		if (g->type == GEN_DIRNAME)
			return g->d.directoryName;
	}
	return NULL;
}

const ASN1_INTEGER *ed_ac_holder_serial(const ED_AC *ac)
{
	return ac->info->holder->base ? ac->info->holder->base->serial : NULL;
}

const X509_NAME *ed_ac_holder_issuer(const ED_AC *ac)
{
	return ac->info->holder->base ? first_dirname(ac->info->holder->base->issuer) : NULL;
}

const X509_NAME *ed_ac_issuer(const ED_AC *ac)
{
	return first_dirname(ac->info->issuer->names);
}

/* DER length octets; returns their count */
static size_t der_len(unsigned char *out, size_t len)
{
	if (len < 0x80) {
		out[0] = (unsigned char)len;
		return 1;
	}
	size_t n = 0;
	for (size_t l = len; l; l >>= 8)
		n++;
	out[0] = 0x80 | (unsigned char)n;
	for (size_t i = 0; i < n; i++)
		out[n - i] = (unsigned char)(len >> (8 * i));
	return n + 1;
}

/* signer-attributes: SEQUENCE OF certifiedAttributes [1] IMPLICIT AttributeCertificate */
static int add_signer_acs(CMS_SignerInfo *si, unsigned char **acs, size_t *aclens, int nacs)
{
	size_t body = 0, off;
	unsigned char *seq;
	int ok;
	for (int i = 0; i < nacs; i++)
		body += aclens[i];
	if (!(seq = malloc(body + 10)))
		return 0;
	seq[0] = 0x30;
	off = 1 + der_len(seq + 1, body);
	for (int i = 0; i < nacs; i++) {
		memcpy(seq + off, acs[i], aclens[i]);
		seq[off] = 0xA1;
		off += aclens[i];
	}
	ok = CMS_signed_add1_attr_by_NID(si, NID_id_smime_aa_ets_signerAttr, V_ASN1_SEQUENCE, seq, (int)off) > 0;
	free(seq);
	return ok;
}

unsigned char *ed_cms_sign(X509 *signer, EVP_PKEY *key, const unsigned char *data, size_t len,
	unsigned char **acs, size_t *aclens, int nacs, int detached, size_t *outlen)
{
	unsigned int flags = CMS_BINARY | CMS_PARTIAL | CMS_NOSMIMECAP | (detached ? CMS_DETACHED : 0);
	CMS_ContentInfo *cms = CMS_sign(NULL, NULL, NULL, NULL, flags);
	CMS_SignerInfo *si = cms ? CMS_add1_signer(cms, signer, key, EVP_sha256(), flags) : NULL;
	BIO *in = BIO_new_mem_buf(data, (int)len);
	unsigned char *out = NULL;
	int n = 0;
	if (si && in && (nacs == 0 || add_signer_acs(si, acs, aclens, nacs)) && CMS_final(cms, in, NULL, flags) > 0)
		n = i2d_CMS_ContentInfo(cms, &out);
	BIO_free(in);
	CMS_ContentInfo_free(cms);
	if (n <= 0)
		return NULL;
	*outlen = n;
	return out;
}

int ed_signer_acs(CMS_SignerInfo *si, unsigned char ***acs, size_t **aclens)
{
	int idx = CMS_signed_get_attr_by_NID(si, NID_id_smime_aa_ets_signerAttr, -1), count = 0, tag, cls;
	ASN1_TYPE *t = idx < 0 ? NULL : X509_ATTRIBUTE_get0_type(CMS_signed_get_attr(si, idx), 0);
	const unsigned char *p, *end, *start;
	long l;
	*acs = NULL;
	*aclens = NULL;
	if (!t || t->type != V_ASN1_SEQUENCE)
		return 0;
	p = t->value.sequence->data;
	if (ASN1_get_object(&p, &l, &tag, &cls, t->value.sequence->length) & 0x80 || tag != V_ASN1_SEQUENCE)
		return -1;
	for (end = p + l; p < end; p += l) {
		start = p;
		if (ASN1_get_object(&p, &l, &tag, &cls, end - p) & 0x80)
			return -1;
		if (cls == V_ASN1_CONTEXT_SPECIFIC && tag == 1) {
			size_t n = (size_t)(p - start) + l;
			*acs = realloc(*acs, (count + 1) * sizeof(**acs));
			*aclens = realloc(*aclens, (count + 1) * sizeof(**aclens));
			(*acs)[count] = malloc(n);
			memcpy((*acs)[count], start, n);
			(*acs)[count][0] = 0x30;
			(*aclens)[count++] = n;
		}
	}
	return count;
}

unsigned int ed_check_cert(X509 *x, X509 *root, time_t at, int *layer)
{
	*layer = 2;
	if (!root || X509_NAME_cmp(X509_get_subject_name(root), X509_get_issuer_name(x)) != 0)
		return AVCMR_CERT_CA_NOT_FOUND;
	if (X509_cmp(x, root) != 0 && (X509_verify(root, X509_get0_pubkey(root)) != 1
		|| X509_cmp_time(X509_get0_notBefore(root), &at) > 0 || X509_cmp_time(X509_get0_notAfter(root), &at) < 0))
		return AVCMR_CERT_CA_INVALID;
	*layer = 1;
	if (X509_verify(x, X509_get0_pubkey(root)) != 1)
		return AVCMR_CERT_SIGN_INVALID;
	if (X509_cmp_time(X509_get0_notBefore(x), &at) > 0)
		return AVCMR_CERT_NOT_VALID_YET;
	if (X509_cmp_time(X509_get0_notAfter(x), &at) < 0)
		return AVCMR_CERT_EXPIRED;
	return AVCMR_SUCCESS;
}

unsigned int ed_check_ac(ED_AC *ac, X509 *root, time_t at, int *layer)
{
	const X509_NAME *issuer = ed_ac_issuer(ac);
	int l;
	*layer = 2;
	if (!root || !issuer || X509_NAME_cmp(X509_get_subject_name(root), issuer) != 0)
		return AVCMR_CERT_CA_NOT_FOUND;
	if (ed_check_cert(root, root, at, &l) != AVCMR_SUCCESS)
		return AVCMR_CERT_CA_INVALID;
	*layer = 1;
	if (ASN1_item_verify(ASN1_ITEM_rptr(ED_ACINFO), ac->alg, ac->sig, ac->info, X509_get0_pubkey(root)) != 1)
		return AVCMR_CERT_SIGN_INVALID;
	if (ASN1_TIME_cmp_time_t(ac->info->validity->notBefore, at) > 0)
		return AVCMR_CERT_NOT_VALID_YET;
	if (ASN1_TIME_cmp_time_t(ac->info->validity->notAfter, at) < 0)
		return AVCMR_CERT_EXPIRED;
	return AVCMR_SUCCESS;
}
