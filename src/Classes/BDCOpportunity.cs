/*
 * Converts opportunities between the CRS type and this local type. Each direction copies the same
 * six fields one to one, so a round trip returns equal values.
 */
using System;

namespace ChannelManagement.Classes
{
    /// <summary>
    /// An opportunity Booking.com suggests for a property.
    /// </summary>
    [Serializable]
    public class BDCOpportunity
    {
        public int OpportunityID;
        public int VenueID;
        public int ChannelPropertyID;
        public string Title;
        public string Description;
        public bool Implemented;

        /// <summary>
        /// The argument is not checked, so passing null throws NullReferenceException.
        /// </summary>
        public static BDCOpportunity Map(SPMS2CRS.BDCOpportunity pOpportunity)
        {
            return new BDCOpportunity { OpportunityID = pOpportunity.OpportunityID, VenueID = pOpportunity.VenueID, ChannelPropertyID = pOpportunity.ChannelPropertyID, Title = pOpportunity.Title, Description = pOpportunity.Description, Implemented = pOpportunity.Implemented };
        }

        /// <summary>
        /// Builds the CRS form for sending back. Implemented is copied as it stands.
        /// </summary>
        public static SPMS2CRS.BDCOpportunity Map(BDCOpportunity pOpportunity)
        {
            return new SPMS2CRS.BDCOpportunity { OpportunityID = pOpportunity.OpportunityID, VenueID = pOpportunity.VenueID, ChannelPropertyID = pOpportunity.ChannelPropertyID, Title = pOpportunity.Title, Description = pOpportunity.Description, Implemented = pOpportunity.Implemented };
        }
    }
}
