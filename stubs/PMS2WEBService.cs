// Stand-in for the CRS web service that the PMS reaches as SdlCache.PMS2WEB. It keeps in memory what it is sent
// (every payload a BinaryFormatter byte[]), per venue, channel and channel property, and answers downloads from that.
// Calls that in the real service reach Booking.com or Airbnb answer from what it holds; the catalogues the service
// owns (room type facilities, special kinds, Airbnb cancel reasons, Booking.com fee policies and opportunities)
// are lists a caller fills.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using SPMS2CRS;

namespace SdlUtils
{
    public class PMS2WEBService
    {
        #region Held data
        public class HeldImage
        {
            public string TableName;
            public string FieldName;
            public int VenueID;
            public int TagID;
            public byte[] Image;
        }

        public class GalleryImage
        {
            public int VenueID;
            public int ChannelPropertyID;
            public SPMS2CRS.SdlImage.ImageStruct Image;
        }

        public class Reservation
        {
            public int CRSID;
            public int VenueID;
            public int PMSReservationID;
            public string WebResNumber;
            public bool Cancelled;
        }

        public class ContractAgreement
        {
            public int VenueID;
            public int ChannelID;
            public DateTime Date;
        }

        public class AgentList
        {
            public int VenueID;
            public int ChannelID;
            public List<SdlAgent> Agents;
        }

        public List<SdlVenue> Venues = new List<SdlVenue>();
        public List<VenueChannelInfo> VenueChannels = new List<VenueChannelInfo>();
        public List<ContractAgreement> Contracts = new List<ContractAgreement>();
        public List<SdlRoom> Rooms = new List<SdlRoom>();
        public List<SdlRoom.ChannelRooms> RoomLinks = new List<SdlRoom.ChannelRooms>();
        public List<SdlRoomType> RoomTypes = new List<SdlRoomType>();
        public Dictionary<int, List<SdlRoomType.PolicySetup>> PolicySetups = new Dictionary<int, List<SdlRoomType.PolicySetup>>();
        public List<ChannelProperty> ChannelProperties = new List<ChannelProperty>();
        public List<SdlDB.BDCUploadStruct> BookingComUploads = new List<SdlDB.BDCUploadStruct>();
        public List<GalleryImage> GalleryImages = new List<GalleryImage>();
        public List<HeldImage> Images = new List<HeldImage>();
        public List<SdhRateName> RateNames = new List<SdhRateName>();
        public List<SdhRate.RateValues> RateValues = new List<SdhRate.RateValues>();
        public List<SdlVenueChannel.ChannelManagerRateInfo> ChannelManagerRates = new List<SdlVenueChannel.ChannelManagerRateInfo>();
        public List<RateRule.Rule> RateRules = new List<RateRule.Rule>();
        public List<SdlProductType> ProductTypes = new List<SdlProductType>();
        public List<SdlProduct> Products = new List<SdlProduct>();
        public List<SdlChannelVenueSpecial> VenueSpecials = new List<SdlChannelVenueSpecial>();
        public List<AgentList> Agents = new List<AgentList>();
        public List<BDCPromotion> Promotions = new List<BDCPromotion>();
        public List<SPMS2CRS.SdlAttractions> Attractions = new List<SPMS2CRS.SdlAttractions>();
        public List<SPMS2CRS.SdlRestaurant> Restaurants = new List<SPMS2CRS.SdlRestaurant>();
        public List<Reservation> Reservations = new List<Reservation>();
        public List<int> AvailabilityResets = new List<int>();

        // Catalogues the service owns, filled by a caller.
        public List<SdlRoomType.RoomTypeFacility> RoomTypeFacilities = new List<SdlRoomType.RoomTypeFacility>();
        public List<SdlSpecial> Specials = new List<SdlSpecial>();
        public List<AirbnbCancelReason> AirbnbCancelReasons = new List<AirbnbCancelReason>();
        public Dictionary<string, List<SPMS2CRS.SdlFeePolicies>> BookingComFeePolicies = new Dictionary<string, List<SPMS2CRS.SdlFeePolicies>>();
        public List<BDCOpportunity> Opportunities = new List<BDCOpportunity>();

        private int mNextID = 1000;
        #endregion

        #region Helpers
        private int newID()
        {
            return ++mNextID;
        }

        private static T read<T>(byte[] pData)
        {
            using (var lStream = new MemoryStream(pData))
            {
                return (T)new BinaryFormatter().Deserialize(lStream);
            }
        }

        private static byte[] write(object pValue)
        {
            using (var lStream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(lStream, pValue);
                return lStream.ToArray();
            }
        }

        private ChannelProperty findProperty(int pChannelPropertyID)
        {
            return ChannelProperties.Find(P => P.ChannelPropertyID == pChannelPropertyID);
        }

