using System;
using System.Globalization;
using System.IO;

using Microsoft.Win32;
using Xunit;

// The tests share the device stand-in's store and the registry, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrueSuite.Tests
{
    /// <summary>
    /// A fresh install folder named by TBA_HOME, HKCU\Software in place, and the en-US UI culture
    /// that TrueAPI builds its RegionInfo from.
    /// </summary>
    public abstract class TestHome
    {
        protected const string TrueSuiteKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\RenviNia\TrueSuite";

        protected readonly string Home;

        protected TestHome()
        {
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            Home = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Home);
            Registry.SetValue(TrueSuiteKey, "TBA_HOME", Home);
            Registry.CurrentUser.CreateSubKey("Software").Close();
        }

        /// <summary>
        /// A uri of its own, so that a test finds its shortcuts among all those in the store.
        /// </summary>
        protected static string NewUri()
        {
            return "http://" + Guid.NewGuid().ToString("N") + ".example.com/";
        }
    }
}
