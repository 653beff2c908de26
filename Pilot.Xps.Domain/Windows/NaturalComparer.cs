/*
 * Orders strings through the Windows StrCmpLogicalW call, so digit runs compare by numeric value
 * ("file2" before "file10"); a null sorts before any string and two nulls are equal.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Pilot.Xps.Domain.Windows
{
    /// <summary>
    /// Работает аналогично Windows Explorer
    /// </summary>
    public class NaturalComparer : IComparer<string>
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string psz1, string psz2);

        public static int Compare(string a, string b)
        {
            if (a == null && b == null) return 0;
            if (a == null) return -1;
            if (b == null) return 1;
            return StrCmpLogicalW(a, b);
        }

        int IComparer<string>.Compare(string x, string y) { return Compare(x, y); }
    }
}
