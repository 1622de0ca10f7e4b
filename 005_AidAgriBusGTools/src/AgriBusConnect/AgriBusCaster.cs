using Connect.Manager.Client.Model;

namespace Aid.AgriBusConnect
{
    /// <summary>
    /// The maker's caster and the login the correction relay uses on it, taken from the signed-in
    /// user's account data.
    /// </summary>
    public class AgriBusCaster
    {
        public const string Host = "caster.ntrip-service.example";

        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Only called when signed in. The user name is also the mount point name of the user's base
        /// station (CheckMyBaseStationStatus looks it up as one); the password is the account's caster
        /// password.
        /// </summary>
        public static AgriBusCaster GetMountPointAndPassword(UserInfo userInfo)
        {
            return new AgriBusCaster { Username = userInfo.UserName, Password = userInfo.CasterPassword };
        }
    }
}
