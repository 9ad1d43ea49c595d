using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using App.Licensing;
using Xunit;
using Rsa = App.Licensing.LicenseKeyProvider.PaddedRsaAlgorithm;

namespace TaskEditor.Tests
{
    /// <summary>
    /// Licence check, PaddedRsaAlgorithm against the framework's RSA, and the LargeNumber arithmetic under it.
    /// </summary>
    public class LicensingTests
    {
        private static readonly RSACryptoServiceProvider framework = new RSACryptoServiceProvider(1024);
        private static readonly byte[] data = Encoding.UTF8.GetBytes("Task Editor licence text");
        private static readonly Type number = typeof(LicenseKeyProvider).GetNestedType("LargeNumber", BindingFlags.NonPublic);

        [LicenseProvider(typeof(LicenseKeyProvider))]
        private class LicensedPart
        {
        }

        [Theory]
        [InlineData("SHA1")]
        [InlineData("MD5")]
        public void Signatures_AgreeWithFrameworkBothWays_AndTamperingIsRefused(string hashName)
        {
            using (var rsa = new Rsa())
            {
                rsa.ImportParameters(framework.ExportParameters(true));
                HashAlgorithm hash = hashName == "SHA1" ? (HashAlgorithm)new SHA1Managed() : new MD5CryptoServiceProvider();
                HashAlgorithm other = hashName == "SHA1" ? (HashAlgorithm)new MD5CryptoServiceProvider() : new SHA1Managed();
                byte[] ours = rsa.SignData(data, hash);
                Assert.Equal(framework.SignData(data, hashName), ours);
                Assert.True(framework.VerifyData(data, hashName, ours));
                Assert.True(rsa.VerifyData(data, hash, framework.SignData(data, hashName)));
                Assert.True(rsa.VerifySignatureByName(hash.ComputeHash(data), CryptoConfig.MapNameToOID(hashName), ours));
                Assert.False(rsa.VerifyData(data, other, ours));
                Assert.False(rsa.VerifyData(Encoding.UTF8.GetBytes("other text"), hash, ours));
                ours[ours.Length - 1] ^= 1;
                Assert.False(rsa.VerifyData(data, hash, ours));
                Assert.False(framework.VerifyData(data, hashName, ours));
            }
        }

        [Fact]
        public void Pkcs1Encryption_RoundTripsAndInteroperatesWithFramework()
        {
            using (var rsa = new Rsa())
            {
                rsa.ImportParameters(framework.ExportParameters(true));
                foreach (int length in new[] { 0, 1, 20, 117 })
                {
                    byte[] plain = Enumerable.Range(1, length).Select(i => (byte)i).ToArray();
                    byte[] cipher = rsa.EncryptPkcs1(plain, false);
                    Assert.Equal(128, cipher.Length);
                    Assert.Equal(plain, rsa.DecryptPkcs1(cipher, false));
                    Assert.Equal(plain, framework.Decrypt(cipher, false));
                    Assert.Equal(plain, rsa.DecryptPkcs1(framework.Encrypt(plain, false), false));
                }
                Assert.Throws<ArgumentException>(() => rsa.EncryptPkcs1(new byte[118], false));
            }
        }

        [Fact]
        public void XmlKeys_FromFrameworkImport_AndFactorsAreChecked()
        {
            using (var rsa = new Rsa())
            using (var copy = new Rsa())
            using (var publicOnly = new Rsa())
            {
                rsa.FromXmlString(framework.ToXmlString(true));
                Assert.True(framework.VerifyData(data, "SHA1", rsa.SignData(data, new SHA1Managed())));
                Assert.True(rsa.HasValidFactors());
                copy.FromXmlString(rsa.ToXmlString(true));
                Assert.Equal(framework.SignData(data, "MD5"), copy.SignData(data, new MD5CryptoServiceProvider()));

                publicOnly.FromXmlString(framework.ToXmlString(false));
                Assert.Equal(1024, publicOnly.KeySize);
                Assert.Equal(framework.ToXmlString(false), publicOnly.ToXmlString(false));
                Assert.True(publicOnly.VerifyData(data, new SHA1Managed(), framework.SignData(data, "SHA1")));
                Assert.Equal(Encoding.UTF8.GetBytes("secret"), framework.Decrypt(publicOnly.EncryptPkcs1(Encoding.UTF8.GetBytes("secret"), false), false));

                RSAParameters wrong = framework.ExportParameters(true);
                wrong.D[wrong.D.Length - 1] ^= 2;
                rsa.ImportParameters(wrong);
                Assert.False(rsa.HasValidFactors());
            }
        }

