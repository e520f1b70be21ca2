// Stand-in for the maker's SdlUtils assembly: the PMS side. Its data sits in plain in-memory lists that a caller
// fills (SdlCache's lists, SdlUsers.Table, SdlActivityLog.Entries); Save/Delete/Load work on those lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using SdlUtils.Enums;

namespace SdlUtils
{
    public static class SdlCache
    {
        public static PMS2WEBService PMS2WEB = new PMS2WEBService();
        public static SdlVenueInfo ActiveVenue = new SdlVenueInfo();
        public static List<SdlVenueInfo> Venues = new List<SdlVenueInfo>();
        public static List<SdhProduct> Products = new List<SdhProduct>();
        public static List<SdhProductType> ProductTypes = new List<SdhProductType>();
        public static List<SdhRateName> RateNames = new List<SdhRateName>();
        public static List<SdhMonthRates.kRateVals> MonthRates = new List<SdhMonthRates.kRateVals>();
        public static List<SdhTaxes.TaxInfo> Taxes = new List<SdhTaxes.TaxInfo>();
        public static List<SdlUser> Users = new List<SdlUser>();
        public static List<SdlPaymentType> PaymentTypes = new List<SdlPaymentType>();
        public static List<SdlReservationStatus> ReservationStatuses = new List<SdlReservationStatus>();
        public static List<SdlImage> Images = new List<SdlImage>();
        public static List<SdlFeePolicies> FeePolicies = new List<SdlFeePolicies>();
        public static List<SdhReservation> Reservations = new List<SdhReservation>();
        public static SdlCurrencyCodes CurrencyCodes = new SdlCurrencyCodes();
        public static SdlInterfaces Interfaces = new SdlInterfaces();

        public static SdlVenueInfo ActiveVenueFromDB
        {
            get { return new SdlVenueInfo(ActiveVenue.VenueID); }
        }

        public static bool ListIsNullOrEmpty<T>(ICollection<T> pList)
        {
            return pList == null || pList.Count == 0;
        }

        public static SdhProductType GetProductType(int pProductTypeID)
        {
            return ProductTypes.Find(T => T.ProductTypeID == pProductTypeID);
        }

        public static int GetProductTypeID(int pProductID)
        {
            var lProduct = Products.Find(P => P.ProductID == pProductID);
            return lProduct == null ? -1 : lProduct.ProductTypeID;
        }

        public static int GetMaxPax(int pProductTypeID)
        {
            var lType = GetProductType(pProductTypeID);
            return lType == null ? 0 : lType.MaxPax;
        }

        public static bool IsAccommodation(int pProductID)
        {
            var lType = GetProductType(GetProductTypeID(pProductID));
            return lType != null && lType.ProductTypeType == ProductTypeTypes.Accommodation;
        }

        public static bool IsNonAccommodation(int pProductID)
        {
            var lType = GetProductType(GetProductTypeID(pProductID));
            return lType != null && lType.ProductTypeType != ProductTypeTypes.Accommodation;
        }

        public static bool GetRateIsPackage(int pRateNameID)
        {
            var lRateName = RateNames.Find(R => R.RateNameID == pRateNameID);
            return lRateName != null && lRateName.IsPackage;
        }

        /// <summary>An online channel is one of the third-party web channels (WebChannels).</summary>
        public static bool IsOnlineChannel(int pChannelID)
        {
            return Enum.IsDefined(typeof(WebChannels), pChannelID);
        }

        public static int GetDefaultTaxID()
        {
            return Taxes.Where(T => T.mIsDefault).Select(T => T.mTaxID).DefaultIfEmpty(-1).First();
        }

        public static SdhTaxes.TaxInfo GetTaxInfo(int pTaxID)
        {
            return Taxes.First(T => T.mTaxID == pTaxID);
        }

        public static SdlUser GetUserFromUserID(int pUserID)
        {
            return Users == null ? null : Users.Find(U => U.UserID == pUserID);
        }
    }

    public class SdlInterfaces
    {
        public bool CRSSync;
    }

