// Stand-in for Unity IAP's receipt validator (UnityEngine.Purchasing.Security): it checks a Google Play receipt's signature
// against the app's Google public key, and refuses (IAPSecurityException) every receipt it cannot check.
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt
    {
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string purchaseToken { get; private set; }

        public GooglePlayReceipt(string purchaseToken)
        {
            this.purchaseToken = purchaseToken;
        }
    }

    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
    }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public class CrossPlatformValidator
    {
        readonly byte[] googlePublicKey;
        readonly string appBundleId;

        /// <summary>
        /// appleRootCert is ignored in this stub, unlike Unity IAP, which uses it to check App
        /// Store receipts; here any receipt not from Google Play is refused.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            this.googlePublicKey = googlePublicKey;
            this.appBundleId = appBundleId;
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            JObject receipt;
            try
            {
                receipt = JObject.Parse(unityIAPReceipt);
            }
            catch (Exception e)
            {
                throw new IAPSecurityException("Cannot parse receipt: " + e.Message);
            }
            string store = (string)receipt["Store"];
            if (store != "GooglePlay")
            {
                // Apple receipts (PKCS#7) and any other store cannot be checked here.
                throw new IAPSecurityException("Store not supported: " + store);
            }
            if (googlePublicKey == null || googlePublicKey.Length == 0)
            {
                throw new IAPSecurityException("No Google Play public key to check the receipt with");
            }

            JObject payload = JObject.Parse((string)receipt["Payload"]);
            string json = (string)payload["json"];
            string signature = (string)payload["signature"];
            using (var rsa = RSA.Create())
            {
                rsa.ImportSubjectPublicKeyInfo(googlePublicKey, out _);
                if (!rsa.VerifyData(Encoding.UTF8.GetBytes(json), Convert.FromBase64String(signature), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1))
                {
                    throw new IAPSecurityException("Invalid signature");
                }
            }
            JObject purchase = JObject.Parse(json);
            if ((string)purchase["packageName"] != appBundleId)
            {
                throw new IAPSecurityException("Receipt is for another application");
            }
            // The receipt carries only the purchase token here, while Unity IAP's
            // GooglePlayReceipt also carries the product and transaction ids.
            return new IPurchaseReceipt[] { new GooglePlayReceipt((string)purchase["purchaseToken"]) };
        }
    }
}
