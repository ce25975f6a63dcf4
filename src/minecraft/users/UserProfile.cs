using System;

namespace RenroLor.minecraft.users
{
    /// <summary>
    /// Representa un perfil de usuario con un ID único y un nombre de usuario.
    /// </summary>
    [Serializable]
    public class UserProfile
    {
        /// <summary>
        /// Gets o sets el identificador único del usuario.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets o sets el nombre de usuario.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets o sets a value indicating whether the account is a legacy one.
        /// </summary>
        public bool Legacy { get; set; }

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="UserProfile"/>.
        /// </summary>
        public UserProfile()
        {
        }

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="UserProfile"/> con un ID único y un nombre de usuario.
        /// </summary>
        /// <param name="id">El ID único del usuario.</param>
        /// <param name="name">El nombre de usuario.</param>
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
