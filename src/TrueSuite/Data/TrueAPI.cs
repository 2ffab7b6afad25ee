/*
 * Wraps a native identity and credential store behind one object. The constructor opens a context,
 * picks the first identity, caches that identity's finger macros and the Uris of the
 * language-neutral shortcuts, and sets three context properties. Callers then load or rescan
 * shortcuts for the current UI region into a ShortcutItemList. Each shortcut is linked to login
 * cards found by host name, and callers can create, update and delete shortcuts, cards and macros.
 * Every native call returns a TA_Error that goes through Success, which logs failures and turns
 * them into a bool; most methods keep going after a failed call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

//Certificate
using System.Security.Cryptography;
using System.Security;
using System.Security.Cryptography.X509Certificates;

using System.Windows;

using TrueAPIAdapter;
using TrueSuite.Util;
using TSLogAdapter;

namespace TrueSuite.Data
{
    /// <summary>
    /// All methods dereference _Context and _Identity without null checks, so they depend on the
    /// constructor having opened the context and found an identity, and on ReleaseContext not
    /// having been called yet.
    /// </summary>
    public class TrueAPI
    {
        #region CME-1463  Log tool needs to be supported for AWP
        /// <summary>
        /// Trace logger shared by every method; Success also writes each failed native call here
        /// with the error text and the caller's label.
        /// </summary>
        TSLogNet m_objLogger;
        #endregion


        TA_Context _Context;
        TA_Identity _Identity;
        
        /// <summary>
        /// Pairs of macro action (a launch Uri string) and finger, filled by LoadMacros and
        /// appended to by CreateMacro; one Uri may appear several times with different fingers.
        /// </summary>
        List<KeyValuePair<string, FingerType>> _macros = new List<KeyValuePair<string, FingerType>>();
        /// <summary>
        /// Launch Uri to kind for shortcuts stored with an empty region name; ReconcileShortcut
        /// checks it before creating a shortcut so an existing one is not added again.
        /// </summary>
        public Dictionary<Uri, ShortcutKind> _existingNeutralShortcuts = new Dictionary<Uri, ShortcutKind>();
        /// <summary>
        /// Launch Uri to the first ShortcutItem registered for it by AddShortcut(list, shortcut);
        /// later items with the same Uri do not replace the entry.
        /// </summary>
        Dictionary<Uri, ShortcutItem> _existingShortcuts = new Dictionary<Uri, ShortcutItem>();
        Dictionary<int, TA_Card> _cards = new Dictionary<int, TA_Card>();

        /// <summary>
        /// Order matters: macros and neutral shortcuts can only be read once the identity exists.
        /// If TA_Init or TA_GetIdentity fails, the failure is only logged and the object is still
        /// built, with a null context or identity.
        /// </summary>
        public TrueAPI()
        {
            #region CME-1463  Log tool needs to be supported for AWP
            m_objLogger = new TSLogNet("TrueSuiteUpgrade");
            m_objLogger.Trace("------------Enter TrueAPI()------------");
            #endregion

            _Context = null;
            _Identity = null;

			// Will bring up a dialog the first time
            #region CME-1463  Log tool needs to be supported for AWP
            m_objLogger.Trace("Bef TA_TrueAPI.TA_Init() in TrueAPI()");
            #endregion

            // Opens the context with the default certificate and fills _Context through the ref
            // argument.
            TA_Error rc = TA_TrueAPI.TA_Init(TA_TrueAPI._TA_CERTIFICATE_DEFAULT, "RenviNia TrueSuite", ref _Context);

            #region CME-1463  Log tool needs to be supported for AWP
            m_objLogger.Trace("Aft TA_TrueAPI.TA_Init() in TrueAPI()");
            #endregion

            if (Success(rc, "TrueAPI()"))
            {
                // Takes the first identity found (TA_First); the other identities are never
                // enumerated.
                rc = _Context.TA_GetIdentity(TA_Choice_Kind.TA_First, ref _Identity);
                if (Success(rc, "GetIdentity()"))
                {
                    // Both loaders need _Identity or _Context, so they run only inside the two
                    // success checks.
                    LoadMacros();
                    LoadExistingLanguageNeutralShortcuts();

                    // propOff carries 0 for the two auto-start settings.
                    TA_Property propOff = (TA_Property)0u;

                    // Both properties get 0, which turns off the auto-install-inhibited and
                    // auto-launch-on-logon settings.
                    _Context.TA_SetProperty(TA_API_Context_Property.TA_Prop_AutoInstInhibited, propOff);
                    _Context.TA_SetProperty(TA_API_Context_Property.TA_Prop_AutoLaunchOnLogon, propOff);

                    // propOn carries 1 to turn the bubble-as-PIN setting on. The results of these
                    // three calls are not checked.
                    TA_Property propOn = (TA_Property)1u;

                    _Context.TA_SetProperty(TA_API_Context_Property.TA_Prop_EnableBubbleAsPIN, propOn);
                }
            }

            #region CME-1463  Log tool needs to be supported for AWP
            m_objLogger.Trace("------------Leave TrueAPI()------------");
            #endregion
        }

        /// <summary>
        /// Disposes the context if ReleaseContext has not already done so and set the field to
        /// null.
        /// </summary>
        ~TrueAPI()
        {
            if (_Context != null)
            {
                _Context.Dispose();
            }
        }

        public List<KeyValuePair<string, FingerType>> Macros
        {
            get { return _macros; }
        }

        /// <summary>
        /// ORs together the fingers of every cached macro whose action matches url exactly,
        /// starting from FingerType.Invalid. A url with no macro returns Invalid, and a url with
        /// macros on two fingers returns both finger values combined.
        /// </summary>
        public FingerType MacroFinger(string url)
        {
            FingerType finger = FingerType.Invalid;
            foreach (KeyValuePair<string, FingerType> pair in _macros)
            {
                if (pair.Key == url)
                {
                    finger |= pair.Value;
                }
            }
            return finger;
        }

        /// <summary>
        /// Goes through the identity's macros for any finger, first then next. Any non-OK code ends
        /// the loop, whether it marks the end of the list or a real failure. A macro whose finger
        /// or action property cannot be read is skipped, and the loop carries on to the next one.
        /// </summary>
        void LoadMacros()
        {
            TA_Macro macro = null;
            TA_Error rc = _Identity.TA_Id_GetMacro(TA_Finger.TA_Finger_Any, TA_Choice_Kind.TA_First, ref macro);
            while (Success(rc, "LoadMacros/TA_Id_GetMacro()"))
            {
                TA_Property fingerProp = null;
                TA_Property actionProp = null;
                // Because of short-circuit &&, the action property is read only after the finger
                // property was read successfully.
                if (Success(macro.TA_Macro_GetProperty(TA_Macro_Property.TA_Macro_Prop_Finger, ref fingerProp), "TA_Macro_Prop_Finger/TA_Macro_GetProperty()")
                        && Success(macro.TA_Macro_GetProperty(TA_Macro_Property.TA_Macro_Prop_Action, ref actionProp), "TA_Macro_Prop_Action/TA_Macro_GetProperty()"))
                {
                    string action = actionProp;
                    // The implicit TA_Property conversions give the finger number and the action
                    // string; the number is cast straight to FingerType.
                    uint fp = fingerProp;
                    FingerType finger = (FingerType)fp;
                    _macros.Add(new KeyValuePair<string, FingerType>(action, finger));
                }
                rc = _Identity.TA_Id_GetMacro(TA_Finger.TA_Finger_Any, TA_Choice_Kind.TA_Next, ref macro);
            }
        }

        /// <summary>
        /// Fills list with the shortcuts for the region of the current UI culture. Each shortcut is
        /// handled on its own, so one that throws, for example because of an unparsable Uri, is
        /// logged and skipped, and the rest are still loaded.
        /// </summary>
        public void LoadShortcuts(ShortcutItemList list)
        {
            #region CME-1463  Log tool needs to be supported for AWP
            m_objLogger.Trace("------------Enter LoadShortcuts()------------");
            #endregion

            TA_Shortcut shortcut = null;
            // RegionInfo built from the UI culture's LCID; for an en-US culture its Name is "US",
            // and that two-letter code selects the shortcuts.
            RegionInfo ri = new RegionInfo(CultureInfo.CurrentUICulture.LCID);

			// We don't have a shortcut7.x, the shortcut7.2 will search shortcut6's
			// path automatically
			// CME-898 Implemented correctly
            #region CME-1463  Log tool needs to be supported for AWP
            m_objLogger.Trace("Bef TA_GetShortcut() in LoadShortcuts() : TA_Choice_Kind.TA_First");
            #endregion

            TA_Error rc = _Context.TA_GetShortcut(ri.Name, TA_Choice_Kind.TA_First, ref shortcut);

            #region CME-1463  Log tool needs to be supported for AWP
            m_objLogger.Trace("Aft TA_GetShortcut() in LoadShortcuts() : TA_Choice_Kind.TA_First");
            #endregion

            while (Success(rc, "LoadShortcuts/TA_GetShortcut()"))
            {
                try
                {
                    #region CME-1463  Log tool needs to be supported for AWP
                    m_objLogger.Trace("Bef AddShortcut() in LoadShortcuts()");
                    #endregion

                    AddShortcut(list, shortcut);

                    #region CME-1463  Log tool needs to be supported for AWP
                    m_objLogger.Trace("Aft AddShortcut() in LoadShortcuts()");
                    #endregion
                }
                catch (Exception e)
                {
					#region CME-1463  Log tool needs to be supported for AWP
                    m_objLogger.Trace(e.Message);
                    #endregion
                }

                #region CME-1463  Log tool needs to be supported for AWP
                m_objLogger.Trace("Bef TA_GetShortcut() in LoadShortcuts() : TA_Choice_Kind.TA_Next");
                #endregion

                rc = _Context.TA_GetShortcut(ri.Name, TA_Choice_Kind.TA_Next, ref shortcut);

                #region CME-1463  Log tool needs to be supported for AWP
                m_objLogger.Trace("Aft TA_GetShortcut() in LoadShortcuts() : TA_Choice_Kind.TA_Next");
                #endregion
            }

            #region CME-1463  Log tool needs to be supported for AWP
            m_objLogger.Trace("------------Leave LoadShortcuts()------------");
            #endregion
        }

        /// <summary>
        /// Builds a ShortcutItem from one stored shortcut and merges it into list. Unlike the
        /// public AddShortcut(item), it creates nothing in the store. The only store write is a new
        /// UniqueID when none is set. Throws if the launch or login Uri is missing or cannot be
        /// parsed; callers catch this.
        /// </summary>
        void AddShortcut(ShortcutItemList list, TA_Shortcut shortcut)
        {
            string launchUri = GetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_StartUri);
            string loginUri = GetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_LoginUri);
            ShortcutItem item = new ShortcutItem();
            // new Uri throws for null or relative strings, so both the start and login properties
            // must hold absolute Uris.
            item.Uri = new Uri(launchUri);
            item.LoginUri = new Uri(loginUri);
            item.Title = GetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_Name);
            item.TrueAPIShortcut = shortcut;
            
            ShortcutKind kind = ShortcutKind.Default;
            try
            {
                // Enum.Parse throws when the stored kind text is missing or names no ShortcutKind
                // member; the catch then files the item as Personal.
                kind = (ShortcutKind)Enum.Parse(typeof(ShortcutKind), GetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_Kind));
                item.Kind = kind;
            }
            catch (Exception e)
            {
                #region CME-1463  Log tool needs to be supported for AWP
                m_objLogger.Trace(e.Message);
                #endregion

                item.Kind = ShortcutKind.Personal;
            }
            
            string thumbnail = GetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_Thumb);
            if (!string.IsNullOrEmpty(thumbnail))
            {
                // Splits a stored path such as C:\thumbs\a.png into ThumbnailPath C:\thumbs and
                // ThumbnailFileName a.png. AddShortcut(item) joins them again with Path.Combine.
                item.ThumbnailPath = Path.GetDirectoryName(thumbnail);
                item.ThumbnailFileName = Path.GetFileName(thumbnail);
            }

			bool isHidden = false;
            // Text that is not "True" or "False" (case-insensitive) leaves isHidden false, so a
            // missing Hidden property counts as visible.
            if (Boolean.TryParse(GetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_Hidden), out isHidden))
            {
                isHidden = Boolean.Parse(GetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_Hidden));
            }
            item.Hidden = isHidden;
            
            bool isPreloaded = false;

            item.UniqueID = GetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_UniqueID);
            // A shortcut without an id gets a new GUID, written back to the store so later loads
            // see the same id.
            if (String.IsNullOrEmpty(item.UniqueID))
            {
                item.UniqueID = Guid.NewGuid().ToString();

                SetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_UniqueID, item.UniqueID);
            }

            // As with Hidden, an unparsable Preloaded value leaves isPreloaded false.
            if (Boolean.TryParse(GetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_Preloaded), out isPreloaded))
            {
                isPreloaded = Boolean.Parse(GetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_Preloaded));
            }

            item.Preloaded = isPreloaded;

			// Find cards...
            List<TA_Card> cards = GetCardsForDomain(item.LoginUri);
            if (cards.Count > 0)
            {
                // Each card's reference number is the first element of its RefNum property data.
                // The first card becomes the default. Any card flagged as default then replaces
                // it, and the last flagged card wins: for cards 5, 7, 9 with 7 flagged,
                // DefaultCardRefNum ends as 7.
                foreach (TA_Card card in cards)
                {
                    TA_Property prop = null;
                    card.TA_Card_GetProperty(TA_Card_Property.TA_Card_Prop_RefNum, ref prop);
                    int cardID = Convert.ToInt32(prop.m_TA_PropData[0]);
                    item.CardIDs.Add(cardID);
                    if (card == cards[0])
                    {
                        item.DefaultCardRefNum = cardID;
                    }
                    if (IsDefaultCard(cardID))
                    {
                        item.DefaultCardRefNum = cardID;
                    }
                }
            }
            // Adds the fingers of all cached macros whose action equals the item's launch Uri
            // string.
            item.MacroFinger |= MacroFinger(item.UriString);
            {
                int index = 0;
                // Matching uses the list's own equality. When an equal item already exists, its
                // loaded Thumbnail is carried over, the old entry is removed, and the new item is
                // appended at the end.
                if (!list.Contains(item))
                {
                    list.Add(item);
                }
                else
                {
                    index = list.IndexOf(item);
                    item.Thumbnail = list[index].Thumbnail;
                    list.Remove(item);
                    list.Add(item);
                }
                // Only the first item for a launch Uri goes into the cache; RescanShortcuts
                // refreshes that cached object's cards.
                if (!_existingShortcuts.ContainsKey(item.Uri))
                {
                    _existingShortcuts.Add(item.Uri, item);
                }
            }
        }

        /// <summary>
        /// Re-reads the current region's shortcuts and merges them into list through AddShortcut.
        /// It then refreshes the card ids and default card of the cached item for each launch Uri.
        /// Unlike LoadShortcuts, there is no try/catch here, so an exception from one shortcut,
        /// such as an unparsable Uri, stops the scan and reaches the caller.
        /// </summary>
        public void RescanShortcuts(ShortcutItemList list)
        {
            TA_Shortcut shortcut = null;
            RegionInfo ri = new RegionInfo(CultureInfo.CurrentUICulture.LCID);
            TA_Error rc = _Context.TA_GetShortcut(ri.Name, TA_Choice_Kind.TA_First, ref shortcut);

            while (Success(rc, "RescanShortcuts/TA_GetShortcut()"))
            {
                string uri = GetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_StartUri);

                Uri uriDomain = new Uri(uri);
                
                // Set uniqueID if it !exists
                string strUniqueID = GetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_UniqueID);
                // Writes a missing UniqueID before AddShortcut runs, so AddShortcut reads this
                // stored id instead of making a second one.
                if (string.IsNullOrEmpty(strUniqueID))
                {
                    strUniqueID = System.Guid.NewGuid().ToString();
                    SetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_UniqueID, strUniqueID);
                }

                AddShortcut(list, shortcut);

                // AddShortcut has just registered the Uri if it was absent, so after a normal
                // return this is true. The cached item can be an older object than the one just
                // placed in list.
                if (_existingShortcuts.ContainsKey(uriDomain))
                {
                    string loginUri = GetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_LoginUri);
                    Uri LogInDomain = new Uri(loginUri);

                    List<TA_Card> cards = GetCardsForDomain(LogInDomain);
                    // Card ids are cleared and rebuilt. With no cards the default becomes -1, the
                    // value the card methods treat as meaning no card.
                    _existingShortcuts[uriDomain].CardIDs.Clear();
                    if (cards.Count > 0)
                    {
                        foreach (TA_Card card in cards)
                        {
                            TA_Property prop = null;
                            card.TA_Card_GetProperty(TA_Card_Property.TA_Card_Prop_RefNum, ref prop);
                            int cardID = Convert.ToInt32(prop.m_TA_PropData[0]);
                            _existingShortcuts[uriDomain].CardIDs.Add(cardID);
                            if (card == cards[0])
                            {
                                _existingShortcuts[uriDomain].DefaultCardRefNum = cardID;
                            }
                            if (IsDefaultCard(cardID))
                            {
                                _existingShortcuts[uriDomain].DefaultCardRefNum = cardID;
                            }
                        }
                    }
                    else
                    {
                        _existingShortcuts[uriDomain].DefaultCardRefNum = -1;
                    }
                }
                rc = _Context.TA_GetShortcut(ri.Name, TA_Choice_Kind.TA_Next, ref shortcut);
            }
        }

        /// <summary>
        /// Writes one identity property at TA_Secure_Auto through the private adapter's identity
        /// wrapper. A failed call is only logged, and exceptions are logged and swallowed, so the
        /// caller gets no sign of failure.
        /// </summary>
        public void SetIdentityProperty(TA_Identity_Property property, string value)
        {
            try
            {
                TA_Property prop = new TA_Property(property,value);
				// Sets the shortcut in auto mode (requires login with PIN or fingerprint
				// per user settings)
				// See "6.7.1 TA_Identity and TA_Card Property Usage Notes"
                TrueAPIPrivateAdapter.TAP_Identity tapIdentity = new TrueAPIPrivateAdapter.TAP_Identity(_Identity);
                Success( tapIdentity.TA_Id_SetProperty(property, TA_Secure_Level.TA_Secure_Auto, prop), "SetIdentityProperty/TA_ID_SetProperty");
            }
            catch (Exception e)
            {
                #region CME-1463  Log tool needs to be supported for AWP
                m_objLogger.Trace("SetIdentityProperty", e.Message);
                #endregion
            }
        }

        /// <summary>
        /// Returns the property converted to a string. It returns an empty string when no property
        /// object comes back or an exception is thrown. A non-OK result from the read itself is
        /// only logged.
        /// </summary>
        public string GetIdentityProperty(TA_Identity_Property property)
        {
            try
            {
                TA_Property prop = new TA_Property();

                TrueAPIPrivateAdapter.TAP_Identity tapIdentity = new TrueAPIPrivateAdapter.TAP_Identity(_Identity);
                Success(((TA_Identity)tapIdentity).TA_Id_GetProperty(property, ref prop), "GetIdentityProperty/TA_ID_GetProperty");

                if (prop != null)
                {
                    return prop;
                }
            }
            catch (Exception e)
            {
                #region CME-1463  Log tool needs to be supported for AWP
                m_objLogger.Trace("GetIdentityProperty", e.Message);
                #endregion
            }
            return string.Empty;
        }

        /// <summary>
        /// True only when BioLayConvert.SubmitRegistration returns 0; any other code counts as
        /// failure.
        /// </summary>
        public bool SubmitRegistration()
        {
            return BioLayConvert.SubmitRegistration() == 0;
        }

        /// <summary>
        /// Stores "True" or "False" from bool.ToString, the same text AddShortcut reads back with
        /// Boolean.TryParse.
        /// </summary>
        public void SetShortcutHidden(TA_Shortcut item, bool hidden)
        {
            SetShortcutProperty(item, TA_Shortcut_Property.TA_Shortcut_Prop_Hidden, hidden.ToString());
        }

        /// <summary>
        /// Collects the identity's cards of kind TA_Card_Last for the Uri's DnsSafeHost, which is
        /// the host name alone, without scheme, port or path. The first non-OK code ends the list,
        /// so an empty list means either no cards or a failed lookup.
        /// </summary>
        List<TA_Card> GetCardsForDomain(Uri location)
        {
            List<TA_Card> cards = new List<TA_Card>();
            TA_Card card = null;
            TA_String domain = new TA_String(location.DnsSafeHost);
		    TA_Error rc = _Identity.TA_Id_GetCard(TA_Choice_Kind.TA_First, TA_Card_Kind.TA_Card_Last,
                domain, ref card);
            while (Success(rc, "GetCardsForDomain/TA_Id_GetCard()"))
            {
                cards.Add(card);
                rc = _Identity.TA_Id_GetCard(TA_Choice_Kind.TA_Next, TA_Card_Kind.TA_Card_Last,
                    domain, ref card);
            }
            return cards;
        }
        /// <summary>
        /// False for -1, for a reference number with no card, or for a DefaultCard property that is
        /// not "True"/"False". Otherwise it returns the parsed flag.
        /// </summary>
        public bool IsDefaultCard(int cardID)
        {
            bool isDefault = false;
            if (cardID != -1)
            {
                TA_Card card = null;
                _Identity.TA_Id_GetCardByRefNum(cardID, ref card);
                if (card != null)
                {
                    bool cDefault = false;
                    if (Boolean.TryParse(GetCardProperty(card, TA_Card_Property.TA_Card_Prop_DefaultCard), out cDefault))
                    {
                        cDefault = Boolean.Parse(GetCardProperty(card, TA_Card_Property.TA_Card_Prop_DefaultCard));
                        isDefault = cDefault;
                    }
                }
            }
            return isDefault;
        }

        /// <summary>
        /// Sets the DefaultCard property of one card to "True" at TA_Secure_Auto. Only that card is
        /// written; -1 and unknown numbers do nothing.
        /// </summary>
        public void SetDefaultCard(int cardID)
        {
            if (cardID != -1)
            {
                TA_Card card = null;
                _Identity.TA_Id_GetCardByRefNum(cardID, ref card);
                if (card != null)
                {
                    SetCardProperty(card, TA_Secure_Level.TA_Secure_Auto,
                        TA_Card_Property.TA_Card_Prop_DefaultCard, true.ToString());
                }
            }
        }

        /// <summary>
        /// -1 and reference numbers with no card are ignored. A failed delete is only logged.
        /// </summary>
        public void DeleteCard(int cardID)
        {
            if (cardID != -1)
            {
                TA_Card card = null;
                _Identity.TA_Id_GetCardByRefNum(cardID, ref card);
                if (card != null)
                {
                    Success(card.TA_Card_Delete(), "DeleteCard/TA_Card_Delete()");
                }
            }
        }

        /// <summary>
        /// Creates a card for the Uri's Host and returns its reference number, or -1 when no card
        /// was created. The username and the full Uri as Resource are stored at TA_Secure_Auto. The
        /// password is stored at TA_Secure_UnlessToken, and only when it is not null; an empty
        /// string is still stored.
        /// </summary>
        public int CreateCard(Uri uri, string username, string password)
        {
            TA_String domain = new TA_String(uri.Host);
            TA_Card card = null;
            int cardID = -1;
            Success(_Identity.TA_Id_CreateCard(domain, TA_Card_Kind.TA_Card_Last, ref card),"CreateCard/TA_Id_CreateCard()");
            if (card != null)
            {
                TA_Property prop = null;
                card.TA_Card_GetProperty(TA_Card_Property.TA_Card_Prop_RefNum, ref prop);
                // The reference number is read back from the new card's first RefNum data element,
                // just as in AddShortcut.
                cardID = Convert.ToInt32(prop.m_TA_PropData[0]);

                SetCardProperty(card, TA_Secure_Level.TA_Secure_Auto,
                    TA_Card_Property.TA_Card_Prop_UserName, username);

                if (password != null)
                {
                    SetCardProperty(card, TA_Secure_Level.TA_Secure_UnlessToken,
                        TA_Card_Property.TA_Card_Prop_Password, password);
                }

                SetCardProperty(card, TA_Secure_Level.TA_Secure_Auto,
                    TA_Card_Property.TA_Card_Prop_Resource, uri.ToString());
            }
            return cardID;
        }

        /// <summary>
        /// Null or empty username or password leave the stored value as it is, so the method cannot
        /// clear a field. -1 or an unknown card does nothing.
        /// </summary>
        public void UpdateCard(int cardID, string username, string password)
        {
            if (cardID != -1)
            {
                TA_Card card = null;
                _Identity.TA_Id_GetCardByRefNum(cardID, ref card);
                if (card != null)
                {
                    if (!String.IsNullOrEmpty(username))
                    {
                        SetCardProperty(card, TA_Secure_Level.TA_Secure_Auto,
                            TA_Card_Property.TA_Card_Prop_UserName, username);
                    }
                    if (!String.IsNullOrEmpty(password))
                    {
                        SetCardProperty(card, TA_Secure_Level.TA_Secure_UnlessToken,
                            TA_Card_Property.TA_Card_Prop_Password, password);
                    }
                }
            }
        }

        /// <summary>
        /// Makes sure the item has an id, then creates a store shortcut only if its launch Uri is
        /// not yet in _existingNeutralShortcuts. Recording the Uri afterwards makes a second call
        /// with the same Uri do nothing. The record is made even if creation fails inside
        /// AddShortcut.
        /// </summary>
        public void ReconcileShortcut(ShortcutItem item)
        {
            // There needs to be a uniqueID
            if (String.IsNullOrEmpty(item.UniqueID))
            {
                item.UniqueID = Guid.NewGuid().ToString();
            }

            // Don't change an existing programmer default
            if (!_existingNeutralShortcuts.ContainsKey(item.Uri))
            {
                AddShortcut(item);

                _existingNeutralShortcuts.Add(item.Uri, item.Kind);
            }
        }

        /// <summary>
        /// Enumerates the shortcuts stored under an empty region name and records each launch Uri
        /// with its kind; the first kind seen for a Uri is kept. An unparsable kind is recorded as
        /// Personal, and a shortcut whose Uri cannot be parsed is logged and skipped.
        /// </summary>
        void LoadExistingLanguageNeutralShortcuts()
        {
            TA_Shortcut shortcut = null;

            TA_Error rc = _Context.TA_GetShortcut(string.Empty, TA_Choice_Kind.TA_First, ref shortcut);
            
            while (Success(rc, "LoadExistingShortcuts/TA_GetShortcut()"))
            {
                try
                {
                    string uri = GetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_StartUri);

                    ShortcutKind kind = ShortcutKind.Default;

                    string uniqueID = string.Empty;
                    try
                    {
                        kind = (ShortcutKind)Enum.Parse(typeof(ShortcutKind), GetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_Kind));
                        // Read after the kind parse, so when the kind fails the id stays empty.
                        uniqueID = GetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_UniqueID);
                    }
                    catch (Exception e)
                    {
                        #region CME-1463  Log tool needs to be supported for AWP
                        m_objLogger.Trace(e.Message);
                        #endregion

                        kind = ShortcutKind.Personal;
                    }

                    Uri uriDomain = new Uri(uri);
                    ShortcutItem item = new ShortcutItem();
                    item.TrueAPIShortcut = shortcut;
                    item.Kind = kind;
                    item.UniqueID = uniqueID;

                    if (!_existingNeutralShortcuts.ContainsKey(uriDomain))
                    {
                        _existingNeutralShortcuts.Add(uriDomain, kind);
                    }
                }
                catch (Exception e)
                {
					// Ignore Exception and continue
                    #region CME-1463  Log tool needs to be supported for AWP
                    m_objLogger.Trace(e.Message);
                    #endregion
                }
                rc = _Context.TA_GetShortcut(string.Empty, TA_Choice_Kind.TA_Next, ref shortcut);
            }
        }

        /// <summary>
        /// Deletes every card linked to the item first, then the store shortcut. The cards are
        /// deleted whether or not the shortcut delete succeeds. Both Uri caches are cleared only
        /// when the shortcut delete succeeds. Returns false for a null item or one with no store
        /// shortcut.
        /// </summary>
        public bool DeleteShortcut(ShortcutItem item)
        {
            bool success = false;
            if (item != null && item.TrueAPIShortcut != null)
            {
                List<int> cardIDs = item.CardIDs;
                if (cardIDs.Count > 0)
                {
                    foreach (int cardID in cardIDs)
                    {
                        DeleteCard(cardID);
                    }
                }
                
                success = Success(item.TrueAPIShortcut.TA_Shortcut_Delete(), "TA_Shortcut_Delete");
                if (success)
                {
                    if (_existingNeutralShortcuts.ContainsKey(item.Uri))
                    {
                        _existingNeutralShortcuts.Remove(item.Uri);
                    }
                    if (_existingShortcuts.ContainsKey(item.Uri))
                    {
                        _existingShortcuts.Remove(item.Uri);
                    }
                }
            }
            
            return success;
        }

        /// <summary>
        /// Creates a new store shortcut from item and attaches it to item.TrueAPIShortcut. It does
        /// not add the item to any list or Uri cache. If creation fails, the item stays unchanged;
        /// individual property writes that fail are only logged.
        /// </summary>
        public void AddShortcut(ShortcutItem item)
        {
            #region CME-1463  Log tool needs to be supported for AWP
            m_objLogger.Trace("------------Enter AddShortcut()------------");
            #endregion

            TA_Shortcut shortcut = null;

            #region CME-1463  Log tool needs to be supported for AWP
            m_objLogger.Trace("Bef TA_CreateShortcut() in AddShortcut()");
            #endregion

            TA_Error rc = _Context.TA_CreateShortcut(ref shortcut);

            #region CME-1463  Log tool needs to be supported for AWP
            m_objLogger.Trace("Aft TA_CreateShortcut() in AddShortcut()");
            #endregion

            if (Success(rc, "TA_CreateShortcut()"))
            {
                item.TrueAPIShortcut = shortcut;

                // See "6.9.1 TA_Shortcut Property Usage Notes"
                // Set the title which corresponds to the message that appears on the bubble 
                // that precedes auto-fill. The title is also used in the Identity Console.
                #region CME-1463  Log tool needs to be supported for AWP
                m_objLogger.Trace( string.Format("Bef SetShortcutProperty() in AddShortcut() : {0}", item.Title));
                #endregion

                SetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_Name, item.Title);

                // TA_Shortcut supports two Uri properties, a Login Location and a Launch Location
                SetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_StartUri, item.UriString);
                // Without a login Uri, the launch Uri is also used as the login location.
                if (string.IsNullOrEmpty(item.LoginUriString))
                {
                    SetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_LoginUri, item.UriString);
                }
                else
                {
                    SetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_LoginUri, item.LoginUriString);
                }

                if (!string.IsNullOrEmpty(item.ExcludeRegionList))
                {
                    // The ExcludeRegionList cannot be set by the UI
                    SetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_RegionsExcluded, item.ExcludeRegionList);
                }
                if (!string.IsNullOrEmpty(item.IncludeRegionList))
                {
                    // The IncludeRegionList cannot be set by the UI
                    SetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_RegionsIncluded, item.IncludeRegionList);
                }

                // RegionLocked, Hidden, Kind and Preloaded are stored as text from ToString.
                // Hidden always starts as "False", and Kind as the enum name, which
                // AddShortcut(list, shortcut) later parses back.
                SetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_RegionLocked, item.RegionLocked.ToString());

                SetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_Hidden, false.ToString());
                SetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_Kind, item.Kind.ToString());
                SetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_Preloaded, item.Preloaded.ToString());

                // Only null triggers a new GUID; an empty string is stored as it is.
                if (item.UniqueID == null)
                {
                    item.UniqueID = Guid.NewGuid().ToString();
                }
                SetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_UniqueID, item.UniqueID);

                // Both parts are needed; a half-set thumbnail is not stored at all.
                if (!string.IsNullOrEmpty(item.ThumbnailPath) &&
                    !string.IsNullOrEmpty(item.ThumbnailFileName))
                {
                    SetShortcutProperty(shortcut, TA_Shortcut_Property.TA_Shortcut_Prop_Thumb, Path.Combine(item.ThumbnailPath,item.ThumbnailFileName));
                }

                #region CME-1463  Log tool needs to be supported for AWP
                m_objLogger.Trace("Aft invoke SetShortcutProperty() 8 times in AddShortcut()");
                #endregion
            }

            #region CME-1463  Log tool needs to be supported for AWP
            m_objLogger.Trace("------------Leave AddShortcut()------------");
            #endregion
        }
        
        /// <summary>
        /// Wraps value in a TA_Property tagged with prop and writes it; a failure is only logged.
        /// </summary>
        void SetShortcutProperty(TA_Shortcut shortcut, TA_Shortcut_Property prop, string value)
        {
            TA_Property tProp = new TA_Property(prop, value);
            Success(shortcut.TA_Shortcut_SetProperty(prop, tProp),"SetShortcutProperty/TA_Shortcut_SetProperty()");
        }

        /// <summary>
        /// Returns the property through TA_Property's string conversion; a failed read is only
        /// logged, and the conversion is then applied to whatever tProp holds.
        /// </summary>
        string GetShortcutProperty(TA_Shortcut shortcut, TA_Shortcut_Property prop)
        {
            TA_Property tProp = null;
            Success(shortcut.TA_Shortcut_GetProperty(prop, ref tProp),"GetShortcutProperty/TA_Shortcut_GetProperty()");
            return tProp;
        }

        /// <summary>
        /// The security level decides how the card value is protected; this file uses
        /// TA_Secure_Auto for plain fields and TA_Secure_UnlessToken for passwords.
        /// </summary>
        void SetCardProperty(TA_Card card, TA_Secure_Level level, TA_Card_Property prop, string value)
        {
            TA_Property tProp = new TA_Property(prop, value);
            Success(card.TA_Card_SetProperty(prop, level, tProp), "SetCardProperty/TA_Card_SetProperty()");
        }

        string GetCardProperty(TA_Card card, TA_Card_Property prop)
        {
            TA_Property tProp = null;
            Success(card.TA_Card_GetProperty(prop, ref tProp),"GetCardProperty/TA_Card_GetProperty()");
            return tProp;
        }

        /// <summary>
        /// Empty string for -1 or a reference number with no card.
        /// </summary>
        public string GetCardUsername(int cardID)
        {
            string username = "";
            if (cardID != -1)
            {
                TA_Card card = null;
                _Identity.TA_Id_GetCardByRefNum(cardID, ref card);
                if (card != null)
                {
                    username = GetCardProperty(card, TA_Card_Property.TA_Card_Prop_UserName);
                }
            }
            return username;
        }

        /// <summary>
        /// Empty string for -1 or a reference number with no card; otherwise the stored value is
        /// read through GetCardProperty.
        /// </summary>
        public string GetCardPassword(int cardID)
        {
            string password = "";
            if (cardID != -1)
            {
                TA_Card card = null;
                _Identity.TA_Id_GetCardByRefNum(cardID, ref card);
                if (card != null)
                {
                    password = GetCardProperty(card, TA_Card_Property.TA_Card_Prop_Password);
                }
            }
            return password;
        }

        /// <summary>
        /// Creates a macro for the finger that runs the item's launch Uri. The login host is the
        /// login Uri, or the launch Uri when there is none. A card is linked only when
        /// DefaultCardRefNum is 0 or more. Returns false only if creating the macro fails; failed
        /// property writes are logged but still count as success.
        /// </summary>
        public bool CreateMacro(FingerType fingerType, ShortcutItem item)
        {
            bool success = true;
            TA_Macro macro = null;
            success = Success(_Identity.TA_Id_CreateMacro(fingerType, ref macro), "CreateMacro/TA_Id_CreateMacro()");
            if (success)
            {
                TA_Property funcProp = new TA_Property(TA_Macro_Property.TA_Macro_Prop_Action, item.UriString);
                Success(macro.TA_Macro_SetProperty(TA_Macro_Property.TA_Macro_Prop_Action, funcProp), "CreateMacro/TA_Macro_SetProperty()/TA_Macro_Prop_Action");
                TA_Property hostProp;

                if (string.IsNullOrEmpty(item.LoginUriString))
                {
                    hostProp = new TA_Property(TA_Macro_Property.TA_Macro_Prop_LoginHostname, item.UriString);
                }
                else
                {
                    hostProp = new TA_Property(TA_Macro_Property.TA_Macro_Prop_LoginHostname, item.LoginUriString);
                }
                Success(macro.TA_Macro_SetProperty(TA_Macro_Property.TA_Macro_Prop_LoginHostname, hostProp), "CreateMacro/TA_Macro_SetProperty()/TA_Macro_Prop_LoginHostname");

                if (item.DefaultCardRefNum > -1)
                {
                    TA_Property refNumProp = (TA_Property)(long)item.DefaultCardRefNum;
                    Success(macro.TA_Macro_SetProperty(TA_Macro_Property.TA_Macro_Prop_CardRefNum,refNumProp), "CreateMacro/TA_Macro_SetProperty()/TA_Macro_Prop_CardRefNum");
                }
                // The cache gets the new pair even when some property writes failed, so
                // MacroFinger reports it right away.
                _macros.Add(new KeyValuePair<string, FingerType>(item.UriString, fingerType));
            }
            return success;
        }

        /// <summary>
        /// Points every macro whose action exactly equals action.ToString() at cardID, for any
        /// finger. No -1 check is made, so -1 is written like any other number.
        /// </summary>
        public void UpdateMacro(Uri action, int cardID)
        {
            TA_Macro macro = null;
            TA_Error rc = _Identity.TA_Id_GetMacro(TA_Finger.TA_Finger_Any, TA_Choice_Kind.TA_First, ref macro);
            TA_Property refNumProp = (TA_Property)(long)cardID;
            while (Success(rc, "DeleteMacro/TA_Id_GetMacro()"))
            {
                TA_Property prop = null;
                if (Success(macro.TA_Macro_GetProperty(TA_Macro_Property.TA_Macro_Prop_Action, ref prop), "TA_Macro_Prop_Action/TA_Macro_GetProperty()"))
                {
                    string url = prop;
                    string currentUrl = action.ToString();
                    if ( currentUrl == url)
                    {
                        Success(macro.TA_Macro_SetProperty(TA_Macro_Property.TA_Macro_Prop_CardRefNum, refNumProp), "UpdateMacro/TA_Macro_SetProperty()/TA_Macro_Prop_CardRefNum");
                    }
                }
                rc = _Identity.TA_Id_GetMacro(TA_Finger.TA_Finger_Any, TA_Choice_Kind.TA_Next, ref macro);
            }
        }
        /// <summary>
        /// Deletes only the first macro whose finger equals fingerType and whose action equals
        /// action.ToString(), then returns. The _macros cache is not changed here.
        /// </summary>
        public void DeleteMacro(FingerType fingerType,  Uri action)
        {
            TA_Macro macro = null;
            TA_Error rc = _Identity.TA_Id_GetMacro(TA_Finger.TA_Finger_Any, TA_Choice_Kind.TA_First, ref macro);
            while (Success(rc, "DeleteMacro/TA_Id_GetMacro()"))
            {
                TA_Property fingerProp = null;
                TA_Property actionProp = null;
                if (Success(macro.TA_Macro_GetProperty(TA_Macro_Property.TA_Macro_Prop_Finger, ref fingerProp), "TA_Macro_Prop_Finger/TA_Macro_GetProperty()")
                        && Success(macro.TA_Macro_GetProperty(TA_Macro_Property.TA_Macro_Prop_Action, ref actionProp), "TA_Macro_Prop_Action/TA_Macro_GetProperty()"))
                {
                    uint fp = fingerProp;
                    FingerType finger = (FingerType)fp;
                    string url = actionProp;
                    string currentUrl = action.ToString();
                    if (finger == fingerType && currentUrl == url)
                    {
                        macro.TA_Macro_Delete();
                        return;
                    }
                }
                rc = _Identity.TA_Id_GetMacro(TA_Finger.TA_Finger_Any, TA_Choice_Kind.TA_Next, ref macro);
            }
        }

        /// <summary>
        /// Sends the request through TA_Execute and returns true only when the call gives TA_OK. An
        /// exception is logged and also gives false.
        /// </summary>
        public bool GetAuthentication()
        {
            bool execSuccess = false;  // CME-667 If execution failed, return false. 

            // All applications should issue this request on startup.
            // Bubbles are not eligible for AutoFill until this request is made.

            // When the user declines to authenticate, the return code is not TA_OK.
            // 070-010-0576 - Private SendRequest returned an unhandled.  Wrapped in try/block
            try
            {
                TA_String request = new TA_String("<xml>");
                // The size is the byte count of the request text as UTF-16: two bytes per
                // character of its string form, so 5 characters give 10.
                uint size = (uint)request.ToString().Length * 2;

                TA_Error rc = TA_TrueAPI.TA_Execute(TA_Selector_Value.TA_Selector_Action, request, ref size);

                execSuccess = Success(rc, "GetAuthentication/TA_Execute");  // CME-667
            }
            catch (Exception e)
            {
                #region CME-1463  Log tool needs to be supported for AWP
                m_objLogger.Trace("GetAuthentication", e.Message);
                #endregion
            }
            #region CME-1463  Log tool needs to be supported for AWP
            m_objLogger.Trace("GetAuthentication return");
            #endregion

            return execSuccess;
        }

        /// <summary>
        /// A TA_Error that converts to false counts as success. Any other code is logged with its
        /// string form and the caller's label, and false is returned, so callers can use the result
        /// as a loop or branch condition.
        /// </summary>
        public bool Success(TA_Error ta_Error, string function)
        {
            if (!(bool)ta_Error)
            {
                return true;
            }
            else
            {
                #region CME-1463  Log tool needs to be supported for AWP
                m_objLogger.Trace(string.Format("TrueAPI Error: {0} in {1}", (string)ta_Error, function));
                #endregion

                return false;
            }
        }

        /// <summary>
        /// Setting the field to null keeps the finalizer from disposing the context again. After
        /// this call, every method that uses _Context will fail.
        /// </summary>
        public void ReleaseContext()
        {
            if (_Context != null)
            {
                _Context.Dispose();
                _Context = null;
            }
        }
    }
}
