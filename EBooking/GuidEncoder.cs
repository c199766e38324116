/*
 * Converts a Guid to a 22-character Base64 string with '/' and '+' swapped for '_' and '-', and
 * back again; Decode undoes the swaps and restores the padding.
 */
using System;
using System.Security.Cryptography;

public static class GuidEncoder
{

    public static Guid Decode(string encoded)
    {
        encoded = encoded.Replace("_", "/");
        encoded = encoded.Replace("-", "+");
        return new Guid(Convert.FromBase64String(encoded + "=="));
    }

    public static string Encode(string guidText)
    {
        return Encode(new Guid(guidText));
    }

    public static string Encode(Guid guid)
    {
        string encoded = Convert.ToBase64String(guid.ToByteArray());
        encoded = encoded.Replace("/", "_").Replace("+", "-");
        // A Guid's 16 bytes always give 24 Base64 characters, the last two being '=' padding, so
        // cutting to 22 drops only padding, which Decode adds back.
        return encoded.Substring(0, 22);
    }

}
