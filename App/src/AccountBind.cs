using System;
using SytaRel;
using SytaRel.Models;

public sealed class AccountBind : BindBase
{
	private App.StorageProvider type;

	private string account;

	public App.StorageProvider Type
	{
		get
		{
		    return type;
		}
		set
		{
		    type = value;
		}
	}

	public string Account
	{
		get
		{
		    return account;
		}
		set
		{
			// Notifies bindings only when the value actually changes, so setting the same account
			// twice raises nothing.
			if (account != value)
			{
				account = value;
				RaisePropertyChanged(RuntimeGuard.dpy(2051075986));
			}
		}
	}
}
