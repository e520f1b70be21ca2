/*
 * Moves one venue's online booking-channel settings between local venue data and a remote store
 * reached through SdlCache.PMS2WEB: agents, specials, extra products, room types, the logo and
 * gallery images, and guest-field settings. Objects cross that boundary as BinaryFormatter byte
 * arrays; downloads are read back with a CrsTypesBinder and mapped into the nested structs that
 * callers edit. Uploads send the remote copy and usually also save matching local records such as
 * SdlImage, SdhProduct, SdhProductType or the active venue. Upload methods report failures the
 * remote calls return through ResponseStruct, while thrown exceptions are logged and rethrown
 * wrapped. GetAgents, GetSdlChannelVenueSpecials and GetWebSpecials have no handler, and
 * GetAllRoomTypeFacilities logs and swallows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using SBase;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;
using SPMS2CRS;
using SdlImage = SdlUtils.SdlImage;

namespace ChannelManagement.Channels
{
    /// <summary>
    /// Only GetAgents and UploadAgents use an instance and its stored venue and channel; every
    /// other member is static and takes the venue ID as an argument.
    /// </summary>
    public class Lordalia
    {
        #region Private Fields
        private VenueChannelInfo mVenueChannelInfo;
        /// <summary>
        /// Venue and channel IDs passed to the remote agent download and upload calls and to the
        /// Rates helper used while uploading agents.
        /// </summary>
        private int mVenueID;
        private int mChannelID;

        #endregion

        #region Constructor
        public Lordalia(int pVenueID, int pChannelID)
        {
            // FirstOrDefault leaves the channel info null when the venue has no channel with this
            // ID; the constructor still stores both IDs.
            mVenueChannelInfo = VenueChannels.GetVenueChannels(pVenueID).Where(C => C.mChannel.ChannelID == pChannelID).FirstOrDefault();
            mVenueID = pVenueID;
            mChannelID = pChannelID;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets List of Lordalia Channel Agents
        /// </summary>
        /// <returns></returns>
        public List<SdlAgent> GetAgents()
        {
            // Starts as an empty list, so a failed remote call or a null byte array both yield no
            // agents rather than null.
            List<SdlAgent> Result = new List<SdlAgent>();

            byte[] bAgents;
            // The remote call reports success through its return value and hands the serialized
            // agent list back through the out parameter.
            if (SdlCache.PMS2WEB.GetLordaliaChannelAgents(mVenueID, mChannelID, out bAgents))
            {
                if (bAgents != null)
                {
                    using (MemoryStream mAgents = new MemoryStream(bAgents))
                    {
                        BinaryFormatter bfAgents = new BinaryFormatter { Binder = new CrsTypesBinder() };
                        // The payload must be a List<SdlAgent>, the same shape UploadAgents
                        // serializes, and is returned sorted by Name ascending.
                        Result = ((List<SdlAgent>)bfAgents.Deserialize(mAgents)).OrderBy(A => A.Name).ToList();
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// Uploads Lordalia Specials
        /// </summary>
        /// <param name="pSpecials"></param>
        /// <returns></returns>
        public static ResponseStruct UploadSpecials(List<ChannelManagementStructs.LordaliaActiveSpecial> pSpecials, int pVenueID, int pChannelID, int pActiveUserID)
        {
            // Starts as success; later steps only replace it with a failure, and the activity log
            // entry is written only if it is still a success at the end.
            ResponseStruct Result = new ResponseStruct { Result = true, MessageText = "Specials uploaded successfully !" };

            try
            {
                string ErrorMessage = string.Empty;

                //Process Specials in Web
                List<SdlChannelVenueSpecial> VenueSpecials = new List<SdlChannelVenueSpecial>();
                // Upload Packages
                Rates R = new Rates(pVenueID, pChannelID, -1);
                // End Upload Packages
                foreach (ChannelManagementStructs.LordaliaActiveSpecial S in pSpecials)
                {
                    // One Rates helper, built before the loop, is shared by every special; each
                    // input special is copied into a remote record with its ID fields set to -1.
                    SdlChannelVenueSpecial VenueSpecial = new SdlChannelVenueSpecial();
                    VenueSpecial.VenueID = pVenueID;
                    // This -1 ChannelID is also what gets passed as the first channel argument to
                    // UploadPackageProducts below.
                    VenueSpecial.ChannelID = -1;
                    VenueSpecial.ChannelVenueSpecialID = -1;
                    VenueSpecial.SpecialID = S.SpecialID;
                    VenueSpecial.Description = S.Description;
                    VenueSpecial.StartDate = S.StartDate;
                    VenueSpecial.EndDate = S.EndDate;
                    VenueSpecial.Value1 = S.Value1;
                    VenueSpecial.Value2 = S.Value2;
                    VenueSpecial.Voucher = S.Voucher;
                    VenueSpecial.RateNameID = S.RateNameID;

                    // Only special type 18 with a positive rate name ID needs its rate pushed
                    // first; every other special is added to the upload list as it is.
                    if (VenueSpecial.RateNameID > 0 && VenueSpecial.SpecialID == 18)
                    {
                        if (SdlCache.GetRateIsPackage(VenueSpecial.RateNameID))
                        {
                            string ReturnMessage = string.Empty;
                            List<int> Products = R.GetPackageProducts(VenueSpecial.RateNameID, out ReturnMessage);

                            // A null product list or any message from GetPackageProducts counts as
                            // an error, and a line naming the special and the message is appended
                            // to ErrorMessage.
                            if (Products == null || !string.IsNullOrEmpty(ReturnMessage))
                            {
                                ErrorMessage += "'" + VenueSpecial.Description + "' could not be uploaded as '" + ReturnMessage + "'\n";
                            }
                            else if (Products.Count > 0 && R.UploadPackageProducts(Products, VenueSpecial.ChannelID, pChannelID).Result)
                            {
                                if (R.UploadRate(VenueSpecial.RateNameID))
                                {
                                    VenueSpecials.Add(VenueSpecial);
                                }
                            }
                        }
                        else if (R.UploadRate(VenueSpecial.RateNameID))
                        {
                            VenueSpecials.Add(VenueSpecial);
                        }
                    }
                    else
                    {
                        // Specials other than type 18, and type 18 without a rate, are always
                        // included.
                        VenueSpecials.Add(VenueSpecial);
                    }
                }

                // Collected errors turn the result into a failure, but the specials that did
                // qualify are still uploaded below. For example, three specials with one package
                // rate whose product lookup returns a message give a one-line error and an upload
                // of the other two.
                if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    Result = new ResponseStruct { Result = false, MessageText = ErrorMessage };
                }
                byte[] bVenueSpecials;
                using (MemoryStream mVenueSpecials = new MemoryStream())
                {
                    BinaryFormatter bfVenueSpecials = new BinaryFormatter();
                    bfVenueSpecials.Serialize(mVenueSpecials, VenueSpecials.ToArray());
                    bVenueSpecials = mVenueSpecials.ToArray();
                }
                // The whole array is sent in one call with channel -1; if it fails, this message
                // replaces any per-special error text.
                if (!SdlCache.PMS2WEB.UploadChannelVenueSpecials(-1, pVenueID, bVenueSpecials))
                {
                    Result = new ResponseStruct { Result = false, MessageText = "Could not upload specials !" };
                }

                // The activity is logged only when no rate error and no upload failure occurred.
                if (Result.Result)
                    SdlActivityLog.AddActivity("User successfully uploaded specials", ActivityCategory.UserConfig, -1, pActiveUserID);
            }
            catch (Exception ex)
            {
                // Any exception is logged and rethrown wrapped in a general message, with the
                // original kept as the inner exception.
                Utils.WriteLog(ex);
                throw new Exception("Could not upload Specials for lordalia channel", ex);
            }

            return Result;
        }

        /// <summary>
        /// Uploads Lordalia Extra Products (Internet)
        /// </summary>
        /// <param name="pExtraProducts"></param>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        public static ResponseStruct UploadExtraProducts(List<ExtraProductDetails> pExtraProducts, int pVenueID, int pActiveUserID)
        {
            // Replaces the venue's full remote product set: everything is deleted first and then
            // each selected product is re-uploaded along with its four image slots.
            ResponseStruct Result = new ResponseStruct { Result = true, MessageText = "Extra Products details uploaded successfully !" };

            try
            {
                // If the bulk delete fails, nothing is uploaded and the generic failure message is
                // returned.
                if (SdlCache.PMS2WEB.DeleteVenueProducts(pVenueID))
                {
                    for (int i = 0; i < pExtraProducts.Count; i++)
                    {
                        ExtraProductDetails EPC = pExtraProducts[i];

                        // Entries without a positive local ProductID are skipped and are not
                        // re-created remotely after the bulk delete.
                        if (EPC.ProductID > 0)
                        {
                            SdlProduct P = new SdlProduct();
                            P.VenueID = pVenueID;
                            // Code and Type come from the local product catalogue, not from the
                            // input; GetExtraProducts later matches remote products to local ones
                            // by this Code.
                            P.Code = SdhProducts.GetProductName(EPC.ProductID);
                            P.Type = SdhProducts.GetProductTypeName(EPC.ProductID);
                            // A null or empty description leaves the remote Description at its
                            // default; otherwise it is trimmed.
                            if (!string.IsNullOrEmpty(EPC.Description))
                                P.Description = EPC.Description.Trim();
                            P.Price = EPC.UnitPrice;
                            P.MaxQuantity = EPC.MaxQuantity;

                            byte[] bProduct;
                            using (MemoryStream mProduct = new MemoryStream())
                            {
                                BinaryFormatter bfProduct = new BinaryFormatter();
                                bfProduct.Serialize(mProduct, P);
                                bProduct = mProduct.ToArray();
                            }
                            int NewID = -1;
                            // The remote call returns the new remote product ID, which the image
                            // uploads below use as the key.
                            if (!SdlCache.PMS2WEB.UploadProductInfo(bProduct, out NewID))
                            {
                                Result = new ResponseStruct { Result = false, MessageText = "Could not upload extra products, Failed while Uploading Extra" + P.Code + ", please try again !" };
                            }
                            else
                            {
                                // ExtraProductDetails is a struct, so EPC is a copy: the new ID
                                // reaches the image calls through EPC but is not written back into
                                // pExtraProducts.
                                EPC.CRS_ProductID = NewID;
                            }

                            // The loop stops at the first product that fails, so products after it
                            // stay deleted remotely.
                            if (!Result.Result)
                                break;

                            if (Result.Result)
                            {
                                // The local product record holds the local image IDs that the four
                                // slot blocks update and then save together.
                                SdhProduct P1 = SdhProducts.GetProduct(EPC.ProductID);

                                //Image1
                                if (string.IsNullOrEmpty(EPC.Image1))
                                {
                                    // An empty slot clears both sides: the remote image for this
                                    // product and slot is deleted, and the local image too if the
                                    // product points at one, with its ID reset to -1.
                                    SdlCache.PMS2WEB.DeleteImageInfo("SdProducts", "Image1", pVenueID, EPC.CRS_ProductID, "ProductID");
                                    if (P1.Image1ID > 0)
                                    {
                                        new SdlImage(P1.Image1ID).Delete();
                                        P1.Image1ID = -1;
                                    }
                                }
                                else
                                {
                                    byte[] bImage1;
                                    using (MemoryStream mImage1 = new MemoryStream())
                                    {
                                        BinaryFormatter bfImage1 = new BinaryFormatter();
                                        bfImage1.Serialize(mImage1, EPC.Image1.Base64StringToBitmap());
                                        bImage1 = mImage1.ToArray();
                                    }
                                    // A failed remote image upload marks the result failed but
                                    // does not stop the local save or the remaining slots; the
                                    // loop exits only after P1.Save.
                                    if (!SdlCache.PMS2WEB.UploadImageInfo(bImage1, "SdProducts", "Image1", pVenueID, EPC.CRS_ProductID, "ProductID"))
                                    {
                                        Result = new ResponseStruct { Result = false, MessageText = "Could not upload extra product, " + EPC.Name + " image 1, please try again !" };
                                    }
                                    // Built from the product's current image ID, which may be -1;
                                    // after Save its ImageID is stored back so the product points
                                    // at the saved record.
                                    SdlImage I1 = new SdlImage(P1.Image1ID);
                                    I1.Image = EPC.Image1.Base64StringToBitmap();
                                    I1.Save();

                                    P1.Image1ID = I1.ImageID;
                                }

                                //Image2
                                if (string.IsNullOrEmpty(EPC.Image2))
                                {
                                    SdlCache.PMS2WEB.DeleteImageInfo("SdProducts", "Image2", pVenueID, EPC.CRS_ProductID, "ProductID");
                                    if (P1.Image2ID > 0)
                                    {
                                        new SdlImage(P1.Image2ID).Delete();
                                        P1.Image2ID = -1;
                                    }
                                }
                                else
                                {
                                    byte[] bImage2;
                                    using (MemoryStream mImage2 = new MemoryStream())
                                    {
                                        BinaryFormatter bfImage2 = new BinaryFormatter();
                                        bfImage2.Serialize(mImage2, EPC.Image2.Base64StringToBitmap());
                                        bImage2 = mImage2.ToArray();
                                    }
                                    if (!SdlCache.PMS2WEB.UploadImageInfo(bImage2, "SdProducts", "Image2", pVenueID, EPC.CRS_ProductID, "ProductID"))
                                    {
                                        Result = new ResponseStruct { Result = false, MessageText = "Could not upload extra product, " + EPC.Name + " image 2, please try again !" };
                                    }
                                    SdlImage I2 = new SdlImage(P1.Image2ID);
                                    I2.Image = EPC.Image2.Base64StringToBitmap();
                                    I2.Save();

                                    P1.Image2ID = I2.ImageID;
                                }

                                //Image3
                                if (string.IsNullOrEmpty(EPC.Image3))
                                {
                                    SdlCache.PMS2WEB.DeleteImageInfo("SdProducts", "Image3", pVenueID, EPC.CRS_ProductID, "ProductID");
                                    if (P1.Image3ID > 0)
                                    {
                                        new SdlImage(P1.Image3ID).Delete();
                                        P1.Image3ID = -1;
                                    }
                                }
                                else
                                {
                                    byte[] bImage3;
                                    using (MemoryStream mImage3 = new MemoryStream())
                                    {
                                        BinaryFormatter bfImage3 = new BinaryFormatter();
                                        bfImage3.Serialize(mImage3, EPC.Image3.Base64StringToBitmap());
                                        bImage3 = mImage3.ToArray();
                                    }
                                    if (!SdlCache.PMS2WEB.UploadImageInfo(bImage3, "SdProducts", "Image3", pVenueID, EPC.CRS_ProductID, "ProductID"))
                                    {
                                        Result = new ResponseStruct { Result = false, MessageText = "Could not upload extra product, " + EPC.Name + " image 3, please try again !" };
                                    }
                                    SdlImage I3 = new SdlImage(P1.Image3ID);
                                    I3.Image = EPC.Image3.Base64StringToBitmap();
                                    I3.Save();

                                    P1.Image3ID = I3.ImageID;
                                }

                                //Image4
                                if (string.IsNullOrEmpty(EPC.Image4))
                                {
                                    SdlCache.PMS2WEB.DeleteImageInfo("SdProducts", "Image4", pVenueID, EPC.CRS_ProductID, "ProductID");
                                    if (P1.Image4ID > 0)
                                    {
                                        new SdlImage(P1.Image4ID).Delete();
                                        P1.Image4ID = -1;
                                    }
                                }
                                else
                                {
                                    byte[] bImage4;
                                    using (MemoryStream mImage4 = new MemoryStream())
                                    {
                                        BinaryFormatter bfImage4 = new BinaryFormatter();
                                        bfImage4.Serialize(mImage4, EPC.Image4.Base64StringToBitmap());
                                        bImage4 = mImage4.ToArray();
                                    }
                                    if (!SdlCache.PMS2WEB.UploadImageInfo(bImage4, "SdProducts", "Image4", pVenueID, EPC.CRS_ProductID, "ProductID"))
                                    {
                                        Result = new ResponseStruct { Result = false, MessageText = "Could not upload extra product, " + EPC.Name + " image 4, please try again !" };
                                    }
                                    SdlImage I4 = new SdlImage(P1.Image4ID);
                                    I4.Image = EPC.Image4.Base64StringToBitmap();
                                    I4.Save();

                                    P1.Image4ID = I4.ImageID;
                                }

                                // Saves the local product once, after all four slots, so every
                                // image ID change is written in one step.
                                P1.Save();
                            }
                            // Stops after the product whose image upload failed; its local record
                            // has already been saved.
                            if (!Result.Result)
                                break;
                        }
                    }
                }
                else
                {
                    // Reached only when the bulk delete of remote products fails.
                    Result = new ResponseStruct { Result = false, MessageText = "Could not upload extra products, please try again !" };
                }

                if (Result.Result)
                    SdlActivityLog.AddActivity("User successfully uploaded extra products details (Internet)", ActivityCategory.UserConfig, -1, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex);
                throw new Exception("Could not upload Extra Products for lordalia channel", ex);
            }

            return Result;
        }

        /// <summary>
        /// Uploads room types
        /// </summary>
        /// <param name="pRoomTypes"></param>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        public static ResponseStruct UploadRoomTypes(List<RoomTypeDetails> pRoomTypes, int pVenueID)
        {
            // Returns an empty message on success. A first pass uploads remote room-type records
            // and a second pass updates local product types and their changed images.
            ResponseStruct Result = new ResponseStruct { Result = true, MessageText = "" };

            try
            {
                // Existing remote room types for the venue; a match is updated in place so the
                // upload carries its other fields, and otherwise a new record is built.
                List<SdlRoomType> RTs = Rooms.GetRoomTypesFromWeb(pVenueID, -1);

                foreach (RoomTypeDetails RTD in pRoomTypes)
                {
                    // Only entries with both a product type and a positive RoomCount are uploaded
                    // remotely; the rest are still handled by the second pass.
                    if (RTD.ProductTypeID > 0 && RTD.RoomCount > 0)
                    {
                        foreach (SdhProduct P in SdlCache.Products)
                        {
                            if (RTD.ProductTypeID == P.ProductTypeID)
                            {
                                if (RTD.RoomCount <= 0)
                                    break;

                                // The first cached product of the matching type triggers the
                                // upload and the inner loop then breaks either way, so each room
                                // type is uploaded at most once no matter how many products share
                                // the type.
                                SdlRoomType RT = RTs.Find(RT1 => RT1.ProductTypeID == P.ProductTypeID);
                                if (RT == null)
                                {
                                    RT = new SdlRoomType();
                                }

                                // DisplaySequence is always reset to 0 and ProductTypeName is
                                // taken from the local product type, not from the input.
                                RT.DisplaySequence = 0;
                                RT.ProductTypeID = RTD.ProductTypeID;
                                RT.ProductTypeName = SdhProductTypes.getName(RTD.ProductTypeID);
                                RT.ChildPolicy = RTD.ChildPolicy;
                                RT.MaxPax = RTD.MaxGuests;
                                RT.MaxPaxAdults = RTD.MaxAdults;
                                RT.MaxPaxChild1 = RTD.MaxChild1;
                                RT.MaxPaxChild2 = RTD.MaxChild2;
                                RT.MaxPaxChild3 = RTD.MaxChild3;
                                // Only the time of day is sent, formatted as 24-hour HH:mm, so
                                // 14:05 on any date becomes "14:05".
                                RT.DisplayTime = RTD.DisplayDateTime.ToString("HH:mm");
                                RT.AlwaysVisible = RTD.AlwaysVisible;
                                RT.ProductTypeDescription = RTD.Description;
                                RT.VideoLink = RTD.VideoLink;
                                RT.VenueID = pVenueID;
                                RT.Smoking = RTD.Smoking;
                                RT.FloorSize = RTD.FloorSize;
                                RT.Facilities = RTD.Facilities;

                                byte[] bRTs;
                                using (MemoryStream mRTs = new MemoryStream())
                                {
                                    BinaryFormatter bfRTs = new BinaryFormatter();
                                    bfRTs.Serialize(mRTs, RT);
                                    bRTs = mRTs.ToArray();
                                }

                                // Success and failure both end the scan of products; a failure
                                // also ends the outer loop through the checks below.
                                if (SdlCache.PMS2WEB.UploadRoomTypeInfo(bRTs))
                                {
                                    break;
                                }
                                else
                                {
                                    Result = new ResponseStruct { Result = false, MessageText = "Could not upload room types, please try again !" };
                                    break;
                                }
                            }

                            // These two checks carry an upload failure out of the nested loops so
                            // no further room types are sent.
                            if (!Result.Result)
                                break;
                        }
                    }

                    if (!Result.Result)
                        break;
                }

                // Runs even when the first pass failed; every entry with a positive product type
                // updates the local product type, whatever its RoomCount.
                foreach (RoomTypeDetails RTD in pRoomTypes)
                {
                    if (RTD.ProductTypeID > 0)
                    {
                        SdhProductType PT = SdhProductTypes.getProductType(RTD.ProductTypeID);
                        PT.MaxPax = RTD.MaxGuests;
                        PT.InternetDescription = RTD.Description;
                        PT.DisplayDateTime = RTD.DisplayDateTime;
                        PT.AlwaysVisible = RTD.AlwaysVisible;
                        PT.ChildPolicy = RTD.ChildPolicy;
                        PT.VideoLink = RTD.VideoLink;

                        // Image slots are touched only when their Changed flag is set, so an
                        // unchanged empty slot does not delete anything.
                        if (RTD.Image1Changed)
                        {
                            if (!string.IsNullOrEmpty(RTD.Image1))
                            {
                                byte[] bImage1;
                                using (MemoryStream mImage1 = new MemoryStream())
                                {
                                    BinaryFormatter bfImage1 = new BinaryFormatter();
                                    bfImage1.Serialize(mImage1, RTD.Image1.Base64StringToBitmap());
                                    bImage1 = mImage1.ToArray();
                                }
                                // A failed remote upload breaks out of the whole second pass, so
                                // this product type is not saved and later entries are not
                                // processed.
                                if (!SdlCache.PMS2WEB.UploadImageInfo(bImage1, "SdRoomTypes", "Image1", pVenueID, RTD.ProductTypeID, "ProductTypeID"))
                                {
                                    Result = new ResponseStruct { Result = false, MessageText = "Could not upload room type, " + RTD.Name + " image 1, please try again !" };
                                    break;
                                }
                                // The remote copy is uploaded before the local image is saved, and
                                // the new local ID is stored on the product type.
                                SdlImage I1 = new SdlImage(PT.Image1ID);
                                I1.Image = RTD.Image1.Base64StringToBitmap();
                                I1.Save();

                                PT.Image1ID = I1.ImageID;
                            }
                            else
                            {
                                // A changed but empty slot deletes the remote image keyed by
                                // product type and the local image if one exists, resetting its ID
                                // to -1.
                                SdlCache.PMS2WEB.DeleteImageInfo("SdRoomTypes", "Image1", pVenueID, RTD.ProductTypeID, "ProductTypeID");
                                if (PT.Image1ID > 0)
                                {
                                    new SdlImage(PT.Image1ID).Delete();
                                    PT.Image1ID = -1;
                                }
                            }
                        }

                        if (RTD.Image2Changed)
                        {
                            if (!string.IsNullOrEmpty(RTD.Image2))
                            {
                                byte[] bImage2;
                                using (MemoryStream mImage2 = new MemoryStream())
                                {
                                    BinaryFormatter bfImage2 = new BinaryFormatter();
                                    bfImage2.Serialize(mImage2, RTD.Image2.Base64StringToBitmap());
                                    bImage2 = mImage2.ToArray();
                                }
                                if (!SdlCache.PMS2WEB.UploadImageInfo(bImage2, "SdRoomTypes", "Image2", pVenueID, RTD.ProductTypeID, "ProductTypeID"))
                                {
                                    Result = new ResponseStruct { Result = false, MessageText = "Could not upload room type, " + RTD.Name + " image 2, please try again !" };
                                    break;
                                }
                                SdlImage I2 = new SdlImage(PT.Image2ID);
                                I2.Image = RTD.Image2.Base64StringToBitmap();
                                I2.Save();

                                PT.Image2ID = I2.ImageID;
                            }
                            else
                            {
                                SdlCache.PMS2WEB.DeleteImageInfo("SdRoomTypes", "Image2", pVenueID, RTD.ProductTypeID, "ProductTypeID");
                                if (PT.Image2ID > 0)
                                {
                                    new SdlImage(PT.Image2ID).Delete();
                                    PT.Image2ID = -1;
                                }
                            }
                        }

                        if (RTD.Image3Changed)
                        {
                            if (!string.IsNullOrEmpty(RTD.Image3))
                            {
                                byte[] bImage3;
                                using (MemoryStream mImage3 = new MemoryStream())
                                {
                                    BinaryFormatter bfImage3 = new BinaryFormatter();
                                    bfImage3.Serialize(mImage3, RTD.Image3.Base64StringToBitmap());
                                    bImage3 = mImage3.ToArray();
                                }
                                if (!SdlCache.PMS2WEB.UploadImageInfo(bImage3, "SdRoomTypes", "Image3", pVenueID, RTD.ProductTypeID, "ProductTypeID"))
                                {
                                    Result = new ResponseStruct { Result = false, MessageText = "Could not upload room type, " + RTD.Name + " image 3, please try again !" };
                                    break;
                                }
                                SdlImage I3 = new SdlImage(PT.Image3ID);
                                I3.Image = RTD.Image3.Base64StringToBitmap();
                                I3.Save();

                                PT.Image3ID = I3.ImageID;
                            }
                            else
                            {
                                SdlCache.PMS2WEB.DeleteImageInfo("SdRoomTypes", "Image3", pVenueID, RTD.ProductTypeID, "ProductTypeID");
                                if (PT.Image3ID > 0)
                                {
                                    new SdlImage(PT.Image3ID).Delete();
                                    PT.Image3ID = -1;
                                }
                            }
                        }

                        if (RTD.Image4Changed)
                        {
                            if (!string.IsNullOrEmpty(RTD.Image4))
                            {
                                byte[] bImage4;
                                using (MemoryStream mImage4 = new MemoryStream())
                                {
                                    BinaryFormatter bfImage4 = new BinaryFormatter();
                                    bfImage4.Serialize(mImage4, RTD.Image4.Base64StringToBitmap());
                                    bImage4 = mImage4.ToArray();
                                }
                                if (!SdlCache.PMS2WEB.UploadImageInfo(bImage4, "SdRoomTypes", "Image4", pVenueID, RTD.ProductTypeID, "ProductTypeID"))
                                {
                                    Result = new ResponseStruct { Result = false, MessageText = "Could not upload room type, " + RTD.Name + " image 4, please try again !" };
                                    break;
                                }
                                SdlImage I4 = new SdlImage(PT.Image4ID);
                                I4.Image = RTD.Image4.Base64StringToBitmap();
                                I4.Save();

                                PT.Image4ID = I4.ImageID;
                            }
                            else
                            {
                                SdlCache.PMS2WEB.DeleteImageInfo("SdRoomTypes", "Image4", pVenueID, RTD.ProductTypeID, "ProductTypeID");
                                if (PT.Image4ID > 0)
                                {
                                    new SdlImage(PT.Image4ID).Delete();
                                    PT.Image4ID = -1;
                                }
                            }
                        }

                        // Saves the local product type after all four slots, including the MaxPax,
                        // description, display and video values copied above.
                        PT.Save();
                    }
                }

            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex);
                throw new Exception("Could not upload Room Types lordalia channel", ex);
            }

            return Result;
        }

        /// <summary>
        /// Uploads Image Settings
        /// </summary>
        /// <param name="pImages"></param>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        public static ResponseStruct UploadImages(LordaliaChannelImages pImages, int pVenueID)
        {
            // Handles the logo first and then rebuilds the whole gallery; the gallery is skipped
            // if the logo upload failed.
            ResponseStruct Result = new ResponseStruct { Result = true, MessageText = "Images Uploaded Successfully !" };

            try
            {
                SdlImage I;
                MemoryStream mImage;
                // Local changes go to the active venue record while remote calls use pVenueID.
                SdlVenueInfo VI = SdlCache.ActiveVenueFromDB;
                //Logo Image
                if (!string.IsNullOrEmpty(pImages.LogoImage.Base64Image))
                {
                    // A non-empty logo is saved locally first, reusing the given image ID, and the
                    // venue then points at the saved image.
                    I = new SdlImage(pImages.LogoImage.ImageID);
                    I.Image = pImages.LogoImage.Base64Image.Base64StringToBitmap();
                    I.Save();

                    VI.MainImageID = I.ImageID;
                    mImage = new MemoryStream();
                    BinaryFormatter bfMainImage = new BinaryFormatter();
                    bfMainImage.Serialize(mImage, I.Image);
                    // The stream is closed before ToArray, which MemoryStream still allows, so the
                    // serialized bitmap can still be sent.
                    mImage.Close();

                    if (!SdlCache.PMS2WEB.UploadImageInfo(mImage.ToArray(), "SdVenues", "MainImage", pVenueID, -1, ""))
                    {
                        Result = new ResponseStruct { Result = false, MessageText = "Could upload main image, please try again !" };
                    }
                }
                else if (VI.MainImageID > 0)
                {
                    // An empty logo removes the existing main image locally and remotely, but only
                    // when the venue has one.
                    I = new SdlImage(VI.MainImageID);
                    I.Delete();

                    VI.MainImageID = -1;
                    SdlCache.PMS2WEB.DeleteImageInfo("SdVenues", "MainImage", pVenueID, -1, "");
                }

                // The venue record is saved whether or not the logo upload succeeded.
                VI.Save();

                //Gallery Images
                if (Result.Result)
                {
                    //Delete all gallery images for CRS
                    SdlCache.PMS2WEB.DeleteGalleryImageInfo(pVenueID, -1);

                    //Delete all gallery images for PMS
                    SdlImage.DeleteGalleryImages();

                    // Both gallery sets were just cleared, so every entry with image data is saved
                    // and uploaded again; entries with an empty string, such as the blank slots
                    // from GetImages, are dropped.
                    foreach (ChannelManagementStructs.ImageStruct IS in pImages.GalleryImages)
                    {
                        //Save it if it has image details
                        if (!string.IsNullOrEmpty(IS.Base64Image))
                        {
                            // Marked as a gallery image before saving; its new local ImageID is
                            // the key sent with the remote upload.
                            I = new SdlImage(IS.ImageID);
                            I.Image = IS.Base64Image.Base64StringToBitmap();
                            I.IsGalleryImage = true;
                            I.Save();

                            //Upload for CRS
                            byte[] bImage;
                            using (mImage = new MemoryStream())
                            {
                                BinaryFormatter bfGalleryImage = new BinaryFormatter();
                                bfGalleryImage.Serialize(mImage, I.Image);
                                bImage = mImage.ToArray();
                            }
                            // The local image is already saved when the remote upload fails.
                            if (!SdlCache.PMS2WEB.UploadGalleryImageInfo(bImage, pVenueID, I.ImageID))
                            {
                                Result = new ResponseStruct { Result = false, MessageText = "Could not upload Gallery Images, please try again !" };
                            }

                            // Stops at the first failed gallery upload, so later images are gone
                            // on both sides until the next upload.
                            if (!Result.Result)
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex);
                throw new Exception("Could not upload Main and Gallery Images for lordalia channel", ex);
            }

            return Result;
        }

        /// <summary>
        /// Upload Lordalia Enforce Field Settings
        /// </summary>
        /// <param name="pData"></param>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        public static ResponseStruct UploadEnforcedFieldSettings(LordaliaGuestFieldSettings pData, int pVenueID)
        {
            // Starts as failure; only a successful download and re-upload of the remote venue
            // turns it into success with an empty message.
            ResponseStruct Result = new ResponseStruct { Result = false, MessageText = "Could upload Enforced field settings, please try again !" };

            try
            {
                // The active venue's EnforceOnline and ShowOnline flags are saved locally first,
                // whatever happens remotely.
                SdlVenueInfo VI = SdlCache.ActiveVenueFromDB;
                VI.EnforceOnlineModeOfTravel = pData.EnforceModeOfTravel;
                VI.EnforceOnlineBusinessSource = pData.EnforceBusinessSource;
                VI.EnforceOnlineTelNo = pData.EnforceTelNo;
                VI.EnforceOnlineMobileNo = pData.EnforceMobileNo;
                VI.EnforceOnlineAddress = pData.EnforceAddress;
                VI.EnforceOnlineNationality = pData.EnforceNationality;
                VI.EnforceOnlineIDPassport = pData.EnforceIDPassport;
                VI.ShowOnlineModeOfTravel = pData.ShowModeOfTravel;
                VI.ShowOnlineBusinessSource = pData.ShowBusinessSource;
                VI.ShowOnlineTelNo = pData.ShowTelNo;
                VI.ShowOnlineMobileNo = pData.ShowMobileNo;
                VI.ShowOnlineAddress = pData.ShowAddress;
                VI.ShowOnlineNationality = pData.ShowNationality;
                VI.ShowOnlineIDPassport = pData.ShowIDPassport;
                VI.ShowAvailability = pData.ShowAvailability;
                VI.AllowPayLater = pData.AllowPayLater;
                VI.Save();

                byte[] b = null;
                SdlVenue VC = new SdlVenue();

                // The remote venue is downloaded whole so that only the guest-field flags change
                // when it is sent back.
                bool VenueDownloaded = SdlCache.PMS2WEB.DownloadVenue(pVenueID, out b);
                if (VenueDownloaded)
                {
                    using (MemoryStream ms = new MemoryStream(b))
                    {
                        BinaryFormatter bf = new BinaryFormatter { Binder = new CrsTypesBinder() };
                        VC = (SdlVenue)bf.Deserialize(ms);
                    }
                }
                // If the download failed, VC is a fresh SdlVenue; it is still filled and
                // serialized, but the check below skips the upload.
                VC.EnforceModeOfTravel = pData.EnforceModeOfTravel;
                VC.EnforceBusinessSource = pData.EnforceBusinessSource;
                VC.EnforceTelNo = pData.EnforceTelNo;
                VC.EnforceMobileNo = pData.EnforceMobileNo;
                VC.EnforceAddress = pData.EnforceAddress;
                VC.EnforceNationality = pData.EnforceNationality;
                VC.EnforceIDPassport = pData.EnforceIDPassport;
                VC.ShowModeOfTravel = pData.ShowModeOfTravel;
                VC.ShowBusinessSource = pData.ShowBusinessSource;
                VC.ShowTelNo = pData.ShowTelNo;
                VC.ShowMobileNo = pData.ShowMobileNo;
                VC.ShowAddress = pData.ShowAddress;
                VC.ShowNationality = pData.ShowNationality;
                VC.ShowIDPassport = pData.ShowIDPassport;
                VC.ShowAvailability = pData.ShowAvailability;
                VC.AllowPayLater = pData.AllowPayLater;

                byte[] bNewVenueData;

                using (MemoryStream mNewVenueData = new MemoryStream())
                {
                    BinaryFormatter bfNewVenueData = new BinaryFormatter();
                    bfNewVenueData.Serialize(mNewVenueData, VC);
                    bNewVenueData = mNewVenueData.ToArray();
                }

                // VenueDownloaded is tested first, so the upload only happens after a successful
                // download; success also marks the venue as CRS-active.
                if (VenueDownloaded && SdlCache.PMS2WEB.UploadVenueInfoNew(bNewVenueData))
                {
                    VI.UpdateCRSActive(true);
                    Result = new ResponseStruct { Result = true, MessageText = "" };
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex);
                throw new Exception("Could not upload Venue Info New for lordalia channel", ex);
            }
            return Result;
        }

        /// <summary>
        /// Uploads Lordalia Agent Details
        /// </summary>
        /// <param name="pAgents"></param>
        /// <returns></returns>
        public ResponseStruct UploadAgents(List<SdlAgent> pAgents)
        {
            // The result reflects only the agent list upload; rate and package uploads for the
            // agents run afterwards and do not affect it.
            ResponseStruct Result = new ResponseStruct { Result = true, MessageText = "Agent Details uploaded successfully !" };

            try
            {
                byte[] bAgents;
                using (MemoryStream mAgents = new MemoryStream())
                {
                    BinaryFormatter bfAgents = new BinaryFormatter();
                    bfAgents.Serialize(mAgents, pAgents);
                    bAgents = mAgents.ToArray();
                }
                // The full agent list is replaced in one call for this instance's venue and
                // channel.
                if (SdlCache.PMS2WEB.UploadLordaliaChannelAgents(mVenueID, mChannelID, bAgents) && bAgents != null)
                {
                    // Upload Packages
                    Rates R = new Rates(mVenueID, mChannelID, -1);
                    // Agents without a positive rate name ID need no rate work.
                    foreach (SdlAgent A in pAgents)
                    {
                        if (A.RateNameID > 0)
                        {
                            if (SdlCache.GetRateIsPackage(A.RateNameID))
                            {
                                string ReturnMessage = string.Empty;
                                List<int> Products = R.GetPackageProducts(A.RateNameID, out ReturnMessage);

                                // A package rate is uploaded only after its product list loads
                                // with no message, is non-empty and its products upload; otherwise
                                // it is skipped without changing the result.
                                if (Products != null && string.IsNullOrEmpty(ReturnMessage) && Products.Count > 0 && R.UploadPackageProducts(Products, mChannelID, mChannelID).Result)
                                {
                                    R.UploadRate(A.RateNameID);
                                }
                            }
                            else
                            {
                                // Non-package rates are uploaded directly; the return value is
                                // ignored.
                                R.UploadRate(A.RateNameID);
                            }
                        }
                    }
                    // End Upload Packages
                }
                else
                {
                    Result = new ResponseStruct { Result = false, MessageText = "Could not upload Agent details !" };
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex);
                throw new Exception("Could not upload Agent details for lordalia channel", ex);
            }

            return Result;
        }

        /// <summary>
        /// Gets room types
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        public static List<RoomTypeDetails> GetRoomTypes(int pVenueID)
        {
            // Builds one editable entry per active accommodation product type, merging local
            // product-type data with the remote room type when one exists.
            List<RoomTypeDetails> Result = new List<RoomTypeDetails>();

            try
            {
                List<RoomTypeImageStruct> RTImages = Rooms.GetRoomTypeImages();

                //get room types details
                List<SdlRoomType> RTs = Rooms.GetRoomTypesFromWeb(pVenueID, -1);

                if (SdlCache.ProductTypes != null)
                {
                    foreach (SdhProductType PT in SdlCache.ProductTypes)
                    {
                        // Inactive product types and ones that are not accommodation are left out
                        // of the list entirely.
                        if (PT.IsActive && PT.ProductTypeType == ProductTypeTypes.Accommodation)
                        {
                            RoomTypeImageStruct RTI = RTImages.Find(R => R.ProductTypeID == PT.ProductTypeID);
                            SdlRoomType RT = RTs.Find(R => R.ProductTypeID == PT.ProductTypeID);

                            RoomTypeDetails RTD = new RoomTypeDetails();
                            if (RT == null)
                            {
                                // No remote record yet: the description falls back from the
                                // internet description to the plain one, and the guest limits,
                                // smoking, floor size and facilities take empty defaults.
                                RTD = new RoomTypeDetails
                                {
                                    ProductTypeID = PT.ProductTypeID,
                                    Name = PT.Name,
                                    RoomCount = 0,
                                    Description = string.IsNullOrEmpty(PT.InternetDescription) ? PT.Description : PT.InternetDescription,
                                    ChildPolicy = PT.ChildPolicy,
                                    MaxGuests = PT.MaxPax,
                                    MaxAdults = 0,
                                    MaxChild1 = 0,
                                    MaxChild2 = 0,
                                    MaxChild3 = 0,
                                    Image1 = RTI.Image1 == null || RTI.Image1.ImageThumb == null ? null : RTI.Image1.ImageThumb.ToBase64String(),
                                    Image2 = RTI.Image2 == null || RTI.Image2.ImageThumb == null ? null : RTI.Image2.ImageThumb.ToBase64String(),
                                    Image3 = RTI.Image3 == null || RTI.Image3.ImageThumb == null ? null : RTI.Image3.ImageThumb.ToBase64String(),
                                    Image4 = RTI.Image4 == null || RTI.Image4.ImageThumb == null ? null : RTI.Image4.ImageThumb.ToBase64String(),
                                    VideoLink = PT.VideoLink,
                                    DisplayDateTime = PT.DisplayDateTime,
                                    AlwaysVisible = PT.AlwaysVisible,
                                    Smoking = false,
                                    FloorSize = 0.0,
                                    Facilities = new List<SdlRoomType.RoomTypeFacility>()
                                };
                            }
                            else
                            {
                                // A remote record supplies the description, child policy, guest
                                // limits, smoking, floor size and facilities, while MaxGuests,
                                // video link, display time and visibility still come from the
                                // local product type. RoomCount is 0 in both branches, so
                                // UploadRoomTypes skips the remote upload for any entry whose
                                // caller does not raise it.
                                RTD = new RoomTypeDetails
                                {
                                    ProductTypeID = PT.ProductTypeID,
                                    Name = PT.Name,
                                    RoomCount = 0,
                                    Description = RT.ProductTypeDescription,
                                    ChildPolicy = RT.ChildPolicy,
                                    MaxGuests = PT.MaxPax,
                                    MaxAdults = RT.MaxPaxAdults,
                                    MaxChild1 = RT.MaxPaxChild1,
                                    MaxChild2 = RT.MaxPaxChild2,
                                    MaxChild3 = RT.MaxPaxChild3,
                                    Image1 = RTI.Image1 == null || RTI.Image1.ImageThumb == null ? null : RTI.Image1.ImageThumb.ToBase64String(),
                                    Image2 = RTI.Image2 == null || RTI.Image2.ImageThumb == null ? null : RTI.Image2.ImageThumb.ToBase64String(),
                                    Image3 = RTI.Image3 == null || RTI.Image3.ImageThumb == null ? null : RTI.Image3.ImageThumb.ToBase64String(),
                                    Image4 = RTI.Image4 == null || RTI.Image4.ImageThumb == null ? null : RTI.Image4.ImageThumb.ToBase64String(),
                                    VideoLink = PT.VideoLink,
                                    DisplayDateTime = PT.DisplayDateTime,
                                    AlwaysVisible = PT.AlwaysVisible,
                                    Smoking = RT.Smoking,
                                    FloorSize = RT.FloorSize,
                                    Facilities = RT.Facilities
                                };
                            }

                            Result.Add(RTD);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex);
                throw new Exception("Could not get Room types for lordalia channel", ex);
            }

            return Result;
        }

        /// <summary>
        /// Gets Extra Products
        /// </summary>
        /// <returns></returns>
        public static List<ExtraProductDetails> GetExtraProducts(int pVenueID)
        {
            // Lists local add-on products for editing, filling description, price and quantity
            // from the matching remote product and images from local storage.
            List<ExtraProductDetails> Result = new List<ExtraProductDetails>();

            try
            {
                if (SdlCache.Products != null)
                {
                    List<SdlProduct> Products = GetExtraProductsWeb(pVenueID);

                    //get csh non accommodation products
                    foreach (SdhProduct P in SdlCache.Products)
                    {
                        // Only active, non-accommodation products flagged as own-website products
                        // are offered.
                        if (SdlCache.IsNonAccommodation(P.ProductID) && P.IsActive && P.OwnWebsiteProduct)
                        {
                            // Remote products are matched by Code equal to the local product name,
                            // the field UploadExtraProducts fills from the product catalogue; with
                            // no match, the remote values come from a new SdlProduct's defaults.
                            SdlProduct WP = Products.FirstOrDefault(e => e.Code == P.Name);

                            if (WP == null)
                                WP = new SdlProduct();

                            // CRS_ProductID is always -1 here; UploadExtraProducts assigns the
                            // real remote ID after its bulk delete and re-upload.
                            Result.Add(new ExtraProductDetails
                            {
                                ProductID = P.ProductID,
                                CRS_ProductID = -1,
                                Name = P.Name,
                                Description = WP.Description,
                                UnitPrice = WP.Price,
                                MaxQuantity = WP.MaxQuantity,
                                Image1 = SdlImage.GetBitmap(P.Image1ID).ToBase64String(),
                                Image2 = SdlImage.GetBitmap(P.Image2ID).ToBase64String(),
                                Image3 = SdlImage.GetBitmap(P.Image3ID).ToBase64String(),
                                Image4 = SdlImage.GetBitmap(P.Image4ID).ToBase64String()
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex);
                throw new Exception("Could not get extra products for lordalia channel", ex);
            }

            return Result;
        }

        /// <summary>
        /// Get Extra Products Web
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        public static List<SdlProduct> GetExtraProductsWeb(int pVenueID)
        {
            // Returns an empty list when the download fails or returns null; the payload must be
            // an SdlProduct array.
            List<SdlProduct> Result = new List<SdlProduct>();

            try
            {
                byte[] bProducts = null;
                if (SdlCache.PMS2WEB.DownloadVenueProducts(pVenueID, out bProducts))
                {
                    if (bProducts != null)
                    {
                        using (MemoryStream mProducts = new MemoryStream(bProducts))
                        {
                            BinaryFormatter bfProducts = new BinaryFormatter { Binder = new CrsTypesBinder() };
                            // Deserialization failures are logged and rethrown wrapped.
                            Result = ((SdlProduct[])bfProducts.Deserialize(mProducts)).ToList();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex);
                throw new Exception("Could not get extra products web", ex);
            }

            return Result;
        }

        /// <summary>
        /// Gets Images
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        public static LordaliaChannelImages GetImages(int pVenueID)
        {
            // GalleryImages is created before the try so the result always has a list.
            LordaliaChannelImages Result = new LordaliaChannelImages();
            Result.GalleryImages = new List<ChannelManagementStructs.ImageStruct>();

            try
            {
                //Logo image
                ChannelManagementStructs.ImageStruct LogoImage = new ChannelManagementStructs.ImageStruct
                {
                    ImageID = SdlCache.ActiveVenueFromDB.MainImageID,
                    Base64Image = (new SdlImage(SdlCache.ActiveVenueFromDB.MainImageID)).Image.ToBase64String()
                };

                // The logo comes from the active venue's main image ID and its bitmap is converted
                // to Base64.
                Result.LogoImage = LogoImage;

                //Gallery Images
                foreach (SdlImage GalleryImage in SdlImage.LoadGalleryImages())
                {
                    Result.GalleryImages.Add(new ChannelManagementStructs.ImageStruct
                    {
                        ImageID = GalleryImage.ImageID,
                        Base64Image = GalleryImage.Image.ToBase64String()
                    });
                }

                // Pads the gallery with blank slots up to 16: five stored images get eleven
                // blanks, and 16 or more get none, with nothing trimmed. UploadImages drops these
                // blanks because their Base64 string is empty.
                if (Result.GalleryImages.Count <= 16)
                {
                    for (int c = 0, lMissing = 16 - Result.GalleryImages.Count; c < lMissing; c++)
                    {
                        Result.GalleryImages.Add(new ChannelManagementStructs.ImageStruct
                        {
                            ImageID = -1,
                            Base64Image = string.Empty
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex);
                throw new Exception("Could not get images for lordalia channel", ex);
            }

            return Result;
        }

        /// <summary>
        /// Gets All Lordalia Specials
        /// </summary>
        /// <returns></returns>
        public static List<LordaliaSpecial> GetAllSpecials(int pVenueID)
        {
            // Returns only ID and description pairs from the remote list of specials.
            List<LordaliaSpecial> Result = new List<LordaliaSpecial>();

            try
            {
                List<SdlSpecial> Specials = new List<SdlSpecial>();
                byte[] bSpecials = null;
                // The download takes no venue; on failure the result stays empty.
                if (SdlCache.PMS2WEB.DownloadSpecials(out bSpecials))
                {
                    using (MemoryStream mSpecials = new MemoryStream(bSpecials))
                    {
                        BinaryFormatter bfSpecials = new BinaryFormatter { Binder = new CrsTypesBinder() };
                        Specials = ((SdlSpecial[])bfSpecials.Deserialize(mSpecials)).ToList();
                    }

                    if (Specials != null && Specials.Count > 0)
                    {
                        foreach (SdlSpecial S in Specials)
                        {
                            Result.Add(new LordaliaSpecial { SpecialID = S.SpecialID, Description = S.Description });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex);
                throw new Exception("Could not get all specials for lordalia channel", ex);
            }

            return Result;
        }

        /// <summary>
        /// Gets Web Specials
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        public static List<SdlChannelVenueSpecial> GetSdlChannelVenueSpecials(int pVenueID)
        {
            // Has no exception handler, so download or deserialization errors reach the caller,
            // including GetWebSpecials and GetActiveSpecials.
            List<SdlChannelVenueSpecial> Result = new List<SdlChannelVenueSpecial>();

            byte[] bSpecials = null;
            if (SdlCache.PMS2WEB.DownloadVenueSpecials(pVenueID, out bSpecials))
            {
                if (bSpecials != null)
                {
                    using (MemoryStream mSpecials = new MemoryStream(bSpecials))
                    {
                        BinaryFormatter bfSpecials = new BinaryFormatter { Binder = new CrsTypesBinder() };
                        // The remote payload is an array; it is returned sorted by SpecialID from
                        // highest to lowest.
                        Result = ((SdlChannelVenueSpecial[])bfSpecials.Deserialize(mSpecials)).OrderByDescending(S => S.SpecialID).ToList();
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Gets Web Specials
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        public static List<Classes.SdlChannelVenueSpecial> GetWebSpecials(int pVenueID)
        {
            // The mapped list keeps the descending SpecialID order from the download.
            List<SdlChannelVenueSpecial> WebSpecials = GetSdlChannelVenueSpecials(pVenueID);
            List<Classes.SdlChannelVenueSpecial> Result = new List<Classes.SdlChannelVenueSpecial>();

            if (!SdlCache.ListIsNullOrEmpty(WebSpecials))
            {
                for (int c = 0; c < WebSpecials.Count; c++)
                {
                    Result.Add(Classes.SdlChannelVenueSpecial.Map(WebSpecials[c]));
                }
            }
            return Result;
        }

        /// <summary>
        /// Gets all room type facilities
        /// </summary>
        /// <returns></returns>
        public static List<Classes.WebRoomType.RoomTypeFacility> GetAllRoomTypeFacilities()
        {
            // Unlike most methods here, failures are only logged, and the caller gets whatever was
            // mapped before the exception, often an empty list.
            List<Classes.WebRoomType.RoomTypeFacility> result = new List<Classes.WebRoomType.RoomTypeFacility>();
            try
            {
                List<SdlRoomType.RoomTypeFacility> facilities = new List<SdlRoomType.RoomTypeFacility>();
                byte[] bFacilities = null;
                if (SdlCache.PMS2WEB.GetAllRoomTypeFacilities(out bFacilities))
                {
                    using (MemoryStream mFacilities = new MemoryStream(bFacilities))
                    {
                        BinaryFormatter bfFacilities = new BinaryFormatter { Binder = new CrsTypesBinder() };
                        facilities = (List<SdlRoomType.RoomTypeFacility>)bfFacilities.Deserialize(mFacilities);
                    }
                }

                if (!SdlCache.ListIsNullOrEmpty(facilities))
                {
                    for (int c = 0; c < facilities.Count; c++)
                    {
                        result.Add(Classes.WebRoomType.RoomTypeFacility.Map(facilities[c]));
                    }
                }
            }
            catch (Exception ex)
            {
                // Not rethrown, so callers cannot tell a failed download from a venue with no
                // facilities.
                Utils.WriteLog(ex);
            }
            return result;
        }

        /// <summary>
        /// Gets Lordalia active speials
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        public static List<ChannelManagementStructs.LordaliaActiveSpecial> GetActiveSpecials(int pVenueID)
        {
            // Turns the venue's remote specials into editable entries whose descriptions are
            // extended for display.
            List<ChannelManagementStructs.LordaliaActiveSpecial> Result = new List<ChannelManagementStructs.LordaliaActiveSpecial>();

            try
            {
                List<SdlChannelVenueSpecial> WebSpecials = GetSdlChannelVenueSpecials(pVenueID);

                if (WebSpecials != null && WebSpecials.Count > 0)
                {
                    foreach (SdlChannelVenueSpecial S in WebSpecials)
                    {
                        ChannelManagementStructs.LordaliaActiveSpecial AS = new ChannelManagementStructs.LordaliaActiveSpecial
                        {
                            SpecialID = S.SpecialID,
                            Description = S.Description,
                            StartDate = S.StartDate,
                            EndDate = S.EndDate,
                            Value1 = S.Value1,
                            Value2 = S.Value2,
                            Voucher = S.Voucher,
                            RateNameID = S.RateNameID
                        };

                        //Special has been changed as it was confusing to see opposite phrase with Specials like Length of Stay
                        if (S.SpecialID != 16 && S.SpecialID != 17)
                        {
                            // The description gains the date range, each date as two-digit day,
                            // full month name in the current culture and four-digit year, plus " -
                            // Voucher code: V1" when a voucher V1 is set. UploadSpecials copies
                            // Description unchanged, so a list passed straight back sends this
                            // longer text.
                            AS.Description = S.Description + " " +
                                        "between " + S.StartDate.ToString("dd MMMM yyyy") + " and " + S.EndDate.ToString("dd MMMM yyyy") +
                                        (string.IsNullOrEmpty(S.Voucher) ? "" : " - Voucher code: " + S.Voucher);
                        }
                        else
                        {
                            // Types 16 and 17 get only the voucher suffix, without dates.
                            AS.Description = S.Description + (string.IsNullOrEmpty(S.Voucher) ? "" : " - Voucher code: " + S.Voucher);
                        }
                        
                        Result.Add(AS);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex);
                throw new Exception("Could not get active specials for lordalia channel", ex);
            }

            return Result;
        }
        #endregion

        #region Structs
        /// <summary>
        /// Editable add-on product row shared by GetExtraProducts and UploadExtraProducts.
        /// </summary>
        public struct ExtraProductDetails
        {
            public int ProductID;
            /// <summary>
            /// Remote product ID; -1 when read, and set on the upload method's local copy after
            /// each product is created.
            /// </summary>
            public int CRS_ProductID;
            public string Name;
            public string Description;
            public decimal UnitPrice;
            public int MaxQuantity;
            /// <summary>
            /// Base64 image strings for the four slots; UploadExtraProducts treats an empty or null
            /// string as a request to delete that slot.
            /// </summary>
            public string Image1;
            public string Image2;
            public string Image3;
            public string Image4;
        }

        /// <summary>
        /// Editable room-type row produced by GetRoomTypes and consumed by UploadRoomTypes.
        /// </summary>
        public struct RoomTypeDetails
        {
            public int ProductTypeID;
            public string Name;
            public string Description;
            public string ChildPolicy;
            /// <summary>
            /// Must be positive for UploadRoomTypes to send the remote room-type record;
            /// GetRoomTypes always returns 0.
            /// </summary>
            public int RoomCount;
            public int MaxGuests;
            public int MaxAdults;
            public int MaxChild1;
            public int MaxChild2;
            public int MaxChild3;
            public string Image1;
            /// <summary>
            /// Each ImageNChanged flag decides whether UploadRoomTypes touches that slot; when set,
            /// an empty image string deletes it.
            /// </summary>
            public bool Image1Changed;
            public string Image2;
            public bool Image2Changed;
            public string Image3;
            public bool Image3Changed;
            public string Image4;
            public bool Image4Changed;
            public string VideoLink;
            public DateTime DisplayDateTime;
            public bool AlwaysVisible;
            public bool Smoking;
            public double FloorSize;
            public List<SdlRoomType.RoomTypeFacility> Facilities;
        }

        /// <summary>
        /// Logo plus gallery images as returned by GetImages and sent back to UploadImages.
        /// </summary>
        public struct LordaliaChannelImages
        {
            public ChannelManagementStructs.ImageStruct LogoImage;
            /// <summary>
            /// GetImages fills this to at least 16 entries, with blanks having ImageID -1 and an
            /// empty string.
            /// </summary>
            public List<ChannelManagementStructs.ImageStruct> GalleryImages;
        }

        public struct LordaliaSpecial
        {
            public int SpecialID;
            public string Description;
        }

        /// <summary>
        /// Each flag is copied by UploadEnforcedFieldSettings onto both the local venue's online
        /// flags and the remote venue's matching fields.
        /// </summary>
        public struct LordaliaGuestFieldSettings
        {
            public bool EnforceModeOfTravel;
            public bool ShowModeOfTravel;
            public bool EnforceBusinessSource;
            public bool ShowBusinessSource;
            public bool EnforceTelNo;
            public bool ShowTelNo;
            public bool EnforceMobileNo;
            public bool ShowMobileNo;
            public bool EnforceAddress;
            public bool ShowAddress;
            public bool EnforceNationality;
            public bool ShowNationality;
            public bool EnforceIDPassport;
            public bool ShowIDPassport;
            public bool ShowAvailability;
            public bool AllowPayLater;
        }
        #endregion
    }
}