        [Fact]
        public void GetLicense_RefusesEvenASignedLicenceFile()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, typeof(LicensedPart).Name + ".lic");
            try
            {
                Assert.False(LicenseManager.IsValid(typeof(LicensedPart)));
                File.WriteAllLines(path, new[] { "Task Editor licence text", Convert.ToBase64String(framework.SignData(data, "SHA1")) });
                Assert.False(LicenseManager.IsValid(typeof(LicensedPart)));
                Assert.Null(new LicenseKeyProvider().GetLicense(null, typeof(LicensedPart), null, false));
                Assert.Throws<LicenseException>(() => new LicenseKeyProvider().GetLicense(null, typeof(LicensedPart), null, true));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void LargeNumbers_FollowBigIntegerArithmetic()
        {
            var random = new Random(7);
            for (int i = 0; i < 20; i++)
            {
                byte[] a = Bytes(random, 64), b = Bytes(random, 20 + i), m = Bytes(random, 48);
                object na = New(a), nb = New(b), nm = New(m);
                BigInteger ba = Big(a), bb = Big(b), bm = Big(m);
                Assert.Equal(BigInteger.ModPow(ba, bb, bm), Big(Call(na, "ModPow", nb, nm)));
                Assert.Equal(ba / bb, Big(Call(null, "op_Division", na, nb)));
                Assert.Equal(ba % bb, Big(Call(null, "op_Modulus", na, nb)));
                Assert.Equal(ba / 65521, Big(Call(null, "op_Division", na, 65521)));
                Assert.Equal((uint)(ba % 65521), Call(null, "op_Modulus", na, 65521u));
                Assert.Equal(ba * bb, Big(Call(null, "op_Multiply", na, nb)));
                Assert.Equal(ba + bb, Big(Call(null, "op_Addition", na, nb)));
                Assert.Equal(ba - bb, Big(Call(null, "op_Subtraction", na, nb)));
                Assert.Throws<ArithmeticException>(() => Call(null, "op_Subtraction", nb, na));
                Assert.True((bool)Call(null, "op_LessThan", nb, na));
                Assert.True((bool)Call(null, "op_GreaterThanOrEqual", na, New(a)));
                if (BigInteger.GreatestCommonDivisor(bb, bm).IsOne)
                {
                    Assert.Equal(BigInteger.One, bb * Big(Call(nb, "ModInverse", nm)) % bm);
                }
                else
                {
                    Assert.Throws<ArithmeticException>(() => Call(nb, "ModInverse", nm));
                }
            }
            Assert.Equal(new BigInteger(4), Big(Call(New(new byte[] { 3 }), "ModInverse", New(new byte[] { 11 }))));
            Assert.Throws<ArithmeticException>(() => Call(New(new byte[] { 6 }), "ModInverse", New(new byte[] { 9 })));
            Assert.Equal(BigInteger.Zero, Big(Call(null, "op_Subtraction", New(new byte[] { 5 }), New(new byte[] { 0, 5 }))));
            Assert.Empty((byte[])Call(New(new byte[] { 0, 0 }), "GetBytes"));
        }

        private static byte[] Bytes(Random random, int length)
        {
            var bytes = new byte[length];
            random.NextBytes(bytes);
            bytes[0] |= 0x80;
            return bytes;
        }

        private static object New(byte[] bigEndian)
        {
            return Activator.CreateInstance(number, new object[] { bigEndian });
        }

        private static BigInteger Big(object value)
        {
            byte[] bigEndian = value as byte[] ?? (byte[])Call(value, "GetBytes");
            return new BigInteger(bigEndian.Reverse().Concat(new byte[] { 0 }).ToArray());
        }

        private static object Call(object target, string name, params object[] args)
        {
            try
            {
                return number.GetMethod(name, args.Select(a => a.GetType()).ToArray()).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }
    }
}
