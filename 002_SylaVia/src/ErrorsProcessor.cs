/*
 * Converts error details in dynamic API results into exceptions. ProcessRequestErrors throws one
 * exception that lists every message in a response's errors collection. ProcessObjErrors throws
 * unless an object's success flag is true, and it combines the object's message and system message
 * after swapping certain operation phrases in both. Each method returns normally only when there
 * is nothing to report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarbeVio;

namespace SylaVia
{
    public static class ErrorsProcessor
    {
        const string OtprDocPoReestr = @"Отправка документов по реестрам";
        const string CentralizOtprDoc = @"Централизованная отправка документов";
        const string OtmetkaOtprDoca = @"Отметка отправки документов";
        const string DecentralizOtprDoc = @"Децентрализованная отправка документов";

        public static void ProcessRequestErrors(dynamic response)
        {
            if ((bool)(response.errors == null)) { return; }

            var errs = new List<string>();

            foreach (var e in response.errors)
            {
                errs.Add(Convert.ToString(e.message));
            }

            if (errs.Count > 0)
            {
                // Messages go one per line, so the messages "A" and "B" give the text "A\r\nB".
                throw new Exception(string.Join("\r\n", errs));
            }
        }

        public static void ProcessObjErrors(dynamic obj)
        {
            try
            {
                // If reading success throws, for example because the member is absent, the catch
                // swallows the exception and the method falls through to throw.
                if ((bool)(obj.success == true)) { return; }
            }
            catch
            {
                //noop
            }

            string msg = Convert.ToString(obj.message);
            string sys_msg = Convert.ToString(obj.systemMessage);

            if (msg.ContainsIgnoreCase(OtprDocPoReestr))
            {
                msg = msg.Replace(OtprDocPoReestr, CentralizOtprDoc);
            }

            if (sys_msg.ContainsIgnoreCase(OtprDocPoReestr))
            {
                sys_msg = sys_msg.Replace(OtprDocPoReestr, CentralizOtprDoc);
            }

            if (msg.ContainsIgnoreCase(OtmetkaOtprDoca))
            {
                msg = msg.Replace(OtmetkaOtprDoca, DecentralizOtprDoc);
            }

            if (sys_msg.ContainsIgnoreCase(OtmetkaOtprDoca))
            {
                sys_msg = sys_msg.Replace(OtmetkaOtprDoca, DecentralizOtprDoc);
            }

            if (string.IsNullOrEmpty(sys_msg))
            {
                throw new Exception(msg);
            }

            // If the system message already includes msg, msg alone is thrown so the text is not
            // repeated. Otherwise "A" and "B" become "A[B]".
            if (sys_msg.Contains(msg))
            {
                throw new Exception(msg);
            }

            throw new Exception(msg + @"[" + sys_msg + @"]");
        }
    }
}
