/*
 * View model for an upgrade offer. The view sets Goods and Source. ExecuteWindowLoaded formats the
 * price and sets two language flags. ExecuteBuyNow opens the goods' buy link and reports the click
 * with its placement. Both commands are created anew on every read. Exceptions in either handler
 * are swallowed, so a null Goods leaves the properties unchanged and opens nothing.
 */
using System;
using TS.MvvmLight;
using TS.MvvmLight.Command;

namespace App
{
	public sealed class ProductViewModel : ViewModelBase
	{
		public DelegateCommand ExecuteWindowLoaded
		{
			get
			{
				return new DelegateCommand(new Action(this.OnWindowLoaded));
			}
		}

		public DelegateCommand ExecuteBuyNow
		{
			get
			{
				return new DelegateCommand(new Action(this.OnBuyNow));
			}
		}

		public string UpgradePrice
		{
			get
			{
				return this.upgradePrice;
			}
			set
			{
				if (this.upgradePrice != value)
				{
					this.upgradePrice = value;
					base.RaisePropertyChanged(StringTable.dpy(2051019733));
				}
			}
		}

		public TS.Common.Helper.GoodsInfo Goods
		{
			get
			{
				return this.goods;
			}
			set
			{
				if (this.goods != value)
				{
					this.goods = value;
					base.RaisePropertyChanged(StringTable.dpy(2051019686));
				}
			}
		}

		public bool IsDe
		{
			get
			{
				return this.isDe;
			}
			set
			{
				if (this.isDe != value)
				{
					this.isDe = value;
					base.RaisePropertyChanged(StringTable.dpy(2051019690));
				}
			}
		}

		public bool IsHiddenLan
		{
			get
			{
				return this.isHiddenLan;
			}
			set
			{
				if (this.isHiddenLan != value)
				{
					this.isHiddenLan = value;
					base.RaisePropertyChanged(StringTable.dpy(2051019711));
				}
			}
		}

		/// <summary>
		/// No change notification is raised; the value is only read when a buy click is reported.
		/// </summary>
		public PromoPlacement Source
		{
			get
			{
				return this.source;
			}
			set
			{
				this.source = value;
			}
		}

		private void OnWindowLoaded()
		{
			try
			{
				// For the two currencies matched here the symbol follows the amount, otherwise it
				// precedes it, both after a common prefix: TotalPrice 9.99 with symbol X gives
				// prefix+"9.99X" versus prefix+"X9.99".
				string upgradePrice = this.Goods.Currency == StringTable.dpy(2051019657) || this.Goods.Currency == StringTable.dpy(2051019667) ? (StringTable.dpy(2051019621) + this.Goods.TotalPrice + this.Goods.CurrencySymbol) : (StringTable.dpy(2051019621) + this.Goods.CurrencySymbol + this.Goods.TotalPrice);
				this.UpgradePrice = upgradePrice;
				this.IsDe = TS.Language.LanguageService.Instance.RegLanName.Equals(StringTable.dpy(2051019629), StringComparison.OrdinalIgnoreCase);
				// A match on the first language forces IsHiddenLan true and skips the second
				// check; otherwise IsHiddenLan follows the second language match.
				if (this.IsDe)
				{
					this.IsHiddenLan = true;
					return;
				}
				this.IsHiddenLan = TS.Language.LanguageService.Instance.RegLanName.Equals(StringTable.dpy(2051019636), StringComparison.OrdinalIgnoreCase);
			}
			catch
			{
			}
		}

		private void OnBuyNow()
		{
			try
			{
				string buyLink = this.Goods.BuyLink;
				TS.Common.Helper.WebSiteHelper.OpenWebSite(buyLink);
				// Reached only if opening the link did not throw, so failed opens are not
				// reported.
				AnalyticsReporter2.ReportBuyClick(PromoCategory.Upgrade, this.Source);
			}
			catch
			{
			}
		}

		private string upgradePrice;

		private TS.Common.Helper.GoodsInfo goods;

		private bool isDe;

		private bool isHiddenLan;

		private PromoPlacement source;
	}
}