    public class SdlCurrencyCodes
    {
        /// <summary>Currency number to symbol, filled by the caller.</summary>
        public Dictionary<int, string> Symbols = new Dictionary<int, string>();

        public string GetSymbol(int pCurrencyNumber)
        {
            string lSymbol;
            return Symbols.TryGetValue(pCurrencyNumber, out lSymbol) ? lSymbol : string.Empty;
        }
    }

    internal static class Copier
    {
        public static T CopyFields<T>(T pFrom, T pTo)
        {
            foreach (FieldInfo lField in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
                lField.SetValue(pTo, lField.GetValue(pFrom));
            return pTo;
        }
    }

    public class SdlVenueInfo
    {
        public int VenueID = -1;
        public string Name;
        public bool CRSActive;
        public string AddressPostalAddress;
        public string AddressPostalProv;
        public string AddressPostalCode;
        public string AddressPostalCity;
        public int AddressPostalCntryID;
        public string AddressWorkAddress;
        public string AddressWorkProv;
        public string AddressWorkCode;
        public string AddressWorkCity;
        public int AddressWorkCntryID;
        public string AdminFirstName;
        public string AdminLastName;
        public string Child1Text;
        public string Child2Text;
        public string Child3Text;
        public List<string> Location = new List<string>();
        public List<string> FacilitiesProvided = new List<string>();
        public List<string> ExtWebsites = new List<string>();
        public string VenueType;
        public decimal SinglesFrom;
        public decimal DormsFrom;
        public decimal SharingFrom;
        public int StarGrading;
        public string VATRegNo;
        public string TelAfterHours;
        public string TelBusiness;
        public string TelFax;
        public string EmailManager;
        public string WebSite;
        public string ChildPolicy;
        public string ChildPolicy2;
        public int MaxGuests;
        public string WebDescriptionShort;
        public string TermsAndConditions;
        public string Attractions;
        public string EventsActivities;
        public string LanguagesSpoken;
        public string TimeArrive;
        public string TimeDepart;
        public string Directions;
        public string WebCancellationPolicy;
        public string WebCancellationPolicy2;
        public string DistFromAirport;
        public string AirportName;
        public string AirportCode;
        public double Longitude;
        public double Latitude;
        public bool GuestIdentification;
        public bool InformArrivalTime;
        public bool Renovation;
        public DateTime RenovationFrom;
        public DateTime RenovationTo;
        public bool PayBeforeStay;
        public bool SecurityDeposit;
        public decimal SecurityDepositAmount;
        public string TattooRestriction;
        public string PetsPolicy;
        public bool HasRestaurant;
        public decimal TransportPrice;
        public decimal BreakfastPrice;
        public string JourneyTime;
        public bool TransportArranged;
        public string TransportType;
        public bool SaveCancelAsNoShow;
        public string GoogleMapsPin;
        public bool SetIntCatTaxed;
        public int LogoImageID = -1;
        public int MainImageID = -1;
        public string CalendarDisplay = string.Empty;
        public int DefaultReservationRateNameID = -1;
        public int InterfaceUserID = -1;
        public bool EnforceOnlineModeOfTravel;
        public bool EnforceOnlineBusinessSource;
        public bool EnforceOnlineTelNo;
        public bool EnforceOnlineMobileNo;
        public bool EnforceOnlineAddress;
        public bool EnforceOnlineNationality;
        public bool EnforceOnlineIDPassport;
        public bool ShowOnlineModeOfTravel;
        public bool ShowOnlineBusinessSource;
        public bool ShowOnlineTelNo;
        public bool ShowOnlineMobileNo;
        public bool ShowOnlineAddress;
        public bool ShowOnlineNationality;
        public bool ShowOnlineIDPassport;
        public bool ShowAvailability;
        public bool AllowPayLater;

        public SdlVenueInfo()
        {
        }

        /// <summary>Loads the saved venue (a copy of it).</summary>
        public SdlVenueInfo(int pVenueID)
        {
            var lSaved = SdlCache.Venues.Find(V => V.VenueID == pVenueID);
            if (lSaved != null)
                Copier.CopyFields(lSaved, this);
        }

