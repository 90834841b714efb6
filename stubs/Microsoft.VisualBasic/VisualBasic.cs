// Stand-in for the Visual Basic runtime (Debian's Mono ships only its reference assemblies).
// Holds only what the print page (src/Billing/PrintBill.aspx.cs) calls; written from its callers.
using System;
using System.Globalization;
using System.Text;

namespace Microsoft.VisualBasic
{
    public enum CompareMethod { Binary = 0, Text = 1 }
    /// <summary>
    /// The library's VbStrConv also has Wide, Narrow, Katakana, Hiragana and more; this stub
    /// defines only these four.
    /// </summary>
    public enum VbStrConv { None = 0, Uppercase = 1, Lowercase = 2, ProperCase = 3 }
    public enum TriState { False = 0, True = -1, UseDefault = -2 }

    public static class Strings
    {
        public static int StrComp(string String1, string String2, CompareMethod Compare = CompareMethod.Binary)
        {
            String1 = String1 ?? "";
            String2 = String2 ?? "";
            int c = Compare == CompareMethod.Text
                ? CultureInfo.CurrentCulture.CompareInfo.Compare(String1, String2,
                    CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth)
                : string.CompareOrdinal(String1, String2);
            return Math.Sign(c);
        }

        public static string StrConv(string str, VbStrConv Conversion, int LocaleID = 0)
        {
            if (str == null) return null;
            TextInfo ti = (LocaleID == 0 ? CultureInfo.CurrentCulture : new CultureInfo(LocaleID)).TextInfo;
            switch (Conversion)
            {
                case VbStrConv.Uppercase: return ti.ToUpper(str);
                case VbStrConv.Lowercase: return ti.ToLower(str);
                case VbStrConv.ProperCase: return ti.ToTitleCase(ti.ToLower(str));
                default: return str;
            }
        }

        public static string FormatNumber(object Expression, int NumDigitsAfterDecimal = -1,
            TriState IncludeLeadingDigit = TriState.UseDefault, TriState UseParensForNegativeNumbers = TriState.UseDefault,
            TriState GroupDigits = TriState.UseDefault)
        {
            if (Expression == null) return "";
            if (NumDigitsAfterDecimal < -1 || NumDigitsAfterDecimal > 99)
                throw new ArgumentException("Argument 'NumDigitsAfterDecimal' is not within the valid range.");
            NumberFormatInfo nfi = NumberFormatInfo.CurrentInfo;
            int digits = NumDigitsAfterDecimal == -1 ? nfi.NumberDecimalDigits : NumDigitsAfterDecimal;

            // Work in decimal where the value fits, so amounts are not distorted; else fall back to double.
            decimal d = 0;
            double x = 0;
            bool isDec = true;
            string s = Expression as string;
            if (s != null)
            {
                if (!decimal.TryParse(s, NumberStyles.Any, nfi, out d))
                {
                    isDec = false;
                    if (!double.TryParse(s, NumberStyles.Any, nfi, out x))
                        throw new InvalidCastException("Conversion from string \"" + s + "\" to type 'Double' is not valid.");
                }
            }
            else if (Expression is double || Expression is float)
            {
                x = Convert.ToDouble(Expression);
                isDec = !double.IsNaN(x) && !double.IsInfinity(x) && Math.Abs(x) < 7.9e28;
                if (isDec) d = Convert.ToDecimal(Expression);
            }
            else if (Expression is bool) d = (bool)Expression ? -1m : 0m;
            else d = Convert.ToDecimal(Expression);

            string fmt = GroupDigits == TriState.False ? "0" : "#,##0";
            if (IncludeLeadingDigit == TriState.False && digits > 0) fmt = fmt.Substring(0, fmt.Length - 1) + "#";
            if (digits > 0) fmt += "." + new string('0', digits);
            if (UseParensForNegativeNumbers == TriState.True) fmt += ";(" + fmt + ")";

            if (!isDec) return x.ToString(fmt, nfi);
            d = Math.Round(d, Math.Min(digits, 28), MidpointRounding.AwayFromZero);
            if (d == 0) d = 0m; // no "-0.00"
            return d.ToString(fmt, nfi);
        }
    }

