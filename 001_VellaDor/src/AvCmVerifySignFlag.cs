/*
 * Signature check options as bits that combine with OR: AVCMF_VERIFY_ON_SIGN_DATE |
 * AVCMF_NO_CRL_VERIFY gives 33, and DEFAULT sets none.
 */
using System;

namespace VellaDor;

[Flags()]
public enum AvCmVerifySignFlag : uint
{
    DEFAULT = 0u,
        AVCMF_VERIFY_ON_SIGN_DATE = 1u,

        AVCMF_NO_CRL_VERIFY = 32u,

    AVCMF_IMPORT_CRL = 262144u,

    AVCMF_NO_CERT_VERIFY = 134217728u,
}
