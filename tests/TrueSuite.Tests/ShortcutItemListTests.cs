/*
 * Writes a Shortcuts.xml into the install folder's Shortcuts folder, builds ShortcutItemList on
 * it, and checks what reaches the device store through TrueAPI.
 */
using System;
using System.IO;
using System.Linq;

using TrueSuite.Data;
using Xunit;

namespace TrueSuite.Tests
{
    public class ShortcutItemListTests : TestHome
    {
        private void WriteShortcutsXml(string text)
        {
            Directory.CreateDirectory(Home + "Shortcuts");
            File.WriteAllText(Home + "Shortcuts\\Shortcuts.xml", text);
        }

        [Fact]
        public void ShortcutsXmlReachesTheDeviceOnceAsPreloadedNeutralShortcuts()
        {
            string news = NewUri(), bank = NewUri();
            // The element names follow ShortcutItem's serialized properties; the uri goes in as
            // UriString because Uri itself is XmlIgnore.
            WriteShortcutsXml("<ArrayOfShortcutItem>"
                + "<ShortcutItem><UriString>" + news + "</UriString><Title>News</Title><Kind>NewsMedia</Kind></ShortcutItem>"
                + "<ShortcutItem><UriString>" + bank + "</UriString><Title>Bank</Title><Kind>Finance</Kind></ShortcutItem>"
                + "</ArrayOfShortcutItem>");

            ShortcutItemList list = new ShortcutItemList(new TrueAPI());
            // The constructor alone leaves the list empty; items only arrive through
            // LoadShortcuts.
            Assert.Empty(list);
            // A second list on the same file must not store the shortcuts again. The title check
            // below would then see four titles instead of two.
            new ShortcutItemList(new TrueAPI());

            TrueAPI api = new TrueAPI();
            // A fresh TrueAPI lists both as neutral, meaning no RegionsIncluded, keyed by Uri and
            // carrying the Kind from the file.
            Assert.Equal(ShortcutKind.NewsMedia, api._existingNeutralShortcuts[new Uri(news)]);
            Assert.Equal(ShortcutKind.Finance, api._existingNeutralShortcuts[new Uri(bank)]);
            api.LoadShortcuts(list);
            ShortcutItem[] loaded = list.Where(i => i.UriString == news || i.UriString == bank).ToArray();
            Assert.Equal(new[] { "News", "Bank" }, loaded.Select(i => i.Title));
            Assert.All(loaded, i => Assert.True(i.Preloaded));
        }

        [Fact]
        public void UnreadableShortcutsXmlAddsNothing()
        {
            // The XML is cut off, so it cannot be read; building the list must neither throw nor
            // add to the neutral shortcuts.
            WriteShortcutsXml("<ArrayOfShortcutItem><ShortcutItem>");
            TrueAPI api = new TrueAPI();
            int count = api._existingNeutralShortcuts.Count;

            new ShortcutItemList(api);

            Assert.Equal(count, api._existingNeutralShortcuts.Count);
        }
    }
}
