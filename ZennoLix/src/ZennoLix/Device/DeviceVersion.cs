/*
 * Parses version strings of the form major.minor.build[.revision] and orders them. The build and
 * revision parts may carry a release-quality tag such as a, b, rc, r, hf or f, placed before or
 * after their number. The constructor matches the outer shape, hands the build part to separate,
 * and hands the revision part first to separate and then to separate2 for a two-tag form. Any
 * failure resets every field and leaves the original text empty, which is what isValid tests and
 * why Parse returns null. The comparison operators compare the numeric parts and qualities field
 * by field, and equality ignores the original text.
 */
using System;
using System.Text.RegularExpressions;

namespace ZennoLix.Device
{
    /// <summary>
    /// Declared in ascending rank, so operator &gt; can compare qualities by their numeric values:
    /// Alpha &lt; Beta &lt; ReleaseCandidate &lt; Release &lt; Hotfix.
    /// </summary>
    internal enum ReleaseQuality
    {
        Alpha = 0x00,
        Beta = 0x01,
        ReleaseCandidate = 0x02,
        Release = 0x03,
        Hotfix = 0x04
    }

    public class DeviceVersion
    {
        /// <summary>
        /// The version of an empty string: every part 0, and not valid.
        /// </summary>
        public static readonly DeviceVersion Empty = new DeviceVersion("");

        /// <summary>
        /// Null when the text is not a version, e.g. "1.5.6.r6" parses and "abc" gives null.
        /// </summary>
        public static DeviceVersion Parse(string str)
        {
            DeviceVersion version = new DeviceVersion(str);
            return version.isValid() ? version : null;
        }

        /// <summary>
        /// Numeric parts parsed from the text; they stay 0 when a part is absent or parsing fails.
        /// </summary>
        private uint m_Major;
        private uint m_Minor;
        private uint m_Build;
        private uint m_Revision;

        /// <summary>
        /// Set only by the two-tag revision form, e.g. the 1 in "b2a1"; 0 means no sub-revision,
        /// which operator &gt; treats specially.
        /// </summary>
        private uint m_SubRevision;

        /// <summary>
        /// Empty exactly when parsing failed; isValid and ToString both rely on it.
        /// </summary>
        private string m_OriginalString = "";

        /// <summary>
        /// A part with no letter tag keeps Release, so "1.2.3" ranks above "1.2.3b" and below
        /// "1.2.3hf".
        /// </summary>
        private ReleaseQuality m_BuildQuality = ReleaseQuality.Release;
        private ReleaseQuality m_RevisionQuality = ReleaseQuality.Release;
        private ReleaseQuality m_SubRevisionQuality = ReleaseQuality.Release;

        public static bool operator ==(DeviceVersion v1, DeviceVersion v2)
        {
            // Null equals only null, so "version == null" tests for a failed Parse.
            if ((object)v1 == null || (object)v2 == null)
                return (object)v1 == (object)v2;
            // Compares every numeric part and quality but not the original text, so "01.2.3" and
            // "1.2.3" are equal.
            return v1.m_Major == v2.m_Major &&
                v1.m_Minor == v2.m_Minor &&
                v1.m_Build == v2.m_Build && 
                v1.m_Revision == v2.m_Revision &&
                v1.m_SubRevision == v2.m_SubRevision &&
                v1.m_BuildQuality == v2.m_BuildQuality &&
                v1.m_RevisionQuality == v2.m_RevisionQuality &&
                v1.m_SubRevisionQuality == v2.m_SubRevisionQuality;
        }

        public static bool operator !=(DeviceVersion v1, DeviceVersion v2)
        {
            // Delegates to ==, so two nulls compare equal and null differs from any instance.
            return !(v1 == v2);
        }

        /// <summary>
        /// Both operands must be non-null, since their fields are read without a check and a null
        /// throws NullReferenceException. Parts are compared from most to least significant, each
        /// quality right after its number, and the first difference decides.
        /// </summary>
        public static bool operator >(DeviceVersion v1, DeviceVersion v2)
        {
            if (v1.m_Major > v2.m_Major) return true;
            if (v1.m_Major < v2.m_Major) return false;

            if (v1.m_Minor > v2.m_Minor) return true;
            if (v1.m_Minor < v2.m_Minor) return false;

            if (v1.m_Build > v2.m_Build) return true;
            if (v1.m_Build < v2.m_Build) return false;

            if (v1.m_BuildQuality > v2.m_BuildQuality) return true;
            if (v1.m_BuildQuality < v2.m_BuildQuality) return false;

            if (v1.m_Revision > v2.m_Revision) return true;
            if (v1.m_Revision < v2.m_Revision) return false;

            if (v1.m_RevisionQuality > v2.m_RevisionQuality) return true;
            if (v1.m_RevisionQuality < v2.m_RevisionQuality) return false;

            // Reached only when revision and revision quality already match, so the inner checks
            // always hold: a version without a sub-revision ranks above the same one with one,
            // e.g. "1.0.0.b2" > "1.0.0.b2a1".
            if (v1.m_SubRevision == 0 && v2.m_SubRevision != 0)
            {
                if (v1.m_RevisionQuality == v2.m_RevisionQuality) return true;
            }
            if (v1.m_SubRevision != 0 && v2.m_SubRevision == 0)
            {
                if (v1.m_RevisionQuality == v2.m_RevisionQuality) return false;
            }
            if (v1.m_SubRevision > v2.m_SubRevision) return true;
            if (v1.m_SubRevision < v2.m_SubRevision) return false;

            if (v1.m_SubRevisionQuality > v2.m_SubRevisionQuality) return true;
            if (v1.m_SubRevisionQuality < v2.m_SubRevisionQuality) return false;

            // Every compared field is equal, so neither operand is greater.
            return false;
        }

