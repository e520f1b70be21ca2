/*
 * Reads and writes a venue's channel setup through SdlCache.PMS2WEB, exchanging BinaryFormatter
 * byte arrays and deserializing them with CrsTypesBinder. GetVenueChannels is the base download.
 * GetVenueChannels1, GetVenueChannel and GetVenueChannelInfos build on it by mapping SPMS2CRS
 * records to local SdlChannel and SdlVenueChannel types, and UploadVenueChannels maps the other
 * way. Errors are logged as ErrorChannelComms and returned as empty lists, default objects, -1 or
 * false, so an empty result can mean either no channels or a failed call.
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

namespace ChannelManagement
{
    public class VenueChannels
    {
        /// <summary>
        /// Downloads the venue's channels as a VenueChannelInfo array. Each entry's CurrencySymbol
        /// is then filled locally from its CurrencyNumber through SdlCache.CurrencyCodes.
        /// </summary>
        public static List<SPMS2CRS.VenueChannelInfo> GetVenueChannels(int pVenueID)
        {
            var retVal = new List<SPMS2CRS.VenueChannelInfo>();
            try
            {
                byte[] arrData = null;
                if (SdlCache.PMS2WEB.DownloadVenueChannels(pVenueID, out arrData))
                {
                    using (var ms = new MemoryStream(arrData))
                    {
                        var bf = new BinaryFormatter { Binder = new CrsTypesBinder() };
                        retVal = ((SPMS2CRS.VenueChannelInfo[])bf.Deserialize(ms)).ToList();
                    }
                }

                // Runs only when the download produced records. A false from DownloadVenueChannels
                // leaves the initial empty list.
                if (!SdlCache.ListIsNullOrEmpty(retVal))
                {
                    for (var i = 0; i < retVal.Count; i++)
                    {
                        retVal[i].mVenueChannel.CurrencySymbol = SdlCache.CurrencyCodes.GetSymbol(retVal[i].mVenueChannel.CurrencyNumber);
                    }
                }
            }
            catch (Exception exc)
            {
                Utils.WriteLog(exc, Utils.LogType.ErrorChannelComms);
            }
            return retVal;
        }

        /// <summary>
        /// Returns the SaveCommsStruct records as a list, or an empty list when the service reports
        /// false or an exception is logged.
        /// </summary>
        public static List<SPMS2CRS.SdlVenueChannel.SaveCommsStruct> GetVenueChannelsSaveComms(int pVenueID)
        {
            var retVal = new List<SPMS2CRS.SdlVenueChannel.SaveCommsStruct>();
            try
            {
                byte[] arrData = null;
                if (SdlCache.PMS2WEB.GetVenueChannelsSaveComms(pVenueID, out arrData))
                {
                    using (var ms = new MemoryStream(arrData))
                    {
                        var bf = new BinaryFormatter { Binder = new CrsTypesBinder() };
                        retVal = ((SPMS2CRS.SdlVenueChannel.SaveCommsStruct[])bf.Deserialize(ms)).ToList();
                    }
                }
            }
            catch (Exception exc)
            {
                Utils.WriteLog(exc, Utils.LogType.ErrorChannelComms);
            }
            return retVal;
        }

        /// <summary>
        /// Maps each downloaded record to the local types. ProductIDs is assigned directly rather
        /// than passed through a Map method.
        /// </summary>
        public static List<VenueChannelInfo> GetVenueChannels1(int pVenueID)
        {
            var retVal = new List<VenueChannelInfo>();
            try
            {
                var channels = GetVenueChannels(pVenueID);

                if (!SdlCache.ListIsNullOrEmpty(channels))
                {
                    for (var i = 0; i < channels.Count; i++)
                    {
                        retVal.Add(new VenueChannelInfo
                        {
                            mChannel = SdlChannel.Map(channels[i].mChannel)
                            ,mVenueChannel = SdlVenueChannel.Map(channels[i].mVenueChannel)
                            ,ProductIDs = channels[i].ProductIDs
                        });
                    }
                }
            }
            catch (Exception exc)
            {
                Utils.WriteLog(exc, Utils.LogType.ErrorChannelComms);
            }
            return retVal;
        }

        /// <summary>
        /// Downloads the full channel list on every call and returns the first entry whose
        /// ChannelID matches. With no match or an error, it returns a new VenueChannelInfo with
        /// default fields, not null.
        /// </summary>
        public static VenueChannelInfo GetVenueChannel(int pVenueID, int pChannelID)
        {
            try
            {
                var channels = GetVenueChannels(pVenueID);

                if (!SdlCache.ListIsNullOrEmpty(channels))
                {
                    for (int i = 0; i < channels.Count; i++)
                    {
                        if (channels[i].mChannel.ChannelID == pChannelID)
                        {
                            var retVal = new VenueChannelInfo();
                            retVal.mChannel = SdlChannel.Map(channels[i].mChannel);
                            retVal.mVenueChannel = SdlVenueChannel.Map(channels[i].mVenueChannel);
                            retVal.ProductIDs = channels[i].ProductIDs;
                            return retVal;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Utils.WriteLog(exc, Utils.LogType.ErrorChannelComms);
            }
            return new VenueChannelInfo();
        }

        /// <summary>
        /// Both lists are created up front so the result is non-null even if a later step throws.
        /// ChannelProperties is filled only when the venue has the Booking channel.
        /// </summary>
        public static VenueChannelInfos GetVenueChannelInfos(int pVenueID)
        {
            var retVal = new VenueChannelInfos();
            retVal.Channels = new List<VenueChannelInfo>();
            retVal.ChannelProperties = new List<Classes.ChannelProperty>();
            try
            {
                retVal.Channels = GetVenueChannels1(pVenueID);
                bool bookCom = false;
                // GetVenueChannels1 always returns a list, but the null check guards the foreach
                // regardless.
                if (retVal.Channels != null)
                {
                    foreach (var channel in retVal.Channels)
                    {
                        if (channel.mChannel.ChannelID == (int)WebChannels.Booking)
                        {
                            bookCom = true;
                        }
                    }
                }

                //This is not an ideal way to hard code this
                if (bookCom)
                {
                    // -1 is passed as the second argument, and every returned property is appended
                    // in order.
                    var channelProperties = BookingsCom.GetChannelProperties(pVenueID, -1);
                    if ( channelProperties != null && channelProperties.Count > 0)
                    {
                        for (var i = 0; i < channelProperties.Count; i++)
                        {
                            retVal.ChannelProperties.Add(channelProperties[i]);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Utils.WriteLog(exc, Utils.LogType.ErrorChannelComms);
            }
            return retVal;
        }

        /// <summary>
        /// Returns -1 when the remote call throws. Other values come straight from the service.
        /// </summary>
        public static int GetVenueChannelCurrencyNumber(int pChannelID, int pVenueID)
        {
            try
            {
                return SdlCache.PMS2WEB.GetVenueChannelCurrencyNumber(pChannelID, pVenueID);
            }
            catch (Exception exc)
            {
                Utils.WriteLog(exc, Utils.LogType.ErrorChannelComms);
            }
            return -1;
        }

        /// <summary>
        /// Returns false on exception, so a failed check reads the same as a currency not in use.
        /// </summary>
        public static bool GetVenueChannelsIsCurrencyInUse(int pVenueID, int pCurrencyNumber)
        {
            try
            {
                return SdlCache.PMS2WEB.GetVenueChannelsIsCurrencyInUse(pVenueID, pCurrencyNumber);
            }
            catch (Exception exc)
            {
                Utils.WriteLog(exc, Utils.LogType.ErrorChannelComms);
            }
            return false;
        }

        /// <summary>
        /// Sends the records as an array, the same shape GetVenueChannels deserializes. A null
        /// pVenueChannels throws inside the try and returns false with the exception text in
        /// pMessage.
        /// </summary>
        public static bool UploadVenueChannels(VenueChannelInfo[] pVenueChannels, out string pMessage)
        {
            try
            {
                var upload = new List<SPMS2CRS.VenueChannelInfo>();
                foreach (var item in pVenueChannels)
                {
                    upload.Add(new SPMS2CRS.VenueChannelInfo
                    {
                        mChannel = SdlChannel.Map(item.mChannel),
                        mVenueChannel = SdlVenueChannel.Map(item.mVenueChannel),
                        ProductIDs = item.ProductIDs
                    });
                }
                byte[] arrData = null;
                using (var ms = new MemoryStream())
                {
                    var bf = new BinaryFormatter();
                    bf.Serialize(ms, upload.ToArray());
                    arrData = ms.ToArray();
                }
                return SdlCache.PMS2WEB.UploadVenueChannels(arrData, out pMessage);
            }
            catch (Exception exc)
            {
                pMessage = exc.Message;
                Utils.WriteLog(exc, Utils.LogType.ErrorChannelComms);
            }
            return false;
        }

        /// <summary>
        /// Passes straight through to ChannelContracts with no error handling.
        /// </summary>
        public static string GetChannelContractURL(int pChannelID)
        {
            return SPMS2CRS.ChannelContracts.GetContractUrl(pChannelID);
        }

        /// <summary>
        /// Starts from a failure response and replaces it only when the service accepts the
        /// agreement. The service receives the local DateTime.Now and an empty string, and the
        /// acceptance is logged against pActiveUserID.
        /// </summary>
        public static ResponseStruct SaveContractAgreement(SPMS2CRS.ChannelContracts.ContractDetailsStruct pContractDetails, int pActiveUserID)
        {
            var retVal = new ResponseStruct { Result = false, MessageText = "Could not save Contract Agreement, please try again !" };

            if (SdlCache.PMS2WEB.SaveContractAgreement(pContractDetails.VenueID, pContractDetails.ChannelID, DateTime.Now, string.Empty))
            {
                SdlActivityLog.AddActivity(string.Format("User accepted contract for channel ID: {0}", pContractDetails.ChannelID), ActivityCategory.Venue, -1, pActiveUserID);

                retVal = new ResponseStruct { Result = true, MessageText = "Saved Contract Agreement !" };
            }

            return retVal;
        }

    }
}
