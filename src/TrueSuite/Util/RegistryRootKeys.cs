/*
 * Numbers the three registry roots; MainWindow converts them to ints for CRegistryServices.
 */
using Microsoft.Win32;

using TSLogAdapter;

using TrueSuite.Data;

namespace TrueSuite.Util
{
    public enum RegistryRootKeys
    {
          HKLM=0,
          HKCU=1,
          HKCR=2      
    }
}
