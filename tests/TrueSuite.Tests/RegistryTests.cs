/*
 * Exercises CRegistryServices against the real registry. Each test instance works under its own
 * GUID-named key and covers creating keys, writing and reading values, the answers for missing
 * values, subkey listing, value deletion, case-insensitive value names, and what happens on
 * missing keys and other root numbers.
 */
using System;

using Microsoft.Win32;
using TrueSuite.Util;
using Xunit;

namespace TrueSuite.Tests
{
    public class RegistryTests : TestHome
    {
        private readonly CRegistryServices m_RegSrvc = new CRegistryServices();
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a key name of its own; the
        /// "N" format gives 32 hex digits with no dashes.
        /// </summary>
        private readonly string m_strKey = Guid.NewGuid().ToString("N");

        /// <summary>
        /// The HKLM case writes under SOFTWARE, so it needs write access to HKLM, as the TestHome
        /// constructor already does.
        /// </summary>
        [Theory]
        [InlineData(RegistryRootKeys.HKCU, "Software")]
        [InlineData(RegistryRootKeys.HKLM, "SOFTWARE")]
        public void ValuesAreWrittenReadAndDeleted(RegistryRootKeys root, string parent)
        {
            int iRoot = Convert.ToInt32(root);
            string keyname = parent + "\\" + m_strKey;
            m_RegSrvc.CreatRegistrySubKey(iRoot, parent, m_strKey);
            // A single child key, so that GetSubKeyNames has exactly one name to return.
            m_RegSrvc.CreatRegistrySubKey(iRoot, keyname, "child");
            m_RegSrvc.SetValue(iRoot, keyname, "Count", 8);
            m_RegSrvc.SetValue(iRoot, keyname, "Name", "text");

            Assert.Equal(8, m_RegSrvc.GetValue(iRoot, keyname, "Count", RegistryValueKind.DWord));
            Assert.Equal("text", m_RegSrvc.GetValue(iRoot, keyname, "Name"));
            // A missing value reads as -1 when asked for as a DWord, and as "" in the string form
            // below.
            Assert.Equal(-1, m_RegSrvc.GetValue(iRoot, keyname, "Missing", RegistryValueKind.DWord));
            Assert.Equal("", m_RegSrvc.GetValue(iRoot, keyname, "Missing"));
            string[] subkeys;
            Assert.True(m_RegSrvc.GetSubKeyNames(iRoot, keyname, out subkeys));
            Assert.Equal(new[] { "child" }, subkeys);

            // Given a value name, DeleteRegistryKey removes that value; the next read finds it
            // missing and gives -1.
            m_RegSrvc.DeleteRegistryKey(iRoot, keyname, "Count");
            Assert.Equal(-1, m_RegSrvc.GetValue(iRoot, keyname, "Count", RegistryValueKind.DWord));
        }

        [Fact]
        public void WriteRegistryCreatesTheKeyThatReadRegistryReads()
        {
            // WriteRegistry takes the full path with the hive name and creates the key itself; no
            // CreatRegistrySubKey call comes first.
            m_RegSrvc.WriteRegistry(@"HKEY_CURRENT_USER\Software\" + m_strKey, "Version", "5");

            string value;
            m_RegSrvc.ReadRegistry(Convert.ToInt32(RegistryRootKeys.HKCU), @"Software\" + m_strKey, "Version", out value);
            Assert.Equal("5", value);
        }

        [Fact]
        public void ValueNamesMatchWhateverTheirCase()
        {
            m_RegSrvc.CreatRegistrySubKey(Convert.ToInt32(RegistryRootKeys.HKCU), "Software", m_strKey);
            m_RegSrvc.SetValue(Convert.ToInt32(RegistryRootKeys.HKCU), @"Software\" + m_strKey, "Version", "5");

            // The value is written as "Version" and read as "VERSION"; registry value names match
            // without regard to case.
            Assert.Equal("5", m_RegSrvc.GetValue(Convert.ToInt32(RegistryRootKeys.HKCU), @"Software\" + m_strKey, "VERSION"));
        }

        [Fact]
        public void MissingKeysAndOtherRootsGiveTheEmptyAnswers()
        {
            int iHKCU = Convert.ToInt32(RegistryRootKeys.HKCU);
            string keyname = @"Software\" + m_strKey;

            // SetValue never creates the key.
            m_RegSrvc.SetValue(iHKCU, keyname, "Count", 1);
            Assert.Null(Registry.CurrentUser.OpenSubKey(keyname));
            string value;
            m_RegSrvc.ReadRegistry(iHKCU, keyname, "Count", out value);
            Assert.Equal("", value);
            string[] subkeys;
            Assert.False(m_RegSrvc.GetSubKeyNames(iHKCU, keyname, out subkeys));

            // Once the key exists but has no subkeys, GetSubKeyNames still gives false. So false
            // means "no names", not only "no key".
            m_RegSrvc.CreatRegistrySubKey(iHKCU, "Software", m_strKey);
            Assert.False(m_RegSrvc.GetSubKeyNames(iHKCU, keyname, out subkeys));
            m_RegSrvc.ReadRegistry(iHKCU, keyname, "Count", out value);
            Assert.Equal("", value);
            // A root number not used elsewhere in these tests gives the same -1 as a missing
            // value.
            Assert.Equal(-1, m_RegSrvc.GetValue(3, keyname, "Count", RegistryValueKind.DWord));
        }
    }
}
