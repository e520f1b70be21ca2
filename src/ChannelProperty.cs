/*
 * Moves channel-property data between this application and the remote service reached through
 * SdlCache.PMS2WEB. Outgoing calls turn local Classes types into SPMS2CRS types with their Map
 * methods, serialize them with BinaryFormatter into a byte array and pass the bytes to a PMS2WEB
 * method. Incoming calls receive bytes, deserialize them with a CrsTypesBinder as the formatter's
 * Binder, and map the result back. PullBookingComHotel joins one remote pull with local lookups
 * (venue channel, web room types, fee policies) into a single ChannelsStruct. Most methods catch
 * exceptions, log them as ErrorChannelComms and return false or an empty object, but some have no
 * try block, so their exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using ChannelManagement.Channels;
using ChannelManagement.Classes;
using static ChannelManagement.ChannelManagementStructs;
using SBase;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;
using WebRoomType = ChannelManagement.Classes.WebRoomType;

namespace ChannelManagement
{
    public class ChannelProperty
    {
        /// <summary>
        /// Returns a ChannelsStruct holding only defaults unless the pull yields a ChannelProperty
        /// with a non-empty PropertyName and no message. pMessage ends up as PullHotel's own
        /// message, the fallback text below, or an exception message. When the pulled
        /// ChannelProperty is null, pMessage keeps whatever PullHotel set, which may be empty.
        /// </summary>
        public static ChannelsStruct PullBookingComHotel(int pVenueID, int pChannelPropertyID, string pHotelCode, out string pMessage)
        {
            pMessage = string.Empty;
            var retVal = new ChannelsStruct();
            try
            {
                // PullHotel fills pMessage itself. A non-empty message marks the pull as failed
                // even when a named property came back.
                SPMS2CRS.SdlDB.PropertyInfoStruct pull = BookingsCom.PullHotel(pVenueID, pChannelPropertyID, pHotelCode, out pMessage);
                if (pull.ChannelProperty != null  )
                {
                    if (!string.IsNullOrEmpty(pull.ChannelProperty.PropertyName) && string.IsNullOrEmpty(pMessage))
                    {
                        retVal.ChannelProperty = Classes.ChannelProperty.Map(pull.ChannelProperty);
                        // CAPIAuthorised comes from a separate query for the Booking channel, with
                        // -1 as the last argument, not from the pulled data.
                        retVal.ChannelProperty.CAPIAuthorised = BookingsCom.GetCAPIAuthorised(pVenueID, (int)WebChannels.Booking, -1);
                        // The caller's ID and hotel code replace whatever the mapped property
                        // carried, so the result is keyed to the request.
                        retVal.ChannelProperty.ChannelPropertyID = pChannelPropertyID;
                        retVal.ChannelProperty.HotelCode = pHotelCode;
                        retVal.HotelCode = pHotelCode;
                        retVal.Channel = VenueChannels.GetVenueChannel(pVenueID, (int)WebChannels.Booking);
                        retVal.VenueInfo = new SdlVenueInfo(pVenueID);
                        // CancelPolicies starts as an empty list, so it is non-null even when the
                        // pull has no RoomRateSetups.
                        retVal.CancelPolicies = new List<WebRoomType.PolicySetup>();
                        if (pull.RoomRateSetups != null)
                        {
                            for (var i = 0; i < pull.RoomRateSetups.Count; i++ )
                            {
                                retVal.CancelPolicies.Add(WebRoomType.PolicySetup.Map(pull.RoomRateSetups[i]));
                            }
                        }
                        // WebRoomTypes is loaded locally for the channel, while OnlineRoomTypes
                        // below is built from the pulled rooms, so the two lists come from
                        // different sources.
                        retVal.WebRoomTypes = Rooms.GetWebRoomTypes(pVenueID, (int)WebChannels.Booking);
                        retVal.OnlineRoomTypes = new List<WebRoomType>();
                        if (pull.Rooms != null)
                        {
                            for (var i = 0; i < pull.Rooms.Count; i++)
                            {
                                retVal.OnlineRoomTypes.Add(WebRoomType.Map(pull.Rooms[i]));
                            }
                        }
                        // Restaurant is never left null: a missing pulled restaurant becomes a new
                        // empty SdlRestaurant.
                        if (pull.Restaurant != null)
                        {
                            retVal.Restaurant = SdlRestaurant.Map(pull.Restaurant);
                        }
                        else
                        {
                            retVal.Restaurant = new SdlRestaurant();
                        }
                        // The locally loaded fee policies decide which entries appear. Each one
                        // has its detail fields cleared, then filled from the first pulled policy
                        // with the same Code. Example: local codes A and B, pulled codes B and C:
                        // A ends with Amount 0 and empty strings, B takes the pulled values, and C
                        // is dropped.
                        retVal.FeePolicies = SdlFeePolicies.LoadAll(pChannelPropertyID);
                        if (!SdlCache.ListIsNullOrEmpty(retVal.FeePolicies))
                        {
                            for (var i = 0; i < retVal.FeePolicies.Count; i++)
                            {
                                // Clearing before matching means a local policy with no pulled
                                // counterpart reports zero and empty text, not its stored values.
                                retVal.FeePolicies[i].Amount = 0;
                                retVal.FeePolicies[i].ChargeFrequency = string.Empty;
                                retVal.FeePolicies[i].Condition = string.Empty;
                                retVal.FeePolicies[i].Coverage = string.Empty;
                                retVal.FeePolicies[i].PolicyType = string.Empty;
                                retVal.FeePolicies[i].Reserve = string.Empty;
                                retVal.FeePolicies[i].Type = string.Empty;

                                if (!SdlCache.ListIsNullOrEmpty(pull.FeePolicies))
                                {
                                    for (var b = 0; b < pull.FeePolicies.Count; b++)
                                    {
                                        if (retVal.FeePolicies[i].Code == pull.FeePolicies[b].Code)
                                        {
                                            retVal.FeePolicies[i].Amount = pull.FeePolicies[b].Amount;
                                            retVal.FeePolicies[i].ChargeFrequency = pull.FeePolicies[b].ChargeFrequency;
                                            retVal.FeePolicies[i].Condition = pull.FeePolicies[b].Condition;
                                            retVal.FeePolicies[i].Coverage = pull.FeePolicies[b].Coverage;
                                            retVal.FeePolicies[i].PolicyType = pull.FeePolicies[b].PolicyType;
                                            retVal.FeePolicies[i].Reserve = pull.FeePolicies[b].Reserve;
                                            retVal.FeePolicies[i].Type = pull.FeePolicies[b].Type;
                                            // Stops at the first code match, so if the pull has
                                            // duplicate codes, the earliest one wins.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A message already set by PullHotel is kept. The generic text is used
                        // only when there is none.
                        if (string.IsNullOrEmpty(pMessage))
                            pMessage = "Error pulling Booking.com hotel";
                    }
                }
            }
            catch (Exception exc)
            {
                // Fields assigned before the exception stay in retVal, so a failed call can return
                // a partly filled struct.
                pMessage = exc.Message;
                Utils.WriteLog(exc, Utils.LogType.ErrorChannelComms);
            }
            return retVal;
        }

        /// <summary>
        /// Returns a new, empty Classes.ChannelProperty when the download reports false or anything
        /// throws. Otherwise it deserializes the bytes as an SPMS2CRS.ChannelProperty and maps it.
        /// </summary>
        public static Classes.ChannelProperty LoadChannelProperty(int pChannelPropertyID)
        {
            var retVal = new Classes.ChannelProperty();
            try
            {
                byte[] arrData;
                if (SdlCache.PMS2WEB.DownloadChannelPropertyInfo1(pChannelPropertyID, out arrData))
                {
                    SPMS2CRS.ChannelProperty prop;
                    using (var ms = new MemoryStream(arrData))
                    {
                        // Deserialization here and elsewhere in this class sets CrsTypesBinder as
                        // the Binder. Serialization uses a plain BinaryFormatter.
                        var bf = new BinaryFormatter { Binder = new CrsTypesBinder() };
                        prop = (SPMS2CRS.ChannelProperty)bf.Deserialize(ms);
                    }
                    retVal = Classes.ChannelProperty.Map(prop);

                }
            }
            catch (Exception exc)
            {
                Utils.WriteLog(exc, Utils.LogType.ErrorChannelComms);
            }
            return retVal;
        }

        /// <summary>
        /// On success, pChannelProperty is replaced with the property mapped from the payload the
        /// service returns. On failure it is left unchanged and pMessage carries the service's
        /// message.
        /// </summary>
        public static bool UploadChannelVenueInfo(ref Classes.ChannelProperty pChannelProperty, string pGeneralFirstname, string pGeneralLastname
                                                    , List<string> pPaymentTypes, int pActiveUserID, out string pMessage)
        {
            pMessage = string.Empty;
            // Only a null list triggers the default: the names of payment types that are both
            // IsActive and DispSelection. An empty list is sent as given.
            if (pPaymentTypes == null)
            {
                pPaymentTypes = new List<string>();
                foreach (var pymtType in SdlCache.PaymentTypes)
                {
                    if (pymtType.IsActive && pymtType.DispSelection)
                    {
                        pPaymentTypes.Add(pymtType.Name);
                    }
                }
            }
            SPMS2CRS.SdlDB.BDCUploadStruct upload = new SPMS2CRS.SdlDB.BDCUploadStruct
            {
                VenueID = pChannelProperty.VenueID
                ,GeneralFirstname = pGeneralFirstname
                ,GeneralLastname = pGeneralLastname
                ,PaymentTypes = pPaymentTypes
                ,ChannelProperty = Classes.ChannelProperty.Map(pChannelProperty)
            };
            byte[] arrData = null;
            using (var ms = new MemoryStream())
            {
                var bf = new BinaryFormatter();
                bf.Serialize(ms, upload);
                arrData = ms.ToArray();
            }
            // arrData is passed by ref, and the code below reads it back as a BDCUploadStruct. The
            // request bytes and the response bytes share one variable.
            bool retVal = SdlCache.PMS2WEB.UploadBookingComVenueInfo1(ref arrData, out pMessage);
            if (retVal)
            {
                // The activity is logged before the returned bytes are deserialized. If that
                // deserialization throws, the exception propagates after the log entry exists.
                SdlActivityLog.AddActivity("User successfully uploaded Booking.Com details.", ActivityCategory.Venue, -1, pActiveUserID);
                using (var ms = new MemoryStream(arrData))
                {
                    var bf = new BinaryFormatter { Binder = new CrsTypesBinder() };
                    upload = (SPMS2CRS.SdlDB.BDCUploadStruct)bf.Deserialize(ms);
                }
                pChannelProperty = Classes.ChannelProperty.Map(upload.ChannelProperty);
            }
            return retVal;
        }

        /// <summary>
        /// Each SdlImage becomes an ImageStruct with ImageID as TagID and BDCTagID as Tag2ID, and
        /// the whole List is serialized as one payload. There is no try block, so a null pImages or
        /// a failed upload call throws to the caller.
        /// </summary>
        public static bool UploadGalleryImages(List<SdlUtils.SdlImage> pImages, int pVenueID, int pChannelPropertyID)
        {
            var list = new List<SPMS2CRS.SdlImage.ImageStruct>();
            for (var i = 0; i < pImages.Count; i++)
            {
                list.Add(new SPMS2CRS.SdlImage.ImageStruct
                {
                    Image = pImages[i].Image
                    ,Tag2ID = pImages[i].BDCTagID
                    ,TagID = pImages[i].ImageID
                    ,VenueID = pVenueID
                    ,IsMain = pImages[i].IsMain
                });
            }
            byte[] arrData = null;
            using (var ms = new MemoryStream())
            {
                var bf = new BinaryFormatter();
                bf.Serialize(ms, list);
                arrData = ms.ToArray();
            }
            return SdlCache.PMS2WEB.UploadGalleryImages(arrData, pChannelPropertyID);
        }

        /// <summary>
        /// Returns false instead of throwing when the remote call fails with an exception.
        /// </summary>
        public static bool DeleteGalleryImages(int pVenueID, int pChannelPropertyID)
        {
            try
            {
                return SdlCache.PMS2WEB.DeleteGalleryImageInfos(pVenueID, pChannelPropertyID);
            }
            catch (Exception exc)
            {
                Utils.WriteLog(exc, Utils.LogType.ErrorChannelComms);
            }
            return false;
        }

        /// <summary>
        /// Single-image counterpart of UploadGalleryImages, with the same field mapping, serialized
        /// as one ImageStruct.
        /// </summary>
        public static bool UploadGalleryImage(SdlUtils.SdlImage pImage, int pVenueID, int pChannelPropertyID)
        {
            var img = new SPMS2CRS.SdlImage.ImageStruct
            {
                Image = pImage.Image
                ,Tag2ID = pImage.BDCTagID
                ,TagID = pImage.ImageID
                ,VenueID = pVenueID
                ,IsMain = pImage.IsMain
            };
            byte[] arrData = null;
            using (var ms = new MemoryStream())
            {
                var bf = new BinaryFormatter();
                bf.Serialize(ms, img);
                arrData = ms.ToArray();
            }
            return SdlCache.PMS2WEB.UploadGalleryImageInfo1(arrData, pChannelPropertyID);
        }

        /// <summary>
        /// Has two paths. With image data, it saves the image, records its ID in the product's slot
        /// named by pImageFieldName, saves the product, and uploads a description of the
        /// SdRoomTypes row. Without image data, it deletes the local image in that slot, sets the
        /// slot to -1, saves the product, and asks the service to delete its record. A field name
        /// other than Image1 to Image4 changes no slot, but the product is still saved and the
        /// remote call still made.
        /// </summary>
        public static bool UploadRoomTypeImage(SdlUtils.SdlImage pImage, int pVenueID, int pProductTypeID, string pImageFieldName)
        {
            var prod = SdlCache.GetProductType(pProductTypeID);
            if (pImage != null && pImage.Image != null)
            {
                // The save runs before the switch reads pImage.ImageID, so the ID stored on the
                // product is read after saving.
                pImage.Save();
                string bdcTagFieldName = "";
                switch (pImageFieldName)
                {
                    case "Image1": prod.Image1ID = pImage.ImageID;
                        bdcTagFieldName = "BDCImage1TagID";
                        break;
                    case "Image2": prod.Image2ID = pImage.ImageID;
                        bdcTagFieldName = "BDCImage2TagID";
                        break;
                    case "Image3": prod.Image3ID = pImage.ImageID;
                        bdcTagFieldName = "BDCImage3TagID";
                        break;
                    case "Image4": prod.Image4ID = pImage.ImageID;
                        bdcTagFieldName = "BDCImage4TagID";
                        break;
                }
                // If the product save fails, the method returns before uploading, and the image
                // saved above is not undone.
                if (!prod.Save())
                    return false;
                // The struct tells the service which table and columns to update. The row is found
                // by ProductTypeID = pProductTypeID, the BDC tag goes into the slot's
                // BDCImageNTagID column, and IsMainFieldName is "IsMain1" for every slot. An
                // unrecognized field name leaves Tag2FieldName empty.
                var img = new SPMS2CRS.SdlImage.ImageStruct
                {
                    Image = pImage.Image
                    ,TableName = "SdRoomTypes"
                    ,ImageFieldName = pImageFieldName
                    ,VenueID = pVenueID
                    ,TagID = pProductTypeID
                    ,TagFieldName = "ProductTypeID"
                    ,Tag2ID = pImage.BDCTagID
                    ,Tag2FieldName = bdcTagFieldName
                    ,IsMainFieldName = "IsMain1"
                    ,IsMain = pImage.IsMain
                };
                byte[] arrData;
                using (var ms = new MemoryStream())
                {
                    var bf = new BinaryFormatter();
                    bf.Serialize(ms, img);
                    arrData = ms.ToArray();
                }
                return SdlCache.PMS2WEB.UploadImageInfoNew(arrData);
            }

            // Reached when pImage or its Image is null: the slot is cleared instead of uploaded.
            switch (pImageFieldName)
            {
                case "Image1":
                    // Only IDs above zero count as an existing image. -1 is what this code writes
                    // for an empty slot.
                    if (prod.Image1ID > 0)
                    {
                        (new SdlImage(prod.Image1ID)).Delete();
                        prod.Image1ID = -1;
                    }
                    break;
                case "Image2":
                    if (prod.Image2ID > 0)
                    {
                        (new SdlImage(prod.Image2ID)).Delete();
                        prod.Image2ID = -1;
                    }
                    break;
                case "Image3":
                    if (prod.Image3ID > 0)
                    {
                        (new SdlImage(prod.Image3ID)).Delete();
                        prod.Image3ID = -1;
                    }
                    break;
                case "Image4":
                    if (prod.Image4ID > 0)
                    {
                        (new SdlImage(prod.Image4ID)).Delete();
                        prod.Image4ID = -1;
                    }
                    break;
            }
            // The product is saved, and the remote delete is requested, even when the slot was
            // already empty.
            if (!prod.Save())
                return false;
            return SdlCache.PMS2WEB.DeleteImageInfo("SdRoomTypes", pImageFieldName, pVenueID, pProductTypeID, "ProductTypeID");
        }

        /// <summary>
        /// Returns an empty list when GetGalleryImages reports false. The payload is read as an
        /// ImageStruct array, and with no try block a deserialization failure reaches the caller.
        /// </summary>
        public static List<SdlUtils.SdlImage> LoadGalleryImages(int pVenueID, int pChannelPropertyID)
        {
            var retVal = new List<SdlUtils.SdlImage>();
            var images = new List<SPMS2CRS.SdlImage.ImageStruct>();
            byte[] arrData = null;
            if (SdlCache.PMS2WEB.GetGalleryImages(pVenueID, pChannelPropertyID, out arrData))
            {
                using (var ms = new MemoryStream(arrData))
                {
                    BinaryFormatter bf = new BinaryFormatter { Binder = new CrsTypesBinder() };
                    images = ((SPMS2CRS.SdlImage.ImageStruct[])bf.Deserialize(ms)).ToList();
                }
                if (!SdlCache.ListIsNullOrEmpty(images))
                {
                    for (var i = 0; i < images.Count; i++)
                    {
                        retVal.Add(SdlUtils.SdlImage.Map(images[i]));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// pChannelPropertyID stays -1 unless the service sets it. pMessage and the ID both come
        /// from UploadChannelPropertyInfo.
        /// </summary>
        public static bool SaveChannelPropertyInfo(Classes.ChannelProperty pChannelProperty, out string pMessage, out int pChannelPropertyID)
        {
            pChannelPropertyID = -1;
            pMessage = string.Empty;
            var send = new SPMS2CRS.SdlDB.PropertyInfoStruct
            {
                ChannelProperty = Classes.ChannelProperty.Map(pChannelProperty)
            };
            // TaxRegNo is always taken from the active venue's VATRegNo, overriding any value on
            // pChannelProperty.
            send.ChannelProperty.TaxRegNo = SdlCache.ActiveVenue.VATRegNo;

            byte[] arrData = null;
            using (var ms = new MemoryStream())
            {
                var bf = new BinaryFormatter();
                bf.Serialize(ms, send);
                arrData = ms.ToArray();
            }
            return SdlCache.PMS2WEB.UploadChannelPropertyInfo(arrData, out pMessage, out pChannelPropertyID);
        }

        /// <summary>
        /// A null or empty list returns false without contacting the service. Otherwise the return
        /// value is the service's result, or false after a logged exception.
        /// </summary>
        public static bool SaveVenueAttractions(List<SdlAttractions> pAttractions)
        {
            try
            {
                if (!SdlCache.ListIsNullOrEmpty(pAttractions))
                {
                    var list = new List<SPMS2CRS.SdlAttractions>();
                    for (var i = 0; i < pAttractions.Count; i++)
                    {
                        list.Add(SdlAttractions.Map(pAttractions[i]));
                    }
                    byte[] arrData = null;
                    using (var ms = new MemoryStream())
                    {
                        var bf = new BinaryFormatter();
                        bf.Serialize(ms, list);
                        arrData = ms.ToArray();
                    }
                    return SdlCache.PMS2WEB.SaveVenueAttractions(arrData);
                }
            }
            catch (Exception exc)
            {
                Utils.WriteLog(exc, Utils.LogType.ErrorChannelComms);
            }
            return false;
        }

        /// <summary>
        /// The venue ID is passed into Map, so the sent restaurant is tied to pVenueID rather than
        /// to a value on pRestaurant.
        /// </summary>
        public static bool SaveVenueRestaurant(SdlRestaurant pRestaurant, int pVenueID)
        {
            try
            {
                byte[] arrData = null;
                var sendRest = SdlRestaurant.Map(pRestaurant, pVenueID);
                using (var ms = new MemoryStream())
                {
                    var bf = new BinaryFormatter();
                    bf.Serialize(ms, sendRest);
                    arrData = ms.ToArray();
                }
                return SdlCache.PMS2WEB.UploadVenueRestaurant1(arrData);
            }
            catch (Exception exc)
            {
                Utils.WriteLog(exc, Utils.LogType.ErrorChannelComms);
            }
            return false;
        }

        /// <summary>
        /// pMessage holds the service's message, or the exception text if the call throws, in which
        /// case the result is false.
        /// </summary>
        public static bool RemoveRoomTypeFromProperty(int pChannelPropertyID, int pProductTypeID, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                return SdlCache.PMS2WEB.RemoveRoomTypeFromProperty(pChannelPropertyID, pProductTypeID, out pMessage);
            }
            catch (Exception exc)
            {
                pMessage = exc.Message;
                Utils.WriteLog(exc, Utils.LogType.ErrorChannelComms);
            }
            return false;
        }

        /// <summary>
        /// Maps and serializes the room type, and turns a false from the service into a fixed error
        /// message. Exceptions return false with the exception text.
        /// </summary>
        public static bool UploadRoomTypeInfo(WebRoomType pWebRoomType, RoomTypeImageStruct pImages, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                byte[] arrData = null;
                var send = WebRoomType.Map(pWebRoomType);
                using (var ms = new MemoryStream())
                {
                    var bf = new BinaryFormatter();
                    bf.Serialize(ms, send);
                    arrData = ms.ToArray();
                }
                if (!SdlCache.PMS2WEB.UploadRoomTypeInfo(arrData))
                {
                    pMessage = "Error uploading roomtype";
                    return false;
                }
                return true;
            }
            catch (Exception exc)
            {
                pMessage = exc.Message;
                Utils.WriteLog(exc, Utils.LogType.ErrorChannelComms);
            }
            return false;
        }

        /// <summary>
        /// pPropertyName is used only in the activity text, which is logged only when the service
        /// reports success.
        /// </summary>
        public static bool RemoveChannelProperty(int pChannelPropertyID, int pVenueID, string pPropertyName, int pActiveUserID)
        {
            var retVal = false;
            try
            {
                retVal = SdlCache.PMS2WEB.RemoveChannelProperty(pChannelPropertyID, pVenueID);
                if (retVal)
                {
                    SdlActivityLog.AddActivity("User removed channel property: '" + pPropertyName + "'", ActivityCategory.Venue, -1, pActiveUserID);
                }
            }
            catch (Exception exc)
            {
                Utils.WriteLog(exc, Utils.LogType.ErrorChannelComms);
            }
            return retVal;
        }

        /// <summary>
        /// Only pHotelCode goes to the service. pOldHotelCode and pPropertyName appear only in the
        /// activity entry logged on success.
        /// </summary>
        public static bool UpdatePropertyHotelcode(int pChannelPropertyID, int pVenueID, string pPropertyName, string pOldHotelCode, string pHotelCode, int pActiveUserID)
        {
            var retVal = false;
            try
            {
                retVal = SdlCache.PMS2WEB.UpdatePropertyHotelcode(pChannelPropertyID, pVenueID, pHotelCode);
                if (retVal)
                {
                    SdlActivityLog.AddActivity("User updated channel property hotelcode for '" + pPropertyName + "' from '" + pOldHotelCode + "' to '" + pHotelCode + "'", ActivityCategory.Venue, -1, pActiveUserID);
                }
            }
            catch (Exception exc)
            {
                Utils.WriteLog(exc, Utils.LogType.ErrorChannelComms);
            }
            return retVal;
        }
    }
}
