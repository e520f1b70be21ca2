/*
 * Converts a venue's channel property between the CRS type and this local type. Both directions
 * copy the same seven fields.
 */
using System;

namespace ChannelManagement.Classes
{
    /// <summary>
    /// A venue's property on a channel (Booking.com, Airbnb), as the PMS holds it.
    /// </summary>
    [Serializable]
    public class ChannelProperty
    {
        /// <summary>
        /// Starts at -1. Main saves a property without setting this field, so -1 is the value sent
        /// in that case and the real ID comes back separately.
        /// </summary>
        public int ChannelPropertyID = -1;
        public int VenueID;
        public int ChannelID;
        public string PropertyName;
        public string HotelCode;
        public string TaxRegNo;
        public bool CAPIAuthorised;

        /// <summary>
        /// There is no null guard, so a null pProperty throws NullReferenceException.
        /// </summary>
        public static ChannelProperty Map(SPMS2CRS.ChannelProperty pProperty)
        {
            return new ChannelProperty
            {
                ChannelPropertyID = pProperty.ChannelPropertyID,
                VenueID = pProperty.VenueID,
                ChannelID = pProperty.ChannelID,
                PropertyName = pProperty.PropertyName,
                HotelCode = pProperty.HotelCode,
                TaxRegNo = pProperty.TaxRegNo,
                CAPIAuthorised = pProperty.CAPIAuthorised
            };
        }

        /// <summary>
        /// Builds the CRS form. CAPIAuthorised and TaxRegNo are carried over as they are.
        /// </summary>
        public static SPMS2CRS.ChannelProperty Map(ChannelProperty pProperty)
        {
            return new SPMS2CRS.ChannelProperty
            {
                ChannelPropertyID = pProperty.ChannelPropertyID,
                VenueID = pProperty.VenueID,
                ChannelID = pProperty.ChannelID,
                PropertyName = pProperty.PropertyName,
                HotelCode = pProperty.HotelCode,
                TaxRegNo = pProperty.TaxRegNo,
                CAPIAuthorised = pProperty.CAPIAuthorised
            };
        }
    }
}
