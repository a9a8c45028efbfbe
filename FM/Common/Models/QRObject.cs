/*
 * Parses scanned QR code text into a room or building-part object and exposes display text for it.
 * Parse chooses the format: text containing "|?" is read as version 1, otherwise "||"-separated
 * text whose first field is "v2" is read as version 2. Any other text, an unsupported object type
 * or any exception during parsing yields null. Setting BuildingMasterId looks the building up in
 * BuildingCache, and the version 2 detail text depends on that lookup. A parsed object can then be
 * turned into a CommonQRObject or a HelpdeskObjectInfo.
 */
using System;
using Xamarin.Forms;
using FM.Service;
using System.Collections.Generic;
using Common.Utilities;
using FM.Common.Caching;

namespace FM.Common.Models
{
    public class QRObject
    {
        public String CustomerId { get; set; }

        public int QRCodeVersion { get; set; }

        public CalbedexFmObjectTypeEnum ObjectType { get; set; }

        public int MasterID { get; set; }

        private int _BuildingMasterId;

        public int BuildingMasterId
        {
            get
            {
                return _BuildingMasterId;
            }
            set
            {
                _BuildingMasterId = value;
                // The lookup runs on every set, so Building follows the ID; an ID of 0 or less, or
                // no cache instance, sets Building to null.
                Building = (BuildingMasterId > 0 && BuildingCache.Instance != null) ? BuildingCache.Instance.GetBuilding(BuildingMasterId) : null;
            }
        }
        public BuildingInfo Building { get; set; }

        public List<int> AvailableTopicMasterIds { get; set; }

        public int ClassificationMasterID { get; set; }

        public String ClassificationName { get; set; }
        public String AssetLabel { get; set; }

        public String RoomCategory { get; set; }
        public String RoomName { get; set; }

        public String CombinedPlacementText { get; set; }

