/*
 * Stand-in for the KP service of NT Client Software, which signs with the ID card over HTTP
 * (001 VellaDor KpClient/KpSigner). Built as build/ntclientsoftware.
 * Usage: ntclientsoftware [--port N] [--home DIR]
 *
 * On start it sets up, as the installed program would, what the checks in front of KP signing
 * (KpProcessLogic, KpChecker) look for: its process is named ntclientsoftware; it writes
 * DIR/config/NTClientSoftware.ini ([last_token] name=id_card, [idcard] reader=the first reader of
 * the stand-in store, see stubs/EdCrypto/edstore.h) and the uninstall entry "NT Client Software"
 * with InstallLocation=DIR in the current user's registry of Mono
 * (~/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/uninstall/).
 * The reader and the card in it are the stand-in store's (libWinscard.so reports them).
 *
 * Then it answers on 127.0.0.1:N (default 8084, 0 = a free port) and prints
 * "listening http://127.0.0.1:PORT" on stdout:
 *   POST /sign_kta_cms    {"data": base64, "isDetached": "true"|"false"}
 *   POST /sign_kta_cms_ac {"data": base64, "isDetached": ..., "AC": base64 DER}
 *   -> 200 {"sig": base64 CMS, "cok": base64 card certificate, "error": 0}
 * signed with the key of the stand-in ID card (store idcard/), the AC put into the signature as
 * the EdCrypto stand-in does. No PIN is asked. A bad request gets 400 {"error": 400}, another
 * operation 404 {"error": 928}, no card in the reader 500 {"error": 929}.
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <errno.h>
#include <netinet/in.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <unistd.h>
#include <openssl/evp.h>
#include "edstore.h"

#ifndef HOME_DIR
#define HOME_DIR "NTClientSoftware"
#endif
#define MAX_BODY (64L << 20)

static void die(const char *what)
{
	fprintf(stderr, "ntclientsoftware: %s: %s\n", what, strerror(errno));
	exit(1);
}

static void mkdirs(char *path)
{
	for (char *p = path + 1; *p; p++)
		if (*p == '/') {
			*p = 0;
			mkdir(path, 0755);
			*p = '/';
		}
	mkdir(path, 0755);
}

static void write_text(const char *path, const char *text)
{
	if (!ed_write_file(path, (const unsigned char *)text, strlen(text)))
		die(path);
}

/* The first reader of the store that has a card, else the first one */
static char *store_reader(int *card)
{
	char *path = ed_path("readers"), *name = NULL;
	size_t len;
	char *text = path ? (char *)ed_read_file(path, &len) : NULL;
	free(path);
	*card = 0;
	for (char *line = text, *end; text && line < text + len; line = end + 1) {
		if (!(end = memchr(line, '\n', text + len - line)))
			end = text + len;
		char *tab = memchr(line, '\t', end - line);
		if (!tab || (name && *card))
			continue;
		int has = end - tab > 4 && !strncmp(tab + 1, "card", 4);
		if (!name || has) {
			free(name);
			name = strndup(line, tab - line);
			*card = has;
		}
	}
	free(text);
	return name;
}

static void setup(const char *home)
{
	char path[4096], text[8192], *esc = text;
	int card;
	char *reader = store_reader(&card);
	snprintf(path, sizeof path, "%s/config", home);
	mkdirs(path);
	snprintf(text, sizeof text, "[last_token]\nname=id_card\n[idcard]\nreader=%s\n", reader ? reader : "");
	strcat(path, "/NTClientSoftware.ini");
	write_text(path, text);
	free(reader);
	snprintf(path, sizeof path, "%s/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/uninstall/ntclientsoftware",
		getenv("HOME") ? getenv("HOME") : ".");
	mkdirs(path);
	strcat(path, "/values.xml");
	esc += sprintf(esc, "<values>\n<value name=\"DisplayName\"\ntype=\"string\">NT Client Software</value>\n"
		"<value name=\"InstallLocation\"\ntype=\"string\">");
	for (const char *p = home; *p && esc < text + sizeof text - 64; p++)
		esc += *p == '&' ? sprintf(esc, "&amp;") : *p == '<' ? sprintf(esc, "&lt;") : *p == '>' ? sprintf(esc, "&gt;") : sprintf(esc, "%c", *p);
	sprintf(esc, "</value>\n</values>\n");
	write_text(path, text);
}

