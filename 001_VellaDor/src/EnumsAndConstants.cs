/*
 * Holds the numeric codes and flag values passed to the crypto API wrappers: attribute and
 * attribute-id kinds, login, init, enumeration and context flags, plus two implicitly numbered
 * enums.
 */
using System;

namespace VellaDor
{
    public enum AvAttrKind
    {
        AVCM_SERIAL_AS_STRING = 4110,
        AVCM_BLOB = 45,
        AVCM_BASE_SERIAL_AS_STRING = 4177,
        AVCM_ATTR_AS_STRING = 4163,
        AVCM_ATTR_COUNT = 804,
        AVCM_ATTR_OID = 4162,
        AVCM_ATTR_OID_NAME = 4164,
        AVCM_NOT_BEFORE = 26,
        AVCM_NOT_AFTER = 27,
        AVCM_VALID = 44
    }
    /// <summary>
    /// Backed by UInt32 because CRYPT_VERIFYCONTEXT, 0xF0000000 = 4026531840, is larger than
    /// int.MaxValue 2147483647. The other members are single bits that can be combined with it.
    /// </summary>
    public enum AcquireContextFlag : UInt32
    {
        CRYPT_VERIFYCONTEXT = 0xF0000000,
        CRYPT_NEWKEYSET = 0x8,
        CRYPT_DELETEKEYSET = 0x10,
        CRYPT_MACHINE_KEYSET = 0x20,
        CRYPT_SILENT = 0x40,
        CRYPT_EXPORTABLE = 0x00000001,
    };

    /// <summary>
    /// Members take the implicit values 0 to 5, so OK is 0 and default(ApduResponseCodeKind) is OK.
    /// </summary>
    public enum ApduResponseCodeKind
    {
        OK,
        FILE_NOT_FOUND,
        INSTRUCTION_CODE_NOT_SUPPORTED_OR_INVALID,
        WRONG_LENGTH,
        INCORRECT_P1_OR_P2_PARAMETER,
        COMMAND_NOT_ALLOWED_NO_CURRENT_EF
    }

    public enum AtrCertSourceKind
    {
        AvestStore,
        Signature
    }

    public enum AttrIdKind
    {
        AVCM_ATTRIBUTE_CERTS = 803,
        AVCM_PKCS7_CERTS = 832,
        AVCM_PKCS7_CRLS = 833,
        AVCM_AUTH_AS_STRING = 4118,
        AVCM_UNAUTH_AS_STRING = 4119
    }

    public enum AvCmEnumGetFlags
    {
        AVCMF_START = 0x00000080,
        AVCMF_NEXT = 0x00000040
    }

    public enum AvCmInitFlags
    {
        AVCMF_STARTUP = 0x00000001,
        AVCMF_SHUTDOWN = 0x00000002
    }

    /// <summary>
    /// Members are distinct single bits that can be OR-ed together. The same numbers reappear in
    /// other enums in this file, such as 0x40 in AvCmEnumGetFlags.AVCMF_NEXT, so a value only has
    /// meaning within its own enum.
    /// </summary>
    public enum AvCmLoginFlags
    {
        AVCMF_NO_AUTH = 0x00000004,
        AVCMF_FORCE_TOKEN_CONTROL = 0x00010000,
        AVCMF_DENY_TOKEN_CONTROL = 0x00020000,
        AVCMF_IGNORE_CRL_ABSENCE = 0x00000001,
        AVCMF_RELOGIN = 0x00000100,
        AVCMF_SILENT = 0x00000040,
        // Без диалогов выбора носителя: провайдера и менеджера (значения заданы здесь, в заголовках Avest не сверены)
        AVCMF_NO_SMCDLG_UI_PROVIDER = 0x00000400,
        AVCMF_NO_SMCDLG_UI_MANAGER = 0x00000800
    }

    public enum AvCmOpenCertEnumFlags
    {
        AVCMF_ALL_CERT = 0x00008000,
        AVCMF_REQUEST_RESULT = 0x00000001
    }

}
