/*
 * Full-screen pattern entry window that turns a drawn pattern into a number, hands it to
 * MainViewModel, and reacts to a logon result posted back to its window procedure as a custom
 * message. Every error path shows a message and starts a one-shot terminate timer whose tick calls
 * CancelPatternLogon, which closes the window and first disables pattern logon when
 * IsDisableRequired is set. IsClosing and IsDisableRequired are the shared state that decide
 * whether a close is allowed and what cancelling does. The message hook is added on first
 * activation and removed on closing, and the TPM checks run shortly after load on a timer thread.
 */
namespace WindowsPatternLogon.Views
{
    using System;
    using System.Linq;
    using System.Timers;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.ComponentModel;
    using System.Windows.Threading;
    using System.Collections.Generic;

    using Microsoft.Win32;

    using Quavilor.User;
    using Quavilor.Diagnosis;
    using Quavilor.Helper;
    using Quavilor.Security;

    using Windows.Foundation.Diagnostics;

    using WindowsPatternLogon.ViewModels;
    using WindowsPatternLogon.Resources.Strings;

    public partial class MainView : Window
    {
        private const uint WM_USER = 0x0400;
        private const uint WM_PAINT = 0x000F;
        private const uint WM_COMMAND = 0x0111;
        /// <summary>
        /// Message number the window procedure listens for; wParam carries a PatternLockCommand and
        /// lParam a LogonResult.
        /// </summary>
        private const uint WM_PATTERNLOCK = 0x0488;

        /// <summary>
        /// At most one terminate timer exists at a time, because StartTimer replaces it and
        /// EndTimer stops and clears it.
        /// </summary>
        private DispatcherTimer terminateTimer;

        /// <summary>
        /// Static, so the value read in the constructor is shared by every MainView instance.
        /// </summary>
        public static bool IsPatternHidden { get; set; }

        /// <summary>
        /// Last pattern entered, encoded as a decimal number by PatternBoardControl_InputCompleted.
        /// </summary>
        private int InputPattern { get; set; }

        private enum TimerType
        {
            Terminate,
            DisablePattern,
        }

        /// <summary>
        /// Numeric values match the wParam of the custom message: Input is 0 and LogonResult is 1.
        /// </summary>
        private enum PatternLockCommand
        {
            Input,
            LogonResult,
        }

        /// <summary>
        /// Values match the lParam sent with a LogonResult command, from None as 0 to TpmLockout as
        /// 4; WndProc ignores None and any other number.
        /// </summary>
        private enum LogonResult
        {
            None,
            Success,
            IncorrectPattern,
            PasswordChanged,
            TpmLockout,
        }

        /// <summary>
        /// Set just before this window closes itself, so MainView_Closing lets the close through
        /// even with Alt held, and CancelPatternLogon acts only once.
        /// </summary>
        private bool IsClosing
        {
            get;
            set;
        }

        /// <summary>
        /// When true, the next CancelPatternLogon disables pattern logon before closing; it is set
        /// after the fifth wrong pattern and cleared on paths that must only close.
        /// </summary>
        private bool IsDisableRequired
        {
            get;
            set;
        }

        private MainViewModel ViewModel
        {
            get;
            set;
        }

        public MainView()
        {
            ETWLogger.Instance.LogMessage("In", LoggingLevel.Verbose);

            this.InitializeComponent();

            this.ViewModel = new MainViewModel();
            // The view model is also the binding source for the XAML.
            this.DataContext = this.ViewModel;

            this.Activated += MainView_Activated;
            this.Deactivated += MainView_Deactivated;
            this.Loaded += MainView_Loaded;
            this.Closing += MainView_Closing;
            this.KeyDown += MainView_KeyDown;

            // A static event holds a reference to this window, so the handler is detached again in
            // MainView_Closing.
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

            MainView.IsPatternHidden = this.ViewModel.GetPatternVisibility();
        }

        /// <summary>
        /// Keeps the window covering the primary screen after a display change; setting the minimum
        /// too stops the window from being made smaller than the screen.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.MinHeight = this.Height = SystemParameters.PrimaryScreenHeight;
            this.MinWidth = this.Width = SystemParameters.PrimaryScreenWidth;
        }

