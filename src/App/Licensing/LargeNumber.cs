using System;
using System.Numerics;

namespace App.Licensing
{
    internal partial class LicenseKeyProvider
    {
        /// <summary>
        /// A non-negative integer of any size, held as 32-bit words, lowest first; the arithmetic is done by
        /// System.Numerics.BigInteger.
        /// </summary>
        private partial class LargeNumber
        {
            /// <summary>Drops leading zero words, keeping at least one word.</summary>
            public void Normalize()
            {
                if (this.words.Length == 0)
                {
                    this.words = new uint[1];
                }
                while (this.wordCount > 1 && this.words[this.wordCount - 1] == 0)
                {
                    this.wordCount--;
                }
                if (this.wordCount == 0)
                {
                    this.wordCount = 1;
                }
            }

            /// <summary>The number big-endian, without leading zero bytes (empty for zero).</summary>
            public byte[] GetBytes()
            {
                byte[] bytes = this.ToBigInteger().ToByteArray();
                int length = bytes.Length;
                while (length > 0 && bytes[length - 1] == 0)
                {
                    length--;
                }
                var result = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    result[i] = bytes[length - 1 - i];
                }
                return result;
            }

            /// <summary>This number to the power of the exponent, modulo the modulus.</summary>
            public LargeNumber ModPow(LargeNumber exponent, LargeNumber modulus)
            {
                return FromBigInteger(BigInteger.ModPow(this.ToBigInteger(), exponent.ToBigInteger(), modulus.ToBigInteger()));
            }

            /// <summary>The inverse of this number modulo the modulus; ArithmeticException when there is none.</summary>
            public LargeNumber ModInverse(LargeNumber modulus)
            {
                BigInteger m = modulus.ToBigInteger();
                BigInteger a = this.ToBigInteger() % m;
                BigInteger b = m;
                BigInteger x = BigInteger.One;
                BigInteger y = BigInteger.Zero;
                while (!b.IsZero)
                {
                    BigInteger q = BigInteger.DivRem(a, b, out BigInteger r);
                    a = b;
                    b = r;
                    BigInteger t = x - q * y;
                    x = y;
                    y = t;
                }
                if (!a.IsOne)
                {
                    throw new ArithmeticException("The number has no inverse modulo the modulus.");
                }
                return FromBigInteger(x.Sign < 0 ? x + m : x);
            }

            public static bool operator ==(LargeNumber e, LargeNumber m)
            {
                if (Object.ReferenceEquals(e, m))
                {
                    return true;
                }
                if (Object.ReferenceEquals(e, null) || Object.ReferenceEquals(m, null))
                {
                    return false;
                }
                return LargeNumberMath.Compare(e, m) == NumberInitMode.Zero;
            }

            public static bool operator !=(LargeNumber e, LargeNumber m)
            {
                return !(e == m);
            }

            public static bool operator <(LargeNumber e, LargeNumber m)
            {
                return LargeNumberMath.Compare(e, m) == NumberInitMode.Negative;
            }

            public static bool operator >(LargeNumber e, LargeNumber m)
            {
                return LargeNumberMath.Compare(e, m) == NumberInitMode.Positive;
            }

            public static bool operator <=(LargeNumber e, LargeNumber m)
            {
                return LargeNumberMath.Compare(e, m) != NumberInitMode.Positive;
            }

            public static bool operator >=(LargeNumber e, LargeNumber m)
            {
                return LargeNumberMath.Compare(e, m) != NumberInitMode.Negative;
            }

            public override bool Equals(object obj)
            {
                return this == obj as LargeNumber;
            }

            public override int GetHashCode()
            {
                return this.ToBigInteger().GetHashCode();
            }

            private BigInteger ToBigInteger()
            {
                return LargeNumberMath.ToBigInteger(this.words, 0, this.wordCount);
            }

            private static LargeNumber FromBigInteger(BigInteger value)
            {
                if (value.Sign < 0)
                {
                    throw new ArithmeticException("A large number can't be negative.");
                }
                byte[] bytes = value.ToByteArray();
                Array.Reverse(bytes);
                return new LargeNumber(bytes);
            }
        }
    }
}
