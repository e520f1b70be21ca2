/*
 * Lists a venue's accommodation products for one sales channel and pushes the chosen ones to the
 * web side over the PMS2WEB calls, which exchange BinaryFormatter byte payloads.
 * GetVenueChannelRooms and UploadRoomsToChannel each re-download the venue's web rooms and room
 * types into the instance caches first, and isRoomOnOtherProperty and uploadRoomType read those
 * caches afterwards. An upload runs in order: delete web rooms of inactive products and upload
 * room types and room info, then re-download rooms, link or unlink each row and reset
 * availability. Most methods log any exception and rethrow it wrapped with a short message.
 */
using SBase;
using SdlUtils;
using SdlUtils.Structs;
using SPMS2CRS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Enums = SdlUtils.Enums;
using SdlImage = SdlUtils.SdlImage;
using VenueChannelInfo = SPMS2CRS.VenueChannelInfo;
using static ChannelManagement.ChannelManagementStructs;

namespace ChannelManagement
{
	/// <summary>
	/// Each instance is bound to one venue, channel and channel property; the static members take
	/// their venue and channel as arguments instead.
	/// </summary>
	public class Rooms
	{
		#region - Private -
		/// <summary>
		/// The venue's channel entry whose channel ID matches; later code reads its mChannel for
		/// the channel ID, name and OwnWebsiteChannel flag.
		/// </summary>
		private VenueChannelInfo mVenueChannelInfo;
		/// <summary>
		/// mChannelPropertyID is compared with the ChannelPropertyID on links and room types to
		/// tell this property's rooms from another property's; GetRoomTypesFromWeb builds an
		/// instance with -1 here.
		/// </summary>
		private int mVenueID, mChannelID, mChannelPropertyID;
		/// <summary>
		/// Not filled by the constructor; both public instance methods download it before use.
		/// </summary>
		private List<SdlRoom> mWebRooms;
		/// <summary>
		/// Each entry's ChannelPropertyID is filled from the channel links by GetRoomTypesFromWeb.
		/// </summary>
		private List<SdlRoomType> mWebRoomTypes;

        #endregion

        public Rooms(int pVenueID, int pChannelID, int pChannelPropertyID)
		{
			mVenueChannelInfo = VenueChannels.GetVenueChannels(pVenueID).FirstOrDefault(C => C.mChannel.ChannelID == pChannelID);
			mVenueID = pVenueID;
			mChannelID = pChannelID;
			mChannelPropertyID = pChannelPropertyID;
		}

