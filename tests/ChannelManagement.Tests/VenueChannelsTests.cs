/*
 * Checks how VenueChannels reads and writes a venue's channel links. It covers channel info lists
 * with currency symbols, single-channel lookup, channel properties, commission settings saved
 * through Venue, currency queries and contract agreements. The constructor resets state before
 * every test, and most tests then call Pms.UploadChannels, after which the venue has Pms.Booking
 * and Pms.OwnWebsite.
 */
using System.Collections.Generic;
using System.Linq;
using SdlUtils;
using SdlUtils.Structs;
using Xunit;

namespace ChannelManagement.Tests
{
    public class VenueChannelsTests
    {
        public VenueChannelsTests()
        {
            Pms.Reset();
        }

        [Fact]
        public void UploadedChannelsComeBackWithTheirCurrencySymbol()
        {
            Pms.UploadChannels();

            var lInfos = VenueChannels.GetVenueChannelInfos(Pms.VenueID);

            // Channels come back in the order Pms.Booking, Pms.OwnWebsite. Each symbol follows
            // that channel's currency number: R for Pms.Booking (710) and $ for Pms.OwnWebsite.
            Assert.Equal(new[] { "R", "$" }, lInfos.Channels.Select(C => C.mVenueChannel.CurrencySymbol));
            Assert.Equal(new[] { "Booking.com", "Own Website" }, lInfos.Channels.Select(C => C.mChannel.Name));
        }

        [Fact]
        public void GetVenueChannelGivesTheChannelOrAnEmptyOne()
        {
            Pms.UploadChannels();

            Assert.Equal(2, VenueChannels.GetVenueChannels1(Pms.VenueID).Count);
            Assert.Equal("$", VenueChannels.GetVenueChannel(Pms.VenueID, Pms.OwnWebsite).mVenueChannel.CurrencySymbol);
            // Channel 545 is not on this venue. The lookup still returns a value, but its mChannel
            // is null, so callers must check for that instead of catching an exception.
            Assert.Null(VenueChannels.GetVenueChannel(Pms.VenueID, 545).mChannel);
        }

        [Fact]
        public void ChannelInfosAddBookingComPropertiesOnlyWhenTheVenueHasBookingCom()
        {
            string lMessage;
            int lPropertyID;
            // The property is saved while the venue has only Pms.OwnWebsite, so the first info
            // read lists no properties. Once Pms.Booking is uploaded, the same property appears
            // under the ID returned here.
            ChannelProperty.SaveChannelPropertyInfo(new Classes.ChannelProperty { VenueID = Pms.VenueID, ChannelID = Pms.Booking, PropertyName = "Seaview" }, out lMessage, out lPropertyID);
            Assert.True(VenueChannels.UploadVenueChannels(new[] { Pms.Channel(Pms.OwnWebsite, "Own Website", 840, true) }, out lMessage));

            Assert.Empty(VenueChannels.GetVenueChannelInfos(Pms.VenueID).ChannelProperties);

            Pms.UploadChannels();
            Assert.Equal(lPropertyID, VenueChannels.GetVenueChannelInfos(Pms.VenueID).ChannelProperties.Single().ChannelPropertyID);
        }

        [Fact]
        public void VenueUploadVenueChannelsChangesTheMatchingChannels()
        {
            Pms.UploadChannels();

            // Only the Pms.Booking row is passed. Commission deducted lands on mChannel and the
            // percent on mVenueChannel (12.5 as double read back as 12.5f). Currency 840 changes
            // the symbol from R to $.
            var lResult = new Venue(Pms.VenueID, Pms.Booking).UploadVenueChannels(new List<UploadVenueChannelModel>
            {
                new UploadVenueChannelModel { ChannelID = Pms.Booking, CommDeducted = true, SaveComms = true, CommPerc = 12.5, CurrencyNumber = 840 }
            }, 3);

            Assert.True(lResult.Result);
            var lBooking = VenueChannels.GetVenueChannel(Pms.VenueID, Pms.Booking);
            Assert.True(lBooking.mChannel.CommissionDeducted);
            Assert.Equal(12.5f, lBooking.mVenueChannel.CommissionPerc);
            Assert.Equal("$", lBooking.mVenueChannel.CurrencySymbol);
            // SaveComms is true only for Pms.Booking, the one channel changed here.
            Assert.Equal(new[] { true, false }, VenueChannels.GetVenueChannelsSaveComms(Pms.VenueID).Select(S => S.SaveComms));
        }

        [Fact]
        public void UploadingAChannelWithoutItsVenueFails()
        {
            var lChannel = Pms.Channel(Pms.Booking, "Booking.com", 710);
            // With VenueID 0 the upload fails and explains why in lMessage.
            lChannel.mVenueChannel.VenueID = 0;
            string lMessage;

            Assert.False(VenueChannels.UploadVenueChannels(new[] { lChannel }, out lMessage));
            Assert.NotEmpty(lMessage);
        }

        [Fact]
        public void ChannelCurrencyIsAnsweredFromTheUploadedChannels()
        {
            // Before any upload the currency lookup returns -1 instead of throwing.
            Assert.Equal(-1, VenueChannels.GetVenueChannelCurrencyNumber(Pms.Booking, Pms.VenueID));
            Pms.UploadChannels();

            Assert.Equal(710, VenueChannels.GetVenueChannelCurrencyNumber(Pms.Booking, Pms.VenueID));
            Assert.True(VenueChannels.GetVenueChannelsIsCurrencyInUse(Pms.VenueID, 840));
            Assert.False(VenueChannels.GetVenueChannelsIsCurrencyInUse(Pms.VenueID, 978));
        }

        [Fact]
        public void ContractAgreementIsSavedOnlyForAChannelOfTheVenue()
        {
            Pms.UploadChannels();
            var lContract = new SPMS2CRS.ChannelContracts.ContractDetailsStruct { VenueID = Pms.VenueID, ChannelID = Pms.Booking };

            // Pms.Booking's ID, 84, ends the contract URL and also shows in the single activity
            // log entry written on save.
            Assert.EndsWith("channelid=84", VenueChannels.GetChannelContractURL(Pms.Booking));
            Assert.Equal("Saved Contract Agreement !", VenueChannels.SaveContractAgreement(lContract, 3).MessageText);
            Assert.Contains("channel ID: 84", SdlActivityLog.Entries.Single().Description);

            lContract.ChannelID = 545;
            // Channel 545 is not a channel of this venue, so the save reports failure.
            Assert.False(VenueChannels.SaveContractAgreement(lContract, 3).Result);
        }
    }
}
