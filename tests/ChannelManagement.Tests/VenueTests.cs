/*
 * Tests Venue methods that send PMS data to the CRS side held in SdlCache.PMS2WEB. These cover
 * channel rate lists with calendar display flags, venue detail upload, reservation resend and
 * venue removal. The constructor runs Pms.Reset before every test, so each one starts with no CRS
 * venue, reservations or images.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SdlUtils;
using SdlUtils.Structs;
using Xunit;

namespace ChannelManagement.Tests
{
    public class VenueTests
    {
        public VenueTests()
        {
            Pms.Reset();
        }

        [Fact]
        public void ChannelRatesCarryThePmsRateAndTheCalendarDisplay()
        {
            Pms.UploadChannels();
            // Both rates are uploaded to Pms.Booking, then only Pms.Package is set for calendar
            // display.
            var lRates = new Rates(Pms.VenueID, Pms.Booking);
            Assert.True(lRates.UploadVenueChannelRates(new List<RatesSetup> { new RatesSetup { PublictRateID = Pms.Standard }, new RatesSetup { PublictRateID = Pms.Package } }, 3).Result);
            Rates.UpdateCalendarDisplayRates(new List<int> { Pms.Package }, 3);

            var lChannelRates = new Venue(Pms.VenueID, Pms.Booking).GetVenueChannelsRates();

            // Each rate row carries the channel name, the PMS rate name, the last rate date and
            // flags for display and package.
            var lStandard = lChannelRates.Single(R => R.RateNameID == Pms.Standard);
            Assert.Equal("Booking.com", lStandard.Channels);
            Assert.Equal("Standard", lStandard.RateName);
            Assert.Equal(2027, lStandard.LastDate.Year);
            Assert.False(lStandard.Display);
            Assert.True(lChannelRates.Single(R => R.RateNameID == Pms.Package).Display);
            Assert.True(lChannelRates.Single(R => R.RateNameID == Pms.Package).IsPackage);

            var lVenue = SdlCache.ActiveVenueFromDB;
            // Putting Standard's ID into the venue's comma-separated CalendarDisplay turns its
            // Display on. This shows the flag is read from that list.
            lVenue.CalendarDisplay = "9,8," + Pms.Standard;
            lVenue.Save();
            Assert.True(new Venue(Pms.VenueID, Pms.Booking).GetVenueChannelsRates().Single(R => R.RateNameID == Pms.Standard).Display);
        }

        [Fact]
        public void UploadVenueDetailsFillsTheCrsVenueFromThePms()
        {
            // A hidden product is added, yet the CRS venue counts 3 rooms, so the hidden one is
            // not counted.
            SdlCache.Products.Add(new SdhProduct { ProductID = 104, ProductTypeID = 11, Name = "Hidden", IsHidden = true });
            var lLogo = new SdlImage { Image = Pms.Picture(Color.Blue) };
            lLogo.Save();
            var lVenue = new SdlVenueInfo(Pms.VenueID) { LogoImageID = lLogo.ImageID, EnforceOnlineBusinessSource = true };

            var lResult = new Venue(Pms.VenueID, -1).UploadVenueDetails(lVenue, 3);

            // The message is passed so a failure shows the method's own text.
            Assert.True(lResult.Result, lResult.MessageText);
            var lCrsVenue = SdlCache.PMS2WEB.Venues.Single();
            Assert.Equal(3, lCrsVenue.Rooms);
            Assert.Equal("Seaview Lodge", lCrsVenue.Name);
            Assert.Equal(15f, lCrsVenue.TaxPercentage);
            Assert.Equal("Red", lCrsVenue.ConfirmedStatusFillColour);
            Assert.True(lCrsVenue.EnforceBusinessSource);
            Assert.True(new SdlVenueInfo(Pms.VenueID).CRSActive);
            // The logo goes up as a separate image row keyed by table SdVenues and field
            // LogoImage.
            Assert.Contains(SdlCache.PMS2WEB.Images, I => I.TableName == "SdVenues" && I.FieldName == "LogoImage");
        }

        [Fact]
        public void UploadVenueDetailsFailsWhileCrsSyncIsOff()
        {
            // With CRS sync off the upload fails with a CRS inactive message, writes no venue and
            // leaves CRSActive false.
            SdlCache.Interfaces.CRSSync = false;

            var lResult = new Venue(Pms.VenueID, -1).UploadVenueDetails(new SdlVenueInfo(Pms.VenueID), 3);

            Assert.False(lResult.Result);
            Assert.Contains("CRS is Inactive", lResult.MessageText);
            Assert.Empty(SdlCache.PMS2WEB.Venues);
            Assert.False(new SdlVenueInfo(Pms.VenueID).CRSActive);
        }

        [Fact]
        public void UploadReservationsResendsThePmsReservations()
        {
            // The web starts with an unrelated reservation 50. The PMS holds 60 with CRSID 999 and
            // 61 with CRSID -1.
            SdlCache.PMS2WEB.UploadReservation(Pms.VenueID, 50, "OLD-1");
            SdlCache.Reservations.Add(new SdhReservation { ReservationID = 60, CRSID = 999, WebResNumber = "W-60" });
            SdlCache.Reservations.Add(new SdhReservation { ReservationID = 61, CRSID = -1, WebResNumber = "W-61" });

            var lResult = new Venue(Pms.VenueID, -1).UploadReservations(3);

            Assert.Equal(SBase.SdlResources.getValue("strResUpdateSucc"), lResult.MessageText);
            // After the resend only PMS reservations 60 and 61 are on the web. The PMS rows'
            // CRSIDs match the web ones in order.
            Assert.Equal(new[] { 60, 61 }, SdlCache.PMS2WEB.Reservations.Select(R => R.PMSReservationID));
            Assert.Equal(SdlCache.PMS2WEB.Reservations.Select(R => R.CRSID), SdlCache.Reservations.Select(R => R.CRSID));
        }

        [Fact]
        public void DeleteVenueInfoFromInternetRemovesTheCrsVenue()
        {
            var lVenue = new Venue(Pms.VenueID, -1);
            // Deleting before any upload returns the not-removed message.
            Assert.Equal(SBase.SdlResources.getValue("strNotRemVen"), lVenue.DeleteVenueInfoFromInternet(3).MessageText);
            lVenue.UploadVenueDetails(new SdlVenueInfo(Pms.VenueID), 3);

            // After an upload the delete removes the CRS venue and clears CRSActive.
            var lResult = lVenue.DeleteVenueInfoFromInternet(3);

            Assert.StartsWith(SBase.SdlResources.getValue("strVenInfoRem"), lResult.MessageText);
            Assert.Empty(SdlCache.PMS2WEB.Venues);
            Assert.False(new SdlVenueInfo(Pms.VenueID).CRSActive);
        }
    }
}
