/*
 * Stand-in for the Avest certificate store, token and ID card that EdCrypto.dll and the KP
 * service (NT Client Software) work with. Shared by libEdCrypto.so, libWinscard.so, mkstore and
 * the KP service stand-in (stubs/KpService).
 *
 * The store is a folder made at build time by mkstore (never committed):
 *   ca.der              root certification authority (the "RootAuthority" list, param 271)
 *   my/NAME.der, .key   personal certificates with their private keys (the token, param 270)
 *   other/NAME.der      other certificates of the store (the ID card certificate, imported)
 *   ac/NAME.der         attribute certificates (RFC 5755) issued for the certificates above
 *   idcard/card.der,key the certificate and key on the stand-in ID card (read by the KP service)
 *   readers             card readers: one line "name<TAB>card" or "name<TAB>empty"
 * Its folder is $EDCRYPTO_STORE, else the folder compiled in by the Makefile (STORE_DIR).
 *
 * Honest substitutes, since OpenSSL has no bign/belt: keys are EC P-256 and every certificate is
 * signed with ECDSA/SHA-256 but labelled with the bign-with-hbelt OID 1.2.112.0.2.0.34.101.45.12,
 * which ed_init() registers with OpenSSL as ECDSA/SHA-256, so chains verify for real.
 * CMS signatures use SHA-256 and ECDSA. Attribute certificates go into a signature as the CAdES
 * signed attribute signer-attributes (1.2.840.113549.1.9.16.2.18), certifiedAttributes [1].
 */
#ifndef EDSTORE_H
#define EDSTORE_H

#include <stddef.h>
#include <time.h>
#include <openssl/asn1t.h>
#include <openssl/cms.h>
#include <openssl/x509v3.h>

#define ED_BIGN_OID "1.2.112.0.2.0.34.101.45.12"

/* Attribute certificate (RFC 5755), the parts the stand-in writes and reads */
typedef struct { GENERAL_NAMES *issuer; ASN1_INTEGER *serial; } ED_ISSUER_SERIAL;
typedef struct { ED_ISSUER_SERIAL *base; } ED_HOLDER;
typedef struct { GENERAL_NAMES *names; } ED_V2FORM;
typedef struct { ASN1_GENERALIZEDTIME *notBefore, *notAfter; } ED_ACVALIDITY;
typedef struct {
	ASN1_INTEGER *version;
	ED_HOLDER *holder;
	ED_V2FORM *issuer;
	X509_ALGOR *sigalg;
	ASN1_INTEGER *serial;
	ED_ACVALIDITY *validity;
	STACK_OF(X509_ATTRIBUTE) *attrs;
} ED_ACINFO;
typedef struct { ED_ACINFO *info; X509_ALGOR *alg; ASN1_BIT_STRING *sig; } ED_AC;
DECLARE_ASN1_ITEM(ED_ISSUER_SERIAL)
DECLARE_ASN1_FUNCTIONS(ED_ACINFO)
DECLARE_ASN1_FUNCTIONS(ED_AC)

int ed_init(void);
const char *ed_store_dir(void);
char *ed_path(const char *rel);                      /* malloc'd store path */
unsigned char *ed_read_file(const char *path, size_t *len);
int ed_write_file(const char *path, const unsigned char *data, size_t len);
X509 *ed_load_cert(const char *path);
EVP_PKEY *ed_load_key(const char *path);

/* Signs a certificate or an AC body with the CA key under the bign-with-hbelt label */
int ed_sign_x509(X509 *x, EVP_PKEY *key);
int ed_sign_ac(ED_AC *ac, EVP_PKEY *key);

/* Serial as upper-case hex without spaces, as X509Certificate.GetSerialNumberString gives it */
char *ed_serial_hex(const ASN1_INTEGER *serial);
/* The holder serial and issuer of an AC */
const ASN1_INTEGER *ed_ac_holder_serial(const ED_AC *ac);
const X509_NAME *ed_ac_holder_issuer(const ED_AC *ac);
const X509_NAME *ed_ac_issuer(const ED_AC *ac);

/* Detached (or attached) CMS signature with signing time and the given ACs (DER) */
unsigned char *ed_cms_sign(X509 *signer, EVP_PKEY *key, const unsigned char *data, size_t len,
	unsigned char **acs, size_t *aclens, int nacs, int detached, size_t *outlen);
/* The ACs of the signer-attributes attribute of a signer (DER copies, count returned) */
int ed_signer_acs(CMS_SignerInfo *si, unsigned char ***acs, size_t **aclens);

/* Certificate and AC checks against a root: 0 or an AvCmResult code; layer 1 = the object
   itself is at fault, 2 = its issuer */
unsigned int ed_check_cert(X509 *x, X509 *root, time_t at, int *layer);
unsigned int ed_check_ac(ED_AC *ac, X509 *root, time_t at, int *layer);

#endif
