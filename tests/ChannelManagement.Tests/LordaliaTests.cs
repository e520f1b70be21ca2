/*
 * Exercises the Lordalia channel class against the static SdlCache. Each test starts from the
 * venue that Pms.Reset builds and the two channels that Pms.UploadChannels adds, calls one Get or
 * Upload method, then checks two things: what the upload left in SdlCache and its PMS2WEB service,
 * and what a fresh Get reads back. The tests cover agents, specials, extra products, room types,
 * the logo and gallery images, and guest field settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ChannelManagement.Channels;
using SdlUtils;
using SPMS2CRS;
using Xunit;
using static ChannelManagement.ChannelManagementStructs;
using SdlImage = SdlUtils.SdlImage;

namespace ChannelManagement.Tests
{
    public class LordaliaTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so this constructor rebuilds the shared
        /// static cache before each one. Channels are uploaded after Reset because Reset swaps in a
        /// new PMS2WEB service.
        /// </summary>
        public LordaliaTests()
        {
            Pms.Reset();
            Pms.UploadChannels();
        }

        [Fact]
        public void AgentsAreUploadedWithTheirRatesAndReadBackByName()
        {
            var lLordalia = new Lordalia(Pms.VenueID, Pms.OwnWebsite);

            var lResult = lLordalia.UploadAgents(new List<SdlAgent> { new SdlAgent { AgentID = 1, Name = "Zeta Tours", RateNameID = Pms.Package }, new SdlAgent { AgentID = 2, Name = "Alpha Travel", RateNameID = Pms.Standard } });

            Assert.True(lResult.Result);
            // Agents are expected back sorted by name, not in upload order.
            Assert.Equal(new[] { "Alpha Travel", "Zeta Tours" }, lLordalia.GetAgents().Select(A => A.Name));
            // The agents' rates are uploaded too, in agent order: Package for the first agent,
            // then Standard.
            Assert.Equal(new[] { Pms.Package, Pms.Standard }, SdlCache.PMS2WEB.RateNames.Select(R => R.RateNameID));
            // Breakfast is expected as the only web product because it is the one product priced
            // under the Package rate (product 201 in Pms.Reset); Wine has no package price.
            Assert.Equal(new[] { "Breakfast" }, SdlCache.PMS2WEB.Products.Select(P => P.Code));
            // An agent with an empty name is expected to make the whole upload fail.
            Assert.False(lLordalia.UploadAgents(new List<SdlAgent> { new SdlAgent { Name = "" } }).Result);
        }

        [Fact]
        public void SpecialsUploadTheirRatesAndAPackageWithRefusedExtrasIsNamed()
        {
            // Specials 16 and 18 are the web special kinds that the active specials below point to
            // by SpecialID.
            SdlCache.PMS2WEB.Specials.Add(new SdlSpecial { SpecialID = 16, Description = "Stay longer" });
            SdlCache.PMS2WEB.Specials.Add(new SdlSpecial { SpecialID = 18, Description = "Rate special" });
            SdlCache.RateNames.Add(new SdhRateName { RateNameID = 9, Name = "Dinner package", IsPackage = true });
            // Gives package 9 an extra, product 202 of type 21, with rate type 0. The rates tests
            // treat that type as a per-reservation extra and refuse it, and here it is expected to
            // stop the Dinner deal.
            Pms.AddMonthRate(9, 0, 202, 21, 0, 90);
            var lFrom = new DateTime(2027, 1, 1);
            var lSpecials = new List<LordaliaActiveSpecial>
            {
                new LordaliaActiveSpecial { SpecialID = 18, Description = "Breakfast deal", StartDate = lFrom, EndDate = lFrom.AddDays(9), RateNameID = Pms.Package, Voucher = "BB" },
                new LordaliaActiveSpecial { SpecialID = 18, Description = "Dinner deal", StartDate = lFrom, EndDate = lFrom, RateNameID = 9 },
                new LordaliaActiveSpecial { SpecialID = 16, Description = "Stay 3 pay 2", StartDate = lFrom, EndDate = lFrom, Value1 = 3, Value2 = 2 }
            };

            var lResult = Lordalia.UploadSpecials(lSpecials, Pms.VenueID, Pms.OwnWebsite, 3);

            // One refused special makes the overall result false, yet the asserts below show the
            // other two still uploaded.
            Assert.False(lResult.Result);
            Assert.StartsWith("'Dinner deal' could not be uploaded as 'Package rate selected", lResult.MessageText);
            Assert.Equal(new[] { "Stay longer", "Rate special" }, Lordalia.GetAllSpecials(Pms.VenueID).Select(S => S.Description));
            // A dated special with a voucher gets its date range and voucher code appended to its
            // description, with the end nine days after the start. The descriptions are sorted
            // first so the read order is not checked.
            Assert.Equal(new[] { "Breakfast deal between 01 January 2027 and 10 January 2027 - Voucher code: BB", "Stay 3 pay 2" }, Lordalia.GetActiveSpecials(Pms.VenueID).Select(S => S.Description).OrderBy(D => D));
            // Only the two accepted specials are stored, listed by SpecialID in upload order; the
            // refused Dinner deal is absent.
            Assert.Equal(new[] { 18, 16 }, Lordalia.GetSdlChannelVenueSpecials(Pms.VenueID).Select(S => S.SpecialID));
            Assert.Equal(3, Lordalia.GetWebSpecials(Pms.VenueID).Single(S => S.SpecialID == 16).Value1);
            // Only the Package rate reaches the web, because rate 9 was refused along with its
            // special.
            Assert.Equal(new[] { Pms.Package }, SdlCache.PMS2WEB.RateNames.Select(R => R.RateNameID));
        }

        [Fact]
        public void ExtraProductsAreReplacedWithTheirImages()
        {
            // Wine (product 202) starts with a saved second image, so the test can check that
            // clearing Image2 removes it from the PMS.
            var lOld = new SdlImage { Image = Pms.Picture(Color.Black) };
            lOld.Save();
            SdlCache.Products.Single(P => P.ProductID == 202).Image2ID = lOld.ImageID;
            // Extras are the own-website products, expected in the order Breakfast then Wine.
            var lExtras = Lordalia.GetExtraProducts(Pms.VenueID);
            Assert.Equal(new[] { "Breakfast", "Wine" }, lExtras.Select(E => E.Name));
            var lBreakfast = lExtras[0];
            // The spaces around the description are expected to be trimmed on upload.
            lBreakfast.Description = " Full English ";
            lBreakfast.UnitPrice = 150;
            lBreakfast.MaxQuantity = 4;
            lBreakfast.Image1 = Pms.Picture(Color.Yellow).ToBase64String();
            var lWine = lExtras[1];
            lWine.Image2 = null;

            Assert.True(Lordalia.UploadExtraProducts(new List<Lordalia.ExtraProductDetails> { lBreakfast, lWine }, Pms.VenueID, 3).Result);
            // A second upload of the same list must replace the web products, not duplicate them,
            // leaving two.
            Assert.True(Lordalia.UploadExtraProducts(new List<Lordalia.ExtraProductDetails> { lBreakfast, lWine }, Pms.VenueID, 3).Result);

            Assert.Equal(2, Lordalia.GetExtraProductsWeb(Pms.VenueID).Count);
            var lRead = Lordalia.GetExtraProducts(Pms.VenueID)[0];
            Assert.Equal("Full English", lRead.Description);
            Assert.Equal(150, lRead.UnitPrice);
            // Image1 decodes back to a bitmap whose corner pixel is yellow, so the uploaded
            // picture is what is returned.
            Assert.Equal(Color.Yellow.ToArgb(), lRead.Image1.Base64StringToBitmap().GetPixel(0, 0).ToArgb());
            // Setting Image2 to null resets Wine's Image2ID to -1, and only one product image
            // stays on the web.
            Assert.Equal(-1, SdlCache.Products.Single(P => P.ProductID == 202).Image2ID);
            Assert.Single(SdlCache.PMS2WEB.Images, I => I.TableName == "SdProducts");
        }

        [Fact]
        public void RoomTypesWithRoomsAreUploadedAndEachPmsTypeSaved()
        {
            // A web facility is added so that GetAllRoomTypeFacilities has something to read.
            SdlCache.PMS2WEB.RoomTypeFacilities.Add(new SdlRoomType.RoomTypeFacility { FacilityID = 1, Description = "Wifi" });
            SdlCache.GetProductType(11).Description = "Family room";
            var lTypes = Lordalia.GetRoomTypes(Pms.VenueID);
            // Only the accommodation types are room types (10 Double and 11 Family); Meals and Bar
            // are left out.
            Assert.Equal(new[] { "Double", "Family" }, lTypes.Select(T => T.Name));
            Assert.Equal("Family room", lTypes[1].Description);
            var lDouble = lTypes[0];
            // Double gets a room count and a changed image. Family changes only its texts.
            lDouble.RoomCount = 2;
            lDouble.Description = "Sea facing double";
            lDouble.MaxGuests = 3;
            lDouble.Image1 = Pms.Picture(Color.Red).ToBase64String();
            lDouble.Image1Changed = true;
            var lFamily = lTypes[1];
            lFamily.ChildPolicy = "Children welcome";
            lFamily.Description = "Stone chalet by the dam";

            Assert.True(Lordalia.UploadRoomTypes(new List<Lordalia.RoomTypeDetails> { lDouble, lFamily }, Pms.VenueID).Result);

            // Only Double, whose RoomCount was set, reaches the web room types. The PMS copies of
            // both types are still saved, as the next lines check.
            Assert.Equal(new[] { "Sea facing double" }, SdlCache.PMS2WEB.RoomTypes.Select(T => T.ProductTypeDescription));
            Assert.Equal(3, SdlCache.GetProductType(10).MaxPax);
            Assert.Equal("Children welcome", SdlCache.GetProductType(11).ChildPolicy);
            Assert.NotNull(Lordalia.GetRoomTypes(Pms.VenueID)[0].Image1);
            Assert.Equal(new[] { "Sea facing double", "Stone chalet by the dam" }, Lordalia.GetRoomTypes(Pms.VenueID).Select(T => T.Description));
            Assert.Equal(new[] { "Wifi" }, Lordalia.GetAllRoomTypeFacilities().Select(F => F.Description));

            // Clearing Image1 and uploading again removes the picture: Image1ID goes back to -1
            // and no web image remains.
            lDouble.Image1 = null;
            Lordalia.UploadRoomTypes(new List<Lordalia.RoomTypeDetails> { lDouble }, Pms.VenueID);
            Assert.Equal(-1, SdlCache.GetProductType(10).Image1ID);
            Assert.Empty(SdlCache.PMS2WEB.Images);
        }

        [Fact]
        public void ImagesAreTheLogoAndTheGalleryPaddedToSixteen()
        {
            var lImages = Lordalia.GetImages(Pms.VenueID);
            // Even with no gallery images stored, 16 slots come back.
            Assert.Equal(16, lImages.GalleryImages.Count);
            lImages.LogoImage.Base64Image = Pms.Picture(Color.Blue).ToBase64String();
            // ImageID -1 marks a new picture, here placed in slots 0 and 5.
            lImages.GalleryImages[0] = new ImageStruct { ImageID = -1, Base64Image = Pms.Picture(Color.Green).ToBase64String() };
            lImages.GalleryImages[5] = new ImageStruct { ImageID = -1, Base64Image = Pms.Picture(Color.Red).ToBase64String() };

            Assert.True(Lordalia.UploadImages(lImages, Pms.VenueID).Result);
            // An identical second upload must not add more gallery images.
            Assert.True(Lordalia.UploadImages(lImages, Pms.VenueID).Result);

            var lRead = Lordalia.GetImages(Pms.VenueID);
            Assert.Equal(16, lRead.GalleryImages.Count);
            // The read-back still has 16 slots, with only the two pictures filled.
            Assert.Equal(2, lRead.GalleryImages.Count(I => !string.IsNullOrEmpty(I.Base64Image)));
            Assert.Equal(2, SdlCache.PMS2WEB.GalleryImages.Count);
            // Once saved, the logo carries a positive image ID.
            Assert.True(lRead.LogoImage.ImageID > 0);

            // A null logo image deletes it: the venue's MainImageID returns to -1 and the web
            // MainImage entry is removed.
            lRead.LogoImage.Base64Image = null;
            Lordalia.UploadImages(lRead, Pms.VenueID);
            Assert.Equal(-1, SdlCache.ActiveVenueFromDB.MainImageID);
            Assert.DoesNotContain(SdlCache.PMS2WEB.Images, I => I.FieldName == "MainImage");
        }

        [Fact]
        public void GuestFieldSettingsGoToThePmsAndTheCrsVenue()
        {
            var lSettings = new Lordalia.LordaliaGuestFieldSettings { EnforceTelNo = true, ShowTelNo = true, AllowPayLater = true };
            // This upload is expected to fail while the venue has not yet been uploaded on the CRS
            // side.
            Assert.False(Lordalia.UploadEnforcedFieldSettings(lSettings, Pms.VenueID).Result);
            // Uploading the venue details first is what lets the second attempt succeed.
            new Venue(Pms.VenueID, -1).UploadVenueDetails(new SdlVenueInfo(Pms.VenueID), 3);

            Assert.True(Lordalia.UploadEnforcedFieldSettings(lSettings, Pms.VenueID).Result);
            var lVenue = SdlCache.ActiveVenueFromDB;
            // The PMS venue takes the telephone and pay-later flags and is marked CRS active.
            Assert.True(lVenue.EnforceOnlineTelNo && lVenue.AllowPayLater && lVenue.CRSActive);
            Assert.True(SdlCache.PMS2WEB.Venues.Single().EnforceTelNo);
            // Flags left unset, such as the address one, stay false on the web venue.
            Assert.False(SdlCache.PMS2WEB.Venues.Single().EnforceAddress);
        }
    }
}