        public static bool operator <(DeviceVersion v1, DeviceVersion v2)
        {
            // Without this check equal versions would count as less, because > returns false for
            // them.
            if (v1 == v2) return false;
            return !(v1 > v2);
        }

        public static bool operator >=(DeviceVersion v1, DeviceVersion v2)
        {
            return (v1 > v2 || v1 == v2);
        }

        public static bool operator <=(DeviceVersion v1, DeviceVersion v2)
        {
            return (v1 < v2 || v1 == v2);
        }

        public DeviceVersion(string str)
        {
            try
            {
                // Major and minor must be plain digits; the third and optional fourth
                // dot-separated parts may mix digits and letters and are split further below. A
                // null str makes Regex.Match throw, which the catch turns into the empty version.
                Match m = Regex.Match(str, "^([0-9]+)\\.([0-9]+)\\.([0-9a-zA-Z]+)(\\.([0-9a-zA-Z]+))?$");
                // A non-matching string leaves all fields at their defaults and m_OriginalString
                // empty, so the result is invalid without reaching the catch.
                if (m.Success)
                {
                    // uint.Parse throws on a value above uint.MaxValue, which also lands in the
                    // catch.
                    m_Major = uint.Parse(m.Groups[1].Value);
                    m_Minor = uint.Parse(m.Groups[2].Value);

                    ReleaseQuality t_buildQuality = ReleaseQuality.Release;
                    ReleaseQuality t_revisionQuality = ReleaseQuality.Release;
                    uint t_build = 0;
                    uint t_rev = 0;

                    if (separate(m.Groups[3].Value, ref t_build, ref t_buildQuality))
                    {
                        m_Build = t_build;
                        m_BuildQuality = t_buildQuality;
                    }
                    else throw new Exception();

                    // Group 5 is the revision without its leading dot; it is empty when the fourth
                    // part is absent.
                    if (m.Groups[5].Value != string.Empty)
                    {
                        // The single-tag form is tried first; only text such as "b2a1" that
                        // separate rejects falls through to separate2.
                        if (separate(m.Groups[5].Value, ref t_build, ref t_buildQuality))
                        {

                            m_Revision = t_build;
                            m_RevisionQuality = t_buildQuality;
                        }
                        else if (separate2(m.Groups[5].Value, ref t_build, ref t_buildQuality, ref t_rev, ref t_revisionQuality))
                        {

                            m_Revision = t_build;
                            m_RevisionQuality = t_buildQuality;
                            m_SubRevision = t_rev;
                            m_SubRevisionQuality = t_revisionQuality;
                        }
                        else throw new Exception();
                    }
                    // Stored only after every part has parsed, which is what marks the version
                    // valid.
                    m_OriginalString = str;
                }
            }
            catch{
                // Resets every field, so a partly parsed string never yields a half-filled
                // version.
                m_Major = 0;
                m_Minor = 0;
                m_Build = 0;
                m_Revision = 0;
                m_SubRevision = 0;

                m_BuildQuality = ReleaseQuality.Release;
                m_RevisionQuality = ReleaseQuality.Release;
                m_SubRevisionQuality = ReleaseQuality.Release;

                m_OriginalString = "";
            }
         }

        public override string ToString()
        {
            return m_OriginalString;
        }

        public bool isValid()
        {
            // Any string the constructor accepts has at least "x.y.z", so an empty original text
            // can only mean a failed parse.
            return (m_OriginalString == "") ? false : true;
        }
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // A non-DeviceVersion object gives null here and so compares unequal; otherwise the
            // field comparison of == decides.
            DeviceVersion version = obj as DeviceVersion;
            if ((object)version == null)
                return false;

            return (this == version);
        }

        public override int GetHashCode()
        {
            // XORs exactly the fields that == compares, so equal versions get equal hashes.
            return (int)(m_Major ^ m_Minor ^ m_Build) ^ (int)m_BuildQuality ^ (int)m_Revision ^ (int)m_RevisionQuality ^ (int)m_SubRevision ^ (int)m_SubRevisionQuality;
        }

