/*
 * Builds a default text for a case by trying sources in a fixed order and stopping at the first
 * non-blank result: cached GRAF_DEFAULTS entries for the user keyed by file, resolution and reply
 * ids, then fields of the matching f_sak record, then a fixed literal.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using EdModels;
using BraroRa;
using GarbeVio;
using VellaDor;

namespace SylaVia {
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider {

        async Task<string> GetSakDefaults(int fileIsn, int resolIsn, int replyIsn) {
            string Default = null;
            if(string.IsNullOrWhiteSpace(Default)) {
                // Only the file-id lookup uses EdDate.Today().NumValue as the cache's common
                // value; the other two use EdDate.NumNow().EncodeAsInt().
                var Tmp = await CacheGet<object>(new { user_isn = UserIsn, section = GRAF_DEFAULTS, common = EdDate.Today().NumValue, key = fileIsn }).Action();
                dynamic T = Tmp.Coalesce(isn => g.SafeNet<string>(isn.content), () => null);
                if(T != null) Default = T;
            }
            // Each later lookup runs only while every earlier source has given null or whitespace.
            if(string.IsNullOrWhiteSpace(Default)) {
                var Tmp = await CacheGet<object>(new { user_isn = UserIsn, section = GRAF_DEFAULTS, common = EdDate.NumNow().EncodeAsInt(), key = resolIsn }).Action();
                dynamic T = Tmp.Coalesce(isn => g.SafeNet<string>(isn.content), () => null);
                if(T != null) Default = T;
            }
            if(string.IsNullOrWhiteSpace(Default)) {
                var Tmp = await CacheGet<object>(new { user_isn = UserIsn, section = GRAF_DEFAULTS, common = EdDate.NumNow().EncodeAsInt(), key = replyIsn }).Action();
                dynamic T = Tmp.Coalesce(isn => g.SafeNet<string>(isn.content), () => null);
                if(T != null) Default = T;
            }
            if(string.IsNullOrWhiteSpace(Default)) {
                // When no f_sak record has this isn, Default stays blank and the fixed literal is
                // used.
                File_sak f = f_sak.FirstOrDefault(o => o.isn == fileIsn);
                if(f != null) {
                    // {1}, the ansvenhet value, fills several fields.
                    Default = string.Format(@"#NY,{0},36*1*{1},{1},Fornavn Etternavn, {1} {2} {3} {4} 000 000000 00000 Oslo {1} {1} {5}",
                        g.SafeISO<int>(f.rolle, n => n > 0), g.SafeISO<int>(f.ansvenhet, n => n > 0), g.SafeISO<int>(f.mappeniva, n => n > 0), g.SafeISO<string>(f.tema, s => s.Validate(3)),
                        f.UFilarkivKode, f.statuskode
                    );
                }
            }
            // This fallback means the method never returns null or blank.
            if(string.IsNullOrWhiteSpace(Default)) Default = @"#NY,1,36*1*1,1,Fornavn Etternavn, 1 1 1 1 000 000000 00000 Oslo 1 1 1";
            return Default;
        }
    }
}
