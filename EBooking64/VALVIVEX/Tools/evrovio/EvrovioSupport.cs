/*
 * Builds and reads the JSON bodies of password requests. AlcatrasPasswordRequestBuilder collects
 * properties into one JObject, AlcatrasPasswordUserRequestBuilder wraps it and adds authUserId and
 * userId to that same object, and AlcatrasPasswordResponseWrapper reads string fields from a
 * returned JObject.
 */
using Newtonsoft.Json.Linq;

namespace VALVIVEX.Tools.evrovio
{
    public class AlcatrasPasswordRequestBuilder
    {
        /// <summary>
        /// Created once per builder. Every setter adds to this same instance, and getObject returns
        /// that instance itself, not a copy.
        /// </summary>
        private JObject obj;

        public AlcatrasPasswordRequestBuilder()
        {
            obj = new JObject();
        }

        public JObject getObject() { return obj; }

        internal void setPublicKey(string value)
        {
            // JObject.Add throws when the property already exists, so each setter can be called
            // only once per builder.
            obj.Add("publicKey", value);
        }

        internal void setPublicKeyThumbprint(string value)
        {
            obj.Add("publicKeyThumbprint", value);
        }

        internal void setTarget(string value)
        {
            obj.Add("target", value);
        }
    }

    public class AlcatrasPasswordResponseWrapper
    {
        private JObject obj;

        public AlcatrasPasswordResponseWrapper(JObject obj)
        {
            this.obj = obj;
        }

        public string getEncryptedPassword()
        {
            // Returns null when the key is missing or its value is not a string, for example a
            // number.
            var v = obj.GetValue("encryptedPassword") as JValue;
            return v?.Value as string;
        }

        public string getLoginName()
        {
            var v = obj.GetValue("login") as JValue;
            return v?.Value as string;
        }
    }

    public class AlcatrasPasswordUserRequestBuilder
    {
        private AlcatrasPasswordRequestBuilder inner;

        public AlcatrasPasswordUserRequestBuilder()
        {
            this.inner = new AlcatrasPasswordRequestBuilder();
        }

        /// <summary>
        /// The wrapper's setters add directly to the inner builder's object, so all keys end up in
        /// one JObject.
        /// </summary>
        public JObject getObject() { return inner.getObject(); }

        public void setAuthUserId(string value)
        {
            inner.getObject().Add("authUserId", value);
        }

        internal void setPublicKey(string value)
        {
            inner.setPublicKey(value);
        }

        internal void setPublicKeyThumbprint(string value)
        {
            inner.setPublicKeyThumbprint(value);
        }

        internal void setTarget(string value)
        {
            inner.setTarget(value);
        }

        internal void setUserId(string value)
        {
            inner.getObject().Add("userId", value);
        }
    }
}
