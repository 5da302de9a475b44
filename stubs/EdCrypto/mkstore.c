/*
 * Build-time maker of the stand-in Avest store (see edstore.h): a root CA, a personal certificate
 * with its key on the token, the ID card certificate (also imported into the store), one
 * attribute certificate for each, and one card reader with the card in it. Usage: mkstore DIR
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <openssl/pem.h>
#include <openssl/rand.h>
#include "edstore.h"

static const char *dir;

static void die(const char *what)
{
	fprintf(stderr, "mkstore: %s failed\n", what);
	exit(1);
}

static ASN1_INTEGER *new_serial(void)
{
	unsigned char b[16];
	BIGNUM *bn;
	ASN1_INTEGER *s;
	if (RAND_bytes(b, sizeof b) != 1)
		die("RAND_bytes");
	b[0] = (b[0] & 0x7F) | 0x10; /* positive, no leading zero byte */
	bn = BN_bin2bn(b, sizeof b, NULL);
	s = BN_to_ASN1_INTEGER(bn, NULL);
	BN_free(bn);
	return s;
}

static void add_ext(X509 *x, X509 *issuer, int nid, const char *value)
{
	X509V3_CTX ctx;
	X509_EXTENSION *e;
	X509V3_set_ctx(&ctx, issuer, x, NULL, NULL, 0);
	if (!(e = X509V3_EXT_conf_nid(NULL, &ctx, nid, value)) || !X509_add_ext(x, e, -1))
		die(value);
	X509_EXTENSION_free(e);
}

static void save(const char *rel, const unsigned char *der, int n)
{
	char path[4096];
	snprintf(path, sizeof path, "%s/%s", dir, rel);
	if (n <= 0 || !ed_write_file(path, der, n))
		die(rel);
}

static void save_key(const char *rel, EVP_PKEY *k)
{
	char path[4096];
	BIO *b;
	snprintf(path, sizeof path, "%s/%s", dir, rel);
	if (!(b = BIO_new_file(path, "w")) || !PEM_write_bio_PrivateKey(b, k, NULL, NULL, 0, NULL, NULL))
		die(rel);
	BIO_free(b);
}

static void save_cert(const char *rel, X509 *x)
{
	unsigned char *der = NULL;
	int n = i2d_X509(x, &der);
	save(rel, der, n);
	OPENSSL_free(der);
}

/* cn, then pairs of (field, value) ending with NULL */
static X509 *make_cert(EVP_PKEY *key, X509 *ca, EVP_PKEY *cakey, int days, const char **name)
{
	X509 *x = X509_new();
	X509_NAME *n = X509_get_subject_name(x);
	for (int i = 0; name[i]; i += 2)
		if (!X509_NAME_add_entry_by_txt(n, name[i], MBSTRING_UTF8, (const unsigned char *)name[i + 1], -1, -1, 0))
			die(name[i]);
	X509_set_version(x, 2);
	X509_set_serialNumber(x, new_serial());
	X509_set_issuer_name(x, ca ? X509_get_subject_name(ca) : n);
	X509_gmtime_adj(X509_getm_notBefore(x), -86400L);
	X509_time_adj_ex(X509_getm_notAfter(x), days, 0, NULL);
	X509_set_pubkey(x, key);
	add_ext(x, ca ? ca : x, NID_basic_constraints, ca ? "critical,CA:FALSE" : "critical,CA:TRUE");
	add_ext(x, ca ? ca : x, NID_key_usage, ca ? "critical,digitalSignature,nonRepudiation" : "critical,keyCertSign,cRLSign");
	add_ext(x, ca ? ca : x, NID_subject_key_identifier, "hash");
	if (ca)
		add_ext(x, ca, NID_authority_key_identifier, "keyid:always");
	if (!ed_sign_x509(x, cakey ? cakey : key))
		die("sign certificate");
	return x;
}

static GENERAL_NAMES *dirname(const X509_NAME *n)
{
	GENERAL_NAMES *g = sk_GENERAL_NAME_new_null();
	GENERAL_NAME *one = GENERAL_NAME_new();
	one->type = GEN_DIRNAME;
	one->d.directoryName = X509_NAME_dup(n);
	sk_GENERAL_NAME_push(g, one);
	return g;
}

