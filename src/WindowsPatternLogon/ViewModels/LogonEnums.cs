/*
 * Declares numeric enums for the choice of logon provider and for the logon type.
 */
using System.Diagnostics.Eventing.Reader;
using System.Security;
using System.Security.Principal;
using System.Windows;
using System.Windows.Interop;
using Quavilor.Helper;

using ETWLogger = Quavilor.Diagnosis.ETWLogger;


namespace WindowsPatternLogon.ViewModels
{
    /// <summary>
    /// ProviderID
    /// </summary>
    public enum LogonProvider
    {
        /// <summary>
        /// LogonProvider values run from 0 to 3 in declaration order, so inserting a member shifts
        /// the members after it.
        /// </summary>
        Default,    
        WinNT35,     
        WinNT40,
        WinNT50
    };

    /// <summary>
    /// LogonType
    /// </summary>
    public enum LogonType
    {
        /// <summary>
        /// LogonType values are set explicitly and skip 1 and 6, so reordering the members keeps
        /// their numbers.
        /// </summary>
        Interactive = 2,
        Network = 3,
        Batch = 4,
        Service = 5,
        Unlock = 7,
        NetworkClearText = 8,
        NewCredentials = 9
    };
}
