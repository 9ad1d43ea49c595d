/*
 * Implements RSA with PKCS#1 v1.5 block padding on top of a custom unsigned big-integer type,
 * LargeNumber. ImportParameters loads key material as LargeNumber values. EncryptBlock and
 * DecryptBlock do raw modular exponentiation on fixed-width big-endian blocks, and the padding
 * methods build or parse those blocks around them. Signing pads a digest, adding a prefix table
 * for MD5 or SHA-1, and applies the private exponent through DecryptBlock. Verification applies
 * the public exponent through EncryptBlock and then checks the padding. LargeNumber keeps its
 * magnitude as little-endian 32-bit words plus a used-word count, and its operators hand most
 * arithmetic to LargeNumberMath.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Xml;

namespace App.Licensing {
    internal partial class LicenseKeyProvider : LicenseProvider {
        internal partial class PaddedRsaAlgorithm : RSA {
            /// <summary>
            /// Modulus and Exponent are always converted, while each private component becomes null
            /// when absent, so a public-only key leaves privateExponent null and DecryptBlock
            /// refuses to run.
            /// </summary>
            public override void ImportParameters(RSAParameters e) {
                this.eaeatO6h9 = new LargeNumber(e.Modulus);
                this.publicExponent = new LargeNumber(e.Exponent);
                // Object.ReferenceEquals is used for the null tests so that no equality operator
                // overload is involved.
                this.primeP = (!Object.ReferenceEquals(e.P, null) ? new LargeNumber(e.P) : null);
                this.primeQ = (!Object.ReferenceEquals(e.Q, null) ? new LargeNumber(e.Q) : null);
                this.exponentP = (!Object.ReferenceEquals(e.DP, null) ? new LargeNumber(e.DP) : null);
                this.exponentQ = (!Object.ReferenceEquals(e.DQ, null) ? new LargeNumber(e.DQ) : null);
                this.coefficient = (!Object.ReferenceEquals(e.InverseQ, null) ? new LargeNumber(e.InverseQ) : null);
                this.privateExponent = (!Object.ReferenceEquals(e.D, null) ? new LargeNumber(e.D) : null);
            }
            /// <summary>
            /// Passing true requires a key imported with every private component, because each
            /// private field is dereferenced without a null check.
            /// </summary>
            public override RSAParameters ExportParameters(bool e) {
                var m = default(RSAParameters);
                m.Modulus = this.eaeatO6h9.GetBytes();
                m.Exponent = this.publicExponent.GetBytes();
                if (e) {
                    m.P = this.primeP.GetBytes();
                    m.Q = this.primeQ.GetBytes();
                    m.DP = this.exponentP.GetBytes();
                    m.DQ = this.exponentQ.GetBytes();
                    m.InverseQ = this.coefficient.GetBytes();
                    m.D = this.privateExponent.GetBytes();
                }
                return m;
            }
            /// <summary>
            /// Applies the public exponent. The input must be exactly keySizeBytes long and, read
            /// as a big-endian number, smaller than the modulus eaeatO6h9.
            /// </summary>
            public byte[] EncryptBlock(byte[] e) {
                if (e.Length != this.keySizeBytes) { throw new ArgumentException(); }
                if (Object.ReferenceEquals(this.eaeatO6h9, null)) { throw new ArgumentException(); }
                var m = new LargeNumber(e);
                // A block value at or above the modulus would be reduced by ModPow and could not
                // be recovered, so it is rejected.
                if (m >= this.eaeatO6h9) { throw new ArgumentException(); }
                m = m.ModPow(this.publicExponent, this.eaeatO6h9);
                var x = m.GetBytes();
                // The exponentiation result can be shorter than the key, so it is zero-filled on
                // the left back to keySizeBytes; VerifyPadded relies on byte 0 and byte 1 being at
                // fixed positions.
                return this.LeftPadTo(x, this.keySizeBytes);
            }
            /// <summary>
            /// Mirror of EncryptBlock using the private exponent; SignPadded uses it to produce
            /// signatures.
            /// </summary>
            public byte[] DecryptBlock(byte[] e) {
                if (e.Length != this.keySizeBytes) { throw new ArgumentException(); }
                if (Object.ReferenceEquals(this.privateExponent, null)) { throw new ArgumentException(); }
                var m = new LargeNumber(e);
                if (m >= this.eaeatO6h9) { throw new ArgumentException(); }
                // Only privateExponent is used here, so the P, Q, DP, DQ and InverseQ values are
                // not needed for this operation.
                m = m.ModPow(this.privateExponent, this.eaeatO6h9);
                var x = m.GetBytes();
                return this.LeftPadTo(x, this.keySizeBytes);
            }
            /// <summary>
            /// Checks that P times Q equals the modulus and that e times d is 1 modulo (P-1)(Q-1).
            /// For example, P=61 and Q=53 give 3233 and 3120, and e=17 with d=2753 gives 46801,
            /// which is 1 mod 3120.
            /// </summary>
            public bool HasValidFactors() {
                var e = this.primeP * this.primeQ;
                if (e != this.eaeatO6h9) { return false; }
                var m = this.primeP - 1;
                var x = this.primeQ - 1;
                var y = m * x;
                var z = (this.publicExponent * this.privateExponent) % y;
                if (z != 1u) { return false; }
                return true;
            }
            /// <summary>
            /// Builds the type-2 block 00 02, then nonzero random padding, then 00, then the data,
            /// and encrypts it with the public exponent. The second argument must be false.
            /// </summary>
            public byte[] EncryptPkcs1(byte[] e, bool m) {
                if (m) { throw new ArgumentException(); }
                var x = e.Length;
                // With keySizeBytes 128 and 20 bytes of data there are 128-3-20=105 padding bytes,
                // the separator goes at index 107, and the data fills 108 to 127. At most
                // keySizeBytes-11 data bytes fit.
                var y = this.keySizeBytes - 3 - x;
                if (y < 8) { throw new ArgumentException(); }
                var z = new byte[this.keySizeBytes];
                z[0] = 0;
                z[1] = 2;
                var aa = new byte[y];
                var ab = new RNGCryptoServiceProvider();
                ab.GetBytes(aa);
                // Padding must contain no zero, because DecryptPkcs1 treats the first zero as the
                // separator. Zero random bytes are replaced by their index, and indexes whose low
                // byte is zero are forced to 1.
                for (int ac = 0; ac < y; ac++) {
                    if (aa[ac] == 0) { aa[ac] = (byte)ac; }
                    if ((Byte)ac == 0) { aa[ac] = 1; }
                }
                Array.Copy(aa, 0, z, 2, y);
                z[y + 2] = 0;
                Array.Copy(e, 0, z, y + 3, x);
                return this.EncryptBlock(z);
            }
            /// <summary>
            /// Decrypts, requires the 00 02 header, and returns everything after the first zero
            /// byte found from index 2 onward. A zero in the last position yields an empty array,
            /// and no zero at all throws.
            /// </summary>
            public byte[] DecryptPkcs1(byte[] e, bool m) {
                if (m) { throw new ArgumentException(); }
                var x = this.DecryptBlock(e);
                if (x[0] != 0 || x[1] != 2) { throw new ArgumentException(); }
                for (int y = x.Length, z = 2; (z < y); z++) {
                    if ((x[z] == 0)) {
                        z++;
                        int aa = (y - z);
                        byte[] ab = new byte[aa];
                        Array.Copy(x, z, ab, 0, aa);
                        return ab;
                    }
                }
                throw new ArgumentException();
            }
            /// <summary>
            /// Accepts an OID string and matches it case-insensitively against the OIDs
            /// CryptoConfig gives for SHA1 and MD5; a plain name such as "SHA1" does not match and
            /// throws.
            /// </summary>
            public HashKind ResolveHashKindByName(string e) {
                if (String.Compare(e, CryptoConfig.MapNameToOID("SHA1"), true) == 0) {
                    return HashKind.Sha1;
                }
                else if (String.Compare(e, CryptoConfig.MapNameToOID("MD5"), true) == 0) {
                    return HashKind.Md5;
                }
                else {
                    throw new ArgumentException();
                }
            }
            public byte[] SignWithHashName(byte[] e, string m) {
                var x = this.ResolveHashKindByName(m);
                return this.SignPadded(e, x);
            }
            /// <summary>
            /// Builds a type-1 block 00 01, FF bytes, 00, then the payload, and applies the private
            /// exponent. The payload is the raw data for None, or a prefix table followed by the
            /// digest.
            /// </summary>
            public byte[] SignPadded(byte[] e, HashKind m) {
                int x = e.Length;
                int y = 0;
                // The padding length y leaves room for the payload. With keySizeBytes 128, SHA-1
                // gives 128-3-35=90 and MD5 gives 128-3-34=91. For Md2, Md4 and Md5 the 34 covers
                // 18 prefix bytes and 16 digest bytes.
                switch (m) {
                    case HashKind.None:
                        y = this.keySizeBytes - 3 - x;
                        break;
                    case HashKind.Md2:
                    case HashKind.Md4:
                    case HashKind.Md5:
                        if (x != 16) { throw new ArgumentException(); }
                        y = this.keySizeBytes - 3 - 34;
                        break;
                    case HashKind.Sha1:
                        if (x != 20) { throw new ArgumentException(); }
                        y = this.keySizeBytes - 3 - 35;
                        break;
                }
                // At least eight FF bytes are required, so short keys or long raw data throw here.
                if (y < 8) { throw new ArgumentException(); }
                var z = new byte[this.keySizeBytes];
                z[0] = 0;
                z[1] = 1;
                int aa;
                for (aa = 0; aa < y; aa++) { z[aa + 2] = 0xFF; }
                z[y + 2] = 0;
                switch (m) {
                    case HashKind.None:
                        Array.Copy(e, 0, z, y + 3, x);
                        break;
                    case HashKind.Md2:
                    case HashKind.Md4:
                    case HashKind.Md5:
                        Array.Copy(md5DigestInfoPrefix, 0, z, y + 3, 18);
                        // Prefix byte 13 is overwritten with the numeric HashKind value, so one
                        // 18-byte table serves Md2, Md4 and Md5. VerifyPadded checks this slot
                        // against the expected kind.
                        z[y + 3 + 13] = (byte)m;
                        Array.Copy(e, 0, z, y + 3 + 18, x);
                        break;
                    case HashKind.Sha1:
                        Array.Copy(sha1DigestInfoPrefix, 0, z, y + 3, 15);
                        Array.Copy(e, 0, z, y + 3 + 15, x);
                        break;
                }
                // A private-key exponentiation of the padded block is the signature.
                return this.DecryptBlock(z);
            }
            public bool VerifySignatureByName(byte[] e, string m, byte[] x) {
                var y = this.ResolveHashKindByName(m);
                return this.VerifyPadded(e, x, y);
            }
            /// <summary>
            /// Recovers the padded block with the public exponent and accepts it only if the header
            /// is 00 01, the padding is FF bytes up to the first zero, and the payload after that
            /// zero matches the expected layout and digest.
            /// </summary>
            public bool VerifyPadded(byte[] e, byte[] m, HashKind x) {
                int y = m.Length;
                if (y != this.keySizeBytes) { return false; }
                var z = this.EncryptBlock(m);
                if (z[0] != 0 || z[1] != 1) { return false; }
                // The scan stops at the first zero, which decides the result on its own, or at the
                // first byte that is neither 0 nor FF, which causes a false result.
                for (int aa = z.Length, ab = 2; ab < (aa - 1); ab++) {
                    byte ac = z[ab];
                    if (ac == 0) {
                        ab++;
                        var ad = aa - ab;
                        // A 34-byte payload is handled as the MD5-family layout. The kind slot
                        // must equal x, and it is zeroed in this local copy before the comparison
                        // with the prefix table.
                        if (ad == 34) {
                            if (z[ab + 13] != (byte)x) { return false; }
                            z[ab + 13] = 0;
                            if (!this.BytesEqual(z, ab, md5DigestInfoPrefix, 0, 18)) { return false; }
                            return this.BytesEqual(z, ab + 18, e, 0, 16);
                        }
                        else if (ad == 35 && x == HashKind.Sha1) {
                            if (!this.BytesEqual(z, ab, sha1DigestInfoPrefix, 0, 15)) { return false; }
                            return this.BytesEqual(z, ab + 15, e, 0, 20);
                        }
                        else { return ad == e.Length && (int)x == 0 && this.BytesEqual(z, ab, e, 0, ad); }
                    }
                    else if (ac != 0xFF) { break; }
                }
                return false;
            }
            /// <summary>
            /// The hash kind is resolved before hashing, so an unsupported HashAlgorithm type
            /// throws before any work is done.
            /// </summary>
            public byte[] SignData(byte[] e, HashAlgorithm m) {
                var x = this.GetHashKindOf(m);
                byte[] y = m.ComputeHash(e);
                var z = this.SignPadded(y, x);
                return z;
            }
            public bool VerifyData(byte[] e, HashAlgorithm m, byte[] x) {
                var y = this.GetHashKindOf(m);
                var z = m.ComputeHash(e);
                return this.VerifyPadded(z, x, y);
            }
            public override byte[] EncryptValue(byte[] e) {
                return this.EncryptBlock(e);
            }
            public override byte[] DecryptValue(byte[] e) {
                return this.DecryptBlock(e);
            }
            public override string KeyExchangeAlgorithm {
                get { return "RSA-PKCS1-KeyEx"; }
            }
            public override string SignatureAlgorithm {
                get { return "http://www.w3.org/2000/09/xmldsig#rsa-sha1"; }
            }
            /// <summary>
            /// The size is derived from keySizeBytes and cannot be changed through the setter,
            /// which always throws.
            /// </summary>
            public override int KeySize {
                get { return this.keySizeBytes * 8; }
                set { throw new ArgumentException(); }
            }
            /// <summary>
            /// Only the references are dropped; the word arrays inside the LargeNumber objects are
            /// not overwritten.
            /// </summary>
            protected override void Dispose(bool e) {
                this.eaeatO6h9 = this.publicExponent = this.primeP = this.primeQ = this.exponentP = this.exponentQ = this.coefficient = null;
                this.privateExponent = null;
            }
            private bool BytesEqual(byte[] e, int m, byte[] x, int y, int z) {
                for (int aa = 0; aa < z; aa++) {
                    if (e[aa + m] != x[aa + y]) { return false; }
                }
                return true;
            }
            /// <summary>
            /// Returns the input itself, not a copy, when it already has at least m bytes.
            /// </summary>
            private byte[] LeftPadTo(byte[] e, int m) {
                int x = e.Length;
                if (x >= m) { return e; }
                var y = new byte[m];
                int z = m - x;
                for (int aa = 0; aa < z; aa++) { y[aa] = 0; }
                Array.Copy(e, 0, y, z, x);
                return y;
            }
            private string ToBase64Text(LargeNumber e) {
                byte[] m = e.GetBytes();
                return Convert.ToBase64String(m);
            }
            /// <summary>
            /// Acts only when the element name m matches x, ignoring case. It then base64-decodes
            /// the element text into y and returns true; otherwise y is left untouched.
            /// </summary>
            private bool ReadBase64Number(XmlReader e, string m, string x, ref LargeNumber y) {
                if (String.Compare(m, x, true) != 0) { return false; }
                string z = e.ReadString();
                byte[] aa = Convert.FromBase64String(z);
                var ab = new LargeNumber(aa);
                y = ab;
                return true;
            }
            /// <summary>
            /// Matches the exact runtime type, so other SHA1 or MD5 implementations and subclasses
            /// of these two are rejected.
            /// </summary>
            private HashKind GetHashKindOf(HashAlgorithm e) {
                var m = e.GetType();
                if (Object.ReferenceEquals(m, typeof(SHA1Managed))) { return HashKind.Sha1; }
                else if (Object.ReferenceEquals(m, typeof(MD5CryptoServiceProvider))) { return HashKind.Md5; }
                else { throw new ArgumentException(); }
            }
            /// <summary>
            /// The table lengths, 18 and 15 bytes, must match the counts that SignPadded copies and
            /// VerifyPadded compares.
            /// </summary>
            static PaddedRsaAlgorithm() {
                md5DigestInfoPrefix = new byte[] { 48, 32, 48, 12, 6, 8, 42,
134, 72, 134, 247, 13, 2, 0, 5, 0, 4, 16
};
                sha1DigestInfoPrefix = new byte[] { 48, 33, 48, 9, 6, 5, 43,
14, 3, 2, 26, 5, 0, 4, 20
};
            }
        }
        private partial class LargeNumber {
            private uint wordCount;
            /// <summary>
            /// Word 0 is the least significant. Only the first wordCount entries are meaningful,
            /// and the array may be longer.
            /// </summary>
            private uint[] words;
            /// <summary>
            /// Allocates m zeroed words and marks all of them as used; the multiplication operator
            /// fills such a buffer.
            /// </summary>
            public LargeNumber(NumberInitMode e, uint m) {
                this.wordCount = (uint)1;
                this.words = new uint[m];
                this.wordCount = m;
            }
            public LargeNumber(LargeNumber e) {
                this.wordCount = (uint)1;
                this.words = (uint[])e.words.Clone();
                this.wordCount = e.wordCount;
            }
            /// <summary>
            /// Copies into a buffer of m words, so m must be at least e.wordCount or the copy loop
            /// goes out of range.
            /// </summary>
            public LargeNumber(LargeNumber e, uint m) {
                this.wordCount = (uint)1;
                this.words = new uint[m];
                for (uint x = 0; x < e.wordCount; x++) { this.words[x] = e.words[x]; }
                this.wordCount = e.wordCount;
            }
            /// <summary>
            /// Reads big-endian bytes four at a time from the end. For bytes 01 02 03 04 05,
            /// words[0] becomes 0x02030405, and the leftover single byte makes words[1] 0x01.
            /// </summary>
            public LargeNumber(byte[] e) {
                this.wordCount = (uint)1;
                this.wordCount = (uint)(e.Length >> 2);
                int m = e.Length & 3;
                if (m != 0) { this.wordCount++; }
                this.words = new uint[this.wordCount];
                int x = e.Length - 1;
                int y = 0;
                while (x >= 3) {
                    this.words[y] = ((uint)e[x - 3] << 24) | (uint)e[x - 2] << 16 | (uint)e[x - 1] << 8 | (uint)e[x];
                    x -= 4;
                    y++;
                }
                // The one to three leading bytes that do not fill a whole word are placed in the
                // top word.
                int z = m;
                switch (z) {
                    case 1:
                        this.words[this.wordCount - 1] = (uint)e[0];
                        break;
                    case 2:
                        this.words[this.wordCount - 1] = (((uint)e[0]) << 8 | (uint)e[1]);
                        break;
                    case 3:
                        this.words[this.wordCount - 1] = (((uint)e[0]) << 16 | ((uint)e[1] << 8) | (uint)e[2]);
                        break;
                }
                this.Normalize();
            }
            /// <summary>
            /// A single word with wordCount 1, so zero is represented with one word rather than
            /// none.
            /// </summary>
            public LargeNumber(uint e) {
                this.wordCount = (uint)1;
                this.words = new uint[] { e };
            }
            /// <summary>
            /// Splits the value into low and high words and then calls Normalize, unlike the uint
            /// constructor.
            /// </summary>
            public LargeNumber(ulong e) {
                this.wordCount = (uint)1;
                this.words = new uint[] { (uint)e, (uint)(e >> 32) };
                this.wordCount = 2;
                this.Normalize();
            }
            public static implicit operator LargeNumber(uint e) {
                return new LargeNumber(e);
            }
            public static implicit operator LargeNumber(int e) {
                if (e < 0) { throw new ArgumentOutOfRangeException(); }
                return new LargeNumber((uint)e);
            }
            public static implicit operator LargeNumber(ulong e) {
                return new LargeNumber(e);
            }
            /// <summary>
            /// When either operand equals zero, the result is a copy of the other operand, made
            /// with the cloning constructor, so the result never shares a word array with an input.
            /// </summary>
            public static LargeNumber operator +(LargeNumber e, LargeNumber m) {
                if (e == 0) { return new LargeNumber(m); }
                if (m == 0) { return new LargeNumber(e); }
                return LargeNumberMath.AddSameSign(e, m);
            }
            /// <summary>
            /// The type is unsigned, so any subtraction that would go below zero throws
            /// ArithmeticException instead of producing a negative result.
            /// </summary>
            public static LargeNumber operator -(LargeNumber e, LargeNumber m) {
                if (m == 0) { return new LargeNumber(e); }
                if (e == 0) { throw new ArithmeticException(); }
                switch (LargeNumberMath.Compare(e, m)) {
                    case NumberInitMode.Zero:
                        return (LargeNumber)0;
                    case NumberInitMode.Positive:
                        return LargeNumberMath.SubtractSameSign(e, m);
                    case NumberInitMode.Negative:
                        throw new ArithmeticException();
                    default:
                        throw new Exception();
                }
            }
            /// <summary>
            /// A negative divisor gives the negated remainder for its absolute value; for example,
            /// a value whose remainder modulo 7 is 3 yields -3 for % -7.
            /// </summary>
            public static int operator %(LargeNumber e, int m) {
                if (m > 0) { return (int)LargeNumberMath.ModuloWord(e, (uint)m); }
                else { return -(int)LargeNumberMath.ModuloWord(e, (uint)-m); }
            }
            public static uint operator %(LargeNumber e, uint m) {
                return LargeNumberMath.ModuloWord(e, m);
            }
            public static LargeNumber operator %(LargeNumber e, LargeNumber m) {
                return LargeNumberMath.DivideWithRemainder(e, m)[1];
            }
            /// <summary>
            /// Only positive int divisors are allowed; zero and negative divisors throw.
            /// </summary>
            public static LargeNumber operator /(LargeNumber e, int m) {
                if (m > 0) { return LargeNumberMath.DivideByWord(e, (uint)m); }
                else { throw new ArithmeticException(); }
            }
            public static LargeNumber operator /(LargeNumber e, LargeNumber m) {
                return LargeNumberMath.DivideWithRemainder(e, m)[0];
            }
            public static LargeNumber operator *(LargeNumber e, LargeNumber m) {
                if (e == 0 || m == 0) { return (LargeNumber)0; }
                if (e.words.Length < e.wordCount) { throw new IndexOutOfRangeException(); }
                if (m.words.Length < m.wordCount) { throw new IndexOutOfRangeException(); }
                // The product of numbers with a and b words fits in a+b words, so a 2-word by
                // 3-word multiply gets a 5-word buffer.
                var x = new LargeNumber(NumberInitMode.Positive, e.wordCount + m.wordCount);
                LargeNumberMath.Multiply(e.words, 0, e.wordCount, m.words, 0, m.wordCount, x.words, 0);
                x.Normalize();
                return x;
            }
        }
    }
}