        public bool Save()
        {
            SdlCache.Venues.RemoveAll(V => V.VenueID == VenueID);
            SdlCache.Venues.Add(Copier.CopyFields(this, new SdlVenueInfo()));
            return true;
        }

        public bool UpdateCRSActive(bool pActive)
        {
            CRSActive = pActive;
            var lSaved = SdlCache.Venues.Find(V => V.VenueID == VenueID);
            if (lSaved == null)
                return false;
            lSaved.CRSActive = pActive;
            return true;
        }
    }

    public class SdhProduct
    {
        public int ProductID;
        public int ProductTypeID;
        public string Name;
        public string Description;
        public bool IsActive = true;
        public bool IsHidden;
        public bool OwnWebsiteProduct;
        public int DisplaySequence;
        public decimal Price;
        public int Image1ID = -1;
        public int Image2ID = -1;
        public int Image3ID = -1;
        public int Image4ID = -1;

        public bool Save()
        {
            SdlCache.Products.RemoveAll(P => P.ProductID == ProductID && P != this);
            if (!SdlCache.Products.Contains(this))
                SdlCache.Products.Add(this);
            return true;
        }
    }

    public static class SdhProducts
    {
        public static SdhProduct GetProduct(int pProductID)
        {
            return SdlCache.Products.Find(P => P.ProductID == pProductID);
        }

        public static string GetProductName(int pProductID)
        {
            var lProduct = GetProduct(pProductID);
            return lProduct == null ? string.Empty : lProduct.Name;
        }

        public static string GetProductDescription(int pProductID)
        {
            var lProduct = GetProduct(pProductID);
            return lProduct == null ? string.Empty : lProduct.Description;
        }

        public static string GetProductTypeName(int pProductID)
        {
            return SdhProductTypes.getName(SdlCache.GetProductTypeID(pProductID));
        }
    }

    public class SdhProductType
    {
        public int ProductTypeID;
        public string Name;
        public string Description;
        public string InternetDescription;
        public bool IsActive = true;
        public ProductTypeTypes ProductTypeType;
        public bool Is24Hours;
        public int MaxPax;
        public string ChildPolicy;
        public string VideoLink;
        public DateTime DisplayDateTime;
        public bool AlwaysVisible;
        public int Image1ID = -1;
        public int Image2ID = -1;
        public int Image3ID = -1;
        public int Image4ID = -1;

        public bool Save()
        {
            SdlCache.ProductTypes.RemoveAll(T => T.ProductTypeID == ProductTypeID && T != this);
            if (!SdlCache.ProductTypes.Contains(this))
                SdlCache.ProductTypes.Add(this);
            return true;
        }
    }

    public static class SdhProductTypes
    {
        public static SdhProductType getProductType(int pProductTypeID)
        {
            return SdlCache.GetProductType(pProductTypeID);
        }

        public static string getName(int pProductTypeID)
        {
            var lType = SdlCache.GetProductType(pProductTypeID);
            return lType == null ? string.Empty : lType.Name;
        }
    }

    [Serializable]
    public class SdhRateName
    {
        public int RateNameID;
        public string Name;
        public string Description;
        public bool IsActive = true;
        public bool IsPackage;
        public bool IsPackageInclusive;
        public bool ConfOnlyRate;
        public bool IsMonthRate;
        public bool IsInternet;
        public bool HasChanged;
        public DateTime LastDate;
        public int VenueID;
        public int ChannelID;
    }

    public static class SdhRateNames
    {
        public enum SpecialRateNameID
        {
            PrivateRate = 1
        }

        private static SdhRateName find(int pRateNameID)
        {
            return SdlCache.RateNames.Find(R => R.RateNameID == pRateNameID);
        }

        public static string GetRateName(int pRateNameID)
        {
            var lRateName = find(pRateNameID);
            return lRateName == null || lRateName.Name == null ? string.Empty : lRateName.Name;
        }

        public static string getRateDescription(int pRateNameID)
        {
            var lRateName = find(pRateNameID);
            return lRateName == null || lRateName.Description == null ? string.Empty : lRateName.Description;
        }

