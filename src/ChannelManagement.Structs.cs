/*
 * Declares plain data containers nested inside ChannelManagementStructs, with public fields and no
 * methods. Any field the caller does not set keeps its default: lists are null, ids are 0 and
 * flags are false. Venue imports these types with a using static directive and fills RateStruct in
 * GetVenueChannelsRates.
 */
using ChannelManagement.Classes;
using System.Collections.Generic;
using static SPMS2CRS.SdlRoomType;
using SdlUtils.Structs;
using System;

namespace ChannelManagement
{
    public class ChannelManagementStructs
    {
        /// <summary>
        /// Gathers a channel together with its policies, rates, room types, images, promotions and
        /// property settings, so they can be passed around as one value. None of the lists is
        /// created here, so each one is null until it is assigned.
        /// </summary>
        public struct ChannelsStruct
        {
            public VenueChannelInfo Channel;
            public List<WebRoomType.PolicySetup> Policies;
            public List<WebRoomType.PolicySetup> CancelPolicies;
            public List<SdlUtils.SdlFeePolicies> FeePolicies;
            public List<SdlUtils.SdlAttractions> Attractions;
            public SdlUtils.SdlRestaurant Restaurant;
            public SdlUtils.SdlVenueInfo VenueInfo;
            public List<int> SelectedRoomIDs;
            public List<SdlUtils.Structs.RatesSetup> SelectedRates;
            public List<WebRoomType> WebRoomTypes;
            public List<SdlUtils.SdlImage> GalleryImages;
            public List<BDCPromotion> Promotions;
            public List<SdlChannelVenueSpecial> VenueSpecials;
            public SdlUtils.SdlImage WebsiteLogo;
            public List<SdlUtils.Structs.RoomTypeImageStruct> RoomTypeImages;
            public List<BDCOpportunity> Opportunities;
            public Classes.ChannelProperty ChannelProperty;
            public List<WebRoomType> OnlineRoomTypes;
            public string HotelCode;
        }
        public struct ImageStruct
        {
            public int ImageID;
            public int BDCTagID;
            public string Base64Image;
            public bool IsMain;
        }
        public struct InternetRoomTypeDetails
        {
            public int ProductTypeID;
            public string Name;
            public string Description;
            public string ChildPolicy;
            public double FloorSize;
            public bool Smoking;
            public int BookingComRoomTypeID;
            public List<RoomTypeBedSetup> BedSetups;
            public List<RoomTypeFacility> Facilities;
        }
        /// <summary>
        /// Venue.GetVenueChannelsRates sets RateNameID and Channels from the remote rate-channel
        /// strings. It then fills Display, RateName, RateDescription, LastDate and IsPackage from
        /// the matching local rate name.
        /// </summary>
        public struct RateStruct
        {
            public int RateNameID;
            public bool Display;
            public string RateName;
            public string RateDescription;
            public DateTime LastDate;
            public bool IsPackage;
            public string Channels;
        }
        public struct RoomsSetup
        {
            public int ProductID;
            public int ProductTypeID;
            public string ProductName;
            public string ProductTypeName;
            public bool Uploaded;
            public bool IsDorm;
        }
        public struct LordaliaActiveSpecial
        {
            public int SpecialID;
            public string Description;
            public DateTime StartDate;
            public DateTime EndDate;
            public object Value1;
            public object Value2;
            public string Voucher;
            public int RateNameID;
        }

        /// <summary>
        /// This local struct has the same name as SPMS2CRS.VenueChannelInfo, so
        /// Venue.UploadVenueChannels names the SPMS2CRS type in full to select it.
        /// </summary>
        public struct VenueChannelInfo
        {
            public SdlChannel mChannel;
            public SdlVenueChannel mVenueChannel;
            public List<int> ProductIDs;
        }

        /// <summary>
        /// Keeps a list of channels and a list of channel properties side by side. Nothing in the
        /// struct links the entries of one list to the entries of the other.
        /// </summary>
        public struct VenueChannelInfos
        {
            public List<VenueChannelInfo> Channels;
            public List<Classes.ChannelProperty> ChannelProperties;
        }
    }
}