        private List<SdlRoomType.PolicySetup> policies(int pChannelPropertyID)
        {
            List<SdlRoomType.PolicySetup> lPolicies;
            return PolicySetups.TryGetValue(pChannelPropertyID, out lPolicies) ? lPolicies : new List<SdlRoomType.PolicySetup>();
        }
        #endregion

        #region Venue
        public bool DownloadVenue(int pVenueID, out byte[] pData)
        {
            var lVenue = Venues.Find(V => V.VenueID == pVenueID);
            pData = lVenue == null ? null : write(lVenue);
            return lVenue != null;
        }

        public bool UploadVenueInfo(byte[] pData)
        {
            var lVenue = read<SdlVenue>(pData);
            if (lVenue.VenueID <= 0)
                return false;
            Venues.RemoveAll(V => V.VenueID == lVenue.VenueID);
            Venues.Add(lVenue);
            return true;
        }

        public bool UploadVenueInfoNew(byte[] pData)
        {
            return UploadVenueInfo(pData);
        }

        public bool DeleteVenueInfo(int pVenueID)
        {
            return Venues.RemoveAll(V => V.VenueID == pVenueID) > 0;
        }

        public bool DeleteAllReservations(int pVenueID)
        {
            Reservations.RemoveAll(R => R.VenueID == pVenueID);
            return true;
        }

        /// <summary>Keeps a reservation the PMS sends and gives its CRS id.</summary>
        public int UploadReservation(int pVenueID, int pPMSReservationID, string pWebResNumber)
        {
            var lReservation = new Reservation { CRSID = newID(), VenueID = pVenueID, PMSReservationID = pPMSReservationID, WebResNumber = pWebResNumber };
            Reservations.Add(lReservation);
            return lReservation.CRSID;
        }

        public bool SaveVenueAttractions(byte[] pData)
        {
            var lAttractions = read<List<SPMS2CRS.SdlAttractions>>(pData);
            foreach (var lVenueID in lAttractions.Select(A => A.VenueID).Distinct().ToList())
                Attractions.RemoveAll(A => A.VenueID == lVenueID);
            Attractions.AddRange(lAttractions);
            return lAttractions.Count > 0;
        }

        public bool UploadVenueRestaurant1(byte[] pData)
        {
            var lRestaurant = read<SPMS2CRS.SdlRestaurant>(pData);
            Restaurants.RemoveAll(R => R.VenueID == lRestaurant.VenueID);
            Restaurants.Add(lRestaurant);
            return true;
        }
        #endregion

        #region Venue channels
        public bool UploadVenueChannels(byte[] pData, out string pMessage)
        {
            pMessage = string.Empty;
            var lChannels = read<VenueChannelInfo[]>(pData);
            foreach (var lChannel in lChannels)
            {
                if (lChannel.mChannel == null || lChannel.mVenueChannel == null || lChannel.mVenueChannel.VenueID <= 0)
                {
                    pMessage = "A venue channel without its channel or venue was sent";
                    return false;
                }
            }
            foreach (var lChannel in lChannels)
            {
                lChannel.mVenueChannel.ChannelID = lChannel.mChannel.ChannelID;
                VenueChannels.RemoveAll(C => C.mVenueChannel.VenueID == lChannel.mVenueChannel.VenueID && C.mChannel.ChannelID == lChannel.mChannel.ChannelID);
                VenueChannels.Add(lChannel);
            }
            return true;
        }

        private List<VenueChannelInfo> venueChannels(int pVenueID)
        {
            return VenueChannels.Where(C => C.mVenueChannel.VenueID == pVenueID).ToList();
        }

        public bool DownloadVenueChannels(int pVenueID, out byte[] pData)
        {
            var lChannels = venueChannels(pVenueID);
            foreach (var lChannel in lChannels)
            {
                lChannel.mVenueChannel.Rates = ChannelManagerRates
                    .Where(R => R.VenueID == pVenueID && R.ChannelID == lChannel.mChannel.ChannelID)
                    .Select(R => new VenueChannelRatesStruct { RateNameID = R.RateNameID }).ToList();
            }
            pData = write(lChannels.ToArray());
            return true;
        }

        public bool GetVenueChannelsSaveComms(int pVenueID, out byte[] pData)
        {
            pData = write(venueChannels(pVenueID).Select(C => new SdlVenueChannel.SaveCommsStruct { ChannelID = C.mChannel.ChannelID, SaveComms = C.mVenueChannel.SaveComms }).ToArray());
            return true;
        }

        public int GetVenueChannelCurrencyNumber(int pChannelID, int pVenueID)
        {
            var lChannel = venueChannels(pVenueID).FirstOrDefault(C => C.mChannel.ChannelID == pChannelID);
            return lChannel.mChannel == null ? -1 : lChannel.mVenueChannel.CurrencyNumber;
        }

        public bool GetVenueChannelsIsCurrencyInUse(int pVenueID, int pCurrencyNumber)
        {
            return venueChannels(pVenueID).Any(C => C.mVenueChannel.CurrencyNumber == pCurrencyNumber);
        }

