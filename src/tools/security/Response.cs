/*
 * Base reply shape carrying the error code, the readable message and the cause returned by the
 * authentication service. ToString prints all three fields, each in single quotes.
 */
namespace RenroLor.tools.security
{
    public class Response
    {
        public string error
        {
            get;
            set;
        }

        public string errorMessage
        {
            get;
            set;
        }

        public string cause
        {
            get;
            set;
        }

        public override string ToString()
        {
            return "Response{" +
                    "error='" + error + '\'' +
                    ", errorMessage='" + errorMessage + '\'' +
                    ", cause='" + cause + '\'' +
                    '}';
        }
    }
}
