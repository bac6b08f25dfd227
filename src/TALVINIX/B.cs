using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace TALVINIX
{
	/// <summary>
	/// Text helpers in the manner of Basic: positions are 1-based, as in Mid.
	/// </summary>
	public static class B
	{
		public static string Mid(this string s, int start, int len = -1)
		{
			if (s == null) return "";
			int i = Math.Max(start, 1) - 1;
			if (i >= s.Length) return "";
			if (len < 0 || i + len > s.Length) len = s.Length - i;
			return s.Substring(i, len);
		}

		public static string Left(this string s, int n)
		{
			return Mid(s, 1, Math.Max(n, 0));
		}

		/// <summary>
		/// '.' as decimal point, no grouping and no exponent, so that Calculator reads it back.
		/// </summary>
		public static string ToStringP(this double v)
		{
			return v.ToString("0.############################", CultureInfo.InvariantCulture);
		}

		public static string ToStringN(this double v, int decimals)
		{
			return v.ToString("N" + decimals, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Field n (1-based) of the text split at sep, or "" when there is none.
		/// </summary>
		public static string Ex(this string s, string sep, int n)
		{
			string[] a = (s ?? "").Split(new[] { sep }, StringSplitOptions.None);
			return n >= 1 && n <= a.Length ? a[n - 1] : "";
		}

		public static string Ex(this string s, char sep, int n)
		{
			return Ex(s, sep.ToString(), n);
		}

		public static string Ex(this string s, char sep, int n, bool trim, bool upper)
		{
			string r = Ex(s, sep.ToString(), n);
			if (trim) r = r.Trim();
			return upper ? r.ToUpper() : r;
		}

		public static double Calcola(this string s)
		{
			return Calculator.calcola(s);
		}

		/// <summary>
		/// With togliVirgolette an item written in double quotes loses them.
		/// </summary>
		public static string ParseStampa(this string s, bool togliVirgolette = false)
		{
			string t = (s ?? "").Trim();
			if (togliVirgolette && t.Length >= 2 && t[0] == '"' && t[t.Length - 1] == '"') return t.Substring(1, t.Length - 2);
			return s ?? "";
		}

		public static void AppendSep(this StringBuilder b, string s, char sep)
		{
			if (b.Length > 0) b.Append(sep);
			b.Append(s);
		}

		/// <summary>
		/// Splits at sep, but not inside double quotes.
		/// </summary>
		public static List<string> Dividi(this string s, char sep)
		{
			List<string> r = new List<string>();
			StringBuilder b = new StringBuilder();
			bool quoted = false;
			foreach (char c in s ?? "")
			{
				if (c == '"') quoted = !quoted;
				if (c == sep && !quoted)
				{
					r.Add(b.ToString());
					b.Clear();
				}
				else b.Append(c);
			}
			r.Add(b.ToString());
			return r;
		}

		public static string DFormat(string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}

		public static string MakeKey(string s)
		{
			return (s ?? "").ToUpper().Replace(" ", "");
		}

		/// <summary>
		/// The leading integer of the text: "2T" gives 2, none gives 0.
		/// </summary>
		public static int ToInt(string s)
		{
			string d = new string((s ?? "").TakeWhile(char.IsDigit).ToArray());
			return d.Length > 0 ? int.Parse(d, CultureInfo.InvariantCulture) : 0;
		}

		public static Image ImageFromStringBase64(string s)
		{
			byte[] data = Convert.FromBase64String(s.Substring(s.IndexOf(',') + 1));
			return Image.FromStream(new MemoryStream(data));
		}

		/// <summary>
		/// Interleaved 2 of 5 takes digits in pairs: a leading 0 makes their count even.
		/// </summary>
		public static string MakeBarCode25(string s)
		{
			string d = new string((s ?? "").Where(char.IsDigit).ToArray());
			return d.Length % 2 == 1 ? "0" + d : d;
		}
	}
}
