using System;
using System.Linq;

namespace Galderex.Common.Extensions
{
    public static class Extensions
    {
        public static int AsInt(this string value, int defaultValue)
        {
            int result;
            return int.TryParse(value, out result) ? result : defaultValue;
        }

        /// <summary>
        /// The member's value, or the default for a value that names no member.
        /// </summary>
        public static int AsInt(this Enum value, int defaultValue)
        {
            return Enum.IsDefined(value.GetType(), value) ? Convert.ToInt32(value) : defaultValue;
        }

        /// <summary>
        /// The member of T with this value, or the default when none has it.
        /// </summary>
        public static T AsEnumeratorType<T>(this int value, T defaultValue) where T : struct
        {
            return Enum.IsDefined(typeof(T), value) ? (T)Enum.ToObject(typeof(T), value) : defaultValue;
        }

        public static byte AsByte(this int value, byte defaultValue)
        {
            return value >= byte.MinValue && value <= byte.MaxValue ? (byte)value : defaultValue;
        }

        public static bool ValuesEqual(this int[] first, int[] second)
        {
            if (first == null || second == null)
                return first == second;
            return first.SequenceEqual(second);
        }
    }
}
