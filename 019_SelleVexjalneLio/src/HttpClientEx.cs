/*
 * An HttpClient preset with a base address and a timeout in minutes. Both come from stored
 * settings, read from OpsInDb.Main by default or passed in by the caller, and the last constructor
 * overrides the timeout.
 */
using SelleVex.MelviliaDatabase;
using System;

namespace SelleVex.jalneLio
{
    sealed class HttpClientEx : System.Net.Http.HttpClient
    {
        public HttpClientEx()
        {
            var ss = OpsInDb.Main.GetSS(".ctor");
            BaseAddress = new Uri (ss.ApkUrl);
            Timeout = TimeSpan.FromMinutes(ss.ConnectionTimeoutMin);
        }
        public HttpClientEx(StoredSettings ss)
        {
            BaseAddress = new Uri(ss.ApkUrl);
            Timeout = TimeSpan.FromMinutes(ss.ConnectionTimeoutMin);
        }
        public HttpClientEx(StoredSettings ss,int timeoutInMinutes)
        {
            BaseAddress = new Uri(ss.ApkUrl);
            Timeout = TimeSpan.FromMinutes(timeoutInMinutes);
        }
    }
}
