/*
 * Drives TrueAPI against the device store, which every TrueAPI in the process shares and which
 * outlives each test. The tests cover shortcuts with their region filtering and Hidden flag, cards
 * and their defaults, macros, and deletion. Because earlier tests leave items behind, each test
 * makes its own uris with NewUri and finds its items by uri. A fresh TrueAPI is often built to
 * show that values come back from the store, not from the object that set them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TrueAPIAdapter;
using TrueSuite.Data;
using TrueSuite.Util;
using Xunit;

namespace TrueSuite.Tests
{
    public class TrueAPITests : TestHome
    {
        private readonly TrueAPI m_API = new TrueAPI();

        private ShortcutItem AddShortcut(string title, string include = null, string exclude = null)
        {
            // Every added shortcut gets Kind Shopping, so reloaded Kinds can be compared. include
            // and exclude are comma-separated region names.
            ShortcutItem item = new ShortcutItem { UriString = NewUri(), Title = title, Kind = ShortcutKind.Shopping, IncludeRegionList = include, ExcludeRegionList = exclude };
            m_API.AddShortcut(item);
            return item;
        }

        private static ShortcutItem Find(ShortcutItemList list, ShortcutItem item)
        {
            // SingleOrDefault gives null when the shortcut is absent and throws if it appears
            // twice, so every lookup also checks for duplicates.
            return list.SingleOrDefault(i => i.Uri == item.Uri);
        }

        private ShortcutItemList LoadShortcuts(TrueAPI api)
        {
            ShortcutItemList list = new ShortcutItemList(api);
            api.LoadShortcuts(list);
            return list;
        }

        [Fact]
        public void ANewTrueAPIPicksUpMacrosAndNeutralShortcuts()
        {
            ShortcutItem neutral = AddShortcut("Neutral");
            ShortcutItem regional = AddShortcut("Regional", "US");
            m_API.CreateMacro(FingerType.LeftIndex, neutral);

            TrueAPI api = new TrueAPI();

            Assert.Contains(new KeyValuePair<string, FingerType>(neutral.UriString, FingerType.LeftIndex), api.Macros);
            Assert.Equal(ShortcutKind.Shopping, api._existingNeutralShortcuts[neutral.Uri]);
            // Only shortcuts with no RegionsIncluded count as neutral, so the "US" shortcut is
            // left out.
            Assert.False(api._existingNeutralShortcuts.ContainsKey(regional.Uri));
        }

        [Fact]
        public void RegionShortcutsAreListedWithTheirCardsAndMacroFinger()
        {
            // TestHome sets the en-US UI culture, so the region is US. "Shown" includes US.
            // "Excluded" has no include list, but its trimmed exclude list names US. "Elsewhere"
            // includes only FR.
            ShortcutItem shown = AddShortcut("Shown", "US,GB");
            ShortcutItem excluded = AddShortcut("Excluded", null, "FR, US");
            ShortcutItem elsewhere = AddShortcut("Elsewhere", "FR");
            int first = m_API.CreateCard(shown.Uri, "ann", "pw1");
            int second = m_API.CreateCard(shown.Uri, "bob", "pw2");
            m_API.CreateMacro(FingerType.RightThumb, shown);

            ShortcutItem item = Find(LoadShortcuts(new TrueAPI()), shown);
            Assert.Equal("Shown", item.Title);
            Assert.Equal(ShortcutKind.Shopping, item.Kind);
            Assert.Equal(shown.UniqueID, item.UniqueID);
            // The cards come back in creation order. With no card marked as default, the first one
            // is reported as the default.
            Assert.Equal(new[] { first, second }, item.CardIDs);
            Assert.Equal(first, item.DefaultCardRefNum);
            Assert.Equal(FingerType.RightThumb, item.MacroFinger);

            m_API.SetDefaultCard(second);
            ShortcutItemList list = LoadShortcuts(new TrueAPI());
            // After SetDefaultCard(second), a reload reports the second card as the default.
            Assert.Equal(second, Find(list, shown).DefaultCardRefNum);
            Assert.Null(Find(list, excluded));
            Assert.Null(Find(list, elsewhere));
        }

        [Fact]
        public void LoadingAgainKeepsOneItemAShortcutAndItsThumbnail()
        {
            ShortcutItem shortcut = AddShortcut("Once");
            ShortcutItemList list = LoadShortcuts(m_API);
            object thumbnail = new object();
            Find(list, shortcut).Thumbnail = thumbnail;

            // Loading again into the same list must update the existing item, not add a new one.
            // Find would throw on a second copy, and the thumbnail the view set would be lost.
            m_API.LoadShortcuts(list);

            Assert.Same(thumbnail, Find(list, shortcut).Thumbnail);
        }

        [Fact]
        public void RescanDropsDeletedCards()
        {
            ShortcutItem shortcut = AddShortcut("Rescan");
            int first = m_API.CreateCard(shortcut.Uri, "ann", "pw1");
            int second = m_API.CreateCard(shortcut.Uri, "bob", "pw2");
            ShortcutItemList list = LoadShortcuts(m_API);

            m_API.DeleteCard(first);
            // RescanShortcuts refreshes CardIDs in the list already loaded. Once the first card is
            // gone, the default falls to the second; once both are gone, CardIDs is empty and the
            // default is -1.
            m_API.RescanShortcuts(list);
            Assert.Equal(new[] { second }, Find(list, shortcut).CardIDs);
            Assert.Equal(second, Find(list, shortcut).DefaultCardRefNum);

            m_API.DeleteCard(second);
            m_API.RescanShortcuts(list);
            Assert.Empty(Find(list, shortcut).CardIDs);
            Assert.Equal(-1, Find(list, shortcut).DefaultCardRefNum);
        }

        [Fact]
        public void HiddenIsStoredOnTheShortcutAndReloaded()
        {
            ShortcutItem shortcut = AddShortcut("Hidden");

            m_API.SetShortcutHidden(shortcut.TrueAPIShortcut, true);

            TA_Property prop = null;
            shortcut.TrueAPIShortcut.TA_Shortcut_GetProperty(TA_Shortcut_Property.TA_Shortcut_Prop_Hidden, ref prop);
            // The Hidden property is stored so that its string form reads "True".
            Assert.Equal("True", (string)prop);
            Assert.True(Find(LoadShortcuts(new TrueAPI()), shortcut).Hidden);
        }

        [Fact]
        public void DeleteShortcutRemovesItAndItsCards()
        {
            ShortcutItem shortcut = AddShortcut("Deleted");
            int card = m_API.CreateCard(shortcut.Uri, "ann", "pw");
            ShortcutItem item = Find(LoadShortcuts(m_API), shortcut);

            // The first delete succeeds. The second returns false because the shortcut is no
            // longer in the store; deleting it also removed its card and its neutral entry.
            Assert.True(m_API.DeleteShortcut(item));

            Assert.Null(Find(LoadShortcuts(new TrueAPI()), shortcut));
            Assert.False(m_API._existingNeutralShortcuts.ContainsKey(shortcut.Uri));
            Assert.Equal("", m_API.GetCardUsername(card));
            Assert.False(m_API.DeleteShortcut(item));
        }

        [Fact]
        public void CardsKeepTheirValuesUntilDeleted()
        {
            Uri uri = new Uri(NewUri());
            int card = m_API.CreateCard(uri, "ann", "secret");
            Assert.Equal("ann", m_API.GetCardUsername(card));
            Assert.Equal("secret", m_API.GetCardPassword(card));
            Assert.False(m_API.IsDefaultCard(card));

            // An empty user name or a null password leaves that value as it was: "ann" stays after
            // the first call and "changed" after the second.
            m_API.UpdateCard(card, "", "changed");
            Assert.Equal("ann", m_API.GetCardUsername(card));
            Assert.Equal("changed", m_API.GetCardPassword(card));
            m_API.UpdateCard(card, "bob", null);
            Assert.Equal("bob", m_API.GetCardUsername(card));
            Assert.Equal("changed", m_API.GetCardPassword(card));

            m_API.SetDefaultCard(card);
            Assert.True(m_API.IsDefaultCard(card));

            m_API.DeleteCard(card);
            Assert.Equal("", m_API.GetCardUsername(card));
            Assert.False(m_API.IsDefaultCard(card));
        }

        [Fact]
        public void NoCardIsLookedUpForMinusOne()
        {
            // -1 is the DefaultCardRefNum of a shortcut with no card; it gives "" and false, as a
            // deleted card does.
            Assert.Equal("", m_API.GetCardUsername(-1));
            Assert.Equal("", m_API.GetCardPassword(-1));
            Assert.False(m_API.IsDefaultCard(-1));
        }

        [Fact]
        public void MacrosCombineTheirFingersAndAreUpdatedAndDeleted()
        {
            // The macros take their card number from the item's DefaultCardRefNum, here 4.
            ShortcutItem item = new ShortcutItem { UriString = NewUri(), DefaultCardRefNum = 4 };
            Assert.True(m_API.CreateMacro(FingerType.LeftThumb, item));
            Assert.True(m_API.CreateMacro(FingerType.RightRing, item));
            // Two macros on one uri combine their fingers with a bitwise OR; a uri with no macro
            // gives FingerType.Invalid.
            Assert.Equal(FingerType.LeftThumb | FingerType.RightRing, m_API.MacroFinger(item.UriString));
            Assert.Equal(FingerType.Invalid, m_API.MacroFinger(NewUri()));
            Assert.Equal(new long[] { 4, 4 }, MacroCardRefNums(item));

            // UpdateMacro sets the card number on every macro of the uri, so both 4s become 9.
            m_API.UpdateMacro(item.Uri, 9);
            Assert.Equal(new long[] { 9, 9 }, MacroCardRefNums(item));

            // Only the LeftThumb macro is removed; a fresh TrueAPI still finds the RightRing one.
            m_API.DeleteMacro(FingerType.LeftThumb, item.Uri);
            Assert.Equal(FingerType.RightRing, new TrueAPI().MacroFinger(item.UriString));
        }

        /// <summary>
        /// The card numbers of the macros on the item's uri, read from the device.
        /// </summary>
        private static IEnumerable<long> MacroCardRefNums(ShortcutItem item)
        {
            TA_Context context = null;
            TA_Identity identity = null;
            TA_Macro macro = null;
            TA_TrueAPI.TA_Init(TA_TrueAPI._TA_CERTIFICATE_DEFAULT, "test", ref context);
            context.TA_GetIdentity(TA_Choice_Kind.TA_First, ref identity);
            List<long> refNums = new List<long>();
            // The cast to bool is true on any error code, so the walk stops at
            // TA_ERR_NO_MORE_ITEMS after TA_First and then TA_Next have visited every macro.
            for (TA_Error rc = identity.TA_Id_GetMacro(TA_Finger.TA_Finger_Any, TA_Choice_Kind.TA_First, ref macro); !(bool)rc;
                rc = identity.TA_Id_GetMacro(TA_Finger.TA_Finger_Any, TA_Choice_Kind.TA_Next, ref macro))
            {
                TA_Property action = null, refNum = null;
                macro.TA_Macro_GetProperty(TA_Macro_Property.TA_Macro_Prop_Action, ref action);
                macro.TA_Macro_GetProperty(TA_Macro_Property.TA_Macro_Prop_CardRefNum, ref refNum);
                // Macros of every uri share the store, so only those whose Action is this item's
                // uri are kept.
                if ((string)action == item.UriString)
                {
                    // TA_Property has no conversion to long, so the raw first element is converted
                    // instead.
                    refNums.Add(Convert.ToInt64(refNum.m_TA_PropData[0]));
                }
            }
            return refNums;
        }
    }
}
