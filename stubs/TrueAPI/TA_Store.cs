// Stand-in for the fingerprint device's API (the maker's TrueAPIAdapter layer), which cannot be
// had here: the device's store, one per process and shared by every context opened on it, with
// its shortcuts, its one identity and that identity's cards and macros. See the README.
using System;
using System.Collections.Generic;
using System.Linq;

using TrueSuite.Util;

namespace TrueAPIAdapter
{
    internal static class TA_Store
    {
        internal static readonly List<TA_Shortcut> Shortcuts = new List<TA_Shortcut>();
        internal static readonly List<TA_Card> Cards = new List<TA_Card>();
        internal static readonly List<TA_Macro> Macros = new List<TA_Macro>();
        internal static readonly TA_Identity Identity = new TA_Identity();
        internal static int LastRefNum = 0;

        internal static TA_Error Remove<T>(List<T> items, T item)
        {
            return items.Remove(item) ? TA_Error.TA_OK : TA_Error.TA_ERR_NOT_FOUND;
        }
    }

    /// <summary>
    /// A walk that TA_First starts over the items as they are then, and TA_Next goes on with.
    /// </summary>
    internal class TA_Walk<T> where T : class
    {
        private List<T> m_lstItems = new List<T>();
        private int m_iNext = 0;

        internal TA_Error Step(TA_Choice_Kind choice, IEnumerable<T> items, ref T item)
        {
            if (choice == TA_Choice_Kind.TA_First)
            {
                m_lstItems = new List<T>(items);
                m_iNext = 0;
            }
            if (m_iNext >= m_lstItems.Count)
            {
                item = null;
                return TA_Error.TA_ERR_NO_MORE_ITEMS;
            }
            item = m_lstItems[m_iNext++];
            return TA_Error.TA_OK;
        }
    }

    /// <summary>
    /// The properties that one thing in the store keeps.
    /// </summary>
    public abstract class TA_Item<TProperty>
    {
        private readonly Dictionary<TProperty, TA_Property> m_dictProperties = new Dictionary<TProperty, TA_Property>();

        /// <summary>
        /// A property that was never set gives an error and null.
        /// </summary>
        internal TA_Error GetProperty(TProperty property, ref TA_Property value)
        {
            return m_dictProperties.TryGetValue(property, out value) ? TA_Error.TA_OK : TA_Error.TA_ERR_NOT_FOUND;
        }

        internal TA_Error SetProperty(TProperty property, TA_Property value)
        {
            m_dictProperties[property] = value;
            return TA_Error.TA_OK;
        }
    }

    public class TA_Context : TA_Item<TA_API_Context_Property>, IDisposable
    {
        private readonly TA_Walk<TA_Identity> m_identityWalk = new TA_Walk<TA_Identity>();
        private readonly TA_Walk<TA_Shortcut> m_shortcutWalk = new TA_Walk<TA_Shortcut>();

        public TA_Error TA_GetIdentity(TA_Choice_Kind choice, ref TA_Identity identity)
        {
            return m_identityWalk.Step(choice, new TA_Identity[] { TA_Store.Identity }, ref identity);
        }

        public TA_Error TA_SetProperty(TA_API_Context_Property property, TA_Property value)
        {
            return SetProperty(property, value);
        }

        public TA_Error TA_CreateShortcut(ref TA_Shortcut shortcut)
        {
            shortcut = new TA_Shortcut();
            TA_Store.Shortcuts.Add(shortcut);
            return TA_Error.TA_OK;
        }

        /// <summary>
        /// An empty region walks the language-neutral shortcuts; a region name walks those that
        /// are shown in that region.
        /// </summary>
        public TA_Error TA_GetShortcut(string region, TA_Choice_Kind choice, ref TA_Shortcut shortcut)
        {
            return m_shortcutWalk.Step(choice, TA_Store.Shortcuts.Where(s => s.IsShownIn(region)), ref shortcut);
        }

