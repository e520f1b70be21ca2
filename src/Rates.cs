/*
 * Builds and sends one venue's rate setup for one channel to the remote service behind
 * SdlCache.PMS2WEB, turning each payload into bytes with BinaryFormatter before sending it. The
 * constructor looks up the venue's channel record, and every instance method reads that record.
 * GetChannelRateSelection and GetVenueChannelRates fill a rate-picking screen.
 * UploadVenueChannelRates takes the edited slots back, checks any package rates, ensures the
 * "Package Extras" categories and their products exist, and then calls UploadRate once for each
 * distinct rate. Own-website channels follow a separate branch that stores four rate slots on the
 * venue channel record. The static members handle rate rules: UploadRateRules splits week-day
 * choices into dated runs that share a Guid, GetUploadedRateRules groups them back by that Guid
 * for display, and DeActivateRateRules deletes them or replaces them with zeroed copies.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using SBase;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;
using SPMS2CRS;

namespace ChannelManagement
{
    /// <summary>
    /// Each instance is bound to one venue, channel and optional channel property. It keeps the
    /// matching channel record looked up at construction, and all of its instance methods read that
    /// record.
    /// </summary>
    public class Rates
    {
        #region Private Data Members

        /// <summary>
        /// This is the venue's entry for mChannelID, taken from VenueChannels when the object is
        /// built. It is null when no entry matched, and the instance methods read its mChannel or
        /// mVenueChannel without checking first, so callers need a channel that exists for the
        /// venue.
        /// </summary>
        private VenueChannelInfo mVenueChannelInfo;
        private int mVenueID;
        private int mChannelID;
        /// <summary>
        /// Defaults to -1 when the constructor is not given a value. It is passed unchanged to the
        /// remote calls that remove, update or fetch channel rates, so -1 reaches the service as
        /// is.
        /// </summary>
        private int mChannelPropertyID;

        #endregion Private Data Members
        
        #region Constructor

        /// <summary>
        /// pChannelPropertyID is optional. The venue and channel ids are stored alongside the
        /// looked-up record because later calls send them to the service separately.
        /// </summary>
        public Rates(int pVenueID, int pChannelID, int pChannelPropertyID = -1)
        {
            // FirstOrDefault takes the first entry whose channel id matches, so duplicate entries
            // after it are ignored, and it yields null when there is no match.
            mVenueChannelInfo = VenueChannels.GetVenueChannels(pVenueID).FirstOrDefault(C => C.mChannel.ChannelID == pChannelID);
            mVenueID = pVenueID;
            mChannelID = pChannelID;
            mChannelPropertyID = pChannelPropertyID;
        }

        #endregion Constructor

        #region Functions

        /// <summary>
        /// Returns the rate choices offered for a channel slot. The list always starts with an
        /// entry of ID -1 shown as "&lt;None&gt;", and that -1 is the same "no rate" value
        /// GetVenueChannelRates produces and UploadVenueChannelRates skips.
        /// </summary>
        public List<ComboStruct> GetChannelRateSelection()
        {
            List<ComboStruct> ComboList = new List<ComboStruct>();
            ComboList.Add(new ComboStruct { ID = -1, Text = "<None>" });

            // When the cache holds no rate names, the list holds only the "<None>" entry.
            if (SdlCache.RateNames != null)
            {
                foreach (SdhRateName RateName in SdlCache.RateNames)
                {
                    // Inactive rate names and the special private-rate id are never offered.
                    if (RateName.IsActive && RateName.RateNameID != (int)SdhRateNames.SpecialRateNameID.PrivateRate)
                    {
                        // A package rate is kept only when IsValidChannelPackage accepts it for
                        // this channel's own-website flag. Non-package rates skip that check.
                        if (!RateName.IsPackage || SdhRateNames.IsValidChannelPackage(RateName.RateNameID, mVenueChannelInfo.mChannel.OwnWebsiteChannel))
                        {
                            // A rate is treated as conference-only when either its own flag or the
                            // SdhRateNames helper marks it so, and such rates are left out.
                            if (!RateName.ConfOnlyRate && !SdhRateNames.IsConfOnlyRate(RateName.RateNameID))
                            {
                                ComboList.Add(new ComboStruct { ID = RateName.RateNameID, Text = RateName.Name });
                            }
                        }
                    }
                }
            }
            return ComboList;
        }

        /// <summary>
        /// Get saved public rates for channel
        /// </summary>
        public List<RatesSetup> GetVenueChannelRates()
        {
            List<RatesSetup> mRatesSetup = new List<RatesSetup>();
            try
            {
                int RateNameID = -1;

                string IncludedPriceText = string.Empty;

                // Own-website channels always produce exactly four slots, "Rate 1" to "Rate 4",
                // taken from the four fixed fields on the venue channel, even when some of them
                // are unset.
                if (mVenueChannelInfo.mChannel != null && mVenueChannelInfo.mVenueChannel != null && mVenueChannelInfo.mChannel.OwnWebsiteChannel)
                {
                    // A stored id of 0 or below becomes -1, so the screen shows "<None>". For
                    // example, a stored RateNameID of 0 gives a PublictRateID of -1, while 15
                    // stays 15.
                    RateNameID = mVenueChannelInfo.mVenueChannel.RateNameID <= 0 ? -1 : mVenueChannelInfo.mVenueChannel.RateNameID;
                    // A null included-price text becomes an empty string, so callers never see
                    // null in IncludedPriceText.
                    IncludedPriceText = string.IsNullOrEmpty(mVenueChannelInfo.mVenueChannel.IncludedPriceText) ? string.Empty : mVenueChannelInfo.mVenueChannel.IncludedPriceText;
                    mRatesSetup.Add(new RatesSetup { RateName = "Rate 1", PublictRateID = RateNameID, IncludedPriceText = IncludedPriceText });

                    RateNameID = mVenueChannelInfo.mVenueChannel.RateNameID2 <= 0 ? -1 : mVenueChannelInfo.mVenueChannel.RateNameID2;
                    IncludedPriceText = string.IsNullOrEmpty(mVenueChannelInfo.mVenueChannel.IncludedPriceText2) ? string.Empty : mVenueChannelInfo.mVenueChannel.IncludedPriceText2;
                    mRatesSetup.Add(new RatesSetup { RateName = "Rate 2", PublictRateID = RateNameID, IncludedPriceText = IncludedPriceText });

                    RateNameID = mVenueChannelInfo.mVenueChannel.RateNameID3 <= 0 ? -1 : mVenueChannelInfo.mVenueChannel.RateNameID3;
                    IncludedPriceText = string.IsNullOrEmpty(mVenueChannelInfo.mVenueChannel.IncludedPriceText3) ? string.Empty : mVenueChannelInfo.mVenueChannel.IncludedPriceText3;
                    mRatesSetup.Add(new RatesSetup { RateName = "Rate 3", PublictRateID = RateNameID, IncludedPriceText = IncludedPriceText });

                    RateNameID = mVenueChannelInfo.mVenueChannel.RateNameID4 <= 0 ? -1 : mVenueChannelInfo.mVenueChannel.RateNameID4;
                    IncludedPriceText = string.IsNullOrEmpty(mVenueChannelInfo.mVenueChannel.IncludedPriceText4) ? string.Empty : mVenueChannelInfo.mVenueChannel.IncludedPriceText4;
                    mRatesSetup.Add(new RatesSetup { RateName = "Rate 4", PublictRateID = RateNameID, IncludedPriceText = IncludedPriceText });
                }
                else
                {
                    // Other channels list their saved Rates, except RezLive. RezLive, a channel
                    // with no saved rates, or a missing channel or venue channel all fall through
                    // to the single default slot.
                    if (mVenueChannelInfo.mChannel != null && mVenueChannelInfo.mVenueChannel != null && !SdlCache.ListIsNullOrEmpty(mVenueChannelInfo.mVenueChannel.Rates) && mVenueChannelInfo.mChannel.ChannelID != (int)ChannelID.RezLive)
                    {
                        foreach (VenueChannelRatesStruct VenueChannelRate in mVenueChannelInfo.mVenueChannel.Rates)
                        {
                            RateNameID = VenueChannelRate.RateNameID <= 0 ? -1 : VenueChannelRate.RateNameID;
                            // Slot names follow the list's current size, so the first saved rate
                            // is "Rate 1", the second "Rate 2", and so on. The included-price text
                            // is always empty for these channels.
                            mRatesSetup.Add(new RatesSetup { RateName = "Rate " + (mRatesSetup.Count + 1), PublictRateID = RateNameID, IncludedPriceText = string.Empty });
                        }
                    }
                    else
                    {
                        // The fallback slot uses the active venue's default reservation rate, not
                        // -1, so an unconfigured channel starts with that rate selected.
                        mRatesSetup.Add(new RatesSetup { RateName = "Rate " + (mRatesSetup.Count + 1), PublictRateID = SdlCache.ActiveVenue.DefaultReservationRateNameID, IncludedPriceText = string.Empty });
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged here and then thrown again wrapped, so callers get a generic
                // message with the original exception as its inner exception.
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not Get Venue Channel Rates", ex);
            }

            return mRatesSetup;
        }
        
        /// <summary>
        /// Upload channel rates
        /// </summary>
        /// <param name="pRatesSetup"></param>
        /// <param name="pActiveUserID"></param>
        public ResponseStruct UploadVenueChannelRates(List<RatesSetup> pRatesSetup, int pActiveUserID)
        {
            // The response starts as success. It is replaced either by an early return or, at the
            // end, by the generic failure when not every step succeeded.
            ResponseStruct response = new ResponseStruct { Result = true, MessageText = "Channel Rates uploaded successfully !" };
            try
            {
                int tRateNameID;

                string tRateName, tRateDesc;
                
                bool Uploaded;
                
                bool tIsPackage;
                
                // Becomes false as soon as a rate or its channel info fails to upload. It decides
                // both the rate-code cleanup and the final activity log entry.
                bool AllUploaded = true;

                // Holds the rate ids already sent during this call. A rate chosen in several slots
                // is uploaded once, and the repeated slots count as uploaded.
                List<int> UploadedRateIDs = new List<int>();

                // Set only when GetTaxIDs returns a list. When it returns null, the value left by
                // the previous product is used.
                bool TaxedCategory = false;

                if (!mVenueChannelInfo.mChannel.OwnWebsiteChannel)
                {
                    /// remove rates for channel saved previously
                    SdlCache.PMS2WEB.RemoveChannelManagementRates2(mChannelID, mVenueID, mChannelPropertyID);

                    // These ids live outside the slot loop. Once createCRSPackageCategories has
                    // found or created the two categories, later package slots reuse the ids
                    // without another lookup.
                    bool RatesForCreation = false;
                    int CRSExtrasProductTypeID = -1;
                    int CRSExtrasTaxedProductTypeID = -1;

                    // Slots are processed in order, and the first failure stops the loop. Rates
                    // sent for earlier slots stay on the service.
                    for (int i = 0; i < pRatesSetup.Count; i++)
                    {
                        tRateNameID = pRatesSetup[i].PublictRateID;

                        // A slot of -1 ("<None>") is skipped completely: no validation, no upload
                        // and no channel info record.
                        if (tRateNameID != -1)
                        {
                            tRateName = SdhRateNames.GetRateName(tRateNameID);
                            tRateDesc = SdhRateNames.getRateDescription(tRateNameID);
                            tIsPackage = SdlCache.GetRateIsPackage(tRateNameID);
                            if (tIsPackage)
                            {
                                SdhMonthRates MonthRates = new SdhMonthRates();
                                // Only the current month's values are loaded for this check.
                                // Extras that appear only in later months are not checked here.
                                MonthRates.Load(tRateNameID, DateTime.Now.Month, DateTime.Now.Year);
                                List<int> PackageProductIDs = new List<int>();
                                if (MonthRates.mRateVals != null)
                                {
                                    foreach (SdhMonthRates.kRateVals RateVal in MonthRates.mRateVals)
                                    {
                                        // A value row with a product id of 0 or more is treated as
                                        // an extra product inside the package. Rows with a
                                        // negative id are not counted.
                                        if (RateVal.mProductID >= 0)
                                        {
                                            // A rate type of 0 rejects the whole upload before
                                            // anything for this slot is sent, and the message
                                            // names the offending product.
                                            if (RateVal.mRateType == 0)
                                            {
                                                response = new ResponseStruct { Result = false, MessageText = "Package rate selected has an invalid rate for the Extra product, " + SdhProducts.GetProductDescription(RateVal.mProductID) + ".\nRates for the extras must be a Per Person or Sliding rate" };
                                                return response;
                                            }

                                            PackageProductIDs.Add(RateVal.mProductID);
                                        }
                                    }

                                    // This path allows at most four extra products per package.
                                    // GetPackageProducts, used on the own-website path, allows up
                                    // to ten.
                                    if (PackageProductIDs.Count > 4)
                                    {
                                        response = new ResponseStruct { Result = false, MessageText = "Maximum 4 extra products per package permitted.\nPlease correct." };
                                        return response;
                                    }

                                    if (PackageProductIDs.Count > 0)
                                    {
                                        // The two ids are passed by reference, so once they are
                                        // filled they stay filled for later package slots in the
                                        // same call. A failed category creation is returned to the
                                        // caller as is.
                                        ResponseStruct CategoriesResponse = createCRSPackageCategories(ref CRSExtrasProductTypeID, ref CRSExtrasTaxedProductTypeID, this.mChannelID);
                                        if (!CategoriesResponse.Result)
                                        {
                                            return CategoriesResponse;
                                        }

                                        // The web product list is downloaded again for each
                                        // package slot. When the download fails it is null, the
                                        // matching loop is skipped, and every product is sent as a
                                        // new one.
                                        SdlProduct[] LoadedProducts = loadProductsFromWeb();

                                        foreach (int prodid in PackageProductIDs)
                                        {
                                            SdhProduct PMSProd = SdhProducts.GetProduct(prodid);

                                            // Only active non-accommodation products are sent. The
                                            // id check also drops a product whose lookup returned
                                            // a different id.
                                            if (PMSProd != null && SdlCache.IsNonAccommodation(PMSProd.ProductID) && PMSProd.IsActive && PMSProd.ProductID == prodid)
                                            {
                                                List<int> taxids = SdhTaxes.GetTaxIDs(PMSProd.ProductTypeID);

                                                if (taxids != null)
                                                {
                                                    TaxedCategory = taxids.Count > 0;
                                                }

                                                // Taxed products go into the "Package Extras
                                                // (Taxed)" category and untaxed ones into "Package
                                                // Extras". Products are only matched against web
                                                // products in the chosen category.
                                                int tProductTypeID = TaxedCategory ? CRSExtrasTaxedProductTypeID : CRSExtrasProductTypeID;

                                                // The product defaults to "create new with id -1".
                                                // The loop below can switch it to "update existing"
                                                // by setting tProductID, or to "already up to date"
                                                // by clearing RatesForCreation.
                                                RatesForCreation = true;
                                                int tProductID = -1;

                                                if (LoadedProducts != null)
                                                {
                                                    foreach (SdlProduct prod in LoadedProducts)
                                                    {
                                                        if (prod.ProductTypeID == tProductTypeID)
                                                        {
                                                            // Same PMS product already on the web: if its code
                                                            // or description changed, that web product is
                                                            // updated; if nothing changed, no upload is needed.
                                                            if (PMSProd.ProductID == prod.PMSProductID)
                                                            {
                                                                if (prod.Code != PMSProd.Name || prod.Description != PMSProd.Description)
                                                                {
                                                                    tProductID = prod.ProductID;
                                                                    break;
                                                                }
                                                                else
                                                                {
                                                                    RatesForCreation = false;
                                                                    break;
                                                                }
                                                            }
                                                            else if (prod.Code == PMSProd.Name && prod.Description == PMSProd.Description)
                                                            {
                                                                if (PMSProd.ProductID != prod.PMSProductID)
                                                                {
                                                                    tProductID = prod.ProductID;
                                                                    break;
                                                                }
                                                                else
                                                                {
                                                                    RatesForCreation = false;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                
                                                // A failed product upload ends the whole call with a
                                                // message naming the product. Categories and
                                                // products sent before it are not removed.
                                                if (RatesForCreation && !uploadProductToCRSPackageCategory(PMSProd, this.mChannelID, tProductTypeID, TaxedCategory, tProductID))
                                                {
                                                    response = new ResponseStruct() { Result = false };
                                                    response.MessageText = "Could not upload " + mVenueChannelInfo.mChannel.Name + " Package Product, " + PMSProd.Name + " - " + PMSProd.ProductID + ", please try again !";

                                                    return response;
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                            
                            Uploaded = false;
                            if (!UploadedRateIDs.Contains(tRateNameID))
                            {
                                UploadedRateIDs.Add(tRateNameID);

                                // UploadRate first sends the rate name and then every month from
                                // the current month onward, and it returns false if either part
                                // fails.
                                Uploaded = UploadRate(tRateNameID);
                            }
                            else
                            {
                                Uploaded = true;
                            }

                            if (Uploaded)
                            {
                                // The record sent for each uploaded slot carries the venue
                                // channel's currency and the rate's package, inclusive, name and
                                // description details. A repeated rate id in another slot sends
                                // another record for that slot.
                                SdlVenueChannel.ChannelManagerRateInfo ChannelManRateInfo = new SdlVenueChannel.ChannelManagerRateInfo { ChannelID = mChannelID, ChannelPropertyID = mChannelPropertyID, CurrencySymbol = SdlCache.CurrencyCodes.GetSymbol(mVenueChannelInfo.mVenueChannel.CurrencyNumber), CurrencyNumber = mVenueChannelInfo.mVenueChannel.CurrencyNumber, IsPackage = tIsPackage, IsPackageInclusive = SdhRateNames.IsPackageInclusive(tRateNameID), RateDesc = tRateDesc, RateName = tRateName, RateNameID = tRateNameID, VenueID = mVenueID };

                                byte[] data;
                                using (MemoryStream mStream = new MemoryStream())
                                {
                                    BinaryFormatter bFormatter = new BinaryFormatter();
                                    bFormatter.Serialize(mStream, ChannelManRateInfo);
                                    data = mStream.ToArray();
                                }
                                // A rejected channel info record stops the loop and is reported
                                // through the generic failure message.
                                if (!SdlCache.PMS2WEB.UpdateChannelManagerRateInfo2(data))
                                {
                                    AllUploaded = false;
                                    break;
                                }
                            }
                            else
                            {
                                AllUploaded = false;
                                break;
                            }
                        }
                    }

                    if (AllUploaded)
                    {
                        // Rate codes are removed only after every selected slot went through, so a
                        // partial upload leaves the existing codes in place.
                        SdlCache.PMS2WEB.RemoveChannelManagementRateCodes(this.mChannelID, mVenueID);
                    }
                }
                else
                {
                    // AllUploaded cannot be false at this point, so this branch runs whenever the
                    // list is non-empty.
                    if (AllUploaded && pRatesSetup.Count > 0)
                    {
                        // Slots 0 to 3 are read by index, so the list must hold at least four
                        // entries, as GetVenueChannelRates gives for own-website channels. A
                        // shorter list throws, and the catch wraps the exception.
                        SdlVenueChannel VenueChannel = new SdlVenueChannel();
                        VenueChannel.CurrencyNumber = mVenueChannelInfo.mVenueChannel.CurrencyNumber;
                        VenueChannel.CurrencySymbol = SdlCache.CurrencyCodes.GetSymbol(VenueChannel.CurrencyNumber);

                        // The chained assignment also overwrites the mChannelID field with the
                        // channel's own id, and later calls in this method use that value.
                        VenueChannel.ChannelID = mChannelID = mVenueChannelInfo.mChannel.ChannelID;
                        VenueChannel.RateNameID = pRatesSetup[0].PublictRateID;
                        VenueChannel.RateName = SdhRateNames.GetRateName(VenueChannel.RateNameID);
                        VenueChannel.RateNameID2 = pRatesSetup[1].PublictRateID;
                        VenueChannel.RateName2 = SdhRateNames.GetRateName(VenueChannel.RateNameID2);
                        VenueChannel.RateNameID3 = pRatesSetup[2].PublictRateID;
                        VenueChannel.RateName3 = SdhRateNames.GetRateName(VenueChannel.RateNameID3);
                        VenueChannel.RateNameID4 = pRatesSetup[3].PublictRateID;
                        VenueChannel.RateName4 = SdhRateNames.GetRateName(VenueChannel.RateNameID4);
                        
                        int tRateID = -1;
                        // The first pass only validates and uploads package products. The rates
                        // themselves are sent in the second pass, so any validation failure
                        // returns before any rate is uploaded.
                        for (int i = 0; i < pRatesSetup.Count; i++)
                        {
                            tRateID = pRatesSetup[i].PublictRateID;

                            // Every slot is checked, including -1 slots. The result depends on how
                            // GetRateIsPackage treats -1.
                            tIsPackage = SdlCache.GetRateIsPackage(tRateID);
                            if (tIsPackage)
                            {
                                // A package rate must have included-price text, otherwise the call
                                // stops and names the rate.
                                if (string.IsNullOrEmpty(pRatesSetup[i].IncludedPriceText))
                                {
                                    tRateName = SdhRateNames.GetRateName(tRateID);

                                    response = new ResponseStruct { Result = false, MessageText = "Please Include a Description for 'Included in public rate' when a Package Rate is Selected, " + tRateName + " !" };
                                    return response;
                                }

                                string tMessage = string.Empty;
                                List<int> PackageProductIDs = GetPackageProducts(tRateID, out tMessage);

                                // GetPackageProducts returns null together with a message for a
                                // per-reservation extra or more than ten extras, and either case
                                // stops the upload.
                                if (PackageProductIDs == null || !string.IsNullOrEmpty(tMessage))
                                {
                                    response = new ResponseStruct() { Result = false, MessageText = tMessage };
                                    return response;
                                }
                                else if (PackageProductIDs.Count > 0)
                                {
                                    // Categories are found or created under this.mChannelID, and
                                    // products are sent under VenueChannel.ChannelID. Both hold
                                    // the same id after the assignment above.
                                    ResponseStruct PackageProductResponse = UploadPackageProducts(PackageProductIDs, this.mChannelID, VenueChannel.ChannelID);
                                    if (!PackageProductResponse.Result)
                                    {
                                        response = new ResponseStruct() { Result = false, MessageText = PackageProductResponse.MessageText };
                                        return response;
                                    }
                                }
                            }
                        }

                        // Each of the four included-price texts is stored as given, or as an empty
                        // string when it is null or empty.
                        if (!string.IsNullOrEmpty(pRatesSetup[0].IncludedPriceText))
                        {
                            VenueChannel.IncludedPriceText = pRatesSetup[0].IncludedPriceText;
                        }
                        else
                        {
                            VenueChannel.IncludedPriceText = "";
                        }
                        if (!string.IsNullOrEmpty(pRatesSetup[1].IncludedPriceText))
                        {
                            VenueChannel.IncludedPriceText2 = pRatesSetup[1].IncludedPriceText;
                        }
                        else
                        {
                            VenueChannel.IncludedPriceText2 = "";
                        }
                        if (!string.IsNullOrEmpty(pRatesSetup[2].IncludedPriceText))
                        {
                            VenueChannel.IncludedPriceText3 = pRatesSetup[2].IncludedPriceText;
                        }
                        else
                        {
                            VenueChannel.IncludedPriceText3 = "";
                        }
                        if (!string.IsNullOrEmpty(pRatesSetup[3].IncludedPriceText))
                        {
                            VenueChannel.IncludedPriceText4 = pRatesSetup[3].IncludedPriceText;
                        }
                        else
                        {
                            VenueChannel.IncludedPriceText4 = "";
                        }

                        // The second pass uploads each distinct positive rate id once. Unset slots
                        // and repeats count as success, and the first failed upload stops the
                        // pass.
                        Uploaded = false;
                        for (int i = 0; i < pRatesSetup.Count; i++)
                        {
                            tRateID = pRatesSetup[i].PublictRateID;
                            if (tRateID > 0 && !UploadedRateIDs.Contains(tRateID))
                            {
                                UploadedRateIDs.Add(tRateID);
                                Uploaded = UploadRate(tRateID);
                                if (!Uploaded)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                Uploaded = true;
                            }
                        }

                        if (Uploaded)
                        {
                            // The four descriptions and package flags go along with the serialized
                            // record. An unset slot passes -1 to both helpers.
                            String Rate1Desc = SdhRateNames.getRateDescription(VenueChannel.RateNameID);
                            String Rate2Desc = SdhRateNames.getRateDescription(VenueChannel.RateNameID2);
                            String Rate3Desc = SdhRateNames.getRateDescription(VenueChannel.RateNameID3);
                            String Rate4Desc = SdhRateNames.getRateDescription(VenueChannel.RateNameID4);

                            tIsPackage = SdlCache.GetRateIsPackage(VenueChannel.RateNameID);
                            bool Rate2Package = SdlCache.GetRateIsPackage(VenueChannel.RateNameID2);
                            bool Rate3Package = SdlCache.GetRateIsPackage(VenueChannel.RateNameID3);
                            bool Rate4Package = SdlCache.GetRateIsPackage(VenueChannel.RateNameID4);

                            byte[] data;
                            using (MemoryStream mStream = new MemoryStream())
                            {
                                BinaryFormatter bFormatter = new BinaryFormatter();
                                bFormatter.Serialize(mStream, VenueChannel);
                                data = mStream.ToArray();
                            }

                            // A failure here marks the upload as failed and leaves the response to
                            // be turned into the generic failure below.
                            if (!SdlCache.PMS2WEB.UpdateChannelVenueRateInfoOwnWebsite(data, mChannelID, mVenueID, Rate1Desc, Rate2Desc, Rate3Desc, Rate4Desc, tIsPackage, Rate2Package, Rate3Package, Rate4Package))
                            {
                                AllUploaded = false;
                            }
                        }
                        else
                        {
                            AllUploaded = false;
                        }
                    }
                }

                if (AllUploaded)
                {
                    // The activity entry is written only when every step succeeded.
                    SdlActivityLog.AddActivity("User successfully uploaded channel rates.", ActivityCategory.Channels, -1, pActiveUserID);
                }
                else if (response.Result)
                {
                    response = new ResponseStruct { Result = false, MessageText = "Could not upload channel rates, please try again !" };
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not upload channel rates", ex);
            }
            return response;
        }

        /// <summary>
        /// Upload Main Rate Info
        /// </summary>
        /// <param name="pRateNameID"></param>
        public bool UploadRateInfo(int pRateNameID, bool pOwnWebsiteChannel, int pActiveUserID)
        {
            // Ids of 0 or below are rejected without contacting the service.
            if (pRateNameID <= 0)
            {
                return false;
            }

            // Starts as true, so a rate with no current or future months returns true without
            // sending anything.
            bool Uploaded = true;
            string tRateName;
            string tChannel;
            try
            {
                int i = 0;

                SdhRate Rate;
                List<SdhMonthRates> RateInfo = new List<SdhMonthRates>();

                List<DateTime> DateSavedDates = SdhMonthRates.GetAccomSavedDates(pRateNameID);
                for (int d = 0; d < DateSavedDates.Count; d++)
                {
                    // Only months from the current one onward are kept. For example, when the
                    // current month is 5, month 4 of this year is dropped, while month 5 of this
                    // year and any month of a later year are kept.
                    if (DateSavedDates[d].Year > DateTime.Now.Year || (DateSavedDates[d].Year == DateTime.Now.Year && DateSavedDates[d].Month >= DateTime.Now.Month))
                    {
                        RateInfo.Add(new SdhMonthRates(DateSavedDates[d].Month, DateSavedDates[d].Year, pRateNameID));
                    }
                }

                List<SdhRate.RateValues> RateValues = null;
                SdhRate.RateValues RateValue;
                if (RateInfo != null)
                {
                    foreach (SdhMonthRates RateInfoMonth in RateInfo)
                    {
                        if (RateInfoMonth.mRateVals != null)
                        {
                            // The month is checked again using its first value row, with the same
                            // rule as above. This reads mRateVals[0], so a month with an empty
                            // list of values throws.
                            if (RateInfoMonth.mRateVals[0].mYear >= DateTime.Now.Year && (RateInfoMonth.mRateVals[0].mYear > DateTime.Now.Year || (RateInfoMonth.mRateVals[0].mYear == DateTime.Now.Year && RateInfoMonth.mRateVals[0].mMonth >= DateTime.Now.Month)))
                            {
                                Rate = new SdhRate();
                                RateValues = new List<SdhRate.RateValues>();
                                for (int RateNo = 0; RateNo < RateInfoMonth.mRateVals.Count; RateNo++)
                                {
                                    // A row is sent only if it is a package row or has no product
                                    // (id 0 or below). Plain extra-product rows are left out.
                                    if (RateInfoMonth.mRateVals[RateNo].mIsPackage || RateInfoMonth.mRateVals[RateNo].mProductID <= 0)
                                    {
                                        bool AccomodationRates = false;
                                        bool NonAccomodationRates = false;
                                        bool PersonRates = false;

                                        // Chooses which price groups to copy. A channel id of 0 or
                                        // below copies all groups. Own-website channels copy room
                                        // and occupancy prices only when the row has a product
                                        // type. Other channels copy unit prices only when the row
                                        // has a product type.
                                        if (this.mChannelID <= 0)
                                        {
                                            PersonRates = NonAccomodationRates = AccomodationRates = true;
                                        }
                                        else if (pOwnWebsiteChannel)
                                        {
                                            AccomodationRates = RateInfoMonth.mRateVals[RateNo].mProductTypeID > 0;
                                            NonAccomodationRates = PersonRates = true;
                                        }
                                        else
                                        {
                                            NonAccomodationRates = RateInfoMonth.mRateVals[RateNo].mProductTypeID > 0;
                                            AccomodationRates = PersonRates = true;
                                        }

                                        RateValue = new SdhRate.RateValues();
                                        RateValue.mMonthRateID = RateInfoMonth.mRateVals[RateNo].mMonthRateID;
                                        RateValue.mProductID = RateInfoMonth.mRateVals[RateNo].mProductID;
                                        RateValue.mProductTypeID = RateInfoMonth.mRateVals[RateNo].mProductTypeID;
                                        RateValue.mVenueID = RateInfoMonth.mRateVals[RateNo].mVenueID;
                                        RateValue.mMonth = RateInfoMonth.mRateVals[RateNo].mMonth;
                                        RateValue.mYear = RateInfoMonth.mRateVals[RateNo].mYear;
                                        RateValue.mRateType = RateInfoMonth.mRateVals[RateNo].mRateType;
                                        RateValue.mRateNameID = RateInfoMonth.mRateVals[RateNo].mRateNameID;
                                        RateValue.mIsActive = RateInfoMonth.mRateVals[RateNo].mIsActive;
                                        RateValue.mIsPackage = RateInfoMonth.mRateVals[RateNo].mIsPackage;
                                        // The arrays are sized from the source lists even when a
                                        // group is not copied, so groups that are not copied reach
                                        // the service as zeros of the full length.
                                        RateValue.mSingle = new decimal[RateInfoMonth.mRateVals[RateNo].mAdult1.Count];
                                        RateValue.mSharing = new decimal[RateInfoMonth.mRateVals[RateNo].mAdult2.Count];
                                        RateValue.mExtraAdult = new decimal[RateInfoMonth.mRateVals[RateNo].mAdult3.Count];
                                        RateValue.mAdult4 = new decimal[RateInfoMonth.mRateVals[RateNo].mAdult4.Count];
                                        RateValue.mAdult5 = new decimal[RateInfoMonth.mRateVals[RateNo].mAdult5.Count];
                                        RateValue.mAdult6 = new decimal[RateInfoMonth.mRateVals[RateNo].mAdult6.Count];
                                        RateValue.mAdult7 = new decimal[RateInfoMonth.mRateVals[RateNo].mAdult7.Count];
                                        RateValue.mAdult8 = new decimal[RateInfoMonth.mRateVals[RateNo].mAdult8.Count];
                                        RateValue.mAdult9p = new decimal[RateInfoMonth.mRateVals[RateNo].mAdult9p.Count];
                                        RateValue.mChild1 = new decimal[RateInfoMonth.mRateVals[RateNo].mChild1.Count];
                                        RateValue.mChild2 = new decimal[RateInfoMonth.mRateVals[RateNo].mChild2.Count];
                                        RateValue.mChild3 = new decimal[RateInfoMonth.mRateVals[RateNo].mChild3.Count];
                                        RateValue.mUnit = new decimal[RateInfoMonth.mRateVals[RateNo].mUnit.Count];
                                        RateValue.mAdultpp = new decimal[RateInfoMonth.mRateVals[RateNo].mAdultpp.Count];
                                        RateValue.mChild1pp = new decimal[RateInfoMonth.mRateVals[RateNo].mChild1pp.Count];
                                        RateValue.mChild2pp = new decimal[RateInfoMonth.mRateVals[RateNo].mChild2pp.Count];
                                        RateValue.mChild3pp = new decimal[RateInfoMonth.mRateVals[RateNo].mChild3pp.Count];
                                        RateValue.mQuantity = new int[RateInfoMonth.mRateVals[RateNo].mQuantity.Count];

                                        if (AccomodationRates)
                                        {
                                            // Each copy loop writes exactly 31 days, one per
                                            // possible day of a month. Every source list must
                                            // therefore hold at least 31 values, and the target
                                            // array is the same size.
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mSingle[i] = RateInfoMonth.mRateVals[RateNo].mAdult1[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mSharing[i] = RateInfoMonth.mRateVals[RateNo].mAdult2[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mExtraAdult[i] = RateInfoMonth.mRateVals[RateNo].mAdult3[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mAdult4[i] = RateInfoMonth.mRateVals[RateNo].mAdult4[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mAdult5[i] = RateInfoMonth.mRateVals[RateNo].mAdult5[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mAdult6[i] = RateInfoMonth.mRateVals[RateNo].mAdult6[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mAdult7[i] = RateInfoMonth.mRateVals[RateNo].mAdult7[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mAdult8[i] = RateInfoMonth.mRateVals[RateNo].mAdult8[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mAdult9p[i] = RateInfoMonth.mRateVals[RateNo].mAdult9p[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mChild1[i] = RateInfoMonth.mRateVals[RateNo].mChild1[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mChild2[i] = RateInfoMonth.mRateVals[RateNo].mChild2[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mChild3[i] = RateInfoMonth.mRateVals[RateNo].mChild3[i];
                                            }
                                        }


                                        if (NonAccomodationRates)
                                        {
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mUnit[i] = RateInfoMonth.mRateVals[RateNo].mUnit[i];
                                            }
                                        }
                                        if (PersonRates)
                                        {
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mAdultpp[i] = RateInfoMonth.mRateVals[RateNo].mAdultpp[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mChild1pp[i] = RateInfoMonth.mRateVals[RateNo].mChild1pp[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mChild2pp[i] = RateInfoMonth.mRateVals[RateNo].mChild2pp[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mChild3pp[i] = RateInfoMonth.mRateVals[RateNo].mChild3pp[i];
                                            }
                                        }

                                        // Quantities are copied for every row, whatever the
                                        // channel mode.
                                        for (i = 0; i < 31; i++)
                                        {
                                            RateValue.mQuantity[i] = RateInfoMonth.mRateVals[RateNo].mQuantity[i];
                                        }
                                        RateValues.Add(RateValue);
                                    }
                                }

                                Rate.mRateVals = RateValues.ToArray();

                                byte[] data;
                                using (MemoryStream mStream = new MemoryStream())
                                {
                                    BinaryFormatter bFormatter = new BinaryFormatter();
                                    bFormatter.Serialize(mStream, Rate);
                                    data = mStream.ToArray();
                                }

                                // A rejected month stops the remaining months. Months already sent
                                // stay on the service, and the method returns false.
                                if (!SdlCache.PMS2WEB.UploadRateInfo(data))
                                {
                                    Uploaded = false;
                                    break;
                                }
                                else
                                {
                                    Uploaded = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Uploaded = false;
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not upload channel rates", ex);
            }
            // The channel name in the activity text comes from the ChannelID enum. An id with no
            // matching enum member shows as its number.
            tRateName = SdhRateNames.GetRateName(pRateNameID);
            tChannel = string.Empty;
            if (mChannelID > 0)
            {
                tChannel = ((ChannelID)mChannelID).ToString();
            }
            if (Uploaded)
                SdlActivityLog.AddActivity("User successfully uploaded channel rates - " + tRateName + " to : " + tChannel, ActivityCategory.Channels, -1, pActiveUserID);
            return Uploaded;
        }

        /// <summary>
        /// Upload Main Rate RULES Info
        /// </summary>
        public static bool UploadRateRules(RateRules pData, int pVenueID, int pChannelID, int pChannelPropertyID, int pActiveUserID)
        {
            List<RateRule> mRateRules = new List<RateRule>();
            try
            {
                List<RateRuleValues> mRateRuleValues = new List<RateRuleValues>();
                // The kinds are read in a fixed order, and each one must be non-null because its
                // Active flag is read right away.
                mRateRuleValues.AddRange(new List<RateRuleValues>
                    { 
                        pData.CloseRoom,
                        pData.MinLengthOfStay,
                        pData.MaxLengthOfStay,
                        pData.ClosedOnArrival,
                        pData.ClosedOnDeparture,
                        pData.MinAdvance,
                        pData.MaxAdvance
                });

                // A new Guid is made for each active kind, and all date runs split from that kind
                // share it. GetUploadedRateRules later groups the runs back together by that Guid.
                Guid tGuid = new Guid();

                foreach (RateRuleValues RateRuleValue in mRateRuleValues)
                {
                    if (RateRuleValue.Active)
                    {
                        tGuid = Guid.NewGuid();
                        // When any week day is selected, the date range is cut into runs of
                        // consecutive selected days. When none is selected, a single rule covers
                        // the whole range.
                        if (RateRuleValue.WeekDays.Monday || RateRuleValue.WeekDays.Tuesday || RateRuleValue.WeekDays.Wednesday ||
                            RateRuleValue.WeekDays.Thursday || RateRuleValue.WeekDays.Friday || RateRuleValue.WeekDays.Saturday || RateRuleValue.WeekDays.Sunday)
                        {
                            DateTime rDate = RateRuleValue.FromDate;
                            // SqlDateTime.MinValue marks "no run open". A run opens on the first
                            // selected day that follows a gap.
                            DateTime mFromDate = SqlDateTime.MinValue.Value;
                            // The walk covers every day from FromDate to ToDate, both ends
                            // included, comparing dates only.
                            while (rDate.Date <= RateRuleValue.ToDate.Date)
                            {
                                DayOfWeek mDayOfweek = rDate.Date.DayOfWeek;

                                
                                // A run closes on a selected day whose next week day is not
                                // selected. For example, with Monday to Wednesday selected over
                                // two weeks, the result is two rules, Monday–Wednesday of each
                                // week, all with the same Guid.
                                if (mDayOfweek.ToString() == "Monday" && RateRuleValue.WeekDays.Monday)
                                {
                                    if(mFromDate == SqlDateTime.MinValue.Value)
                                    {
                                        mFromDate = rDate;
                                    }

                                    if (!RateRuleValue.WeekDays.Tuesday)
                                    {
                                        RateRule rRateRule = RateRuleValue.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, mFromDate, rDate);
                                        rRateRule.Guid = tGuid;
                                        mRateRules.Add(rRateRule);

                                        mFromDate = SqlDateTime.MinValue.Value;
                                    }
                                }

                                if (mDayOfweek.ToString() == "Tuesday" && RateRuleValue.WeekDays.Tuesday)
                                {
                                    if (mFromDate == SqlDateTime.MinValue.Value)
                                    {
                                        mFromDate = rDate;
                                    }

                                    if (!RateRuleValue.WeekDays.Wednesday)
                                    {
                                        RateRule rRateRule = RateRuleValue.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, mFromDate, rDate);
                                        rRateRule.Guid = tGuid;
                                        mRateRules.Add(rRateRule);

                                        mFromDate = SqlDateTime.MinValue.Value;
                                    }
                                }

                                if (mDayOfweek.ToString() == "Wednesday" && RateRuleValue.WeekDays.Wednesday)
                                {
                                    if (mFromDate == SqlDateTime.MinValue.Value)
                                    {
                                        mFromDate = rDate;
                                    }

                                    if (!RateRuleValue.WeekDays.Thursday)
                                    {
                                        RateRule rRateRule = RateRuleValue.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, mFromDate, rDate);
                                        rRateRule.Guid = tGuid;
                                        mRateRules.Add(rRateRule);

                                        mFromDate = SqlDateTime.MinValue.Value;
                                    }
                                }

                                if (mDayOfweek.ToString() == "Thursday" && RateRuleValue.WeekDays.Thursday)
                                {
                                    if (mFromDate == SqlDateTime.MinValue.Value)
                                    {
                                        mFromDate = rDate;
                                    }

                                    if (!RateRuleValue.WeekDays.Friday)
                                    {
                                        RateRule rRateRule = RateRuleValue.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, mFromDate, rDate);
                                        rRateRule.Guid = tGuid;
                                        mRateRules.Add(rRateRule);

                                        mFromDate = SqlDateTime.MinValue.Value;
                                    }
                                }

                                if (mDayOfweek.ToString() == "Friday" && RateRuleValue.WeekDays.Friday)
                                {
                                    if (mFromDate == SqlDateTime.MinValue.Value)
                                    {
                                        mFromDate = rDate;
                                    }

                                    if (!RateRuleValue.WeekDays.Saturday)
                                    {
                                        RateRule rRateRule = RateRuleValue.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, mFromDate, rDate);
                                        rRateRule.Guid = tGuid;
                                        mRateRules.Add(rRateRule);

                                        mFromDate = SqlDateTime.MinValue.Value;
                                    }
                                }

                                if (mDayOfweek.ToString() == "Saturday" && RateRuleValue.WeekDays.Saturday)
                                {
                                    if (mFromDate == SqlDateTime.MinValue.Value)
                                    {
                                        mFromDate = rDate;
                                    }

                                    if (!RateRuleValue.WeekDays.Sunday)
                                    {
                                        RateRule rRateRule = RateRuleValue.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, mFromDate, rDate);
                                        rRateRule.Guid = tGuid;
                                        mRateRules.Add(rRateRule);

                                        mFromDate = SqlDateTime.MinValue.Value;
                                    }
                                }

                                // Sunday is followed by Monday, so a selection such as Friday to
                                // Monday forms one run across the week boundary instead of two.
                                if (mDayOfweek.ToString() == "Sunday" && RateRuleValue.WeekDays.Sunday)
                                {
                                    if (mFromDate == SqlDateTime.MinValue.Value)
                                    {
                                        mFromDate = rDate;
                                    }

                                    if (!RateRuleValue.WeekDays.Monday)
                                    {
                                        RateRule rRateRule = RateRuleValue.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, mFromDate, rDate);
                                        rRateRule.Guid = tGuid;
                                        mRateRules.Add(rRateRule);

                                        mFromDate = SqlDateTime.MinValue.Value;
                                    }
                                }

                                rDate = rDate.AddDays(1);
                            }

                            // A run still open at the end closes on ToDate itself, including its
                            // time. With all seven days selected, no run ever closes inside the
                            // loop, so one rule spans FromDate to ToDate.
                            if(mFromDate > SqlDateTime.MinValue.Value)
                            {
                                rDate = RateRuleValue.ToDate;
                                RateRule rRateRule = RateRuleValue.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, mFromDate, rDate);
                                rRateRule.Guid = tGuid;
                                mRateRules.Add(rRateRule);
                            }
                        }
                        else
                        {
                            // Without week days, the rule keeps whatever Guid RateRule starts
                            // with, because none is assigned here. GetUploadedRateRules then shows
                            // each such rule on its own when its Guid is empty.
                            RateRule rRateRule = RateRuleValue.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, RateRuleValue.FromDate, RateRuleValue.ToDate);
                            mRateRules.Add(rRateRule);
                        }
                    }
                }

                // The channel's room rates are fetched only when the first rule with a negative
                // product type needs them, and then reused for the rest.
                List<SdlRoomType.PolicySetup> tChannelRoomRatesStruct = null;

                byte[] tData = null;

                for (int r = 0; r < mRateRules.Count; r++)
                {
                    RateRule cRateRule = mRateRules[r];
                    // A negative product type means the rule applies to all categories. It is
                    // replaced by one copy for each room-rate policy whose rate matches the rule's
                    // public rate.
                    if (cRateRule.ProductTypeID < 0)
                    {
                        // If the fetch fails, the list stays null, the rule is kept with its
                        // negative product type, and the fetch is tried again for the next such
                        // rule.
                        if (tChannelRoomRatesStruct == null && SdlUtils.SdlCache.PMS2WEB.GetChannelRoomRates(pVenueID, pChannelID, pChannelPropertyID, out tData))
                        {
                            using (MemoryStream mStream = new MemoryStream(tData))
                            {
                                BinaryFormatter bFormatter = new BinaryFormatter { Binder = new CrsTypesBinder() };
                                tChannelRoomRatesStruct = (List<SdlRoomType.PolicySetup>)bFormatter.Deserialize(mStream);
                            }
                        }

                        if (tChannelRoomRatesStruct != null)
                        {
                            foreach (SdlRoomType.PolicySetup Rate in tChannelRoomRatesStruct)
                            {
                                if (Rate.RateNameID == cRateRule.PublicRateID)
                                {
                                    // The copies are added at the end of the list, so the loop
                                    // visits them later. They keep the original Guid, so they
                                    // group with it when read back.
                                    mRateRules.Add(new RateRule
                                    {
                                        VenueID = cRateRule.VenueID,
                                        ChannelID = cRateRule.ChannelID,
                                        ProductTypeID = Rate.ProductTypeID,
                                        PublicRateID = cRateRule.PublicRateID,
                                        CompanyRateID = cRateRule.CompanyRateID,
                                        Type = cRateRule.Type,
                                        OffsetType = cRateRule.OffsetType,
                                        Value = cRateRule.Value,
                                        FromDate = cRateRule.FromDate,
                                        ToDate = cRateRule.ToDate,
                                        IsActive = cRateRule.IsActive,
                                        Guid = cRateRule.Guid
                                    });
                                }
                            }

                            // The original rule is removed and the index stepped back, so the rule
                            // that shifted into this position is not skipped.
                            mRateRules.RemoveAt(r);
                            r--;
                        }
                    }
                }

                if (mRateRules.Count > 0)
                {
                    byte[] mRateRuleData;
                    using (MemoryStream mStream = new MemoryStream())
                    {
                        BinaryFormatter bFormatter = new BinaryFormatter();
                        bFormatter.Serialize(mStream, mRateRules);
                        mRateRuleData = mStream.ToArray();
                    }

                    // All rules go up in one upload, and the service result is returned directly.
                    return SdlCache.PMS2WEB.UploadRateRules(mRateRuleData);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not upload rate rules", ex);
            }
            return true;
        }

        /// <summary>
        /// Get Uploaded Rate Rules
        /// </summary>
        public static List<UploadedRateRule> GetUploadedRateRules(int pProductTypeID, int pPublicRateID, int pVenueID, int pChannelID)
        {
            List<UploadedRateRule> mUploadedRateRules = new List<UploadedRateRule>();
            try
            {
                RateRule.Rule[] mRateRules = null;

                byte[] mData = null;
                // When the fetch fails, the result is an empty list rather than an error.
                if (SdlCache.PMS2WEB.GetVenueChannelRateRules(pVenueID, pChannelID, pPublicRateID, out mData))
                {
                    MemoryStream vmStream = new MemoryStream(mData);
                    BinaryFormatter vbFormatter = new BinaryFormatter { Binder = new CrsTypesBinder() };
                    mRateRules = (RateRule.Rule[])vbFormatter.Deserialize(vmStream);
                    vmStream.Close();
                }

                if (mRateRules != null && mRateRules.Length > 0)
                {
                    // The second OrderBy sets the main order to DateCreated, and the Guid order
                    // remains only as the tie-break among equal creation times, because LINQ
                    // sorting is stable.
                    List<RateRule.Rule> mGroupedRateRules = mRateRules.Where(R => R.ProductTypeID == pProductTypeID).OrderBy(R => R.Guid).OrderBy(R => R.DateCreated).ToList();

                    List<List<RateRule.Rule>> mRuleGroups = new List<List<RateRule.Rule>>();
                    List<RateRule.Rule> mGroup = new List<RateRule.Rule>();

                    // An empty Guid here means "no group open".
                    Guid lastGuid = new Guid();

                    foreach (RateRule.Rule cRule in mGroupedRateRules)
                    {
                        // Each rule with an empty Guid forms a group of its own, and any group
                        // already open is closed first.
                        if (cRule.Guid == Guid.Empty)
                        {
                            if (lastGuid != Guid.Empty)
                            {
                                mRuleGroups.Add(mGroup);
                                mGroup = new List<RateRule.Rule>();
                            }

                            mGroup.Add(cRule);

                            mRuleGroups.Add(mGroup);
                            mGroup = new List<RateRule.Rule>();

                            lastGuid = new Guid();
                        }
                        else
                        {
                            // Rules with the same Guid join one group only while they are next to
                            // each other in the sorted order. A change of Guid closes the current
                            // group.
                            if (lastGuid != cRule.Guid && lastGuid != Guid.Empty)
                            {
                                mRuleGroups.Add(mGroup);
                                mGroup = new List<RateRule.Rule>();
                            }

                            mGroup.Add(cRule);

                            lastGuid = cRule.Guid;
                        }
                    }

                    if (mGroup.Count > 0)
                    {
                        mRuleGroups.Add(mGroup);
                    }

                    foreach (List<RateRule.Rule> mRuleGroup in mRuleGroups)
                    {
                        // The first rule of a group supplies the type, id, value and flags. The
                        // date span runs from the first rule's FromDate to the last rule's ToDate.
                        RateRule.Rule Rule = mRuleGroup.First();

                        DateTime mFromDate = mRuleGroup.First().FromDate;
                        DateTime mToDate = mRuleGroup.Last().ToDate;

                        HashSet<string> mWeekDays = new HashSet<string>();
                        // Week days are only gathered for groups of more than one rule. For
                        // example, Monday–Wednesday runs over two weeks give Monday, Tuesday and
                        // Wednesday. A single-rule group reports no week days.
                        if (mRuleGroup.Count > 1)
                        {
                            foreach (RateRule.Rule mRule in mRuleGroup)
                            {
                                DateTime rDate = mRule.FromDate;
                                while (rDate.Date <= mRule.ToDate.Date)
                                {
                                    mWeekDays.Add(rDate.DayOfWeek.ToString());
                                    rDate = rDate.AddDays(1);
                                }
                            }
                        }

                        UploadedRateRule mUploadedRateRule = new UploadedRateRule();
                        mUploadedRateRule.RuleType = Rule.RuleType;
                        mUploadedRateRule.RateRuleID = Rule.RateRuleID;
                        mUploadedRateRule.RuleText = getRuleType(Rule.RuleType);

                        string mValue = string.Empty;
                        // Closed, closed-on-arrival and closed-on-departure rules show "Yes" only
                        // when the value is 1, and "No" otherwise.
                        if (Rule.RuleType == (int)SdlDB.RateRuleType.CloseRoom || Rule.RuleType == (int)SdlDB.RateRuleType.ClosedOnArrival || Rule.RuleType == (int)SdlDB.RateRuleType.ClosedOnDeparture)
                        {
                            mValue = Rule.RuleValue == 1 ? "Yes" : "No";
                        }
                        else if (!string.IsNullOrEmpty(Rule.OffsetType))
                        {
                            // Other rules with an offset code show the number followed by the
                            // expanded unit. For example, a value of 2 with "D" shows "2 Days".
                            mValue = Rule.RuleValue + " " + getOffsetTypeString(Rule.OffsetType);
                        }
                        else
                        {
                            mValue = Rule.RuleValue.ToString();
                        }

                        mUploadedRateRule.Value = mValue;
                        mUploadedRateRule.DateCreated = Rule.DateCreated;

                        mUploadedRateRule.PublicRateID = Rule.PublicRateID;
                        mUploadedRateRule.CompanyRateID = Rule.CompanyRateID;
                        mUploadedRateRule.IsActive = Rule.IsActive;
                        mUploadedRateRule.Guid = Rule.Guid;
                        mUploadedRateRule.FromDate = mFromDate;
                        mUploadedRateRule.ToDate = mToDate;
                        // A group covering all seven days reports an empty list, the same as a
                        // single rule, which the display reads as every day.
                        mUploadedRateRule.WeekDays = (mWeekDays.Count == 7 ? new List<string>() : mWeekDays.ToList());

                        mUploadedRateRules.Add(mUploadedRateRule);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not upload rate rules", ex);
            }
            return mUploadedRateRules;
        }

        /// <summary>
        /// DeActivate Rates Rules
        /// </summary>
        /// <param name="pRateRuleIDs"></param>
        /// <param name="pVenueID"></param>
        /// <param name="pChannelID"></param>
        /// <param name="pActiveUserID"></param>
        public static bool DeActivateRateRules(List<int> pRateRuleIDs, int pPublicRateID, int pVenueID, int pChannelID, int pActiveUserID)
        {
            try
            {
                RateRule.Rule[] mRateRules = null;
                byte[] mData = null;
                if (SdlCache.PMS2WEB.GetVenueChannelRateRules(pVenueID, pChannelID, pPublicRateID, out mData))
                {
                    MemoryStream vmStream = new MemoryStream(mData);
                    BinaryFormatter vbFormatter = new BinaryFormatter { Binder = new CrsTypesBinder() };
                    mRateRules = (RateRule.Rule[])vbFormatter.Deserialize(vmStream);
                    vmStream.Close();
                }

                // The ?. makes the result null when the fetch failed, and null is treated the same
                // as no matching rules.
                List<RateRule.Rule> RateRulesForDeActivation = mRateRules?.Where(R => pRateRuleIDs.Contains(R.RateRuleID)).ToList();
                if (RateRulesForDeActivation != null && RateRulesForDeActivation.Count > 0)
                {
                    return deActivateRateRules(RateRulesForDeActivation, pChannelID);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not upload rate rules", ex);
            }
            return true;
        }

        /// <summary>
        /// Deletes the given rules on the service. For online channels it also uploads zero-value
        /// copies of rules whose value was 1 or more. It returns the service result, or true when
        /// there is nothing to send.
        /// </summary>
        private static bool deActivateRateRules(List<RateRule.Rule> pRateRules, int pChannelID)
        {
            try
            {
                if (pRateRules != null && pRateRules.Count > 0)
                {
                    #region Upload De Activated Rate Rules

                    List<RateRule> mWebRateRules = new List<RateRule>();

                    bool OnlineChannel = SdlCache.IsOnlineChannel(pChannelID);

                    // Online channels queue a zeroed copy with RateRuleID -1 for each rule with a
                    // value of 1 or more, and keep that rule for deletion. A rule with a lower
                    // value that is not marked Updated is taken out of the list.
                    if (OnlineChannel)
                    {
                        for (int i = 0; i < pRateRules.Count; i++)
                        {
                            if (pRateRules[i].RuleValue >= 1)
                            {
                                RateRule.Rule RateRuleForDeActivation = pRateRules[i];
                                mWebRateRules.Add(new RateRule
                                {
                                    Value = 0,
                                    Updated = false,
                                    RateRuleID = -1,
                                    VenueID = RateRuleForDeActivation.VenueID,
                                    ChannelID = RateRuleForDeActivation.ChannelID,
                                    ProductTypeID = RateRuleForDeActivation.ProductTypeID,
                                    PublicRateID = RateRuleForDeActivation.PublicRateID,
                                    CompanyRateID = RateRuleForDeActivation.CompanyRateID,
                                    Type = (SdlDB.RateRuleType)RateRuleForDeActivation.RuleType,
                                    OffsetType = RateRuleForDeActivation.OffsetType,
                                    FromDate = RateRuleForDeActivation.FromDate,
                                    ToDate = RateRuleForDeActivation.ToDate,
                                    IsActive = RateRuleForDeActivation.IsActive,
                                    Guid = RateRuleForDeActivation.Guid
                                });
                            }
                            else
                            {
                                if (!pRateRules[i].Updated)
                                {
                                    // This removes from the caller's list, so the caller sees it
                                    // shortened. The index is stepped back so the next rule is not
                                    // skipped.
                                    pRateRules.Remove(pRateRules[i]);
                                    i--;
                                }
                            }
                        }
                    }

                    #region Upload Rate Rules

                    byte[] mData = null;
                    // MemoryStream.ToArray still returns the written bytes after Close, so the
                    // order of these two steps does not lose data.
                    if (!SdlCache.ListIsNullOrEmpty(pRateRules))
                    {
                        MemoryStream vmStream = new MemoryStream();
                        BinaryFormatter vbFormatter = new BinaryFormatter();
                        vbFormatter.Serialize(vmStream, pRateRules);
                        vmStream.Close();
                        mData = vmStream.ToArray();
                    }

                    // The delete call gets a flag that is true for channels that are not online.
                    // When the list became empty, the delete is skipped and the zeroed copies are
                    // still uploaded.
                    if (SdlCache.ListIsNullOrEmpty(pRateRules) || SdlCache.PMS2WEB.DeleteRateRules(mData, !OnlineChannel))
                    {
                        // Zeroed copies are uploaded only after the delete succeeded, and their
                        // upload result becomes the method's result.
                        if (!SdlCache.ListIsNullOrEmpty(mWebRateRules))
                        {
                            mData = null;
                            using (MemoryStream mStream = new MemoryStream())
                            {
                                BinaryFormatter bFormatter = new BinaryFormatter();
                                bFormatter.Serialize(mStream, mWebRateRules);
                                mData = mStream.ToArray();
                            }

                            return SdlCache.PMS2WEB.UploadRateRules(mData);
                        }
                    }
                    else
                    {
                        return false;
                    }

                    #endregion Upload Rate Rules

                    #endregion Upload De Activated Rate Rules
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not de activate rate rules", ex);
            }
            return true;
        }

        /// <summary>
        /// Stores up to two rate ids on the active venue as comma-separated text, then saves the
        /// venue and updates the cache. For example, ids 12 and 7 give "12,7". More than two ids
        /// leaves the stored value unchanged but still saves. A null or empty list clears it.
        /// </summary>
        public static bool UpdateCalendarDisplayRates(List<int> pRateNameIDs, int pActiveUserID)
        {
            try
            {
                SdlVenueInfo tVenue = SdlCache.ActiveVenueFromDB;

                if (pRateNameIDs != null && pRateNameIDs.Count > 0)
                {
                    if (pRateNameIDs.Count <= 2)
                    {
                        string tRateIDs = string.Empty;
                        for (int i = 0; i < pRateNameIDs.Count; i++)
                        {
                            if (i > 0)
                            {
                                tRateIDs += ",";
                            }
                            tRateIDs += pRateNameIDs[i].ToString();
                        }

                        if (!string.IsNullOrEmpty(tRateIDs))
                        {
                            tVenue.CalendarDisplay = tRateIDs;
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(tVenue.CalendarDisplay))
                    {
                        tVenue.CalendarDisplay = string.Empty;
                    }
                }

                // The venue is saved and the cache replaced in every case, even when the value did
                // not change.
                tVenue.Save();
                SdlCache.ActiveVenue = tVenue;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not Get Update alendar Display Rates", ex);
            }
            return true;
        }

        /// <summary>
        /// Convert Savec Rule Offset to a more a more user friendly format
        /// </summary>
        /// <param name="pOffsetType"></param>
        private static string getOffsetTypeString(string pOffsetType)
        {
            switch (pOffsetType)
            {
                case "H":
                    return "Hours";

                case "D":
                    return "Days";

                case "M":
                    return "Months";

                case "Y":
                    return "Years";

                default:
                    return pOffsetType;
            }
        }

        /// <summary>
        /// Get Rate Rule Type
        /// </summary>
        /// <param name="pRuleTypeID"></param>
        private static string getRuleType(int pRuleTypeID)
        {
            switch (pRuleTypeID)
            {
                case (int)SdlDB.RateRuleType.CloseRoom:
                    return "Closed";

                case (int)SdlDB.RateRuleType.ClosedOnArrival:
                    return "Closed On Arrival";

                case (int)SdlDB.RateRuleType.ClosedOnDeparture:
                    return "Closed On Departure";

                case (int)SdlDB.RateRuleType.MaxLOS:
                    return "Max LOS";

                case (int)SdlDB.RateRuleType.MinLOS:
                    return "Min LOS";
                    
                case (int)SdlDB.RateRuleType.MaxAdvance:
                    return "Max Advance";

                case (int)SdlDB.RateRuleType.MinAdvance:
                    return "Min Advance";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Makes sure the two package categories exist for the channel, checking the untaxed one
        /// first and then the taxed one. An id above 0 is taken as already known and skipped.
        /// Otherwise the category is looked up by name, and created when not found. The ids are
        /// written back through ref.
        /// </summary>
        private ResponseStruct createCRSPackageCategories(ref int pCRSExtrasProductTypeID, ref int pCRSExtrasTaxedProductTypeID, int pChannelID)
        {
            ResponseStruct response = new ResponseStruct() { Result = true, MessageText = "" };

            if (pCRSExtrasProductTypeID <= 0)
            {
                // The lookup's return value is not used; only the out id decides whether the
                // category must be created.
                SdlCache.PMS2WEB.ProductTypeExists(pChannelID, mVenueID, "Package Extras", -1, out pCRSExtrasProductTypeID);

                if (pCRSExtrasProductTypeID <= 0)
                {
                    pCRSExtrasProductTypeID = createCRSProdPackageCategory(pChannelID, false);
                    if (pCRSExtrasProductTypeID <= 0)
                    {
                        // Failing to create the untaxed category returns before the taxed one is
                        // tried.
                        response = new ResponseStruct() { Result = false, MessageText = "Could not upload Package Products Category, please try again !" };
                        return response;
                    }
                }
            }

            if (pCRSExtrasTaxedProductTypeID <= 0)
            {
                SdlCache.PMS2WEB.ProductTypeExists(pChannelID, mVenueID, "Package Extras (Taxed)", -1, out pCRSExtrasTaxedProductTypeID);

                if (pCRSExtrasTaxedProductTypeID <= 0)
                {
                    pCRSExtrasTaxedProductTypeID = createCRSProdPackageCategory(pChannelID, true);
                    if (pCRSExtrasTaxedProductTypeID <= 0)
                    {
                        response = new ResponseStruct() { Result = false, MessageText = "Could not upload Package Products Category, please try again !" };
                        return response;
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Sends a new product category named for the taxed flag, with no levies, and returns the
        /// id the service gives back, or whatever the out parameter holds when the upload fails.
        /// </summary>
        private int createCRSProdPackageCategory(int pChannelID, bool pTaxed)
        {
            int tProductTypeID = -1;

            SdlProductType CRSProdPackageCategory = new SdlProductType();
            CRSProdPackageCategory.ChannelID = pChannelID;
            CRSProdPackageCategory.VenueID = mVenueID;
            CRSProdPackageCategory.Type = pTaxed ? "Package Extras (Taxed)" : "Package Extras";
            CRSProdPackageCategory.Description = CRSProdPackageCategory.Type;
            CRSProdPackageCategory.Levy1Applied = false;
            CRSProdPackageCategory.Levy2Applied = false;
            CRSProdPackageCategory.Taxed = pTaxed;

            byte[] data;
            using (MemoryStream mStream = new System.IO.MemoryStream())
            {
                BinaryFormatter bFormatter = new BinaryFormatter();
                bFormatter.Serialize(mStream, CRSProdPackageCategory);
                data = mStream.ToArray();
            };
            SdlCache.PMS2WEB.UploadProductTypeInfo(data, out tProductTypeID);

            return tProductTypeID;
        }

        /// <summary>
        /// Sends one PMS product into a package category. An id of -1 asks the service to create
        /// the product, and any other id updates that web product. The product is hidden from the
        /// web, limited to a quantity of 1, and linked to its PMS product id.
        /// </summary>
        private bool uploadProductToCRSPackageCategory(SdhProduct pPMSProd, int pChannelID, int pCRSProductTypeID, bool pTaxed, int pCRSProductID)
        {
            SdlProduct CRSProduct = new SdlProduct();
            CRSProduct.ProductID = pCRSProductID;
            CRSProduct.VenueID = mVenueID;
            CRSProduct.ChannelID = pChannelID;
            CRSProduct.Code = pPMSProd.Name;
            CRSProduct.Description = pPMSProd.Description;
            CRSProduct.DisplayOnWeb = false;
            CRSProduct.MaxQuantity = 1;
            CRSProduct.Type = pTaxed ? "Package Extras (Taxed)" : "Package Extras";
            CRSProduct.Price = Convert.ToDecimal(pPMSProd.Price);
            CRSProduct.ProductTypeID = pCRSProductTypeID;
            CRSProduct.PMSProductID = pPMSProd.ProductID;

            byte[] data;
            int tCRSProductID = -1;
            using (MemoryStream mStream = new System.IO.MemoryStream())
            {
                BinaryFormatter bFormatter = new BinaryFormatter();
                bFormatter.Serialize(mStream, CRSProduct);
                data = mStream.ToArray();
            }

            // Only the success flag is returned; the product id the service reports back is not
            // used.
            if (!SdlCache.PMS2WEB.UploadProductInfo(data, out tCRSProductID))
            {
                return false;
            }
            else
            {
                return true;
            }

        }


        /// <summary>
        /// Lists the extra products in the current month of a package rate. On failure it returns
        /// null with a message: for any per-reservation extra, or for more than ten extras. A rate
        /// with no values gives an empty list.
        /// </summary>
        public List<int> GetPackageProducts(int pRateNameID, out string pMessage)
        {
            pMessage = string.Empty;
            List<int> PackageProductIDs = new List<int>();

            SdhMonthRates MonthRates = new SdhMonthRates();
            MonthRates.Load(pRateNameID, DateTime.Now.Month, DateTime.Now.Year);

            if (MonthRates.mRateVals != null)
            {
                foreach (SdhMonthRates.kRateVals RateVal in MonthRates.mRateVals)
                {
                    // Rows with a product id of 0 or more count as extras. A product that appears
                    // in several rows is added each time and counts toward the limit each time.
                    if (RateVal.mProductID >= 0)
                    {
                        if (RateVal.mRateType == (int)SdhMonthRates.kRateVals.RateTypes.Per_Reservation)
                        {
                            pMessage = "Package rate selected has an invalid rate for the Extra product, " + SdhProducts.GetProductDescription(RateVal.mProductID) + ".\nRates for the extras must be a Per Person or Per Unit rate";
                            return null;
                        }

                        PackageProductIDs.Add(RateVal.mProductID);
                    }
                }

                if (PackageProductIDs.Count > 10)
                {
                    pMessage = "Maximum 10 extra products per package permitted.\nPlease correct.";
                    return null;
                }
            }
            return PackageProductIDs;
        }

        /// <summary>
        /// Sends the given PMS products into the package categories, using the same matching rules
        /// as the inline loop in UploadVenueChannelRates. Categories are found or created under
        /// pChannelID, and products are sent under pOwnWebsiteChannelID.
        /// </summary>
        public ResponseStruct UploadPackageProducts(List<int> pPackageProductIDs, int pChannelID, int pOwnWebsiteChannelID)
        {
            ResponseStruct response = new ResponseStruct { Result = true, MessageText = "" };

            // Both ids start at -1, so every call looks the categories up again.
            int CRSProdPackageCategoryID = -1; 
            int CRSTaxedProdPackageCategoryID = -1;

            bool TaxedCategory = false;
            bool RatesForCreation = false;
            int tProductID = -1;

            ResponseStruct CategoriesResponse = createCRSPackageCategories(ref CRSProdPackageCategoryID, ref CRSTaxedProdPackageCategoryID, pChannelID);
            if (!CategoriesResponse.Result)
            {
                return CategoriesResponse;
            }

            SdlProduct[] LoadedProducts = loadProductsFromWeb();
            
            foreach (int prodid in pPackageProductIDs)
            {
                SdhProduct PMSProd = SdhProducts.GetProduct(prodid);

                if (PMSProd != null && SdlCache.IsNonAccommodation(PMSProd.ProductID) && PMSProd.IsActive && PMSProd.ProductID == prodid)
                {
                    List<int> taxids = SdhTaxes.GetTaxIDs(PMSProd.ProductTypeID);

                    if (taxids != null)
                    {
                        TaxedCategory = taxids.Count > 0;
                    }

                    int tProductTypeID = TaxedCategory ? CRSTaxedProdPackageCategoryID : CRSProdPackageCategoryID;
                
                    RatesForCreation = true;
                    tProductID = -1;

                    if (LoadedProducts != null)
                    {
                        foreach (SdlProduct prod in LoadedProducts)
                        {
                            if (prod.ProductTypeID == tProductTypeID)
                            {
                                if (PMSProd.ProductID == prod.PMSProductID)
                                {
                                    if (prod.Code != PMSProd.Name || prod.Description != PMSProd.Description)
                                    {
                                        tProductID = prod.ProductID;
                                        break;
                                    }
                                    else
                                    {
                                        RatesForCreation = false;
                                        break;
                                    }
                                }
                                else if (prod.Code == PMSProd.Name && prod.Description == PMSProd.Description)
                                {
                                    if (PMSProd.ProductID != prod.PMSProductID)
                                    {
                                        tProductID = prod.ProductID;
                                        break;
                                    }
                                    else
                                    {
                                        RatesForCreation = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    
                    // A failed product sets a failure response, but the loop goes on with the
                    // remaining products. Only the message of the last failed product is kept.
                    if (RatesForCreation && !uploadProductToCRSPackageCategory(PMSProd, pOwnWebsiteChannelID, tProductTypeID, TaxedCategory, tProductID))
                    {
                        response = new ResponseStruct() { Result = false };
                        response.MessageText = "Could not upload Own Website Package Product, " + PMSProd.Name + " - " + PMSProd.ProductID + ", please try again !";
                    }
                }

            }
            return response;
        }

        /// <summary>
        /// Downloads all of the venue's web products. The formatter is given CrsTypesBinder as its
        /// type binder. Any exception is logged and gives null, and a failed download also gives
        /// null.
        /// </summary>
        public SdlProduct[] loadProductsFromWeb()
        {
            SdlProduct[] Products = null;

            try
            {
                byte[] data = null;
                if (SdlCache.PMS2WEB.DownloadVenueProducts(mVenueID, out data))
                {
                    using (System.IO.MemoryStream mStream = new System.IO.MemoryStream(data))
                    {
                        BinaryFormatter bFormatter = new BinaryFormatter { Binder = new CrsTypesBinder() };
                        Products = (SdlProduct[])bFormatter.Deserialize(mStream);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                Products = null;
             }

            return Products;
        }

        /// <summary>
        /// Sends the rate's name record to the service as an active monthly rate for this venue and
        /// channel. Unlike the other upload methods, an exception is logged and returned as false
        /// instead of being thrown again.
        /// </summary>
        public bool UploadRateName(int pRateNameID)
        {
            try
            {
                string tName = SdhRateNames.GetRateName(pRateNameID);
                string tDesc = SdhRateNames.getRateDescription(pRateNameID);
                bool tIsPackage = SdlCache.GetRateIsPackage(pRateNameID);


                // Name and description are trimmed, so a null name or description throws here and
                // ends as false. The flags are fixed: not an internet rate, not conference-only,
                // and marked as changed.
                SdhRateName RateName = new SdhRateName
                {
                    RateNameID = pRateNameID,
                    Name = tName.Trim(),
                    Description = tDesc.Trim(),
                    IsMonthRate = true,
                    IsInternet = false,
                    IsPackage = tIsPackage,
                    HasChanged = true,
                    IsActive = true,
                    VenueID = this.mVenueID,
                    ChannelID = this.mChannelID,
                    ConfOnlyRate = false
                };
                
                byte[] data;
                using (MemoryStream mStream = new MemoryStream())
                {
                    BinaryFormatter bFormatter = new BinaryFormatter();
                    bFormatter.Serialize(mStream, RateName);
                    data = mStream.ToArray();
                }

                return SdlCache.PMS2WEB.UploadRateName(data);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                return false;
            }
        }

        /// <summary>
        /// Sends the rate name, then every month from the current one onward, stopping at the first
        /// rejected month. It returns false for ids of 0 or below, for a rejected name, or for a
        /// rejected month, and throws a wrapped, resource-based message on an exception.
        /// </summary>
        public bool UploadRate(int pRateNameID)
        {
            if (pRateNameID <= 0)
            {
                return false;
            }

            bool Uploaded = true;
            try
            {
                // The name goes first; if it is rejected, no months are sent.
                if(!UploadRateName(pRateNameID))
                {
                    return false;
                }

                int i = 0;

                SdhRate Rate;
                List<SdhMonthRates> RateInfo = new List<SdhMonthRates>();

                List<DateTime> DateSavedDates = SdhMonthRates.GetAccomSavedDates(pRateNameID);
                for (int d = 0; d < DateSavedDates.Count; d++)
                {
                    if (DateSavedDates[d].Year > DateTime.Now.Year || (DateSavedDates[d].Year == DateTime.Now.Year && DateSavedDates[d].Month >= DateTime.Now.Month))
                    {
                        RateInfo.Add(new SdhMonthRates(DateSavedDates[d].Month, DateSavedDates[d].Year, pRateNameID));
                    }
                }

                List<SdhRate.RateValues> RateValues = null;
                SdhRate.RateValues RateValue;
                if (RateInfo != null)
                {
                    foreach (SdhMonthRates RateInfoMonth in RateInfo)
                    {
                        if (RateInfoMonth.mRateVals != null)
                        {
                            if (RateInfoMonth.mRateVals[0].mYear >= DateTime.Now.Year && (RateInfoMonth.mRateVals[0].mYear > DateTime.Now.Year || (RateInfoMonth.mRateVals[0].mYear == DateTime.Now.Year && RateInfoMonth.mRateVals[0].mMonth >= DateTime.Now.Month)))
                            {
                                Rate = new SdhRate();
                                RateValues = new List<SdhRate.RateValues>();
                                for (int RateNo = 0; RateNo < RateInfoMonth.mRateVals.Count; RateNo++)
                                {
                                    if (RateInfoMonth.mRateVals[RateNo].mIsPackage || RateInfoMonth.mRateVals[RateNo].mProductID <= 0)
                                    {
                                        bool AccomodationRates = false;
                                        bool NonAccomodationRates = false;
                                        bool PersonRates = false;

                                        // Here the channel mode comes from the stored channel
                                        // record. With no channel record, every price group is
                                        // copied, as UploadRateInfo does for a channel id of 0 or
                                        // below.
                                        if(this.mVenueChannelInfo.mChannel == null)
                                        {
                                            PersonRates = NonAccomodationRates = AccomodationRates = true;
                                        }
                                        else if(this.mVenueChannelInfo.mChannel.OwnWebsiteChannel)
                                        {
                                            AccomodationRates = RateInfoMonth.mRateVals[RateNo].mProductTypeID > 0;
                                            NonAccomodationRates = PersonRates = true;
                                        }
                                        else
                                        {
                                            NonAccomodationRates = RateInfoMonth.mRateVals[RateNo].mProductTypeID > 0;
                                            AccomodationRates = PersonRates = true;
                                        }

                                        RateValue = new SdhRate.RateValues();
                                        RateValue.mMonthRateID = RateInfoMonth.mRateVals[RateNo].mMonthRateID;
                                        RateValue.mProductID = RateInfoMonth.mRateVals[RateNo].mProductID;
                                        RateValue.mProductTypeID = RateInfoMonth.mRateVals[RateNo].mProductTypeID;

                                        RateValue.mVenueID = RateInfoMonth.mRateVals[RateNo].mVenueID;
                                        RateValue.mMonth = RateInfoMonth.mRateVals[RateNo].mMonth;
                                        RateValue.mYear = RateInfoMonth.mRateVals[RateNo].mYear;
                                        RateValue.mRateType = RateInfoMonth.mRateVals[RateNo].mRateType;
                                        RateValue.mRateNameID = RateInfoMonth.mRateVals[RateNo].mRateNameID;
                                        RateValue.mIsActive = RateInfoMonth.mRateVals[RateNo].mIsActive;
                                        RateValue.mIsPackage = RateInfoMonth.mRateVals[RateNo].mIsPackage;
                                        RateValue.mSingle = new decimal[RateInfoMonth.mRateVals[RateNo].mAdult1.Count];
                                        RateValue.mSharing = new decimal[RateInfoMonth.mRateVals[RateNo].mAdult2.Count];
                                        RateValue.mExtraAdult = new decimal[RateInfoMonth.mRateVals[RateNo].mAdult3.Count];
                                        RateValue.mAdult4 = new decimal[RateInfoMonth.mRateVals[RateNo].mAdult4.Count];
                                        RateValue.mAdult5 = new decimal[RateInfoMonth.mRateVals[RateNo].mAdult5.Count];
                                        RateValue.mAdult6 = new decimal[RateInfoMonth.mRateVals[RateNo].mAdult6.Count];
                                        RateValue.mAdult7 = new decimal[RateInfoMonth.mRateVals[RateNo].mAdult7.Count];
                                        RateValue.mAdult8 = new decimal[RateInfoMonth.mRateVals[RateNo].mAdult8.Count];
                                        RateValue.mAdult9p = new decimal[RateInfoMonth.mRateVals[RateNo].mAdult9p.Count];
                                        RateValue.mChild1 = new decimal[RateInfoMonth.mRateVals[RateNo].mChild1.Count];
                                        RateValue.mChild2 = new decimal[RateInfoMonth.mRateVals[RateNo].mChild2.Count];
                                        RateValue.mChild3 = new decimal[RateInfoMonth.mRateVals[RateNo].mChild3.Count];
                                        RateValue.mUnit = new decimal[RateInfoMonth.mRateVals[RateNo].mUnit.Count];
                                        RateValue.mAdultpp = new decimal[RateInfoMonth.mRateVals[RateNo].mAdultpp.Count];
                                        RateValue.mChild1pp = new decimal[RateInfoMonth.mRateVals[RateNo].mChild1pp.Count];
                                        RateValue.mChild2pp = new decimal[RateInfoMonth.mRateVals[RateNo].mChild2pp.Count];
                                        RateValue.mChild3pp = new decimal[RateInfoMonth.mRateVals[RateNo].mChild3pp.Count];
                                        RateValue.mQuantity = new int[RateInfoMonth.mRateVals[RateNo].mQuantity.Count];

                                        if (AccomodationRates)
                                        {
                                                for (i = 0; i < 31; i++)
                                                {
                                                    RateValue.mSingle[i] = RateInfoMonth.mRateVals[RateNo].mAdult1[i];
                                                }
                                                for (i = 0; i < 31; i++)
                                                {
                                                    RateValue.mSharing[i] = RateInfoMonth.mRateVals[RateNo].mAdult2[i];
                                                }
                                                for (i = 0; i < 31; i++)
                                                {
                                                    RateValue.mExtraAdult[i] = RateInfoMonth.mRateVals[RateNo].mAdult3[i];
                                                }
                                                for (i = 0; i < 31; i++)
                                                {
                                                    RateValue.mAdult4[i] = RateInfoMonth.mRateVals[RateNo].mAdult4[i];
                                                }
                                                for (i = 0; i < 31; i++)
                                                {
                                                    RateValue.mAdult5[i] = RateInfoMonth.mRateVals[RateNo].mAdult5[i];
                                                }
                                                for (i = 0; i < 31; i++)
                                                {
                                                    RateValue.mAdult6[i] = RateInfoMonth.mRateVals[RateNo].mAdult6[i];
                                                }
                                                for (i = 0; i < 31; i++)
                                                {
                                                    RateValue.mAdult7[i] = RateInfoMonth.mRateVals[RateNo].mAdult7[i];
                                                }
                                                for (i = 0; i < 31; i++)
                                                {
                                                    RateValue.mAdult8[i] = RateInfoMonth.mRateVals[RateNo].mAdult8[i];
                                                }
                                                for (i = 0; i < 31; i++)
                                                {
                                                    RateValue.mAdult9p[i] = RateInfoMonth.mRateVals[RateNo].mAdult9p[i];
                                                }
                                                for (i = 0; i < 31; i++)
                                                {
                                                    RateValue.mChild1[i] = RateInfoMonth.mRateVals[RateNo].mChild1[i];
                                                }
                                                for (i = 0; i < 31; i++)
                                                {
                                                    RateValue.mChild2[i] = RateInfoMonth.mRateVals[RateNo].mChild2[i];
                                                }
                                                for (i = 0; i < 31; i++)
                                                {
                                                    RateValue.mChild3[i] = RateInfoMonth.mRateVals[RateNo].mChild3[i];
                                                }
                                        }



                                        if (NonAccomodationRates)
                                        {
                                                for (i = 0; i < 31; i++)
                                                {
                                                    RateValue.mUnit[i] = RateInfoMonth.mRateVals[RateNo].mUnit[i];
                                                }
                                        }
                                        if(PersonRates)
                                        {
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mAdultpp[i] = RateInfoMonth.mRateVals[RateNo].mAdultpp[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mChild1pp[i] = RateInfoMonth.mRateVals[RateNo].mChild1pp[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mChild2pp[i] = RateInfoMonth.mRateVals[RateNo].mChild2pp[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                RateValue.mChild3pp[i] = RateInfoMonth.mRateVals[RateNo].mChild3pp[i];
                                            }
                                        }
                                        
                                        for (i = 0; i < 31; i++)
                                        {
                                            RateValue.mQuantity[i] = RateInfoMonth.mRateVals[RateNo].mQuantity[i];
                                        }
                                        RateValues.Add(RateValue);
                                    }
                                }

                                Rate.mRateVals = RateValues.ToArray();

                                byte[] data;
                                using (MemoryStream mStream = new MemoryStream())
                                {
                                    BinaryFormatter bFormatter = new BinaryFormatter();
                                    bFormatter.Serialize(mStream, Rate);
                                    data = mStream.ToArray();
                                }

                                if (!SdlCache.PMS2WEB.UploadRateInfo(data))
                                {
                                    Uploaded = false;
                                    break;
                                }
                                else
                                {
                                    Uploaded = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Uploaded = false;
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception(SBase.SdlResources.getValue("strNotSaveRate"), ex);
            }
            return Uploaded;
        }

        #endregion Functions

        #region Struct

        /// <summary>
        /// One display row built by GetUploadedRateRules for a group of stored rules that share a
        /// Guid. The dates span the whole group, and an empty WeekDays means every day or a single
        /// rule.
        /// </summary>
        public class UploadedRateRule
        {
            /// <summary>
            /// Taken from the first rule of the group, so it is the id DeActivateRateRules expects
            /// for that row.
            /// </summary>
            public int RateRuleID;

            public int RuleType;
            /// <summary>
            /// Label from getRuleType, which is empty for unknown rule types.
            /// </summary>
            public string RuleText;
            /// <summary>
            /// Already formatted: "Yes" or "No" for closing rules, the number plus a unit word when
            /// there is an offset code, otherwise the plain number.
            /// </summary>
            public string Value;
        
            public DateTime FromDate;
            public DateTime ToDate;
            public DateTime DateCreated;

            public int PublicRateID; 
            public int CompanyRateID;
        
            public bool IsActive;
        
            public Guid Guid;

            /// <summary>
            /// English week-day names from DayOfWeek, in the order they were first found in the
            /// group's runs.
            /// </summary>
            public List<string> WeekDays;
        }

        /// <summary>
        /// Structure for creating rates rules
        /// </summary>
        public class RateRules
        {
            /// <summary>
            /// Category/ Product Type, -1 = Apply to all
            /// </summary>
            public int ProductTypeID;

            /// <summary>
            /// Close Room Rule Values
            /// </summary>
            public RateRuleValues CloseRoom;
            
            /// <summary>
            /// Minimum Length Of Stay Rule Values
            /// </summary>
            public RateRuleValues MinLengthOfStay;
            
            /// <summary>
            /// Maximum Length Of Stay Rule Values
            /// </summary>
            public RateRuleValues MaxLengthOfStay;
            
            /// <summary>
            /// Closed On Arrival Rule Values
            /// </summary>
            public RateRuleValues ClosedOnArrival;
            
            /// <summary>
            /// Closed On Departure Rule Values
            /// </summary>
            public RateRuleValues ClosedOnDeparture;
            
            /// <summary>
            /// Minimum Advance Rule Values
            /// </summary>
            public RateRuleValues MinAdvance;
            
            /// <summary>
            /// Maximum Advance Rule Values
            /// </summary>
            public RateRuleValues MaxAdvance;
        }

        /// <summary>
        /// Structure that Holds Rates Rule Values
        /// </summary>
        public class RateRuleValues
        {
            /// <summary>
            /// Rule Type
            /// </summary>
            public int RuleType;

            /// <summary>
            /// Active/Enabled values
            /// </summary>
            public bool Active;

            /// <summary>
            /// Rule Value
            /// </summary>
            public int Value;

            /// <summary>
            /// Start Date
            /// </summary>
            public DateTime FromDate;

            /// <summary>
            /// End Date
            /// </summary>
            public DateTime ToDate;

            /// <summary>
            /// Week Days the rule applies to
            /// </summary>
            public RateRuleWeekDays WeekDays;
            
            /// <summary>
            /// Only applicable for Min and Max Advance 
            /// </summary>
            public string Advance;
            
            /// <summary>
            /// Published Rate being Used
            /// </summary>
            public int PublicRateID;

            /// <summary>
            /// Applicable Only to Company Rates 
            /// </summary>
            public int CompanyRateID;
            /// <summary>
            /// Copies this rule's values into a RateRule for the given date run and product type.
            /// The Advance text becomes the offset code that GetUploadedRateRules later expands. No
            /// Guid is set here; UploadRateRules assigns one when it splits a rule by week days.
            /// </summary>
            public RateRule ToRateRule(int pVenueID, int pChannelID, int pProductTypeID, DateTime pFromDate, DateTime pToDate)
            {
                return new RateRule
                {
                    VenueID = pVenueID,
                    ChannelID = pChannelID,
                    ProductTypeID = pProductTypeID,

                    PublicRateID = PublicRateID,
                    CompanyRateID = CompanyRateID,

                    FromDate = pFromDate,
                    ToDate = pToDate,

                    Type = (SdlDB.RateRuleType)RuleType,
                    OffsetType = Advance,
                    Value = Value,
                    
                    IsActive = Active
                };
            }
        }

        /// <summary>
        /// Holds Week Days for Rule Creation
        /// </summary>
        public class RateRuleWeekDays
        {
            /// <summary>
            /// UploadRateRules treats each selected day as joining the next day's run only when
            /// that next day is also selected, with Sunday followed by Monday.
            /// </summary>
            public bool Monday;
            public bool Tuesday;
            public bool Wednesday;
            public bool Thursday;
            public bool Friday;
            public bool Saturday;
            public bool Sunday;
        }

        #endregion Struct
    }
}
