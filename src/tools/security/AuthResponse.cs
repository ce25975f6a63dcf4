/*
 * Authentication reply that extends Response with the issued tokens, the profiles on the account
 * and the selected profile. getError and getErrorMessage report a license problem only when the
 * available-profile list is present but empty; a null list yields no error.
 */
using RenroLor.minecraft.users;

namespace RenroLor.tools.security
{
    public class AuthResponse : Response
    {
        public string AccessToken
        {
            get;
            set;
        }

        public string ClientToken
        {
            get;
            set;
        }

        public UserProfile[] AvailableProfiles
        {
            get;
            set;
        }

        public UserProfile SelectedProfile
        {
            get;
            set;
        }
        
        
        public User User
        {
            get;
            set;
        }
        
        public string getError()
        {
            if (AvailableProfiles != null && AvailableProfiles.Length == 0) {
                return "No Minecraft License";
            }
            return null;
        }

        public string getErrorMessage() {
            if (AvailableProfiles != null && AvailableProfiles.Length == 0) {
                return "This Mojang account has no purchased copies of Minecraft attached.";
            }
            return null;
        }

        /// <summary>
        /// This lowercase toString does not override object.ToString, so ordinary string conversion
        /// still uses Response.ToString, and this method must be called by name. Profiles are
        /// listed by name only, and the selected profile is shown through UserProfile's own string
        /// form.
        /// </summary>
        public string toString() {
            return "AuthResponse{" +
                    "accessToken='" + AccessToken + '\'' +
                    ", clientToken='" + ClientToken + '\'' +
                    ", availableProfiles=" + (AvailableProfiles == null ? "null" : "[" + string.Join(", ", System.Array.ConvertAll(AvailableProfiles, p => p.Name)) + "]") +
                    ", selectedProfile=" + SelectedProfile +
                    '}';
        }

    }
}