        public static bool IsPackageInclusive(int pRateNameID)
        {
            var lRateName = find(pRateNameID);
            return lRateName != null && lRateName.IsPackageInclusive;
        }

        public static bool IsConfOnlyRate(int pRateNameID)
        {
            var lRateName = find(pRateNameID);
            return lRateName != null && lRateName.ConfOnlyRate;
        }

        /// <summary>
        /// A package may go to a channel when this month's extras have no per reservation rate and number at most
        /// 10 (own website) or 4 (other channels), as Rates.GetPackageProducts and UploadVenueChannelRates require.
        /// </summary>
        public static bool IsValidChannelPackage(int pRateNameID, bool pOwnWebsiteChannel)
        {
            var lMonthRates = new SdhMonthRates();
            lMonthRates.Load(pRateNameID, DateTime.Now.Month, DateTime.Now.Year);
            if (lMonthRates.mRateVals == null)
                return true;
            var lExtras = lMonthRates.mRateVals.Where(R => R.mProductID >= 0).ToList();
            return !lExtras.Any(R => R.mRateType == (int)SdhMonthRates.kRateVals.RateTypes.Per_Reservation)
                && lExtras.Count <= (pOwnWebsiteChannel ? 10 : 4);
        }

        public static List<SdhRateName> LoadAll(bool pActiveOnly, int pChannelID)
        {
            return SdlCache.RateNames.Where(R => (!pActiveOnly || R.IsActive) && (pChannelID < 0 || R.ChannelID == pChannelID)).ToList();
        }
    }

    public class SdhMonthRates
    {
        public List<kRateVals> mRateVals;

        public class kRateVals
        {
            public enum RateTypes
            {
                Per_Reservation = 0
            }

            public int mMonthRateID;
            public int mRateNameID;
            public int mVenueID;
            public int mProductID = -1;
            public int mProductTypeID = -1;
            public int mMonth;
            public int mYear;
            public int mRateType;
            public bool mIsActive = true;
            public bool mIsPackage;
            public List<decimal> mAdult1 = days();
            public List<decimal> mAdult2 = days();
            public List<decimal> mAdult3 = days();
            public List<decimal> mAdult4 = days();
            public List<decimal> mAdult5 = days();
            public List<decimal> mAdult6 = days();
            public List<decimal> mAdult7 = days();
            public List<decimal> mAdult8 = days();
            public List<decimal> mAdult9p = days();
            public List<decimal> mChild1 = days();
            public List<decimal> mChild2 = days();
            public List<decimal> mChild3 = days();
            public List<decimal> mUnit = days();
            public List<decimal> mAdultpp = days();
            public List<decimal> mChild1pp = days();
            public List<decimal> mChild2pp = days();
            public List<decimal> mChild3pp = days();
            public List<int> mQuantity = new List<int>(new int[31]);

            private static List<decimal> days()
            {
                return new List<decimal>(new decimal[31]);
            }
        }

        public SdhMonthRates()
        {
        }

        public SdhMonthRates(int pMonth, int pYear, int pRateNameID)
        {
            Load(pRateNameID, pMonth, pYear);
        }

        /// <summary>Loads the saved rates of that month; none saved leaves mRateVals null.</summary>
        public void Load(int pRateNameID, int pMonth, int pYear)
        {
            var lVals = SdlCache.MonthRates.Where(R => R.mRateNameID == pRateNameID && R.mMonth == pMonth && R.mYear == pYear).ToList();
            mRateVals = lVals.Count > 0 ? lVals : null;
        }

        public static List<DateTime> GetAccomSavedDates(int pRateNameID)
        {
            return SdlCache.MonthRates.Where(R => R.mRateNameID == pRateNameID)
                .Select(R => new DateTime(R.mYear, R.mMonth, 1)).Distinct().OrderBy(D => D).ToList();
        }
    }

    [Serializable]
    public class SdhRate
    {
        public RateValues[] mRateVals;

