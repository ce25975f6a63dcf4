/*
 * Serializable class with no members, so it holds no state.
 */
using System;

namespace RenroLor.minecraft.users
{
    [Serializable]
    public class UserProperties
    {
    }
}
