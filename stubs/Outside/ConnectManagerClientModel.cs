// Stand-in for Connect.Manager.Client.Model, the maker's generated client models of its account API (not in this tree,
// not served). Only the types 004_Aid/src/AgriBusConnect/IApiClient.cs names; nothing reads their members yet.
namespace Connect.Manager.Client.Model
{
    public class UserInfo { }
    public class TokenResponse { }
    public class OAuthLoginRequest { }
    public class PublishTokenRequest { }
    public class RefreshTokenRequest { }
    public class ResetPasswordRequest { }
    public class ChangePasswordRequest { }
    public class InquiryRequest { }
    public class InquiryResponse { }
    public class EditUserRequest { }
    public class UpdateSystemOfUnitsRequest { }
    public class FirebaseCustomTokenResponse { }
    public class AndroidPurchases { }
    public class CheckAndroidPurchasesResponse { }
    public class AgriBusNaviField { }
    public class AgriBusNaviRefLine { }
}