        [Serializable]
        public class RateValues
        {
            public int mMonthRateID;
            public int mRateNameID;
            public int mVenueID;
            public int mProductID;
            public int mProductTypeID;
            public int mMonth;
            public int mYear;
            public int mRateType;
            public bool mIsActive;
            public bool mIsPackage;
            public decimal[] mSingle;
            public decimal[] mSharing;
            public decimal[] mExtraAdult;
            public decimal[] mAdult4;
            public decimal[] mAdult5;
            public decimal[] mAdult6;
            public decimal[] mAdult7;
            public decimal[] mAdult8;
            public decimal[] mAdult9p;
            public decimal[] mChild1;
            public decimal[] mChild2;
            public decimal[] mChild3;
            public decimal[] mUnit;
            public decimal[] mAdultpp;
            public decimal[] mChild1pp;
            public decimal[] mChild2pp;
            public decimal[] mChild3pp;
            public int[] mQuantity;
        }
    }

    public static class SdhTaxes
    {
        public struct TaxInfo
        {
            public int mTaxID;
            public decimal mPercentage;
            public bool mIsDefault;
            public List<int> mProductTypeIDs;
        }

        public static List<int> GetTaxIDs(int pProductTypeID)
        {
            return SdlCache.Taxes.Where(T => T.mProductTypeIDs != null && T.mProductTypeIDs.Contains(pProductTypeID)).Select(T => T.mTaxID).ToList();
        }
    }

    public class SdlActivityLog
    {
        public static List<SdlActivityLog> Entries = new List<SdlActivityLog>();

        public string Description;
        public ActivityCategory Category;
        public int TagID;
        public int UserID;
        public DateTime DateCreated;

        public static void AddActivity(string pDescription, ActivityCategory pCategory, int pTagID, int pUserID)
        {
            Entries.Add(new SdlActivityLog { Description = pDescription, Category = pCategory, TagID = pTagID, UserID = pUserID, DateCreated = DateTime.Now });
        }
    }

    public class SdlUser
    {
        public int UserID;
        public string Firstname;
        public string Lastname;
    }

    public static class SdlUsers
    {
        /// <summary>The saved users, which SdlCache.Users caches.</summary>
        public static List<SdlUser> Table = new List<SdlUser>();

        public static List<SdlUser> LoadAll(string pWhere)
        {
            return Table.ToList();
        }
    }

    public class SdlPaymentType
    {
        public string Name;
        public bool IsActive = true;
        public bool DispSelection = true;
    }

    public class SdlReservationStatus
    {
        public int ReservationStatusID;
        public Color FontColor;
        public Color FillColor;
    }

    public class SdlFeePolicies
    {
        public string Code;
        public decimal Amount;
        public string ChargeFrequency;
        public string Condition;
        public string Coverage;
        public string PolicyType;
        public string Reserve;
        public string Type;

        /// <summary>The PMS's fee policies (copies) for a channel property.</summary>
        public static List<SdlFeePolicies> LoadAll(int pChannelPropertyID)
        {
            return SdlCache.FeePolicies.Select(F => Copier.CopyFields(F, new SdlFeePolicies())).ToList();
        }
    }

    public class SdlAttractions
    {
        public int VenueID;
        public string Name;
        public string Type;
        public double Distance;

        public static SPMS2CRS.SdlAttractions Map(SdlAttractions pAttraction)
        {
            return new SPMS2CRS.SdlAttractions { VenueID = pAttraction.VenueID, Name = pAttraction.Name, Type = pAttraction.Type, Distance = pAttraction.Distance };
        }
    }

    public class SdlRestaurant
    {
        public string Name;
        public string CuisineType;
        public bool ServesBreakfast;

        public static SPMS2CRS.SdlRestaurant Map(SdlRestaurant pRestaurant, int pVenueID)
        {
            return new SPMS2CRS.SdlRestaurant { VenueID = pVenueID, Name = pRestaurant.Name, CuisineType = pRestaurant.CuisineType, ServesBreakfast = pRestaurant.ServesBreakfast };
        }

