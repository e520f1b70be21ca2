/*
 * Tests the Rates class and its rate rules against the venue from Pms.Reset, with Booking.com and
 * the own website uploaded as channels. Some tests check which PMS rates a channel can choose, or
 * upload a channel's rates and inspect PMS2WEB. Others check the package limits: at most four
 * extras for Booking.com, at most ten for the own website, and no per-reservation extra. The rule
 * tests split date-ranged rules into weekday runs and read them back grouped. The helpers build
 * the four own-website rate slots, add extras priced under a rate, and build rule sets in which
 * every rule not under test is inactive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils;
using SdlUtils.Structs;
using Xunit;
using SdlProduct = SPMS2CRS.SdlProduct;

namespace ChannelManagement.Tests
{
    public class RatesTests
    {
        /// <summary>
        /// Every test starts from the same freshly built venue and channels.
        /// </summary>
        public RatesTests()
        {
            Pms.Reset();
            Pms.UploadChannels();
        }

        /// <summary>
        /// The own website takes four named rate slots, with -1 marking an unused slot; only slot 1
        /// gets included-price text.
        /// </summary>
        private static List<RatesSetup> ownWebsiteRates(int pRate1, string pText1, int pRate2 = -1)
        {
            return new List<RatesSetup>
            {
                new RatesSetup { RateName = "Rate 1", PublictRateID = pRate1, IncludedPriceText = pText1 },
                new RatesSetup { RateName = "Rate 2", PublictRateID = pRate2 },
                new RatesSetup { RateName = "Rate 3", PublictRateID = -1 },
                new RatesSetup { RateName = "Rate 4", PublictRateID = -1 }
            };
        }

        /// <summary>
        /// Adds pCount Meals products numbered from 300, each priced at 10 under the given rate and
        /// rate type. For example, pCount 4 adds products 300 to 303 and four month rates.
        /// </summary>
        private static void addExtras(int pRateNameID, int pCount, int pRateType)
        {
            for (int i = 0; i < pCount; i++)
            {
                SdlCache.Products.Add(new SdhProduct { ProductID = 300 + i, ProductTypeID = 20, Name = "Extra " + i, Description = "Extra " + i });
                Pms.AddMonthRate(pRateNameID, 0, 300 + i, 20, pRateType, 10);
            }
        }

        [Fact]
        public void RateSelectionLeavesOutPrivateConferenceAndInvalidPackageRates()
        {
            SdlCache.RateNames.Add(new SdhRateName { RateNameID = 1, Name = "Private" });
            SdlCache.RateNames.Add(new SdhRateName { RateNameID = 8, Name = "Conference", ConfOnlyRate = true });
            SdlCache.RateNames.Add(new SdhRateName { RateNameID = 9, Name = "Big package", IsPackage = true });
            SdlCache.RateNames.Add(new SdhRateName { RateNameID = 10, Name = "Old", IsActive = false });
            // Package 9 gets five extras, so its count is over Booking.com's limit of four but
            // within the own website's ten.
            addExtras(9, 5, 1);

            // '<None>' comes first. Rates 1, 8 and 10 are left out, and so is package 9 because of
            // its five extras.
            Assert.Equal(new[] { "<None>", "Standard", "Bed and Breakfast" }, new Rates(Pms.VenueID, Pms.Booking).GetChannelRateSelection().Select(C => C.Text));
            // The same list by ID, where -1 stands for <None>. On the own website package 9 is
            // included.
            Assert.Equal(new[] { -1, 5, 6, 9 }, new Rates(Pms.VenueID, Pms.OwnWebsite).GetChannelRateSelection().Select(C => C.ID));
        }

        [Fact]
        public void AChannelsRatesAreItsUploadedRatesOrTheDefaultRate()
        {
            var lRates = new Rates(Pms.VenueID, Pms.Booking);
            // With no rates uploaded yet, the channel shows the venue's default rate, Standard.
            Assert.Equal(new[] { Pms.Standard }, lRates.GetVenueChannelRates().Select(R => R.PublictRateID));

            // The same rate given twice is stored once, under the slot name 'Rate 1'.
            Assert.True(lRates.UploadVenueChannelRates(new List<RatesSetup> { new RatesSetup { PublictRateID = Pms.Package }, new RatesSetup { PublictRateID = Pms.Package } }, 3).Result);

            Assert.Equal(new[] { "Rate 1" }, new Rates(Pms.VenueID, Pms.Booking).GetVenueChannelRates().Select(R => R.RateName));
            Assert.Equal(Pms.Package, new Rates(Pms.VenueID, Pms.Booking).GetVenueChannelRates()[0].PublictRateID);
            // Only the uploaded package reaches the web rate names.
            Assert.Equal(new[] { "Bed and Breakfast" }, SdlCache.PMS2WEB.RateNames.Select(R => R.Name));
        }

        [Fact]
        public void ARateWithoutADescriptionGoesToAChannel()
        {
            SdlCache.RateNames.Add(new SdhRateName { RateNameID = 9, Name = "Walk-in" });
            // Rate 9 has no Description, and its web copy is expected to carry an empty string.
            Pms.AddMonthRate(9, 0, -1, 10, 1, 700);

            Assert.True(new Rates(Pms.VenueID, Pms.Booking).UploadVenueChannelRates(new List<RatesSetup> { new RatesSetup { PublictRateID = 9 } }, 3).Result);
            Assert.Equal("", SdlCache.PMS2WEB.RateNames.Single().Description);
        }

        [Fact]
        public void UploadingAPackageToAChannelPutsItsExtrasInThePackageCategories()
        {
            // Adds one package extra with rate type 2, then moves it to type 21, the type that
            // carries the tax.
            addExtras(Pms.Package, 1, 2);
            SdlCache.Products.Last().ProductTypeID = 21;

            var lResult = new Rates(Pms.VenueID, Pms.Booking).UploadVenueChannelRates(new List<RatesSetup> { new RatesSetup { PublictRateID = Pms.Package } }, 3);

            Assert.True(lResult.Result, lResult.MessageText);
            var lProducts = new Rates(Pms.VenueID, Pms.Booking).loadProductsFromWeb();
            // Untaxed extras are typed 'Package Extras' and extras of the taxed type 'Package
            // Extras (Taxed)', in product order.
            Assert.Equal(new[] { "Breakfast/Package Extras", "Extra 0/Package Extras (Taxed)" }, lProducts.Select(P => P.Code + "/" + P.Type));
            Assert.Equal(new[] { "Package Extras", "Package Extras (Taxed)" }, SdlCache.PMS2WEB.ProductTypes.Select(T => T.Type));
            // Booking.com uses currency 710, so the package's channel manager rate carries the
            // symbol R.
            Assert.Contains(SdlCache.PMS2WEB.ChannelManagerRates, R => R.RateNameID == Pms.Package && R.IsPackage && R.CurrencySymbol == "R");
        }

        [Fact]
        public void AChannelPackageIsRefusedForAPerReservationExtraOrMoreThanFourExtras()
        {
            var lRates = new Rates(Pms.VenueID, Pms.Booking);
            var lSetup = new List<RatesSetup> { new RatesSetup { PublictRateID = Pms.Package } };
            // Breakfast plus four added extras makes five, one over Booking.com's limit.
            addExtras(Pms.Package, 4, 1);
            Assert.StartsWith("Maximum 4 extra products", lRates.UploadVenueChannelRates(lSetup, 3).MessageText);

            // With the last extra switched to rate type 0, the count is unchanged, but the message
            // now names that extra's rate instead.
            SdlCache.MonthRates.Last().mRateType = 0;
            Assert.StartsWith("Package rate selected has an invalid rate for the Extra product, Extra 3", lRates.UploadVenueChannelRates(lSetup, 3).MessageText);
        }

        [Fact]
        public void OwnWebsiteRatesAreUploadedWithTheirTexts()
        {
            // Slot 1 holds the package with its included text, slot 2 holds Standard, and slots 3
            // and 4 stay empty.
            var lResult = new Rates(Pms.VenueID, Pms.OwnWebsite).UploadVenueChannelRates(ownWebsiteRates(Pms.Package, "Breakfast included", Pms.Standard), 3);

            Assert.True(lResult.Result, lResult.MessageText);
            var lRates = new Rates(Pms.VenueID, Pms.OwnWebsite).GetVenueChannelRates();
            Assert.Equal(new[] { Pms.Package, Pms.Standard, -1, -1 }, lRates.Select(R => R.PublictRateID));
            Assert.Equal("Breakfast included", lRates[0].IncludedPriceText);
            // Booking.com has no uploaded rates here, so Standard lists only the own website.
            Assert.Equal("Own Website", new Venue(Pms.VenueID, Pms.OwnWebsite).GetVenueChannelsRates().Single(R => R.RateNameID == Pms.Standard).Channels);
        }

        [Fact]
        public void AnOwnWebsitePackageNeedsItsIncludedText()
        {
            // A package without included text is refused, and nothing is stored: slot 1 still
            // reads -1.
            var lResult = new Rates(Pms.VenueID, Pms.OwnWebsite).UploadVenueChannelRates(ownWebsiteRates(Pms.Package, ""), 3);

            Assert.False(lResult.Result);
            Assert.Contains("'Included in public rate'", lResult.MessageText);
            Assert.Equal(-1, new Rates(Pms.VenueID, Pms.OwnWebsite).GetVenueChannelRates()[0].PublictRateID);
        }

        [Fact]
        public void UploadRateSendsThisMonthOnWithTheValuesTheChannelTakes()
        {
            // Adds a rate for last month, which the upload is expected to skip.
            Pms.AddMonthRate(Pms.Standard, -1, -1, 10, 1, 700);
            var lRates = new Rates(Pms.VenueID, Pms.Booking);

            // 0 is not a rate, so nothing is sent and the result is false.
            Assert.False(lRates.UploadRate(0));
            Assert.True(lRates.UploadRate(Pms.Standard));

            var lValues = SdlCache.PMS2WEB.RateValues;
            // One value set per month from this month on: 800 then 850, taken from the one-adult
            // price.
            Assert.Equal(new[] { 800m, 850m }, lValues.Select(V => V.mSingle[0]));
            // Sharing takes the two-adult price, 850 × 2 = 1700, and is filled up to day index 30.
            Assert.Equal(1700m, lValues[1].mSharing[30]);
            Assert.Equal(800m, lValues[0].mUnit[0]);
        }

        [Fact]
        public void UploadRateInfoSendsThePackageAndLogsTheChannel()
        {
            var lRates = new Rates(Pms.VenueID, Pms.OwnWebsite);

            // -1 names no rate, so there is nothing to send.
            Assert.False(lRates.UploadRateInfo(-1, true, 3));
            Assert.True(lRates.UploadRateInfo(Pms.Package, true, 3));

            var lValues = SdlCache.PMS2WEB.RateValues;
            // The package sends the room (900, sharing 1800) and Breakfast (120, sharing 240).
            Assert.Equal(new[] { 1800m, 240m }, lValues.Select(V => V.mSharing[0]));
            Assert.Equal(new[] { 900m, 120m }, lValues.Select(V => V.mUnit[0]));
            // The last log entry ends with the rate name and channel ID 2.
            Assert.EndsWith("Bed and Breakfast to : 2", SdlActivityLog.Entries.Last().Description);
        }

        [Fact]
        public void PackageProductsAreRefusedForAPerReservationExtraOrMoreThanTen()
        {
            var lRates = new Rates(Pms.VenueID, Pms.OwnWebsite);
            string lMessage;
            // On its own, Breakfast (201) is a valid package product.
            Assert.Equal(new[] { 201 }, lRates.GetPackageProducts(Pms.Package, out lMessage));

            // Ten more extras make eleven, past the own website's limit of ten, so null is
            // returned along with a message.
            addExtras(Pms.Package, 10, 1);
            Assert.Null(lRates.GetPackageProducts(Pms.Package, out lMessage));
            Assert.StartsWith("Maximum 10 extra products", lMessage);

            // A rate type 0 extra is refused because only per-person or per-unit prices are
            // accepted.
            SdlCache.MonthRates.Last().mRateType = 0;
            Assert.Null(lRates.GetPackageProducts(Pms.Package, out lMessage));
            Assert.Contains("Per Person or Per Unit", lMessage);
        }

        [Fact]
        public void PackageProductsAreUploadedOnceAndAgainWhenChanged()
        {
            var lRates = new Rates(Pms.VenueID, Pms.OwnWebsite);

            Assert.True(lRates.UploadPackageProducts(new List<int> { 201 }, Pms.OwnWebsite, Pms.OwnWebsite).Result);
            // The second upload of the same product must not add another web product.
            Assert.True(lRates.UploadPackageProducts(new List<int> { 201 }, Pms.OwnWebsite, Pms.OwnWebsite).Result);
            Assert.Single(lRates.loadProductsFromWeb());
            Assert.Equal(2, SdlCache.PMS2WEB.ProductTypes.Count);

            // A changed description is sent again on the next upload.
            SdlCache.Products.Single(P => P.ProductID == 201).Description = "English breakfast";
            lRates.UploadPackageProducts(new List<int> { 201 }, Pms.OwnWebsite, Pms.OwnWebsite);
            Assert.Equal("English breakfast", lRates.loadProductsFromWeb().Single().Description);
        }

        /// <summary>
        /// Builds an active rule for Standard over a date range and set of weekdays; pAdvance is
        /// the advance unit, and 'D' reads back as days.
        /// </summary>
        private static Rates.RateRuleValues rule(int pType, int pValue, DateTime pFrom, DateTime pTo, Rates.RateRuleWeekDays pDays, string pAdvance = null)
        {
            return new Rates.RateRuleValues { RuleType = pType, Active = true, Value = pValue, FromDate = pFrom, ToDate = pTo, WeekDays = pDays, Advance = pAdvance, PublicRateID = Pms.Standard };
        }

        /// <summary>
        /// An inactive rule with no weekdays, used for each rule slot a test does not exercise.
        /// </summary>
        private static Rates.RateRuleValues inactive()
        {
            return new Rates.RateRuleValues { WeekDays = new Rates.RateRuleWeekDays() };
        }

        /// <summary>
        /// Sets only the close, minimum stay and minimum advance rules; the other four are
        /// inactive.
        /// </summary>
        private static Rates.RateRules rules(int pProductTypeID, Rates.RateRuleValues pCloseRoom, Rates.RateRuleValues pMinLOS, Rates.RateRuleValues pMinAdvance)
        {
            return new Rates.RateRules { ProductTypeID = pProductTypeID, CloseRoom = pCloseRoom, MinLengthOfStay = pMinLOS, MaxLengthOfStay = inactive(), ClosedOnArrival = inactive(), ClosedOnDeparture = inactive(), MinAdvance = pMinAdvance, MaxAdvance = inactive() };
        }

        [Fact]
        public void RateRulesAreSplitIntoWeekdayRunsAndGroupedBack()
        {
            // Type 0 closes the room for one all-days week. Type 1 sets a minimum stay of 2 on
            // Fridays and Saturdays over two weeks. Type 5 sets a 3-day minimum advance on one
            // day.
            var lMonday = new DateTime(2027, 1, 4);
            var lWeekend = new Rates.RateRuleWeekDays { Friday = true, Saturday = true };
            var lAllDays = new Rates.RateRuleWeekDays { Monday = true, Tuesday = true, Wednesday = true, Thursday = true, Friday = true, Saturday = true, Sunday = true };

            Assert.True(Rates.UploadRateRules(rules(10, rule(0, 1, lMonday, lMonday.AddDays(6), lAllDays), rule(1, 2, lMonday, lMonday.AddDays(13), lWeekend), rule(5, 3, lMonday, lMonday, new Rates.RateRuleWeekDays(), "D")), Pms.VenueID, Pms.Booking, 500, 3));

            // Four web rules result: one close rule, two weekend runs (one Friday-to-Saturday per
            // week) and one advance rule.
            Assert.Equal(4, SdlCache.PMS2WEB.RateRules.Count);
            var lRules = Rates.GetUploadedRateRules(10, Pms.Standard, Pms.VenueID, Pms.Booking).OrderBy(R => R.RuleType).ToList();
            // When read back, the two weekend runs are grouped into one rule again.
            Assert.Equal(new[] { "Closed:Yes", "Min LOS:2", "Min Advance:3 Days" }, lRules.Select(R => R.RuleText + ":" + R.Value));
            // Choosing every weekday reads back as an empty weekday list.
            Assert.Empty(lRules[0].WeekDays);
            Assert.Equal(new[] { "Friday", "Saturday" }, lRules[1].WeekDays);
            // The grouped rule runs from the first Friday, 4 days after the Monday, to the last
            // Saturday, 12 days after it.
            Assert.Equal(new DateTime(2027, 1, 8), lRules[1].FromDate);
            Assert.Equal(new DateTime(2027, 1, 16), lRules[1].ToDate);
        }

        [Fact]
        public void ARuleForAllRoomTypesBecomesOnePerRoomTypeWithAPolicyForTheRate()
        {
            string lMessage;
            // Policies tie Standard to types 10 and 11 and Package to type 12.
            Rooms.UploadPolicySetups(new List<Classes.WebRoomType.PolicySetup>
            {
                new Classes.WebRoomType.PolicySetup { RateNameID = Pms.Standard, ProductTypeID = 10 },
                new Classes.WebRoomType.PolicySetup { RateNameID = Pms.Standard, ProductTypeID = 11 },
                new Classes.WebRoomType.PolicySetup { RateNameID = Pms.Package, ProductTypeID = 12 }
            }, false, Pms.VenueID, 500, out lMessage);
            var lDay = new DateTime(2027, 2, 1);

            // Product type -1 stands for every room type. It is expected to expand to the types
            // with a Standard policy, 10 and 11 but not 12.
            Rates.UploadRateRules(rules(-1, rule(0, 1, lDay, lDay, new Rates.RateRuleWeekDays()), inactive(), inactive()), Pms.VenueID, Pms.Booking, 500, 3);

            Assert.Equal(new[] { 10, 11 }, SdlCache.PMS2WEB.RateRules.Select(R => R.ProductTypeID));
        }

        [Fact]
        public void DeactivatedRulesAreReplacedByZeroRulesOnlyOnOnlineChannels()
        {
            var lDay = new DateTime(2027, 3, 1);
            // Each channel gets the same rule, which is then deactivated by its web IDs.
            foreach (var lChannelID in new[] { Pms.Booking, Pms.OwnWebsite })
            {
                Rates.UploadRateRules(rules(10, rule(0, 1, lDay, lDay, new Rates.RateRuleWeekDays()), inactive(), inactive()), Pms.VenueID, lChannelID, -1, 3);
                var lIDs = SdlCache.PMS2WEB.RateRules.Where(R => R.ChannelID == lChannelID).Select(R => R.RateRuleID).ToList();
                Assert.True(Rates.DeActivateRateRules(lIDs, Pms.Standard, Pms.VenueID, lChannelID, 3));
            }

            // On Booking.com the deactivated close rule is replaced by one reading 'No'; on the
            // own website none is left.
            Assert.Equal("No", Rates.GetUploadedRateRules(10, Pms.Standard, Pms.VenueID, Pms.Booking).Single().Value);
            Assert.Empty(Rates.GetUploadedRateRules(10, Pms.Standard, Pms.VenueID, Pms.OwnWebsite));
        }

        [Fact]
        public void CalendarDisplayTakesUpToTwoRatesAndAnEmptyListClearsIt()
        {
            // The chosen rate IDs are stored as a comma-separated list.
            Rates.UpdateCalendarDisplayRates(new List<int> { 5, 6 }, 3);
            Assert.Equal("5,6", SdlCache.ActiveVenueFromDB.CalendarDisplay);

            Rates.UpdateCalendarDisplayRates(new List<int> { 5, 6, 7 }, 3);
            // With three rates passed, the stored value is still '5,6'.
            Assert.Equal("5,6", SdlCache.ActiveVenueFromDB.CalendarDisplay);

            Rates.UpdateCalendarDisplayRates(new List<int>(), 3);
            // An empty list clears the value to an empty string.
            Assert.Equal(string.Empty, SdlCache.ActiveVenueFromDB.CalendarDisplay);
        }
    }
}
