/*
 * Runs the post-upgrade step for the current user in a window that starts hidden and closes itself
 * unless there is something to ask. The constructor creates TrueAPI and checks the upgrade flags
 * in the registry through GetUpgradeStatus. When work remains, it loads shortcuts, upgrades the
 * user profile and asks the FPL module for this user's locked items. Only a result of 1 from that
 * query makes the window visible, and SetUpgradeStatus then records the step in the per-user
 * registry. The radio buttons set _bMoveToFileVault, which OK_Clicked turns into the argument for
 * the launched controller program, and the buttons queue Close on the dispatcher after their work.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.IO;
using TSLogAdapter;

using TrueSuite;
using TrueSuite.Data;
using TrueSuite.FPL;
using TrueSuite.Util;

using System.Windows.Threading;

using Microsoft.Win32;

using ProfileManagement;

namespace TrueSuiteUpgrade
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : WindowBase
    {
        /// <summary>
        /// Its signature matches Close, so Close can be queued through Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void VoidDelegate();
        
        /// <summary>
        /// Built from _trueAPI by LoadShortcuts, only when TrueAPI's existing neutral shortcut
        /// collection is empty.
        /// </summary>
        private ShortcutItemList _QuickLaunchList;

        /// <summary>
        /// Null means TrueAPI could not start or there is nothing to do; the constructor's finally
        /// block then queues Close.
        /// </summary>
        private TrueAPI _trueAPI;

        /// <summary>
        /// True selects the move option and false the unlock option; OK_Clicked maps it to the
        /// argument passed to the controller program.
        /// </summary>
        private bool _bMoveToFileVault;

        /// <summary>
        /// Replaced by the out argument of GetLockedItemsForUser; the empty list made in the
        /// constructor holds only until that call.
        /// </summary>
        private List<string> _lststrLockedItems;

        private TSLogNet m_objLogger;

        public MainWindow()
        {
            try
            {
                
                // Created before anything else because the catch and finally blocks below both
                // write to it.
                m_objLogger = new TSLogNet("TrueSuiteUpgrade");
                m_objLogger.Trace("------------Enter MainWindow()------------");

                try
                {
                    // An initialization failure is absorbed here: the window still builds, but
                    // with _trueAPI null it skips all upgrade work and closes at the end.
                    _trueAPI = new TrueAPI();
                }
                catch (TrueAPIInitFailedException Ex)
                {
                    m_objLogger.Trace("TrueSuite", "TrueAPI failed initialization.");
                    _trueAPI = null;
                }

                m_objLogger.Trace("Bef InitializeComponent() in MainWindow()");
                // Must run before the named controls below are touched, since it creates them from
                // the XAML.
                InitializeComponent();
                this.Title = Properties.Resources.m_TS_UPGRADE; 
                this._Hint.Text = Properties.Resources.m_TSFPL_FV_HINT; 
                _Unlock.Content = Properties.Resources.m_TSFPL_FV_UNLOCK;
                _Move.Content = Properties.Resources.m_TSFPL_FV_MOVE;
                _OK.Content = Properties.Resources.m_txtOK;
                _Cancel.Content = Properties.Resources.m_txtCancel;
 
 
                // Move is the default choice, and the radio buttons are set to match so the UI and
                // the field agree before any click.
                _bMoveToFileVault = true;
                if (_bMoveToFileVault)
                {
                    _Move.IsChecked = true;
                    _Unlock.IsChecked = false;
                }
                else
                {
                    _Move.IsChecked = false;
                    _Unlock.IsChecked = true;
                }

                _lststrLockedItems = new List<string>();

                // The window is hidden with zero size from the start, so the user sees nothing
                // unless the locked-items check below calls ShowMainWindow.
                HideMainWindow();

                m_objLogger.Trace("Aft InitializeComponent() in MainWindow()");

                // we only show this dialog if the upgrade has not completed successfully
                if (GetUpgradeStatus())
                {
                    // Nulling _trueAPI makes the finally block queue Close, so this case ends
                    // without showing anything.
                    _trueAPI = null;
                    return;
                }

                if (_trueAPI != null)
                {
                    m_objLogger.Trace("Bef LoadShortcuts() in MainWindow()");
                    if (_trueAPI._existingNeutralShortcuts.Count == 0)
                    {
                        LoadShortcuts();
                    }
                    m_objLogger.Trace("Aft LoadShortcuts() in MainWindow()");

                    m_objLogger.Trace("Bef UpgradeUserProfile() in MainWindow()");
                    // The profile upgrade runs on the singleton profile manager before the
                    // locked-items query.
                    CProfileManagement.GetInstance().UpgradeUserProfile();
                    m_objLogger.Trace("Aft UpgradeUserProfile() in MainWindow()");


                    m_objLogger.Trace("Bef GetLockedItemsForUser() in MainWindow()");
                    // Result 1 is the only value that shows the window; any other result clears
                    // _trueAPI so the window closes without asking.
                    int FPLResult = CFPLModule.GetInstance().GetLockedItemsForUser(Environment.UserName, Environment.UserDomainName, out _lststrLockedItems);
                    if (1 == FPLResult)
                    {
                        ShowMainWindow();
                    }
                    else
                    {
                        _trueAPI = null;
                    }
                    // Written whether or not the window was shown. It only takes effect when HKLM
                    // already has bit 8 set, as SetUpgradeStatus checks.
                    SetUpgradeStatus(true);
                    m_objLogger.Trace("Aft GetLockedItemsForUser() in MainWindow()");
                }
                
            }
            catch (Exception Ex)
            {
                m_objLogger.Trace("MainWindow", Ex.Message);
                // Logs the message, then rethrows so the constructor's caller still sees the
                // failure; the finally block runs as the exception leaves.
                throw (Ex);
            }
            finally
            {
                m_objLogger.Trace("------------Leave MainWindow()------------");
                if (_trueAPI == null)
                {
                    // Close is queued rather than called, so it runs on the dispatcher after the
                    // constructor has returned.
                    this.Dispatcher.BeginInvoke(new VoidDelegate(Close), new object[0]);	
                }
                
            }
        }

        void LoadShortcuts()
        {
            // Only called while _trueAPI is non-null, since the list is built from it.
            _QuickLaunchList = new ShortcutItemList(_trueAPI);
        }

        private void HideMainWindow()
        {
            try
            {
                // Zero width and height, together with Hidden visibility, keep the window from
                // appearing at all.
                this.Height = 0;
                this.Width = 0;


                this.Visibility = Visibility.Hidden;
            }
            catch (Exception Ex)
            {
            }
        }

        private void ShowMainWindow()
        {
            try
            {
                // The fixed 400 by 225 size restores what HideMainWindow set to zero.
                this.Height = 225;
                this.Width = 400;

                this.Visibility = Visibility.Visible;
            }
            catch (Exception Ex)
            {
            }
        }
        
        /// <summary>
        /// The Unlock radio button clears the flag, so OK sends the unlock filter.
        /// </summary>
        private void RadioButtonUnlock_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {  
                _bMoveToFileVault = false;
            }
            catch (Exception Ex)
            {
            }
        }

        /// <summary>
        /// The Move radio button sets the flag, so OK sends the move filter.
        /// </summary>
        private void RadioButtonMove_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                 _bMoveToFileVault = true;
            }
            catch (Exception Ex)
            {
            }
        }

        private void OK_Clicked(object sender, RoutedEventArgs e)
        {
           
            try
            {

                m_objLogger.Trace("Entering OK_Clicked()");

                string strFilter = "";
                // The filter string is the only argument the controller receives, and it depends
                // solely on the last radio button clicked.
                if (_bMoveToFileVault)
                {
                    strFilter = "5?";
                }
                else
                {
                    strFilter = "6?";
                }

                string strFilePath = "";
                if (GetTBAPath(out strFilePath))
                {
                    // The file name is appended directly, so TBA_HOME is expected to end with a
                    // separator; for example C:\TS\ gives C:\TS\TrueSuite.FPLGUIController.exe.
                    strFilePath += "TrueSuite.FPLGUIController.exe";
                    m_objLogger.Trace("Launch File Path: ", strFilePath);

                    // If TBA_HOME is missing, the launch is skipped but the window still closes
                    // below.
                    Process.Start(strFilePath,strFilter);
                }

                this.Dispatcher.BeginInvoke(new VoidDelegate(Close), new object[0]);	

            }
            catch (Exception Ex)
            {
                // Failures are logged and swallowed. If Process.Start throws, the queued Close
                // above is skipped and the window stays open.
                m_objLogger.Trace("Exception Occured in OK_Clicked():", Ex.Message);
                
            }
            finally
            {
                m_objLogger.Trace("Exiting OK_Clicked()");

            }
        }

        private void Cancel_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes without launching anything or changing registry flags.
                this.Dispatcher.BeginInvoke(new VoidDelegate(Close), new object[0]);	
            }
            catch (Exception Ex)
            {
            }
        }

        // determine if the TS upgrade has already successfully completed all it's interesting steps.
        public bool GetUpgradeStatus()
        {
            // Defaults to false, which is also the result if any registry read throws.
            bool bResult = false;
            try
            {
                CRegistryServices RegSrvc = new CRegistryServices();

                // we only check the reg entry in the HKLM, since there should be exactly one instance of TS4 on the machine
                int iOptions = RegSrvc.GetValue(Convert.ToInt32(RegistryRootKeys.HKLM),
                    "SOFTWARE\\RenviNia\\TrueSuite", "TrueSuiteUpgradeInfo", Microsoft.Win32.RegistryValueKind.DWord);
                // An absent HKLM value (-1) or a clear bit 8 returns true, which makes the
                // constructor exit without upgrade work. For example, HKLM 0x0 gives true, while
                // HKLM 0x8 goes on to check HKCU.
                if((iOptions == -1) || ((iOptions & 8) == 0))
                {
                    bResult = true;
                }
                else // the 'completed' flag is set
                {
                    // With HKLM bit 8 set, the result follows the per-user value: true only if
                    // HKCU also has bit 8, so 0x9 gives true and 0x1 gives false.
                    iOptions = RegSrvc.GetValue(Convert.ToInt32(RegistryRootKeys.HKCU),
                        @"Software\RenviNia\TrueSuite", "TrueSuiteUpgradeInfo", Microsoft.Win32.RegistryValueKind.DWord);
                    if (iOptions == -1) // flag unset - so upgrade should retry
                    {
                        bResult = false;
                    }
                    else if ((iOptions & 8) == 0) // flag unset - so upgrade should retry
                    {
                        bResult = false;
                    }
                    else
                    {
                        bResult = true;
                    }
                }
            }
            catch (Exception Ex)
            {
                // keep it false
            }

            return bResult;
        }

        public void SetUpgradeStatus(bool bValue)
        {
            try
            {
                CRegistryServices RegSrvc = new CRegistryServices();

                // we only check the reg entry in the HKLM, since there should be exactly one instance of TS4 on the machine
                int iOptions = RegSrvc.GetValue(Convert.ToInt32(RegistryRootKeys.HKLM),
                    "SOFTWARE\\RenviNia\\TrueSuite", "TrueSuiteUpgradeInfo", Microsoft.Win32.RegistryValueKind.DWord);
                // Per-user state is written only when HKLM has bit 8 set; otherwise this method
                // changes nothing.
                if ((iOptions != -1) && ((iOptions & 8) != 0))
                {
                    iOptions = RegSrvc.GetValue(Convert.ToInt32(RegistryRootKeys.HKCU),
                        @"Software\RenviNia\TrueSuite", "TrueSuiteUpgradeInfo", Microsoft.Win32.RegistryValueKind.DWord);
                    if (iOptions == -1)
                    {
                        // A missing HKCU value means the key path may not exist, so both levels
                        // are created before writing, parent first.
                        RegSrvc.CreatRegistrySubKey(Convert.ToInt32(RegistryRootKeys.HKCU),
                            "Software", "RenviNia");
                        RegSrvc.CreatRegistrySubKey(Convert.ToInt32(RegistryRootKeys.HKCU),
                            "Software\\RenviNia", "TrueSuite");

                        // whatever was the HKLM state for upgrades must carry-over
                        if (bValue)
                        {
                            // Writes the whole value, 8 for true and 0 for false, replacing any
                            // other bits already held in the HKCU value.
                            RegSrvc.SetValue(Convert.ToInt32(RegistryRootKeys.HKCU),
                                @"Software\RenviNia\TrueSuite", "TrueSuiteUpgradeInfo", 8);
                        }
                        else
                        {
                            RegSrvc.SetValue(Convert.ToInt32(RegistryRootKeys.HKCU),
                                @"Software\RenviNia\TrueSuite", "TrueSuiteUpgradeInfo", 0);
                        }
                    }
                    else
                    {
                        // whatever was the HKLM state for upgrades must carry-over
                        if (bValue)
                        {
                            // The same write as above when the HKCU value already exists.
                            RegSrvc.SetValue(Convert.ToInt32(RegistryRootKeys.HKCU),
                                @"Software\RenviNia\TrueSuite", "TrueSuiteUpgradeInfo", 8);
                        }
                        else
                        {
                            RegSrvc.SetValue(Convert.ToInt32(RegistryRootKeys.HKCU),
                                @"Software\RenviNia\TrueSuite", "TrueSuiteUpgradeInfo", 0);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
            }
        }

        public bool GetTBAPath(out string strTBAPath)
        {
            bool bStatus = false;

            strTBAPath = "";

            try
            {
                CRegistryServices RegSrvc = new CRegistryServices();
                // Uses the string overload of GetValue; both empty and null count as not found.
                string strValue = RegSrvc.GetValue(Convert.ToInt32(RegistryRootKeys.HKLM),
                    "SOFTWARE\\RenviNia\\TrueSuite", "TBA_HOME");

                if (strValue != "" && strValue != null)
                {
                    strTBAPath = strValue;
                    bStatus = true;
                }
            }
            catch (Exception Ex)
            {
                // keep it false;
            }

            return bStatus;
        }
    }
}