        public String Title
        {
            get
            {
                // Room titles join only the non-empty parts, so category "Office" with an empty
                // name gives "Office"; building parts always join both fields with ", " even when
                // one is empty.
                if (ObjectType == CalbedexFmObjectTypeEnum.Room)
                {
                    var strs = new List<String>();

                    if (!String.IsNullOrEmpty(RoomCategory))
                        strs.Add(RoomCategory);

                    if (!String.IsNullOrEmpty(RoomName))
                        strs.Add(RoomName);
                    
                    return String.Join(", ", strs);
                }
                else if (ObjectType == CalbedexFmObjectTypeEnum.BP_BuildingPart)
                {
                    return this.ClassificationName + ", " + this.AssetLabel;
                }
                else
                {
                    return "";
                }
            }
        }
        public String Detail
        {
            get
            {
                // Version 1 shows the combined placement only for rooms; version 2 needs a
                // resolved Building, otherwise the detail is empty.
                if (QRCodeVersion == 1)
                {
                    if (ObjectType == CalbedexFmObjectTypeEnum.Room)
                        return L.T("Placement") + ": " + CombinedPlacementText;
                    else
                        return "";
                }
                else if (QRCodeVersion == 2 && Building != null)
                {
                    return L.T("Placement") + ": " + Building.Name + ", " + Building.LocationName + "\n" + L.T("Address") + ": " + Building.Address;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Built on first read and then reused, so later changes to the object's fields do not
        /// alter an already built description.
        /// </summary>
        private FormattedString _PrettyDescription;

        public FormattedString PrettyDescription
        {
            get
            {
                if (_PrettyDescription != null)
                    return _PrettyDescription;

				// For a version 1 object that is neither a room nor a building part the field
				// stays null, so every read rebuilds and returns null.
				if (QRCodeVersion == 1)
				{
					if (ObjectType == CalbedexFmObjectTypeEnum.Room)
					{
						_PrettyDescription = new FormattedString
						{
							Spans = {
								new Span { Text = RoomCategory + ", " + RoomName, FontAttributes = FontAttributes.Bold, FontSize = 20 },
								new Span { Text = "\n" + L.T("Placement") + ": " + CombinedPlacementText, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) }
							}
						};
					}
					else if (ObjectType == CalbedexFmObjectTypeEnum.BP_BuildingPart)
					{
						_PrettyDescription = new FormattedString
						{
							Spans = 
							{
								new Span { Text = this.ClassificationName + ", " + this.AssetLabel, FontAttributes = FontAttributes.Bold, FontSize = 20 }
							}
						};
					}
				}
				else if(QRCodeVersion == 2)
				{
					// In version 2 the bold title span is always added, with no text for object
					// types other than rooms and building parts.
					var titleSpan = new Span { FontAttributes = FontAttributes.Bold, FontSize = 20 };
					if (ObjectType == CalbedexFmObjectTypeEnum.Room)
					{
						titleSpan.Text = RoomCategory + ", " + RoomName;
					}

					if (ObjectType == CalbedexFmObjectTypeEnum.BP_BuildingPart)
					{
                        titleSpan.Text = this.ClassificationName + ", " + this.AssetLabel;
					}

					_PrettyDescription = new FormattedString();
					_PrettyDescription.Spans.Add(titleSpan);

					if (Building != null)
					{
						_PrettyDescription.Spans.Add(new Span 
						{ 
							Text = "\n" + L.T("Placement") + ": " + Building.Name + ", " + Building.LocationName + "\n" + L.T("Address") + ": " + Building.Address, 
							FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) 
						});
					}
				}

				return _PrettyDescription;
            }
        }

        public static QRObject Parse(string qrCode)
        {
            try
            {
                // The "|?" check runs first, so text containing it is never tried as version 2.
                if (qrCode.Contains("|?"))
                {
                    return ParseVersion1(qrCode);
                }
                else
                {
                    var parts = qrCode.Split(new[] { "||" }, StringSplitOptions.None);
                    // The first field must be "v" followed by the version number: "v2||..." gives
                    // "v2" and version 2. A non-numeric version throws and is caught below.
                    if (parts[0].StartsWith("v") && int.Parse(parts[0].Replace("v", "")) == 2)
                    {
                        return ParseVersion2(parts);
                    }
                }


                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only type, room category, classification and building are copied; master ID, room name
        /// and asset label are not.
        /// </summary>
        public CommonQRObject ToCommonQRObject()
        {
            return new CommonQRObject()
            {
                type = ObjectType,
                RoomCategory = RoomCategory,
                ClassificationMasterID = ClassificationMasterID,
                ClassificationName = ClassificationName,
                BuildingMasterId = BuildingMasterId
            };
        }

        /// <summary>
        /// Fields in order are version, customer ID, object type, master ID and building master ID
        /// (blank means 0), then type-specific data: rooms add category and name, building parts
        /// add classification ID, classification name and asset label. Missing fields throw
        /// IndexOutOfRangeException, which Parse turns into null.
        /// </summary>
        private static QRObject ParseVersion2(string[] parts)
        {
            var obj = new QRObject
            {
                QRCodeVersion = 2,
                CustomerId = parts[1],
                ObjectType = (CalbedexFmObjectTypeEnum)int.Parse(parts[2]),
                MasterID = int.Parse(parts[3]),
                BuildingMasterId = !string.IsNullOrWhiteSpace(parts[4]) ? int.Parse(parts[4]) : 0
            };

            switch (obj.ObjectType)
			{
    			case CalbedexFmObjectTypeEnum.Room:
                    obj.RoomCategory = parts[5];
                    obj.RoomName = parts[6];
					break;

                case CalbedexFmObjectTypeEnum.BP_BuildingPart:
                    obj.ClassificationMasterID = int.Parse(parts[5]);
                    obj.ClassificationName = parts[6];
                    obj.AssetLabel = parts[7];
                    break;

				default:
					return null;
			}

            return obj;
        }

        /// <summary>
        /// Field 0 is the customer ID, 1 the object type and 2 the master ID; rooms then use fields
        /// 3 to 6 and building parts fields 3 and 4. No building ID is read, so Building stays null
        /// for version 1.
        /// </summary>
        private static QRObject ParseVersion1(string qrCode)
        {
            var parts = qrCode.Split(new[] { "|?" }, StringSplitOptions.None);
            var objectType = (CalbedexFmObjectTypeEnum)int.Parse(parts[1]);
            var objectMasterID = int.Parse(parts[2]);

            var obj = new QRObject
            {
                QRCodeVersion = 1,
                CustomerId = parts[0],
                ObjectType = objectType,
                MasterID = objectMasterID
            };

            switch (objectType)
            {
                case CalbedexFmObjectTypeEnum.Room:
                    // Here the room name comes before the category, the reverse of the version 2
                    // order.
                    obj.RoomName = parts[5];
                    obj.RoomCategory = parts[6];
                    // The placement puts field 4 before field 3: fields "A" and "B" give "B, A".
                    obj.CombinedPlacementText = parts[4] + ", " + parts[3];
                    break;

                case CalbedexFmObjectTypeEnum.BP_BuildingPart:
                    var assetLabel = parts[3];
                    var typeName = parts[4];

                    obj.ClassificationName = typeName;
                    obj.AssetLabel = assetLabel;
                    break;

				default:
					return null;
            };

            return obj;
        }

        /// <summary>
        /// AvailableTopicMasterIds is copied as-is; neither parser sets it, so it is null unless
        /// assigned after parsing.
        /// </summary>
        public HelpdeskObjectInfo ToHelpdeskObjectInfo()
        {
            return new HelpdeskObjectInfo
            {
                ObjectType = ObjectType,
                MasterID = MasterID,
                BuildingMasterId = BuildingMasterId,
                AvailableTopicMasterIds = AvailableTopicMasterIds,
                ClassificationMasterID = ClassificationMasterID,
                ClassificationName = ClassificationName,
                AssetLabel = AssetLabel,
                RoomCategory = RoomCategory,
                RoomName = RoomName
            };
        }
    }
}