        /// <summary>
        /// Returns zero without setting handled, so every message, including the custom one, also
        /// reaches default processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if ((uint)msg == WM_PATTERNLOCK)
            {
                ETWLogger.Instance.LogMessage("WM_PATTERNLOCK", LoggingLevel.Information);

                // Input commands and other wParam values are logged and otherwise ignored.
                if (wParam.ToInt32() == (int)PatternLockCommand.LogonResult)
                {
                    switch ((LogonResult)((int)lParam))
                    {
                        case LogonResult.Success:
                            // Both pattern boards are reset to normal, and IsClosing is set before
                            // Close so the Alt guard in MainView_Closing does not block it.
                            PatternBoardControl.NotifyResult(UserControls.PatternInputStatus.Normal);
                            PatternBoardControl_H.NotifyResult(UserControls.PatternInputStatus.Normal);
                            ETWLogger.Instance.LogMessage("PatternInputStatus - Normal", LoggingLevel.Information);
                            this.IsClosing = true;
                            this.Close();
                            break;

                        case LogonResult.IncorrectPattern:
                            // The count is checked before it is incremented. Failures at counts
                            // 0–3 are recorded, and the fifth failure (count 4) disables pattern
                            // logon and ends the screen through the terminate timer.
                            if (this.ViewModel.RetryCount >= 4)
                            {
                                ETWLogger.Instance.LogMessage("PatternInputStatus - Error 5 times", LoggingLevel.Information);
                                this.IsDisableRequired = true;
                                this.ShowErrorMessage(WindowsPatternLogon.Resources.Strings.Resources.W10_PATTERNLOCK_MSG_INCORRECT_5TIMES_UK);
                                break;
                            }

                            // A red brush marks the retry message on both text blocks.
                            var color = System.Windows.Media.Color.FromScRgb(255, 255, 0, 0);
                            var brush = new SolidColorBrush(color);

                            this.txtMessage.Foreground = brush;
                            this.txtMessage_H.Foreground = brush;

                            this.ViewModel.PatternMessage = WindowsPatternLogon.Resources.Strings.Resources.W10_PATTERNLOCK_MSG_INCORRECT_UK;
                            this.ViewModel.RetryCount++;

                            this.PatternBoardControl.NotifyResult(UserControls.PatternInputStatus.Error);
                            this.PatternBoardControl_H.NotifyResult(UserControls.PatternInputStatus.Error);
                            ETWLogger.Instance.LogMessage("PatternInputStatus - Error", LoggingLevel.Information);
                            break;

                        case LogonResult.PasswordChanged:
                            ETWLogger.Instance.LogMessage("PatternInputStatus - PasswordChanged", LoggingLevel.Information);
                            // ShowErrorMessage only queues work, and the flag is read when the
                            // terminate timer fires, so clearing it after the call still makes the
                            // later cancel just close.
                            this.ShowErrorMessage(WindowsPatternLogon.Resources.Strings.Resources.W10_PATTERNLOCK_MSG_SET_PATTERN_AGAIN, 6);
                            this.IsDisableRequired = false;
                            break;

                        case LogonResult.TpmLockout:
                            ETWLogger.Instance.LogMessage("PatternInputStatus - TpmLockout", LoggingLevel.Information);
                            // The terminate timer runs for the default five seconds here, and
                            // IsDisableRequired keeps whatever value it had.
                            ShowErrorMessage(WindowsPatternLogon.Resources.Strings.Resources.W10_PATTERNLOCK_MSG_TPM_LOCKOUT);
                            break;
                    }
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Paints the main grid with the active accent set's SystemAccentDark1 colour; on any
        /// exception the error is logged and the background is left unchanged.
        /// </summary>
        private void SetColor()
        {
            try
            {
                var accentColor = AccentColorSet.ActiveSet["SystemAccentDark1"];

                ETWLogger.Instance.LogMessage("Color : " + accentColor.ToString(), LoggingLevel.Information);

                var brush = new SolidColorBrush(accentColor);
                this.mainGrid.Background = brush;
            }
            catch (Exception ex)
            {
                ETWLogger.Instance.WriteException(ex);
            }
        }

        /// <summary>
        /// Queued on the dispatcher because callers include the thread-pool Elapsed handler in
        /// MainView_Loaded; the message text is already resolved by the caller.
        /// </summary>
        private void ShowErrorMessage(string message, int seconds = 5)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                // The dispatcher thread takes the session culture before the text is shown.
                if (MainViewModel.SessionCultureInfo != null)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = MainViewModel.SessionCultureInfo;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = MainViewModel.SessionCultureInfo;
                }

                this.txtPasswd.Text = this.txtPasswd_H.Text = message;
                this.ViewModel.IsError = true;
                // After the given seconds, five by default, the tick handler calls
                // CancelPatternLogon, so every error message ends the screen.
                StartTimer(TimerType.Terminate, seconds);
            }));
        }

        private void MainView_Activated(object sender, EventArgs e)
        {
            ETWLogger.Instance.LogMessage("In", LoggingLevel.Verbose);

            // The HwndSource exists once the window is shown, so the hook is added here; the
            // handler then removes itself, so the hook is added and the view model queried only on
            // the first activation.
            var source = PresentationSource.FromVisual(this) as HwndSource;

            if (source != null)
            {
                source.AddHook(WndProc);
            }

            this.Activated -= this.MainView_Activated;
            this.ViewModel.GetScreenInformation();
            this.ViewModel.GetOSVersion();
            this.ViewModel.GetUserInfoFromArgs();
        }

        /// <summary>
        /// Losing focus cancels the logon; exceptions are swallowed so a failing cancel does not
        /// leave the event handler.
        /// </summary>
        private void MainView_Deactivated(object sender, EventArgs e)
        {
            ETWLogger.Instance.LogMessage("In", LoggingLevel.Verbose);

            try
            {
                this.CancelPatternLogon();
            }
            catch (Exception)
            {
            }
        }

        private void MainView_Loaded(object sender, RoutedEventArgs e)
        {
            ETWLogger.Instance.LogMessage("In", LoggingLevel.Verbose);

            // Sizes the window to the whole primary screen at the origin, then mirrors the layout
            // for right-to-left session cultures.
            this.MinHeight = this.Height = SystemParameters.PrimaryScreenHeight;
            this.MinWidth = this.Width = SystemParameters.PrimaryScreenWidth;

            Left = Top = 0;

            if (MainViewModel.SessionCultureInfo != null && MainViewModel.SessionCultureInfo.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }

            this.SetColor();
            this.ViewModel.GetUserImage(UserImageSize.Image448);
            this.ViewModel.ModifyLayouts();

            // This timer raises Elapsed on a thread-pool thread about 50 ms after load, so the TPM
            // checks run off the UI thread and report only through ShowErrorMessage.
            var tpmTimer = new Timer();
            tpmTimer.Interval = 50;
            tpmTimer.Elapsed += (object _sender, ElapsedEventArgs _e) =>
            {
                // Stopped first, which makes the check run once.
                tpmTimer.Stop();

                // Checks run in order and the first failing one wins: no TPM, then no key named
                // from the user SID, then lockout; each shows its message for six seconds.
                if (TPMHelper.GetTPMVersion() == TPM_VERSION.TPM_NONE)
                {
                    this.ShowErrorMessage(WindowsPatternLogon.Resources.Strings.Resources.W10_PATTERNLOCK_MSG_TPM_TURNED_OFF, 6);
                    return;
                }

                if (!TPMHelper.IsKeyExist("PatternMain_" + ViewModel.UserSid))
                {
                    ShowErrorMessage(WindowsPatternLogon.Resources.Strings.Resources.W10_PATTERNLOCK_MSG_TPM_REINITIALIZED, 6);
                    // Clearing the flag makes the closing cancel skip disabling pattern logon.
                    this.IsDisableRequired = false;
                    return;
                }

                if (TPMHelper.IsLockout())
                {
                    ShowErrorMessage(WindowsPatternLogon.Resources.Strings.Resources.W10_PATTERNLOCK_MSG_TPM_LOCKOUT, 6);
                    return;
                }
            };

            tpmTimer.Start();
        }

        private void MainView_Closing(object sender, CancelEventArgs e)
        {
            ETWLogger.Instance.LogMessage("In", LoggingLevel.Verbose);

            // A close requested while Alt is held, and not by this window itself (IsClosing), is
            // refused, which blocks Alt+F4. The window then keeps its hook, timer and handlers.
            if (Keyboard.Modifiers == ModifierKeys.Alt && !this.IsClosing)
            {
                e.Cancel = true;
                return;
            }

            // Past the guard, the hook, the handlers and the pending terminate timer are removed,
            // so no callbacks reach a closing window.
            var source = PresentationSource.FromVisual(this) as HwndSource;

            if (source != null)
            {
                source.RemoveHook(WndProc);
            }

            EndTimer(TimerType.Terminate);

            this.Deactivated -= MainView_Deactivated;
            this.Loaded -= MainView_Loaded;
            this.Closing -= MainView_Closing;
            this.KeyDown -= MainView_KeyDown;
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        private void MainView_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape cancels in the same way as the back button and losing focus.
            if (e.Key == Key.Escape)
            {
                ETWLogger.Instance.LogMessage("Escape Key down", LoggingLevel.Information);
                this.CancelPatternLogon();
            }
        }

        private void BackButton_Tapped(object sender, RoutedEventArgs e)
        {
            ETWLogger.Instance.LogMessage("In", LoggingLevel.Verbose);

            this.CancelPatternLogon();
        }

        private void PatternBoardControl_InputCompleted(object sender, RoutedEventArgs e)
        {
            ETWLogger.Instance.LogMessage("In", LoggingLevel.Verbose);

            // The sender must be the entered sequence as a List<int>, not the control.
            var patternArray = (sender as List<int>).ToArray();
            // Each entry becomes a decimal digit weighted by its position, e.g. [3, 1, 4] gives
            // 3*100 + 1*10 + 4 = 314.
            var patternInput = patternArray.Select((t, i) => t * Convert.ToInt32(Math.Pow(10, patternArray.Length - i - 1))).Sum();

            this.InputPattern = patternInput;

            // Only a pattern accepted by CheckPattern is sent on; rejections are counted here
            // against the same RetryCount that WndProc uses, so both kinds of failure add up
            // toward one limit of five.
            if (this.ViewModel.CheckPattern(this.InputPattern))
            {
                this.ViewModel.SendPatternValue(this.InputPattern);
            }
            else
            {
                if (this.ViewModel.RetryCount >= 4)
                {
                    ETWLogger.Instance.LogMessage("PatternInputStatus - Error 5 times", LoggingLevel.Information);
                    this.IsDisableRequired = true;
                    this.ShowErrorMessage(WindowsPatternLogon.Resources.Strings.Resources.W10_PATTERNLOCK_MSG_INCORRECT_5TIMES_UK);
                    return;
                }

                var color = System.Windows.Media.Color.FromScRgb(255, 255, 0, 0);
                var brush = new SolidColorBrush(color);

                this.txtMessage.Foreground = brush;
                this.txtMessage_H.Foreground = brush;
                this.ViewModel.PatternMessage = WindowsPatternLogon.Resources.Strings.Resources.W10_PATTERNLOCK_MSG_INCORRECT_UK;
                this.ViewModel.RetryCount++;

                this.PatternBoardControl.NotifyResult(UserControls.PatternInputStatus.Error);
                this.PatternBoardControl_H.NotifyResult(UserControls.PatternInputStatus.Error);
                ETWLogger.Instance.LogMessage("PatternInputStatus - Error", LoggingLevel.Information);
            }
        }

        /// <summary>
        /// Both branches set IsClosing, and the disable branch also clears IsDisableRequired, so
        /// later calls from Escape, the back button, deactivation or the timer do nothing.
        /// </summary>
        private void CancelPatternLogon()
        {
            if (this.IsDisableRequired)
            {
                this.IsDisableRequired = false;
                this.IsClosing = true;
                this.ViewModel.DisablePatternLock();
                // Zero is sent as the pattern value whenever the logon is cancelled.
                this.ViewModel.SendPatternValue(0);
                this.Close();
            }
            else
            {
                if (!this.IsClosing)
                {
                    this.IsClosing = true;
                    this.ViewModel.SendPatternValue(0);
                    this.Close();
                }
            }
        }

        private void StartTimer(TimerType type, int seconds)
        {
            switch (type)
            {
                case TimerType.Terminate:
                    // Any running terminate timer is stopped and dropped first, so a new error
                    // message restarts the countdown instead of adding a second one.
                    if (this.terminateTimer != null)
                    {
                        this.terminateTimer.Stop();
                        this.terminateTimer = null;
                    }

                    // A DispatcherTimer ticks on the UI thread, so the tick handler can close the
                    // window directly.
                    this.terminateTimer = new DispatcherTimer();
                    this.terminateTimer.Interval = TimeSpan.FromSeconds(seconds);
                    this.terminateTimer.Tick += TerminateTimer_Tick;
                    this.terminateTimer.Start();

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Does nothing when no timer is running, so both the tick handler and MainView_Closing can
        /// call it without checking.
        /// </summary>
        private void EndTimer(TimerType type)
        {
            switch (type)
            {
                case TimerType.Terminate:
                    if (this.terminateTimer != null)
                    {
                        this.terminateTimer.Stop();
                        this.terminateTimer = null;
                    }

                    break;

                default:
                    break;
            }
        }

        private void TerminateTimer_Tick(object sender, EventArgs e)
        {
            // The timer is cleared before cancelling so it cannot tick again while the window
            // closes.
            this.EndTimer(TimerType.Terminate);

            this.CancelPatternLogon();
        }
    }
}
