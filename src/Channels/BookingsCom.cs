/*
 * Moves channel data between the local ChannelManagement classes and the SPMS2CRS types that
 * travel through SdlCache.PMS2WEB as BinaryFormatter byte arrays. Reads follow one path: a PMS2WEB
 * call hands back bytes through an out parameter, they are deserialized with a CrsTypesBinder, and
 * each item is converted by a Map method into a local type. Writes run the other way: Map local
 * objects into SPMS2CRS form, serialize them and pass the bytes on. Most methods log exceptions
 * and return an empty list, a default struct or false, while GetRoomTypes, GetGalleryImages,
 * GetRoomTypeMatch and UploadGalleryImages rethrow them wrapped and UploadRoomTypes catches
 * nothing. Several methods read shared caches on SdlCache such as ProductTypes, PaymentTypes and
 * Users, and checkMinREQD guards both UploadChannelRoomTypeInfo and UploadGalleryImages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using ChannelManagement.Classes;
using SBase;
using SdlUtils;
using SdlUtils.Structs;

namespace ChannelManagement.Channels
{
    /// <summary>
    /// The class keeps no state of its own; every method is static and works through SdlCache and
    /// the helper classes it calls.
    /// </summary>
    public class BookingsCom
    {
        /// <summary>
        /// Returns a default PropertyInfoStruct when PullBookingComHotel reports failure or
        /// anything throws, so the returned value alone doesn't show whether the pull worked;
        /// pMessage carries the service's text on a false result and the exception text on a throw.
        /// </summary>
        public static SPMS2CRS.SdlDB.PropertyInfoStruct PullHotel(int pVenueID, int pChannelPropertyID, string pHotelCode, out string pMessage)
        {

            SPMS2CRS.SdlDB.PropertyInfoStruct lPropertyInfo = new SPMS2CRS.SdlDB.PropertyInfoStruct();
            pMessage = string.Empty;
            try
            {
                byte[] BinaryData;
                // BinaryData is only read when the service call returns true.
                if (SdlCache.PMS2WEB.PullBookingComHotel(pVenueID, pHotelCode, out BinaryData, out pMessage))
                {
                    using (MemoryStream ms = new MemoryStream(BinaryData))
                    {
                        // Type resolution during deserialization goes through CrsTypesBinder, as
                        // in every read in this class; the serializing methods below set no
                        // binder.
                        BinaryFormatter bf = new BinaryFormatter { Binder = new CrsTypesBinder() };
                        // Unboxing throws InvalidCastException if the payload's root is any other
                        // type, which lands in the catch below and leaves lPropertyInfo at its
                        // default.
                        lPropertyInfo = (SPMS2CRS.SdlDB.PropertyInfoStruct)bf.Deserialize(ms);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text replaces any message the service call already wrote into
                // pMessage.
                pMessage = ex.Message;
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Debug);
            }

            return lPropertyInfo;
        }
        /// <summary>
        /// A false service result, a null or empty list and an exception all give an empty list. If
        /// Map throws part-way, the promotions mapped before it stay in the returned list.
        /// </summary>
        public static List<BDCPromotion> GetBDCPromotions(int pVenueID, int pChannelPropertyID)
        {
            List<BDCPromotion> lPromotions = new List<BDCPromotion>();

            byte[] lEWIPromos = null;

            try
            {
                if (SdlCache.PMS2WEB.GetBDCPromotions1(pVenueID, pChannelPropertyID, out lEWIPromos))
                {
                    List<SPMS2CRS.BDCPromotion> lBDCPromotions = null;

                    using (MemoryStream ms = new MemoryStream(lEWIPromos))
                    {
                        BinaryFormatter bf = new BinaryFormatter { Binder = new CrsTypesBinder() };
                        lBDCPromotions = (List<SPMS2CRS.BDCPromotion>)bf.Deserialize(ms);
                    }

                    // Guards the loop against a null list from the payload before Count is read.
                    if (!SdlCache.ListIsNullOrEmpty(lBDCPromotions))
                    {
                        for (int i = 0; i < lBDCPromotions.Count; i++)
                        {
                            // Each SPMS2CRS item becomes a local BDCPromotion through
                            // BDCPromotion.Map, in the order the server sent them.
                            lPromotions.Add(BDCPromotion.Map(lBDCPromotions[i]));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Debug);
            }

            return lPromotions;
        }

        /// <summary>
        /// Null or empty input is not rejected: an empty SPMS2CRS list is serialized and the upload
        /// still runs, so the service receives an empty collection. The result and pMessage come
        /// straight from the service, or are false and the exception text on a throw.
        /// </summary>
        public static bool UploadBDCPromotions(List<BDCPromotion> pBDCPromotions, out string pMessage)
        {
            pMessage = string.Empty;

            try
            {
                List<SPMS2CRS.BDCPromotion> lBDCPromotions = new List<SPMS2CRS.BDCPromotion>();

                if (!SdlCache.ListIsNullOrEmpty(pBDCPromotions))
                {
                    for (int i = 0; i < pBDCPromotions.Count; i++)
                    {
                        lBDCPromotions.Add(BDCPromotion.Map(pBDCPromotions[i]));
                    }
                }

                byte[] lEWIPromotions = null;

                using (MemoryStream ms = new MemoryStream())
                {
                    // The whole list is written as one object graph; ToArray copies the stream
                    // contents into the byte array sent below.
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(ms, lBDCPromotions);
                    lEWIPromotions = ms.ToArray();
                }

                return SdlCache.PMS2WEB.UploadBDCPromotions(lEWIPromotions, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Debug);
            }

            return false;
        }

        /// <summary>
        /// Same pattern as GetBDCPromotions for opportunities: an empty list on any failure,
        /// keeping items mapped before an exception.
        /// </summary>
        public static List<BDCOpportunity> GetBDCOpportunities(int pVenueID, int pChannelPropertyID)
        {
            List<BDCOpportunity> lOpportunities = new List<BDCOpportunity>();

            byte[] lEWIOpportunities = null;

            try
            {
                if (SdlCache.PMS2WEB.GetBDCOpportunities1(pVenueID, pChannelPropertyID, out lEWIOpportunities))
                {
                    List<SPMS2CRS.BDCOpportunity> lBDCOpportunities = null;

                    using (MemoryStream ms = new MemoryStream(lEWIOpportunities))
                    {
                        BinaryFormatter bf = new BinaryFormatter { Binder = new CrsTypesBinder() };
                        lBDCOpportunities = (List<SPMS2CRS.BDCOpportunity>)bf.Deserialize(ms);
                    }

                    if (!SdlCache.ListIsNullOrEmpty(lBDCOpportunities))
                    {
                        for (int i = 0; i < lBDCOpportunities.Count; i++)
                        {
                            lOpportunities.Add(BDCOpportunity.Map(lBDCOpportunities[i]));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Debug);
            }

            return lOpportunities;
        }

        /// <summary>
        /// Sends a single opportunity, so the payload's root is one SPMS2CRS.BDCOpportunity rather
        /// than the list that UploadBDCPromotions sends.
        /// </summary>
        public static bool UploadOpportunity(BDCOpportunity pBDCOpportunity, out string pMessage)
        {
            pMessage = string.Empty;

            try
            {
                // Map runs in the local-to-SPMS2CRS direction here, the overload chosen by the
                // argument type.
                SPMS2CRS.BDCOpportunity lLordaliaOppt = BDCOpportunity.Map(pBDCOpportunity);

                byte[] lLordaliaOpptByte = null;

                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(ms, lLordaliaOppt);
                    lLordaliaOpptByte = ms.ToArray();
                }

                return SdlCache.PMS2WEB.UploadOpportunity(lLordaliaOpptByte, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Debug);
            }

            return false;
        }

        /// <summary>
        /// An exception is logged and reported as false, so false covers both a refusal and a
        /// failed call.
        /// </summary>
        public static bool GetCAPIAuthorised(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            try
            {
                return SdlCache.PMS2WEB.GetCAPIAuthorised(pVenueID, pChannelID, pChannelPropertyID);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Debug);
            }

            return false;
        }

        /// <summary>
        /// Only the out value of GetHotelCode1 is used; lHotelCode starts empty, so callers get an
        /// empty string unless that call assigns it.
        /// </summary>
        public static string GetHotelCode(int pChannelPropertyID)
        {
            string lHotelCode = string.Empty;

            try
            {
                SdlCache.PMS2WEB.GetHotelCode1(pChannelPropertyID, out lHotelCode);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Debug);
            }

            return lHotelCode;
        }

        /// <summary>
        /// Builds a BDCUploadStruct from the venue, the interface user's names, the selectable
        /// payment type names and the mapped channel property, then sends it serialized. Only the
        /// Booking channel runs checkMinREQD; for any other channel lInterfaceUser stays the
        /// freshly constructed SdlUser, so the uploaded names are whatever a new SdlUser holds.
        /// </summary>
        public static bool UploadChannelRoomTypeInfo(ChannelManagement.Classes.ChannelProperty pChannelProperty, int pInterfaceUserID, out string pMessage)
        {
            pMessage = string.Empty;

            try
            {
                SdlUser lInterfaceUser = new SdlUser();

                if (pChannelProperty.ChannelID == (int)SdlUtils.Enums.WebChannels.Booking)
                {
                    // checkMinREQD overwrites lInterfaceUser through its out parameter, setting it
                    // to null before any lookup, so on this path the SdlUser created above is
                    // discarded; on failure pMessage already holds the joined reasons.
                    if (!checkMinREQD(pChannelProperty, pInterfaceUserID, out lInterfaceUser, out pMessage) || lInterfaceUser == null)
                        return false;
                }
                List<string> lPaymentTypes = new List<string>();

                // Only payment types that are both active and marked for display are sent, by
                // name; none qualifying gives an empty list.
                foreach (SdlPaymentType lPaymentType in SdlCache.PaymentTypes)
                {
                    if (lPaymentType.IsActive && lPaymentType.DispSelection)
                    {
                        lPaymentTypes.Add(lPaymentType.Name);
                    }
                }

                SPMS2CRS.SdlDB.BDCUploadStruct lBDCUploadStruct = new SPMS2CRS.SdlDB.BDCUploadStruct();

                lBDCUploadStruct.VenueID = pChannelProperty.VenueID;
                lBDCUploadStruct.GeneralFirstname = lInterfaceUser.Firstname;
                lBDCUploadStruct.GeneralLastname = lInterfaceUser.Lastname;
                lBDCUploadStruct.PaymentTypes = lPaymentTypes;
                // ChannelProperty.Map converts the local channel property into the SPMS2CRS form
                // the struct carries.
                lBDCUploadStruct.ChannelProperty = ChannelManagement.Classes.ChannelProperty.Map(pChannelProperty);

                byte[] lEWIStructs = null;

                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(ms, lBDCUploadStruct);
                    lEWIStructs = ms.ToArray();
                }

                // The service's bool and message are returned unchanged.
                return SdlCache.PMS2WEB.UploadBookingComRoomTypeInfoNew(lEWIStructs, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Debug);
            }

            return false;
        }

        /// <summary>
        /// Checks the data an upload needs and returns true only when no reason was collected. Each
        /// failed check appends a line to pMessage, and a closing request is added once at the end.
        /// Example: user ID 0 and an empty PropertyName give "Interface user not Specified", a
        /// newline, "Property name not Specified", two newlines and "Please update these details
        /// and try again", with result false. pInterfaceUser ends as the found user, or null when
        /// the ID is not positive or no user matches.
        /// </summary>
        private static bool checkMinREQD(ChannelManagement.Classes.ChannelProperty pChannelProperty, int pInterfaceUserID, out SdlUser pInterfaceUser, out string pMessage)
        {
            // Both outs are assigned before any check so every return path leaves them set, as C#
            // requires for out parameters.
            pInterfaceUser = null;
            pMessage = string.Empty;
            // lFailed only decides whether a newline goes before the next reason; the result is
            // read from pMessage at the end.
            bool lFailed = false;

            if (pInterfaceUserID <= 0)
            {
                // This is the first check, so lFailed is still false here and no newline is added.
                if (lFailed)
                    pMessage += "\n";

                pMessage += "Interface user not Specified";
                lFailed = true;
            }
            else
            {
                // A cache miss triggers one reload of all users into SdlCache.Users, replacing the
                // shared list for every other caller, then a second lookup; only if that also
                // misses is the user reported as not found.
                pInterfaceUser = SdlCache.GetUserFromUserID(pInterfaceUserID);
                if (pInterfaceUser == null)
                {
                    SdlCache.Users = SdlUsers.LoadAll("");
                    pInterfaceUser = SdlCache.GetUserFromUserID(pInterfaceUserID);
                    if (pInterfaceUser == null)
                    {
                        if (lFailed)
                            pMessage += "\n";

                        pMessage += "Interface user not found";
                        lFailed = true;
                    }
                }
                // Name checks run only when a user was found, so a missing user yields one reason
                // rather than three.
                if (pInterfaceUser != null)
                {
                    // First and last name are checked independently, so a user lacking both
                    // produces two lines.
                    if (string.IsNullOrEmpty(pInterfaceUser.Firstname))
                    {
                        if (lFailed)
                            pMessage += "\n";

                        pMessage += "Interface user first name not Specified";
                        lFailed = true;
                    }

                    if (string.IsNullOrEmpty(pInterfaceUser.Lastname))
                    {
                        if (lFailed)
                            pMessage += "\n";

                        pMessage += "Interface user last name not Specified";
                        lFailed = true;
                    }
                }
            }

            // The property name is checked whatever happened with the user, so its reason can
            // follow any of the user reasons.
            if (string.IsNullOrEmpty(pChannelProperty.PropertyName))
            {
                if (lFailed)
                    pMessage += "\n";

                pMessage += "Property name not Specified";
                lFailed = true;
            }

            // The closing request is appended once, after all reasons, with a blank line before
            // it.
            if (!string.IsNullOrEmpty(pMessage))
            {
                pMessage += "\n\nPlease update these details and try again";
            }


            // Success is judged by an empty message, which matches lFailed here because every
            // failing branch also writes text.
            return string.IsNullOrEmpty(pMessage);
        }

        /// <summary>
        /// Returns UploadBookingComRateInfo1's result and message, or false with the exception
        /// text.
        /// </summary>
        public static bool UploadBookingComRateInfo(int pChannelPropertyID, out string pMessage)
        {
            pMessage = string.Empty;

            try
            {
                return SdlCache.PMS2WEB.UploadBookingComRateInfo1(pChannelPropertyID, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Debug);
            }

            return false;
        }

        /// <summary>
        /// pCheckType is passed through unchanged; an exception gives false with the exception
        /// message, which the caller can tell apart from a negative status only by the text.
        /// </summary>
        public static bool CheckBookingComVenueStatus(int pChannelPropertyID, string pCheckType, out string pMessage)
        {
            pMessage = string.Empty;

            try
            {
                return SdlCache.PMS2WEB.CheckBookingComVenueStatus2(pChannelPropertyID, pCheckType, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Debug);
            }

            return false;
        }

        /// <summary>
        /// The payload's root here is an array of SPMS2CRS.ChannelProperty rather than a List, so
        /// the cast targets an array; a false result, a null or empty array or an exception all
        /// give an empty list.
        /// </summary>
        public static List<ChannelManagement.Classes.ChannelProperty> GetChannelProperties(int pVenueID, int pChannelID)
        {
            List<ChannelManagement.Classes.ChannelProperty> lChannelProperties = new List<ChannelManagement.Classes.ChannelProperty>();

            try
            {
                byte[] lBytes = null;
                if (SdlCache.PMS2WEB.DownloadChannelPropertyInfo(pVenueID, pChannelID, out lBytes))
                {
                    SPMS2CRS.ChannelProperty[] lProperties = null;

                    using (MemoryStream ms = new MemoryStream(lBytes))
                    {
                        BinaryFormatter bf = new BinaryFormatter { Binder = new CrsTypesBinder() };
                        lProperties = (SPMS2CRS.ChannelProperty[])bf.Deserialize(ms);
                    }

                    if ((lProperties != null) && (lProperties.Length > 0))
                    {
                        for (int i = 0; i < lProperties.Length; i++)
                        {
                            lChannelProperties.Add(ChannelManagement.Classes.ChannelProperty.Map(lProperties[i]));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Debug);
            }

            return lChannelProperties;
        }

        /// <summary>
        /// Reads policy setups, fills in rate and product type names, and drops repeats. An entry
        /// is skipped only when both its RateNameID and ProductTypeID are positive and that exact
        /// pair was already added; entries with either ID zero or negative are always kept.
        /// Example: pairs (5,7), (5,7), (0,7), (0,7) give three setups, the first, third and
        /// fourth.
        /// </summary>
        public static List<WebRoomType.PolicySetup> GetPolicySetups(int pVenueID, int pChannelPropertyID)
        {
            List<WebRoomType.PolicySetup> lPolicySetups = new List<WebRoomType.PolicySetup>();
            try
            {
                byte[] lRatePolicyBinary;

                if (SdlCache.PMS2WEB.GetPolicySetups1(pVenueID, pChannelPropertyID, out lRatePolicyBinary))
                {
                    List<SPMS2CRS.SdlRoomType.PolicySetup> roomRateInfos = null;

                    using (MemoryStream ms = new MemoryStream(lRatePolicyBinary))
                    {
                        BinaryFormatter bf = new BinaryFormatter { Binder = new CrsTypesBinder() };
                        roomRateInfos = (List<SPMS2CRS.SdlRoomType.PolicySetup>)bf.Deserialize(ms);
                    }
                    if (!SdlCache.ListIsNullOrEmpty(roomRateInfos))
                    {
                        // These lists remember names already resolved in this call, so a repeated
                        // ID doesn't search SdlCache.RateNames or call GetProductType again.
                        List<SdhRateName> lRateNames = new List<SdhRateName>();
                        List<SdhProductType> lProductTypes = new List<SdhProductType>();

                        for (int i = 0; i < roomRateInfos.Count; i++)
                        {
                            // The lambdas capture the loop variable i, but Any and Find run at
                            // once, so each sees the current iteration's index.
                            if (!(roomRateInfos[i].RateNameID > 0 && roomRateInfos[i].ProductTypeID > 0 && lPolicySetups.Any(P => P.RateNameID == roomRateInfos[i].RateNameID && P.ProductTypeID == roomRateInfos[i].ProductTypeID)))
                            {
                                WebRoomType.PolicySetup lPolicySetup = WebRoomType.PolicySetup.Map(roomRateInfos[i]);
                                // The name is sought first in the local list, then in
                                // SdlCache.RateNames; if neither has a positive match, RateName
                                // keeps whatever Map set.
                                if (roomRateInfos[i].RateNameID > 0)
                                {
                                    var lRateName = lRateNames.Find(R => R.RateNameID == roomRateInfos[i].RateNameID);

                                    if (lRateName == null || lRateName.RateNameID <= 0)
                                    {
                                        lRateName = SdlCache.RateNames.Find(R => R.RateNameID == roomRateInfos[i].RateNameID);

                                        if (lRateName != null && lRateName.RateNameID > 0)
                                        {
                                            lRateNames.Add(lRateName);
                                            lPolicySetup.RateName = lRateName.Name;
                                        }
                                    }
                                    else
                                        lPolicySetup.RateName = lRateName.Name;
                                }

                                // Same two-step lookup for the product type, falling back to
                                // SdlCache.GetProductType; an unknown ID leaves ProductTypeName as
                                // Map set it.
                                if (roomRateInfos[i].ProductTypeID > 0)
                                {
                                    var lProductType = lProductTypes.Find(P => P.ProductTypeID == roomRateInfos[i].ProductTypeID);
                                    if (lProductType == null || lProductType.ProductTypeID <= 0)
                                    {
                                        lProductType = SdlCache.GetProductType(roomRateInfos[i].ProductTypeID);

                                        if (lProductType != null && lProductType.ProductTypeID > 0)
                                        {
                                            lProductTypes.Add(lProductType);
                                            lPolicySetup.ProductTypeName = lProductType.Name;
                                        }
                                    }
                                    else
                                        lPolicySetup.ProductTypeName = lProductType.Name;

                                }
                                // Setups are added in payload order, so for a repeated pair the
                                // first occurrence is the one kept.
                                lPolicySetups.Add(lPolicySetup);
                            }

                        }
                    }

                }

            }
            catch (Exception ex)
            {
                // On any failure the setups built so far are returned.
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Debug);
            }
            return lPolicySetups;
        }

        /// <summary>
        /// Value type carrying one room type's editable channel details from GetRoomTypes to
        /// UploadRoomTypes; copies share the same Images, Facilities and BedSetups lists, since
        /// those fields hold references.
        /// </summary>
        public struct BookingComRoomTypeDetails
        {
            public int ProductTypeID;
            public string Name;
            public string Description;
            public string ChannelTypeName; //upload
            public string ChannelTypeDescription; //upload
            // BookingsCom properties
            public int RoomType; // BookingsCom Room Type
            /// <summary>
            /// GetRoomTypes always sets this to 0; UploadRoomTypes treats a value above zero as
            /// upload the type and zero or less as remove it from the property.
            /// </summary>
            public int RoomCount;
            public int MaxGuests;
            public int MaxPaxChild1;
            public int MaxPaxChild2;
            public int MaxPaxChild3;
            /// <summary>
            /// GetRoomTypes fills exactly four entries, and UploadRoomTypes names each upload slot
            /// after its index.
            /// </summary>
            public List<ChannelManagementStructs.ImageStruct> Images;
            public string ChildPolicy;
            public double FloorSize;
            public bool Smoking;
            public List<WebRoomType.RoomTypeFacility> Facilities;
            public List<WebRoomType.RoomTypeBedSetup> BedSetups;
            public int MinNights;
            public int MaxNights;
            public int BookingLeadTime;
            public int MaxDaysNotice;
            public int TurnoverDays;
            public decimal DefaultPrice;
            public bool AllowRTBMaxNights;
            public bool AllowRTBLeadTime;
        }

        /// <summary>
        /// Returns one entry for each active accommodation product type in SdlCache.ProductTypes,
        /// in cache order, whether or not the web side has a record for it. Types with a web record
        /// take their details from it; others get defaults. A null ProductTypes cache gives an
        /// empty list, while any exception is logged and rethrown wrapped.
        /// </summary>
        public static List<BookingComRoomTypeDetails> GetRoomTypes(int pVenueID, int pChannelID)
        {
            List<BookingComRoomTypeDetails> lRoomTypes = new List<BookingComRoomTypeDetails>();            
            try
            {
                // Both lists are loaded once here and searched for each product type below.
                List<RoomTypeImageStruct> lRoomTypesImages = Rooms.GetRoomTypeImages();

                List<SPMS2CRS.SdlRoomType> lLordaliaRoomTypeInfo = Rooms.GetRoomTypesFromWeb(pVenueID, pChannelID); 

                if (SdlCache.ProductTypes != null)
                {
                    foreach (SdhProductType PT in SdlCache.ProductTypes)
                    {
                        if (PT.IsActive && PT.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.Accommodation)
                        {
                            RoomTypeImageStruct lImages = lRoomTypesImages.Find(R => R.ProductTypeID == PT.ProductTypeID);

                            // Find returns null when the web side has no record of this product
                            // type, which selects the default branch below.
                            SPMS2CRS.SdlRoomType lLordaliaRoomType = lLordaliaRoomTypeInfo.Find(R => R.ProductTypeID == PT.ProductTypeID);

                            BookingComRoomTypeDetails room = new BookingComRoomTypeDetails();
                            if (lLordaliaRoomType == null)
                            {
                                // Defaults for a type unknown to the web side: RoomType 1, zero
                                // counts and limits, empty lists, and the cache's own name,
                                // description and MaxPax. An image slot that is null gets BDCTagID
                                // -1 and a null Base64Image; a present one is converted with
                                // ToBase64String.
                                room = new BookingComRoomTypeDetails()
                                {
                                    ProductTypeID = PT.ProductTypeID,
                                    Name = PT.Name,
                                    Description = PT.Description,
                                    RoomType = 1, //BookingsCom Room Type
                                    RoomCount = 0,
                                    ChannelTypeName = string.Empty,
                                    MaxGuests = PT.MaxPax,
                                    ChildPolicy = string.Empty,
                                    FloorSize = 0,
                                    Smoking = false,
                                    Facilities = new List<WebRoomType.RoomTypeFacility>(),
                                    BedSetups = new List<WebRoomType.RoomTypeBedSetup>(),
                                    AllowRTBLeadTime = false,
                                    AllowRTBMaxNights = false,
                                    BookingLeadTime = 0,
                                    DefaultPrice = 0,
                                    MaxDaysNotice = 0,
                                    MaxNights = 0,
                                    MinNights = 0,
                                    TurnoverDays = 0,
                                    Images = new List<ChannelManagementStructs.ImageStruct>() 
                                    {
                                        new ChannelManagementStructs.ImageStruct() { BDCTagID = (lImages.Image1 == null ? -1 :lImages.Image1.BDCTagID), Base64Image = ((lImages.Image1 == null) ? null : lImages.Image1.Image.ToBase64String()) },
                                        new ChannelManagementStructs.ImageStruct() { BDCTagID = (lImages.Image2 == null ? -1 :lImages.Image2.BDCTagID), Base64Image = ((lImages.Image2 == null) ? null : lImages.Image2.Image.ToBase64String()) },
                                        new ChannelManagementStructs.ImageStruct() { BDCTagID = (lImages.Image3 == null ? -1 :lImages.Image3.BDCTagID), Base64Image = ((lImages.Image3 == null) ? null : lImages.Image3.Image.ToBase64String()) },
                                        new ChannelManagementStructs.ImageStruct() { BDCTagID = (lImages.Image4 == null ? -1 :lImages.Image4.BDCTagID), Base64Image = ((lImages.Image4 == null) ? null : lImages.Image4.Image.ToBase64String()) }
                                    }
                                };
                            }
                            else
                            {
                                // Description, pax limits, policies and stay rules come from the
                                // web record, but Name always comes from the cache and RoomCount
                                // is always 0.
                                room = new BookingComRoomTypeDetails()
                                {
                                    ProductTypeID = PT.ProductTypeID,
                                    Name = PT.Name,
                                    Description = lLordaliaRoomType.ProductTypeDescription,
                                    RoomCount = 0,
                                    MaxGuests = lLordaliaRoomType.MaxPax,
                                    MaxPaxChild1 = lLordaliaRoomType.MaxPaxChild1,
                                    MaxPaxChild2 = lLordaliaRoomType.MaxPaxChild2,
                                    MaxPaxChild3 = lLordaliaRoomType.MaxPaxChild3,
                                    ChildPolicy = lLordaliaRoomType.ChildPolicy,
                                    FloorSize = lLordaliaRoomType.FloorSize,
                                    Smoking = lLordaliaRoomType.Smoking,
                                    Facilities = new List<WebRoomType.RoomTypeFacility>(),
                                    BedSetups = new List<WebRoomType.RoomTypeBedSetup>(),
                                    AllowRTBLeadTime = lLordaliaRoomType.AllowRTBLeadTime,
                                    AllowRTBMaxNights = lLordaliaRoomType.AllowRTBMaxNights,
                                    BookingLeadTime = lLordaliaRoomType.BookingLeadTime,
                                    DefaultPrice = lLordaliaRoomType.DefaultPrice,
                                    MaxDaysNotice = lLordaliaRoomType.MaxDaysNotice,
                                    MaxNights = lLordaliaRoomType.MaxNights,
                                    MinNights = lLordaliaRoomType.MinNights,
                                    TurnoverDays = lLordaliaRoomType.TurnoverDays,
                                    Images = new List<ChannelManagementStructs.ImageStruct>() { 
                                        new ChannelManagementStructs.ImageStruct() { BDCTagID = (lImages.Image1 == null ? -1 :lImages.Image1.BDCTagID), Base64Image = ((lImages.Image1 == null) ? null : lImages.Image1.Image.ToBase64String()) },
                                        new ChannelManagementStructs.ImageStruct() { BDCTagID = (lImages.Image2 == null ? -1 :lImages.Image2.BDCTagID), Base64Image = ((lImages.Image2 == null) ? null : lImages.Image2.Image.ToBase64String()) },
                                        new ChannelManagementStructs.ImageStruct() { BDCTagID = (lImages.Image3 == null ? -1 :lImages.Image3.BDCTagID), Base64Image = ((lImages.Image3 == null) ? null : lImages.Image3.Image.ToBase64String()) },
                                        new ChannelManagementStructs.ImageStruct() { BDCTagID = (lImages.Image4 == null ? -1 :lImages.Image4.BDCTagID), Base64Image = ((lImages.Image4 == null) ? null : lImages.Image4.Image.ToBase64String()) }
                                    }

                                };

                                // Only the Booking and Airbnb channels fill the channel fields;
                                // any other channel ID leaves RoomType 0 and ChannelTypeName null.
                                // Each falls back to ProductTypeName, so an empty BookingComName
                                // gives ChannelTypeName equal to ProductTypeName.
                                switch (pChannelID)
                                {
                                    case (int)SdlUtils.Enums.WebChannels.Booking:
                                        room.RoomType = lLordaliaRoomType.BookingComRoomTypeID;
                                        room.ChannelTypeName = (!string.IsNullOrEmpty(lLordaliaRoomType.BookingComName) ? lLordaliaRoomType.BookingComName : lLordaliaRoomType.ProductTypeName);
                                        break;
                                    case (int)SdlUtils.Enums.WebChannels.Airbnb:
                                        room.ChannelTypeDescription = lLordaliaRoomType.AirBNBCategory;
                                        room.ChannelTypeName = (!string.IsNullOrEmpty(lLordaliaRoomType.AirBNBName) ? lLordaliaRoomType.AirBNBName : lLordaliaRoomType.ProductTypeName);
                                        break;
                                }

                                // The lambdas capture room; because Facilities and BedSetups are
                                // list references, adding through them fills the lists held by the
                                // struct stored below. A null list on the web record throws here
                                // and ends the whole call.
                                lLordaliaRoomType.Facilities.ForEach(R => room.Facilities.Add(WebRoomType.RoomTypeFacility.Map(R)));
                                lLordaliaRoomType.BedSetups.ForEach(R => room.BedSetups.Add(WebRoomType.RoomTypeBedSetup.Map(R)));
                            }

                            // room is a struct, so Add stores a copy, which still shares its lists
                            // with the local.
                            lRoomTypes.Add(room);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Debug);
                // Rethrows with a fixed message and the original as inner exception, so callers
                // see the failure instead of an empty list.
                throw new Exception("Could not get Room types for BookingCom channel", ex);
            }

            return lRoomTypes;
        }

        /// <summary>
        /// Returns the channel property's gallery images padded with blank slots up to 16; blanks
        /// have ImageID and BDCTagID -1 and an empty Base64Image. Example: 5 stored images get 11
        /// blanks, 16 get none, and more than 16 are returned as they are, neither padded nor cut.
        /// </summary>
        public static List<ChannelManagementStructs.ImageStruct> GetGalleryImages(int pVenueID, int pChannelPropertyID)
        {
            List<ChannelManagementStructs.ImageStruct> lImages = new List<ChannelManagementStructs.ImageStruct>();
            try
            {
                var lGalleryImages = ChannelProperty.LoadGalleryImages(pVenueID, pChannelPropertyID);

                foreach (SdlImage lGalleryImage in lGalleryImages)
                {
                    // ImageID takes the image's BDCTagID too, so both fields carry the same value.
                    lImages.Add(new ChannelManagementStructs.ImageStruct() { ImageID = lGalleryImage.BDCTagID, BDCTagID = lGalleryImage.BDCTagID, Base64Image = lGalleryImage.Image.ToBase64String(), IsMain = lGalleryImage.IsMain });
                }

                if (lImages.Count <= 16)
                {
                    var lRemaining = (16 - lImages.Count);

                    for (int i = 0; i < lRemaining; i++)
                    {
                        lImages.Add(new ChannelManagementStructs.ImageStruct() { ImageID = -1, BDCTagID = -1, Base64Image = string.Empty, IsMain = false });
                    }
                }

            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Debug);
                // Any failure, including while padding, is logged and rethrown wrapped.
                throw new Exception("Could not get gallery images for booking com channel", ex);
            }

            return lImages;
        }

        /// <summary>
        /// Result of GetRoomTypeMatch: LordaliaWebRoomTypes lists local product types still without
        /// a channel match, and ChannelRoomTypes is the caller's list with matched entries given a
        /// ProductTypeID.
        /// </summary>
        public struct BookingComRoomTypeMapping
        {
            public List<WebRoomType> LordaliaWebRoomTypes;
            public List<WebRoomType> ChannelRoomTypes;
        }

        /// <summary>
        /// For each active, 24-hour accommodation product type, looks at the first web room type
        /// with the same ProductTypeID. The type counts as found when that record's
        /// BookingComRoomCode equals a channel room type's code, or, on the Booking channel, when
        /// the record belongs to another channel property. Found types are left out; unfound ones
        /// with at least one active product are listed with name and ID only. If either input list
        /// is null or empty, nothing is found.
        /// </summary>
        public static BookingComRoomTypeMapping GetRoomTypeMatch(List<WebRoomType> pChannelRoomTypes, int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            BookingComRoomTypeMapping lRoomTypeMapping = new BookingComRoomTypeMapping();
            lRoomTypeMapping.LordaliaWebRoomTypes = new List<WebRoomType>();
            lRoomTypeMapping.ChannelRoomTypes = new List<WebRoomType>();

            try
            {
                List<WebRoomType> lLordaliaWebRoomTypes = Rooms.GetWebRoomTypes(pVenueID, pChannelID);

                foreach (SdhProductType T in SdlCache.ProductTypes)
                {
                    if (T.IsActive && T.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.Accommodation && T.Is24Hours)
                    {
                        bool lFound = false;

                        if (!SdlCache.ListIsNullOrEmpty(pChannelRoomTypes) && !SdlCache.ListIsNullOrEmpty(lLordaliaWebRoomTypes))
                        {
                            foreach (WebRoomType R in lLordaliaWebRoomTypes)
                            {
                                if (R.ProductTypeID == T.ProductTypeID)
                                {
                                    if (pChannelID == (int)SdlUtils.Enums.WebChannels.Booking)
                                    {
                                        // A ChannelPropertyID of 0 or less counts as unbound.
                                        // Example: with pChannelPropertyID 12, a record on
                                        // property 9 is treated as taken and neither matched nor
                                        // offered, while one on 12 or 0 goes on to the code match.
                                        if (R.ChannelPropertyID > 0 && R.ChannelPropertyID != pChannelPropertyID)
                                        {
                                            lFound = true;
                                            break;
                                        }
                                    }

                                    // Without a room code there is nothing to match on, so the
                                    // type stays unfound and is offered below.
                                    if (string.IsNullOrEmpty(R.BookingComRoomCode))
                                        break;

                                    for (int i = 0; i < pChannelRoomTypes.Count; i++)
                                    {
                                        if (pChannelRoomTypes[i].BookingComRoomCode == R.BookingComRoomCode)
                                        {
                                            // This writes into the caller's object, since
                                            // WebRoomType is a reference type; the first channel
                                            // room type with an equal code wins.
                                            pChannelRoomTypes[i].ProductTypeID = R.ProductTypeID;
                                            lFound = true;
                                            break;
                                        }
                                    }

                                    // Only the first web room type per product type is examined,
                                    // matched or not.
                                    break;
                                }
                            }
                        }

                        // An unmatched product type is offered only if SdlCache.Products holds an
                        // active product of that type.
                        if (!lFound && SdlCache.Products.Any(Prod => Prod.ProductTypeID == T.ProductTypeID && Prod.IsActive) && T.IsActive && T.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.Accommodation && T.Is24Hours)
                        {
                            WebRoomType lSembereWebRoomType = new WebRoomType();

                            lSembereWebRoomType.ProductTypeName = T.Name;
                            lSembereWebRoomType.ProductTypeID = T.ProductTypeID;

                            lRoomTypeMapping.LordaliaWebRoomTypes.Add(lSembereWebRoomType);
                        }
                    }
                }

                // The returned ChannelRoomTypes is the caller's own list instance, carrying the
                // ProductTypeIDs set above.
                lRoomTypeMapping.ChannelRoomTypes = pChannelRoomTypes;
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Debug);
                throw new Exception("Could not get gallery images for booking com channel", ex);
            }

            return lRoomTypeMapping;
        }

        /// <summary>
        /// Replaces the gallery: deletes every stored gallery image for the property, then uploads
        /// each entry with a non-empty Base64Image in order, so blank slots from GetGalleryImages
        /// are dropped. A failed upload returns false at once, with the old images already deleted
        /// and only the earlier new ones stored. When pUploadToBookingCom is true, the interface
        /// user is checked and the channel property info uploaded, and pMessage holds the reason or
        /// the service text. Exceptions are rethrown wrapped.
        /// </summary>
        public static bool UploadGalleryImages(List<ChannelManagementStructs.ImageStruct> pImages, int pVenueID, int pChannelPropertyID, int pActiveUserID, bool pUploadToBookingCom, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                ChannelProperty.DeleteGalleryImages(pVenueID, pChannelPropertyID);

                for (int i = 0; i < pImages.Count; i++)
                {
                    if (!string.IsNullOrEmpty(pImages[i].Base64Image))
                    {
                        // Each image is rebuilt from base64 and flagged as a gallery image,
                        // keeping its ID, tag and main flag.
                        if (!ChannelProperty.UploadGalleryImage(new SdlImage() { Image = pImages[i].Base64Image.Base64StringToBitmap(), ImageID = pImages[i].ImageID, BDCTagID = pImages[i].BDCTagID, IsGalleryImage = true, IsMain = pImages[i].IsMain }, pVenueID, pChannelPropertyID))
                            return false;
                    }
                }

                if (pUploadToBookingCom)
                {
                    ChannelManagement.Classes.ChannelProperty lChannelProperty = ChannelProperty.LoadChannelProperty(pChannelPropertyID);
                    SdlUser lInterfaceUser = null;
                    // The user comes from SdlCache.ActiveVenue rather than a parameter, so this
                    // path depends on the active venue being set.
                    if (!checkMinREQD(lChannelProperty, SdlCache.ActiveVenue.InterfaceUserID, out lInterfaceUser, out pMessage) || lInterfaceUser == null)
                        return false;

                    List<string> lPaymentTypes = new List<string>();

                    foreach (SdlPaymentType lPaymentType in SdlCache.PaymentTypes)
                    {
                        if (lPaymentType.IsActive && lPaymentType.DispSelection)
                        {
                            lPaymentTypes.Add(lPaymentType.Name);
                        }
                    }

                    // The checked user's names are passed, and UploadChannelVenueInfo's result and
                    // message become this method's; lChannelProperty goes by ref, so that call may
                    // replace it.
                    return ChannelProperty.UploadChannelVenueInfo(ref lChannelProperty, lInterfaceUser.Firstname, lInterfaceUser.Lastname, null, pActiveUserID, out pMessage);
                }

                return true;
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Debug);
                throw new Exception("Could not upload gallery images for booking com channel", ex);
            }
        }

        /// <summary>
        /// Applies edited room types to a channel property: RoomCount above zero updates or creates
        /// the web room type and uploads its images, zero or less removes the type from the
        /// property. Work stops at the first failure with Result false and a message, leaving
        /// earlier room types already applied. Nothing is caught here, so exceptions reach the
        /// caller. ID is -1 on success as well as on failure.
        /// </summary>
        public static ResponseStruct UploadRoomTypes(List<BookingComRoomTypeDetails> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
        {
            string lErrorResponse = string.Empty;

            List<WebRoomType> lLordaliaWebRoomTypes = Rooms.GetWebRoomTypes(pVenueID, pChannelID);
            foreach (BookingComRoomTypeDetails R in pRoomTypes)
            {
                if (R.RoomCount > 0)
                {
                    // An existing web room type for the product is updated in place; otherwise a
                    // new one starts with only ProductTypeID set.
                    WebRoomType lWebRoomType = lLordaliaWebRoomTypes.FirstOrDefault(P => P.ProductTypeID == R.ProductTypeID);

                    if (lWebRoomType == null)
                    {
                        lWebRoomType = new WebRoomType();
                        lWebRoomType.ProductTypeID = R.ProductTypeID;
                    }
                    lWebRoomType.DisplaySequence = 0;
                    // The name is read again from the product type rather than from the edited
                    // details; a null result from getProductType would throw here.
                    lWebRoomType.ProductTypeName = SdlUtils.SdhProductTypes.getProductType(R.ProductTypeID).Name;
                    lWebRoomType.VenueID = pVenueID;
                    lWebRoomType.MaxPax = R.MaxGuests;
                    lWebRoomType.MaxPaxChild1 = R.MaxPaxChild1;
                    lWebRoomType.MaxPaxChild2 = R.MaxPaxChild2;
                    lWebRoomType.MaxPaxChild3 = R.MaxPaxChild3;
                    // Mirrors GetRoomTypes: Booking writes name and room type ID, Airbnb writes
                    // name and category, and other channels leave these fields as they were.
                    switch (pChannelID)
                    {
                        case (int)SdlUtils.Enums.WebChannels.Booking:
                            lWebRoomType.BookingComName = R.ChannelTypeName;
                            lWebRoomType.BookingComRoomTypeID = R.RoomType;
                            break;
                        case (int)SdlUtils.Enums.WebChannels.Airbnb:
                            lWebRoomType.AirBNBName = R.ChannelTypeName;
                            lWebRoomType.AirBNBCategory = R.ChannelTypeDescription;
                            break;
                    }
                    // Facilities and BedSetups are assigned by reference, so the web room type
                    // shares the lists held in the details.
                    lWebRoomType.Facilities = R.Facilities;
                    lWebRoomType.ChildPolicy = R.ChildPolicy;
                    lWebRoomType.FloorSize = R.FloorSize;
                    lWebRoomType.Smoking = R.Smoking;
                    lWebRoomType.BedSetups = R.BedSetups;
                    lWebRoomType.AllowRTBLeadTime = R.AllowRTBLeadTime;
                    lWebRoomType.AllowRTBMaxNights = R.AllowRTBMaxNights;
                    lWebRoomType.BookingLeadTime = R.BookingLeadTime;
                    lWebRoomType.DefaultPrice = R.DefaultPrice;
                    lWebRoomType.MaxDaysNotice = R.MaxDaysNotice;
                    lWebRoomType.MaxNights = R.MaxNights;
                    lWebRoomType.MinNights = R.MinNights;
                    lWebRoomType.TurnoverDays = R.TurnoverDays;
                    lWebRoomType.ChannelPropertyID = pChannelPropertyID;

                    // An empty RoomTypeImageStruct goes with the info; the images are uploaded one
                    // by one below.
                    if (!ChannelProperty.UploadRoomTypeInfo(lWebRoomType, new RoomTypeImageStruct(), out lErrorResponse))
                        return new ResponseStruct() { ID = -1, Result = false, MessageText = "Could not upload room types, Failed while Uploading Room Type Info,\r\n" + lErrorResponse + ",\r\n please try again !", CaptionText = "" };

                    // Slot names follow the index: entry 0 is uploaded as "Image1", entry 3 as
                    // "Image4".
                    for (int i = 0; i < R.Images.Count; i++)
                    {
                        SdlImage lImage = new SdlImage();
                        lImage.Image = R.Images[i].Base64Image.Base64StringToBitmap();
                        lImage.BDCTagID = R.Images[i].BDCTagID;
                        lImage.IsMain = R.Images[i].IsMain;

                        // The failure message includes lErrorResponse, which at this point holds
                        // the message from the room info upload above.
                        if (!ChannelProperty.UploadRoomTypeImage(lImage, pVenueID, R.ProductTypeID, "Image" + (i+1).ToString()))
                            return new ResponseStruct() { ID = -1, Result = false, MessageText = "Could not upload room type image" + (i+1).ToString() + ", Failed while Uploading Room Type Info,\r\n" + lErrorResponse + ",\r\n please try again !", CaptionText = "" };
                    }    
                }
                else
                {
                    // Removal is requested for every type with RoomCount 0 or less, with no check
                    // whether it was mapped to this property.
                    if (!ChannelProperty.RemoveRoomTypeFromProperty(pChannelPropertyID, R.ProductTypeID, out lErrorResponse))
                        return new ResponseStruct() { ID = -1, Result = false, MessageText = "Could not upload room types, Failed while Uploading Room Type Info,\r\n" + lErrorResponse + ",\r\n please try again !", CaptionText = "" };
                }
            }

            return new ResponseStruct() { ID = -1, Result = true, MessageText = string.Empty, CaptionText = string.Empty };
        }

        /// <summary>
        /// Reads the cancel reasons offered for the reservation named by pWebResNumber and maps
        /// each to a local AirbnbCancelReason; a false result, an empty payload or an exception
        /// give an empty list, or the items mapped before the exception.
        /// </summary>
        public static List<AirbnbCancelReason> GetAirbnbCancelReasons(int pVenueID, int pChannelPropertyID, string pWebResNumber)
        {
            List<AirbnbCancelReason> lAirbnbCancelReasons = new List<AirbnbCancelReason>();

            try
            {
                byte[] lBytes = null;
                if (SdlCache.PMS2WEB.GetAirBNBCancelReasons(pVenueID, pChannelPropertyID, pWebResNumber, out lBytes))
                {
                    List<SPMS2CRS.AirbnbCancelReason> lCancelReasons = null;

                    using (MemoryStream ms = new MemoryStream(lBytes))
                    {
                        BinaryFormatter bf = new BinaryFormatter { Binder = new CrsTypesBinder() };
                        lCancelReasons = (List<SPMS2CRS.AirbnbCancelReason>)bf.Deserialize(ms);
                    }

                    if (!SdlCache.ListIsNullOrEmpty(lCancelReasons))
                    {
                        foreach (SPMS2CRS.AirbnbCancelReason lCancelReason in lCancelReasons)
                        {
                            lAirbnbCancelReasons.Add(AirbnbCancelReason.Map(lCancelReason));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Debug);
            }

            return lAirbnbCancelReasons;
        }

        /// <summary>
        /// Maps the cancellation to its SPMS2CRS form, serializes it as a single object and returns
        /// the service's result and message, or false with the exception text.
        /// </summary>
        public static bool CancelChannelReservation(CancelChannelRes pCancelChannelRes, out string pMessage)
        {
            pMessage = string.Empty;

            try
            {
                SPMS2CRS.CancelChannelRes lLordaliaRes = CancelChannelRes.Map(pCancelChannelRes);

                byte[] lLordaliaResByte = null;

                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(ms, lLordaliaRes);
                    lLordaliaResByte = ms.ToArray();
                }

                return SdlCache.PMS2WEB.CancelChannelReservation(lLordaliaResByte, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Debug);
            }

            return false;
        }
    }
}
