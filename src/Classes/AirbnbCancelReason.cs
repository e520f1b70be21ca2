using System;

namespace ChannelManagement.Classes
{
    /// <summary>
    /// A reason Airbnb accepts for cancelling a reservation.
    /// </summary>
    [Serializable]
    public class AirbnbCancelReason
    {
        public string Code;
        public string Description;

        public static AirbnbCancelReason Map(SPMS2CRS.AirbnbCancelReason pReason)
        {
            return new AirbnbCancelReason { Code = pReason.Code, Description = pReason.Description };
        }
    }
}
