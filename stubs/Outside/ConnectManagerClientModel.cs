// Stand-in for Connect.Manager.Client.Model, the maker's generated client models of its account API (not in this tree,
// not served). Only the types 004_Aid/src/AgriBusConnect/IApiClient.cs names, with the members something reads.
namespace Connect.Manager.Client.Model
{
    public class UserInfo
    {
        /// <summary>The account's user name, also the mount point name of the user's base station on the caster.</summary>
        public string UserName { get; set; }
        public string CasterPassword { get; set; }
        /// <summary>The plan bought for the account (null: none).</summary>
        public string Plan { get; set; }
    }
    public class TokenResponse
    {
        public string AccessToken { get; set; }
    }
    public class OAuthLoginRequest { }
    public class PublishTokenRequest { }
    public class RefreshTokenRequest
    {
        public string RefreshToken { get; set; }
    }
    public class ResetPasswordRequest { }
    public class ChangePasswordRequest { }
    public class InquiryRequest { }
    public class InquiryResponse { }
    public class EditUserRequest { }
    public class UpdateSystemOfUnitsRequest { }
    public class FirebaseCustomTokenResponse { }
    public class AndroidPurchases
    {
        public string ProductId { get; set; }
    }
    public class CheckAndroidPurchasesResponse { }
    public class AgriBusNaviField { }
    public class AgriBusNaviRefLine { }
}
