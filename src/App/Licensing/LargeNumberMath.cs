using System;
using System.Numerics;

namespace App.Licensing
{
    internal partial class LicenseKeyProvider
    {
        private partial class LargeNumber
        {
            /// <summary>The arithmetic behind LargeNumber's operators.</summary>
            private static class LargeNumberMath
            {
                /// <summary>The sum of the two numbers.</summary>
                public static LargeNumber AddSameSign(LargeNumber e, LargeNumber m)
                {
                    return FromBigInteger(e.ToBigInteger() + m.ToBigInteger());
                }

                /// <summary>The larger number minus the smaller one; ArithmeticException when it would be negative.</summary>
                public static LargeNumber SubtractSameSign(LargeNumber big, LargeNumber small)
                {
                    return FromBigInteger(big.ToBigInteger() - small.ToBigInteger());
                }

                /// <summary>Zero when the numbers are equal, Positive when the first is larger, else Negative.</summary>
                public static NumberInitMode Compare(LargeNumber e, LargeNumber m)
                {
                    int result = e.ToBigInteger().CompareTo(m.ToBigInteger());
                    return result == 0 ? NumberInitMode.Zero : result > 0 ? NumberInitMode.Positive : NumberInitMode.Negative;
                }

                public static uint ModuloWord(LargeNumber e, uint m)
                {
                    return (uint)(e.ToBigInteger() % m);
                }

                public static LargeNumber DivideByWord(LargeNumber e, uint m)
                {
                    return FromBigInteger(e.ToBigInteger() / m);
                }

                /// <summary>The quotient and the remainder, in that order.</summary>
                public static LargeNumber[] DivideWithRemainder(LargeNumber e, LargeNumber m)
                {
                    BigInteger quotient = BigInteger.DivRem(e.ToBigInteger(), m.ToBigInteger(), out BigInteger remainder);
                    return new[] { FromBigInteger(quotient), FromBigInteger(remainder) };
                }

                /// <summary>Writes the aLen + bLen words of the product of the two word runs into r at rOff.</summary>
                public static void Multiply(uint[] a, uint aOff, uint aLen, uint[] b, uint bOff, uint bLen, uint[] r, uint rOff)
                {
                    BigInteger product = ToBigInteger(a, aOff, aLen) * ToBigInteger(b, bOff, bLen);
                    for (uint i = 0; i < aLen + bLen; i++)
                    {
                        r[rOff + i] = (uint)(product & uint.MaxValue);
                        product >>= 32;
                    }
                }

                /// <summary>The number held in the words (lowest first) from the offset on.</summary>
                public static BigInteger ToBigInteger(uint[] words, uint offset, uint length)
                {
                    BigInteger value = BigInteger.Zero;
                    for (uint i = length; i > 0; i--)
                    {
                        value = (value << 32) | words[offset + i - 1];
                    }
                    return value;
                }
            }
        }
    }
}
