/*
 * Implements IRegisters as never registered: the status checks report false, the phone steps do
 * nothing, and only the email steps call NewRegisterBuyHelper.
 */
using System;
using CommonRegister.Helpers;
using TSEmbeddedPurchase.Services;

public sealed class RegisterStub : IRegisters
{
    public bool IsRegister
    {
        get { return false; }
    }

    public bool IsEmailRegister
    {
        get { return false; }
    }

    public string GetRegisterPhone()
    {
        return string.Empty;
    }

    public bool IPhoneRegister(string phone)
    {
        return false;
    }

    public void SetPhoneOnRegisterWin(string phone)
    {
    }

    public void SetEmailAndCodeOnRegisterWin(string email, string code)
    {
        NewRegisterBuyHelper.ShowRegister(email, code);
    }

    public bool IEmailAndCodeRegister(string email, string code)
    {
        try
        {
            // The code is replaced by *** in the log line, so only the email is written.
            string message = RuntimeGuard.dpy(2051066289) + email + RuntimeGuard.dpy(2051066250) + "***";
            ProcessHelper.LogInfo(message);
            return NewRegisterBuyHelper.AotoRegisterAccountSystem(email, code);
        }
        catch (Exception ex)
        {
            // Any failure is logged and reported as false.
            ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051066264));
        }
        return false;
    }
}