        public bool SaveContractAgreement(int pVenueID, int pChannelID, DateTime pDate, string pIPAddress)
        {
            if (!venueChannels(pVenueID).Any(C => C.mChannel.ChannelID == pChannelID))
                return false;
            Contracts.Add(new ContractAgreement { VenueID = pVenueID, ChannelID = pChannelID, Date = pDate });
            return true;
        }
        #endregion

        #region Rooms and room types
        public bool DownloadRooms(int pVenueID, out byte[] pData)
        {
            pData = write(Rooms.Where(R => R.VenueID == pVenueID).ToArray());
            return true;
        }

        public bool UploadRoomInfo(byte[] pData)
        {
            var lRoom = read<SdlRoom>(pData);
            if (lRoom.VenueID <= 0 || lRoom.ProductID <= 0 || string.IsNullOrEmpty(lRoom.ProductName))
                return false;
            if (lRoom.RoomID <= 0)
                lRoom.RoomID = newID();
            Rooms.RemoveAll(R => R.RoomID == lRoom.RoomID);
            Rooms.Add(lRoom);
            return true;
        }

        public bool DeleteVenueRoom(int pRoomID, int pVenueID)
        {
            RoomLinks.RemoveAll(L => L.RoomID == pRoomID);
            Rooms.RemoveAll(R => R.RoomID == pRoomID && R.VenueID == pVenueID);
            return true;
        }

        private IEnumerable<SdlRoom.ChannelRooms> links(int pVenueID, int pChannelID)
        {
            var lProductIDs = Rooms.Where(R => R.VenueID == pVenueID).Select(R => R.ProductID).ToList();
            return RoomLinks.Where(L => (pChannelID < 0 || L.ChannelID == pChannelID) && lProductIDs.Contains(L.ProductID));
        }

        public bool LinkRoomToChannel1(int pVenueID, int pChannelID, int pChannelPropertyID, int pRoomID, int pProductID)
        {
            if (!Rooms.Any(R => R.VenueID == pVenueID && R.ProductID == pProductID))
                return false;
            RoomLinks.RemoveAll(L => L.ChannelID == pChannelID && L.ProductID == pProductID && (L.RoomID == pRoomID || L.ChannelPropertyID == pChannelPropertyID));
            RoomLinks.Add(new SdlRoom.ChannelRooms { ChannelID = pChannelID, ChannelPropertyID = pChannelPropertyID, RoomID = pRoomID, ProductID = pProductID });
            return true;
        }

        public bool RemoveWebRoomsFromChannel(int pVenueID, int pChannelID, int pRoomID, bool pRemoveRoom, bool pRemoveRoomType)
        {
            var lRoom = Rooms.Find(R => R.RoomID == pRoomID && R.VenueID == pVenueID);
            if (lRoom == null)
                return false;
            return RoomLinks.RemoveAll(L => L.ChannelID == pChannelID && L.ProductID == lRoom.ProductID) > 0;
        }

        public bool RemoveWebRoomsFromChannel1(int pVenueID, int pChannelID, int pChannelPropertyID, out string pMessage)
        {
            var lRemove = links(pVenueID, pChannelID).Where(L => pChannelPropertyID <= 0 || L.ChannelPropertyID == pChannelPropertyID).ToList();
            RoomLinks.RemoveAll(L => lRemove.Contains(L));
            pMessage = lRemove.Count + " room(s) removed from the channel";
            return true;
        }

        public bool GetChannelRoomsLinkedToChannel(int pVenueID, int pChannelID, out byte[] pData)
        {
            pData = write(links(pVenueID, pChannelID).ToList());
            return true;
        }

        public bool GetWebRoomProductIdsLinkedToChannel(int pVenueID, int pChannelID, out byte[] pData)
        {
            pData = write(links(pVenueID, pChannelID).Select(L => L.ProductID).Distinct().ToList());
            return true;
        }

        public bool ResetAvailabilityNew(int pVenueID, int pChannelID, int pProductID)
        {
            var lRoom = Rooms.Find(R => R.VenueID == pVenueID && R.ProductID == pProductID);
            if (lRoom == null)
                return false;
            AvailabilityResets.Add(lRoom.ProductTypeID);
            return true;
        }

        public bool DownloadChannelRoomTypes(int pVenueID, int pChannelID, out byte[] pData)
        {
            pData = write(RoomTypes.Where(T => T.VenueID == pVenueID).ToArray());
            return true;
        }

        public bool UploadRoomTypeInfo(byte[] pData)
        {
            var lRoomType = read<SdlRoomType>(pData);
            if (lRoomType.VenueID <= 0 || lRoomType.ProductTypeID <= 0)
                return false;
            var lOld = RoomTypes.Find(T => T.VenueID == lRoomType.VenueID && T.ProductTypeID == lRoomType.ProductTypeID);
            lRoomType.RoomTypeID = lOld != null ? lOld.RoomTypeID : newID();
            RoomTypes.Remove(lOld);
            RoomTypes.Add(lRoomType);
            return true;
        }

