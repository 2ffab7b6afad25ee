/*
 * Reads saved shortcut entries from a Shortcuts.xml file in a directory obtained from
 * CRouteServices and hands each one to a TrueAPI instance. Construction stores the API on
 * ShortcutItem, clears the collection and then loads. The load compares a caller-supplied tick
 * count with the file's last-write time and skips the read when they match.
 */
using TrueSuite.Util;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using TSLogAdapter;

namespace TrueSuite.Data
{
    public class ShortcutItemList : ObservableCollection<ShortcutItem>
    {
        TrueAPI _trueAPI;
        CRouteServices _cRouteServices = null;
        private TSLogNet m_objLogger = null;

        public ShortcutItemList(TrueAPI api)
        {
            m_objLogger = new TSLogNet("TrueSuiteUpgrade");
            m_objLogger.Trace("------------Enter ShortcutItemList()------------");
            _trueAPI = api;
            // ShortcutItem.TrueAPI is static, so this value is shared by every item and is already
            // set before any item is deserialized.
            ShortcutItem.TrueAPI = _trueAPI;
            _cRouteServices = new CRouteServices();
            // Zero never equals a real file's last-write ticks, so construction always reads the
            // file when it exists.
            LoadShortcuts(0);
            m_objLogger.Trace("------------Leave ShortcutItemList()------------");
        }

        [DllImport("Kernel32.dll")]
        private static extern ushort GetSystemDefaultUILanguage();

        [DllImport("Kernel32.dll")]
        private static extern ushort GetUserDefaultUILanguage(); 

        private void LoadShortcuts(long modifiedTime)
        {
            // Entries from an earlier load are dropped here, even when the read below is skipped
            // or fails.
            Clear();
            m_objLogger.Trace("Bef AddWebShortcuts() in TrueAPI()");
            AddWebShortcuts(modifiedTime);
            m_objLogger.Trace("Aft AddWebShortcuts() in TrueAPI()");
        }

        private void AddWebShortcuts(long modifiedTime)
        {
            try
            {
                m_objLogger.Trace("------------Enter AddWebShortcuts()------------");
                string strTSUserDataPath = "", strShortcutsFilepath = "";
                if (_cRouteServices.GetShortcutDirPath(out strTSUserDataPath))
                {
                    strShortcutsFilepath = strTSUserDataPath + @"\Shortcuts.xml";
                    if (File.Exists(strShortcutsFilepath))
                    {
                        FileInfo fileInfo = new FileInfo(strShortcutsFilepath);
                        //only bother to read from the file if the timestamps do not match:
                        if (modifiedTime != fileInfo.LastWriteTime.Ticks)
                        {
                            // Items are deserialized into this separate collection, not into the
                            // list itself.
                            ObservableCollection<ShortcutItem> shortcuts = new ObservableCollection<ShortcutItem>();
                            using (FileStream inFile = new FileStream(strShortcutsFilepath, FileMode.Open, FileAccess.Read))
                            {
                                XmlTextReader reader = new XmlTextReader(inFile);
                                // A null resolver stops the reader from fetching external DTDs or
                                // entities that the file refers to.
                                reader.XmlResolver = null;

                                XmlSerializer s = new XmlSerializer(typeof(ObservableCollection<ShortcutItem>));
                                shortcuts = (ObservableCollection<ShortcutItem>)s.Deserialize(reader);
                            }

                            foreach (ShortcutItem item in shortcuts)
                            {
                                // Each item is marked Preloaded and given the directory, not the
                                // file path, as its ThumbnailPath before it is reconciled.
                                item.Preloaded = true;
                                item.ThumbnailPath = strTSUserDataPath;
                                _trueAPI.ReconcileShortcut(item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, from a missing directory to bad XML to a reconcile error, is logged
                // by message only, and items reconciled before it stay reconciled.
                m_objLogger.Trace("Exception Occur In AddWebShortcuts(): ", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("------------Leave AddWebShortcuts()------------");
            }
        }
    }
}