    public static class Conversion
    {
        /// <summary>
        /// The VB runtime's Val also reads &amp;H and &amp;O prefixes as hexadecimal and octal, so
        /// "&amp;HFF" gives 255 there. This stub reads no prefix and gives 0.
        /// </summary>
        public static double Val(string InputStr)
        {
            var sb = new StringBuilder();
            foreach (char c in InputStr ?? "")
                if (c != ' ' && c != '\t' && c != '\n' && c != '\r' && c != '\u3000') sb.Append(c);
            string s = sb.ToString();
            int i = 0, n = s.Length;
            if (i < n && (s[i] == '+' || s[i] == '-')) i++;
            bool dot = false, digit = false;
            for (; i < n; i++)
            {
                if (s[i] >= '0' && s[i] <= '9') digit = true;
                else if (s[i] == '.' && !dot) dot = true;
                else break;
            }
            if (!digit) return 0;
            int end = i;
            if (i < n && "eEdD".IndexOf(s[i]) >= 0)
            {
                int j = i + 1;
                if (j < n && (s[j] == '+' || s[j] == '-')) j++;
                int k = j;
                while (k < n && s[k] >= '0' && s[k] <= '9') k++;
                if (k > j) end = k;
            }
            string num = s.Substring(0, end).Replace('d', 'e').Replace('D', 'e');
            return double.Parse(num, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static double Val(object Expression)
        {
            if (Expression == null || Expression is DBNull) return 0;
            string s = Expression as string;
            if (s != null) return Val(s);
            if (Expression is char) return Val(Expression.ToString());
            TypeCode tc = Convert.GetTypeCode(Expression);
            if (tc >= TypeCode.SByte && tc <= TypeCode.Decimal) return Convert.ToDouble(Expression);
            return Val(Convert.ToString(Expression, CultureInfo.CurrentCulture));
        }
    }

    public static class Information
    {
        public static bool IsDBNull(object Expression) { return Expression is DBNull; }
        public static bool IsNothing(object Expression) { return Expression == null; }
    }

    public static class Interaction
    {
        public static object IIf(bool Expression, object TruePart, object FalsePart)
        {
            return Expression ? TruePart : FalsePart;
        }
    }
}

namespace Microsoft.VisualBasic.CompilerServices
{
    // Late-bound operators. DBNull and null are Nothing: "" next to a string, 0 next to a number.
    public static class Operators
    {
        public static bool ConditionalCompareObjectEqual(object Left, object Right, bool TextCompare)
        {
            return Compare(Left, Right, TextCompare) == 0;
        }

        public static bool ConditionalCompareObjectGreater(object Left, object Right, bool TextCompare)
        {
            return Compare(Left, Right, TextCompare) > 0;
        }

        public static object CompareObjectEqual(object Left, object Right, bool TextCompare)
        {
            return Compare(Left, Right, TextCompare) == 0;
        }

        public static object AndObject(object Left, object Right)
        {
            Left = Nothing(Left);
            Right = Nothing(Right);
            if ((Left is bool || Right is bool) && (Left == null || Left is bool) && (Right == null || Right is bool))
                return (Left != null && (bool)Left) & (Right != null && (bool)Right);
            if (IsIntegral(Left) && IsIntegral(Right))
            {
                long v = ToLong(Left) & ToLong(Right);
                bool wide = Left is long || Left is ulong || Left is uint || Right is long || Right is ulong || Right is uint;
                // Results here are only Integer or Long. The VB runtime keeps the operands' wider
                // type, so two Bytes give a Byte there.
                return wide ? (object)v : (int)v;
            }
            throw new InvalidCastException("Operator 'And' is not defined for these operand types.");
        }

        public static object AddObject(object Left, object Right)
        {
            Left = Nothing(Left);
            Right = Nothing(Right);
            if (Left == null && Right == null) return 0;
            if (IsString(Left) && IsString(Right)) return Convert.ToString(Left) + Convert.ToString(Right);
            // Any two integral values give a Long here, so 1 + 2 is a boxed Long 3. The VB runtime
            // keeps the wider operand type and gives Integer 3, widening only on overflow.
            if (IsIntegral(Left) && IsIntegral(Right)) return ToLong(Left) + ToLong(Right);
            if ((IsIntegral(Left) || Left is decimal) && (IsIntegral(Right) || Right is decimal))
                return ToDecimal(Left) + ToDecimal(Right);
            return ToDouble(Left) + ToDouble(Right);
        }

        static int Compare(object l, object r, bool text)
        {
            l = Nothing(l);
            r = Nothing(r);
            if (IsString(l) && IsString(r))
                return Strings.StrComp(Convert.ToString(l), Convert.ToString(r), text ? CompareMethod.Text : CompareMethod.Binary);
            if (l is DateTime && r is DateTime) return DateTime.Compare((DateTime)l, (DateTime)r);
            if ((IsIntegral(l) || l is decimal) && (IsIntegral(r) || r is decimal)) return ToDecimal(l).CompareTo(ToDecimal(r));
            return ToDouble(l).CompareTo(ToDouble(r));
        }

        static object Nothing(object o) { return o is DBNull ? null : o; }

        static bool IsString(object o) { return o == null || o is string || o is char; }

        // Integral, with Nothing as 0 and Boolean as -1/0 (VB's True is -1).
        static bool IsIntegral(object o)
        {
            return o == null || o is bool || o is sbyte || o is byte || o is short || o is ushort
                || o is int || o is uint || o is long || o is ulong;
        }

        static long ToLong(object o)
        {
            if (o == null) return 0;
            if (o is bool) return (bool)o ? -1 : 0;
            return Convert.ToInt64(o);
        }

        static decimal ToDecimal(object o)
        {
            if (o == null) return 0;
            if (o is bool) return (bool)o ? -1 : 0;
            return Convert.ToDecimal(o);
        }

        static double ToDouble(object o)
        {
            if (o == null) return 0;
            if (o is bool) return (bool)o ? -1 : 0;
            string s = o as string;
            if (s == null) return Convert.ToDouble(o);
            double d;
            if (double.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out d)) return d;
            throw new InvalidCastException("Conversion from string \"" + s + "\" to type 'Double' is not valid.");
        }
    }
}