		/// <summary>
		/// Builds one RoomsSetup row per active, visible product of each qualifying accommodation
		/// type; when mChannel is null the list comes back empty.
		/// </summary>
		public List<RoomsSetup> GetVenueChannelRooms()
		{
			List<RoomsSetup> mRoomsSetup = new List<RoomsSetup>();
			try
			{
				if (mVenueChannelInfo.mChannel != null)
				{
					mWebRooms = GetRoomsFromWeb(mVenueID);
					mWebRoomTypes = GetRoomTypesFromWeb(mVenueID, mVenueChannelInfo.mChannel.ChannelID);

					// Can be null when the download fails; the Booking check and the Uploaded flag
					// both allow for that.
					var mChannelRooms = GetChannelRoomsLinkedToChannel();

					if (SdlCache.ProductTypes != null && SdlCache.Products != null)
					{
						foreach (var T in SdlCache.ProductTypes)
						{
							// Non-24-hour types are offered only on the own website channel; for
							// example Is24Hours false with OwnWebsiteChannel false skips the type,
							// while 24-hour types pass on any channel.
							if (T.IsActive &&
								T.ProductTypeType == Enums.ProductTypeTypes.Accommodation &&
								((!T.Is24Hours && mVenueChannelInfo.mChannel.OwnWebsiteChannel) || T.Is24Hours)
							)
							{
								// On the Booking channel a type is hidden when a linked room of
								// that type belongs to another positive property ID; with
								// mChannelPropertyID 5, a link with ChannelPropertyID 7 hides the
								// type, while links with 0 or 5 do not.
								if (mVenueChannelInfo.mChannel.ChannelID != (int)Enums.WebChannels.Booking ||
									SdlCache.ListIsNullOrEmpty(mChannelRooms) ||
									!mChannelRooms.Any(U => U.ChannelPropertyID > 0 && U.ChannelPropertyID != mChannelPropertyID && SdlCache.GetProductTypeID(U.ProductID) == T.ProductTypeID))
								{
									// Only used to set IsDorm on each row of this type.
									SdlRoomType mWebRoomType = SdlCache.ListIsNullOrEmpty(mWebRoomTypes) ? null : mWebRoomTypes.FirstOrDefault(R => R.ProductTypeID == T.ProductTypeID);
									foreach (SdhProduct P in SdlCache.Products)
									{
										if (P.IsActive && P.ProductTypeID == T.ProductTypeID && !P.IsHidden)
										{
											// For Expedia and Booking a product counts as uploaded
											// only if its link is for this property; on other
											// channels any link for the product counts.
											var mCheckPropertyID = mVenueChannelInfo.mChannel.ChannelID == (int)Enums.WebChannels.Expedia || mVenueChannelInfo.mChannel.ChannelID == (int)Enums.WebChannels.Booking;
											mRoomsSetup.Add(new RoomsSetup()
											{
												ProductID = P.ProductID,
												ProductTypeID = P.ProductTypeID,
												ProductName = P.Name,
												ProductTypeName = T.Name,
												Uploaded = mChannelRooms != null && mChannelRooms.Any(U => U.ProductID == P.ProductID && (mCheckPropertyID ? U.ChannelPropertyID == mChannelPropertyID : true)),
												IsDorm = mWebRoomType != null && mWebRoomType.IsDorm
											});
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex) { Utils.WriteLog(ex); throw new Exception("Could not Get Venue Channel Rooms", ex); }

			return mRoomsSetup;
		}

		/// <summary>
		/// Returns a ResponseStruct; the first failed web call sets Result false with a message and
		/// stops the remaining loops and later phases.
		/// </summary>
		public ResponseStruct UploadRoomsToChannel(List<RoomsSetup> pData, int pActiveUserID)
		{
			var mResult = new ResponseStruct() { Result = true, MessageText = "Details uploaded successfully !" };
			var mSuccess = true;

			try
			{
				var mRoomID = -1;
				SdlRoom mWebRoom;
				// Holds the product types already sent in this call so each room type is uploaded
				// at most once.
				List<int> mProdTypes = new List<int>();

				// The caches are refreshed here so room IDs and property ownership reflect the
				// current web state.
				mWebRooms = GetRoomsFromWeb(mVenueID);
				mWebRoomTypes = GetRoomTypesFromWeb(mVenueID, mVenueChannelInfo.mChannel.ChannelID);

				foreach (RoomsSetup D in pData)
				{
					// Every cached product is scanned for each row, so the inactive-product
					// deletion below is evaluated once per row of pData.
					foreach (var P in SdlCache.Products)
					{
						// Reset per product so a room ID found for an earlier product is not
						// reused.
						mRoomID = -1;
						if (SdlCache.IsAccommodation(P.ProductID))
						{
							if (!P.IsActive)
							{
								//remove room 
								var mRoom = mWebRooms.FirstOrDefault(R => R.ProductID == P.ProductID);
								// A web room is deleted only when one exists for the product and
								// its type is not owned by another property.
								if (mRoom != null && mRoom.ProductID > 0)
								{
									if (isRoomOnOtherProperty(mRoom.ProductTypeID))
									{
										mRoomID = -1;
									}
									else
									{
										mRoomID = mRoom.RoomID;
									}
								}

								if (mRoomID > 0)
								{
									if (!SdlCache.PMS2WEB.DeleteVenueRoom(mRoomID, mVenueID))
									{
										mResult = new ResponseStruct { Result = false, MessageText = "Could not upload rooms, Failed at removing Room " + P.Name + ", please try again !" };
										mSuccess = false;
									}
								}
							}

							if (D.ProductID == P.ProductID)
							{
								// Room types are uploaded only for channels that are not the own
								// website, Booking or Expedia; an existing web type is updated,
								// otherwise a new one is sent.
								if (!mVenueChannelInfo.mChannel.OwnWebsiteChannel &&
									mVenueChannelInfo.mChannel.ChannelID != (int)Enums.WebChannels.Booking &&
									mVenueChannelInfo.mChannel.ChannelID != (int)Enums.WebChannels.Expedia &&
									!mProdTypes.Contains(P.ProductTypeID))
								{
									if (mWebRoomTypes.Any(R => R.ProductTypeID == P.ProductTypeID))
									{
										var mResponseStruct = uploadRoomType(true, P.ProductTypeID);
										mResult = mResponseStruct;
										mSuccess = mResponseStruct.Result;
									}
									else
									{
										var mResponseStruct = uploadRoomType(false, P.ProductTypeID);
										mResult = mResponseStruct;
										mSuccess = mResponseStruct.Result;
									}
									mProdTypes.Add(P.ProductTypeID);
								}

								// A failed room type upload leaves mSuccess false, so the room
								// itself is skipped and the loops break.
								if (mSuccess)
								{
									mWebRoom = new SdlRoom();

									var mRoom = mWebRooms.FirstOrDefault(R => R.ProductID == P.ProductID);
									if (mRoom != null && mRoom.ProductID > 0)
									{
										if (isRoomOnOtherProperty(mRoom.ProductTypeID))
										{
											mRoomID = -1;
										}
										else
										{
											mRoomID = mRoom.RoomID;
										}
									}

									// Stays -1 when the product has no web room or its type
									// belongs to another property.
									mWebRoom.RoomID = mRoomID;
									mWebRoom.DispSequence = P.DisplaySequence;
									mWebRoom.ProductID = P.ProductID;
									mWebRoom.ProductTypeID = P.ProductTypeID;
									mWebRoom.ProductName = P.Name;
									mWebRoom.Description = P.Description;
									mWebRoom.VenueID = mVenueID;

									// The room is passed to UploadRoomInfo as a BinaryFormatter
									// byte array.
									byte[] funcDataParameter;
									using (MemoryStream stream = new MemoryStream())
									{
										System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
										bf.Serialize(stream, mWebRoom);
										funcDataParameter = stream.ToArray();
									}

									if (!SdlCache.PMS2WEB.UploadRoomInfo(funcDataParameter))
									{
										mResult = new ResponseStruct { Result = false, MessageText = "Could not upload rooms, Failed at Uploading Room " + mWebRoom.ProductName + ", please try again !" };
										mSuccess = false;
									}
								}
							}

							// Leaves the product loop on failure; the check after it leaves the
							// row loop.
							if (!mSuccess)
							{
								break;
							}
						}
					}
					if (!mSuccess)
						break;
				}

				if (mSuccess)
				{
					// Downloaded again so rooms created above now have their RoomIDs for linking.
					mWebRooms = GetRoomsFromWeb(mVenueID);

					var mChannelID = mVenueChannelInfo.mChannel.ChannelID;
					mProdTypes = new List<int>();

					foreach (var D in pData)
					{
						mRoomID = -1;
						// Rows marked Uploaded are linked to the channel; the others have their
						// web room removed from the channel when a usable room ID exists.
						if (D.Uploaded)
						{
							var mRoom = mWebRooms.FirstOrDefault(R => R.ProductID == D.ProductID);
							if (mRoom != null && mRoom.ProductID > 0)
							{
								if (isRoomOnOtherProperty(mRoom.ProductTypeID))
								{
									mRoomID = -1;
								}
								else
								{
									mRoomID = mRoom.RoomID;
								}
							}

							// mRoomID can still be -1 here when no usable web room was found.
							if (!SdlCache.PMS2WEB.LinkRoomToChannel1(mVenueID, mChannelID, mChannelPropertyID, mRoomID, D.ProductID))
							{
								mResult = new ResponseStruct { Result = false, MessageText = "Could not upload rooms for " + mVenueChannelInfo.mChannel.Name + ", please try again !" };
								mSuccess = false;
							}
						}
						else
						{
							if (D.ProductID > 0)
							{
								var mRoom = mWebRooms.FirstOrDefault(R => R.ProductID == D.ProductID);
								if (mRoom != null && mRoom.ProductID > 0)
								{
									if (isRoomOnOtherProperty(mRoom.ProductTypeID))
									{
										mRoomID = -1;
									}
									else
									{
										mRoomID = mRoom.RoomID;
									}
								}

								if (mRoomID > 0)
								{
									SdlCache.PMS2WEB.RemoveWebRoomsFromChannel(mVenueID, mChannelID, mRoomID, false, false);
								}
							}
						}
						if (!mSuccess)
						{
							break;
						}

						// Availability is reset once per product type, using the first row of that
						// type; for example products 10 and 11 of type 3 reset only through
						// product 10.
						if (!mVenueChannelInfo.mChannel.OwnWebsiteChannel)
						{
							var mProdID = SdlCache.GetProductTypeID(D.ProductID);
							if (!mProdTypes.Contains(mProdID))
							{
								SdlCache.PMS2WEB.ResetAvailabilityNew(mVenueID, mChannelID, D.ProductID);
								mProdTypes.Add(mProdID);
							}
						}

					}
				}

				if (mSuccess)
				{
					SdlActivityLog.AddActivity("User successfully uploaded Venue Room details (Internet)", Enums.ActivityCategory.VenueSetup, -1, pActiveUserID);
					// A successful uploadRoomType result carries no MessageText and may be in
					// mResult, so the standard success text is restored for these channels.
					if (!mVenueChannelInfo.mChannel.OwnWebsiteChannel && mVenueChannelInfo.mChannel.ChannelID != (int)Enums.WebChannels.Booking)
						mResult = new ResponseStruct { Result = true, MessageText = "Details uploaded successfully !" };
				}
			}
			catch (Exception ex) { Utils.WriteLog(ex); throw new Exception("Could not Upload Rooms To Channel", ex); }
			return mResult;
		}

		/// <summary>
		/// Removes the web rooms of a venue, channel and property in one call; pMessage is set by
		/// that call.
		/// </summary>
		public static bool RemoveRoomsFromChannel(int pVenueID, int pChannelID, int pChannelPropertyID, out string pMessage)
		{
			pMessage = string.Empty;
			try
			{
				return SdlCache.PMS2WEB.RemoveWebRoomsFromChannel1(pVenueID, pChannelID, pChannelPropertyID, out pMessage);
			}
			catch (Exception ex) { Utils.WriteLog(ex); throw new Exception("Could not remove rooms from channel", ex); }
		}

		/// <summary>
		/// Meaningful only on Booking and Expedia; the first cached room type with the given ID
		/// decides, so with mChannelPropertyID 5 a type with ChannelPropertyID 7 gives true, while
		/// 0 or 5 gives false. Needs mWebRoomTypes loaded first, otherwise it returns false.
		/// </summary>
		private bool isRoomOnOtherProperty(int pProdTypeID)
		{
			if (mVenueChannelInfo.mChannel.ChannelID != (int)Enums.WebChannels.Booking &&
				mVenueChannelInfo.mChannel.ChannelID != (int)Enums.WebChannels.Expedia)
			{
				return false;
			}

			if (mWebRoomTypes != null)
			{
				foreach (SdlRoomType T in mWebRoomTypes)
				{
					if (T.ProductTypeID == pProdTypeID)
					{
						return T.ChannelPropertyID > 0 && T.ChannelPropertyID != mChannelPropertyID;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Returns an empty list when the download reports failure; the payload is read with
		/// CrsTypesBinder as the binder.
		/// </summary>
		public static List<SdlRoom> GetRoomsFromWeb(int pVenueID)
		{
			SdlRoom[] mExistingRooms = null;
			try
			{
				byte[] funcDataResult = null;
				if (SdlCache.PMS2WEB.DownloadRooms(pVenueID, out funcDataResult))
				{
					using (MemoryStream stream = new MemoryStream(funcDataResult))
					{
						System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new CrsTypesBinder() };
						mExistingRooms = (SdlRoom[])bf.Deserialize(stream);
					}
				}
			}
			catch (Exception ex) { Utils.WriteLog(ex); throw new Exception("Could not Get Rooms from web", ex); }

			if (mExistingRooms != null)
			{
				return mExistingRooms.ToList<SdlRoom>();
			}
			else
			{
				return new List<SdlRoom>();
			}
		}

		/// <summary>
		/// Downloads all room types of the venue with -1 as the channel argument, then stamps each
		/// type with the ChannelPropertyID of the first channel link whose product has that type.
		/// </summary>
		public static List<SdlRoomType> GetRoomTypesFromWeb(int pVenueID, int pChannelID)
		{
			SdlRoomType[] webRoomTypes = null;
			try
			{
				byte[] funcDataResult = null;
				if (SdlCache.PMS2WEB.DownloadChannelRoomTypes(pVenueID, -1, out funcDataResult))
				{
					using (MemoryStream stream = new MemoryStream(funcDataResult))
					{
						System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new CrsTypesBinder() };
						webRoomTypes = (SdlRoomType[])bf.Deserialize(stream);
					}
				}
				if (webRoomTypes != null && webRoomTypes.Length > 0)
				{
					// Property -1 is enough here because GetChannelRoomsLinkedToChannel uses only
					// the venue and channel IDs.
					var mRooms = new Rooms(pVenueID, pChannelID, -1);
					var mChannelRooms = mRooms.GetChannelRoomsLinkedToChannel() ?? new List<SdlRoom.ChannelRooms>();
					for (int i = 0; i < webRoomTypes.Length; i++)
					{
						var mChannelRoom = mChannelRooms.Find(R => webRoomTypes[i].ProductTypeID == SdlCache.GetProductTypeID(R.ProductID));
						webRoomTypes[i].ChannelPropertyID = mChannelRoom.ChannelPropertyID;
					}
				}
			}
			catch (Exception ex) { Utils.WriteLog(ex); throw new Exception("Could not Get Room types from web", ex); }
			if (webRoomTypes != null) return webRoomTypes.ToList<SdlRoomType>();
			return new List<SdlRoomType>();
		}

		/// <summary>
		/// Maps the downloaded room types to WebRoomType through WebRoomType.Map, in the same
		/// order.
		/// </summary>
		public static List<ChannelManagement.Classes.WebRoomType> GetWebRoomTypes(int pVenueID, int pChannelID)
		{
			var mWebRoomTypes = GetRoomTypesFromWeb(pVenueID, pChannelID);
			var mRoomType = new List<ChannelManagement.Classes.WebRoomType>();
			if (!SdlCache.ListIsNullOrEmpty(mWebRoomTypes))
			{
				for (int i = 0; i < mWebRoomTypes.Count; i++)
				{
					mRoomType.Add(Classes.WebRoomType.Map(mWebRoomTypes[i]));
				}
			}
			return mRoomType;
		}

		/// <summary>
		/// Maps the policies, wraps them with the venue ID and the pToBookingCom flag in a
		/// BDCUploadStruct and sends it serialized; this method has no catch, so exceptions reach
		/// the caller as thrown.
		/// </summary>
		public static bool UploadPolicySetups(List<Classes.WebRoomType.PolicySetup> pPolicies, bool pToBookingCom, int pVenueID, int pChannelPropertyID, out string pMessage)
		{
			pMessage = string.Empty;
			var mPolicies = new List<SdlRoomType.PolicySetup>();
			if (!SdlCache.ListIsNullOrEmpty(pPolicies))
			{
				for (int i = 0; i < pPolicies.Count; i++)
				{
					mPolicies.Add(Classes.WebRoomType.PolicySetup.Map(pPolicies[i]));
				}
			}

			var mStruct = new SdlDB.BDCUploadStruct { VenueID = pVenueID, UploadInfoToBookingCom = pToBookingCom, RoomTypeRateSetup = mPolicies };
			
			byte[] funcDataParameter = null;
			using (MemoryStream stream = new MemoryStream())
			{
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				bf.Serialize(stream, mStruct);
				funcDataParameter = stream.ToArray();
			}

			return SdlCache.PMS2WEB.UploadPolicySetups1(funcDataParameter, pChannelPropertyID, out pMessage);
		}

		/// <summary>
		/// Returns one entry per active accommodation type; an image ID of zero or less leaves that
		/// image slot null.
		/// </summary>
		public static List<RoomTypeImageStruct> GetRoomTypeImages()
		{
			var mRoomTypes = new List<RoomTypeImageStruct>();
			try
			{
				foreach (SdhProductType T in SdlCache.ProductTypes)
				{
					if (T.IsActive && T.ProductTypeType == Enums.ProductTypeTypes.Accommodation)
					{
						var mImage1 = T.Image1ID > 0 ? new SdlImage(T.Image1ID) : null;
						var mImage2 = T.Image2ID > 0 ? new SdlImage(T.Image2ID) : null;
						var mImage3 = T.Image3ID > 0 ? new SdlImage(T.Image3ID) : null;
						var mImage4 = T.Image4ID > 0 ? new SdlImage(T.Image4ID) : null;

						mRoomTypes.Add(new RoomTypeImageStruct()
						{
							ProductTypeID = T.ProductTypeID,
							Image1 = mImage1,
							Image2 = mImage2,
							Image3 = mImage3,
							Image4 = mImage4
						});
					}
				}
			}
			catch (Exception ex) { Utils.WriteLog(ex); throw new Exception("Could not load Room types images", ex); }
			return mRoomTypes;
		}

		/// <summary>
		/// Returns the facilities sorted by Description, or an empty list when the download reports
		/// failure.
		/// </summary>
		public static List<SdlRoomType.RoomTypeFacility> GetAllRoomTypeFacilities()
		{
			var mResult = new List<SdlRoomType.RoomTypeFacility>();

			try
			{
				byte[] funcDataResult = null;
				if (SdlCache.PMS2WEB.GetAllRoomTypeFacilities(out funcDataResult))
				{
					MemoryStream stream = new MemoryStream(funcDataResult);

					System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new CrsTypesBinder() };
					mResult = (List<SdlRoomType.RoomTypeFacility>)bf.Deserialize(stream);
					stream.Close();

					if (mResult != null && mResult.Count > 0)
					{
						mResult = mResult.OrderBy(F => F.Description).ToList<SdlRoomType.RoomTypeFacility>();
					}
				}
			}
			catch (Exception ex) { Utils.WriteLog(ex); throw new Exception("Could not load Room types images", ex); }

			return mResult;
		}

		/// <summary>
		/// Looks the type up among all venue room types with channel -1; if no type has the ID,
		/// First throws and the catch rethrows it wrapped.
		/// </summary>
		public static InternetRoomTypeDetails GetInternetRoomTypeDetails(int pVenueID, int pProductTypeID)
		{
			var mDetails = new InternetRoomTypeDetails();
			SdlRoomType mRoomType = new SdlRoomType();
			try
			{
				mRoomType = GetRoomTypesFromWeb(pVenueID, -1).First(RT => RT.ProductTypeID == pProductTypeID);
				mDetails = new InternetRoomTypeDetails()
				{
					ProductTypeID = mRoomType.ProductTypeID,
					Name = mRoomType.ProductTypeName,
					Description = mRoomType.ProductTypeDescription,
					Smoking = mRoomType.Smoking,
					FloorSize = mRoomType.FloorSize,
					BookingComRoomTypeID = mRoomType.BookingComRoomTypeID,
					BedSetups = mRoomType.BedSetups,
					ChildPolicy = mRoomType.ChildPolicy,
					Facilities = mRoomType.Facilities
				};
			}
			catch (Exception ex) { Utils.WriteLog(ex); throw new Exception("Could not load Room types images", ex); }

			return mDetails;
		}

		/// <summary>
		/// Returns null when the download reports failure.
		/// </summary>
		private List<int> getRoomsLinkedToChannelProductIds()
		{
			List<int> mRoomIDs = null;
			try
			{
				byte[] funcDataResult = null;
				if (SdlCache.PMS2WEB.GetWebRoomProductIdsLinkedToChannel(mVenueID, mChannelID, out funcDataResult))
				{
					using (MemoryStream stream = new MemoryStream(funcDataResult))
					{
						System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new CrsTypesBinder() };
						mRoomIDs = (List<int>)bf.Deserialize(stream);
					}
				}
			}
			catch (Exception ex) { Utils.WriteLog(ex); throw new Exception("Could not Get Rooms Linked To Channel ProductIds", ex); }

			return mRoomIDs;
		}

		/// <summary>
		/// Returns null when the download reports failure; callers treat null as having no links.
		/// </summary>
		private List<SdlRoom.ChannelRooms> GetChannelRoomsLinkedToChannel()
		{
			List<SdlRoom.ChannelRooms> mRooms = null;
			try
			{
				byte[] funcDataResult = null;
				if (SdlCache.PMS2WEB.GetChannelRoomsLinkedToChannel(mVenueID, mChannelID, out funcDataResult))
				{
					using (MemoryStream stream = new MemoryStream(funcDataResult))
					{
						System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new CrsTypesBinder() };
						mRooms = (List<SdlRoom.ChannelRooms>)bf.Deserialize(stream);
					}
				}
			}
			catch (Exception ex) { Utils.WriteLog(ex); throw new Exception("Could not Get Rooms Linked To Channel ProductIds", ex); }

			return mRooms;
		}

		/// <summary>
		/// Builds the room type from cached names and max pax and sends it for this property; when
		/// updating, it copies RoomTypeID, IsDorm and the channel names from the cached web type.
		/// The success result has no MessageText.
		/// </summary>
		private ResponseStruct uploadRoomType(bool pUpdate, int pProductTypeID)
		{
			var mResult = new ResponseStruct() { Result = true };

			var mRoomType = new SdlRoomType();
			mRoomType.VenueID = mVenueID;
			mRoomType.ProductTypeID = pProductTypeID;
			mRoomType.ProductTypeName = SdhProductTypes.getName(pProductTypeID);
			mRoomType.MaxPax = SdlCache.GetMaxPax(pProductTypeID);
			mRoomType.ChannelPropertyID = mChannelPropertyID;
			if (pUpdate)
			{
				var mWebRoomType = mWebRoomTypes.FirstOrDefault(R => R.ProductTypeID == pProductTypeID);
				// needed for booking.com
				mRoomType.RoomTypeID = mWebRoomType != null && mWebRoomType.ProductTypeID > 0 ? mWebRoomType.RoomTypeID : -1;
				mRoomType.IsDorm = mWebRoomType != null && mWebRoomType.ProductTypeID > 0 ? mWebRoomType.IsDorm : false;
				mRoomType.BookingComName = mWebRoomType.BookingComName;
				mRoomType.AirBNBCategory = mWebRoomType.AirBNBCategory;
				mRoomType.AirBNBName = mWebRoomType.AirBNBName;
			}

			// Nothing is sent for a product type ID of zero or less, and the result stays
			// successful.
			if (mRoomType.ProductTypeID > 0)
			{
				byte[] funcDataParameter = null;
				using (MemoryStream stream = new MemoryStream())
				{
					System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
					bf.Serialize(stream, mRoomType);
					funcDataParameter = stream.ToArray();
				}

				if (!SdlCache.PMS2WEB.UploadRoomTypeInfoFromChannel(funcDataParameter))
				{
					mResult = new ResponseStruct { Result = false, MessageText = "Could not upload room type, Failed while uploading room type - " + mRoomType.ProductTypeName + ", please try again !" };
				}
			}
			return mResult;
		}
	}
}
