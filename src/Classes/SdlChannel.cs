/*
 * Converts channels between the CRS type and this local type. Both directions map null to null.
 */
using System;

namespace ChannelManagement.Classes
{
    /// <summary>
    /// A channel of the CRS.
    /// </summary>
    [Serializable]
    public class SdlChannel
    {
        public int ChannelID;
        public string Name;
        public bool OwnWebsiteChannel;
        public bool CommissionDeducted;

        public static SdlChannel Map(SPMS2CRS.SdlChannel pChannel)
        {
            // Returning null instead of throwing lets a null channel pass through a mapping
            // unchanged.
            if (pChannel == null)
                return null;
            return new SdlChannel { ChannelID = pChannel.ChannelID, Name = pChannel.Name, OwnWebsiteChannel = pChannel.OwnWebsiteChannel, CommissionDeducted = pChannel.CommissionDeducted };
        }

        public static SPMS2CRS.SdlChannel Map(SdlChannel pChannel)
        {
            // This mirrors the guard in the other direction, so null also maps back to null.
            if (pChannel == null)
                return null;
            return new SPMS2CRS.SdlChannel { ChannelID = pChannel.ChannelID, Name = pChannel.Name, OwnWebsiteChannel = pChannel.OwnWebsiteChannel, CommissionDeducted = pChannel.CommissionDeducted };
        }
    }
}
