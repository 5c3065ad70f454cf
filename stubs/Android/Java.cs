// Stand-in for the Java and Android keystore bindings the app calls: Java.Lang.Object, Java.Util,
// Java.Math, Java.Security, Javax.Crypto and Android.Security. The AndroidKeyStore keeps real RSA
// key pairs in the device's data folder and the cipher wraps and unwraps key material for real.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Android.StandIn;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        readonly object value;

        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        Object(object value) { this.value = value; }

        /// <summary>
        /// There is no JNI peer: Handle is always zero and Dispose releases nothing, unlike
        /// Xamarin's Java.Lang.Object.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { }
        public override string ToString() => value != null ? value.ToString() : base.ToString();

        public static implicit operator Object(string value) => value == null ? null : new Object(value);
        public static implicit operator Object(int value) => new Object(value);
        public static implicit operator Object(bool value) => new Object(value);
        public static explicit operator string(Object value) => value?.value as string ?? value?.ToString();
        public static explicit operator int(Object value) => (int)value.value;
        public static explicit operator bool(Object value) => (bool)value.value;
    }
}

namespace Java.Util
{
    public enum CalendarField { Year = 1 }

    public class Date : Java.Lang.Object
    {
        public Date(DateTime value) { Value = value; }
        public DateTime Value { get; }
    }

    public class Calendar : Java.Lang.Object
    {
        DateTime value = DateTime.UtcNow;
        public static Calendar Instance => new Calendar();
        public Date Time => new Date(value);
        public void Add(CalendarField field, int amount) { if (field == CalendarField.Year) value = value.AddYears(amount); }
    }
}

namespace Java.Math
{
    public class BigInteger : Java.Lang.Object
    {
        public static BigInteger One => new BigInteger();
    }
}

