/*
 * Sends one venue's data from the local cache and database to the remote side through the
 * SdlCache.PMS2WEB gateway, and reads back which channels each rate is assigned to. A Venue holds
 * only the ids given at construction, and its methods otherwise work from shared SdlCache state.
 * GetVenueChannelsRates merges the remote rate-channel strings with local rate names and the
 * calendar display list. UploadVenueDetails downloads the remote venue record, overwrites it from
 * an SdlVenueInfo, then uploads it and its logo. The remaining methods upload channel commission
 * settings, resend all reservations, or remove the venue remotely, each reporting through a
 * ResponseStruct.
 */
using ChannelManagement.Classes;
using SBase;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;
using SPMS2CRS;
using SdlImage = SdlUtils.SdlImage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using static ChannelManagement.ChannelManagementStructs;

namespace ChannelManagement
{
    public class Venue
    {
        /// <summary>
        /// This is the venue whose rates, channels and reservations are read or sent.
        /// UploadVenueDetails does not use it and takes the id from its SdlVenueInfo argument
        /// instead.
        /// </summary>
        private int mVenueID;
        private int mChannelID;

        /// <summary>
        /// Only stores the two ids; nothing is loaded until a method is called.
        /// </summary>
        public Venue(int pVenueID, int pChannelID)
        {
            mVenueID = pVenueID;
            mChannelID = pChannelID;
        }

        #region Functions
        /// <summary>
        /// This will get the venue's channel rates
        /// </summary>
        /// <returns>List of RateStruct</returns>
        public List<RateStruct> GetVenueChannelsRates()
        {
            try
            {
                List<RateStruct> lRates = new List<RateStruct>();
                string[] lChanRates;
                // Each returned string pairs a rate name id with its channels, separated by a
                // hyphen. A false return means there is no data, so an empty list is returned
                // rather than an error.
                if (!SdlCache.PMS2WEB.GetVenueRateChannels(mVenueID, out lChanRates))
                    return new List<RateStruct>();

                if (lChanRates == null || lChanRates.Length < 0)
                    return new List<RateStruct>();

                for (int i = 0; i < lChanRates.Length; i++)
                {
                    // Only the first two hyphen-separated parts are used. "12- AB " gives
                    // RateNameID 12 and Channels "AB", and "12-AB-C" also gives Channels "AB". The
                    // strings "x-AB", "0-AB" and any string without a hyphen are skipped.
                    string[] lSplit = lChanRates[i].Split('-');
                    if (lSplit != null && lSplit.Length > 1)
                    {
                        int lRateNameID;
                        if (int.TryParse(lSplit[0], out lRateNameID))
                        {
                            if (lRateNameID > 0 && lSplit[1] != null)
                            {
                                RateStruct lNewRate = new RateStruct
                                {
                                    RateNameID = lRateNameID,
                                    Channels = lSplit[1].Trim()
                                };
                                lRates.Add(lNewRate);

                            }
                        }
                    }
                }

                //Calendar Display
                string[] lSplitDisplayIDs = SdlCache.ActiveVenueFromDB.CalendarDisplay.Split(new char[] { ',' });
                // CalendarDisplay is split on commas and each part is parsed as a rate name id.
                // TryParse leaves 0 in any slot it cannot parse, so "4,x,7" becomes [4, 0, 7].
                // Only ids above 0 were kept earlier, so such a 0 never marks a rate as displayed.
                int[] lDisplayRateIDs = new int[lSplitDisplayIDs.Length];
                if (lSplitDisplayIDs != null && lSplitDisplayIDs.Length > 0)
                {
                    for (int i = 0; i < lSplitDisplayIDs.Length; i++)
                        int.TryParse(lSplitDisplayIDs[i], out lDisplayRateIDs[i]);
                }

                // All rate names are loaded once and matched to the rates by id in the nested loop
                // below. A rate with no matching name keeps Display false and a null RateName. If
                // several names share an id, the last match overwrites the earlier ones.
                List<SdhRateName> lRateNames = SdhRateNames.LoadAll(false, -1);

                for (int i = 0; i < lRates.Count; i++)
                {
                    // RateStruct is a struct, so the list indexer returns a copy. The copy is
                    // edited and then written back to lRates[i]; without that write-back the list
                    // entry would stay unchanged.
                    RateStruct lRate = lRates[i];

                    for (int j = 0; j < lRateNames.Count; j++)
                    {
                        if (lRates[i].RateNameID == lRateNames[j].RateNameID)
                        {
                            bool lDisplay = false;
                            // Display becomes true when the rate name id appears anywhere among
                            // the parsed calendar display ids.
                            for (int k = 0; k < lDisplayRateIDs.Length; k++)
                            {
                                if (lDisplayRateIDs[k] == lRateNames[j].RateNameID)
                                { lDisplay = true; }
                            }


                            lRate.Display = lDisplay;
                            lRate.RateName = lRateNames[j].Name;
                            lRate.RateDescription = lRateNames[j].Description;
                            lRate.LastDate = lRateNames[j].LastDate;
                            lRate.IsPackage = lRateNames[j].IsPackage;

                            lRates[i] = lRate;
                        }
                    }
                }
                return lRates;

            }
            catch (Exception Ex)
            {
                // Any failure is logged and rethrown wrapped, so callers get an exception rather
                // than a partly built list.
                Utils.WriteLog(Ex, Utils.LogType.Exception);
                throw new Exception("Could not Get Venue Channels Rates", Ex);

            }
        }