        public bool UploadRoomTypeInfoFromChannel(byte[] pData)
        {
            return UploadRoomTypeInfo(pData);
        }

        public bool RemoveRoomTypeFromProperty(int pChannelPropertyID, int pProductTypeID, out string pMessage)
        {
            pMessage = string.Empty;
            var lProperty = findProperty(pChannelPropertyID);
            if (lProperty == null)
            {
                pMessage = "Channel property " + pChannelPropertyID + " not found";
                return false;
            }
            foreach (var lRoomType in RoomTypes.Where(T => T.VenueID == lProperty.VenueID && T.ProductTypeID == pProductTypeID && T.ChannelPropertyID == pChannelPropertyID))
                lRoomType.ChannelPropertyID = -1;
            var lProductIDs = Rooms.Where(R => R.VenueID == lProperty.VenueID && R.ProductTypeID == pProductTypeID).Select(R => R.ProductID).ToList();
            RoomLinks.RemoveAll(L => L.ChannelPropertyID == pChannelPropertyID && lProductIDs.Contains(L.ProductID));
            return true;
        }

        public bool GetAllRoomTypeFacilities(out byte[] pData)
        {
            pData = write(RoomTypeFacilities);
            return true;
        }

        public bool UploadPolicySetups1(byte[] pData, int pChannelPropertyID, out string pMessage)
        {
            pMessage = string.Empty;
            var lUpload = read<SdlDB.BDCUploadStruct>(pData);
            if (lUpload.UploadInfoToBookingCom && findProperty(pChannelPropertyID) == null)
            {
                pMessage = "Channel property " + pChannelPropertyID + " is not on Booking.com";
                return false;
            }
            PolicySetups[pChannelPropertyID] = lUpload.RoomTypeRateSetup ?? new List<SdlRoomType.PolicySetup>();
            return true;
        }

        public bool GetPolicySetups1(int pVenueID, int pChannelPropertyID, out byte[] pData)
        {
            pData = write(policies(pChannelPropertyID));
            return true;
        }

        public bool GetChannelRoomRates(int pVenueID, int pChannelID, int pChannelPropertyID, out byte[] pData)
        {
            pData = write(policies(pChannelPropertyID));
            return true;
        }
        #endregion

        #region Channel properties (Booking.com, Airbnb)
        public bool UploadChannelPropertyInfo(byte[] pData, out string pMessage, out int pChannelPropertyID)
        {
            pMessage = string.Empty;
            var lProperty = read<SdlDB.PropertyInfoStruct>(pData).ChannelProperty;
            if (lProperty == null || lProperty.VenueID <= 0)
            {
                pMessage = "No venue given for the channel property";
                pChannelPropertyID = -1;
                return false;
            }
            if (lProperty.ChannelPropertyID <= 0)
                lProperty.ChannelPropertyID = newID();
            ChannelProperties.RemoveAll(P => P.ChannelPropertyID == lProperty.ChannelPropertyID);
            ChannelProperties.Add(lProperty);
            pChannelPropertyID = lProperty.ChannelPropertyID;
            return true;
        }

        public bool DownloadChannelPropertyInfo(int pVenueID, int pChannelID, out byte[] pData)
        {
            pData = write(ChannelProperties.Where(P => P.VenueID == pVenueID && (pChannelID < 0 || P.ChannelID == pChannelID)).ToArray());
            return true;
        }

        public bool DownloadChannelPropertyInfo1(int pChannelPropertyID, out byte[] pData)
        {
            var lProperty = findProperty(pChannelPropertyID);
            pData = lProperty == null ? null : write(lProperty);
            return lProperty != null;
        }

        public bool GetHotelCode1(int pChannelPropertyID, out string pHotelCode)
        {
            var lProperty = findProperty(pChannelPropertyID);
            pHotelCode = lProperty == null ? string.Empty : lProperty.HotelCode;
            return lProperty != null;
        }

        public bool UpdatePropertyHotelcode(int pChannelPropertyID, int pVenueID, string pHotelCode)
        {
            var lProperty = findProperty(pChannelPropertyID);
            if (lProperty == null || lProperty.VenueID != pVenueID)
                return false;
            lProperty.HotelCode = pHotelCode;
            return true;
        }

        public bool RemoveChannelProperty(int pChannelPropertyID, int pVenueID)
        {
            return ChannelProperties.RemoveAll(P => P.ChannelPropertyID == pChannelPropertyID && P.VenueID == pVenueID) > 0;
        }

        public bool GetCAPIAuthorised(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            return ChannelProperties.Any(P => P.VenueID == pVenueID && P.ChannelID == pChannelID && (pChannelPropertyID <= 0 || P.ChannelPropertyID == pChannelPropertyID) && P.CAPIAuthorised);
        }

