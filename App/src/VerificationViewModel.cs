using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using App;
using TSCommon;
using SytaRel.Models;
using SytaRel.Models.Cloud;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using TS.MvvmLight.Extensions;
using TS.MvvmLight.Messaging;
using System.Windows.Input;
using SytaRel;

/// <summary>
/// Screen state for two-step verification: one set of code boxes, error and countdown for the
/// trusted device, another for SMS, switched by CodeType. _Running set means the screen was
/// cancelled and late results are ignored.
/// </summary>
public sealed class VerificationViewModel : ViewModelBase
{

    #region Constructors

    /// <summary>
    /// The callback runs once a submitted code is taken.
    /// </summary>
    public VerificationViewModel(Action callback)
    {
        _Callback = callback;
    }

    #endregion

    #region Commands

    /// <summary>
    /// Each get builds a new command, so bindings that read the property twice get two distinct
    /// instances.
    /// </summary>
    public DelegateCommand ExecuteLoaded
    {
        get
        {
            return new DelegateCommand(InitPage);
        }
    }

    public DelegateCommand ExecuteCancel
    {
        get
        {
            return new DelegateCommand(ThreadCancel);
        }
    }

    public DelegateCommand<System.Windows.Controls.TextChangedEventArgs> ExecuteCodeTextChanged
    {
        get
        {
            return new DelegateCommand<System.Windows.Controls.TextChangedEventArgs>(CodeTextChanged);
        }
    }

    public DelegateCommand<KeyEventArgs> ExecuteCodeKeyDown
    {
        get
        {
            return new DelegateCommand<KeyEventArgs>(CodeKeyDown);
        }
    }

    public DelegateCommand ExecutePhoneCode
    {
        get
        {
            return new DelegateCommand(getPhoneByCode);
        }
    }

    public DelegateCommand<object> ExecutePhoneSelectChanged
    {
        get
        {
            return new DelegateCommand<object>(phoneSelectChanged);
        }
    }

    public DelegateCommand ExecuteBackDeviceCode
    {
        get
        {
            return new DelegateCommand(backToDeviceCode);
        }
    }

    public DelegateCommand ExecuteSendVerify
    {
        get
        {
            return new DelegateCommand(sendVerifyCode);
        }
    }

    public DelegateCommand ExecuteAppleHelp
    {
        get
        {
            return new DelegateCommand(ShowAppleHelp);
        }
    }

    #endregion

    #region Properties

    public bool IsSending
    {
        get
        {
            return _IsSending;
        }

        set
        {
            if (_IsSending != value)
            {
                _IsSending = value;
                RaisePropertyChanged(RuntimeGuard.Strings(2051048377));
            }
        }
    }

    /// <summary>
    /// The countdown is read and written through Interlocked so a 64-bit value is never torn if
    /// touched off the UI thread.
    /// </summary>
    public long DeviceCountdown
    {
        get
        {
            return Interlocked.Read(ref _DeviceCountdown);
        }

        set
        {
            // Raises change on every set, even when the value is unchanged, so each timer tick
            // refreshes the view.
            Interlocked.Exchange(ref _DeviceCountdown, value);
            RaisePropertyChanged(RuntimeGuard.Strings(2051048329));
        }
    }

    public long SMSCountdown
    {
        get
        {
            return Interlocked.Read(ref _SMSCountdown);
        }

        set
        {
            Interlocked.Exchange(ref _SMSCountdown, value);
            RaisePropertyChanged(RuntimeGuard.Strings(2051048295));
        }
    }

    public ContactSource CodeType
    {
        get
        {
            return _Code;
        }

        set
        {
            if (_Code != value)
            {
                _Code = value;
                RaisePropertyChanged(RuntimeGuard.Strings(2051048304));
            }
        }
    }

    /// <summary>
    /// DeviceError is backed by _SMSError and SMSError by _SendError; the field names do not match
    /// the properties they serve.
    /// </summary>
    public ErrorKind DeviceError
    {
        get
        {
            return _SMSError;
        }

        set
        {
            if (_SMSError != value)
            {
                _SMSError = value;
                RaisePropertyChanged(RuntimeGuard.Strings(2051048257));
            }
        }
    }

    public ErrorKind SMSError
    {
        get
        {
            return _SendError;
        }

        set
        {
            if (_SendError != value)
            {
                _SendError = value;
                RaisePropertyChanged(RuntimeGuard.Strings(2051048275));
            }
        }
    }

    public ProductKeyInput DeviceCode
    {
        get
        {
            return _DRCode;
        }

        set
        {
            if (_DRCode != value)
            {
                _DRCode = value;
                RaisePropertyChanged(RuntimeGuard.Strings(2051068698));
            }
        }
    }

