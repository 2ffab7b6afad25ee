/*
 * Resolves program folders from the install directory stored in the TBA_HOME value under the
 * product's HKLM key. GetInstallDirPath reads that value. The other two methods call it, append a
 * fixed subfolder name and succeed only if the resulting directory exists. Each method reports
 * success through its bool result and leaves the out path as an empty string on failure.
 */
using System.IO;

using Microsoft.Win32;

namespace TrueSuite.Util
{
    public class CRouteServices
    {
        public CRouteServices()
        {
        }

        public bool GetInstallDirPath(out string strPath)
        {
            bool bStatus = false;

            strPath = "";

            RegistryKey pathKey = Registry.LocalMachine;
            string strPathKey = "SOFTWARE\\Renvinia\\TrueSuite";
            string strPathValue = "TBA_HOME";
            RegistryKey pathProKey = pathKey.OpenSubKey(strPathKey);
            // The using block disposes the opened key. OpenSubKey returns null when the key is
            // absent, which leaves the result false.
            using (pathProKey)
            if (pathProKey != null)
            {
                object objPathVal = pathProKey.GetValue(strPathValue);
                if (objPathVal != null)
                {
                    strPath = objPathVal.ToString();
                    bStatus = true;
                }
            }

            return bStatus;
        }

        public bool GetShortcutDirPath(out string strPath)
        {
            bool bStatus = false;

            strPath = "";

            string strValue = "";
            bStatus = GetInstallDirPath(out strValue);

            if (bStatus == true)
            {
                bStatus = false;

                // The folder name is appended with no separator, so the stored install path must
                // already end with one; for example C:\TS\ yields C:\TS\Shortcuts.
                strValue += "Shortcuts";

                if (Directory.Exists(strValue) == true)
                {

                    strPath = strValue;
                    bStatus = true;
                }
            }
     
            return bStatus;
        }

        public bool GetTS4DataDirPath(out string strPath)
        {
            bool bStatus = false;

            strPath = "";

            string strValue = "";
            bStatus = GetInstallDirPath(out strValue);

            if (bStatus == true)
            {
                bStatus = false;

                // Same pattern as GetShortcutDirPath, except that this suffix carries its own
                // trailing separator.
                strValue += "wocaffe\\dmjadafq\\";

                if (Directory.Exists(strValue) == true)
                {

                    strPath = strValue;
                    bStatus = true;
                }
            }

            return bStatus;
        }
    }
}
