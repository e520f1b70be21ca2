/*
 * Checks how Rooms uploads and reads back room setups between the SdlCache product data and the
 * channels. It also covers room type images, facilities and policy setups. xUnit builds a new
 * instance for each test, so the constructor's Pms.Reset and channel uploads run before every fact
 * and no state carries over. The uploadRooms helper reads a channel's current room list, flags
 * only the listed product IDs as uploaded and sends the whole list back, so any product left out
 * is sent with Uploaded false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ChannelManagement.Channels;
using SdlUtils;
using SdlRoomType = SPMS2CRS.SdlRoomType;
using Xunit;
using static ChannelManagement.ChannelManagementStructs;

namespace ChannelManagement.Tests
{
    public class RoomsTests
    {
        /// <summary>
        /// Uploads channel 545 as a venue channel after the standard ones. This gives the tests a
        /// channel besides Pms.Booking and Pms.OwnWebsite; the upload must succeed or every test
        /// fails here.
        /// </summary>
        public RoomsTests()
        {
            Pms.Reset();
            Pms.UploadChannels();
            string lMessage;
            Assert.True(VenueChannels.UploadVenueChannels(new[] { Pms.Channel(545, "Airbnb", 840) }, out lMessage));
        }

        /// <summary>
        /// An empty pUploadedProductIDs marks every room as not uploaded, which is how a channel is
        /// set up with nothing linked, as in uploadRooms(545, -1).
        /// </summary>
        private static void uploadRooms(int pChannelID, int pChannelPropertyID, params int[] pUploadedProductIDs)
        {
            var lRooms = new Rooms(Pms.VenueID, pChannelID, pChannelPropertyID);
            // The Select changes each RoomsSetup in place and returns it. ToList forces the lambda
            // to run for every room before the upload sees the list.
            var lSetup = lRooms.GetVenueChannelRooms().Select(R => { R.Uploaded = pUploadedProductIDs.Contains(R.ProductID); return R; }).ToList();
            // Asserting on Result makes a failed setup upload stop the test at this point instead
            // of at a later, less clear assertion.
            Assert.True(lRooms.UploadRoomsToChannel(lSetup, 3).Result);
        }

        [Fact]
        public void UploadedRoomsComeBackMarkedUploaded()
        {
            // For property 500, products 101 and 103 are flagged and 102 is not.
            uploadRooms(Pms.Booking, 500, 101, 103);

            var lRooms = new Rooms(Pms.VenueID, Pms.Booking, 500).GetVenueChannelRooms();

            // The read-back lists every product in ID order whether or not it was uploaded, with
            // the flag set per product. The web side still holds three rooms although only two
            // were flagged.
            Assert.Equal(new[] { 101, 102, 103 }, lRooms.Select(R => R.ProductID));
            Assert.Equal(new[] { true, false, true }, lRooms.Select(R => R.Uploaded));
            Assert.Equal(3, Rooms.GetRoomsFromWeb(Pms.VenueID).Count);
        }

        [Fact]
        public void ChannelRoomsLeaveOutInactiveHiddenAndNonAccommodationProducts()
        {
            // Indexes 1 and 2 are the second and third products. After this only 101 is left for
            // Pms.Booking.
            SdlCache.Products[1].IsActive = false;
            SdlCache.Products[2].IsHidden = true;
            // Adds an accommodation product type 12 with product 105 so the two channels can be
            // compared on it.
            SdlCache.ProductTypes.Add(new SdhProductType { ProductTypeID = 12, Name = "Day room", ProductTypeType = SdlUtils.Enums.ProductTypeTypes.Accommodation });
            SdlCache.Products.Add(new SdhProduct { ProductID = 105, ProductTypeID = 12, Name = "Day 1" });

            Assert.Equal(new[] { 101 }, new Rooms(Pms.VenueID, Pms.Booking, 500).GetVenueChannelRooms().Select(R => R.ProductID));
            // Pms.OwnWebsite includes 105 while Pms.Booking leaves it out. Unknown channel 999
            // gives an empty list rather than an exception.
            Assert.Equal(new[] { 101, 105 }, new Rooms(Pms.VenueID, Pms.OwnWebsite, -1).GetVenueChannelRooms().Select(R => R.ProductID));
            Assert.Empty(new Rooms(Pms.VenueID, 999, -1).GetVenueChannelRooms());
        }

        [Fact]
        public void BookingComLeavesOutRoomTypesOnAnotherProperty()
        {
            // Channel 545 is uploaded with nothing flagged, then 103 is linked to property 500.
            uploadRooms(545, -1);
            uploadRooms(Pms.Booking, 500, 103);

            // Property 501 does not see 103 because that room is linked to property 500.
            var lRooms = new Rooms(Pms.VenueID, Pms.Booking, 501).GetVenueChannelRooms();

            Assert.Equal(new[] { 101, 102 }, lRooms.Select(R => R.ProductID));
            // Pms.Booking's web room types read back with property IDs 0 and 500, in that order.
            Assert.Equal(new[] { 0, 500 }, Rooms.GetRoomTypesFromWeb(Pms.VenueID, Pms.Booking).Select(T => T.ChannelPropertyID));
        }

        [Fact]
        public void OtherChannelsUploadTheRoomTypeAndResetAvailability()
        {
            // Flagging 101 and 102 uploads their room types (10 and 11) and resets availability
            // for both, in that order.
            uploadRooms(545, -1, 101, 102);

            Assert.Equal(new[] { "Double", "Family" }, Rooms.GetWebRoomTypes(Pms.VenueID, 545).Select(T => T.ProductTypeName));
            Assert.Equal(new[] { 10, 11 }, SdlCache.PMS2WEB.AvailabilityResets);
            // Every room of product type 10 reads back as uploaded on channel 545.
            Assert.True(new Rooms(Pms.VenueID, 545, -1).GetVenueChannelRooms().Where(R => R.ProductTypeID == 10).All(R => R.Uploaded));
        }

        [Fact]
        public void AnInactiveProductsRoomIsRemovedAndAFailedUploadIsReported()
        {
            uploadRooms(Pms.OwnWebsite, -1, 101, 102);
            // Product index 1 (102) becomes inactive before the second upload. After that, 101 and
            // 103 remain on the web and 102's room is gone.
            SdlCache.Products[1].IsActive = false;
            uploadRooms(Pms.OwnWebsite, -1, 101);
            Assert.Equal(new[] { 101, 103 }, Rooms.GetRoomsFromWeb(Pms.VenueID).Select(R => R.ProductID));

            // An empty name on the first product makes the single-room upload fail. The failure
            // comes back in MessageText rather than as an exception.
            SdlCache.Products[0].Name = "";
            var lResult = new Rooms(Pms.VenueID, Pms.OwnWebsite, -1).UploadRoomsToChannel(new List<RoomsSetup> { new RoomsSetup { ProductID = 101 } }, 3);
            Assert.StartsWith("Could not upload rooms, Failed at Uploading Room", lResult.MessageText);
        }

        [Fact]
        public void RemoveRoomsFromChannelUnlinksThePropertysRooms()
        {
            uploadRooms(Pms.Booking, 500, 101, 102, 103);
            string lMessage;

            // After removal, no room on property 500 reads back as uploaded.
            Assert.True(Rooms.RemoveRoomsFromChannel(Pms.VenueID, Pms.Booking, 500, out lMessage));

            Assert.DoesNotContain(new Rooms(Pms.VenueID, Pms.Booking, 500).GetVenueChannelRooms(), R => R.Uploaded);
        }

        [Fact]
        public void InternetRoomTypeDetailsComeFromTheServiceOrThrow()
        {
            uploadRooms(545, -1, 101);
            // The stored web room type for ID 10 gets a floor size, which
            // GetInternetRoomTypeDetails must return. ID 99 has none, so the call throws a plain
            // Exception whose exact message is checked.
            SdlCache.PMS2WEB.RoomTypes[0].FloorSize = 24;

            Assert.Equal(24, Rooms.GetInternetRoomTypeDetails(Pms.VenueID, 10).FloorSize);
            var lError = Assert.Throws<Exception>(() => Rooms.GetInternetRoomTypeDetails(Pms.VenueID, 99));
            Assert.Equal("Could not load Room types images", lError.Message);
        }

        [Fact]
        public void RoomTypeImagesAndFacilities()
        {
            // A green image is saved and set as Image2 of the first product type. Image1 stays
            // null, and the pixel check compares ARGB values so the stored image is checked by
            // colour.
            var lImage = new SdlImage { Image = Pms.Picture(Color.Green) };
            lImage.Save();
            SdlCache.ProductTypes[0].Image2ID = lImage.ImageID;
            SdlCache.PMS2WEB.RoomTypeFacilities.Add(new SdlRoomType.RoomTypeFacility { FacilityID = 1, Description = "Wifi" });
            SdlCache.PMS2WEB.RoomTypeFacilities.Add(new SdlRoomType.RoomTypeFacility { FacilityID = 2, Description = "Balcony" });

            var lImages = Rooms.GetRoomTypeImages();

            Assert.Equal(new[] { 10, 11 }, lImages.Select(I => I.ProductTypeID));
            Assert.Null(lImages[0].Image1);
            Assert.Equal(Color.Green.ToArgb(), lImages[0].Image2.Image.GetPixel(0, 0).ToArgb());
            // Facilities come back sorted by description, Balcony before Wifi, although they were
            // added the other way round.
            Assert.Equal(new[] { "Balcony", "Wifi" }, Rooms.GetAllRoomTypeFacilities().Select(F => F.Description));
        }

        [Fact]
        public void PolicySetupsAreReadBackPerPropertyWithPmsNames()
        {
            string lMessage;
            // The first two entries are identical, both Standard for type 10.
            var lPolicies = new List<Classes.WebRoomType.PolicySetup>
            {
                new Classes.WebRoomType.PolicySetup { RateNameID = Pms.Standard, ProductTypeID = 10 },
                new Classes.WebRoomType.PolicySetup { RateNameID = Pms.Standard, ProductTypeID = 10 },
                new Classes.WebRoomType.PolicySetup { RateNameID = Pms.Package, ProductTypeID = 11 }
            };

            // The same list succeeds with false and fails with true.
            Assert.True(Rooms.UploadPolicySetups(lPolicies, false, Pms.VenueID, 500, out lMessage));
            Assert.False(Rooms.UploadPolicySetups(lPolicies, true, Pms.VenueID, 500, out lMessage));

            var lRead = BookingsCom.GetPolicySetups(Pms.VenueID, 500);
            // Property 500 reads back two entries, so the duplicate collapses to one, and rate
            // names come from the PMS (Pms.Package reads as Bed and Breakfast). Property 501 gets
            // nothing.
            Assert.Equal(new[] { "Standard/Double", "Bed and Breakfast/Family" }, lRead.Select(P => P.RateName + "/" + P.ProductTypeName));
            Assert.Empty(BookingsCom.GetPolicySetups(Pms.VenueID, 501));
        }
    }
}