        public static SdlRestaurant Map(SPMS2CRS.SdlRestaurant pRestaurant)
        {
            return new SdlRestaurant { Name = pRestaurant.Name, CuisineType = pRestaurant.CuisineType, ServesBreakfast = pRestaurant.ServesBreakfast };
        }
    }

    public class SdlImage
    {
        public int ImageID = -1;
        public Bitmap Image;
        public int BDCTagID = -1;
        public bool IsMain;
        public bool IsGalleryImage;

        public SdlImage()
        {
        }

        /// <summary>Loads the saved image (a copy of it); an unknown id gives an empty image.</summary>
        public SdlImage(int pImageID)
        {
            var lSaved = SdlCache.Images.Find(I => I.ImageID == pImageID);
            if (lSaved != null)
                Copier.CopyFields(lSaved, this);
        }

        public Bitmap ImageThumb
        {
            get
            {
                if (Image == null)
                    return null;
                double lScale = Math.Min(1.0, 100.0 / Math.Max(Image.Width, Image.Height));
                return new Bitmap(Image, Math.Max(1, (int)(Image.Width * lScale)), Math.Max(1, (int)(Image.Height * lScale)));
            }
        }

        public bool Save()
        {
            if (ImageID <= 0 || !SdlCache.Images.Any(I => I.ImageID == ImageID))
                ImageID = SdlCache.Images.Select(I => I.ImageID).DefaultIfEmpty(0).Max() + 1;
            SdlCache.Images.RemoveAll(I => I.ImageID == ImageID);
            SdlCache.Images.Add(Copier.CopyFields(this, new SdlImage()));
            return true;
        }

        public bool Delete()
        {
            return SdlCache.Images.RemoveAll(I => I.ImageID == ImageID) > 0;
        }

        public static Bitmap GetBitmap(int pImageID)
        {
            return new SdlImage(pImageID).Image;
        }

        public static List<SdlImage> LoadGalleryImages()
        {
            return SdlCache.Images.Where(I => I.IsGalleryImage).Select(I => Copier.CopyFields(I, new SdlImage())).ToList();
        }

        public static void DeleteGalleryImages()
        {
            SdlCache.Images.RemoveAll(I => I.IsGalleryImage);
        }

        public static SdlImage Map(SPMS2CRS.SdlImage.ImageStruct pImage)
        {
            return new SdlImage { ImageID = pImage.TagID, Image = pImage.Image, BDCTagID = pImage.Tag2ID, IsMain = pImage.IsMain, IsGalleryImage = true };
        }
    }

    public class SdhReservation
    {
        public int ReservationID;
        public int CRSID = -1;
        public string WebResNumber;

        /// <summary>Clears the CRS ids of the reservations; an empty filter means all of them.</summary>
        public static void ResetCRSIDs(string pWhere)
        {
            foreach (var lReservation in SdlCache.Reservations)
                lReservation.CRSID = -1;
        }
    }

    public static class SRSInterface
    {
        /// <summary>Sends each reservation without a CRS id to the CRS and keeps the id it gives.</summary>
        public static void ResendSRSReservations()
        {
            foreach (var lReservation in SdlCache.Reservations.Where(R => R.CRSID <= 0))
                lReservation.CRSID = SdlCache.PMS2WEB.UploadReservation(SdlCache.ActiveVenue.VenueID, lReservation.ReservationID, lReservation.WebResNumber);
        }
    }

    public static class SdlExtensions
    {
        public static Bitmap Base64StringToBitmap(this string pBase64)
        {
            if (string.IsNullOrEmpty(pBase64))
                return null;
            using (var lStream = new MemoryStream(Convert.FromBase64String(pBase64)))
            using (var lBitmap = new Bitmap(lStream))
            {
                return new Bitmap(lBitmap);
            }
        }

        public static string ToBase64String(this Image pImage)
        {
            if (pImage == null)
                return null;
            using (var lStream = new MemoryStream())
            {
                pImage.Save(lStream, ImageFormat.Png);
                return Convert.ToBase64String(lStream.ToArray());
            }
        }

        public static string ToHtmlColor(this Color pColor)
        {
            return ColorTranslator.ToHtml(pColor);
        }
    }
}
