using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using TrueAPIAdapter;
using TrueSuite.Util;

namespace TrueSuite.Data
{
    /// <summary>
    /// One web shortcut, as Shortcuts.xml holds it and as TrueAPI stores it on the device. Uri
    /// and LoginUri travel in the file as UriString and LoginUriString. One shortcut is one
    /// UniqueID, so two items are equal when their UniqueIDs are.
    /// </summary>
    public class ShortcutItem
    {
        /// <summary>
        /// Set by ShortcutItemList before any item is loaded, so that loaded items can reach it.
        /// </summary>
        public static TrueAPI TrueAPI { get; set; }

        public ShortcutItem()
        {
            CardIDs = new List<int>();
            DefaultCardRefNum = -1;
        }

        [XmlIgnore]
        public Uri Uri { get; set; }

        [XmlIgnore]
        public Uri LoginUri { get; set; }

        public string UriString
        {
            get { return (Uri == null) ? null : Uri.ToString(); }
            set { Uri = string.IsNullOrEmpty(value) ? null : new Uri(value); }
        }

        public string LoginUriString
        {
            get { return (LoginUri == null) ? null : LoginUri.ToString(); }
            set { LoginUri = string.IsNullOrEmpty(value) ? null : new Uri(value); }
        }

        public string Title { get; set; }

        public ShortcutKind Kind { get; set; }

        public string UniqueID { get; set; }

        public bool Preloaded { get; set; }

        public bool Hidden { get; set; }

        public string ThumbnailPath { get; set; }

        public string ThumbnailFileName { get; set; }

        /// <summary>
        /// The picture shown for the shortcut, kept as the view loaded it.
        /// </summary>
        [XmlIgnore]
        public object Thumbnail { get; set; }

        [XmlIgnore]
        public TA_Shortcut TrueAPIShortcut { get; set; }

        public List<int> CardIDs { get; set; }

        /// <summary>
        /// -1 when the shortcut has no card.
        /// </summary>
        public int DefaultCardRefNum { get; set; }

        public FingerType MacroFinger { get; set; }

        public string ExcludeRegionList { get; set; }

        public string IncludeRegionList { get; set; }

        public bool RegionLocked { get; set; }

        public override bool Equals(object obj)
        {
            ShortcutItem other = obj as ShortcutItem;
            return (other != null) && (UniqueID == other.UniqueID);
        }

        public override int GetHashCode()
        {
            return (UniqueID == null) ? 0 : UniqueID.GetHashCode();
        }
    }
}