        /// <summary>
        /// The store outlives the context, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class TA_Shortcut : TA_Item<TA_Shortcut_Property>
    {
        public TA_Error TA_Shortcut_GetProperty(TA_Shortcut_Property property, ref TA_Property value)
        {
            return GetProperty(property, ref value);
        }

        public TA_Error TA_Shortcut_SetProperty(TA_Shortcut_Property property, TA_Property value)
        {
            return SetProperty(property, value);
        }

        public TA_Error TA_Shortcut_Delete()
        {
            return TA_Store.Remove(TA_Store.Shortcuts, this);
        }

        /// <summary>
        /// A shortcut with no RegionsIncluded is language-neutral and shown in every region that
        /// its RegionsExcluded does not name. The lists are comma-separated region names.
        /// </summary>
        internal bool IsShownIn(string region)
        {
            string[] included = RegionNames(TA_Shortcut_Property.TA_Shortcut_Prop_RegionsIncluded);
            if (region.Length == 0)
            {
                return included.Length == 0;
            }
            return (included.Length == 0 || included.Contains(region, StringComparer.OrdinalIgnoreCase))
                && !RegionNames(TA_Shortcut_Property.TA_Shortcut_Prop_RegionsExcluded).Contains(region, StringComparer.OrdinalIgnoreCase);
        }

        private string[] RegionNames(TA_Shortcut_Property property)
        {
            TA_Property value = null;
            GetProperty(property, ref value);
            string names = value;
            return (names ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        }
    }

    public class TA_Identity : TA_Item<TA_Identity_Property>
    {
        private readonly TA_Walk<TA_Macro> m_macroWalk = new TA_Walk<TA_Macro>();
        private readonly TA_Walk<TA_Card> m_cardWalk = new TA_Walk<TA_Card>();

        /// <summary>
        /// TA_Finger_Any, the only finger there is to ask for, walks every macro.
        /// </summary>
        public TA_Error TA_Id_GetMacro(TA_Finger finger, TA_Choice_Kind choice, ref TA_Macro macro)
        {
            return m_macroWalk.Step(choice, TA_Store.Macros, ref macro);
        }

        public TA_Error TA_Id_CreateMacro(FingerType finger, ref TA_Macro macro)
        {
            macro = new TA_Macro();
            macro.SetProperty(TA_Macro_Property.TA_Macro_Prop_Finger, (TA_Property)(uint)finger);
            TA_Store.Macros.Add(macro);
            return TA_Error.TA_OK;
        }

        public TA_Error TA_Id_CreateCard(TA_String domain, TA_Card_Kind kind, ref TA_Card card)
        {
            card = new TA_Card(domain.ToString(), ++TA_Store.LastRefNum);
            TA_Store.Cards.Add(card);
            return TA_Error.TA_OK;
        }

        /// <summary>
        /// Walks the cards that were made for the domain.
        /// </summary>
        public TA_Error TA_Id_GetCard(TA_Choice_Kind choice, TA_Card_Kind kind, TA_String domain, ref TA_Card card)
        {
            return m_cardWalk.Step(choice, TA_Store.Cards.Where(c => c.Domain == domain.ToString()), ref card);
        }

        public TA_Error TA_Id_GetCardByRefNum(int refNum, ref TA_Card card)
        {
            card = TA_Store.Cards.Find(c => c.RefNum == refNum);
            return (card == null) ? TA_Error.TA_ERR_NOT_FOUND : TA_Error.TA_OK;
        }

        public TA_Error TA_Id_GetProperty(TA_Identity_Property property, ref TA_Property value)
        {
            return GetProperty(property, ref value);
        }
    }

    /// <summary>
    /// A card keeps its values at every secure level alike: there is no one to ask for them.
    /// </summary>
    public class TA_Card : TA_Item<TA_Card_Property>
    {
        internal readonly string Domain;
        internal readonly int RefNum;

        internal TA_Card(string domain, int refNum)
        {
            Domain = domain;
            RefNum = refNum;
            SetProperty(TA_Card_Property.TA_Card_Prop_RefNum, (TA_Property)(long)refNum);
        }

        public TA_Error TA_Card_GetProperty(TA_Card_Property property, ref TA_Property value)
        {
            return GetProperty(property, ref value);
        }

        public TA_Error TA_Card_SetProperty(TA_Card_Property property, TA_Secure_Level level, TA_Property value)
        {
            return SetProperty(property, value);
        }

        public TA_Error TA_Card_Delete()
        {
            return TA_Store.Remove(TA_Store.Cards, this);
        }
    }

    public class TA_Macro : TA_Item<TA_Macro_Property>
    {
        public TA_Error TA_Macro_GetProperty(TA_Macro_Property property, ref TA_Property value)
        {
            return GetProperty(property, ref value);
        }

        public TA_Error TA_Macro_SetProperty(TA_Macro_Property property, TA_Property value)
        {
            return SetProperty(property, value);
        }

        public TA_Error TA_Macro_Delete()
        {
            return TA_Store.Remove(TA_Store.Macros, this);
        }
    }
}

namespace TrueAPIPrivateAdapter
{
    using TrueAPIAdapter;

    /// <summary>
    /// The private side of an identity, through which its properties are set.
    /// </summary>
    public class TAP_Identity
    {
        private readonly TA_Identity m_identity;

        public TAP_Identity(TA_Identity identity)
        {
            m_identity = identity;
        }

        public TA_Error TA_Id_SetProperty(TA_Identity_Property property, TA_Secure_Level level, TA_Property value)
        {
            return m_identity.SetProperty(property, value);
        }

        public static explicit operator TA_Identity(TAP_Identity tapIdentity)
        {
            return tapIdentity.m_identity;
        }
    }
}
