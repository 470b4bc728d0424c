using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using SytaRel.Models;
using TS.Common.Helper;
using TS.Language;
using Xunit;

namespace App.Tests
{
    public class PurchaseChatTests
    {
        /// <summary>
        /// With the stand-ins no edition gets past the licence check: no entitlement, no email, no PCs.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LicenceCheck_WithStandIns_AnswersUnpaid(bool isNxz)
        {
            bool old = AppInfo.Instance.IsNXZ;
            AppInfo.Instance.IsNXZ = isNxz;
            try
            {
                string email;
                Assert.False(PurchaseFlow.HasEntitlement());
                Assert.False(PurchaseFlow.HasEntitlementWithEmail(out email));
                Assert.True(string.IsNullOrEmpty(email));
                Assert.Equal(0, PurchaseFlow.GetAuthorizedPcCount());
            }
            finally
            {
                AppInfo.Instance.IsNXZ = old;
            }
        }

        /// <summary>
        /// The free edition lets a recovery through without a licence while its smallest file fits in
        /// the quota left (1000 - 400 = 600 bytes here).
        /// </summary>
        [Fact]
        public void EnsureDiskSpaceAvailable_SmallestFileWithinFreeQuota_Passes()
        {
            AppInfo info = AppInfo.Instance;
            bool oldFree = info.Is4DDiGFree;
            long oldTotal = info.FreeRecoveryedTotalSize, oldUsed = info.FreeUsedSize;
            info.Is4DDiGFree = true;
            info.FreeRecoveryedTotalSize = 1000;
            info.FreeUsedSize = 400;
            try
            {
                var result = new DiskScanResult();
                result.SetFiles(new List<DiskFile> { new DiskFile { Size = 900 }, new DiskFile { Size = 600 } });
                Assert.True(PurchaseFlow.EnsureDiskSpaceAvailable(result));
            }
            finally
            {
                info.Is4DDiGFree = oldFree;
                info.FreeRecoveryedTotalSize = oldTotal;
                info.FreeUsedSize = oldUsed;
            }
        }

        /// <summary>
        /// The upgrade offer's price text comes from the goods: for a currency other than the two the
        /// code names (hidden), the symbol comes before the amount.
        /// </summary>
        [Fact]
        public void ProductViewModel_WindowLoaded_PutsSymbolBeforeAmount()
        {
            var offer = new ProductViewModel { Goods = new GoodsInfo { Currency = "USD", TotalPrice = "29.95", CurrencySymbol = "$" } };

            offer.ExecuteWindowLoaded.Execute(null);

            Assert.EndsWith("$29.95", offer.UpgradePrice);
        }

        /// <summary>
        /// The offer-price request fails here (its address is hidden); the built-in prices of the
        /// fallback language are shown instead (their texts are hidden: two different ones).
        /// </summary>
        [Fact]
        public void PriceViewModel_FailedPriceRequest_ShowsBuiltInPrices()
        {
            LanguageService.Instance.ChangeLanguage(new CultureInfo("en-US"));
            PriceViewModel prices = PriceViewModel.Instance;

            var clock = Stopwatch.StartNew();
            while (prices.BestPrice == null && clock.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(50);
            }

            Assert.NotNull(prices.ActivityPrice);
            Assert.NotNull(prices.BestPrice);
            Assert.NotEqual(prices.ActivityPrice, prices.BestPrice);
        }
    }
}
