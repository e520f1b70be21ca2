/*
 * Exercises the channel-property code against state that `Pms.Reset` rebuilds for every test,
 * because xUnit creates a fresh instance of the class per test and the constructor runs each time.
 * Each test starts with one property, "Seaview" with hotel code "H1", saved for `Pms.Booking`. The
 * tests drive `ChannelProperty` and `BookingsCom` calls and then read the results back through the
 * same classes or through the in-memory `SdlCache.PMS2WEB` collections. The helpers save
 * properties and upload room types, asserting success so that a setup failure shows its own
 * message.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ChannelManagement.Channels;
using ChannelManagement.Classes;
using SdlUtils;
using Xunit;
using static ChannelManagement.ChannelManagementStructs;
using ChannelProperty = ChannelManagement.ChannelProperty;

namespace ChannelManagement.Tests
{
    public class BookingsComTests
    {
        /// <summary>
        /// Id of the "Seaview" property saved in the constructor; most tests pass it as the target
        /// property.
        /// </summary>
        private readonly int mPropertyID;

        /// <summary>
        /// Resets first and then loads the channels, so the property is saved into clean state that
        /// already has its channel.
        /// </summary>
        public BookingsComTests()
        {
            Pms.Reset();
            Pms.UploadChannels();
            mPropertyID = saveProperty("Seaview", "H1");
        }

        /// <summary>
        /// Fails the test with the save's own message if saving fails, and returns the id given to
        /// the new property. The channel defaults to `Pms.Booking`.
        /// </summary>
        private static int saveProperty(string pName, string pHotelCode, int pChannelID = Pms.Booking)
        {
            string lMessage;
            int lPropertyID;
            Assert.True(ChannelProperty.SaveChannelPropertyInfo(new Classes.ChannelProperty { VenueID = Pms.VenueID, ChannelID = pChannelID, PropertyName = pName, HotelCode = pHotelCode, CAPIAuthorised = true }, out lMessage, out lPropertyID), lMessage);
            return lPropertyID;
        }

        private ResponseOf uploadRoomTypes(int pDoubleRooms, int pFamilyRooms)
        {
            // Product type 10 gets `pDoubleRooms` and every other type gets `pFamilyRooms`. Each
            // channel name is the type name plus " room", so "Double" becomes "Double room".
            var lTypes = BookingsCom.GetRoomTypes(Pms.VenueID, Pms.Booking).Select(T => { T.RoomCount = T.ProductTypeID == 10 ? pDoubleRooms : pFamilyRooms; T.ChannelTypeName = T.Name + " room"; return T; }).ToList();
            // Replaces the second image slot of the first type with a red picture tagged 4, which
            // the room-type test later reads back.
            lTypes[0].Images[1] = new ImageStruct { Base64Image = Pms.Picture(Color.Red).ToBase64String(), BDCTagID = 4 };
            return new ResponseOf(BookingsCom.UploadRoomTypes(lTypes, Pms.VenueID, mPropertyID, Pms.Booking));
        }

        /// <summary>
        /// Copies the result flag and message text out of the library's response struct so the
        /// tests can assert on them directly.
        /// </summary>
        private class ResponseOf
        {
            public readonly bool Result;
            public readonly string Message;

            public ResponseOf(SdlUtils.Structs.ResponseStruct pResponse)
            {
                Result = pResponse.Result;
                Message = pResponse.MessageText;
            }
        }

        [Fact]
        public void ChannelPropertiesAreSavedLoadedAndRemoved()
        {
            // Adds a second property on channel 545 so that filtering by channel, and removal, can
            // be checked against the constructor's property.
            var lAirbnbID = saveProperty("Seaview Airbnb", "", 545);

            // The tax number is not set by `saveProperty`, so it comes from the venue state that
            // `Pms.Reset` built.
            Assert.Equal("4100123456", ChannelProperty.LoadChannelProperty(mPropertyID).TaxRegNo);
            // A channel id of -1 returns the properties for every channel, which here means 2.
            Assert.Equal(2, BookingsCom.GetChannelProperties(Pms.VenueID, -1).Count);
            Assert.Equal(new[] { lAirbnbID }, BookingsCom.GetChannelProperties(Pms.VenueID, 545).Select(P => P.ChannelPropertyID));
            Assert.True(BookingsCom.GetCAPIAuthorised(Pms.VenueID, Pms.Booking, mPropertyID));

            Assert.True(ChannelProperty.UpdatePropertyHotelcode(mPropertyID, Pms.VenueID, "Seaview", "H1", "H2", 3));
            Assert.Equal("H2", BookingsCom.GetHotelCode(mPropertyID));
            // Venue 99 does not own the property, so the update is refused and the code stays
            // "H2".
            Assert.False(ChannelProperty.UpdatePropertyHotelcode(mPropertyID, 99, "Seaview", "H2", "H3", 3));

            Assert.True(ChannelProperty.RemoveChannelProperty(lAirbnbID, Pms.VenueID, "Seaview Airbnb", 3));
            Assert.Single(BookingsCom.GetChannelProperties(Pms.VenueID, -1));
            // Only the successful hotel-code update and the removal are logged, in that order. The
            // saves and the refused update add no entries.
            Assert.Equal(new[] { "User updated channel property hotelcode for 'Seaview' from 'H1' to 'H2'", "User removed channel property: 'Seaview Airbnb'" }, SdlActivityLog.Entries.Select(E => E.Description));
        }

        [Fact]
        public void PullingAHotelGivesThePropertyWithItsRoomsPoliciesAndFees()
        {
            string lMessage;
            // Puts two rooms on type 10 and none on any other type, so only the double type
            // belongs to the property when it is pulled.
            Assert.True(uploadRoomTypes(2, 0).Result);
            Rooms.UploadPolicySetups(new List<WebRoomType.PolicySetup> { new WebRoomType.PolicySetup { RateNameID = Pms.Standard, ProductTypeID = 10 } }, false, Pms.VenueID, mPropertyID, out lMessage);
            // Fee policies are keyed by hotel code, so this entry attaches to "H1".
            SdlCache.PMS2WEB.BookingComFeePolicies["H1"] = new List<SPMS2CRS.SdlFeePolicies> { new SPMS2CRS.SdlFeePolicies { Code = "CITY", Amount = 5, Type = "Tax" } };

            // Pulls with property id 77 rather than `mPropertyID`, and the next asserts show that
            // id is carried into the result unchanged.
            var lHotel = ChannelProperty.PullBookingComHotel(Pms.VenueID, 77, "H1", out lMessage);

            Assert.Equal(string.Empty, lMessage);
            Assert.Equal(77, lHotel.ChannelProperty.ChannelPropertyID);
            Assert.True(lHotel.ChannelProperty.CAPIAuthorised);
            Assert.Equal(Pms.Booking, lHotel.Channel.mChannel.ChannelID);
            Assert.Equal("Seaview Lodge", lHotel.VenueInfo.Name);
            Assert.Equal(Pms.Standard, lHotel.CancelPolicies.Single().RateNameID);
            Assert.Equal(new[] { "Double room" }, lHotel.OnlineRoomTypes.Select(T => T.BookingComName));
            Assert.Equal(new[] { 10 }, lHotel.WebRoomTypes.Select(T => T.ProductTypeID));
            // No restaurant has been saved, so the pulled restaurant has a null name.
            Assert.Null(lHotel.Restaurant.Name);
            // Beyond the single "CITY" fee added above, the result also contains a "RESORT" entry
            // with amount 0 and an empty type.
            Assert.Equal(new[] { "CITY:5:Tax", "RESORT:0:" }, lHotel.FeePolicies.Select(F => F.Code + ":" + F.Amount + ":" + F.Type));
        }

        [Fact]
        public void PullingAnUnknownHotelGivesItsMessageAndNoProperty()
        {
            string lMessage;

            // An unknown hotel code returns a result whose property is null, with the unknown code
            // quoted in the message.
            var lHotel = ChannelProperty.PullBookingComHotel(Pms.VenueID, mPropertyID, "NOPE", out lMessage);

            Assert.Null(lHotel.ChannelProperty);
            Assert.Contains("'NOPE'", lMessage);
        }

        [Fact]
        public void RestaurantAndAttractionsAreSaved()
        {
            string lMessage;
            // Saving an empty attractions list reports failure.
            Assert.False(ChannelProperty.SaveVenueAttractions(new List<SdlAttractions>()));
            Assert.True(ChannelProperty.SaveVenueAttractions(new List<SdlAttractions> { new SdlAttractions { VenueID = Pms.VenueID, Name = "Beach", Distance = 0.5 }, new SdlAttractions { VenueID = Pms.VenueID, Name = "Aquarium" } }));
            // Both attractions are stored, including "Aquarium", which has no distance set.
            Assert.Equal(2, SdlCache.PMS2WEB.Attractions.Count);

            Assert.True(ChannelProperty.SaveVenueRestaurant(new SdlRestaurant { Name = "The Galley", CuisineType = "Seafood" }, Pms.VenueID));

            // Pulling the hotel reads the cuisine type of the restaurant saved just above.
            Assert.Equal("Seafood", ChannelProperty.PullBookingComHotel(Pms.VenueID, mPropertyID, "H1", out lMessage).Restaurant.CuisineType);
        }

        [Fact]
        public void UploadChannelVenueInfoSendsTheSelectablePaymentTypes()
        {
            var lProperty = ChannelProperty.LoadChannelProperty(mPropertyID);
            lProperty.PropertyName = "Seaview Renamed";
            string lMessage;

            // Passes the property by reference. The next asserts show the renamed property is both
            // uploaded and saved, so the local object and the stored property agree.
            Assert.True(ChannelProperty.UploadChannelVenueInfo(ref lProperty, "Ann", "Smith", null, 3, out lMessage));

            // Of the venue's payment types, only "Visa" is expected to be sent.
            Assert.Equal(new[] { "Visa" }, SdlCache.PMS2WEB.BookingComUploads.Single().PaymentTypes);
            Assert.Equal("Seaview Renamed", lProperty.PropertyName);
            Assert.Equal("Seaview Renamed", BookingsCom.GetChannelProperties(Pms.VenueID, Pms.Booking).Single().PropertyName);
        }

        [Fact]
        public void UploadChannelRoomTypeInfoChecksTheInterfaceUserAndPropertyName()
        {
            var lProperty = ChannelProperty.LoadChannelProperty(mPropertyID);
            string lMessage;

            // User 3 resolves to first name "Ann", which appears in the single upload recorded.
            Assert.True(BookingsCom.UploadChannelRoomTypeInfo(lProperty, 3, out lMessage), lMessage);
            Assert.Equal("Ann", SdlCache.PMS2WEB.BookingComUploads.Single().GeneralFirstname);

            lProperty.PropertyName = "";
            Assert.False(BookingsCom.UploadChannelRoomTypeInfo(lProperty, 0, out lMessage));
            // User 0 and an empty property name are each reported as not specified, one per line,
            // followed by a blank line and a closing instruction.
            Assert.Equal("Interface user not Specified\nProperty name not Specified\n\nPlease update these details and try again", lMessage);

            // User 4 exists but has no names, so the message lists the missing first and last
            // names instead of a missing user.
            SdlUsers.Table.Add(new SdlUser { UserID = 4 });
            Assert.False(BookingsCom.UploadChannelRoomTypeInfo(lProperty, 4, out lMessage));
            Assert.StartsWith("Interface user first name not Specified\nInterface user last name not Specified\nProperty name not Specified", lMessage);

            // User 5 is in no table, so the message starts with "not found".
            Assert.False(BookingsCom.UploadChannelRoomTypeInfo(lProperty, 5, out lMessage));
            Assert.StartsWith("Interface user not found", lMessage);
        }

        [Fact]
        public void GalleryImagesAreReplacedAndPaddedToSixteen()
        {
            var lImages = new List<ImageStruct>
            {
                new ImageStruct { ImageID = 1, BDCTagID = 11, Base64Image = Pms.Picture(Color.Red).ToBase64String(), IsMain = true },
                new ImageStruct { ImageID = -1, Base64Image = string.Empty },
                new ImageStruct { ImageID = 2, BDCTagID = 12, Base64Image = Pms.Picture(Color.Blue).ToBase64String() }
            };
            string lMessage;

            Assert.True(BookingsCom.UploadGalleryImages(lImages, Pms.VenueID, mPropertyID, 3, false, out lMessage));
            // Uploading the same list a second time still yields 16 slots, so an upload replaces
            // the stored gallery rather than adding to it.
            Assert.True(BookingsCom.UploadGalleryImages(lImages, Pms.VenueID, mPropertyID, 3, false, out lMessage));

            var lGallery = BookingsCom.GetGalleryImages(Pms.VenueID, mPropertyID);
            Assert.Equal(16, lGallery.Count);
            // The blank entry does not land between the two real images, and the slot after them
            // carries tag -1.
            Assert.Equal(new[] { 11, 12, -1 }, lGallery.Take(3).Select(I => I.BDCTagID));
            Assert.True(lGallery[0].IsMain);
            // Reads pixel (1,1) to confirm that slot 2 holds the blue picture and not the red one.
            Assert.Equal(Color.Blue.ToArgb(), lGallery[1].Base64Image.Base64StringToBitmap().GetPixel(1, 1).ToArgb());

            // Deleting the gallery leaves nothing to load, not even the padding slots.
            Assert.True(ChannelProperty.DeleteGalleryImages(Pms.VenueID, mPropertyID));
            Assert.Empty(ChannelProperty.LoadGalleryImages(Pms.VenueID, mPropertyID));
        }

        [Fact]
        public void GalleryUploadToBookingComChecksTheInterfaceUserFirst()
        {
            string lMessage;
            // With the venue's interface user set to -1, an upload to the channel (the `true`
            // argument) is refused before anything is sent.
            SdlCache.ActiveVenue.InterfaceUserID = -1;

            Assert.False(BookingsCom.UploadGalleryImages(new List<ImageStruct>(), Pms.VenueID, mPropertyID, 3, true, out lMessage));
            Assert.StartsWith("Interface user not Specified", lMessage);

            SdlCache.ActiveVenue.InterfaceUserID = 3;
            // Once user 3 is the venue's interface user, even an empty image list produces one
            // upload, carrying that user's first name.
            Assert.True(BookingsCom.UploadGalleryImages(new List<ImageStruct>(), Pms.VenueID, mPropertyID, 3, true, out lMessage));
            Assert.Equal("Ann", SdlCache.PMS2WEB.BookingComUploads.Single().GeneralFirstname);
        }

        [Fact]
        public void RoomTypesWithRoomsAreUploadedWithImagesAndOthersRemoved()
        {
            Assert.Equal(new[] { "Double", "Family" }, BookingsCom.GetRoomTypes(Pms.VenueID, Pms.Booking).Select(T => T.Name));

            // The first upload gives both types rooms. The second leaves "Family" with none, so
            // that type is taken off the property.
            Assert.True(uploadRoomTypes(2, 1).Result);
            Assert.True(uploadRoomTypes(2, 0).Result);

            var lTypes = BookingsCom.GetRoomTypes(Pms.VenueID, Pms.Booking);
            // The channel names given during the upload stay on both types, including "Family",
            // which no longer belongs to the property.
            Assert.Equal(new[] { "Double room", "Family room" }, lTypes.Select(T => T.ChannelTypeName));
            // Ordered by product type, the double type keeps the property id and the family type
            // goes back to -1.
            Assert.Equal(new[] { mPropertyID, -1 }, SdlCache.PMS2WEB.RoomTypes.OrderBy(T => T.ProductTypeID).Select(T => T.ChannelPropertyID));
            Assert.Equal(4, lTypes[0].Images[1].BDCTagID);
            // The first image slot was never filled, so its data stays null.
            Assert.Null(lTypes[0].Images[0].Base64Image);
            Assert.Contains(SdlCache.PMS2WEB.Images, I => I.TableName == "SdRoomTypes" && I.FieldName == "Image2" && I.TagID == 10);
            // Channel names are stored per channel, so channel 545 still sees the plain type name
            // "Double".
            Assert.Equal("Double", BookingsCom.GetRoomTypes(Pms.VenueID, 545)[0].ChannelTypeName);
        }

        [Fact]
        public void ARoomTypeImageIsSavedAndUploadedOrDeleted()
        {
            string lMessage;
            // Saving an image into field "Image3" of type 11 sets that type's Image3ID and records
            // one image upload.
            Assert.True(ChannelProperty.UploadRoomTypeImage(new SdlImage { Image = Pms.Picture(Color.Red), BDCTagID = 3 }, Pms.VenueID, 11, "Image3"));
            var lImageID = SdlCache.GetProductType(11).Image3ID;
            Assert.Equal(3, new SdlImage(lImageID).BDCTagID);
            Assert.Single(SdlCache.PMS2WEB.Images);

            // An empty `SdlImage` deletes the image: the id goes back to -1, the bitmap is gone
            // and the upload record is removed.
            Assert.True(ChannelProperty.UploadRoomTypeImage(new SdlImage(), Pms.VenueID, 11, "Image3"));

            Assert.Equal(-1, SdlCache.GetProductType(11).Image3ID);
            Assert.Null(SdlImage.GetBitmap(lImageID));
            Assert.Empty(SdlCache.PMS2WEB.Images);
            // Removing a room type from a property id that was never saved fails.
            Assert.False(ChannelProperty.RemoveRoomTypeFromProperty(mPropertyID + 1, 11, out lMessage));
        }

        [Fact]
        public void RoomTypesMatchByRoomCodeAndUnmatchedOnesAreListed()
        {
            uploadRoomTypes(1, 1);
            // Gives the double type the room code that the first channel entry will match.
            SdlCache.PMS2WEB.RoomTypes.Single(T => T.ProductTypeID == 10).BookingComRoomCode = "R-DBL";
            var lChannelTypes = new List<WebRoomType> { new WebRoomType { BookingComRoomCode = "R-DBL" }, new WebRoomType { BookingComRoomCode = "R-XXX" } };

            var lMatch = BookingsCom.GetRoomTypeMatch(lChannelTypes, Pms.VenueID, Pms.Booking, mPropertyID);

            // The matched channel entry takes product type 10, and the unmatched code "R-XXX"
            // keeps 0.
            Assert.Equal(new[] { 10, 0 }, lMatch.ChannelRoomTypes.Select(T => T.ProductTypeID));
            // Local types that no channel entry matched are listed, which here is only "Family".
            Assert.Equal(new[] { "Family" }, lMatch.LordaliaWebRoomTypes.Select(T => T.ProductTypeName));
        }

        [Fact]
        public void PromotionsAndOpportunitiesAreKeptPerProperty()
        {
            string lMessage;
            Assert.True(BookingsCom.UploadBDCPromotions(new List<BDCPromotion> { new BDCPromotion { VenueID = Pms.VenueID, ChannelPropertyID = mPropertyID, Name = "Early bird", Discount = 10 } }, out lMessage));
            Assert.Equal(new[] { "Early bird" }, BookingsCom.GetBDCPromotions(Pms.VenueID, mPropertyID).Select(P => P.Name));
            // Promotions are filtered by property, so another property id returns none.
            Assert.Empty(BookingsCom.GetBDCPromotions(Pms.VenueID, mPropertyID + 1));

            SdlCache.PMS2WEB.Opportunities.Add(new SPMS2CRS.BDCOpportunity { OpportunityID = 9, VenueID = Pms.VenueID, ChannelPropertyID = mPropertyID, Title = "Add photos" });
            var lOpportunity = BookingsCom.GetBDCOpportunities(Pms.VenueID, mPropertyID).Single();
            lOpportunity.Implemented = true;
            // Uploading an opportunity updates the stored one with the same id, so the flag reads
            // back as implemented.
            Assert.True(BookingsCom.UploadOpportunity(lOpportunity, out lMessage));
            Assert.True(BookingsCom.GetBDCOpportunities(Pms.VenueID, mPropertyID).Single().Implemented);

            lOpportunity.OpportunityID = 10;
            // No stored opportunity has id 10, so the upload fails.
            Assert.False(BookingsCom.UploadOpportunity(lOpportunity, out lMessage));
        }

        [Fact]
        public void RateInfoAndStatusAreAnsweredForTheProperty()
        {
            string lMessage;
            // Rate info cannot be uploaded until a policy setup exists for the property.
            Assert.False(BookingsCom.UploadBookingComRateInfo(mPropertyID, out lMessage));
            Rooms.UploadPolicySetups(new List<WebRoomType.PolicySetup> { new WebRoomType.PolicySetup { RateNameID = Pms.Standard, ProductTypeID = 10 } }, true, Pms.VenueID, mPropertyID, out lMessage);

            Assert.True(BookingsCom.UploadBookingComRateInfo(mPropertyID, out lMessage));
            Assert.True(BookingsCom.CheckBookingComVenueStatus(mPropertyID, "Status", out lMessage));
            // The message is the given prefix followed by the name, the hotel code in parentheses,
            // and the counts. No room types were uploaded in this test, so that count is 0.
            Assert.Equal("Status: Seaview (H1) has 0 room type(s) and 1 rate policies", lMessage);
            // An unknown property id makes the status check fail.
            Assert.False(BookingsCom.CheckBookingComVenueStatus(mPropertyID + 1, "Status", out lMessage));
        }

        [Fact]
        public void AirbnbReservationsAreCancelledWithAReason()
        {
            SdlCache.PMS2WEB.AirbnbCancelReasons.Add(new SPMS2CRS.AirbnbCancelReason { Code = "GUEST", Description = "Guest asked" });
            SdlCache.PMS2WEB.UploadReservation(Pms.VenueID, 60, "AB-1");
            var lCancel = new CancelChannelRes { VenueID = Pms.VenueID, ChannelPropertyID = mPropertyID, WebResNumber = "AB-1", ReasonCode = "GUEST" };
            string lMessage;

            // Reasons are looked up for the reservation uploaded just above under "AB-1".
            Assert.Equal(new[] { "Guest asked" }, BookingsCom.GetAirbnbCancelReasons(Pms.VenueID, mPropertyID, "AB-1").Select(R => R.Description));
            Assert.True(BookingsCom.CancelChannelReservation(lCancel, out lMessage));
            // The first cancel removes the reservation, so a second cancel fails and names it as
            // not found.
            Assert.False(BookingsCom.CancelChannelReservation(lCancel, out lMessage));
            Assert.Equal("Reservation 'AB-1' not found", lMessage);
        }
    }
}
