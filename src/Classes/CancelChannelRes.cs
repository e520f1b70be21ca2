/*
 * Carries a cancellation request to the CRS. Only the local-to-CRS direction exists.
 */
using System;

namespace ChannelManagement.Classes
{
    /// <summary>
    /// A request to cancel a channel's reservation.
    /// </summary>
    [Serializable]
    public class CancelChannelRes
    {
        public int VenueID;
        public int ChannelPropertyID;
        public string WebResNumber;
        public string ReasonCode;
        public string Message;

        /// <summary>
        /// Copies all five fields unchanged; a null pCancel throws NullReferenceException.
        /// </summary>
        public static SPMS2CRS.CancelChannelRes Map(CancelChannelRes pCancel)
        {
            return new SPMS2CRS.CancelChannelRes { VenueID = pCancel.VenueID, ChannelPropertyID = pCancel.ChannelPropertyID, WebResNumber = pCancel.WebResNumber, ReasonCode = pCancel.ReasonCode, Message = pCancel.Message };
        }
    }
}
