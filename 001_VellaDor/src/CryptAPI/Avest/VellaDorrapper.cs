/*
 * Wraps EdCrypto calls and turns their native result codes into AvCmResultModel values. Every
 * method except SessionClose catches exceptions and gives back a model instead of throwing.
 * LoginSilent stores the user pointer in _userPtr on success, and Logout and the two obsolete
 * verifiers read it, so LoginSilent must succeed first for them to get a non-zero pointer.
 * VerifySign, which AvVerifier uses, works through AvConnector.HC instead and decodes its result
 * with DecodeResultV2.
 */
using System;
using System.Runtime.InteropServices;

namespace VellaDor.CryptAPI.Avest
{
    public static class VellaDorrapper
    {
        /// <summary>
        /// Проверка готовности рабочего места: корректность установки библиотеки СКЗИ «Авест» 
        /// и доступности сертификатов установленных в хранилище «Авест» 
        /// </summary>
        /// <param name="acResultModel">Описание результата выполнения</param>
        /// <returns>Возвращает true если компонент готов к работе</returns>
        public static bool IsAvestReady(out AvCmResultModel acResultModel)
        {
            try
            {
                AvCmResult retVal = EdCrypto.CheckAvest();
                EdCrypto.DecodeResult(retVal, out IntPtr resultInfo);
                acResultModel = new AvCmResultModel(retVal, resultInfo);
            }
            catch (Exception ex)
            {
                acResultModel = new AvCmResultModel(ex);
            }

            // Readiness depends only on the model's Code being AVCMR_SUCCESS. The model is still
            // handed out through the out parameter so the caller gets its description.
            return acResultModel.Code == AvCmResult.AVCMR_SUCCESS;
        }

        /// <summary>
        /// Within this class it is assigned only by LoginSilent, and only on success.
        /// </summary>
        internal static IntPtr _userPtr = IntPtr.Zero;

        internal static void SessionClose()
        {
            // Unlike the other members this has no exception handling, so failures from
            // EdCrypto.SessionClose reach the caller.
            EdCrypto.SessionClose();
        }

        internal static AvCmResultModel LoginSilent()
        {
            try
            {
                IntPtr user_ptr = IntPtr.Zero;
                AvCmResult retVal = EdCrypto.LoginSilent(ref user_ptr);
                // A failed login leaves the earlier _userPtr in place, but the result is still
                // decoded and returned.
                if (retVal == AvCmResult.AVCMR_SUCCESS)
                {
                    _userPtr = user_ptr;
                }

                EdCrypto.DecodeResult(retVal, out IntPtr resultInfo);
                return new AvCmResultModel(retVal, resultInfo);
            }
            catch (Exception ex)
            {
                return new AvCmResultModel(ex);
            }
        }


        internal static AvCmResultModel Logout()
        {
            try
            {
                // Passes whatever _userPtr currently holds. resultInfo comes directly from Logout,
                // with no separate DecodeResult call.
                AvCmResult retVal = EdCrypto.Logout(_userPtr, out IntPtr resultInfo);

                return new AvCmResultModel(retVal, resultInfo);
            }
            catch (Exception ex)
            {
                return new AvCmResultModel(ex);
            }
        }


        internal static AvCmResultModel VerifySign(string datFilePath, string sigFilePath, AvCmVerifySignFlag verifyFlags = AvCmVerifySignFlag.DEFAULT)
        {
            try
            {
                AvCmResult coreVerifyRetVal = EdCrypto.VerifySignFull(AvConnector.HC, datFilePath, sigFilePath, verifyFlags);
                string errMessage = string.Empty;
                long errCode = 0;
                // DecodeResultV2 fills both a message and a code. Only the message goes into the
                // model, next to the raw verification code.
                EdCrypto.DecodeResultV2(coreVerifyRetVal, ref errMessage, ref errCode);
                AvCmResultModel retVal = new AvCmResultModel(coreVerifyRetVal, errMessage);

                return retVal;
            }
            catch (SEHException ex)
            {
                return new AvCmResultModel(ex);
            }
            catch (Exception ex)
            {
                return new AvCmResultModel(ex);
            }
        }

        [Obsolete("Use EdsVerifier")]
        public static AvCmResultModel VerifySignWI(string datFilePath, string sigFilePath, AvCmVerifySignFlag verifyFlags = AvCmVerifySignFlag.DEFAULT)
        {
            try
            {
                // Unlike VerifySign, this uses _userPtr and not AvConnector.HC, and it decodes
                // through DecodeResult. VerifySignSilent below has the same body.
                AvCmResult coreVerifyRetVal = EdCrypto.VerifySignFull(_userPtr, datFilePath, sigFilePath, verifyFlags);

                EdCrypto.DecodeResult(coreVerifyRetVal, out IntPtr resultInfo);
                AvCmResultModel retVal = new AvCmResultModel(coreVerifyRetVal, resultInfo);

                return retVal;
            }
            catch (SEHException ex)
            {
                return new AvCmResultModel(ex);
            }
            catch (Exception ex)
            {
                return new AvCmResultModel(ex);
            }
        }

        [Obsolete("Use EdsVerifier")]
        public static AvCmResultModel VerifySignSilent(string datFilePath, string sigFilePath, AvCmVerifySignFlag verifyFlags = AvCmVerifySignFlag.DEFAULT)
        {
            try
            {
                AvCmResult coreVerifyRetVal = EdCrypto.VerifySignFull(_userPtr, datFilePath, sigFilePath, verifyFlags);

                EdCrypto.DecodeResult(coreVerifyRetVal, out IntPtr resultInfo);
                AvCmResultModel retVal = new AvCmResultModel(coreVerifyRetVal, resultInfo);

                return retVal;
            }
            catch (SEHException ex)
            {
                return new AvCmResultModel(ex);
            }
            catch (Exception ex)
            {
                return new AvCmResultModel(ex);
            }
        }

    }
}
