/*
 * Builds one small venue in the static SdlCache for the channel tests and uploads its channels.
 * Reset replaces the cache lists it touches and the PMS2WEB service with new objects, then saves
 * venue 7 as the active venue. It also adds two room types with rooms, two extra types with one
 * product each, a Standard rate, a package rate, and their month rates. RateNames must be filled
 * before AddMonthRate runs, because AddMonthRate asks the cache whether the rate is a package.
 * UploadChannels writes into the current PMS2WEB, so it has to follow Reset; tests share these
 * statics, which is why the assembly attribute turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ChannelManagement.Classes;
using SdlUtils;
using SdlUtils.Enums;
using Xunit;
using static ChannelManagement.ChannelManagementStructs;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChannelManagement.Tests
{
    /// <summary>
    /// Fills the PMS stand-in with a small venue and gives the CRS stand-in a clean start.
    /// </summary>
    public static class Pms
    {
        /// <summary>
        /// IDs shared by all tests: OwnWebsite and Booking are channel IDs, and Standard and
        /// Package are rate name IDs.
        /// </summary>
        public const int VenueID = 7;
        public const int Booking = (int)WebChannels.Booking;
        public const int OwnWebsite = 2;
        public const int Standard = 5;
        public const int Package = 6;

        public static void Reset()
        {
            // A new PMS2WEB service, so nothing uploaded by an earlier test is visible.
            SdlCache.PMS2WEB = new PMS2WEBService();
            SdlCache.Venues = new List<SdlVenueInfo>();
            SdlCache.Images = new List<SdlImage>();
            // The single tax is linked to product type 21 (Bar). That is the type the rates tests
            // move an extra to when they expect the 'Taxed' package category.
            SdlCache.Taxes = new List<SdhTaxes.TaxInfo> { new SdhTaxes.TaxInfo { mTaxID = 1, mPercentage = 15, mIsDefault = true, mProductTypeIDs = new List<int> { 21 } } };
            SdlCache.Users = new List<SdlUser>();
            // User 3 is the venue's InterfaceUserID below.
            SdlUsers.Table = new List<SdlUser> { new SdlUser { UserID = 3, Firstname = "Ann", Lastname = "Smith" } };
            SdlCache.PaymentTypes = new List<SdlPaymentType> { new SdlPaymentType { Name = "Visa" }, new SdlPaymentType { Name = "Cheque", IsActive = false } };
            SdlCache.ReservationStatuses = new List<SdlReservationStatus> { new SdlReservationStatus { ReservationStatusID = 1, FontColor = Color.White, FillColor = Color.Red } };
            SdlCache.FeePolicies = new List<SdlFeePolicies> { new SdlFeePolicies { Code = "CITY", Amount = 9 }, new SdlFeePolicies { Code = "RESORT", Amount = 9 } };
            SdlCache.Reservations = new List<SdhReservation>();
            SdlCache.CurrencyCodes = new SdlCurrencyCodes();
            // Currency symbols are keyed by currency number; 710 and 840 are the numbers
            // UploadChannels gives Booking.com and the own website.
            SdlCache.CurrencyCodes.Symbols[710] = "R";
            SdlCache.CurrencyCodes.Symbols[840] = "$";
            SdlCache.Interfaces = new SdlInterfaces { CRSSync = true };
            SdlActivityLog.Entries = new List<SdlActivityLog>();

            // Standard is the default reservation rate, which a channel with no uploaded rates is
            // expected to show.
            var lVenue = new SdlVenueInfo { VenueID = VenueID, Name = "Seaview Lodge", VATRegNo = "4100123456", DefaultReservationRateNameID = Standard, InterfaceUserID = 3 };
            lVenue.Save();
            SdlCache.ActiveVenue = lVenue;

            // Double has rooms 101 and 102 and Family has room 103. Meals and Bar hold Breakfast
            // and Wine, the two own-website products.
            SdlCache.ProductTypes = new List<SdhProductType>
            {
                new SdhProductType { ProductTypeID = 10, Name = "Double", ProductTypeType = ProductTypeTypes.Accommodation, Is24Hours = true, MaxPax = 2 },
                new SdhProductType { ProductTypeID = 11, Name = "Family", ProductTypeType = ProductTypeTypes.Accommodation, Is24Hours = true, MaxPax = 4 },
                new SdhProductType { ProductTypeID = 20, Name = "Meals", ProductTypeType = ProductTypeTypes.NONE },
                new SdhProductType { ProductTypeID = 21, Name = "Bar", ProductTypeType = ProductTypeTypes.NONE }
            };
            SdlCache.Products = new List<SdhProduct>
            {
                new SdhProduct { ProductID = 101, ProductTypeID = 10, Name = "Room 1" },
                new SdhProduct { ProductID = 102, ProductTypeID = 10, Name = "Room 2" },
                new SdhProduct { ProductID = 103, ProductTypeID = 11, Name = "Room 3" },
                new SdhProduct { ProductID = 201, ProductTypeID = 20, Name = "Breakfast", Description = "Full breakfast", Price = 120, OwnWebsiteProduct = true },
                new SdhProduct { ProductID = 202, ProductTypeID = 21, Name = "Wine", Description = "House wine", Price = 90, OwnWebsiteProduct = true }
            };
            SdlCache.RateNames = new List<SdhRateName>
            {
                new SdhRateName { RateNameID = Standard, Name = "Standard", Description = "Room only", LastDate = new DateTime(2027, 12, 31) },
                new SdhRateName { RateNameID = Package, Name = "Bed and Breakfast", Description = "With breakfast", IsPackage = true }
            };
            // The list must exist before AddMonthRate adds to it. Standard prices type 10 at 800
            // this month and 850 next month, and Package prices the room at 900 plus Breakfast
            // (201) at 120.
            SdlCache.MonthRates = new List<SdhMonthRates.kRateVals>();
            AddMonthRate(Standard, 0, -1, 10, 1, 800);
            AddMonthRate(Standard, 1, -1, 10, 1, 850);
            AddMonthRate(Package, 0, -1, 10, 1, 900);
            AddMonthRate(Package, 0, 201, 20, 1, 120);
        }

        /// <summary>Saves a month rate pMonthsOn months from now, every day at pAmount.</summary>
        public static SdhMonthRates.kRateVals AddMonthRate(int pRateNameID, int pMonthsOn, int pProductID, int pProductTypeID, int pRateType, decimal pAmount)
        {
            // The offset counts from today, so the rates always cover the current month on
            // whatever day the tests run; -1 gives last month.
            var lMonth = DateTime.Now.AddMonths(pMonthsOn);
            // mIsPackage is read from the cached rate name, so that rate name must already be in
            // SdlCache.RateNames.
            var lRate = new SdhMonthRates.kRateVals { mRateNameID = pRateNameID, mVenueID = VenueID, mMonth = lMonth.Month, mYear = lMonth.Year, mProductID = pProductID, mProductTypeID = pProductTypeID, mRateType = pRateType, mIsPackage = SdlCache.GetRateIsPackage(pRateNameID) };
            // Fills all 31 day slots whatever the month's length, and the two-adult price is twice
            // the amount; for example, 850 gives 1700.
            for (int i = 0; i < 31; i++)
            {
                lRate.mAdult1[i] = pAmount;
                lRate.mAdult2[i] = pAmount * 2;
                lRate.mUnit[i] = pAmount;
                lRate.mAdultpp[i] = pAmount;
            }
            SdlCache.MonthRates.Add(lRate);
            return lRate;
        }

        /// <summary>
        /// Pairs a channel with its venue-7 link and currency number, starting with an empty
        /// product list.
        /// </summary>
        public static VenueChannelInfo Channel(int pChannelID, string pName, int pCurrencyNumber, bool pOwnWebsite = false)
        {
            return new VenueChannelInfo
            {
                mChannel = new SdlChannel { ChannelID = pChannelID, Name = pName, OwnWebsiteChannel = pOwnWebsite },
                mVenueChannel = new SdlVenueChannel { VenueID = VenueID, ChannelID = pChannelID, CurrencyNumber = pCurrencyNumber },
                ProductIDs = new List<int>()
            };
        }

        /// <summary>Uploads Booking.com (rand) and the own website (dollar) as the venue's channels.</summary>
        public static void UploadChannels()
        {
            string lMessage;
            // If the upload returns false, the calling test fails with the returned message.
            Assert.True(VenueChannels.UploadVenueChannels(new[] { Channel(Booking, "Booking.com", 710), Channel(OwnWebsite, "Own Website", 840, true) }, out lMessage), lMessage);
        }

        public static Bitmap Picture(Color pColor)
        {
            // A 4 by 3 bitmap filled with one colour, which is enough for tests that only compare
            // a pixel's colour.
            var lBitmap = new Bitmap(4, 3);
            using (var lGraphics = Graphics.FromImage(lBitmap))
            {
                lGraphics.Clear(pColor);
            }
            return lBitmap;
        }
    }
}
