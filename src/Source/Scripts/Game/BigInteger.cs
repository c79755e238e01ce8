/*
 * Wraps System.Numerics.BigInteger in a reference type that has implicit int and long conversions,
 * arithmetic and comparison operators, and formatted text output. Serialization goes through
 * ISerializable: GetObjectData writes the decimal digits under "digits", and the private
 * constructor parses them back, reading a missing or empty string as zero. Coin strings divide by
 * the static coinBaseValue before formatting, and Pretty is the shared formatter for both the
 * short and the long names.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using UnityEngine;

// The game's own big number (coins, science, costs). Immutable: every operator returns a new instance.
// Saved as plain digits so the BinaryFormatter caches stay readable.
[Serializable]
public class BigInteger : ISerializable
{
    // Display unit for coins: set from the current coin rank (1, 1 000 000, ...)
    public static BigInteger coinBaseValue = new BigInteger(1);

    /// <summary>
    /// Indexed by the power of 1000, so index 2 is million; Pretty only reaches index 2 and up,
    /// because smaller values print in full.
    /// </summary>
    static readonly string[] NAMES = {
        "", "thousand", "million", "billion", "trillion", "quadrillion", "quintillion", "sextillion",
        "septillion", "octillion", "nonillion", "decillion", "undecillion", "duodecillion", "tredecillion",
        "quattuordecillion", "quindecillion", "sexdecillion", "septendecillion", "octodecillion",
        "novemdecillion", "vigintillion"
    };
    /// <summary>
    /// Same 22-entry indexing as NAMES, so the last named power is 1000^21; numbers longer than 66
    /// digits go to the e-notation branch.
    /// </summary>
    static readonly string[] SHORT_NAMES = {
        "", "K", "M", "B", "T", "Qa", "Qi", "Sx", "Sp", "Oc", "No", "Dc", "Ud", "Dd", "Td",
        "Qad", "Qid", "Sxd", "Spd", "Ocd", "Nod", "Vg"
    };

    /// <summary>
    /// NonSerialized because the value travels as the "digits" string written by GetObjectData.
    /// </summary>
    [NonSerialized] private System.Numerics.BigInteger value;

    public BigInteger(int value)
    {
        this.value = value;
    }

    public BigInteger(long value)
    {
        this.value = value;
    }

    public BigInteger(string digits)
    {
        // Parsed with the invariant culture; text that is not an integer throws.
        this.value = System.Numerics.BigInteger.Parse(digits, CultureInfo.InvariantCulture);
    }

    BigInteger(System.Numerics.BigInteger value)
    {
        this.value = value;
    }

    BigInteger(SerializationInfo info, StreamingContext context)
    {
        string digits = info.GetString("digits");
        value = string.IsNullOrEmpty(digits) ? System.Numerics.BigInteger.Zero : System.Numerics.BigInteger.Parse(digits, CultureInfo.InvariantCulture);
    }

    // each instance writes its own digits (an [OnSerializing] callback would run once for all equal instances)
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // ToNumberString uses the invariant culture, so the saved digits parse back the same in
        // any locale.
        info.AddValue("digits", ToNumberString());
    }

    public bool IsZero { get { return value.IsZero; } }
    public bool IsNegative { get { return value.Sign < 0; } }

    public static void UpdateBaseValue(BigInteger baseValue)
    {
        // Replaces the one static unit that every coin string reads, so the change applies to all
        // instances at once.
        coinBaseValue = baseValue;
    }

    public static long ToInt64(BigInteger b)
    {
        // Explicit conversion, which throws OverflowException when the value lies outside long's
        // range rather than wrapping; the same holds for int below.
        return (long)b.value;
    }

    public static int ToInt32(BigInteger b)
    {
        return (int)b.value;
    }

    public static implicit operator BigInteger(int v) { return new BigInteger(v); }
    public static implicit operator BigInteger(long v) { return new BigInteger(v); }

    public static BigInteger operator +(BigInteger a, BigInteger b) { return new BigInteger(a.value + b.value); }
    public static BigInteger operator -(BigInteger a, BigInteger b) { return new BigInteger(a.value - b.value); }
    public static BigInteger operator -(BigInteger a) { return new BigInteger(-a.value); }
    public static BigInteger operator *(BigInteger a, BigInteger b) { return new BigInteger(a.value * b.value); }
    /// <summary>
    /// Integer division truncates toward zero (7 / 2 is 3, -7 / 2 is -3), and a zero divisor throws
    /// DivideByZeroException.
    /// </summary>
    public static BigInteger operator /(BigInteger a, BigInteger b) { return new BigInteger(a.value / b.value); }
    /// <summary>
    /// The remainder takes the dividend's sign: -7 % 2 is -1.
    /// </summary>
    public static BigInteger operator %(BigInteger a, BigInteger b) { return new BigInteger(a.value % b.value); }

    /// <summary>
    /// Compares values, not references; two nulls are equal, and null never equals a number.
    /// </summary>
    public static bool operator ==(BigInteger a, BigInteger b)
    {
        if (ReferenceEquals(a, b)) return true;
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
        return a.value == b.value;
    }

    public static bool operator !=(BigInteger a, BigInteger b) { return !(a == b); }
    /// <summary>
    /// Unlike ==, these read .value directly, so both operands must be non-null.
    /// </summary>
    public static bool operator <(BigInteger a, BigInteger b) { return a.value < b.value; }
    public static bool operator >(BigInteger a, BigInteger b) { return a.value > b.value; }
    public static bool operator <=(BigInteger a, BigInteger b) { return a.value <= b.value; }
    public static bool operator >=(BigInteger a, BigInteger b) { return a.value >= b.value; }

    public override bool Equals(object obj)
    {
        BigInteger other = obj as BigInteger;
        return !ReferenceEquals(other, null) && value == other.value;
    }

    /// <summary>
    /// The hash comes from the wrapped value, so equal numbers hash alike, as Equals requires for
    /// dictionary keys.
    /// </summary>
    public override int GetHashCode()
    {
        return value.GetHashCode();
    }

    // plain digits, e.g. for double.Parse
    public string ToNumberString()
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }

    // in the current coin unit (see UpdateBaseValue)
    public string ToPrettyCoinString()
    {
        // Integer division by the unit drops the remainder: with coinBaseValue 1 000 000, a value
        // of 2 500 000 becomes 2 and prints "2".
        return (this / coinBaseValue).ToPrettyString();
    }

    public string ToLongPrettyCoinString()
    {
        // Example with unit 1: 1 234 567 890 has 10 digits, so group is 3 and intLength is 1,
        // giving "1.234 billion".
        return (this / coinBaseValue).Pretty(NAMES, " ");
    }

    // "999,999", "1.2M", "4.54B", "590Qi"
    public string ToPrettyString()
    {
        return Pretty(SHORT_NAMES, "");
    }

    // below a million all digits; above, at most 3 decimals (cut, not rounded) and the name of the power of 1000
    string Pretty(string[] names, string separator)
    {
        string sign = value.Sign < 0 ? "-" : "";
        System.Numerics.BigInteger abs = System.Numerics.BigInteger.Abs(value);
        if (abs < 1000000)
        {
            // Below a million the cast to long is in range, and "#,0" adds comma groups, so 999999
            // becomes "999,999".
            return sign + ((long)abs).ToString("#,0", CultureInfo.InvariantCulture);
        }

        string s = abs.ToString(CultureInfo.InvariantCulture);
        // Example: 4 540 000 000 has 10 digits, so group is (10-1)/3 = 3, intLength is 1 and the
        // decimals "540" trim to "54", giving "4.54B".
        int group = (s.Length - 1) / 3;
        if (group < names.Length)
        {
            int intLength = s.Length - group * 3;
            // Takes the three digits after the integer part and trims trailing zeros; later digits
            // are dropped, so 1 299 999 gives "1.299M".
            string decimals = s.Substring(intLength, 3).TrimEnd('0');
            return sign + s.Substring(0, intLength) + (decimals.Length > 0 ? "." + decimals : "") + separator + names[group];
        }
        // Beyond the last name it prints one digit, up to three decimals and the digit count minus
        // one, so a 67-digit number starting 1200 gives "1.2e66".
        string tail = s.Substring(1, 3).TrimEnd('0');
        return sign + s.Substring(0, 1) + (tail.Length > 0 ? "." + tail : "") + "e" + (s.Length - 1);
    }

    public override string ToString()
    {
        // String concatenation and logging therefore show the short form, such as "1.2M", rather
        // than the digits.
        return ToPrettyString();
    }
}