        /// <summary>
        /// Builds the remote venue record in three stages: start from the copy held remotely,
        /// overwrite it from pVenue and the local cache, then upload it and afterwards the logo.
        /// Result is true only if every stage that ran succeeded. MessageText carries the last
        /// failure message or the success text.
        /// </summary>
        public ResponseStruct UploadVenueDetails(SdlVenueInfo pVenue, int pActiveUserID)
        {
            ResponseStruct lResult = new ResponseStruct();

            try
            {
                MemoryStream lMemStr;

                bool lSuccess = true;

                // Counts the rooms sent to the remote side: products that are active, not hidden
                // and classed as accommodation. A null product cache gives a count of 0.
                int lRooms = 0;
                if (SdlCache.Products != null)
                {
                    foreach (SdhProduct lProduct in SdlCache.Products)
                    {
                        if (lProduct.IsActive && !lProduct.IsHidden && SdlCache.IsAccommodation(lProduct.ProductID))
                            lRooms++;
                    }
                }

                byte[] lVenueBytes = null;
                SdlVenue lVenue = new SdlVenue();
                // When the download succeeds, the existing remote record is deserialized with
                // CrsTypesBinder resolving its types, so fields not overwritten below keep their
                // remote values. If the download fails, a new SdlVenue is used instead.
                if (SdlCache.PMS2WEB.DownloadVenue(pVenue.VenueID, out lVenueBytes))
                {
                    using (lMemStr = new MemoryStream(lVenueBytes))
                    {
                        BinaryFormatter formatter = new BinaryFormatter { Binder = new CrsTypesBinder() };
                        lVenue = (SdlVenue)formatter.Deserialize(lMemStr);
                    }
                }

                lVenue.VenueID = pVenue.VenueID;
                lVenue.Rooms = lRooms;
                lVenue.Name = pVenue.Name;
                // The group names, the technical contact fields and the commission fields are
                // always cleared to empty or zero; they are not copied from pVenue.
                lVenue.Groupname1 = "";
                lVenue.Groupname2 = "";
                lVenue.Groupname3 = "";
                lVenue.PostalAddress = pVenue.AddressPostalAddress;
                lVenue.PostalProv = pVenue.AddressPostalProv;
                lVenue.PostalCode = pVenue.AddressPostalCode;
                lVenue.PostalCity = pVenue.AddressPostalCity;
                lVenue.PostalCountryID = pVenue.AddressPostalCntryID;
                lVenue.PhysicalAddress = pVenue.AddressWorkAddress;
                lVenue.PhysicalProv = pVenue.AddressWorkProv;
                lVenue.PhysicalCode = pVenue.AddressWorkCode;
                lVenue.PhysicalCity = pVenue.AddressWorkCity;
                lVenue.PhysicalCountryID = pVenue.AddressWorkCntryID;
                lVenue.AdminLastname = pVenue.AdminLastName;
                lVenue.Child1Text = pVenue.Child1Text;
                lVenue.Child2Text = pVenue.Child2Text;
                lVenue.Child3Text = pVenue.Child3Text;
                lVenue.TechicalLastname = "";
                lVenue.TechicalFirstname = "";
                lVenue.TechicalCell = "";
                lVenue.TechicalTell = "";
                lVenue.TechicalFax = "";
                lVenue.TechicalEmail = "";
                lVenue.CommPerc = 0;
                lVenue.CommAmount = 0;
                lVenue.CommMontlyAmount = 0;
                lVenue.CommCurrency = 0;
                lVenue.CommAuthorised = 0;
                lVenue.Location = new System.Collections.ArrayList(pVenue.Location);
                lVenue.VenueType = pVenue.VenueType;
                lVenue.SinglesFrom = pVenue.SinglesFrom;
                lVenue.DormsFrom = pVenue.DormsFrom;
                lVenue.SharingFrom = pVenue.SharingFrom;
                lVenue.StarGrading = pVenue.StarGrading;
                // Tax applies only when a VAT registration number is present. The percentage is
                // read from the default tax entry, and any failure while reading it is ignored. In
                // that case TaxPercentage keeps whatever the downloaded or new record held.
                lVenue.UseTax = !String.IsNullOrEmpty(pVenue.VATRegNo);
                if (lVenue.UseTax)
                {
                    try
                    {
                        lVenue.TaxPercentage = (float)SdlCache.GetTaxInfo(SdlCache.GetDefaultTaxID()).mPercentage;
                    }
                    catch { }
                }

                lVenue.AdminFirstname = pVenue.AdminFirstName;
                lVenue.AdminCell = pVenue.TelAfterHours;
                lVenue.AdminTell = pVenue.TelBusiness;
                lVenue.AdminFax = pVenue.TelFax;
                lVenue.AdminEmail = pVenue.EmailManager;
                lVenue.Website = pVenue.WebSite;
                lVenue.ChildPolicy = pVenue.ChildPolicy;
                lVenue.MaxGuests = pVenue.MaxGuests;
                lVenue.WebDescriptionShort = pVenue.WebDescriptionShort;
                lVenue.TermsAndConditions = pVenue.TermsAndConditions;
                lVenue.Attractions = pVenue.Attractions;
                lVenue.EventsAcivities = pVenue.EventsActivities;
                lVenue.LanguagesSpoken = pVenue.LanguagesSpoken;
                lVenue.TimeArrive = pVenue.TimeArrive;
                lVenue.TimeDepart = pVenue.TimeDepart;
                lVenue.Directions = pVenue.Directions;
                lVenue.WebCancellationPolicy = pVenue.WebCancellationPolicy;
                lVenue.DistFromAirport = pVenue.DistFromAirport;
                lVenue.AirportName = pVenue.AirportName;
                lVenue.Longitude = pVenue.Longitude;
                lVenue.Latitude = pVenue.Latitude;
                lVenue.EnforceModeOfTravel = pVenue.EnforceOnlineModeOfTravel;
                lVenue.EnforceBusinessSource = pVenue.EnforceOnlineBusinessSource;

                // Copies each reservation status's font and fill colours, converted to HTML colour
                // strings, onto the venue's colour fields for that status id (0 to 4). Statuses
                // with any other id are ignored. A status id missing from the cache leaves its
                // pair of fields unchanged.
                foreach (SdlReservationStatus lStatus in SdlCache.ReservationStatuses)
                {
                    string lFontColor = lStatus.FontColor.ToHtmlColor();
                    string lFillColor = lStatus.FillColor.ToHtmlColor();

                    switch (lStatus.ReservationStatusID)
                    {
                        case 0://CRSResStatus.Provisional:
                            lVenue.ProvisionalStatusFontColour = lFontColor;
                            lVenue.ProvisionalStatusFillColour = lFillColor;
                            break;
                        case 1://CRSResStatus.Confirmed:
                            lVenue.ConfirmedStatusFontColour = lFontColor;
                            lVenue.ConfirmedStatusFillColour = lFillColor;
                            break;
                        case 2://CRSResStatus.InHouse:
                            lVenue.InHouseStatusFontColour = lFontColor;
                            lVenue.InHouseStatusFillColour = lFillColor;
                            break;
                        case 3://CRSResStatus.CheckedOut:
                            lVenue.CheckedOutStatusFontColour = lFontColor;
                            lVenue.CheckedOutStatusFillColour = lFillColor;
                            break;
                        case 4://CRSResStatus.Active:
                            lVenue.ActiveOutStatusFontColour = lFontColor;
                            lVenue.ActiveOutStatusFillColour = lFillColor;
                            break;
                    }
                }

                // Location and FacilitiesProvided are rebuilt as lists of strings by calling
                // ToString on each entry, replacing any earlier value.
                lVenue.Location = new System.Collections.ArrayList();
                for (int i = 0; i < pVenue.Location.Count; i++)
                    lVenue.Location.Add(pVenue.Location[i].ToString());


                lVenue.FacilitiesProvided = new System.Collections.ArrayList();
                for (int i = 0; i < pVenue.FacilitiesProvided.Count; i++)
                    lVenue.FacilitiesProvided.Add(pVenue.FacilitiesProvided[i].ToString());

                lVenue.WebCancellationPolicy2 = pVenue.WebCancellationPolicy2;
                lVenue.GuestIdentification = pVenue.GuestIdentification;
                lVenue.InformArrivalTime = pVenue.InformArrivalTime;
                lVenue.Renovation = pVenue.Renovation;
                lVenue.RenovationFrom = pVenue.RenovationFrom;
                lVenue.RenovationTo = pVenue.RenovationTo;
                lVenue.PayBeforeStay = pVenue.PayBeforeStay;
                lVenue.SecurityDeposit = pVenue.SecurityDeposit;
                lVenue.SecurityDepositAmount = pVenue.SecurityDepositAmount;
                lVenue.TattooRestriction = pVenue.TattooRestriction;
                lVenue.PetsPolicy = pVenue.PetsPolicy;
                lVenue.ChildPolicy2 = pVenue.ChildPolicy2;
                lVenue.HasRestaurant = pVenue.HasRestaurant;
                lVenue.AirportCode = pVenue.AirportCode;
                lVenue.TransportPrice = pVenue.TransportPrice;
                lVenue.BreakfastPrice = pVenue.BreakfastPrice;
                lVenue.JourneyTime = pVenue.JourneyTime;
                lVenue.TransportArranged = pVenue.TransportArranged;
                lVenue.TransportType = pVenue.TransportType;
                lVenue.SaveCancelAsNoShow = pVenue.SaveCancelAsNoShow;
                lVenue.GoogleMapsPin = pVenue.GoogleMapsPin;
                lVenue.ExtWebsites = new System.Collections.ArrayList();
                lVenue.ExtWebsites.AddRange(pVenue.ExtWebsites);
                lVenue.SetIntCatTaxed = pVenue.SetIntCatTaxed;


                // The logo is attached only when the image id resolves to an image whose ImageID
                // is above 0. Otherwise LogoImage keeps its downloaded value.
                SdlImage lImage = new SdlImage(pVenue.LogoImageID);
                if (lImage.ImageID > 0)
                    lVenue.LogoImage = lImage.Image;


                // MemoryStream.ToArray still returns the written bytes after the stream is
                // disposed, and the upload below reads them that way.
                using (lMemStr = new MemoryStream())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(lMemStr, lVenue);
                }

                // The && short-circuits, so the upload is attempted only when CRSSync is on. A
                // successful upload marks the venue record as CRS-active.
                if (SdlCache.Interfaces.CRSSync && SdlCache.PMS2WEB.UploadVenueInfo(lMemStr.ToArray()))
                    pVenue.UpdateCRSActive(true);
                else
                {
                    lResult.MessageText = "Could not upload venue details, please try again !";
                    lSuccess = false;
                }

                // When CRSSync is off, the else branch above has already failed the call. This
                // block then replaces that message with one saying the CRS is inactive.
                if (!SdlCache.Interfaces.CRSSync)
                {
                    lResult.MessageText = "Could not upload venue details, CRS is Inactive, please try again !";
                    lSuccess = false;
                }

                // The logo step runs only if the venue upload succeeded. The logo is reloaded,
                // serialized on its own and sent to the LogoImage slot for this venue. With no
                // logo, the remote logo entry is deleted instead, and the result of that delete is
                // not checked.
                if (lSuccess)
                {
                    lImage = new SdlImage(pVenue.LogoImageID);

                    if (lImage.ImageID > 0)
                    {
                        lMemStr = new MemoryStream();
                        BinaryFormatter formatter = new BinaryFormatter();
                        formatter.Serialize(lMemStr, lImage.Image);
                        lMemStr.Close();

                        if (!SdlCache.PMS2WEB.UploadImageInfo(lMemStr.ToArray(), "SdVenues", "LogoImage", pVenue.VenueID, -1, ""))
                        {
                            lResult.MessageText = "Could not upload logo image, please try again !";
                            lSuccess = false;
                        }
                    }
                    else
                    {
                        SdlCache.PMS2WEB.DeleteImageInfo("SdVenues", "LogoImage", pVenue.VenueID, -1, "");
                    }
                }

                if (lSuccess)
                {
                    // The activity is logged, and the success text set, only when both the venue
                    // stage and the logo stage succeeded.
                    SdlActivityLog.AddActivity("User successfully uploaded Venue details (Internet)", ActivityCategory.Internet, -1, pActiveUserID);
                    lResult.MessageText = "Venue details uploaded successfully !";
                }

                lResult.Result = lSuccess;
            }
            catch (Exception Ex)
            {
                lResult.MessageText = "Could not upload venue details, please try again !";
                // Logs the error and rethrows it wrapped, so callers receive an exception instead
                // of the ResponseStruct.
                Utils.WriteLog(Ex, Utils.LogType.Exception);
                throw new Exception("Could not upload venue details", Ex);
            }
            return lResult;
        }