    public ProductKeyInput SMSCode
    {
        get
        {
            return _SMSCode;
        }

        set
        {
            if (_SMSCode != value)
            {
                _SMSCode = value;
                RaisePropertyChanged(RuntimeGuard.Strings(2051068149));
            }
        }
    }

    public List<PhoneInfo> PhoneInfos
    {
        get
        {
            return _PhoneInfos;
        }

        set
        {
            if (_PhoneInfos != value)
            {
                _PhoneInfos = value;
                RaisePropertyChanged(RuntimeGuard.Strings(2051048224));
            }
        }
    }

    public PhoneInfo CurrentPhone
    {
        get
        {
            return _PhoneInfo;
        }

        set
        {
            if (_PhoneInfo != value)
            {
                _PhoneInfo = value;
                RaisePropertyChanged(RuntimeGuard.Strings(2051048243));
            }
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Runs once per instance: a cancelled screen or an existing timer blocks a second start, so
    /// reloading the view does not stack timers or resend codes.
    /// </summary>
    private void InitPage()
    {
        if (_Running || _Timer != null)
            return;

        ProcessHelper.LogInfo(RuntimeGuard.Strings(2051048204));
        _Timer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1),
        };
        _Timer.Tick += TimerTick;
        _Timer.Start();

        sendVerifyCode();
    }

    private void ThreadCancel()
    {
        // Set before stopping anything so pending completions see the cancel and skip touching
        // state.
        _Running = true;
        IsSending = false;
        _Timer?.Stop();

        Messenger.Default.Send<ViewAction>(ViewAction.CancelTipsType, ViewAction.CancelTipsType);
        // Disposes the shared client instance, which affects every other user of GetInstance.
        CloudPipeClient2.GetInstance().Dispose();
    }

