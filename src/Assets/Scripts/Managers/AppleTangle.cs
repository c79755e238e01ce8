// WARNING: Do not modify! Generated file (Unity IAP receipt validation obfuscator).

namespace UnityEngine.Purchasing.Security
{
    public class AppleTangle
    {
        // no store key was generated into this build
        private static byte[] data = new byte[0];

        public static byte[] Data()
        {
            return data;
        }
    }
}
