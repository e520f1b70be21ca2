/*
 * Converts promotions between the CRS type and this local type. Both directions copy all eight
 * fields unchanged.
 */
using System;

namespace ChannelManagement.Classes
{
    /// <summary>
    /// A promotion of a Booking.com property.
    /// </summary>
    [Serializable]
    public class BDCPromotion
    {
        /// <summary>
        /// A promotion created with new keeps -1 until an ID is assigned. Both maps copy the ID as
        /// it stands, so -1 reaches the CRS type unchanged.
        /// </summary>
        public int PromotionID = -1;
        public int VenueID;
        public int ChannelPropertyID;
        public string Name;
        public decimal Discount;
        public DateTime StartDate;
        public DateTime EndDate;
        public bool IsActive;

        /// <summary>
        /// There is no null check here, unlike SdlChannel.Map, so a null argument throws
        /// NullReferenceException.
        /// </summary>
        public static BDCPromotion Map(SPMS2CRS.BDCPromotion pPromotion)
        {
            return new BDCPromotion { PromotionID = pPromotion.PromotionID, VenueID = pPromotion.VenueID, ChannelPropertyID = pPromotion.ChannelPropertyID, Name = pPromotion.Name, Discount = pPromotion.Discount, StartDate = pPromotion.StartDate, EndDate = pPromotion.EndDate, IsActive = pPromotion.IsActive };
        }

        public static SPMS2CRS.BDCPromotion Map(BDCPromotion pPromotion)
        {
            return new SPMS2CRS.BDCPromotion { PromotionID = pPromotion.PromotionID, VenueID = pPromotion.VenueID, ChannelPropertyID = pPromotion.ChannelPropertyID, Name = pPromotion.Name, Discount = pPromotion.Discount, StartDate = pPromotion.StartDate, EndDate = pPromotion.EndDate, IsActive = pPromotion.IsActive };
        }
    }
}
