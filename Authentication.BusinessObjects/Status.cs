using System;

namespace Authentication.BusinessObjects
{
    /// <summary>
    /// A user's status, stored in the database as a tinyint.
    /// </summary>
    public enum Status : byte
    {
        Disabled = 0,
        Active = 1
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// Turns a stored number, such as a reader value, into the enum member of that number.
        /// </summary>
        public static T ToEnum<T>(this object value) where T : struct, Enum
        {
            return (T)Enum.ToObject(typeof(T), value);
        }
    }
}
