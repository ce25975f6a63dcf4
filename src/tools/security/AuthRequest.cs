/*
 * Request body for password authentication, carrying the agent descriptor, the account username
 * and password, and the client token. The parameterless constructor allows creating it empty and
 * setting the properties afterwards.
 */
namespace RenroLor.tools.security
{
    class AuthRequest
    {

        public Agent agent
        {
            get;
            set;
        }

        public string username
        {
            get;
            set;
        }

        public string password
        {
            get;
            set;
        }

        public string clientToken
        {
            get;
            set;
        }

        public AuthRequest()
        {

        }

        public AuthRequest(Agent agent, string username, string password, string clientToken)
        {
            this.agent = agent;
            this.username = username;
            this.password = password;
            this.clientToken = clientToken;
        }
    }
}
