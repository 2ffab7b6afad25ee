// Stand-in for the suite's file-protection module (the one behind TrueSuite.FPLGUIController.exe),
// which cannot be had here: it reads each user's locked items from a plain list. See the README.
using System.Collections.Generic;
using System.IO;
using System.Linq;

using TrueSuite.Util;

namespace TrueSuite.FPL
{
    public class CFPLModule
    {
        private static CFPLModule m_objInstance = null;

        public static CFPLModule GetInstance()
        {
            if (m_objInstance == null)
            {
                m_objInstance = new CFPLModule();
            }
            return m_objInstance;
        }

        /// <summary>
        /// The items are the lines of &lt;domain&gt;_&lt;user&gt;.txt in the previous version's data
        /// folder, one path a line. Returns 1 when there is at least one, else 0 and no items.
        /// </summary>
        public int GetLockedItemsForUser(string strUserName, string strDomainName, out List<string> lstItems)
        {
            lstItems = new List<string>();
            string strDataPath = "";
            if (new CRouteServices().GetTS4DataDirPath(out strDataPath))
            {
                string strListPath = strDataPath + strDomainName + "_" + strUserName + ".txt";
                if (File.Exists(strListPath))
                {
                    lstItems.AddRange(File.ReadAllLines(strListPath).Where(s => s.Trim().Length > 0));
                }
            }
            return (lstItems.Count > 0) ? 1 : 0;
        }
    }
}