        public bool PullBookingComHotel(int pVenueID, string pHotelCode, out byte[] pData, out string pMessage)
        {
            pData = null;
            pMessage = string.Empty;
            var lProperty = ChannelProperties.LastOrDefault(P => !string.IsNullOrEmpty(pHotelCode) && P.HotelCode == pHotelCode);
            if (lProperty == null)
            {
                pMessage = "Hotel code '" + pHotelCode + "' was not found on Booking.com";
                return false;
            }
            List<SPMS2CRS.SdlFeePolicies> lFeePolicies;
            BookingComFeePolicies.TryGetValue(pHotelCode, out lFeePolicies);
            pData = write(new SdlDB.PropertyInfoStruct
            {
                ChannelProperty = lProperty,
                RoomRateSetups = policies(lProperty.ChannelPropertyID),
                Rooms = RoomTypes.Where(T => T.VenueID == lProperty.VenueID && T.ChannelPropertyID == lProperty.ChannelPropertyID).ToList(),
                Restaurant = Restaurants.Find(R => R.VenueID == lProperty.VenueID),
                FeePolicies = lFeePolicies
            });
            return true;
        }

        public bool UploadBookingComVenueInfo1(ref byte[] pData, out string pMessage)
        {
            pMessage = string.Empty;
            var lUpload = read<SdlDB.BDCUploadStruct>(pData);
            if (lUpload.ChannelProperty == null)
            {
                pMessage = "No channel property given";
                return false;
            }
            lUpload.ChannelProperty.VenueID = lUpload.VenueID;
            if (lUpload.ChannelProperty.ChannelPropertyID <= 0)
                lUpload.ChannelProperty.ChannelPropertyID = newID();
            ChannelProperties.RemoveAll(P => P.ChannelPropertyID == lUpload.ChannelProperty.ChannelPropertyID);
            ChannelProperties.Add(lUpload.ChannelProperty);
            BookingComUploads.Add(lUpload);
            pData = write(lUpload);
            return true;
        }

        public bool UploadBookingComRoomTypeInfoNew(byte[] pData, out string pMessage)
        {
            pMessage = string.Empty;
            var lUpload = read<SdlDB.BDCUploadStruct>(pData);
            if (lUpload.ChannelProperty == null || findProperty(lUpload.ChannelProperty.ChannelPropertyID) == null)
            {
                pMessage = "Channel property not found";
                return false;
            }
            BookingComUploads.Add(lUpload);
            return true;
        }

        public bool UploadBookingComRateInfo1(int pChannelPropertyID, out string pMessage)
        {
            var lProperty = findProperty(pChannelPropertyID);
            if (lProperty == null)
            {
                pMessage = "Channel property " + pChannelPropertyID + " not found";
                return false;
            }
            var lCount = policies(pChannelPropertyID).Count;
            if (lCount == 0)
            {
                pMessage = "No rate policies set up for " + lProperty.PropertyName;
                return false;
            }
            pMessage = lCount + " rate policies sent for " + lProperty.PropertyName;
            return true;
        }

        public bool CheckBookingComVenueStatus2(int pChannelPropertyID, string pCheckType, out string pMessage)
        {
            var lProperty = findProperty(pChannelPropertyID);
            if (lProperty == null || string.IsNullOrEmpty(lProperty.HotelCode))
            {
                pMessage = "Channel property " + pChannelPropertyID + " has no Booking.com hotel";
                return false;
            }
            pMessage = pCheckType + ": " + lProperty.PropertyName + " (" + lProperty.HotelCode + ") has "
                + RoomTypes.Count(T => T.ChannelPropertyID == pChannelPropertyID) + " room type(s) and "
                + policies(pChannelPropertyID).Count + " rate policies";
            return true;
        }

        public bool GetBDCPromotions1(int pVenueID, int pChannelPropertyID, out byte[] pData)
        {
            pData = write(Promotions.Where(P => P.VenueID == pVenueID && P.ChannelPropertyID == pChannelPropertyID).ToList());
            return true;
        }

        public bool UploadBDCPromotions(byte[] pData, out string pMessage)
        {
            var lPromotions = read<List<BDCPromotion>>(pData);
            foreach (var lPromotion in lPromotions)
            {
                if (lPromotion.PromotionID <= 0)
                    lPromotion.PromotionID = newID();
                Promotions.RemoveAll(P => P.PromotionID == lPromotion.PromotionID);
                Promotions.Add(lPromotion);
            }
            pMessage = lPromotions.Count + " promotion(s) saved";
            return true;
        }

        public bool GetBDCOpportunities1(int pVenueID, int pChannelPropertyID, out byte[] pData)
        {
            pData = write(Opportunities.Where(O => O.VenueID == pVenueID && O.ChannelPropertyID == pChannelPropertyID).ToList());
            return true;
        }

