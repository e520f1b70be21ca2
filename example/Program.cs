/*
 * Seeds SdlCache with one venue, two room types, three rooms, a rate name and one month of rates,
 * then runs channel-management calls for a single Booking.com channel in a fixed order. fillPms
 * runs first so SdlCache already holds the venue, rooms and rates when the channel calls start.
 * The property ID returned by the save step is passed to the Rooms, Rates and pull steps, so those
 * steps have to follow it. Each stage prints its result and then reads back the state it set up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChannelManagement;
using ChannelManagement.Classes;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;
using static ChannelManagement.ChannelManagementStructs;

namespace ChannelManagement.Example
{
    /// <summary>
    /// Fills the PMS stand-in with a small venue and runs a few channel-management jobs against the CRS stand-in.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The venue, channel and rate IDs are shared by Main and fillPms so the seeded data and
        /// the requests refer to the same records.
        /// </summary>
        private const int VenueID = 1;
        private const int BookingCom = 84;
        /// <summary>
        /// The rate name ID that fillPms registers as "Standard" and that Main later sends as the
        /// public rate to upload.
        /// </summary>
        private const int StandardRate = 5;

        public static void Main()
        {
            fillPms();

            string lMessage;
            // ProductIDs is set to an empty list rather than left unset, and currency number 710
            // matches the symbol fillPms registers.
            var lChannel = new VenueChannelInfo
            {
                mChannel = new SdlChannel { ChannelID = BookingCom, Name = "Booking.com" },
                mVenueChannel = new SdlVenueChannel { VenueID = VenueID, ChannelID = BookingCom, CurrencyNumber = 710 },
                ProductIDs = new List<int>()
            };
            // The message from this call is overwritten by later calls without being printed; only
            // the returned result is shown.
            Console.WriteLine("Upload venue channels: " + VenueChannels.UploadVenueChannels(new[] { lChannel }, out lMessage));
            foreach (var lInfo in VenueChannels.GetVenueChannelInfos(VenueID).Channels)
                Console.WriteLine("  channel {0} {1}, currency {2}", lInfo.mChannel.ChannelID, lInfo.mChannel.Name, lInfo.mVenueChannel.CurrencySymbol);

            int lPropertyID;
            // ChannelPropertyID is not set here, so it keeps its default of -1; the ID that comes
            // back in lPropertyID is used by every later step.
            ChannelProperty.SaveChannelPropertyInfo(new Classes.ChannelProperty { VenueID = VenueID, ChannelID = BookingCom, PropertyName = "Harbour House", HotelCode = "1234567" }, out lMessage, out lPropertyID);
            Console.WriteLine("Booking.com property id: " + lPropertyID);

            var lRooms = new Rooms(VenueID, BookingCom, lPropertyID);
            // Marks only rooms of product type 10 (the two Doubles) for upload and leaves type 11
            // (the Suite) unmarked; ToList runs the Select once, so the flags are set before the
            // list is passed on.
            var lSetup = lRooms.GetVenueChannelRooms().Select(R => { R.Uploaded = R.ProductTypeID == 10; return R; }).ToList();
            Console.WriteLine("Upload rooms: " + lRooms.UploadRoomsToChannel(lSetup, 1).MessageText);
            // A new Rooms instance reads the rooms again, so this printout does not come from
            // lSetup.
            foreach (var lRoom in new Rooms(VenueID, BookingCom, lPropertyID).GetVenueChannelRooms())
                Console.WriteLine("  {0} ({1}) uploaded: {2}", lRoom.ProductName, lRoom.ProductTypeName, lRoom.Uploaded);

            var lRates = new Rates(VenueID, BookingCom, lPropertyID);
            Console.WriteLine("Upload rates: " + lRates.UploadVenueChannelRates(new List<RatesSetup> { new RatesSetup { PublictRateID = StandardRate } }, 1).MessageText);
            foreach (var lRate in new Venue(VenueID, BookingCom).GetVenueChannelsRates())
                Console.WriteLine("  rate {0} '{1}' on {2}", lRate.RateNameID, lRate.RateName, lRate.Channels);
            // First throws InvalidOperationException if RateValues is empty, so at least one month
            // must be present here; mSingle[0] is the first day's slot.
            var lMonth = SdlCache.PMS2WEB.RateValues.First();
            Console.WriteLine("  CRS holds {0} month(s); {1}/{2} single rate on day 1: {3}", SdlCache.PMS2WEB.RateValues.Count, lMonth.mMonth, lMonth.mYear, lMonth.mSingle[0]);

            var lHotel = ChannelProperty.PullBookingComHotel(VenueID, lPropertyID, "1234567", out lMessage);
            Console.WriteLine("Pulled hotel: {0}, channel {1}", lHotel.ChannelProperty.PropertyName, lHotel.Channel.mChannel.Name);
            // Repeats the pull with a hotel code that was never saved; the returned value is
            // discarded and only the message is printed.
            ChannelProperty.PullBookingComHotel(VenueID, lPropertyID, "999", out lMessage);
            Console.WriteLine("Pull unknown hotel: " + lMessage);
        }

        private static void fillPms()
        {
            // Registers symbol "R" for currency number 710, the currency the Booking.com venue
            // channel in Main uses.
            SdlCache.CurrencyCodes.Symbols[710] = "R";
            var lVenue = new SdlVenueInfo { VenueID = VenueID, Name = "Harbour House", VATRegNo = "4100000001" };
            // The venue is saved first and then made the active venue.
            lVenue.Save();
            SdlCache.ActiveVenue = lVenue;

            // Two accommodation types are added: type 10 with MaxPax 2 and type 11 with MaxPax 4.
            SdlCache.ProductTypes.Add(new SdhProductType { ProductTypeID = 10, Name = "Double", ProductTypeType = ProductTypeTypes.Accommodation, Is24Hours = true, MaxPax = 2 });
            SdlCache.ProductTypes.Add(new SdhProductType { ProductTypeID = 11, Name = "Suite", ProductTypeType = ProductTypeTypes.Accommodation, Is24Hours = true, MaxPax = 4 });
            // Two rooms belong to type 10 and one to type 11, so the room setup in Main marks the
            // two Doubles and leaves the Suite unmarked.
            SdlCache.Products.Add(new SdhProduct { ProductID = 101, ProductTypeID = 10, Name = "Room 1" });
            SdlCache.Products.Add(new SdhProduct { ProductID = 102, ProductTypeID = 10, Name = "Room 2" });
            SdlCache.Products.Add(new SdhProduct { ProductID = 103, ProductTypeID = 11, Name = "Suite 1" });

            SdlCache.RateNames.Add(new SdhRateName { RateNameID = StandardRate, Name = "Standard", Description = "Room only" });
            // This is a single rate row for the current month and year, for product type 10 only,
            // so type 11 has no seeded rates.
            var lRate = new SdhMonthRates.kRateVals { mRateNameID = StandardRate, mVenueID = VenueID, mMonth = DateTime.Now.Month, mYear = DateTime.Now.Year, mProductTypeID = 10, mRateType = 1 };
            // Fills indices 0 to 30 with 950; mAdult1 must hold at least 31 entries or this throws
            // IndexOutOfRangeException, and in shorter months the trailing slots are filled as
            // well.
            for (int i = 0; i < 31; i++)
                lRate.mAdult1[i] = 950;
            SdlCache.MonthRates.Add(lRate);
        }
    }
}