/* The string value of "key" in a flat JSON object, unescaped (malloc'd), or NULL */
static char *json_string(const char *body, const char *key)
{
	char pat[64];
	const char *p = body;
	snprintf(pat, sizeof pat, "\"%s\"", key);
	while ((p = strstr(p, pat))) {
		const char *q = p + strlen(pat);
		while (*q == ' ' || *q == '\t' || *q == '\r' || *q == '\n')
			q++;
		p = q;
		if (*q++ != ':')
			continue;
		while (*q == ' ' || *q == '\t' || *q == '\r' || *q == '\n')
			q++;
		if (*q++ != '"')
			return NULL;
		char *out = malloc(strlen(q) + 1), *o = out;
		for (; out && *q && *q != '"'; q++)
			*o++ = *q == '\\' && q[1] ? (++q, *q == 'n' ? '\n' : *q == 'r' ? '\r' : *q == 't' ? '\t' : *q) : *q;
		if (out)
			*o = 0;
		return out;
	}
	return NULL;
}

static unsigned char *unbase64(const char *s, size_t *len)
{
	int n = 0, m = 0, l = (int)strlen(s);
	unsigned char *out = malloc(l + 3);
	EVP_ENCODE_CTX *ctx = EVP_ENCODE_CTX_new();
	EVP_DecodeInit(ctx);
	if (!out || EVP_DecodeUpdate(ctx, out, &n, (const unsigned char *)s, l) < 0 || EVP_DecodeFinal(ctx, out + n, &m) < 0) {
		free(out);
		out = NULL;
	}
	EVP_ENCODE_CTX_free(ctx);
	*len = (size_t)(n + m);
	return out;
}

static char *base64(const unsigned char *d, size_t len)
{
	char *out = malloc(4 * ((len + 2) / 3) + 1);
	if (out)
		EVP_EncodeBlock((unsigned char *)out, d, (int)len);
	return out;
}

static void reply(int fd, int status, const char *json)
{
	char head[256];
	const char *reason = status == 200 ? "OK" : status == 400 ? "Bad Request" : status == 404 ? "Not Found" : "Internal Server Error";
	int n = snprintf(head, sizeof head, "HTTP/1.1 %d %s\r\nContent-Type: application/json; charset=utf-8\r\n"
		"Content-Length: %zu\r\nConnection: close\r\n\r\n", status, reason, strlen(json));
	if (write(fd, head, n) < 0 || write(fd, json, strlen(json)) < 0)
		perror("ntclientsoftware: write");
}