        public bool UploadOpportunity(byte[] pData, out string pMessage)
        {
            var lOpportunity = read<BDCOpportunity>(pData);
            var lIndex = Opportunities.FindIndex(O => O.OpportunityID == lOpportunity.OpportunityID);
            if (lIndex < 0)
            {
                pMessage = "Opportunity " + lOpportunity.OpportunityID + " not found";
                return false;
            }
            Opportunities[lIndex] = lOpportunity;
            pMessage = string.Empty;
            return true;
        }

        public bool GetAirBNBCancelReasons(int pVenueID, int pChannelPropertyID, string pWebResNumber, out byte[] pData)
        {
            pData = write(AirbnbCancelReasons);
            return true;
        }

        public bool CancelChannelReservation(byte[] pData, out string pMessage)
        {
            var lCancel = read<CancelChannelRes>(pData);
            var lReservation = Reservations.Find(R => R.VenueID == lCancel.VenueID && R.WebResNumber == lCancel.WebResNumber && !R.Cancelled);
            if (lReservation == null)
            {
                pMessage = "Reservation '" + lCancel.WebResNumber + "' not found";
                return false;
            }
            lReservation.Cancelled = true;
            pMessage = string.Empty;
            return true;
        }
        #endregion

        #region Images
        public bool UploadImageInfo(byte[] pImage, string pTableName, string pFieldName, int pVenueID, int pTagID, string pTagFieldName)
        {
            if (pImage == null || read<Bitmap>(pImage) == null)
                return false;
            DeleteImageInfo(pTableName, pFieldName, pVenueID, pTagID, pTagFieldName);
            Images.Add(new HeldImage { TableName = pTableName, FieldName = pFieldName, VenueID = pVenueID, TagID = pTagID, Image = pImage });
            return true;
        }

        public bool UploadImageInfoNew(byte[] pData)
        {
            var lImage = read<SPMS2CRS.SdlImage.ImageStruct>(pData);
            return lImage.Image != null && UploadImageInfo(write(lImage.Image), lImage.TableName, lImage.ImageFieldName, lImage.VenueID, lImage.TagID, lImage.TagFieldName);
        }

        public bool DeleteImageInfo(string pTableName, string pFieldName, int pVenueID, int pTagID, string pTagFieldName)
        {
            Images.RemoveAll(I => I.TableName == pTableName && I.FieldName == pFieldName && I.VenueID == pVenueID && I.TagID == pTagID);
            return true;
        }

        public bool UploadGalleryImages(byte[] pData, int pChannelPropertyID)
        {
            foreach (var lImage in read<List<SPMS2CRS.SdlImage.ImageStruct>>(pData))
                GalleryImages.Add(new GalleryImage { VenueID = lImage.VenueID, ChannelPropertyID = pChannelPropertyID, Image = lImage });
            return true;
        }

        public bool UploadGalleryImageInfo1(byte[] pData, int pChannelPropertyID)
        {
            var lImage = read<SPMS2CRS.SdlImage.ImageStruct>(pData);
            if (lImage.Image == null)
                return false;
            GalleryImages.Add(new GalleryImage { VenueID = lImage.VenueID, ChannelPropertyID = pChannelPropertyID, Image = lImage });
            return true;
        }

        public bool UploadGalleryImageInfo(byte[] pImage, int pVenueID, int pImageID)
        {
            var lBitmap = read<Bitmap>(pImage);
            GalleryImages.Add(new GalleryImage { VenueID = pVenueID, ChannelPropertyID = -1, Image = new SPMS2CRS.SdlImage.ImageStruct { Image = lBitmap, VenueID = pVenueID, TagID = pImageID } });
            return true;
        }

        public bool DeleteGalleryImageInfos(int pVenueID, int pChannelPropertyID)
        {
            GalleryImages.RemoveAll(G => G.VenueID == pVenueID && G.ChannelPropertyID == pChannelPropertyID);
            return true;
        }

        public bool DeleteGalleryImageInfo(int pVenueID, int pChannelPropertyID)
        {
            return DeleteGalleryImageInfos(pVenueID, pChannelPropertyID);
        }

        public bool GetGalleryImages(int pVenueID, int pChannelPropertyID, out byte[] pData)
        {
            pData = write(GalleryImages.Where(G => G.VenueID == pVenueID && G.ChannelPropertyID == pChannelPropertyID).Select(G => G.Image).ToArray());
            return true;
        }
        #endregion

        #region Rates
        public bool UploadRateName(byte[] pData)
        {
            var lRateName = read<SdhRateName>(pData);
            if (lRateName.RateNameID <= 0 || string.IsNullOrEmpty(lRateName.Name))
                return false;
            RateNames.RemoveAll(R => R.VenueID == lRateName.VenueID && R.ChannelID == lRateName.ChannelID && R.RateNameID == lRateName.RateNameID);
            RateNames.Add(lRateName);
            return true;
        }

