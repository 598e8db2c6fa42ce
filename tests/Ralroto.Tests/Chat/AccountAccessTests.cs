/*
 * Checks the model-upload limit that DesktopAccessService.Current takes from the usage reply, the
 * free limit it falls back to, and that an invitation is refused when no account session exists.
 * Current is shared state, and the first test leaves it at the free limit by refreshing with no
 * session.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Chat;
using ralroto.Services.Access;
using ralroto.Services.Account;
using ralroto.Services.Chat;
using Xunit;

namespace Ralroto.Tests.Chat
{
    public sealed class AccountAccessTests
    {
        /// <summary>
        /// There are four paths, one more than the limit of 3 that the usage reply sets, so
        /// ApplyModelLimit must drop one.
        /// </summary>
        private static readonly string[] Models = { "/m/a.sldprt", "/m/b.sldprt", "/m/c.sldprt", "/m/d.sldprt" };

        private static ChatLoginSession Session()
        {
            return new ChatLoginSession { AccessToken = "token", ExpiresAt = DateTimeOffset.UtcNow.AddHours(1) };
        }

        [Fact]
        public async Task UsageRefreshSetsTheModelLimitAndNoSessionGivesTheFreeOne()
        {
            // Exchange serves the usage body to whatever request RefreshAsync sends. The lambda's
            // own result is only a placeholder, because the test checks only the refreshed limit.
            await ChatApiRequestTests.Exchange(200, "{\"data\":{\"desktop_model_uploads\":{\"model_limit\":3}}}", async client =>
            {
                await DesktopAccessService.Current.RefreshAsync(Session(), CancellationToken.None);
                return ChatApiResult.Success(200, null);
            });
            Assert.Equal(3, DesktopAccessService.Current.ApplyModelLimit(Models).AllowedFiles.Length);

            await DesktopAccessService.Current.RefreshAsync(null, CancellationToken.None);
            Assert.Equal(DesktopAccessService.FreeModelLimit, DesktopAccessService.Current.GetCurrentModelLimit());
        }

        [Fact]
        public void OnlyAnExplicitUnlimitedFlagLiftsTheLimit()
        {
            Assert.Null(DesktopAccessService.GetModelLimit(new ChatUsageInfo { IsDesktopModelUploadsUnlimited = true, ModelLimit = 5 }));
            Assert.Equal(5, DesktopAccessService.GetModelLimit(new ChatUsageInfo { IsDesktopModelUploadsUnlimited = false, ModelLimit = 5 }));
            // A ModelLimit of 0 with the unlimited flag unset gives the free limit, not 0.
            Assert.Equal(DesktopAccessService.FreeModelLimit, DesktopAccessService.GetModelLimit(new ChatUsageInfo { ModelLimit = 0 }));
        }

        [Fact]
        public async Task InvitationIsRefusedWithoutSignIn()
        {
            // With the session cleared, InviteAsync has no token and fails with its
            // unauthenticated error code.
            AccountSessionService.Current.ClearSession();

            var result = await new BusinessAccountInvitationService().InviteAsync(1, "a@example.com", "member", CancellationToken.None);

            Assert.False(result.IsSuccessful);
            Assert.Equal(BusinessAccountInvitationService.UnauthenticatedErrorCode, result.ErrorCode);
        }
    }
}