static void sign(int fd, const char *body, int with_ac)
{
	char *data64 = json_string(body, "data"), *det = json_string(body, "isDetached");
	char *ac64 = with_ac ? json_string(body, "AC") : NULL, *sig64 = NULL, *cok64 = NULL, *json;
	unsigned char *data = NULL, *ac = NULL, *sig = NULL, *cok = NULL;
	size_t dlen = 0, aclen = 0, siglen;
	const unsigned char *p;
	ED_AC *parsed = NULL;
	int card, coklen;
	char *reader = store_reader(&card), *cert = ed_path("idcard/card.der"), *keyp = ed_path("idcard/card.key");
	X509 *x = NULL;
	EVP_PKEY *key = NULL;
	if (!data64 || !(data = unbase64(data64, &dlen)) || (with_ac && (!ac64 || !(ac = unbase64(ac64, &aclen))
		|| !(p = ac, parsed = d2i_ED_AC(NULL, &p, (long)aclen)))))
		reply(fd, 400, "{\"error\":400}");
	else if (!card || !(x = ed_load_cert(cert)) || !(key = ed_load_key(keyp)))
		reply(fd, 500, "{\"error\":929}");
	else if (!(sig = ed_cms_sign(x, key, data, dlen, &ac, &aclen, with_ac, !det || strcmp(det, "false"), &siglen))
		|| (coklen = i2d_X509(x, &cok)) <= 0 || !(sig64 = base64(sig, siglen)) || !(cok64 = base64(cok, coklen))
		|| !(json = malloc(strlen(sig64) + strlen(cok64) + 64)))
		reply(fd, 500, "{\"error\":930}");
	else {
		sprintf(json, "{\"sig\":\"%s\",\"cok\":\"%s\",\"error\":0}", sig64, cok64);
		reply(fd, 200, json);
		free(json);
	}
	free(data64), free(det), free(ac64), free(sig64), free(cok64), free(data), free(ac), free(reader), free(cert), free(keyp);
	OPENSSL_free(sig);
	OPENSSL_free(cok);
	ED_AC_free(parsed);
	X509_free(x);
	EVP_PKEY_free(key);
}

static void serve(int fd)
{
	char *buf = calloc(1, 65536 + 1), *end = NULL, path[128] = "", *cl;
	size_t have = 0, need;
	ssize_t n;
	while (buf && have < 65536 && !(end = strstr(buf, "\r\n\r\n")) && (n = read(fd, buf + have, 65536 - have)) > 0)
		buf[have += n] = 0;
	if (!end || sscanf(buf, "POST %127s HTTP/1.", path) != 1) {
		reply(fd, 400, "{\"error\":400}");
		free(buf);
		return;
	}
	*end = 0;
	cl = strcasestr(buf, "\r\nContent-Length:");
	need = cl ? strtoul(cl + 17, NULL, 10) : 0;
	if (strcasestr(buf, "\r\nExpect: 100-continue") && write(fd, "HTTP/1.1 100 Continue\r\n\r\n", 25) < 0)
		need = 0;
	size_t got = have - (end + 4 - buf);
	char *body = need < (size_t)MAX_BODY ? malloc(need + 1) : NULL;
	if (body) {
		memcpy(body, end + 4, got < need ? got : need);
		while (got < need && (n = read(fd, body + got, need - got)) > 0)
			got += n;
		body[got < need ? got : need] = 0;
	}
	if (!body || got < need)
		reply(fd, 400, "{\"error\":400}");
	else if (!strcmp(path, "/sign_kta_cms") || !strcmp(path, "/sign_kta_cms_ac"))
		sign(fd, body, !strcmp(path, "/sign_kta_cms_ac"));
	else
		reply(fd, 404, "{\"error\":928}");
	free(body);
	free(buf);
}

int main(int argc, char **argv)
{
	const char *home = HOME_DIR;
	int port = 8084, s, one = 1;
	struct sockaddr_in a = { .sin_family = AF_INET };
	socklen_t alen = sizeof a;
	for (int i = 1; i + 1 < argc; i += 2)
		if (!strcmp(argv[i], "--port"))
			port = atoi(argv[i + 1]);
		else if (!strcmp(argv[i], "--home"))
			home = argv[i + 1];
	if (!ed_init())
		die("OpenSSL");
	setup(home);
	a.sin_port = htons((unsigned short)port);
	a.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
	if ((s = socket(AF_INET, SOCK_STREAM, 0)) < 0 || setsockopt(s, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one) < 0
		|| bind(s, (struct sockaddr *)&a, sizeof a) < 0 || listen(s, 16) < 0 || getsockname(s, (struct sockaddr *)&a, &alen) < 0)
		die("listen");
	printf("listening http://127.0.0.1:%d\n", ntohs(a.sin_port));
	fflush(stdout);
	for (;;) {
		int c = accept(s, NULL, NULL);
		if (c < 0) {
			if (errno == EINTR)
				continue;
			die("accept");
		}
		serve(c);
		close(c);
	}
}
