/*
 * Parses "major.minor.patch" strings into three numbers, compares versions part by part and prints
 * them back in the same form. Empty or unparsable input becomes 1.0.0, while the parameterless
 * constructor leaves 0.0.0.
 */
namespace Talratix.Model
{
    using System;

    internal class SemVersion : IComparable<SemVersion>
    {
        public long Major { get; set; }
        public long Minor { get; set; }
        public long Patch { get; set; }

        public string Version => $"{Major}.{Minor}.{Patch}";

        public SemVersion()
        {
        }

        public SemVersion(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                Major = 1;
                Minor = 0;
                Patch = 0;
            }
            else
            {
                try
                {
                    // Example: "2.10.3+45" splits into "2", "10" and "3+45"; the suffix after "+"
                    // is dropped, giving 2.10.3, and any parts after the third are ignored.
                    var split = version.Split(new[] { '.' }, StringSplitOptions.None);
                    Major = long.Parse(split[0]);
                    Minor = long.Parse(split[1]);
                    if (split[2].Contains("+"))
                    {
                        var parts = split[2].Split(new[] { '+' }, StringSplitOptions.None);
                        Patch = long.Parse(parts[0]);
                    }
                    else
                    {
                        Patch = long.Parse(split[2]);
                    }
                }
                catch (Exception e)
                {
                    // Fewer than three parts throw IndexOutOfRangeException, and a non-numeric
                    // part such as "3-beta" throws FormatException; both land here, are logged and
                    // yield 1.0.0.
                    Serilog.Log.Error("Could not parse version number: " + version);
                    Util.LogEx(e);
                    Major = 1;
                    Minor = 0;
                    Patch = 0;
                }
            }
        }

        /// <summary>
        /// Compares numerically, so 1.10.0 sorts after 1.9.0, unlike a string comparison; rhs must
        /// not be null.
        /// </summary>
        public int CompareTo(SemVersion rhs)
        {
            var compare = Major.CompareTo(rhs.Major);
            if (compare != 0)
            {
                return compare;
            }
            compare = Minor.CompareTo(rhs.Minor);
            if (compare != 0)
            {
                return compare;
            }
            return Patch.CompareTo(rhs.Patch);
        }

        public override string ToString()
        {
            return Version;
        }

        public override bool Equals(object obj)
        {
            // Requires the exact type, so an instance of a derived type never equals a SemVersion.
            if (obj == null || obj.GetType() != typeof(SemVersion))
            {
                return false;
            }
            return ((SemVersion)obj).CompareTo(this) == 0;
        }

        public override int GetHashCode()
        {
            // Mixes the same three fields that Equals compares, so equal versions always hash
            // alike.
            var hashCode = -639545495;
            hashCode = hashCode * -1521134295 + Major.GetHashCode();
            hashCode = hashCode * -1521134295 + Minor.GetHashCode();
            hashCode = hashCode * -1521134295 + Patch.GetHashCode();
            return hashCode;
        }
    }
}
