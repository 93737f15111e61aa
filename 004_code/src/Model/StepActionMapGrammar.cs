using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

[assembly: InternalsVisibleTo("EvveVex.SmartDeployment.EngineModel.Test")]

namespace EvveVex.SmartDeployment.Engine.Model
{
	public static class StepActionMapGrammar
	{
		private static string strip(string exp)
		{
			return new string(exp.Where(c => c == '(' || c == ')').ToArray());
		}

		private static bool isBalanced(string exp, bool doStrip = false)
		{
			var sb = new StringBuilder(doStrip ? strip(exp) : exp);

			while (sb.ToString().Contains("()"))
			{
				sb.Replace("()", "");
			}

			return sb.ToString() == string.Empty;
		}

		private static bool isFirstForm(string exp)
		{
			if (exp.Last() != ')')
				return false;

			var index = exp.IndexOf("^(");
			if (index == -1)
				return false;

			if (exp.Substring(0, index).Contains(','))
				return false;

			var str = strip(exp);

			return str.Length >= 2 && isBalanced(str.Substring(1, str.Length - 2));
		}

		private static bool isEnclosed(string exp)
		{
			return exp.Length >= 2 && exp[0] == '(' && exp.Last() == ')' && isBalanced(exp.Substring(1, exp.Length - 2), true);
		}

		private static int split2(string s, char c, out string s1, out string s2, int from, int to)
		{
			var index = s.IndexOf(c, from);
			s1 = s.Substring(0, index);
			s2 = s.Substring(index + 1, s.Length - index - 1 - to);
			return index;
		}

		private static void parse(IList<string> keys, string head, string exp)
		{
			if (isEnclosed(exp))
			{
				parse(keys, head, exp.Substring(1, exp.Length - 2));
				return;
			}

			if (isFirstForm(exp))
			{
				string s1;
				string s2;
				split2(exp, '(', out s1, out s2, 0, 1);
				parse(keys, head + s1, s2);
				return;
			}

			if (exp.Contains(','))
			{
				var p = 0;
				string s1;
				string s2;
				do
				{
					p = split2(exp, ',', out s1, out s2, p, 0) + 1;
					// The bad thing with the strip is that O(2n), instead of counter O(n).
					// But the good is that we don't really use the workflow map that big, so that it worth
					// to pay such a relatively small price for a nice and simple method body. 
				} while (!isBalanced(s1, true) || !isBalanced(s2, true));
				parse(keys, head, s1);
				parse(keys, head, s2);
				return;
			}

			keys.Add(head + exp);
		}

		public static List<string> Parse(string exp)
		{
			var keys = new List<string>();
			parse(keys, string.Empty, exp.Trim());
			return keys;
		}
	}
}
