/*
 * Equality comparer that treats two XML documents as equal when their exclusive-canonicalized
 * forms have the same SHA-256 digest.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace EBooking.G2Contract {
  public class XmlDocumentComparer : IEqualityComparer<XmlDocument> {
    /// <summary>
    /// One SHA256 instance is shared by every hash this comparer computes, so its comparisons must
    /// not run concurrently.
    /// </summary>
    readonly HashAlgorithm hashAlgorithm;

    public XmlDocumentComparer() {
      this.hashAlgorithm = SHA256.Create();
    }

    public bool Equals(XmlDocument x, XmlDocument y) {
      string hashX = calculateHash(x);
      string hashY = calculateHash(y);
      return string.Equals(hashX, hashY);
    }

    public int GetHashCode(XmlDocument obj) {
      //doing this to force in-use-hashtable to use Equals-method for equality determination.
      return 0;
    }

    string calculateHash(XmlDocument doc) {
      // Exclusive C14N makes attribute order and namespace-declaration placement irrelevant. The
      // digest is returned as Base64 for string comparison.
      var transform = new XmlDsigExcC14NTransform();
      transform.LoadInput(doc);
      var hashObjectObject = transform.GetDigestedOutput(this.hashAlgorithm);
      return System.Convert.ToBase64String(hashObjectObject);
    }
  }
}
