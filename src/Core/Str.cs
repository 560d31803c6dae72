using System.Text;

namespace Core
{
	/// <summary>
	/// String helpers. Add and AddLine collect text in one shared buffer that Finish returns and
	/// empties, so a log can be built over several calls.
	/// </summary>
	public static class Str
	{
		public const string EMPTY = "";
		private static readonly StringBuilder s_Buffer = new StringBuilder();

		public static bool IsEmpty(this string s)
		{
			return string.IsNullOrEmpty(s);
		}

		public static bool Equals(string a, string b)
		{
			return string.Equals(a, b);
		}

		public static string Build(params object[] parts)
		{
			return string.Concat(parts);
		}

		public static void Add(params object[] parts)
		{
			foreach (object part in parts)
			{
				s_Buffer.Append(part);
			}
		}

		public static void AddLine(params object[] parts)
		{
			Add(parts);
			s_Buffer.Append('\n');
		}

		public static string Finish()
		{
			string result = s_Buffer.ToString();
			s_Buffer.Length = 0;
			return result;
		}
	}
}