        public bool UploadRateInfo(byte[] pData)
        {
            var lRate = read<SdhRate>(pData);
            if (lRate.mRateVals == null)
                return false;
            foreach (var lValue in lRate.mRateVals)
            {
                RateValues.RemoveAll(V => V.mVenueID == lValue.mVenueID && V.mRateNameID == lValue.mRateNameID && V.mMonth == lValue.mMonth
                    && V.mYear == lValue.mYear && V.mProductID == lValue.mProductID && V.mProductTypeID == lValue.mProductTypeID);
                RateValues.Add(lValue);
            }
            return true;
        }

        public bool UpdateChannelManagerRateInfo2(byte[] pData)
        {
            var lInfo = read<SdlVenueChannel.ChannelManagerRateInfo>(pData);
            if (lInfo.RateNameID <= 0)
                return false;
            ChannelManagerRates.RemoveAll(R => R.VenueID == lInfo.VenueID && R.ChannelID == lInfo.ChannelID && R.ChannelPropertyID == lInfo.ChannelPropertyID && R.RateNameID == lInfo.RateNameID);
            ChannelManagerRates.Add(lInfo);
            return true;
        }

        public bool RemoveChannelManagementRates2(int pChannelID, int pVenueID, int pChannelPropertyID)
        {
            ChannelManagerRates.RemoveAll(R => R.VenueID == pVenueID && R.ChannelID == pChannelID && R.ChannelPropertyID == pChannelPropertyID);
            return true;
        }

        /// <summary>Removes the rate names uploaded under the channel that no channel manager rate uses any more.</summary>
        public bool RemoveChannelManagementRateCodes(int pChannelID, int pVenueID)
        {
            RateNames.RemoveAll(N => N.VenueID == pVenueID && N.ChannelID == pChannelID
                && !ChannelManagerRates.Any(R => R.VenueID == pVenueID && R.ChannelID == pChannelID && R.RateNameID == N.RateNameID));
            return true;
        }

        public bool UpdateChannelVenueRateInfoOwnWebsite(byte[] pData, int pChannelID, int pVenueID, string pRate1Desc, string pRate2Desc, string pRate3Desc, string pRate4Desc
            , bool pRate1Package, bool pRate2Package, bool pRate3Package, bool pRate4Package)
        {
            var lSent = read<SdlVenueChannel>(pData);
            var lChannel = venueChannels(pVenueID).FirstOrDefault(C => C.mChannel.ChannelID == pChannelID);
            if (lChannel.mChannel == null)
                return false;
            var lHeld = lChannel.mVenueChannel;
            lHeld.RateNameID = lSent.RateNameID;
            lHeld.RateNameID2 = lSent.RateNameID2;
            lHeld.RateNameID3 = lSent.RateNameID3;
            lHeld.RateNameID4 = lSent.RateNameID4;
            lHeld.RateName = lSent.RateName;
            lHeld.RateName2 = lSent.RateName2;
            lHeld.RateName3 = lSent.RateName3;
            lHeld.RateName4 = lSent.RateName4;
            lHeld.IncludedPriceText = lSent.IncludedPriceText;
            lHeld.IncludedPriceText2 = lSent.IncludedPriceText2;
            lHeld.IncludedPriceText3 = lSent.IncludedPriceText3;
            lHeld.IncludedPriceText4 = lSent.IncludedPriceText4;
            lHeld.CurrencyNumber = lSent.CurrencyNumber;
            lHeld.CurrencySymbol = lSent.CurrencySymbol;
            return true;
        }

        /// <summary>Each rate loaded on the venue's channels as "rate name id-channel names".</summary>
        public bool GetVenueRateChannels(int pVenueID, out string[] pRateChannels)
        {
            var lChannels = venueChannels(pVenueID);
            var lRates = new List<KeyValuePair<int, string>>();
            foreach (var lChannel in lChannels)
            {
                var lIDs = new List<int>();
                if (lChannel.mChannel.OwnWebsiteChannel)
                    lIDs.AddRange(new[] { lChannel.mVenueChannel.RateNameID, lChannel.mVenueChannel.RateNameID2, lChannel.mVenueChannel.RateNameID3, lChannel.mVenueChannel.RateNameID4 });
                lIDs.AddRange(ChannelManagerRates.Where(R => R.VenueID == pVenueID && R.ChannelID == lChannel.mChannel.ChannelID).Select(R => R.RateNameID));
                foreach (var lID in lIDs.Where(I => I > 0).Distinct())
                    lRates.Add(new KeyValuePair<int, string>(lID, lChannel.mChannel.Name));
            }
            pRateChannels = lRates.GroupBy(R => R.Key).Select(G => G.Key + "-" + string.Join(", ", G.Select(R => R.Value))).ToArray();
            return true;
        }

