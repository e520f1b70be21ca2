/*
 * Converts CRS room types, including their facility and bed lists, into this local form and back.
 * Scalar fields are copied one to one. Each list is converted item by item through the matching
 * nested class's Map. A null list becomes an empty one in either direction. The nested classes
 * wrap the CRS's nested types of the same names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SPMS2CRS;

namespace ChannelManagement.Classes
{
    /// <summary>
    /// A room type as the CRS holds it, with what Booking.com and Airbnb take of it.
    /// </summary>
    [Serializable]
    public class WebRoomType
    {
        /// <summary>
        /// ProductTypeID is the same ID the PMS product types use; Main marks rooms for upload by
        /// this value, for example 10.
        /// </summary>
        public int ProductTypeID;
        public string ProductTypeName;
        public int VenueID;
        public int ChannelPropertyID;
        public int DisplaySequence;
        public int MaxPax;
        public int MaxPaxChild1;
        public int MaxPaxChild2;
        public int MaxPaxChild3;
        public string ChildPolicy;
        public double FloorSize;
        public bool Smoking;
        public string BookingComName;
        public int BookingComRoomTypeID;
        public string BookingComRoomCode;
        public string AirBNBName;
        public string AirBNBCategory;
        public bool AllowRTBLeadTime;
        public bool AllowRTBMaxNights;
        public int BookingLeadTime;
        public decimal DefaultPrice;
        public int MaxDaysNotice;
        public int MaxNights;
        public int MinNights;
        public int TurnoverDays;
        /// <summary>
        /// Facilities and BedSetups start as empty lists, so a new instance can be mapped straight
        /// away.
        /// </summary>
        public List<RoomTypeFacility> Facilities = new List<RoomTypeFacility>();
        public List<RoomTypeBedSetup> BedSetups = new List<RoomTypeBedSetup>();

        #region Map
        /// <summary>
        /// A null pRoomType throws NullReferenceException because it is not checked.
        /// </summary>
        public static WebRoomType Map(SdlRoomType pRoomType)
        {
            // Select(RoomTypeFacility.Map) picks the overload that takes
            // SdlRoomType.RoomTypeFacility, and the bed list works the same way. A null item
            // inside a list throws from the nested Map.
            return new WebRoomType
            {
                ProductTypeID = pRoomType.ProductTypeID,
                ProductTypeName = pRoomType.ProductTypeName,
                VenueID = pRoomType.VenueID,
                ChannelPropertyID = pRoomType.ChannelPropertyID,
                DisplaySequence = pRoomType.DisplaySequence,
                MaxPax = pRoomType.MaxPax,
                MaxPaxChild1 = pRoomType.MaxPaxChild1,
                MaxPaxChild2 = pRoomType.MaxPaxChild2,
                MaxPaxChild3 = pRoomType.MaxPaxChild3,
                ChildPolicy = pRoomType.ChildPolicy,
                FloorSize = pRoomType.FloorSize,
                Smoking = pRoomType.Smoking,
                BookingComName = pRoomType.BookingComName,
                BookingComRoomTypeID = pRoomType.BookingComRoomTypeID,
                BookingComRoomCode = pRoomType.BookingComRoomCode,
                AirBNBName = pRoomType.AirBNBName,
                AirBNBCategory = pRoomType.AirBNBCategory,
                AllowRTBLeadTime = pRoomType.AllowRTBLeadTime,
                AllowRTBMaxNights = pRoomType.AllowRTBMaxNights,
                BookingLeadTime = pRoomType.BookingLeadTime,
                DefaultPrice = pRoomType.DefaultPrice,
                MaxDaysNotice = pRoomType.MaxDaysNotice,
                MaxNights = pRoomType.MaxNights,
                MinNights = pRoomType.MinNights,
                TurnoverDays = pRoomType.TurnoverDays,
                Facilities = pRoomType.Facilities == null ? new List<RoomTypeFacility>() : pRoomType.Facilities.Select(RoomTypeFacility.Map).ToList(),
                BedSetups = pRoomType.BedSetups == null ? new List<RoomTypeBedSetup>() : pRoomType.BedSetups.Select(RoomTypeBedSetup.Map).ToList()
            };
        }

        /// <summary>
        /// The list items are converted back through the other overload of each nested Map.
        /// </summary>
        public static SdlRoomType Map(WebRoomType pRoomType)
        {
            // Inside this class the plain names RoomTypeFacility and RoomTypeBedSetup mean the
            // nested local classes, so the CRS list types are written with the SdlRoomType prefix.
            return new SdlRoomType
            {
                ProductTypeID = pRoomType.ProductTypeID,
                ProductTypeName = pRoomType.ProductTypeName,
                VenueID = pRoomType.VenueID,
                ChannelPropertyID = pRoomType.ChannelPropertyID,
                DisplaySequence = pRoomType.DisplaySequence,
                MaxPax = pRoomType.MaxPax,
                MaxPaxChild1 = pRoomType.MaxPaxChild1,
                MaxPaxChild2 = pRoomType.MaxPaxChild2,
                MaxPaxChild3 = pRoomType.MaxPaxChild3,
                ChildPolicy = pRoomType.ChildPolicy,
                FloorSize = pRoomType.FloorSize,
                Smoking = pRoomType.Smoking,
                BookingComName = pRoomType.BookingComName,
                BookingComRoomTypeID = pRoomType.BookingComRoomTypeID,
                BookingComRoomCode = pRoomType.BookingComRoomCode,
                AirBNBName = pRoomType.AirBNBName,
                AirBNBCategory = pRoomType.AirBNBCategory,
                AllowRTBLeadTime = pRoomType.AllowRTBLeadTime,
                AllowRTBMaxNights = pRoomType.AllowRTBMaxNights,
                BookingLeadTime = pRoomType.BookingLeadTime,
                DefaultPrice = pRoomType.DefaultPrice,
                MaxDaysNotice = pRoomType.MaxDaysNotice,
                MaxNights = pRoomType.MaxNights,
                MinNights = pRoomType.MinNights,
                TurnoverDays = pRoomType.TurnoverDays,
                Facilities = pRoomType.Facilities == null ? new List<SdlRoomType.RoomTypeFacility>() : pRoomType.Facilities.Select(RoomTypeFacility.Map).ToList(),
                BedSetups = pRoomType.BedSetups == null ? new List<SdlRoomType.RoomTypeBedSetup>() : pRoomType.BedSetups.Select(RoomTypeBedSetup.Map).ToList()
            };
        }
        #endregion

        #region Nested
        /// <summary>
        /// The rate policy of a rate on a room type.
        /// </summary>
        [Serializable]
        public class PolicySetup
        {
            public int RateNameID;
            public int ProductTypeID;
            public string RateName;
            public string ProductTypeName;

            /// <summary>
            /// Copies the four fields; a null pPolicy throws NullReferenceException.
            /// </summary>
            public static PolicySetup Map(SdlRoomType.PolicySetup pPolicy)
            {
                return new PolicySetup { RateNameID = pPolicy.RateNameID, ProductTypeID = pPolicy.ProductTypeID, RateName = pPolicy.RateName, ProductTypeName = pPolicy.ProductTypeName };
            }

            /// <summary>
            /// Builds the CRS PolicySetup with the same four values.
            /// </summary>
            public static SdlRoomType.PolicySetup Map(PolicySetup pPolicy)
            {
                return new SdlRoomType.PolicySetup { RateNameID = pPolicy.RateNameID, ProductTypeID = pPolicy.ProductTypeID, RateName = pPolicy.RateName, ProductTypeName = pPolicy.ProductTypeName };
            }
        }

        /// <summary>
        /// A local copy of one facility entry on a room type, matched to
        /// SdlRoomType.RoomTypeFacility by FacilityID and Description.
        /// </summary>
        [Serializable]
        public class RoomTypeFacility
        {
            public int FacilityID;
            public string Description;

            /// <summary>
            /// Used as the method group in WebRoomType.Map to convert each CRS facility.
            /// </summary>
            public static RoomTypeFacility Map(SdlRoomType.RoomTypeFacility pFacility)
            {
                return new RoomTypeFacility { FacilityID = pFacility.FacilityID, Description = pFacility.Description };
            }

            /// <summary>
            /// Used when mapping a WebRoomType back, one call per facility.
            /// </summary>
            public static SdlRoomType.RoomTypeFacility Map(RoomTypeFacility pFacility)
            {
                return new SdlRoomType.RoomTypeFacility { FacilityID = pFacility.FacilityID, Description = pFacility.Description };
            }
        }

        /// <summary>
        /// Holds one kind of bed and how many of it the room type has, for example two of the same
        /// bed type.
        /// </summary>
        [Serializable]
        public class RoomTypeBedSetup
        {
            public string BedType;
            public int Quantity;

            /// <summary>
            /// Used as the method group in WebRoomType.Map to convert each CRS bed setup.
            /// </summary>
            public static RoomTypeBedSetup Map(SdlRoomType.RoomTypeBedSetup pBedSetup)
            {
                return new RoomTypeBedSetup { BedType = pBedSetup.BedType, Quantity = pBedSetup.Quantity };
            }

            /// <summary>
            /// Used when mapping a WebRoomType back; Quantity is copied without range checks.
            /// </summary>
            public static SdlRoomType.RoomTypeBedSetup Map(RoomTypeBedSetup pBedSetup)
            {
                return new SdlRoomType.RoomTypeBedSetup { BedType = pBedSetup.BedType, Quantity = pBedSetup.Quantity };
            }
        }
        #endregion
    }
}
