using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Cryptography;

namespace EBookingServer
{
  /// <summary>
  /// Nabízí algoritmy pro výpočty hash hodnot objektů.
  /// </summary>
  /// <remarks>
  /// Dependence: Object must be serializable.
  /// </remarks>
  public static class CryptoExtension
  {
    #region Methods

    /// <summary>
    /// Computes the object's hash value by the given algorithm.
    /// </summary>
    /// <typeparam name="T">Type of algorithm.</typeparam>
    /// <param name="instance">Source of hash value.</param>
    /// <returns>Base64 formated hash value.</returns>
    public static String GetHash<T>(this object instance)
      where T : HashAlgorithm, new()
    {
      using (var hashAlgorithm = new T())
        return instance.computeHash(hashAlgorithm);
    }

    public static String GetKeyedHash<T>(this object instance, byte[] key)
      where T : KeyedHashAlgorithm, new()
    {
      using (var keyedHashAlgorithm = new T() { Key = key })
        return instance.computeHash(keyedHashAlgorithm);
    }

    public static String GetMD5Hash(this object instance)
    {
      return instance.GetHash<MD5CryptoServiceProvider>();
    }

    public static String GetSHA1Hash(this object instance)
    {
      return instance.GetHash<SHA1CryptoServiceProvider>();
    }

    #endregion Methods

    #region Methods (Private)
    private static String computeHash<T>(this object instance, T cryptoServiceProvider)
      where T : HashAlgorithm, new()
    {
      var serializer = new DataContractSerializer(instance.GetType());
      using (var buffer = new MemoryStream())
      {
        serializer.WriteObject(buffer, instance);
        cryptoServiceProvider.ComputeHash(buffer.ToArray());
        return Convert.ToBase64String(cryptoServiceProvider.Hash);
      }
    }
    #endregion Methods
  }
}
