using System;

namespace WebGateTool
{
    internal static class EnumUtils
    {
        /// <summary>
        /// Accepts a value's name in any case, or the number of a defined value. Anything else,
        /// an undefined number included, gives false.
        /// </summary>
        public static bool TryParseEnum<T>(string value, out T result) where T : struct
        {
            return Enum.TryParse(value, true, out result) && Enum.IsDefined(typeof(T), result);
        }
    }
}
