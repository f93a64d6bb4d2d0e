// Stand-in for Unity's API (math), written from this game's calls: state and real results, no rendering.
using System;

namespace UnityEngine
{
    internal static partial class MathFormat
    {
        // Unity's Mono prints a tiny negative as "0.00", not "-0.00".
        internal static string Num(float f, string format, IFormatProvider provider)
        {
            string s = f.ToString(format, provider);
            if (s.Length > 1 && s[0] == '-')
            {
                bool allZero = true;
                for (int i = 1; i < s.Length; i++) { char c = s[i]; if (c != '0' && c != '.' && c != ',') { allZero = false; break; } }
                if (allZero) s = s.Substring(1);
            }
            return s;
        }
    }
}