namespace Javax.Security.Auth.X500
{
    public class X500Principal : Java.Lang.Object
    {
        public X500Principal(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Java.Security.Spec
{
    public interface IAlgorithmParameterSpec { }
}

namespace Java.Security
{
    public interface IKey { byte[] GetEncoded(); }
    public interface IPublicKey : IKey { }
    public interface IPrivateKey : IKey { }

    internal sealed class RsaKey : Java.Lang.Object, IPublicKey, IPrivateKey
    {
        public RsaKey(RSA rsa, bool isPrivate) { Rsa = rsa; IsPrivate = isPrivate; }
        public RSA Rsa { get; }
        public bool IsPrivate { get; }
        public byte[] GetEncoded() => IsPrivate ? Rsa.ExportPkcs8PrivateKey() : Rsa.ExportSubjectPublicKeyInfo();
    }

    public class KeyPair : Java.Lang.Object
    {
        public KeyPair(IPublicKey publicKey, IPrivateKey privateKey) { Public = publicKey; Private = privateKey; }
        public IPublicKey Public { get; }
        public IPrivateKey Private { get; }
    }

    public class KeyStore : Java.Lang.Object
    {
        public interface IEntry { }
        public interface IProtectionParameter { }

        public sealed class Certificate : Java.Lang.Object
        {
            internal Certificate(IPublicKey key) { PublicKey = key; }
            public IPublicKey PublicKey { get; }
        }

        public class PrivateKeyEntry : Java.Lang.Object, IEntry
        {
            internal PrivateKeyEntry(RSA rsa) { PrivateKey = new RsaKey(rsa, true); Certificate = new Certificate(new RsaKey(rsa, false)); }
            public IPrivateKey PrivateKey { get; }
            public Certificate Certificate { get; }
        }

        internal static string PathOf(string alias) => System.IO.Path.Combine(Host.DataDir, "keystore", Convert.ToHexString(System.Text.Encoding.UTF8.GetBytes(alias)).ToLowerInvariant() + ".pk8");

        public static KeyStore GetInstance(string type)
        {
            if (type != "AndroidKeyStore") throw new KeyStoreException(type + " not found");
            return new KeyStore();
        }

        /// <summary>
        /// The call does nothing, and GetEntry works without it. Java's KeyStore throws
        /// KeyStoreException when it is used before Load.
        /// </summary>
        public void Load(IProtectionParameter param) { }

        public IEntry GetEntry(string alias, IProtectionParameter param)
        {
            var path = PathOf(alias);
            if (!File.Exists(path)) return null;
            var rsa = RSA.Create();
            rsa.ImportPkcs8PrivateKey(File.ReadAllBytes(path), out _);
            return new PrivateKeyEntry(rsa);
        }
    }

    public class KeyStoreException : Exception { public KeyStoreException(string message) : base(message) { } }

    public class KeyPairGenerator : Java.Lang.Object
    {
        Android.Security.KeyPairGeneratorSpec spec;

        public static KeyPairGenerator GetInstance(string algorithm, string provider)
        {
            if (algorithm != "RSA" || provider != "AndroidKeyStore") throw new KeyStoreException(algorithm + "/" + provider + " not found");
            return new KeyPairGenerator();
        }

        public void Initialize(Java.Security.Spec.IAlgorithmParameterSpec parameters) { spec = (Android.Security.KeyPairGeneratorSpec)parameters; }

        public KeyPair GenerateKeyPair()
        {
            var rsa = RSA.Create(2048);
            var path = KeyStore.PathOf(spec.Alias);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.WriteAllBytes(path, rsa.ExportPkcs8PrivateKey());
            return new KeyPair(new RsaKey(rsa, false), new RsaKey(rsa, true));
        }
    }
}

namespace Android.Security
{
    public class KeyPairGeneratorSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
    {
        public string Alias { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly KeyPairGeneratorSpec spec = new KeyPairGeneratorSpec();
            public Builder(Android.Content.Context context) { }
            public Builder SetAlias(string alias) { spec.Alias = alias; return this; }
            /// <summary>
            /// The start and end dates, serial number and subject are dropped, and the Builder's
            /// context is ignored. The generated key carries none of them, unlike Android, whose
            /// key pair gets a certificate built from these values.
            /// </summary>
            public Builder SetStartDate(Java.Util.Date date) => this;
            public Builder SetEndDate(Java.Util.Date date) => this;
            public Builder SetSerialNumber(Java.Math.BigInteger serial) => this;
            public Builder SetSubject(Javax.Security.Auth.X500.X500Principal subject) => this;
            public KeyPairGeneratorSpec Build() => spec;
        }
    }
}

namespace Javax.Crypto
{
    public enum CipherMode { EncryptMode = 1, DecryptMode = 2, WrapMode = 3, UnwrapMode = 4 }
    public enum KeyType { PublicKey = 1, PrivateKey = 2, SecretKey = 3 }

    public interface ISecretKey : Java.Security.IKey { }

    public class Cipher : Java.Lang.Object
    {
        Java.Security.RsaKey key;

        public static Cipher GetInstance(string transformation)
        {
            if (transformation != "RSA/ECB/PKCS1Padding") throw new Exception("NoSuchAlgorithmException: " + transformation);
            return new Cipher();
        }

        /// <summary>
        /// The mode is ignored, so Wrap and Unwrap both work after any Init. Java's Cipher throws
        /// IllegalStateException when the call does not match the mode.
        /// </summary>
        public void Init(CipherMode mode, Java.Security.IKey key) { this.key = (Java.Security.RsaKey)key; }

        public byte[] Wrap(Java.Security.IKey key) => this.key.Rsa.Encrypt(key.GetEncoded(), RSAEncryptionPadding.Pkcs1);

        public Java.Security.IKey Unwrap(byte[] wrappedKey, string algorithm, KeyType type)
            => new Spec.SecretKeySpec(key.Rsa.Decrypt(wrappedKey, RSAEncryptionPadding.Pkcs1), algorithm);
    }
}

namespace Javax.Crypto.Spec
{
    public class SecretKeySpec : Java.Lang.Object, ISecretKey
    {
        readonly byte[] key;
        public SecretKeySpec(byte[] key, string algorithm) { this.key = (byte[])key.Clone(); }
        public byte[] GetEncoded() => (byte[])key.Clone();
    }
}
