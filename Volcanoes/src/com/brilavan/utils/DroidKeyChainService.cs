/*
 * Keeps small named secrets. Each value is treated as the raw bytes of an AES key and wrapped with
 * an RSA key pair held in the Android KeyStore. The wrapped bytes are hex-encoded and stored as a
 * plain setting named "DroidKeyChain_" plus the name, through DroidSettingService. Each new
 * instance builds a SecretKeyWrapper, which loads the key pair or creates it, before any get or
 * set can run. Strings pass through UTF-8 on the way in and out.
 */
using System;
using System.Linq;
using System.Text;

using Android.Security;

using Javax.Crypto;
using Javax.Crypto.Spec;

using Java.Security;
using Java.Security.Spec;
using Java.Math;
using Java.Util;

using Javax.Security.Auth.X500;

using Volcanoes;

namespace com.brilavan.utils
{
    internal class DroidKeyChainService
    {
        /// <summary>
        /// Holds one cipher and one key pair. Wrap and Unwrap re-initialise the cipher on every
        /// call, so the two can be called in any order.
        /// </summary>
        class SecretKeyWrapper
        {
            Cipher cipher;
            KeyPair keyPair;

            private const string AlgorithmName = "RSA";
            private const string AndroidKeyStore = "AndroidKeyStore";
            private const string CipherMode = "RSA/ECB/PKCS1Padding";
            private const string KeyType = "AES";
            /// <summary>
            /// The alias finds the key pair in the store. If it changed, a new pair would be
            /// generated, and values wrapped earlier could no longer be unwrapped.
            /// </summary>
            private const string RSAAlias = "AgedCare.Mobile.Assessor.Droid.Services.DroidKeyChainService.SecretKeyWrapper";

            public SecretKeyWrapper()
            {
                cipher = Cipher.GetInstance(CipherMode);
                
                var keyStore = KeyStore.GetInstance(AndroidKeyStore);
                // The AndroidKeyStore needs no input stream, so it loads with null.
                keyStore.Load(null);

                var entry = keyStore.GetEntry(RSAAlias, null);
                // If the entry is missing or is not a private-key entry, a new pair is made.
                // Otherwise the stored pair is reused, so earlier values stay readable.
                if (entry as KeyStore.PrivateKeyEntry == null)
                {
                    GenerateKeyPair();
                }
                else
                {
                    var privateKeyEntry = (KeyStore.PrivateKeyEntry)entry;
                    keyPair = new KeyPair(privateKeyEntry.Certificate.PublicKey, privateKeyEntry.PrivateKey);
                }
            }

            private void GenerateKeyPair()
            {
                // The certificate is valid from now until 100 years from now.
                Calendar start = Calendar.Instance;
                Java.Util.Date startDate = start.Time;

                Calendar end = Calendar.Instance;
                end.Add(CalendarField.Year, 100);
                Java.Util.Date endDate = end.Time;

                var keyPairGeneratorSpec =
					new KeyPairGeneratorSpec.Builder(AssetsHelper.ApplicationContext)
                                            .SetAlias(RSAAlias)
                                            .SetStartDate(startDate)
                                            .SetEndDate(endDate)
                                            .SetSerialNumber(BigInteger.One)
                                            .SetSubject(new X500Principal("CN=" + RSAAlias))
                                            .Build();

                // Because the pair is generated by the AndroidKeyStore provider under the alias,
                // later constructors find it.
                var keyPairGenerator = KeyPairGenerator.GetInstance(AlgorithmName, AndroidKeyStore);
                keyPairGenerator.Initialize(keyPairGeneratorSpec);
                keyPair = keyPairGenerator.GenerateKeyPair();
            }

            /// <summary>
            /// With PKCS#1 padding, RSA can wrap at most the modulus size minus 11 bytes.
            /// </summary>
            public byte[] Wrap(ISecretKey key)
            {
                cipher.Init(Javax.Crypto.CipherMode.WrapMode, keyPair.Public);
                return cipher.Wrap(key);
            }

            public ISecretKey Unwrap(byte[] bytes)
            {
                cipher.Init(Javax.Crypto.CipherMode.UnwrapMode, keyPair.Private);

                // The "AES" label only types the key. GetEncoded later returns the same bytes.
                return (ISecretKey)cipher.Unwrap(bytes, KeyType, Javax.Crypto.KeyType.SecretKey);
            }
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte, for example {0x0A, 0xFF} becomes "0aff".
        /// </summary>
        string HexEncode(byte[] bytes)
        {
            var result = new StringBuilder(bytes.Length * 2);
            for (int i = 0; i < bytes.Length; i++)
                result.AppendFormat("{0:x2}", bytes[i]);
            return result.ToString();
        }

        /// <summary>
        /// Reads the string two characters at a time from each even index, for example "0aff"
        /// becomes {0x0A, 0xFF}. An odd-length string throws on the last Substring.
        /// </summary>
        byte[] HexDecode(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Returns null when nothing is stored under the name. The lookup uses isEncrypted false,
        /// because the encrypted path of DroidSettingService calls back into this class.
        /// </summary>
        public byte[] GetBytes(string name)
        {
            DroidSettingService droidSettingService = new DroidSettingService();
            var textBytes = droidSettingService.GetSetting<string>("DroidKeyChain_" + name, isEncrypted: false);

            if (string.IsNullOrEmpty(textBytes))
                return null;

            var data = HexDecode(textBytes);
            var key = wrapper.Unwrap(data);

            return key.GetEncoded();
        }

        public void SetBytes(string name, Byte[] bytes)
        {
            // The Java SecretKeySpec rejects an empty byte array, so an empty string cannot be
            // stored this way.
            var key = new SecretKeySpec(bytes, "AES");
            var data = wrapper.Wrap(key);
            DroidSettingService droidSettingService = new DroidSettingService();
            droidSettingService.SetSetting<string>("DroidKeyChain_" + name, HexEncode(data), isEncrypted: false);
        }

        /// <summary>
        /// Only the stored hex is deleted; the key pair stays in the KeyStore.
        /// </summary>
        public void RemoveKey(string name)
        {            
            DroidSettingService droidSettingService = new DroidSettingService();
            droidSettingService.RemoveSetting("DroidKeyChain_" + name, isEncrypted: false);
        }

        /// <summary>
        /// Returns null when no value is stored.
        /// </summary>
        public string GetString(string name)
        {
            var bytes = GetBytes(name);
            if (bytes == null)
                return null;

            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }

        public void SetString(string name, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            SetBytes(name, bytes);
        }

        /// <summary>
        /// This initializer runs for every new instance, so each one opens the KeyStore again.
        /// </summary>
        SecretKeyWrapper wrapper = new SecretKeyWrapper();
    }
}
