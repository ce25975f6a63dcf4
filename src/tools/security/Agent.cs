/*
 * Name and version pair sent inside an authentication request to identify the client; the
 * constructor sets both properties.
 */
namespace RenroLor.tools.security
{
    class Agent
    {
        public string name
        {
            get;
            set;
        }

        public string version
        {
            get;
            set;
        }

        public Agent(string name, string version)
        {
            this.name = name;
            this.version = version;
        }
    }
}
