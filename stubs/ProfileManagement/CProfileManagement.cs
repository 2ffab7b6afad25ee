// Stand-in for the suite's profile manager, which cannot be had here: with no profile of the
// previous version to convert, it records that the current user's profile is upgraded. See the
// README.
using System;

using TrueSuite.Util;

using TSLogAdapter;

namespace ProfileManagement
{
    public class CProfileManagement
    {
        private static CProfileManagement m_objInstance = null;

        public static CProfileManagement GetInstance()
        {
            if (m_objInstance == null)
            {
                m_objInstance = new CProfileManagement();
            }
            return m_objInstance;
        }

        /// <summary>
        /// Writes the DWORD ProfileUpgraded = 1 under HKCU\Software\RenviNia\TrueSuite, creating
        /// the key first.
        /// </summary>
        public void UpgradeUserProfile()
        {
            TSLogNet objLogger = new TSLogNet("TrueSuiteUpgrade");
            CRegistryServices RegSrvc = new CRegistryServices();
            RegSrvc.CreatRegistrySubKey(Convert.ToInt32(RegistryRootKeys.HKCU), "Software", "RenviNia");
            RegSrvc.CreatRegistrySubKey(Convert.ToInt32(RegistryRootKeys.HKCU), "Software\\RenviNia", "TrueSuite");
            RegSrvc.SetValue(Convert.ToInt32(RegistryRootKeys.HKCU), @"Software\RenviNia\TrueSuite", "ProfileUpgraded", 1);
            objLogger.Trace("CProfileManagement::UpgradeUserProfile()", "ProfileUpgraded = 1");
        }
    }
}
