// Stand-in for the maker's SdlUtils.Enums: the enumerations the files in src/ use.
// Booking.com (84) and Airbnb (545) are the numbers src/ was written for; the other channel numbers are this stand-in's own.
namespace SdlUtils.Enums
{
    public enum WebChannels
    {
        Expedia = 85,
        Booking = 84,
        Airbnb = 545
    }

    public enum ChannelID
    {
        Expedia = 85,
        Booking = 84,
        RezLive = 104,
        Airbnb = 545
    }

    public enum ProductTypeTypes
    {
        NONE = 0,
        Accommodation = 1
    }

    public enum ActivityCategory
    {
        Venue,
        VenueSetup,
        Internet,
        Channels,
        UserConfig
    }
}
