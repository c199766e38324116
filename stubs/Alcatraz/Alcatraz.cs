// Stand-in for the vendor's Alcatraz secret store client: the user's key pair is unlocked with his password
// (AlcatrazLogin), the credentials of a target (e.g. the SMS gateway) are fetched from the EvroVio server encrypted for
// the user's public key and decrypted with his private key. Stand-in formats: the encrypted private key is base64 of
// IV(16) + AES-256-CBC(key = SHA-256 of the password) of the RSA key XML; the encrypted password is base64 RSA-OAEP.
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using valvivex.lib.evrovio;

namespace VALVIVEX.Tools.Alcatraz
{
    public class AlcatrazCredential
    {
        public string LoginName { get; set; }
        public string Password { get; set; }
    }

    public interface IAlcatrazService
    {
        AlcatrazCredential LoadCredential(string target);
    }

    public interface IAlcatrazPasswordRepository
    {
        /// <summary>Login and encrypted password of the target for the holder of the public key; null when none is stored.</summary>
        Tuple<string, string> LoadPassword(string target, string publicKey);
    }
}

namespace cgmclientlib.Alcatraz
{
    using VALVIVEX.Tools.Alcatraz;

    public class SecretManager
    {
        private readonly RSA privateKey;

        public SecretManager(string publicKey, RSA privateKey)
        {
            PublicKey = publicKey;
            this.privateKey = privateKey;
        }

        public string PublicKey { get; }

        public string Decrypt(string encrypted)
        {
            byte[] plain = privateKey.Decrypt(Convert.FromBase64String(encrypted), RSAEncryptionPadding.OaepSHA1);
            return Encoding.UTF8.GetString(plain);
        }
    }

    public class SecretManagerAdaptor
    {
        public SecretManager SecretManager { get; private set; }

        public void AlcatrazLogin(string secret, string publicKey, string encryptedPrivateKey)
        {
            byte[] blob = Convert.FromBase64String(encryptedPrivateKey);
            using (var aes = Aes.Create())
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(secret ?? ""));
                byte[] iv = new byte[16];
                Array.Copy(blob, iv, 16);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    byte[] keyXml = decryptor.TransformFinalBlock(blob, 16, blob.Length - 16);
                    var rsa = new RSACryptoServiceProvider();
                    rsa.FromXmlString(Encoding.UTF8.GetString(keyXml));
                    SecretManager = new SecretManager(publicKey, rsa);
                }
            }
        }
    }

    public class AlcatrazService : IAlcatrazService
    {
        private readonly IAlcatrazPasswordRepository repository;
        private readonly SecretManager secretManager;

        public AlcatrazService(IAlcatrazPasswordRepository repository, SecretManager secretManager)
        {
            this.repository = repository;
            this.secretManager = secretManager;
        }

        public AlcatrazCredential LoadCredential(string target)
        {
            var stored = repository.LoadPassword(target, secretManager.PublicKey);
            if (stored == null || string.IsNullOrEmpty(stored.Item2))
            {
                return null;
            }
            return new AlcatrazCredential { LoginName = stored.Item1, Password = secretManager.Decrypt(stored.Item2) };
        }
    }
}

namespace cgmclientlib.Alcatraz.evrovio
{
    using VALVIVEX.Tools.Alcatraz;

    /// <summary>
    /// Passwords kept by the EvroVio server: function "alcatraz/password" with the target and the public key,
    /// answering login and encryptedPassword.
    /// </summary>
    public class EvrovioAlcatrasPasswordRepository : IAlcatrazPasswordRepository
    {
        private readonly int evrovioId;
        private readonly IEvrovioInvoker invoker;

        public EvrovioAlcatrasPasswordRepository(int evrovioId, IEvrovioInvoker invoker)
        {
            this.evrovioId = evrovioId;
            this.invoker = invoker;
        }

        public Tuple<string, string> LoadPassword(string target, string publicKey)
        {
            var request = new JObject { { "target", target }, { "publicKey", publicKey } };
            JObject response = invoker.Invoke("alcatraz/password", request);
            var encrypted = response?.Value<string>("encryptedPassword");
            return encrypted == null ? null : Tuple.Create(response.Value<string>("login"), encrypted);
        }
    }
}
