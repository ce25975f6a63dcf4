using System;

namespace RenroLor.minecraft.users
{
    /// <summary>
    /// A user profile with a unique ID and a user name.
    /// </summary>
    [Serializable]
    public class UserProfile
    {
        /// <summary>
        /// Gets or sets the unique ID of the user.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the account is a legacy one.
        /// </summary>
        public bool Legacy { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserProfile"/> class.
        /// </summary>
        public UserProfile()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserProfile"/> class with a unique ID and a user name.
        /// </summary>
        /// <param name="id">The unique ID of the user.</param>
        /// <param name="name">The user name.</param>
        public UserProfile(string id, string name)
        {
            // Legacy is not set here, so it stays false, the bool default, until assigned
            // afterwards.
            this.Id = id;
            // Both values are stored as given, with no check, so Id and Name may be null or empty.
            this.Name = name;
        }
    }
}
