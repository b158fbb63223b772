/*
 * Wraps a System.Version, parsing it from loose text with fromString and formatting it with
 * toString(format), a small pattern language of per-part numeric formats separated by . or -.
 * ToString uses the pattern D.D.D-D, which gives, for example, 1.2.3-4.
 */
using System;
using System.Text.RegularExpressions;

namespace InstallerLogic
{
    internal class VersionWrap
    {
        private Version _info;

        internal VersionWrap(Version info)
        {
            _info = info;
        }

        internal VersionWrap(int major, int minor, int build, int revision)
        {
            _info = new Version(major, minor, build, revision);
        }



        /// <summary>
        /// Takes the first four runs of digits and ignores everything else, so v1.2.3-45 gives
        /// 1.2.3.45. Missing parts are 0, a run too large for int parses as 0, and text without
        /// digits gives null.
        /// </summary>
        internal static VersionWrap fromString(string versionStr)
        {
            if (string.IsNullOrEmpty(versionStr))
                return null;

            Regex rg = new Regex(@"\d+");
            MatchCollection mt = rg.Matches(versionStr);
            if (mt.Count == 0)
                return null;

            int minor = 0;
            int build = 0;
            int revision = 0;
            int major;
            int.TryParse(mt[0].Value, out major);
            if (mt.Count > 1)
            {
                int.TryParse(mt[1].Value, out minor);
            }
            if (mt.Count > 2)
            {
                int.TryParse(mt[2].Value, out build);
            }
            if (mt.Count > 3)
            {
                int.TryParse(mt[3].Value, out revision);
            }

            return new VersionWrap(major, minor, build, revision);
        }

        public override string ToString()
        {
            return toString("D.D.D-D");
        }

        internal int[] toArray()
        {
            return new int[] { _info.Major, _info.Minor, _info.Build, _info.Revision };
        }

        internal string toString(string format)
        {
            if (string.IsNullOrEmpty(format))
                return ToString();

            int[] vals = toArray();

            int findPos = 0;
            char[] delims = new[] { '.', '-' };

            string res = "";

            for (int i = 0; i < vals.Length && findPos < format.Length; i++)
            {
                int pos = format.IndexOfAny(delims, findPos);
                if (pos < 0)
                    pos = format.Length;

                string part = format.Substring(findPos, pos - findPos);
                if (part[0] == '?')
                {
                    if (vals[i] == 0)
                    {
                        return res.Length > 0 ? res.Substring(0, res.Length - 1) : res;
                    }
                    part = part.Substring(1);
                }

                res += vals[i].ToString(part.Length > 0 ? part : null);
                if (pos < format.Length)
                {
                    res += format[pos];
                }

                findPos = pos + 1;
            }

            return res;
        }
    }
}