static void add_attr(ED_AC *ac, int nid, const char *value)
{
	X509_ATTRIBUTE *a = X509_ATTRIBUTE_create_by_NID(NULL, nid, MBSTRING_UTF8, (const unsigned char *)value, -1);
	if (!a || !sk_X509_ATTRIBUTE_push(ac->info->attrs, a))
		die("attribute");
}

static void make_ac(const char *rel, X509 *holder, X509 *ca, EVP_PKEY *cakey, const char *title, const char *org)
{
	ED_AC *ac = ED_AC_new();
	ED_ACINFO *i = ac->info;
	unsigned char *der = NULL;
	int n;
	ASN1_INTEGER_set(i->version, 1);
	i->holder->base = (ED_ISSUER_SERIAL *)ASN1_item_new(ASN1_ITEM_rptr(ED_ISSUER_SERIAL));
	sk_GENERAL_NAME_free(i->holder->base->issuer);
	i->holder->base->issuer = dirname(X509_get_issuer_name(holder));
	ASN1_INTEGER_free(i->holder->base->serial);
	i->holder->base->serial = ASN1_INTEGER_dup(X509_get0_serialNumber(holder));
	i->issuer->names = dirname(X509_get_subject_name(ca));
	ASN1_INTEGER_free(i->serial);
	i->serial = new_serial();
	ASN1_GENERALIZEDTIME_adj(i->validity->notBefore, time(NULL), -1, 0);
	ASN1_GENERALIZEDTIME_adj(i->validity->notAfter, time(NULL), 365, 0);
	add_attr(ac, NID_title, title);
	add_attr(ac, NID_organizationName, org);
	if (!ed_sign_ac(ac, cakey) || (n = i2d_ED_AC(ac, &der)) <= 0)
		die("attribute certificate");
	save(rel, der, n);
	OPENSSL_free(der);
	ED_AC_free(ac);
}

int main(int argc, char **argv)
{
	static const char *ca_name[] = { "C", "BY", "O", "Стенд СМДО", "CN", "Стенд: корневой УЦ", NULL };
	static const char *my_name[] = { "C", "BY", "O", "Стенд СМДО", "SN", "Иванов", "GN", "Иван Иванович",
		"CN", "Иванов Иван Иванович", NULL };
	static const char *card_name[] = { "C", "BY", "O", "Стенд СМДО", "SN", "Петров", "GN", "Пётр Петрович",
		"CN", "Петров Пётр Петрович", NULL };
	static const char *sub[] = { "my", "other", "ac", "idcard" };
	static const char readers[] = "Stand-in ID card reader 0\tcard\n";
	char path[4096];
	EVP_PKEY *cakey, *mykey, *cardkey;
	X509 *ca, *my, *card;
	if (argc != 2)
		die("usage: mkstore DIR; it");
	dir = argv[1];
	mkdir(dir, 0755);
	for (int i = 0; i < 4; i++) {
		snprintf(path, sizeof path, "%s/%s", dir, sub[i]);
		mkdir(path, 0755);
	}
	if (!ed_init() || !(cakey = EVP_EC_gen("P-256")) || !(mykey = EVP_EC_gen("P-256")) || !(cardkey = EVP_EC_gen("P-256")))
		die("key generation");
	ca = make_cert(cakey, NULL, NULL, 3650, ca_name);
	my = make_cert(mykey, ca, cakey, 730, my_name);
	card = make_cert(cardkey, ca, cakey, 730, card_name);
	save_cert("ca.der", ca);
	save_cert("my/personal.der", my);
	save_key("my/personal.key", mykey);
	save_cert("other/idcard.der", card);
	save_cert("idcard/card.der", card);
	save_key("idcard/card.key", cardkey);
	make_ac("ac/personal.der", my, ca, cakey, "Начальник отдела", "Стенд СМДО");
	make_ac("ac/idcard.der", card, ca, cakey, "Специалист", "Стенд СМДО");
	save("readers", (const unsigned char *)readers, (int)strlen(readers));
	return 0;
}
