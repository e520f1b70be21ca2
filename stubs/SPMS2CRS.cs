// Stand-in for the maker's SPMS2CRS assembly: the [Serializable] data types that cross the CRS web service
// (every payload a BinaryFormatter byte[]), written from their callers in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace SPMS2CRS
{
    [Serializable]
    public struct VenueChannelInfo
    {
        public SdlChannel mChannel;
        public SdlVenueChannel mVenueChannel;
        public List<int> ProductIDs;
    }

    [Serializable]
    public class SdlChannel
    {
        public int ChannelID;
        public string Name;
        public bool OwnWebsiteChannel;
        public bool CommissionDeducted;
    }

    [Serializable]
    public struct VenueChannelRatesStruct
    {
        public int RateNameID;
    }

    [Serializable]
    public class SdlVenueChannel
    {
        public int VenueID;
        public int ChannelID;
        public int CurrencyNumber;
        public string CurrencySymbol;
        public bool SaveComms;
        public float CommissionPerc;
        public int RateNameID;
        public int RateNameID2;
        public int RateNameID3;
        public int RateNameID4;
        public string RateName;
        public string RateName2;
        public string RateName3;
        public string RateName4;
        public string IncludedPriceText;
        public string IncludedPriceText2;
        public string IncludedPriceText3;
        public string IncludedPriceText4;
        public List<VenueChannelRatesStruct> Rates;

        [Serializable]
        public struct SaveCommsStruct
        {
            public int ChannelID;
            public bool SaveComms;
        }

        [Serializable]
        public class ChannelManagerRateInfo
        {
            public int VenueID;
            public int ChannelID;
            public int ChannelPropertyID;
            public int RateNameID;
            public string RateName;
            public string RateDesc;
            public int CurrencyNumber;
            public string CurrencySymbol;
            public bool IsPackage;
            public bool IsPackageInclusive;
        }
    }

    public static class ChannelContracts
    {
        /// <summary>The base URL of the channel contracts; the environment variable CRS_CONTRACT_BASE_URL overrides it.</summary>
        public static string BaseUrl = Environment.GetEnvironmentVariable("CRS_CONTRACT_BASE_URL") ?? "http://localhost/contracts/";

        public struct ContractDetailsStruct
        {
            public int VenueID;
            public int ChannelID;
        }

        public static string GetContractUrl(int pChannelID)
        {
            return BaseUrl.TrimEnd('/') + "/contract.aspx?channelid=" + pChannelID;
        }
    }

    [Serializable]
    public class SdlVenue
    {
        public int VenueID;
        public int Rooms;
        public string Name;
        public string Groupname1;
        public string Groupname2;
        public string Groupname3;
        public string PostalAddress;
        public string PostalProv;
        public string PostalCode;
        public string PostalCity;
        public int PostalCountryID;
        public string PhysicalAddress;
        public string PhysicalProv;
        public string PhysicalCode;
        public string PhysicalCity;
        public int PhysicalCountryID;
        public string AdminFirstname;
        public string AdminLastname;
        public string AdminCell;
        public string AdminTell;
        public string AdminFax;
        public string AdminEmail;
        public string Child1Text;
        public string Child2Text;
        public string Child3Text;
        public string TechicalFirstname;
        public string TechicalLastname;
        public string TechicalCell;
        public string TechicalTell;
        public string TechicalFax;
        public string TechicalEmail;
        public decimal CommPerc;
        public decimal CommAmount;
        public decimal CommMontlyAmount;
        public int CommCurrency;
        public int CommAuthorised;
        public ArrayList Location;
        public ArrayList FacilitiesProvided;
        public ArrayList ExtWebsites;
        public string VenueType;
        public decimal SinglesFrom;
        public decimal DormsFrom;
        public decimal SharingFrom;
        public int StarGrading;
        public bool UseTax;
        public float TaxPercentage;
        public string Website;
        public string ChildPolicy;
        public string ChildPolicy2;
        public int MaxGuests;
        public string WebDescriptionShort;
        public string TermsAndConditions;
        public string Attractions;
        public string EventsAcivities;
        public string LanguagesSpoken;
        public string TimeArrive;
        public string TimeDepart;
        public string Directions;
        public string WebCancellationPolicy;
        public string WebCancellationPolicy2;
        public string DistFromAirport;
        public string AirportName;
        public string AirportCode;
        public double Longitude;
        public double Latitude;
        public string ProvisionalStatusFontColour;
        public string ProvisionalStatusFillColour;
        public string ConfirmedStatusFontColour;
        public string ConfirmedStatusFillColour;
        public string InHouseStatusFontColour;
        public string InHouseStatusFillColour;
        public string CheckedOutStatusFontColour;
        public string CheckedOutStatusFillColour;
        public string ActiveOutStatusFontColour;
        public string ActiveOutStatusFillColour;
        public bool GuestIdentification;
        public bool InformArrivalTime;
        public bool Renovation;
        public DateTime RenovationFrom;
        public DateTime RenovationTo;
        public bool PayBeforeStay;
        public bool SecurityDeposit;
        public decimal SecurityDepositAmount;
        public string TattooRestriction;
        public string PetsPolicy;
        public bool HasRestaurant;
        public decimal TransportPrice;
        public decimal BreakfastPrice;
        public string JourneyTime;
        public bool TransportArranged;
        public string TransportType;
        public bool SaveCancelAsNoShow;
        public string GoogleMapsPin;
        public bool SetIntCatTaxed;
        public Bitmap LogoImage;
        public bool EnforceModeOfTravel;
        public bool EnforceBusinessSource;
        public bool EnforceTelNo;
        public bool EnforceMobileNo;
        public bool EnforceAddress;
        public bool EnforceNationality;
        public bool EnforceIDPassport;
        public bool ShowModeOfTravel;
        public bool ShowBusinessSource;
        public bool ShowTelNo;
        public bool ShowMobileNo;
        public bool ShowAddress;
        public bool ShowNationality;
        public bool ShowIDPassport;
        public bool ShowAvailability;
        public bool AllowPayLater;
    }

    [Serializable]
    public class SdlRoom
    {
        public int RoomID;
        public int VenueID;
        public int ProductID;
        public int ProductTypeID;
        public string ProductName;
        public string Description;
        public int DispSequence;

        [Serializable]
        public struct ChannelRooms
        {
            public int ChannelID;
            public int ChannelPropertyID;
            public int RoomID;
            public int ProductID;
        }
    }

    [Serializable]
    public class SdlRoomType
    {
        public int RoomTypeID;
        public int VenueID;
        public int ProductTypeID;
        public string ProductTypeName;
        public string ProductTypeDescription;
        public int ChannelPropertyID;
        public int DisplaySequence;
        public string DisplayTime;
        public bool AlwaysVisible;
        public string VideoLink;
        public int MaxPax;
        public int MaxPaxAdults;
        public int MaxPaxChild1;
        public int MaxPaxChild2;
        public int MaxPaxChild3;
        public bool IsDorm;
        public string ChildPolicy;
        public double FloorSize;
        public bool Smoking;
        public string BookingComName;
        public int BookingComRoomTypeID;
        public string BookingComRoomCode;
        public string AirBNBName;
        public string AirBNBCategory;
        public bool AllowRTBLeadTime;
        public bool AllowRTBMaxNights;
        public int BookingLeadTime;
        public decimal DefaultPrice;
        public int MaxDaysNotice;
        public int MaxNights;
        public int MinNights;
        public int TurnoverDays;
        public List<RoomTypeFacility> Facilities = new List<RoomTypeFacility>();
        public List<RoomTypeBedSetup> BedSetups = new List<RoomTypeBedSetup>();

        [Serializable]
        public class PolicySetup
        {
            public int RateNameID;
            public int ProductTypeID;
            public string RateName;
            public string ProductTypeName;
        }

        [Serializable]
        public class RoomTypeFacility
        {
            public int FacilityID;
            public string Description;
        }

        [Serializable]
        public class RoomTypeBedSetup
        {
            public string BedType;
            public int Quantity;
        }
    }

    [Serializable]
    public class ChannelProperty
    {
        public int ChannelPropertyID;
        public int VenueID;
        public int ChannelID;
        public string PropertyName;
        public string HotelCode;
        public string TaxRegNo;
        public bool CAPIAuthorised;
    }

    [Serializable]
    public class SdlFeePolicies
    {
        public string Code;
        public decimal Amount;
        public string ChargeFrequency;
        public string Condition;
        public string Coverage;
        public string PolicyType;
        public string Reserve;
        public string Type;
    }

    [Serializable]
    public class SdlAttractions
    {
        public int VenueID;
        public string Name;
        public string Type;
        public double Distance;
    }

    [Serializable]
    public class SdlRestaurant
    {
        public int VenueID;
        public string Name;
        public string CuisineType;
        public bool ServesBreakfast;
    }

    public class SdlDB
    {
        public enum RateRuleType
        {
            CloseRoom = 0,
            MinLOS = 1,
            MaxLOS = 2,
            ClosedOnArrival = 3,
            ClosedOnDeparture = 4,
            MinAdvance = 5,
            MaxAdvance = 6
        }

        [Serializable]
        public struct BDCUploadStruct
        {
            public int VenueID;
            public string GeneralFirstname;
            public string GeneralLastname;
            public List<string> PaymentTypes;
            public ChannelProperty ChannelProperty;
            public bool UploadInfoToBookingCom;
            public List<SdlRoomType.PolicySetup> RoomTypeRateSetup;
        }

        [Serializable]
        public struct PropertyInfoStruct
        {
            public ChannelProperty ChannelProperty;
            public List<SdlRoomType.PolicySetup> RoomRateSetups;
            public List<SdlRoomType> Rooms;
            public SdlRestaurant Restaurant;
            public List<SdlFeePolicies> FeePolicies;
        }
    }

    [Serializable]
    public class SdlImage
    {
        [Serializable]
        public struct ImageStruct
        {
            public Bitmap Image;
            public int VenueID;
            public string TableName;
            public string ImageFieldName;
            public int TagID;
            public string TagFieldName;
            public int Tag2ID;
            public string Tag2FieldName;
            public bool IsMain;
            public string IsMainFieldName;
        }
    }

    [Serializable]
    public class SdlProduct
    {
        public int ProductID;
        public int VenueID;
        public int ChannelID;
        public int ProductTypeID;
        public int PMSProductID;
        public string Code;
        public string Type;
        public string Description;
        public decimal Price;
        public int MaxQuantity;
        public bool DisplayOnWeb;
    }

    [Serializable]
    public class SdlProductType
    {
        public int ProductTypeID;
        public int VenueID;
        public int ChannelID;
        public string Type;
        public string Description;
        public bool Taxed;
        public bool Levy1Applied;
        public bool Levy2Applied;
    }

    [Serializable]
    public class RateRule
    {
        public int RateRuleID;
        public int VenueID;
        public int ChannelID;
        public int ProductTypeID;
        public int PublicRateID;
        public int CompanyRateID;
        public SdlDB.RateRuleType Type;
        public string OffsetType;
        public int Value;
        public DateTime FromDate;
        public DateTime ToDate;
        public bool IsActive;
        public bool Updated;
        public Guid Guid;

        [Serializable]
        public class Rule
        {
            public int RateRuleID;
            public int VenueID;
            public int ChannelID;
            public int ProductTypeID;
            public int PublicRateID;
            public int CompanyRateID;
            public int RuleType;
            public string OffsetType;
            public int RuleValue;
            public DateTime FromDate;
            public DateTime ToDate;
            public DateTime DateCreated;
            public bool IsActive;
            public bool Updated;
            public Guid Guid;
        }
    }

    [Serializable]
    public class SdlAgent
    {
        public int AgentID;
        public string Name;
        public int RateNameID;
    }

    [Serializable]
    public class SdlSpecial
    {
        public int SpecialID;
        public string Description;
    }

    [Serializable]
    public class SdlChannelVenueSpecial
    {
        public int ChannelVenueSpecialID;
        public int VenueID;
        public int ChannelID;
        public int SpecialID;
        public string Description;
        public DateTime StartDate;
        public DateTime EndDate;
        public object Value1;
        public object Value2;
        public string Voucher;
        public int RateNameID;
    }

    [Serializable]
    public class BDCPromotion
    {
        public int PromotionID;
        public int VenueID;
        public int ChannelPropertyID;
        public string Name;
        public decimal Discount;
        public DateTime StartDate;
        public DateTime EndDate;
        public bool IsActive;
    }

    [Serializable]
    public class BDCOpportunity
    {
        public int OpportunityID;
        public int VenueID;
        public int ChannelPropertyID;
        public string Title;
        public string Description;
        public bool Implemented;
    }

    [Serializable]
    public class AirbnbCancelReason
    {
        public string Code;
        public string Description;
    }

    [Serializable]
    public class CancelChannelRes
    {
        public int VenueID;
        public int ChannelPropertyID;
        public string WebResNumber;
        public string ReasonCode;
        public string Message;
    }
}
