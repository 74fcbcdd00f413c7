/*
 * Turns dotted three-part version text into three integers, compares versions field by field and
 * writes them back in the same dotted form.
 */
namespace GameLauncher
{
    internal struct Version
    {
        internal static Version zero = new Version();

        private int major;
        private int minor;
        private int subMinor;

        internal Version(string _version)
        {
            string[] _versionStrings = _version.Trim().Split('.');
            if (_versionStrings.Length != 3
                || !int.TryParse(_versionStrings[0], out major)
                || !int.TryParse(_versionStrings[1], out minor)
                || !int.TryParse(_versionStrings[2], out subMinor))
            {
                // Any failed part resets all three fields, since "1.x.3" would otherwise keep
                // major 1 parsed before minor failed.
                major = 0;
                minor = 0;
                subMinor = 0;
            }
        }

        internal bool IsDifferentThan(Version _otherVersion)
        {
            // A difference in any single field counts; no ordering is implied.
            return major != _otherVersion.major || minor != _otherVersion.minor || subMinor != _otherVersion.subMinor;
        }

        public override string ToString()
        {
            return $"{major}.{minor}.{subMinor}";
        }
    }
}
