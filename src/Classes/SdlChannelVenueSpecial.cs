/*
 * Brings a venue special from the CRS into this local type. No mapping back to the CRS type exists
 * here.
 */
using System;

namespace ChannelManagement.Classes
{
    /// <summary>
    /// A special a venue offers on the CRS.
    /// </summary>
    [Serializable]
    public class SdlChannelVenueSpecial
    {
        public int ChannelVenueSpecialID;
        public int VenueID;
        public int ChannelID;
        public int SpecialID;
        public string Description;
        public DateTime StartDate;
        public DateTime EndDate;
        /// <summary>
        /// Value1 and Value2 are untyped. Map assigns the references, so the source and the copy
        /// point to the same objects.
        /// </summary>
        public object Value1;
        public object Value2;
        public string Voucher;
        public int RateNameID;

        /// <summary>
        /// A null pSpecial throws NullReferenceException. StartDate and EndDate are copied as they
        /// are, with no order check.
        /// </summary>
        public static SdlChannelVenueSpecial Map(SPMS2CRS.SdlChannelVenueSpecial pSpecial)
        {
            return new SdlChannelVenueSpecial
            {
                ChannelVenueSpecialID = pSpecial.ChannelVenueSpecialID,
                VenueID = pSpecial.VenueID,
                ChannelID = pSpecial.ChannelID,
                SpecialID = pSpecial.SpecialID,
                Description = pSpecial.Description,
                StartDate = pSpecial.StartDate,
                EndDate = pSpecial.EndDate,
                Value1 = pSpecial.Value1,
                Value2 = pSpecial.Value2,
                Voucher = pSpecial.Voucher,
                RateNameID = pSpecial.RateNameID
            };
        }
    }
}
