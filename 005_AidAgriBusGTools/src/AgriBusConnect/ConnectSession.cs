using Android.Content;
using Connect.Manager.Client.Model;
using Microsoft.Maui.Networking;

namespace Aid.AgriBusConnect
{
    /// <summary>
    /// The app's session with the account service: network state and sign-in. Signing in (with the
    /// refresh token the deep link saves) needs the account service client, which is not in the
    /// tree yet; until it is, the session stays signed out.
    /// </summary>
    public class ConnectSession
    {
        public ConnectSession(Context context)
        {
        }

        public event EventHandler NetworkStatusChanged;

        public NetworkStatusEnum NetworkStatus { get; private set; } = NetworkStatusEnum.Down;

        public bool IsSignedIn => AccessToken != null;

        public string AccessToken { get; private set; }

        public UserInfo GetUserInfo() => null;

        /// <summary>
        /// Reads the phone's connectivity and raises NetworkStatusChanged when the state changed.
        /// </summary>
        public void UpdateNetworkState(object state)
        {
            NetworkStatusEnum status = Connectivity.NetworkAccess == NetworkAccess.None ? NetworkStatusEnum.Down : NetworkStatusEnum.Up;
            if (status != NetworkStatus)
            {
                NetworkStatus = status;
                NetworkStatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