    private void CodeTextChanged(System.Windows.Controls.TextChangedEventArgs e)
    {
        try
        {
            // The event source is one single-digit box; its tab index (1 to 6) gives its position.
            var textbox = e.Source as System.Windows.Controls.TextBox;
            if (textbox == null)
                return;

            // Text that fails the pattern is cleared below, so a box keeps only accepted input.
            if (!string.IsNullOrWhiteSpace(textbox.Text) && Regex.IsMatch(textbox.Text, RuntimeGuard.Strings(2051047649)))
            {
                var isPhone = CodeType == ContactSource.SMS;
                var index = KeyboardNavigation.GetTabIndex(textbox);
                var old = isPhone ? SMSCode.BuildKey() : DeviceCode.BuildKey();
                // Device codes are submitted with a fixed phone id of 1.
                var phoneInfoId = isPhone ? CurrentPhone.Id : 1;
                if (isPhone)
                    SMSError = ErrorKind.None;
                else
                    DeviceError = ErrorKind.None;

                // BuildKey returns empty until the code is complete, so submission fires on the
                // last digit; otherwise focus moves on unless this is box 6.
                if (!string.IsNullOrWhiteSpace(old))
                {
                    IsSending = true;
                    // If the screen is still active, completion clears the busy flag; a taken
                    // code runs the callback, a refused one shows the code error.
                    var submit = Task.Factory.StartNew((Func<int>)(
                        () =>
                        {
                            return CloudPipeClient2.GetInstance().SubmitVerificationCode(
                                isPhone,
                                phoneInfoId,
                                old);
                        }),
                        TaskCreationOptions.PreferFairness);
                    submit.ConfigureAwait(true).GetAwaiter().OnCompleted(
                        () =>
                        {
                            if (_Running) return;
                            IsSending = false;
                            if (submit.Result == 0)
                                _Callback?.Invoke();
                            else if (isPhone)
                                SMSError = ErrorKind.CodeError;
                            else
                                DeviceError = ErrorKind.CodeError;
                        });
                }
                else
                {
                    if (index != 6)
                        textbox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
            else
            {
                textbox.Text = string.Empty;
            }
        }
        catch {}
    }

    /// <summary>
    /// Backspace on an empty box or at caret 0 and Left at caret 0 step back; Right at caret 1
    /// steps forward. Box 1 never moves back and box 6 never moves forward.
    /// </summary>
    private void CodeKeyDown(KeyEventArgs e)
    {
        try
        {
            var textbox = e.Source as System.Windows.Controls.TextBox;
            if (textbox == null || !textbox.IsKeyboardFocused)
                return;

            if (e.Key == Key.Back)
            {
                if (KeyboardNavigation.GetTabIndex(textbox) == 1)
                    return;

                if (textbox.Text.Length == 0 || textbox.CaretIndex == 0)
                    textbox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }
            else if (e.Key == Key.Left)
            {
                if (KeyboardNavigation.GetTabIndex(textbox) == 1)
                    return;
                
                if (textbox.CaretIndex == 0)
                {
                    textbox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    // After MoveFocus this still sets the caret on the original box, not the newly
                    // focused one.
                    textbox.CaretIndex = textbox.Text.Length;
                }
            }
            else if (e.Key == Key.Right)
            {
                if (KeyboardNavigation.GetTabIndex(textbox) == 6)
                    return;
                
                if (textbox.CaretIndex == 1)
                {
                    textbox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    textbox.CaretIndex = 0;
                }
            }
        }
        catch {}
    }

    /// <summary>
    /// One-second tick; both countdowns stop at 0 and never go negative.
    /// </summary>
    private void TimerTick(object sender, EventArgs e)
    {
        if (DeviceCountdown > 0)
            DeviceCountdown -= 1;
        if (SMSCountdown > 0)
            SMSCountdown -= 1;
    }

    /// <summary>
    /// One phone goes straight to sending an SMS; several switch to the phone choice view; null or
    /// empty leaves the view unchanged.
    /// </summary>
    private void getPhoneByCode()
    {
        try
        {
            var phoneData = CloudPipeClient2.GetInstance().GetPhoneInfo();
            var phoneInfos = phoneData == null ? null : DataParser.ParsePhoneInfo(phoneData);

            PhoneInfos = phoneInfos;
            if (PhoneInfos != null)
            {
                if (PhoneInfos.Count > 0)
                {
                    if (PhoneInfos.Count == 1)
                        phoneSelectChanged(PhoneInfos[0]);
                    else
                        CodeType = ContactSource.PhoneReset;
                }

            }
        }
        catch {}
    }

    private void phoneSelectChanged(object comboBoxItem)
    {
        var info = comboBoxItem as PhoneInfo;
        if (info == null)
            return;

        try
        {
            CurrentPhone = info;
            CodeType = ContactSource.SMS;
            // Starts the 30-second resend wait before the send is even queued; the send runs
            // fire-and-forget and its result and failures are not observed.
            SMSCountdown = 30;
            Task.Factory.StartNew(() =>
                {
                    CloudPipeClient2.GetInstance().SendVerifyCode(info.Id);
                }, TaskCreationOptions.PreferFairness);
        }
        catch {}
    }

    private void backToDeviceCode()
    {
        CodeType = ContactSource.Device;
    }

    /// <summary>
    /// Resend entry point. SMS mode always resends to the current phone and returns at once; device
    /// mode sends only when its countdown has reached 0, and IsSending blocks overlapping requests.
    /// </summary>
    private async void sendVerifyCode()
    {
        if (_Running || IsSending)
            return;

        if (CodeType == ContactSource.SMS && CurrentPhone != null)
        {
            // Id is captured on the UI thread so a later phone change cannot alter the pending
            // send.
            var id = CurrentPhone.Id;
            SMSCode.Reset();
            SMSCountdown = 30;
            SMSError = ErrorKind.None;
            Task.Factory.StartNew(() =>
                {
                    CloudPipeClient2.GetInstance().SendVerifyCode(id);
                }, TaskCreationOptions.PreferFairness);
            return;
        }
        else
        {
            if (CodeType != ContactSource.Device || DeviceCountdown > 0)
                return;
            IsSending = true;
        }

        try
        {
            DeviceError = ErrorKind.None;
            DeviceCode.Reset();
            var responde = await Task.Run(() => CloudPipeClient2.GetInstance().SendDeviceCode());

            // A cancel during the await discards the result; finally still clears IsSending.
            if (_Running)
                return;

            switch (responde)
            {
                // Success and these two result codes start the 30-second wait; any other code
                // leaves the countdown at 0 so the user can retry at once.
                case 0:
                case 33624065:
                case 33624066:
                    DeviceCountdown = 30;
                    break;
            }

            // Nonzero codes are logged even when they also started the countdown.
            if (responde != 0)
            {
                ProcessHelper.LogWarn(string.Format(RuntimeGuard.Strings(2051048396), responde));
            }
        }
        catch (Exception e)
        {
            ProcessHelper.LogError(e);
        }
        finally
        {
            // Cleared only if set, avoiding a needless change notification.
            if (IsSending)
                IsSending = false;
        }
    }

    private void ShowAppleHelp()
    {
        PurchaseFlow.OpenProductLink((ProductLinkType)14, RuntimeGuard.Strings(2051047670));
    }

    #endregion

    #region Fields

    private bool _Running;
    private bool _IsSending;
    private long _DeviceCountdown;
    private long _SMSCountdown;
    private ContactSource _Code;
    private ErrorKind _SMSError;
    private ErrorKind _SendError;
    private ProductKeyInput _DRCode = new ProductKeyInput();
    private ProductKeyInput _SMSCode = new ProductKeyInput();
    private List<PhoneInfo> _PhoneInfos;
    private PhoneInfo _PhoneInfo = new PhoneInfo();
    private System.Windows.Threading.DispatcherTimer _Timer;
    private Action _Callback;

    #endregion
}
