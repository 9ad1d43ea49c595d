using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Automation.Common;

namespace App.Licensing
{
    /// <summary>
    /// Licence provider of the editor: a licence is a file "&lt;type name&gt;.lic" beside the program whose first
    /// line is the licence text and whose second line is the Base64 RSA SHA-1 signature of that text, made with
    /// the product's key.
    /// </summary>
    internal partial class LicenseKeyProvider
    {
        /// <summary>
        /// The product's public key. It does not ship with this build, so this placeholder holds none and no
        /// licence file can verify against it.
        /// </summary>
        private const string ProductPublicKey = "<RSAKeyValue><Modulus></Modulus><Exponent></Exponent></RSAKeyValue>";

        /// <summary>Hash named in a PKCS#1 signature; the MD values are the digest byte of their OID.</summary>
        internal enum HashKind
        {
            None = 0,
            Md2 = 2,
            Md4 = 4,
            Md5 = 5,
            Sha1
        }

        /// <summary>Sign of a number, and the result of comparing two numbers.</summary>
        private enum NumberInitMode
        {
            Zero,
            Positive,
            Negative
        }

        /// <summary>
        /// Returns the licence of the type when its licence file holds a signature the product's key verifies;
        /// otherwise null, or a LicenseException when exceptions are allowed.
        /// </summary>
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, type.Name + ".lic");
            string key = File.Exists(path) ? ReadVerifiedKey(path) : null;
            if (key != null)
            {
                return new ProductLicense(key);
            }
            if (allowExceptions)
            {
                throw new LicenseException(type, instance, "No valid licence for " + type.Name + ".");
            }
            return null;
        }

        /// <summary>The licence text of the file when its signature verifies, else null.</summary>
        private static string ReadVerifiedKey(string path)
        {
            try
            {
                string[] lines = File.ReadAllLines(path);
                if (lines.Length < 2)
                {
                    return null;
                }
                using (var rsa = new PaddedRsaAlgorithm())
                using (var sha1 = new SHA1Managed())
                {
                    rsa.FromXmlString(ProductPublicKey);
                    byte[] signature = Convert.FromBase64String(lines[1].Trim());
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(lines[0]), sha1, signature) ? lines[0] : null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(Log.Modules.Editor, Log.LogTypes.Error, "Unable to verify the licence file", path, ex);
                return null;
            }
        }

        /// <summary>A verified licence; its key is the licence text.</summary>
        private sealed class ProductLicense : License
        {
            private readonly string licenseKey;

            public ProductLicense(string licenseKey)
            {
                this.licenseKey = licenseKey;
            }

            public override string LicenseKey
            {
                get { return licenseKey; }
            }

            public override void Dispose()
            {
            }
        }

        /// <summary>RSA with PKCS#1 v1.5 padding for encryption and for MD5 / SHA-1 signatures.</summary>
        internal partial class PaddedRsaAlgorithm
        {
            private static readonly string[] xmlNames = { "Modulus", "Exponent", "P", "Q", "DP", "DQ", "InverseQ", "D" };
            private static readonly byte[] md5DigestInfoPrefix;
            private static readonly byte[] sha1DigestInfoPrefix;
            private LargeNumber eaeatO6h9;
            private LargeNumber publicExponent;
            private LargeNumber primeP;
            private LargeNumber primeQ;
            private LargeNumber exponentP;
            private LargeNumber exponentQ;
            private LargeNumber coefficient;
            private LargeNumber privateExponent;

            /// <summary>Length of the modulus in bytes (0 when there is no key).</summary>
            private int keySizeBytes
            {
                get { return Object.ReferenceEquals(this.eaeatO6h9, null) ? 0 : this.eaeatO6h9.GetBytes().Length; }
            }

            /// <summary>Reads the key from the RSAKeyValue text (Modulus, Exponent, and P .. D when present).</summary>
            public override void FromXmlString(string xmlString)
            {
                var values = new LargeNumber[xmlNames.Length];
                using (var reader = XmlReader.Create(new StringReader(xmlString)))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType != XmlNodeType.Element)
                        {
                            continue;
                        }
                        for (int i = 0; i < xmlNames.Length; i++)
                        {
                            if (this.ReadBase64Number(reader, reader.LocalName, xmlNames[i], ref values[i]))
                            {
                                break;
                            }
                        }
                    }
                }
                this.eaeatO6h9 = values[0];
                this.publicExponent = values[1];
                this.primeP = values[2];
                this.primeQ = values[3];
                this.exponentP = values[4];
                this.exponentQ = values[5];
                this.coefficient = values[6];
                this.privateExponent = values[7];
            }

            /// <summary>Writes the key as RSAKeyValue text, with the private parts when asked.</summary>
            public override string ToXmlString(bool includePrivateParameters)
            {
                var values = new[] { this.eaeatO6h9, this.publicExponent, this.primeP, this.primeQ, this.exponentP,
                    this.exponentQ, this.coefficient, this.privateExponent };
                var text = new StringBuilder("<RSAKeyValue>");
                for (int i = 0; i < (includePrivateParameters ? values.Length : 2); i++)
                {
                    text.AppendFormat("<{0}>{1}</{0}>", xmlNames[i], this.ToBase64Text(values[i]));
                }
                return text.Append("</RSAKeyValue>").ToString();
            }
        }
    }
}
