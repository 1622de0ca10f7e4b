// Stand-in for the maker's generated account API client (IAgriBusManagerClient) and its server, a sign-in service;
// neither is in this tree nor served. The accounts come from the file PHONE_ACCOUNTS names, one
// "REFRESH_TOKEN USER_NAME CASTER_PASSWORD" line each ('#' starts a comment), read anew on each sign-in. Access tokens
// and plans live as long as the process, as on the server. No account has a plan until a purchase is sent for it.
// Only the calls something makes work; the others throw.
using System.Security.Cryptography;
using Aid.AgriBusConnect;
using Connect.Manager.Client.Model;

namespace AccountService.StandIn
{
    public class AgriBusManagerClient : IAgriBusManagerClient
    {
        private sealed record Account(string UserName, string CasterPassword);

        private static readonly Dictionary<string, Account> _sessions = new();
        private static readonly Dictionary<string, string> _plans = new();

        /// <summary>Signs in with a refresh token: a new access token for its account.</summary>
        public TokenResponse RefreshToken(RefreshTokenRequest request)
        {
            var account = ReadAccounts().GetValueOrDefault(request.RefreshToken ?? string.Empty)
                ?? throw new UnauthorizedAccessException("Unknown refresh token.");
            string accessToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            lock (_sessions) _sessions[accessToken] = account;
            return new TokenResponse { AccessToken = accessToken };
        }

        public UserInfo GetUser(string accessToken)
        {
            var account = Find(accessToken);
            lock (_plans) return new UserInfo { UserName = account.UserName, CasterPassword = account.CasterPassword, Plan = _plans.GetValueOrDefault(account.UserName) };
        }

        /// <summary>The purchase made on the device: its product becomes the account's plan.</summary>
        public UserInfo ReplaceAndroidPurchases(AndroidPurchases purchases, string deviceId, string accessToken)
        {
            var account = Find(accessToken);
            lock (_plans) _plans[account.UserName] = purchases.ProductId;
            return GetUser(accessToken);
        }

        private static Account Find(string accessToken)
        {
            lock (_sessions) return _sessions.GetValueOrDefault(accessToken ?? string.Empty) ?? throw new UnauthorizedAccessException("Unknown access token.");
        }

        private static Dictionary<string, Account> ReadAccounts()
        {
            var accounts = new Dictionary<string, Account>();
            string file = Environment.GetEnvironmentVariable("PHONE_ACCOUNTS");
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) return accounts;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] f = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 3) accounts[f[0]] = new Account(f[1], f[2]);
            }
            return accounts;
        }

        public TokenResponse OAuthLogin(OAuthLoginRequest request, string oauthAccessToken) => throw new NotSupportedException();
        public TokenResponse GetAccessToken(PublishTokenRequest request) => throw new NotSupportedException();
        public void ResetPassword(ResetPasswordRequest request) => throw new NotSupportedException();
        public UserInfo ChangePassword(ChangePasswordRequest request, string accessToken) => throw new NotSupportedException();
        public InquiryResponse InquireQuit(InquiryRequest request, string accessToken) => throw new NotSupportedException();
        public void EditUser(EditUserRequest request, string accessToken) => throw new NotSupportedException();
        public void SaveSystemOfUnits(UpdateSystemOfUnitsRequest request, string accessToken) => throw new NotSupportedException();
        public FirebaseCustomTokenResponse GetFirebaseCustomToken(string accessToken) => throw new NotSupportedException();
        public void SaveAndroidPurchases(AndroidPurchases purchases, string deviceId, string accessToken) => throw new NotSupportedException();
        public CheckAndroidPurchasesResponse CheckAndroidPurchases(AndroidPurchases purchases, string accessToken) => throw new NotSupportedException();
    }
}
