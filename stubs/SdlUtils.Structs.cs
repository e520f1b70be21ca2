// Stand-in for the maker's SdlUtils.Structs: the structs the files in src/ use.
namespace SdlUtils.Structs
{
    public struct ResponseStruct
    {
        public int ID;
        public bool Result;
        public string MessageText;
        public string CaptionText;
    }

    public struct ComboStruct
    {
        public int ID;
        public string Text;
    }

    public struct RatesSetup
    {
        public string RateName;
        public int PublictRateID;
        public string IncludedPriceText;
    }

    public struct RoomTypeImageStruct
    {
        public int ProductTypeID;
        public SdlImage Image1;
        public SdlImage Image2;
        public SdlImage Image3;
        public SdlImage Image4;
    }

    public struct UploadVenueChannelModel
    {
        public int ChannelID;
        public bool CommDeducted;
        public bool SaveComms;
        public double CommPerc;
        public int CurrencyNumber;
    }
}
