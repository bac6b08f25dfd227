/*
 * Evaluates an expression held in a string and returns a double. calcolainsieme first turns set
 * tests name[a;b] into 1 or 0. calcola1 then collapses parenthesised groups and applies
 * three-letter functions. calcola2 splits on comparison and logical operators, calcola3 on + - *
 * /, and calcola4 parses the remaining number. Each layer hands text without its operators to the
 * next, so earlier layers bind more loosely.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Globalization;

namespace TALVINIX
{
	public static class Calculator
	{
		/// <summary>
		/// Overlays the 64-bit counter with its two 32-bit halves; on a little-endian machine
		/// LowPart is the low half.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 8)]
		private struct LARGE_INTEGER
		{
			[FieldOffset(0)]
			public long QuadPart;
			[FieldOffset(0)]
			public uint LowPart;
			[FieldOffset(4)]
			public Int32 HighPart;
		}

		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceCounter(out LARGE_INTEGER lpPerformanceCount);

		/// <summary>
		/// Seeds passed to every new CalculatorContext; the static constructor replaces z1_start
		/// and z3_start, while z2_start and z4_start keep these values.
		/// </summary>
		private static UInt64 z1_start = 43435, z2_start = 12332, z3_start = 14676057, z4_start = 54354333;

		static NumberFormatInfo provider = new NumberFormatInfo();
		static Calculator()
		{
			provider.NumberDecimalSeparator = ".";
			provider.NumberGroupSeparator = ",";

			LARGE_INTEGER li;
			// The counter is read once, on first use of the class, so the z1 and z3 seeds depend
			// on that moment.
			QueryPerformanceCounter(out li);
			z1_start = li.LowPart + 50;
			z3_start = (UInt64)(li.HighPart + 500);
		}
		/// <summary>
		/// Advances four shift-and-XOR registers held in ctx and returns their XOR; because the
		/// state is updated, repeated calls with one context give different values.
		/// </summary>
		public static UInt64 random(CalculatorContext ctx)
		{
			UInt64 b;

			b = ((ctx.z1 << 6) ^ ctx.z1) >> 13;
			ctx.z1 = ((ctx.z1 & 4294967294) << 18) ^ b;

			b = ((ctx.z2 << 2) ^ ctx.z2) >> 27;
			ctx.z2 = ((ctx.z2 & 4294967288) << 2) ^ b;

			b = ((ctx.z3 << 13) ^ ctx.z3) >> 21;
			ctx.z3 = ((ctx.z3 & 4294967280) << 7) ^ b;

			b = ((ctx.z4 << 3) ^ ctx.z4) >> 12;
			ctx.z4 = ((ctx.z4 & 4294967168) << 13) ^ b;

			return (ctx.z1 ^ ctx.z2 ^ ctx.z3 ^ ctx.z4);
		}

		/// <summary>
		/// Adds the remainder of random modulo b - a + 1 to a, giving a value from a to b, so
		/// RND(6) yields 0 to 6.
		/// </summary>
		private static UInt64 GetRandomLong(UInt64 a, UInt64 b, CalculatorContext ctx)
		{
			if (a >= b) return a;
			return (a + random(ctx) % ((b - a) + 1));
		}

		/// <summary>
		/// Rounds half away from zero: 2.5 gives 3, -2.5 gives -3 and 2.4 gives 2.
		/// </summary>
		private static double rnd(double x)
		{
			double mantissa = x - Math.Truncate(x);
			mantissa = mantissa < 0 ? -mantissa : mantissa;
			if (mantissa >= 0.5)
			{
				return x < 0 ? Math.Floor(x) : Math.Ceiling(x);
			}
			else
			{
				return x < 0 ? Math.Ceiling(x) : Math.Floor(x);
			}
		}

		private static int instr(string s, char c, int start)
		{
			return (s.IndexOf(c, start));
		}
		/// <summary>
		/// Returns the index of the first c1 at or after start that is directly followed by c2, or
		/// -1; in "1^^2" it returns 1.
		/// </summary>
		private static int instr2(string s, char c1, char c2, int start)
		{
			int r;
			while (true)
			{
				r = instr(s, c1, start);
				if (r < 0) break;
				if ((r < (s.Length - 1)) && s[r + 1] == c2) break;
				start = r + 1;
			}
			return r;
		}
		private static int instrrev(string s, char c, int start)
		{
			return (s.LastIndexOf(c, start));
		}
		/// <summary>
		/// Finds the first binary '+', one whose previous non-space character is not 'E' or an
		/// operator. In "2E+3+1" the '+' at 2 is skipped and 4 is returned.
		/// </summary>
		private static int instrplus(string s, int start)
		{
			int r, i;
			char c;

			while (true)
			{
				r = instr(s, '+', start);
				if (r <= 0) break;
				i = r - 1;
				while (true)
				{
					if (i < 0)
					{
						return r;
					}
					if (s[i] != ' ')
					{
						break;
					}
					i--;
				}
				c = s[i];
				if (c != 'E' && c != '*' && c != '/' && c != '@' && c != '+' && c != '-')
				{
					break;
				}
				start = r + 1;
			}
			return r;
		}
		/// <summary>
		/// Searches backwards for the last '-', skipping a sign, one whose previous non-space
		/// character is an exponent 'E' or another operator, as instrplus does. Splitting at the
		/// last '-' keeps subtraction left to right: 5-3-1 gives (5-3)-1 = 1.
		/// </summary>
		private static int instrminus(string s, int start)
		{
			int r, i;
			char c;
			while (true)
			{
				r = instrrev(s, '-', start);
				// A '-' at index 0 is a leading sign, and the caller does not split on a result of
				// 0.
				if (r <= 0) break;
				i = r - 1;
				while (i > 0 && s[i] == ' ') i--;
				c = s[i];
				if (c != 'E' && c != '*' && c != '/' && c != '@' && c != '+' && c != '-') break;
				start = r - 1;
			}
			return r;
		}
		/// <summary>
		/// Keeps digits, signs and an 'E' before a digit or sign, turns commas into '.', and stops
		/// at the first other character, so "1,5 kg" gives 1.5. An empty or malformed result such
		/// as "1.2.3" yields 0.
		/// </summary>
		public static double calcola4(string s)
		{
			try
			{
				StringBuilder b = new StringBuilder();
				for (int i = 0; i < s.Length; i++)
				{
					char c = s[i];
					if (char.IsDigit(c)) b.Append(c);
					else if (c == ',' || c == '.') b.Append('.');
					else if (c == '-' || c == '+') b.Append(c);
					else if (c == 'E' && i + 1 < s.Length && "0123456789+-".IndexOf(s[i + 1]) >= 0) b.Append(c);
					else if (c == ' ') continue;
					else break;
				}
				return Convert.ToDouble(b.ToString(), provider);
			}
			catch (Exception)
			{
			}
			return 0;
		}
		/// <summary>
		/// Splits at one operator and recurses on both sides, trying + then - then * then /, so the
		/// later ones bind tighter: "2+3*4" gives 14. Text with no split point, such as "-5", goes
		/// to calcola4.
		/// </summary>
		public static double calcola3(string s)
		{
			if (string.IsNullOrEmpty(s)) return 0;
			int sl = s.Length;
			for (int i = 0; i < sl; i++)
			{
				int k;
				if (s[i] == '+' || s[i] == '-' || s[i] == '*' || s[i] == '/' || s[i] == '@')
				{
					k = instrplus(s, i);
					if (k >= 0)
					{
						return (calcola3(B.Mid(s, 1, k)) + calcola3(B.Mid(s, k + 2)));
					}
					k = instrminus(s, sl - 1);
					if (k > 0)
					{
						return (calcola3(B.Mid(s, 1, k)) - calcola3(B.Mid(s, k + 2)));
					}
					// Searching from the first operator takes the first '*', so "2*8/2" gives
					// 2*(8/2) = 8.
					k = instr(s, '*', i);
					if (k > 0)
					{
						return (calcola3(B.Mid(s, 1, k)) * calcola3(B.Mid(s, k + 2)));
					}
					// Taking the last '/' makes "8/4/2" give (8/4)/2 = 1, and a zero divisor makes
					// the term 0.
					k = instrrev(s, '/', sl - 1);
					if (k > 0)
					{
						double d = calcola3(B.Mid(s, k + 2));
						if (d == 0) return 0;
						return (calcola3(B.Mid(s, 1, k)) / d);
					}
					break;
				}
			}
			return calcola4(s);
		}

		/// <summary>
		/// Splits at the first match in this fixed order: ^^ power; ^&amp; and ^| bitwise on int
		/// casts; &amp; and |; ==, !!, &gt;&gt; and &lt;&lt; on the text of both sides, ignoring
		/// case; then numeric &gt;=, &lt;=, !=, lone !, &lt;&gt;, =, &gt; and &lt;. True is -1 and
		/// false is 0.
		/// </summary>
		public static double calcola2(string s)
		{
			if (string.IsNullOrEmpty(s)) return 0;
			int sl = s.Length;
			for (int i = 0; i < sl; i++)
			{
				int k;
				if (s[i] == '^' || s[i] == '&' || s[i] == '!' || s[i] == '|' || s[i] == '=' || s[i] == '<' || s[i] == '>')
				{
					k = instr2(s, '^', '^', i);
					// Splitting at the first "^^" makes power right-associative: "2^^3^^2" gives
					// 2^9 = 512.
					if (k >= 0) return Math.Pow(calcola2(B.Mid(s, 1, k)), calcola2(B.Mid(s, k + 3)));
					k = instr2(s, '^', '&', i);
					if (k >= 0) return (((int)calcola2(B.Mid(s, 1, k))) & ((int)calcola2(B.Mid(s, k + 3))));
					k = instr2(s, '^', '|', i);
					if (k >= 0) return (((int)calcola2(B.Mid(s, 1, k))) | ((int)calcola2(B.Mid(s, k + 3))));
					k = instr(s, '&', i);
					if (k >= 0) return (calcola2(B.Mid(s, 1, k)) != 0 && calcola2(B.Mid(s, k + 2)) != 0 ? -1 : 0);
					k = instr(s, '|', i);
					if (k >= 0) return (calcola2(B.Mid(s, 1, k)) != 0 || calcola2(B.Mid(s, k + 2)) != 0 ? -1 : 0);
					k = instr2(s, '=', '=', i);
					// This is a text comparison, so "abc==ABC" is true but "1.0==1" is false.
					if (k >= 0) return (String.Compare(B.Mid(s, 1, k), B.Mid(s, k + 3), true) == 0 ? -1 : 0);
					k = instr2(s, '!', '!', i);
					if (k >= 0) return (String.Compare(B.Mid(s, 1, k), B.Mid(s, k + 3), true) == 0 ? 0 : -1);
					k = instr2(s, '>', '>', i);
					if (k >= 0) return (String.Compare(B.Mid(s, 1, k), B.Mid(s, k + 3), true) > 0 ? -1 : 0);
					k = instr2(s, '<', '<', i);
					if (k >= 0) return (String.Compare(B.Mid(s, 1, k), B.Mid(s, k + 3), true) < 0 ? -1 : 0);
					k = instr2(s, '>', '=', i);
					if (k >= 0) return (calcola2(B.Mid(s, 1, k)) >= calcola2(B.Mid(s, k + 3)) ? -1 : 0);
					k = instr2(s, '<', '=', i);
					if (k >= 0) return (calcola2(B.Mid(s, 1, k)) <= calcola2(B.Mid(s, k + 3)) ? -1 : 0);
					k = instr2(s, '!', '=', i);
					if (k >= 0) return (calcola2(B.Mid(s, 1, k)) != calcola2(B.Mid(s, k + 3)) ? -1 : 0);
					k = instr(s, '!', i);          /* any other !*/
					if (k >= 0) return (calcola2(B.Mid(s, 1, k)) != calcola2(B.Mid(s, k + 2)) ? -1 : 0);
					k = instr2(s, '<', '>', i);
					if (k >= 0) return (calcola2(B.Mid(s, 1, k)) != calcola2(B.Mid(s, k + 3)) ? -1 : 0);
					k = instr(s, '=', i);
					if (k >= 0) return (calcola2(B.Mid(s, 1, k)) == calcola2(B.Mid(s, k + 2)) ? -1 : 0);
					k = instr(s, '>', i);
					if (k >= 0) return (calcola2(B.Mid(s, 1, k)) > calcola2(B.Mid(s, k + 2)) ? -1 : 0);
					k = instr(s, '<', i);
					if (k >= 0) return (calcola2(B.Mid(s, 1, k)) < calcola2(B.Mid(s, k + 2)) ? -1 : 0);
					break;
				}
			}
			return calcola3(s);
		}

		/// <summary>
		/// Rewrites "--" as "+", then repeatedly evaluates the group from the last '(' to the next
		/// ')', which has no group inside it. The result is spliced back until no '(' is left, so
		/// "2*(3+4)" becomes "2*7" and then 14.
		/// </summary>
		private static double calcola1(string s, CalculatorContext ctx)
		{
			if (string.IsNullOrEmpty(s)) return 0;

			s = s.Replace("--", "+");

			while (true)
			{
				int sl = s.Length;
				int i = instrrev(s, '(', sl - 1);
				if (i < 0) break;
				int k = instr(s, ')', i);
				// A missing ')' makes the group run to the end of the text.
				if (k <= 0) k = sl;
				double result = 0;
				try
				{
					result = calcola2(B.Mid(s, i + 2, k - i - 1));
				}
				catch (Exception)
				{
					result = 0;
				}
				// With at least three characters before '(', those characters are tried as a
				// function name, and a match replaces both the name and the group.
				if (i >= 3)
				{
					string funzione = B.Mid(s, i - 2, 3).ToUpper();

					switch (funzione)
					{
						case "ABS":
							s = B.Left(s, i - 3) + (B.ToStringP(Math.Abs(result))) + B.Mid(s, k + 2);
							break;
						case "SGN":
							s = B.Left(s, i - 3) + (Math.Sign(result)) + B.Mid(s, k + 2);
							break;
						case "SIN":
						case "SND":
							// The factor is about π/180, so arguments are in degrees and SIN(90)
							// gives 1; ATN, ACS and ASN scale back by about 180/π.
							s = B.Left(s, i - 3) + (B.ToStringP(Math.Sin(result * 0.01745329424738884))) + B.Mid(s, k + 2);
							break;
						case "COS":
						case "CSD":
							s = B.Left(s, i - 3) + (B.ToStringP(Math.Cos(result * 0.01745329424738884))) + B.Mid(s, k + 2);
							break;
						case "TAN":
						case "TGD":
							try
							{
								result = Math.Tan(result * 0.01745329424738884);
							}
							catch (Exception)
							{
								result = 0;
							}
							s = B.Left(s, i - 3) + B.ToStringP(result) + B.Mid(s, k + 2);
							break;
						case "ATN":
							s = B.Left(s, i - 3) + (B.ToStringP(Math.Atan(result) * 57.2957763671875)) + B.Mid(s, k + 2);
							break;
						case "FRC":
							// FRC and INT keep the sign: FRC(-2.7) is about -0.7 and INT(-2.7) is
							// -2.
							result = result - Math.Truncate(result);
							s = B.Left(s, i - 3) + (B.ToStringP(result)) + B.Mid(s, k + 2);
							break;
						case "INT":
							result = Math.Truncate(result);
							s = B.Left(s, i - 3) + B.ToStringP(result) + B.Mid(s, k + 2);
							break;
						case "RND":
							s = B.Left(s, i - 3) + GetRandomLong(0, (UInt64)result, ctx) + B.Mid(s, k + 2);
							break;
						case "SQR":
							// The absolute value is taken first, so SQR(-9) gives 3.
							result = Math.Sqrt(Math.Abs(result));
							s = B.Left(s, i - 3) + (B.ToStringP(result)) + B.Mid(s, k + 2);
							break;
						case "NOT":
							// NOT yields 1 or 0, unlike the -1 or 0 from the tests in calcola2.
							result = (result == 0 ? 1 : 0);
							s = B.Left(s, i - 3) + B.ToStringP(result) + B.Mid(s, k + 2);
							break;
						case "ACS":
							s = B.Left(s, i - 3) + (B.ToStringP(Math.Acos(result) * 57.2957763671875)) + B.Mid(s, k + 2);
							break;
						case "ASN":
							s = B.Left(s, i - 3) + (B.ToStringP(Math.Asin(result) * 57.2957763671875)) + B.Mid(s, k + 2);
							break;
						default:
							// An unknown name stays in the text, so "10*(3+4)" becomes "10*7".
							s = B.Left(s, i) + B.ToStringP(result) + B.Mid(s, k + 2);
							break;
					}
				}
				else
				{
					s = B.Left(s, i) + B.ToStringP(result) + B.Mid(s, k + 2);
				}
			}
			return (calcola2(s));
		}

		/// <summary>
		/// Replaces each name[...] with 1 when the letters, digits and dots before '[' equal one
		/// ';'-separated entry, ignoring case, else 0; "x[A;X]" gives 1. Entries are not trimmed,
		/// so "X[A; X]" gives 0.
		/// </summary>
		private static double calcolainsieme(string s, CalculatorContext ctx)
		{
			while (true)
			{
				int i = instr(s, '[', 0);
				if (i < 0) break;
				int k = instr(s, ']', i);
				if (k < 0) break;
				string[] ss = B.Mid(s, i + 2, k - i - 1).ToUpper().Split(';');
				string id = "";
				for (int j = i - 1; j >= 0; j--)
				{
					char c = s[j];
					if (!char.IsLetterOrDigit(c) && c != '.') break;
					id = char.ToUpper(c) + id;
					// Moving i back to the start of the name makes the splice remove the name
					// along with the brackets.
					i = j;
				}
				bool found = false;
				for (int j = 0; j < ss.Length; j++)
				{
					if (ss[j] == id) { found = true; break; }
				}
				s = B.Left(s, i) + (found ? "1" : "0") + B.Mid(s, k + 2);
			}
			return (calcola1(s, ctx));
		}
		public static double calcola(string s)
		{
			CalculatorContext context = new CalculatorContext(z1_start, z2_start, z3_start, z4_start);
			return calcolainsieme(s, context);
		}
	}
}
