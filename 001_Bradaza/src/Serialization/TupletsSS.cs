/*
 * Declares concrete [Serializable] entry types for fixed string, bool and int arguments; their
 * constructors assign First, Second and Third from the arguments in order, while TupletSSI keeps
 * the default constructor.
 */
using System;

namespace Bradaza.Serialization
{
	[Serializable]
	public class TupletSSI : Tuplet<string, string, int>
	{

	}

	[Serializable]
	public class TupletSS : Tuplet<string, string>
	{
		public TupletSS(string a, string b)
		{
			First = a;
			Second = b;
		}
	}

	[Serializable]
	public class TupletSSS : Tuplet<string, string, string>
	{
		public TupletSSS(string a, string b, string c)
		{
			First = a;
			Second = b;
			Third = c;
		}
	}

	[Serializable]
	public class TupletSSB : Tuplet<string, string, bool>
	{
		public TupletSSB(string a, string b, bool c)
		{
			First = a;
			Second = b;
			Third = c;
		}
	}
}
