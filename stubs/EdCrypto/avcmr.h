/*
 * Stand-in for the result codes of the Avest library (AvCmResult in 001 VellaDor, 0xE82A01xx),
 * only those the stand-ins return, with the texts DecodeResult gives for them.
 */
#ifndef AVCMR_H
#define AVCMR_H

#define AVCMR_SUCCESS              0u
#define AVCMR_BASE                 0xE82A0100u
#define AVCMR_ALLOC_ERROR          (AVCMR_BASE + 0x01)
#define AVCMR_BAD_ATTR             (AVCMR_BASE + 0x02)
#define AVCMR_BAD_FORMAT           (AVCMR_BASE + 0x03)
#define AVCMR_BAD_HANDLE           (AVCMR_BASE + 0x04)
#define AVCMR_BAD_HC               (AVCMR_BASE + 0x05)
#define AVCMR_BAD_HCERT            (AVCMR_BASE + 0x06)
#define AVCMR_BAD_HENUM            (AVCMR_BASE + 0x07)
#define AVCMR_BAD_HMSG             (AVCMR_BASE + 0x08)
#define AVCMR_BAD_HSIGN            (AVCMR_BASE + 0x09)
#define AVCMR_BAD_NUMBER           (AVCMR_BASE + 0x0A)
#define AVCMR_BUFFER_TOO_SMALL     (AVCMR_BASE + 0x0C)
#define AVCMR_CERT_NOT_FOUND       (AVCMR_BASE + 0x0D)
#define AVCMR_CERT_CA_INVALID      (AVCMR_BASE + 0x0E)
#define AVCMR_CERT_CA_NOT_FOUND    (AVCMR_BASE + 0x0F)
#define AVCMR_CERT_EXPIRED         (AVCMR_BASE + 0x10)
#define AVCMR_CERT_SIGN_INVALID    (AVCMR_BASE + 0x13)
#define AVCMR_CERT_STORE_NOT_FOUND (AVCMR_BASE + 0x14)
#define AVCMR_CONTAINER_NOT_FOUND  (AVCMR_BASE + 0x15)
#define AVCMR_NO_INPUT             (AVCMR_BASE + 0x1C)
#define AVCMR_NO_SIGN              (AVCMR_BASE + 0x1D)
#define AVCMR_ALREADY_INITIALIZED  (AVCMR_BASE + 0x1E)
#define AVCMR_NOT_INITIALIZED      (AVCMR_BASE + 0x1F)
#define AVCMR_BAD_FLAGS            (AVCMR_BASE + 0x21)
#define AVCMR_INTERNAL_ERROR       (AVCMR_BASE + 0x24)
#define AVCMR_NOT_FOUND            (AVCMR_BASE + 0x25)
#define AVCMR_NOT_IMPLEMENTED      (AVCMR_BASE + 0x26)
#define AVCMR_SIGN_INVALID         (AVCMR_BASE + 0x27)
#define AVCMR_BAD_PARAM            (AVCMR_BASE + 0x29)
#define AVCMR_WIN32_ERROR          (AVCMR_BASE + 0x2D)
#define AVCMR_PARAM_SPEC_NOT_FOUND (AVCMR_BASE + 0x40)
#define AVCMR_ALREADY_EXISTS       (AVCMR_BASE + 0x42)
#define AVCMR_NO_CONTENT           (AVCMR_BASE + 0x4B)
#define AVCMR_CERT_NOT_VALID_YET   (AVCMR_BASE + 0x4C)

#endif
