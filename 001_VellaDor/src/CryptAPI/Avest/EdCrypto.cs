/*
 * Declares the managed entry points into the native EdCrypto.dll library, all with the Cdecl
 * calling convention. They cover sessions and login, certificate enumeration and attribute reads,
 * signature creation and verification, and result-code decoding. Native objects travel as opaque
 * IntPtr handles: a call that produces one writes it into a ref or out IntPtr, and later calls
 * take it back as a plain IntPtr argument. Most functions return an AvCmResult status and pass
 * data through ref buffers and sizes. Several managed methods bind to one native entry point with
 * different parameter marshaling, so the caller picks the overload that matches the data shape it
 * needs.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace VellaDor.CryptAPI.Avest
{
    /// <summary>
    /// Only declarations and a constant, with no fields, so nothing is kept between calls and the
    /// caller must track every handle's lifetime.
    /// </summary>
    internal static class EdCrypto
    {
        /// <summary>
        /// Every declaration below uses this name, and the loader resolves it through the normal
        /// DLL search.
        /// </summary>
        public const string dllName = "EdCrypto.dll";


        /// <summary>
        /// SetLastError makes the marshaler save the thread's last OS error right after the call,
        /// so Marshal.GetLastWin32Error can report it; declarations without this flag do not
        /// preserve that value.
        /// </summary>
        [DllImport(dllName, SetLastError = true, CallingConvention =
            CallingConvention.Cdecl)]
        public static extern AvCmResult CheckAvest();

        [DllImport(dllName, SetLastError = true, CallingConvention =
            CallingConvention.Cdecl)]
        public static extern AvCmResult SessionOpen();

        [DllImport(dllName, SetLastError = true, CallingConvention =
            CallingConvention.Cdecl)]
        public static extern AvCmResult SessionClose();

        /// <summary>
        /// The caller's IntPtr is passed by address, so the native side writes the connection
        /// handle into it; calls taking hc expect that handle.
        /// </summary>
        [DllImport(dllName, SetLastError = true, CallingConvention =
            CallingConvention.Cdecl)]
        public static extern AvCmResult LoginSilent([In, Out] ref IntPtr hc);

        /// <summary>
        /// errorPtr comes back pointing at native memory; FreeData is the only release call
        /// declared in this class.
        /// </summary>
        [DllImport(dllName, SetLastError = true, CallingConvention =
            CallingConvention.Cdecl)]
        public static extern AvCmResult Logout([In] IntPtr hc, out IntPtr errorPtr);

        /// <summary>
        /// No CharSet is set here or elsewhere in the class, so strings use the default ANSI
        /// marshaling, and characters outside the system code page may not survive the conversion.
        /// </summary>
        [DllImport(dllName, SetLastError = true, CallingConvention =
            CallingConvention.Cdecl)]
        public static extern AvCmResult CreateSign(
            [In] string datFilePath,
            [In] string sigFilePath,
            [In] string subjKeyId);

        /// <summary>
        /// attrsCount tells the native side how many entries to read, because marshaled arrays
        /// arrive as bare pointers with no length; for two attribute certificates, pass 2 with both
        /// arrays holding at least two elements.
        /// </summary>
        [DllImport(dllName, SetLastError = true, CallingConvention =
            CallingConvention.Cdecl)]
        public static extern AvCmResult CreateSignWithACs(
            [In] string datFilePath,
            [In] string sigFilePath,
            [In] string subjKeyId,
            [In] int attrsCount,
            [In] IntPtr[] attrsHandles,
            [In] string[] attrsSerials);

        /// <summary>
        /// Works from file paths and a connection handle, unlike AvCmMsgVerifySign, which takes an
        /// already opened message handle and a certificate handle.
        /// </summary>
        [DllImport(dllName, SetLastError = true, CallingConvention =
            CallingConvention.Cdecl)]
        public static extern AvCmResult VerifySignFull(
            [In] IntPtr hc,
            [In] string datFilePath,
            [In] string sigFilePath,
            [In] AvCmVerifySignFlag verifyFlags);

        /// <summary>
        /// EntryPoint maps the managed name onto the native _ED export; h_msg can come from
        /// AvCmOpenMsg_AsVerifyDetached and h_cert from AvCmFindCertBySign.
        /// </summary>
        [DllImport(dllName, EntryPoint = "AvCmMsgVerifySign_ED", SetLastError = true, CallingConvention =
            CallingConvention.Cdecl)]
        public static extern AvCmResult AvCmMsgVerifySign(
            [In] IntPtr h_msg,
            [In] IntPtr h_cert,
            [In] AvCmVerifySignFlag verifyFlags);        
        
        /// <summary>
        /// Like the other bindings without SetLastError, this one leaves Marshal.GetLastWin32Error
        /// meaningless afterwards, so status is read from the returned AvCmResult.
        /// </summary>
        [DllImport(dllName, EntryPoint = "AvCmInit_Custom", CallingConvention =
                   CallingConvention.Cdecl)]
        public static extern AvCmResult AvCmInit(
            AvCmInitFlags flags);        
        
        /// <summary>
        /// conn_param_count must match the number of elements in conn_params, since the array
        /// reaches native code only as a pointer; hc receives the connection handle.
        /// </summary>
        [DllImport(dllName, EntryPoint = "AvCmLogin_Custom", CallingConvention =
                   CallingConvention.Cdecl)]
        public static extern AvCmResult AvCmLogin(
            [In, Out] Int32 conn_param_count,
            [In]      AvCmConnectionParam[] conn_params,
            [In, Out] ref IntPtr hc,
            AvCmLoginFlags flags);

        /// <summary>
        /// Unlike Logout, hc goes by reference, so the native side can change the caller's variable
        /// as well as read it.
        /// </summary>
        [DllImport(dllName, EntryPoint = "AvCmLogout_Custom", CallingConvention =
                   CallingConvention.Cdecl)]
        public static extern AvCmResult AvCmLogout(
            [In,Out] ref IntPtr hc);

        /// <summary>
        /// Binds to the same export as the next overload; this form sends a count followed by an
        /// array of get parameters whose length must match that count.
        /// </summary>
        [DllImport(dllName, EntryPoint = "AvCmOpenCertEnum_Custom"
            ,CallingConvention =
             CallingConvention.Cdecl)]
        public static extern AvCmResult AvCmOpenCertEnum(
            [In] IntPtr hc,
            [In] Int32 param_count,
            [In] AvCmEnumGetParam[] get_garams,
            [In, Out] ref IntPtr hcert_enum,
            [In] AvCmOpenCertEnumFlags flags);


        /// <summary>
        /// Same export as the previous overload, but it sends a single Int32 in the count position
        /// and no array, so hcert_enum and flags sit one argument earlier; how that layout is read
        /// is decided on the native side.
        /// </summary>
        [DllImport(dllName, EntryPoint = "AvCmOpenCertEnum_Custom"
            , CallingConvention =
                     CallingConvention.Cdecl)]
        public static extern AvCmResult AvCmOpenCertEnum(
            [In] IntPtr hc,
            [In] Int32 kind,
            [In, Out] ref IntPtr hcert_enum,
            [In] AvCmOpenCertEnumFlags flags);

        /// <summary>
        /// hcert_enum is an enumeration handle written by one of the enum-opening calls; the
        /// retrieved object handle is written into handle.
        /// </summary>
        [DllImport(dllName, EntryPoint = "AvCmEnumGet_Custom"
            , CallingConvention =
                     CallingConvention.Cdecl)]
        public static extern AvCmResult AvCmEnumGet(
            [In] IntPtr hcert_enum,
            [In, Out] ref IntPtr handle,
            [In] AvCmEnumGetFlags flags);
        
        /// <summary>
        /// buffHandle points at unmanaged memory and buffSize gives its length; only the pointer
        /// crosses over, so the memory must stay valid for the whole call.
        /// </summary>
        [DllImport(dllName
            ,CallingConvention =
             CallingConvention.Cdecl)]
        public static extern AvCmResult ImportSok(
            [In] IntPtr hc,
            [In] IntPtr buffHandle,
            [In] Int32 buffSize);

        /// <summary>
        /// Takes a certificate handle as the parent and writes a new enumeration handle into
        /// hcert_enum for use with AvCmEnumGet.
        /// </summary>
        [DllImport(dllName
            , CallingConvention =
                     CallingConvention.Cdecl)]
        public static extern AvCmResult AvCmOpenAtrCertEnum_ED(
            [In] IntPtr hc,
            [In, Out] ref IntPtr hcert_enum,
            [In] IntPtr parentCertHandle,
            [In] AvCmOpenCertEnumFlags flags);

        /// <summary>
        /// Same shape as AvCmOpenAtrCertEnum_ED, with a signature handle such as one from
        /// AvCmGetMsgSign in place of the parent certificate.
        /// </summary>
        [DllImport(dllName
            , CallingConvention =
                     CallingConvention.Cdecl)]
        public static extern AvCmResult AvCmOpenSigAtrCertEnum_ED(
            [In] IntPtr hc,
            [In, Out] ref IntPtr hcert_enum,
            [In] IntPtr h_sig,
            [In] AvCmOpenCertEnumFlags flags);

        
        /// <summary>
        /// Both buffHandle and buffSize go by reference, so native code receives their addresses
        /// rather than their values.
        /// </summary>
        [DllImport(dllName, EntryPoint = "AvCmMsgSetAttribute_ED"
            ,CallingConvention =
                     CallingConvention.Cdecl)]
        public static extern AvCmResult AvCmMsgSetAttribute(
            [In] IntPtr hmsg,
            [In] AttrIdKind attr_id,
            [In] string attr_param,
            [In] ref IntPtr buffHandle,
            [In] ref Int32 buffSize,
            [In] AvFlags flags);

        /// <summary>
        /// Passes an earlier AvCmResult back in with the session handle, and returns a native
        /// pointer through err.
        /// </summary>
        [DllImport(dllName
            ,CallingConvention =
                     CallingConvention.Cdecl)]
        public static extern AvCmResult CheckCertValidation(
            [In] IntPtr sessionHandle,
            [In] AvCmResult avcmr,
            out IntPtr err);

        // проверка сертификата v1
        [DllImport(dllName
            ,CallingConvention =
                     CallingConvention.Cdecl)]
        public static extern AvCmResult VerifyCertV1(
            [In] IntPtr certHandle);
                
        /// <summary>
        /// Takes any object handle; the three captions are passed as ANSI text.
        /// </summary>
        [DllImport(dllName, EntryPoint = "AvCmShowObjectInfo_ED"
            ,CallingConvention =
                     CallingConvention.Cdecl)]
        public static extern AvCmResult AvCmShowObjectInfo(
            [In] IntPtr handle,
            string title, string label, string okBtnCaption);

        // открывает подписаный файл для верификации только (detached)
        [DllImport(dllName
        , CallingConvention =
                 CallingConvention.Cdecl)]
        public static extern AvCmResult AvCmOpenMsg_AsVerifyDetached(
            IntPtr hc,
            string sigFilePath,
            [In, Out] ref IntPtr h_msg);

        // получить количество подписей подписанного сообщения
        // можно вызывать в любой момент после открытия сообщения
        [DllImport(dllName
            , CallingConvention =
            CallingConvention.Cdecl)]
        public static extern Int32 GetSignCount(
            [In] IntPtr hmsg);

        // получить деижжатель на подпись, где sign_number - индекс подписи
        [DllImport(dllName, EntryPoint = "AvCmGetMsgSign_ED"
            , CallingConvention =
            CallingConvention.Cdecl)]
        public static extern AvCmResult AvCmGetMsgSign(
            IntPtr h_msg,
            Int32 sign_number,
            [In, Out] ref IntPtr h_sign);

        // получить дескриптор подписанта
        [DllImport(dllName, EntryPoint = "AvCmFindCertBySign_ED"
            , CallingConvention =
                     CallingConvention.Cdecl)]
        public static extern AvCmResult AvCmFindCertBySign(
            IntPtr h_sign,
            [In, Out] ref IntPtr h_cert);


        /// <summary>
        /// Both h_buff and buffSize are filled in by the native side, and the size is 64-bit,
        /// unlike the Int32 sizes used by ImportSok and AvCmGetCertAttr1.
        /// </summary>
        [DllImport(dllName
            , CallingConvention =
                     CallingConvention.Cdecl)]
        public static extern AvCmResult GetSignDateTime(
            IntPtr h_sign,
            [In, Out] ref IntPtr h_buff,
            [In, Out] ref Int64 buffSize);

        // ф-я проверки статуса сертификата атрибута
        [DllImport(dllName
            , CallingConvention =
            CallingConvention.Cdecl)]
        public static extern AvCmResult AvCmVerifyAcCertStatus_ED(
            IntPtr h_ac, // дескриптор сертификата аттрибута
            [In, Out] ref Int32 googFlag); // флаг (результат проверки: 1 -TRUE; 0 - FALSE)

        /// <summary>
        /// Takes the path first and the message handle second, the reverse of the handle-first
        /// order used by the other message calls.
        /// </summary>
        [DllImport(dllName
            , CallingConvention =
                     CallingConvention.Cdecl)]
        public static extern AvCmResult SetMsgContent_ED(
            [In] string datFilePath, IntPtr h_msg);

        /// <summary>
        /// err comes back pointing at native memory, which FreeData can release.
        /// </summary>
        [DllImport(dllName
            , CallingConvention =
                     CallingConvention.Cdecl)]
        public static extern AvCmResult DecodeResult([In] AvCmResult acr, out IntPtr err);

        /// <summary>
        /// Unlike DecodeResult, the text comes back in a ref string with an Int64 size rather than
        /// through a raw pointer.
        /// </summary>
        [DllImport(dllName
            , CallingConvention =
                     CallingConvention.Cdecl)]
        public static extern AvCmResult DecodeResultV2([In] AvCmResult acr, [In, Out] ref string buff, [In, Out] ref Int64 buffSize);

        /// <summary>
        /// Returns void, so a failed release cannot be reported to the caller.
        /// </summary>
        [DllImport(dllName
           , CallingConvention =
                    CallingConvention.Cdecl)]
        public static extern void FreeData(IntPtr p);

        /// <summary>
        /// All five AvCmGetCertAttr overloads bind to the same export and differ only in how
        /// attr_param and the output are marshaled; this one sends attr_param as text and gets a
        /// raw pointer back with an Int32 size, and MarshalAs I4 reads the return as a 32-bit
        /// integer.
        /// </summary>
        [DllImport(dllName,
                 EntryPoint = "AvCmGetCertAttr_ED"
            , CallingConvention =
                     CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern AvCmResult AvCmGetCertAttr1(
                [In] IntPtr certHandle,
                [In] AvAttrKind attr_id,
                [In] string attr_param,
                [In, Out] ref IntPtr buffHandle,
                [In, Out] ref Int32 buffSize,
                [In] AvFlags flags);

        /// <summary>
        /// Same as AvCmGetCertAttr1 except that buffSize is an Int64, so the native side writes
        /// eight bytes into it.
        /// </summary>
        [DllImport(dllName,
                 EntryPoint = "AvCmGetCertAttr_ED"
            , CallingConvention =
                     CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern AvCmResult AvCmGetCertAttr2(
                [In] IntPtr certHandle,
                [In] AvAttrKind attr_id,
                [In] string attr_param,
                [In, Out] ref IntPtr buff,
                [In, Out] ref Int64 buffSize,
                [In] AvFlags flags);

        /// <summary>
        /// attr_param is sent as a number by value, and the output is a ref byte array.
        /// </summary>
        [DllImport(dllName,
                 EntryPoint = "AvCmGetCertAttr_ED"
            , CallingConvention =
                     CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern AvCmResult AvCmGetCertAttr3(
                [In] IntPtr certHandle,
                [In] AvAttrKind attr_id,
                [In] Int32 attr_param,
                [In,Out] ref byte[] buff,
                [In, Out] ref Int64 buffSize,
                [In] AvFlags flags);

        /// <summary>
        /// attr_param goes by reference as the address of an Int32, and the result comes back as a
        /// string.
        /// </summary>
        [DllImport(dllName,
                 EntryPoint = "AvCmGetCertAttr_ED"
            , CallingConvention =
                    CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern AvCmResult AvCmGetCertAttr4(
                [In] IntPtr certHandle,
                [In] AvAttrKind attr_id,
                [In] ref Int32 attr_param,
                [In, Out] ref string buff,
                [In, Out] ref Int64 buffSize,
                [In] AvFlags flags);

        /// <summary>
        /// Text in both directions: attr_param is a string, and the result returns as a string with
        /// an Int64 size.
        /// </summary>
        [DllImport(dllName,
                 EntryPoint = "AvCmGetCertAttr_ED"
            , CallingConvention =
                    CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern AvCmResult AvCmGetCertAttr5(
               [In] IntPtr certHandle,
               [In] AvAttrKind attr_id,
               [In] string attr_param,
               [In, Out] ref string buff,
               [In, Out] ref Int64 buffSize,
               [In] AvFlags flags);

        //проверить сертификат на корректность
       
        [DllImport(dllName, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern AvCmResult GetCertValid([In] IntPtr certHandle, [In, Out] ref Int32 layer);
        
    }
    /// <summary>
    /// Fields follow the Win32 SYSTEMTIME order, and C# structs default to sequential layout, so
    /// reordering them would change the 16-byte layout seen by native code.
    /// </summary>
    struct SYSTEMTIME
    {
        public UInt16 wYear;
        public UInt16 wMonth;
        /// <summary>
        /// In the Win32 convention, 0 means Sunday.
        /// </summary>
        public UInt16 wDayOfWeek;
        public UInt16 wDay;
        public UInt16 wHour;
        public UInt16 wMinute;
        public UInt16 wSecond;
        /// <summary>
        /// Ranges from 0 to 999 in the Win32 convention.
        /// </summary>
        public UInt16 wMilliseconds;
    }
}
