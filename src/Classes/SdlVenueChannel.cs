/*
 * Converts a venue's channel settings between the CRS type and this local type. Both directions
 * map null to null and copy every scalar field. The Rates list is rebuilt into a new list in each
 * direction. Up to four rate names, each with its own included-price text, sit side by side in
 * suffixed fields.
 */
using System;
using System.Collections.Generic;
using SPMS2CRS;

namespace ChannelManagement.Classes
{
    /// <summary>
    /// A venue's settings on a channel: currency, commission and rates.
    /// </summary>
    [Serializable]
    public class SdlVenueChannel
    {
        /// <summary>
        /// Inside this class the plain name SdlVenueChannel resolves to the local type, so the CRS
        /// type has to be written with its SPMS2CRS prefix.
        /// </summary>
        public int VenueID;
        public int ChannelID;
        public int CurrencyNumber;
        public string CurrencySymbol;
        public bool SaveComms;
        public float CommissionPerc;
        /// <summary>
        /// RateNameID, RateName and IncludedPriceText belong together as the first slot, and the
        /// suffixes 2 to 4 mark the other three slots.
        /// </summary>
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
        /// <summary>
        /// A new instance starts with an empty list, so Rates can be enumerated without a null
        /// check.
        /// </summary>
        public List<VenueChannelRatesStruct> Rates = new List<VenueChannelRatesStruct>();

        /// <summary>
        /// A null source maps to null. A non-null source with null Rates gets an empty list, so the
        /// result never has null Rates.
        /// </summary>
        public static SdlVenueChannel Map(SPMS2CRS.SdlVenueChannel pVenueChannel)
        {
            // This guard lets callers map a missing venue channel without checking for null first.
            if (pVenueChannel == null)
                return null;
            // The new list holds the same items, but adding or removing items on one side does not
            // change the other. Both types use the same VenueChannelRatesStruct element type, so
            // the items need no per-item mapping.
            return new SdlVenueChannel
            {
                VenueID = pVenueChannel.VenueID,
                ChannelID = pVenueChannel.ChannelID,
                CurrencyNumber = pVenueChannel.CurrencyNumber,
                CurrencySymbol = pVenueChannel.CurrencySymbol,
                SaveComms = pVenueChannel.SaveComms,
                CommissionPerc = pVenueChannel.CommissionPerc,
                RateNameID = pVenueChannel.RateNameID,
                RateNameID2 = pVenueChannel.RateNameID2,
                RateNameID3 = pVenueChannel.RateNameID3,
                RateNameID4 = pVenueChannel.RateNameID4,
                RateName = pVenueChannel.RateName,
                RateName2 = pVenueChannel.RateName2,
                RateName3 = pVenueChannel.RateName3,
                RateName4 = pVenueChannel.RateName4,
                IncludedPriceText = pVenueChannel.IncludedPriceText,
                IncludedPriceText2 = pVenueChannel.IncludedPriceText2,
                IncludedPriceText3 = pVenueChannel.IncludedPriceText3,
                IncludedPriceText4 = pVenueChannel.IncludedPriceText4,
                Rates = pVenueChannel.Rates == null ? new List<VenueChannelRatesStruct>() : new List<VenueChannelRatesStruct>(pVenueChannel.Rates)
            };
        }

        /// <summary>
        /// Reverse of the map above, with the same null rules. A null Rates field becomes an empty
        /// list in the CRS form.
        /// </summary>
        public static SPMS2CRS.SdlVenueChannel Map(SdlVenueChannel pVenueChannel)
        {
            if (pVenueChannel == null)
                return null;
            // Copying into a new list keeps the caller's Rates list separate from the object sent
            // to the CRS.
            return new SPMS2CRS.SdlVenueChannel
            {
                VenueID = pVenueChannel.VenueID,
                ChannelID = pVenueChannel.ChannelID,
                CurrencyNumber = pVenueChannel.CurrencyNumber,
                CurrencySymbol = pVenueChannel.CurrencySymbol,
                SaveComms = pVenueChannel.SaveComms,
                CommissionPerc = pVenueChannel.CommissionPerc,
                RateNameID = pVenueChannel.RateNameID,
                RateNameID2 = pVenueChannel.RateNameID2,
                RateNameID3 = pVenueChannel.RateNameID3,
                RateNameID4 = pVenueChannel.RateNameID4,
                RateName = pVenueChannel.RateName,
                RateName2 = pVenueChannel.RateName2,
                RateName3 = pVenueChannel.RateName3,
                RateName4 = pVenueChannel.RateName4,
                IncludedPriceText = pVenueChannel.IncludedPriceText,
                IncludedPriceText2 = pVenueChannel.IncludedPriceText2,
                IncludedPriceText3 = pVenueChannel.IncludedPriceText3,
                IncludedPriceText4 = pVenueChannel.IncludedPriceText4,
                Rates = pVenueChannel.Rates == null ? new List<VenueChannelRatesStruct>() : new List<VenueChannelRatesStruct>(pVenueChannel.Rates)
            };
        }
    }
}
