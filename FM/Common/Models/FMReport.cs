/*
 * Plain data shapes for a report: an FMReport holds a number, title, optional color, footer and an
 * ordered list of group items. Each group item is a block of lines, an entry with headers, lines
 * and attachments, or a 2D or 2D/3D placement carrying positions, camera data and image URLs.
 * FMReportLine is the only type with behavior, converting a ViewReportLine into display text,
 * colors and link data.
 */
using System;
using System.Collections.Generic;
using Common.Converters;
using Common.Models;
using Common.Utilities;
using FM.Service;
using Xamarin.Forms;

namespace FM.Common.Models
{
    public class FMReport
    {
        public String Number;
        public String Title;
        public uint? Color;
        public String FooterText;
        /// <summary>
        /// Items are of mixed concrete types behind IFMReportGroupItem, so consumers have to check
        /// the type of each one.
        /// </summary>
        public List<IFMReportGroupItem> Groups;
    }

    public class FMReportBlock : IFMReportGroupItem
    {
        public String Title;
        public List<FMReportLine> ReportLines = new List<FMReportLine>();
        public List<FMReportLine> ActionList = new List<FMReportLine>();
    }

    public class FMReportEntry : IFMReportGroupItem
    {
        /// <summary>
        /// Defaults to Top formatting unless the creator sets another value.
        /// </summary>
        public RowFormatting Formatting = RowFormatting.Top;

        public String Header2;
        public String Header1;
        public List<FMReportLine> Lines;
        public List<FMReportAttachment> Attachments;
        public List<FMReportLine> ActionList = new List<FMReportLine>();

        public ViewBodyPartTypeEnum ViewBodyPartType { get; set; }
    }

    public class FMReportLine
    {
        /// <summary>
        /// True when key or value is longer than 35 characters; a null key or value counts as
        /// short, because the lifted comparison with null is false.
        /// </summary>
        public bool IsLongText => Key?.Length > 35 || Value?.Length > 35;
        public bool IsCreate;
        public bool IsLink;
        public String Key;
        public String Value;
        public List<int> MasterIDs;
        public String LinkValue;
        public ReportLineTypeEnum LineType;
        /// <summary>
        /// Defaults used by the parameterless constructor; the converting constructor may override
        /// both.
        /// </summary>
        public Color TextColor = DaluxUtil.CardValueColor;
        public Color PriorityColor = Color.Transparent;

        public FMReportLine() { }

        public FMReportLine(ViewReportLine input)
        {
            Key = input.Key;
            // A null, empty or whitespace-only value is replaced by the localized "Not defined"
            // text and drawn in the undefined-value color instead of the normal card color.
            if (!string.IsNullOrWhiteSpace(input.Value))
            {
                Value = input.Value;
            }
            else
            {
                Value = L.T("Not defined");
                TextColor = DaluxUtil.CardUndefinedValueColor;
            }

            IsLink = input.IsLink;
            LineType = input.LineType;
            MasterIDs = input.MasterIds;
            LinkValue = input.LinkValue;
            PriorityColor = Color.Transparent;

            // uint.MaxValue in the input means no priority color, leaving the line transparent;
            // any other value is converted to a color.
            if (input.PriorityColor != uint.MaxValue)
                PriorityColor = ColorConverter.UIntToColor(input.PriorityColor);
        }
    }
    
    public class FMReportLocation2D : IFMReportGroupItem
    {
        public string ImageNearURL;
        public string ImageFarURL;
        public int DrawingMasterID;
        public int BuildingMasterID;
        public int FloorMasterID;
        public double MapPositionX;
        public double MapPositionY;
        public bool HasAccess;
    }

    public class FMReportPlacement2D3D : IFMReportGroupItem
    {
        public int DrawingMasterID;
        public int BuildingMasterID;
        public int FloorMasterID;
        public string Image2DNearUrl;
        public string Image2DFarUrl;
        public double MapPositionX;
        public double MapPositionY;
        public string Image3DUrl;
        public double WorldPositionX;
        public double WorldPositionY;
        public double WorldPositionZ;
        public double ClickDirectionX;
        public double ClickDirectionY;
        public double ClickDirectionZ;
        public double CameraDirectionX;
        public double CameraDirectionY;
        public double CameraDirectionZ;
        public double YFov;
        public int ElementID;
        public bool HasAccess;
    }

    public class FMReportAttachment
    {
        public String Title;
        public String FileURL;
        public String ThumbnailURL;
        public String FileExtension;
    }
}
