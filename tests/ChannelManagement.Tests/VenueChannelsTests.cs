using System.Linq;
using SdlUtils;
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

            Assert.Equal(new[] { "R", "$" }, lInfos.Channels.Select(C => C.mVenueChannel.CurrencySymbol));
            Assert.Equal(new[] { "Booking.com", "Own Website" }, lInfos.Channels.Select(C => C.mChannel.Name));
        }
    }
}
