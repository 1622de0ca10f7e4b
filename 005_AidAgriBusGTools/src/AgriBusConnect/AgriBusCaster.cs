using Connect.Manager.Client.Model;

namespace Aid.AgriBusConnect
{
    /// <summary>
    /// The caster login the correction relay uses, taken from the signed-in user's account data.
    /// </summary>
    public class AgriBusCaster
    {
        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Only called when signed in. The account data (UserInfo, from the account service client)
        /// holds no caster login until that client is in the tree, so there is nothing to read yet.
        /// </summary>
        public static AgriBusCaster GetMountPointAndPassword(UserInfo userInfo)
        {
            throw new NotSupportedException("The account data has no caster login yet.");
        }
    }
}