        /// <summary>
        /// Applies the commission and currency settings in pData to the venue's channel list,
        /// matching entries by ChannelID, then uploads the whole list serialized as an array. Each
        /// pData entry updates only the first matching channel, and entries that match no channel
        /// are ignored. The currency symbol is looked up from the currency number rather than taken
        /// from pData.
        /// </summary>
        public ResponseStruct UploadVenueChannels(List<SdlUtils.Structs.UploadVenueChannelModel> pData, int pActiveUserID)
        {
            ResponseStruct lResult = new ResponseStruct { Result = true, MessageText = " Venue Channels Uploaded successfully." };

            try
            {
                // Loads the venue's full current channel list, so channels not mentioned in pData
                // are uploaded with their existing settings.
                List<SPMS2CRS.VenueChannelInfo> lChannels = VenueChannels.GetVenueChannels(mVenueID);

                foreach (SdlUtils.Structs.UploadVenueChannelModel lData in pData)
                {
                    foreach (SPMS2CRS.VenueChannelInfo lChannel in lChannels)
                    {
                        if (lChannel.mChannel.ChannelID == lData.ChannelID)
                        {
                            lChannel.mChannel.CommissionDeducted = lData.CommDeducted;
                            lChannel.mVenueChannel.SaveComms = lData.SaveComms;
                            lChannel.mVenueChannel.CommissionPerc = (float)lData.CommPerc;
                            lChannel.mVenueChannel.CurrencyNumber = lData.CurrencyNumber;
                            lChannel.mVenueChannel.CurrencySymbol = SdlCache.CurrencyCodes.GetSymbol(lData.CurrencyNumber);
                            break;
                        }
                    }
                }

                byte[] lVenueChannelByte = null;
                using (MemoryStream lMemStr = new MemoryStream())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(lMemStr, lChannels.ToArray());
                    lVenueChannelByte = lMemStr.ToArray();
                }

                string lParams;
                // A false return from the upload turns the preset success response into a failure.
                // Exceptions are logged and rethrown wrapped.
                if (!SdlCache.PMS2WEB.UploadVenueChannels(lVenueChannelByte, out lParams))
                {
                    lResult.Result = false;
                    lResult.MessageText = "Could not upload Venue Channels";
                }
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Exception);
                throw new Exception("Could not upload Venue Channels", Ex);
            }
            return lResult;

        }

        /// <summary>
        /// Replaces the remote reservations for the venue in three steps: delete them remotely,
        /// reset the local CRS ids, then resend the reservations. The result of the remote delete
        /// is not checked. Unlike the other upload methods, exceptions are not rethrown; they are
        /// logged and reported as a failed ResponseStruct.
        /// </summary>
        public ResponseStruct UploadReservations(int pActiveUserID)
        {
            ResponseStruct lResult = new ResponseStruct { Result = true, MessageText = "Reservations Uploaded successfully." };

            try
            {
                SdlCache.PMS2WEB.DeleteAllReservations(mVenueID);
                SdhReservation.ResetCRSIDs("");
                SRSInterface.ResendSRSReservations();
                SdlActivityLog.AddActivity("User successfully uploaded reservations", ActivityCategory.Internet, -1, pActiveUserID);

                lResult = new ResponseStruct
                {
                    Result = true,
                    CaptionText = SdlResources.getValue("strResult"),
                    MessageText = SdlResources.getValue("strResUpdateSucc")
                };
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Exception);
                lResult = new ResponseStruct
                {
                    Result = false,
                    MessageText = "Could not upload reservations, please try again !"
                };
            }
            return lResult;
        }

        public ResponseStruct DeleteVenueInfoFromInternet(int pActiveUserID)
        {
            // Starts from a failure response, which is replaced only when the remote delete
            // returns true.
            ResponseStruct lResult = new ResponseStruct
            {
                Result = false,
                CaptionText = SdlResources.getValue("strResult"),
                MessageText = SdlResources.getValue("strNotRemVen")
            };

            try
            {
                if (SdlCache.PMS2WEB.DeleteVenueInfo(mVenueID))
                {
                    SdlVenueInfo lVenueInfo = new SdlVenueInfo(mVenueID);
                    // After a successful remote delete, the local venue record is marked
                    // CRS-inactive before the success response is built and the activity is
                    // logged.
                    lVenueInfo.UpdateCRSActive(false);

                    lResult = new ResponseStruct
                    {
                        Result = true,
                        CaptionText = SdlResources.getValue("strResult"),
                        MessageText = SdlResources.getValue("strVenInfoRem") + "\n\n" + SdlResources.getValue("strRestartServ")
                    };
                    SdlActivityLog.AddActivity("User successfully removed venue from internet", ActivityCategory.Internet, -1, pActiveUserID);
                }
            }
            catch (Exception Ex)
            {
                // Exceptions are only logged. An exception after the remote delete therefore still
                // returns the failure response set at the start.
                Utils.WriteLog(Ex, Utils.LogType.Exception);
            }

            return lResult;
        }
        #endregion
    }
}
