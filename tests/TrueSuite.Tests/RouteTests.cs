/*
 * Checks how CRouteServices derives folders from the TBA_HOME install folder that TestHome writes
 * under HKLM. The derived folders are reported only once they exist on disk, and the path is set
 * to "" when they are not.
 */
using System.IO;

using Microsoft.Win32;
using TrueSuite.Util;
using Xunit;

namespace TrueSuite.Tests
{
    public class RouteTests : TestHome
    {
        private readonly CRouteServices m_Route = new CRouteServices();

        [Fact]
        public void FoldersComeFromTheInstallFolderOnlyWhenTheyExist()
        {
            string strPath;
            Assert.True(m_Route.GetInstallDirPath(out strPath));
            // Home ends with a directory separator, so Home + "Shortcuts" is the shortcut folder
            // checked below.
            Assert.Equal(Home, strPath);
            Assert.False(m_Route.GetShortcutDirPath(out strPath));
            Assert.Equal("", strPath);
            Assert.False(m_Route.GetTS4DataDirPath(out strPath));

            Directory.CreateDirectory(Home + "Shortcuts");
            Directory.CreateDirectory(Path.Combine(Home, "wocaffe", "dmjadafq"));
            Assert.True(m_Route.GetShortcutDirPath(out strPath));
            Assert.Equal(Home + "Shortcuts", strPath);
            Assert.True(m_Route.GetTS4DataDirPath(out strPath));
            // The data folder comes back with a trailing backslash; CFPLModule appends its list
            // file name straight onto it.
            Assert.Equal(Home + "wocaffe\\dmjadafq\\", strPath);
        }

        [Fact]
        public void NoInstallFolderWithoutTBAHome()
        {
            // With TBA_HOME removed there is no install folder, so the shortcut folder fails too,
            // even though the lookup is otherwise unchanged.
            Registry.LocalMachine.OpenSubKey(@"SOFTWARE\RenviNia\TrueSuite", true).DeleteValue("TBA_HOME");

            string strPath;
            Assert.False(m_Route.GetInstallDirPath(out strPath));
            Assert.False(m_Route.GetShortcutDirPath(out strPath));
            Assert.Equal("", strPath);
        }
    }
}