        public bool UploadRateRules(byte[] pData)
        {
            var lCreated = DateTime.Now;
            foreach (var lRule in read<List<RateRule>>(pData))
            {
                RateRules.Add(new RateRule.Rule
                {
                    RateRuleID = newID(), VenueID = lRule.VenueID, ChannelID = lRule.ChannelID, ProductTypeID = lRule.ProductTypeID,
                    PublicRateID = lRule.PublicRateID, CompanyRateID = lRule.CompanyRateID, RuleType = (int)lRule.Type, OffsetType = lRule.OffsetType,
                    RuleValue = lRule.Value, FromDate = lRule.FromDate, ToDate = lRule.ToDate, DateCreated = lCreated, IsActive = lRule.IsActive,
                    Updated = lRule.Updated, Guid = lRule.Guid
                });
            }
            return true;
        }

        public bool GetVenueChannelRateRules(int pVenueID, int pChannelID, int pPublicRateID, out byte[] pData)
        {
            pData = write(RateRules.Where(R => R.VenueID == pVenueID && R.ChannelID == pChannelID && R.PublicRateID == pPublicRateID).ToArray());
            return true;
        }

        public bool DeleteRateRules(byte[] pData, bool pRemoveFromChannel)
        {
            var lIDs = read<List<RateRule.Rule>>(pData).Select(R => R.RateRuleID).ToList();
            return RateRules.RemoveAll(R => lIDs.Contains(R.RateRuleID)) > 0;
        }
        #endregion

        #region Products
        public bool ProductTypeExists(int pChannelID, int pVenueID, string pType, int pProductTypeID, out int pFoundProductTypeID)
        {
            var lType = ProductTypes.Find(T => T.ChannelID == pChannelID && T.VenueID == pVenueID && T.Type == pType && T.ProductTypeID != pProductTypeID);
            pFoundProductTypeID = lType == null ? -1 : lType.ProductTypeID;
            return lType != null;
        }

        public bool UploadProductTypeInfo(byte[] pData, out int pProductTypeID)
        {
            var lType = read<SdlProductType>(pData);
            if (lType.ProductTypeID <= 0)
                lType.ProductTypeID = newID();
            ProductTypes.RemoveAll(T => T.ProductTypeID == lType.ProductTypeID);
            ProductTypes.Add(lType);
            pProductTypeID = lType.ProductTypeID;
            return true;
        }

        public bool UploadProductInfo(byte[] pData, out int pProductID)
        {
            var lProduct = read<SdlProduct>(pData);
            if (lProduct.VenueID <= 0 || string.IsNullOrEmpty(lProduct.Code))
            {
                pProductID = -1;
                return false;
            }
            if (lProduct.ProductID <= 0)
                lProduct.ProductID = newID();
            Products.RemoveAll(P => P.ProductID == lProduct.ProductID);
            Products.Add(lProduct);
            pProductID = lProduct.ProductID;
            return true;
        }

        public bool DownloadVenueProducts(int pVenueID, out byte[] pData)
        {
            pData = write(Products.Where(P => P.VenueID == pVenueID).ToArray());
            return true;
        }

        public bool DeleteVenueProducts(int pVenueID)
        {
            var lProductIDs = Products.Where(P => P.VenueID == pVenueID).Select(P => P.ProductID).ToList();
            Images.RemoveAll(I => I.TableName == "SdProducts" && I.VenueID == pVenueID && lProductIDs.Contains(I.TagID));
            Products.RemoveAll(P => P.VenueID == pVenueID);
            return true;
        }
        #endregion

        #region Own channel (Lordalia): specials and agents
        public bool DownloadSpecials(out byte[] pData)
        {
            pData = write(Specials.ToArray());
            return true;
        }

        public bool UploadChannelVenueSpecials(int pChannelID, int pVenueID, byte[] pData)
        {
            var lSpecials = read<SdlChannelVenueSpecial[]>(pData);
            VenueSpecials.RemoveAll(S => S.VenueID == pVenueID && S.ChannelID == pChannelID);
            foreach (var lSpecial in lSpecials)
            {
                lSpecial.ChannelVenueSpecialID = newID();
                VenueSpecials.Add(lSpecial);
            }
            return true;
        }

        public bool DownloadVenueSpecials(int pVenueID, out byte[] pData)
        {
            pData = write(VenueSpecials.Where(S => S.VenueID == pVenueID).ToArray());
            return true;
        }

        public bool GetLordaliaChannelAgents(int pVenueID, int pChannelID, out byte[] pData)
        {
            var lAgents = Agents.Find(A => A.VenueID == pVenueID && A.ChannelID == pChannelID);
            pData = write(lAgents == null ? new List<SdlAgent>() : lAgents.Agents);
            return true;
        }

        public bool UploadLordaliaChannelAgents(int pVenueID, int pChannelID, byte[] pData)
        {
            var lAgents = read<List<SdlAgent>>(pData);
            if (lAgents.Any(A => string.IsNullOrEmpty(A.Name)))
                return false;
            Agents.RemoveAll(A => A.VenueID == pVenueID && A.ChannelID == pChannelID);
            Agents.Add(new AgentList { VenueID = pVenueID, ChannelID = pChannelID, Agents = lAgents });
            return true;
        }
        #endregion
    }
}
