/*
 * Plain data holder carrying an access token and a client token for a session refresh request; the
 * parameterless constructor allows building it empty and filling the properties afterwards.
 */
namespace RenroLor.minecraft
{
    class RefreshRequest
    {
        public string accessToken
        {
            get;
            set;
        }

        public string clientToken
        {
            get;
            set;
        }

        public RefreshRequest()
        {

        }

        public RefreshRequest(string accessToken, string clientToken)
        {
            this.accessToken = accessToken;
            this.clientToken = clientToken;
        }
    }
}
