/*
 * Capitalizes the first character and lowercases the rest, so "pRAHA" becomes "Praha"; an empty
 * string comes back unchanged.
 */
using System;
using System.Linq;

namespace EbookingContract
{
    public static class StringExtensions
    {
        public static string FirstCharToUpper(string input)
        {
            if (input == string.Empty)
                return input;
            return input.First().ToString().ToUpper() + input.Substring(1).ToLower();
           
        }
    }
}