        /// <summary>
        /// Splits one part into a number and a quality. Plain digits set only i and leave q as
        /// passed in; otherwise the tag may precede or follow the digits, and "3b" and "b3" both
        /// give 3 with Beta. Returns false for an unknown tag, a mix such as "b2a1", or a number
        /// too large for uint.
        /// </summary>
        private bool separate(string src, ref uint i, ref ReleaseQuality q)
        {
            try
            {
                bool reverse = false;

                Match m = Regex.Match(src, "^([0-9]+)$");
                if (m.Success)
                {
                    i = uint.Parse(m.Groups[1].Value);
                    return true;
                }

                m = Regex.Match(src, "^([0-9]+)([a-zA-Z]+)$");
                if (m.Success)
                {
                    // Digits come first here, so the number is group 1 and the tag group 2; the
                    // flag swaps the group indexes below.
                    reverse = true;
                }
                else
                {
                    m = Regex.Match(src, "^([a-zA-Z]+)([0-9]+)$");
                    if (m.Success)
                    {
                        reverse = false;
                    }
                    else return false;
                }

                i = uint.Parse(m.Groups[(reverse) ? 1 : 2].Value);
                string str = m.Groups[(reverse) ? 2 : 1].Value;
                // Tags match case-insensitively, and "hf" and "f" both mean Hotfix.
                if (str.Equals("a", StringComparison.InvariantCultureIgnoreCase))
                    q = ReleaseQuality.Alpha;
                else if (str.Equals("b", StringComparison.InvariantCultureIgnoreCase))
                    q = ReleaseQuality.Beta;
                else if (str.Equals("rc", StringComparison.InvariantCultureIgnoreCase))
                    q = ReleaseQuality.ReleaseCandidate;
                else if (str.Equals("r", StringComparison.InvariantCultureIgnoreCase))
                    q = ReleaseQuality.Release;
                else if (str.Equals("hf", StringComparison.InvariantCultureIgnoreCase))
                    q = ReleaseQuality.Hotfix;
                else if (str.Equals("f", StringComparison.InvariantCultureIgnoreCase))
                    q = ReleaseQuality.Hotfix;
                else
                    return false;
                return true;

            }
            catch { return false; }
        }

        /// <summary>
        /// Handles the two-tag revision form letters-digits-letters-digits, e.g. "b2a1" gives i1 =
        /// 2 with Beta and i2 = 1 with Alpha. An unknown tag in either position returns false, and
        /// the constructor then throws and resets everything.
        /// </summary>
        private bool separate2(string src, ref uint i1, ref ReleaseQuality q1, ref uint i2, ref ReleaseQuality q2)
        {
            try
            {

                Match m = Regex.Match(src, "^([0-9]+)$");
                if (m.Success)
                {
                    i1 = uint.Parse(m.Groups[1].Value);
                    return true;
                }

                m = Regex.Match(src, "^([a-zA-Z]+)([0-9]+)([a-zA-Z]+)([0-9]+)$");
                if (m.Success)
                {
                    i1 = uint.Parse(m.Groups[2].Value);

                    string t_str = m.Groups[1].Value;
                    if (t_str.Equals("a", StringComparison.InvariantCultureIgnoreCase))
                        q1 = ReleaseQuality.Alpha;
                    else if (t_str.Equals("b", StringComparison.InvariantCultureIgnoreCase))
                        q1 = ReleaseQuality.Beta;
                    else if (t_str.Equals("rc", StringComparison.InvariantCultureIgnoreCase))
                        q1 = ReleaseQuality.ReleaseCandidate;
                    else if (t_str.Equals("r", StringComparison.InvariantCultureIgnoreCase))
                        q1 = ReleaseQuality.Release;
                    else if (t_str.Equals("hf", StringComparison.InvariantCultureIgnoreCase))
                        q1 = ReleaseQuality.Hotfix;
                    else if (t_str.Equals("f", StringComparison.InvariantCultureIgnoreCase))
                        q1 = ReleaseQuality.Hotfix;
                    else
                        return false;


                    // The second tag precedes the second number, so group 4 is the number and
                    // group 3 the tag.
                    i2 = uint.Parse(m.Groups[4].Value);

                    t_str = m.Groups[3].Value;
                    if (t_str.Equals("a", StringComparison.InvariantCultureIgnoreCase))
                        q2 = ReleaseQuality.Alpha;
                    else if (t_str.Equals("b", StringComparison.InvariantCultureIgnoreCase))
                        q2 = ReleaseQuality.Beta;
                    else if (t_str.Equals("rc", StringComparison.InvariantCultureIgnoreCase))
                        q2 = ReleaseQuality.ReleaseCandidate;
                    else if (t_str.Equals("r", StringComparison.InvariantCultureIgnoreCase))
                        q2 = ReleaseQuality.Release;
                    else if (t_str.Equals("hf", StringComparison.InvariantCultureIgnoreCase))
                        q2 = ReleaseQuality.Hotfix;
                    else if (t_str.Equals("f", StringComparison.InvariantCultureIgnoreCase))
                        q2 = ReleaseQuality.Hotfix;
                    else
                        return false;

                    return true;
                }
                else return false;

            }
            catch { return false; }
        }

    }
}
