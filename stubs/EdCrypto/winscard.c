/*
 * Stand-in for Winscard.dll (the PC/SC calls of EdSmartTerminal in 001 VellaDor, declared in
 * Winscard.cs) with the card readers of the stand-in store: the "readers" file of edstore.h lists
 * each reader and whether a card is in it. Built as libWinscard.so; Mono loads it in place of
 * Winscard.dll through the dllmap in VellaDor.dll.config.
 *
 * SCardGetStatusChange does not wait: when no reader state differs from the caller's, it answers
 * SCARD_E_TIMEOUT at once. Under Mono the szReader strings of the reader states arrive as UTF-8
 * (CharSet.Auto). The stand-in has no card protocol: connecting to a card is not offered.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "edstore.h"

#define EXPORT __attribute__((visibility("default")))
#define SCARD_S_SUCCESS 0u
#define SCARD_E_INVALID_HANDLE 0x80100003u
#define SCARD_E_INVALID_PARAMETER 0x80100004u
#define SCARD_E_INSUFFICIENT_BUFFER 0x80100008u
#define SCARD_E_TIMEOUT 0x8010000Au
#define SCARD_E_NO_READERS_AVAILABLE 0x8010002Eu
#define SCARD_STATE_CHANGED 0x02
#define SCARD_STATE_UNKNOWN 0x04
#define SCARD_STATE_EMPTY 0x10
#define SCARD_STATE_PRESENT 0x20
#define CONTEXT_MAGIC 0x53434354u

typedef struct {
	const char *szReader;
	void *pvUserData;
	uint32_t dwCurrentState, dwEventState, cbAtr;
	unsigned char rgbAtr[36];
} SCARD_READERSTATE;

/* A fixed ATR of the stand-in card */
static const unsigned char atr[] = { 0x3B, 0x8A, 0x80, 0x01, 'S', 'T', 'A', 'N', 'D', '-', 'I', 'N', 0x00, 0x00 };

/* Reader lines of the store: "name<TAB>card|empty"; returns the file text */
static char *read_readers(size_t *len)
{
	char *path = ed_path("readers");
	char *text = path ? (char *)ed_read_file(path, len) : NULL, *t;
	free(path);
	if (text && (t = realloc(text, *len + 1)))
		(text = t)[*len] = 0;
	return text;
}

static int reader_state(const char *text, const char *name)
{
	size_t n = strlen(name);
	for (const char *p = text; p && *p; p = strchr(p, '\n') ? strchr(p, '\n') + 1 : NULL)
		if (!strncmp(p, name, n) && p[n] == '\t')
			return strncmp(p + n + 1, "card", 4) ? SCARD_STATE_EMPTY : SCARD_STATE_PRESENT;
	return SCARD_STATE_UNKNOWN;
}

EXPORT uint32_t SCardEstablishContext(uint32_t scope, void *r1, void *r2, intptr_t *ctx)
{
	if (!ctx)
		return SCARD_E_INVALID_PARAMETER;
	*ctx = CONTEXT_MAGIC;
	return SCARD_S_SUCCESS;
}

EXPORT uint32_t SCardReleaseContext(intptr_t ctx)
{
	return ctx == CONTEXT_MAGIC ? SCARD_S_SUCCESS : SCARD_E_INVALID_HANDLE;
}

/* ANSI multi-string of reader names, ending with an extra NUL */
EXPORT uint32_t SCardListReadersA(intptr_t ctx, const char *groups, char *readers, uint32_t *cch)
{
	size_t len, need = 1;
	char *text, *line, *save;
	if (ctx != CONTEXT_MAGIC)
		return SCARD_E_INVALID_HANDLE;
	if (!cch)
		return SCARD_E_INVALID_PARAMETER;
	if (!(text = read_readers(&len)))
		return SCARD_E_NO_READERS_AVAILABLE;
	char *list = calloc(1, len + 2), *out = list;
	for (line = strtok_r(text, "\n", &save); list && line; line = strtok_r(NULL, "\n", &save)) {
		char *tab = strchr(line, '\t');
		if (tab)
			*tab = 0;
		if (*line) {
			strcpy(out, line);
			out += strlen(line) + 1;
		}
	}
	need = list ? (size_t)(out - list) + 1 : 0;
	free(text);
	uint32_t r = !list || need == 1 ? SCARD_E_NO_READERS_AVAILABLE
		: readers && *cch < need ? SCARD_E_INSUFFICIENT_BUFFER : SCARD_S_SUCCESS;
	if (r == SCARD_S_SUCCESS && readers)
		memcpy(readers, list, need);
	if (r != SCARD_E_NO_READERS_AVAILABLE)
		*cch = (uint32_t)need;
	free(list);
	return r;
}

EXPORT uint32_t SCardGetStatusChangeW(intptr_t ctx, uint32_t timeout, SCARD_READERSTATE *states, uint32_t n)
{
	size_t len;
	char *text;
	int changed = 0;
	if (ctx != CONTEXT_MAGIC)
		return SCARD_E_INVALID_HANDLE;
	if (n && !states)
		return SCARD_E_INVALID_PARAMETER;
	text = read_readers(&len);
	for (uint32_t i = 0; i < n; i++) {
		uint32_t s = states[i].szReader && text ? (uint32_t)reader_state(text, states[i].szReader) : SCARD_STATE_UNKNOWN;
		if ((states[i].dwCurrentState & ~SCARD_STATE_CHANGED & 0xFFFF) != s) {
			s |= SCARD_STATE_CHANGED;
			changed = 1;
		}
		states[i].dwEventState = s;
		states[i].cbAtr = s & SCARD_STATE_PRESENT ? sizeof atr : 0;
		memset(states[i].rgbAtr, 0, sizeof states[i].rgbAtr);
		if (s & SCARD_STATE_PRESENT)
			memcpy(states[i].rgbAtr, atr, sizeof atr);
	}
	free(text);
	return changed ? SCARD_S_SUCCESS : SCARD_E_TIMEOUT;
}
