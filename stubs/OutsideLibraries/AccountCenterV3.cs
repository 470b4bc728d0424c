// Stand-in for the maker's AccountCenterV3 library (the account sign-in window and the account's
// purchase entitlements). Written from the app's callers only. It always refuses: sign-in never
// succeeds (it is answered as failed), the account holds no entitlements, and entitlement polling
// stays stopped.
using System;
using System.Collections.Generic;
using System.Globalization;
using AccountCenterV3.Services.Interfaces;

namespace AccountCenterV3.Services.Interfaces
{
    public enum EntitlementsPollingState
    {
        Stopped,
        Running,
        Paused
    }

    public enum RegisterResultCode
    {
        Success = 0,
        Failed = 1,
        EmailNoPurchase = 2,
        Banned = 3
    }

    public sealed class AccountUserInfo
    {
        public string Email { get; set; }
    }

    public sealed class EntitlementPermission
    {
        /// <summary>When the permission lapses, in Unix seconds (UTC).</summary>
        public long TimestampSeconds { get; set; }

        public int TotalPcs { get; set; }
    }

    public sealed class UserEntitlementsSnapshot
    {
        public AccountUserInfo UserInfo { get; set; }

        public EntitlementPermission[] Permissions { get; set; }
    }

    public sealed class LoginStateChangedEventArgs : EventArgs
    {
        public RegisterResultCode ResultCode { get; set; }

        public AccountUserInfo UserInfo { get; set; }
    }

    public sealed class UserEntitlementsChangedEventArgs : EventArgs
    {
        public AccountUserInfo UserInfo { get; set; }

        public EntitlementPermission[] UserPermissions { get; set; }
    }

    public sealed class ExternalLinkRequestEventArgs : EventArgs
    {
        public string DccKey { get; set; }

        public string Source { get; set; }

        public string DefaultUrl { get; set; }

        public string TrackingCode { get; set; }
    }

    public sealed class GaNotifyEventArgs : EventArgs
    {
        public string Category { get; set; }

        public string Action { get; set; }

        public Dictionary<string, string> Labels { get; set; }
    }
}

namespace AccountCenterV3.Services
{
    public sealed class AccountCenterManager
    {
        public static readonly AccountCenterManager Instance = new AccountCenterManager();

        public event EventHandler<LoginStateChangedEventArgs> LoginStateChanged;

        public event EventHandler<UserEntitlementsChangedEventArgs> UserEntitlementsChanged;

        public event EventHandler<ExternalLinkRequestEventArgs> ExternalLinkRequested;

        public event EventHandler<GaNotifyEventArgs> GaNotify;

        /// <summary>Null: no account is signed in, so there are no entitlements.</summary>
        public UserEntitlementsSnapshot GetUserEntitlements()
        {
            return null;
        }

        /// <summary>There is no sign-in window: the sign-in is refused at once.</summary>
        public void ShowLoginWindow()
        {
            LoginStateChanged?.Invoke(this, new LoginStateChangedEventArgs { ResultCode = RegisterResultCode.Failed });
        }

        public void SwitchLanguage(CultureInfo culture, int? pid)
        {
        }

        public EntitlementsPollingState GetEntitlementsPollingState()
        {
            return EntitlementsPollingState.Stopped;
        }

        /// <summary>Polling cannot start without an account, so each request is refused.</summary>
        public bool StartEntitlementsPolling()
        {
            return false;
        }

        public bool StopEntitlementsPolling()
        {
            return false;
        }

        public bool PauseEntitlementsPolling()
        {
            return false;
        }

        public bool ResumeEntitlementsPolling()
        {
            return false;
        }
    }
}
