/*
 * Declares two client contracts and IApiClient, which exposes one of each through get-only
 * properties so callers reach both from a single object.
 */
using Connect.Manager.Client.Model;
using System.Collections.Generic;

namespace Aid.AgriBusConnect
{
    /// <summary>
    /// Methods return plain values rather than tasks, so each call completes before returning. Most
    /// take an access token string per call, while GetAccessToken and RefreshToken take only a
    /// request object.
    /// </summary>
    public interface IAgriBusManagerClient
    {
        UserInfo GetUser(string accessToken);
        TokenResponse OAuthLogin(OAuthLoginRequest request, string oauthAccessToken);
        TokenResponse GetAccessToken(PublishTokenRequest request);
        TokenResponse RefreshToken(RefreshTokenRequest request);
        void ResetPassword(ResetPasswordRequest request);
        UserInfo ChangePassword(ChangePasswordRequest request, string accessToken);
        InquiryResponse InquireQuit(InquiryRequest request, string accessToken);
        void EditUser(EditUserRequest request, string accessToken);
        void SaveSystemOfUnits(UpdateSystemOfUnitsRequest request, string accessToken);
        FirebaseCustomTokenResponse GetFirebaseCustomToken(string accessToken);
        void SaveAndroidPurchases(AndroidPurchases purchases, string deviceId, string accessToken);
        CheckAndroidPurchasesResponse CheckAndroidPurchases(AndroidPurchases purchases, string accessToken);
        UserInfo ReplaceAndroidPurchases(AndroidPurchases purchases, string deviceId, string accessToken);
    }
}

namespace Aid.AgriBusConnect
{
    public interface IGeoItemClient
    {
        /// <summary>
        /// Both lookups take a center as lat and lon, an integer radius, and an includeFollowee
        /// flag.
        /// </summary>
        List<AgriBusNaviField> GetAroundFields(string accessToken, double lat, double lon, int radius, bool includeFollowee);
        List<AgriBusNaviRefLine> GetAroundRefLines(string accessToken, double lat, double lon, int radius, bool includeFollowee);
    }
}

namespace Aid.AgriBusConnect
{
    public interface IApiClient
    {
        IGeoItemClient GeoItemClient { get; }
        IAgriBusManagerClient ManagerClient { get; }
    }
}
