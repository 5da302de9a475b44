/*
 * Checks the router's token check against the stub router: the known org1 account passes, and a
 * wrong password throws.
 */
using System;
using System.Threading.Tasks;
using SelleVex.jalneLio;
using Xunit;

namespace SELLEVEX.Tests.Router
{
    [Collection("SharedSettings")] // ReceivingTests меняет код доступа org1
    public class TokenTests
    {
        [Fact]
        public async Task ApkOnlineCheck_KnownAccountPasses_WrongPasswordRefused()
        {
            // Passing means no exception is thrown.
            await HttpContext.IsApkOnlineHCAsync(TestRouter.Server.ApiUrl, PairBuilder.GetApkLoginPassPair("org1", "org1-pass"));

            // A wrong password makes the call throw an Exception whose message says the token
            // cannot be obtained.
            var ex = await Assert.ThrowsAsync<Exception>(() => HttpContext.IsApkOnlineHCAsync(TestRouter.Server.ApiUrl, PairBuilder.GetApkLoginPassPair("org1", "wrong")));
            Assert.Contains("Невозможно получить токен", ex.Message);
        }
    }
}
