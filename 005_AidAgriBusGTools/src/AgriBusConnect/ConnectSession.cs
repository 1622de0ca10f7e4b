using AccountService.StandIn;
using Android.Content;
using Android.Util;
using Connect.Manager.Client.Model;
using Microsoft.Maui.Networking;

namespace Aid.AgriBusConnect
{
    /// <summary>
    /// The app's session with the account service: the phone's network state and the sign-in made with
    /// the refresh token DeepLinkActivity saves ("user-token-info.local" in the app's files), polled by
    /// UpdateNetworkState. A token is tried once, when the phone is online; one that fails leaves the
    /// session signed out until another token is saved.
    /// NetworkStatus: Down without a network; Up with one, signed in or not (the settings screen opens
    /// its pages and checks the caster only when Up, so a signed-in user must get Up too); SignedIn
    /// only while NetworkStatusChanged reports a sign-in that has just succeeded (the service refetches
    /// the remote config on it), followed at once by Up again, after which IsSignedIn tells the sign-in.
    /// Connected is not reported: its only reader is the connection loop of NtripClient.cs, an older
    /// relay that nothing starts, and a value it could share with the screen's Up does not exist.
    /// </summary>
    public class ConnectSession
    {
        private const string UserAndTokenInfoFileName = "user-token-info.local";

        private readonly Context _context;
        // The stand-in of the maker's generated client, which the real app would create here.
        private readonly IAgriBusManagerClient _client = new AgriBusManagerClient();
        private string _refreshToken;

        public ConnectSession(Context context)
        {
            _context = context;
        }

        public event EventHandler NetworkStatusChanged;

        public NetworkStatusEnum NetworkStatus { get; private set; } = NetworkStatusEnum.Down;

        public bool IsSignedIn => AccessToken != null;

        public string AccessToken { get; private set; }

        /// <summary>The signed-in user's account data as the account service has it now; null when signed out or not reached.</summary>
        public UserInfo GetUserInfo()
        {
            try
            {
                return IsSignedIn ? _client.GetUser(AccessToken) : null;
            }
            catch (Exception e)
            {
                Log.Debug(GetType().Name, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads the phone's connectivity, signs in with a newly saved refresh token when online, and
        /// raises NetworkStatusChanged on each change of NetworkStatus.
        /// </summary>
        public void UpdateNetworkState(object state)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                SetNetworkStatus(NetworkStatusEnum.Down);
                return;
            }
            SetNetworkStatus(NetworkStatusEnum.Up);

            string path = Path.Combine(_context.FilesDir.Path, UserAndTokenInfoFileName);
            string refreshToken = File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            if (string.IsNullOrEmpty(refreshToken) || refreshToken == _refreshToken)
            {
                return;
            }
            _refreshToken = refreshToken;
            try
            {
                AccessToken = _client.RefreshToken(new RefreshTokenRequest { RefreshToken = refreshToken }).AccessToken;
            }
            catch (Exception e)
            {
                Log.Debug(GetType().Name, e.Message);
                AccessToken = null;
                return;
            }
            Log.Debug(GetType().Name, "signed in");
            SetNetworkStatus(NetworkStatusEnum.SignedIn);
            SetNetworkStatus(NetworkStatusEnum.Up);
        }

        private void SetNetworkStatus(NetworkStatusEnum status)
        {
            if (status != NetworkStatus)
            {
                NetworkStatus = status;
                NetworkStatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
