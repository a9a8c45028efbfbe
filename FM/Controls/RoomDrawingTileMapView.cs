/*
 * Tile map view that shows a downloaded drawing, overlays room polygons for hit-testing and
 * highlighting, and places marker bitmaps and text signs on it. SetDrawing drives loading: it
 * fetches the drawing info, builds a DrawingTileProvider sized from the file's viewBox, centres
 * and zooms, then loads the rooms. Progress is reported through StatusTitle, StatusDetail, IsBusy
 * and CanRetry. Taps go through SelectedRoom, which can store the picked position in Selection and
 * highlights the room under it. Selection must be set before SetDrawing or GetRooms is called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using BimServer.Rendering.BitmapFont;
using Common.Caching;
using Common.Controls;
using Common.Overlay;
using Common.Resources;
using Common.Utilities;
using FM.Service;
using FMApp.DependencyServices;
using RalsaRo.Geometry2D;
using TileEngine.TileProvider;
using Xamarin.Forms;

namespace FM.Controls
{
    public class RoomDrawingTileMapView : TileMapView
    {
        /// <summary>
        /// Unselected rooms are filled with RoomColor and the selected room with SelectedRoomColor;
        /// SpotSize is both the width and the height of each marker bitmap.
        /// </summary>
        const uint RoomColor = 0x00000000, SelectedRoomColor = 0x6600A0E0;
        const double SpotSize = 28;

        /// <summary>
        /// Room overlays are keyed by room master ID and marker overlays are kept one per resource
        /// type. Sign overlays are kept one per textOnly value, so there are at most two sign
        /// layers.
        /// </summary>
        readonly Dictionary<int, PolygonOverlayElement> rooms = new Dictionary<int, PolygonOverlayElement>();
        readonly Dictionary<ResourceManager.Type, BitmapOverlayElement> spots = new Dictionary<ResourceManager.Type, BitmapOverlayElement>();
        readonly Dictionary<bool, TextSignOverlayElement> signs = new Dictionary<bool, TextSignOverlayElement>();
        int? selectedRoomMasterID;

        public event EventHandler TileRenderInitialized;
        public event EventHandler StatusChanged;
        public event EventHandler<Color> PreferredStatusBackgroundChanged;

        public BimSelection Selection { get; set; }

        public bool SelectablePosition { get; set; }

        public string StatusTitle { get; private set; }

        public string StatusDetail { get; private set; }

        public bool IsBusy { get; private set; }

        public bool CanRetry { get; private set; }

        public int? SelectedRoomMasterID
        {
            get => selectedRoomMasterID;
            // Recolours every room so that only the one whose key matches is highlighted; a null
            // or unknown ID leaves all rooms unselected.
            set
            {
                selectedRoomMasterID = value;
                foreach (var room in rooms)
                {
                    room.Value.Color = room.Key == value ? SelectedRoomColor : RoomColor;
                }
                RequestRefresh();
            }
        }

        public static async Task<TileProviderBase> CreateProvider(DrawingInfo drawingInfo)
        {
            // Uses the cached local file when there is one and downloads it otherwise; a failed
            // download gives a null path, which raises an exception.
            var path = DataCache.Instance.Contains(drawingInfo.URL)
                ? DataCache.Instance.GetLocalFilePath(drawingInfo.URL)
                : (await DataCache.Instance.DownloadAndAddAsync(drawingInfo.URL))?.LocalPath;
            if (path == null)
            {
                throw new InvalidOperationException("The drawing could not be downloaded: " + drawingInfo.URL);
            }

            // The viewBox holds four space-separated numbers (min-x, min-y, width, height), parsed
            // with the invariant culture; "0 0 800 600" yields an 800 by 600 provider.
            var viewBox = XElement.Load(path).Attribute("viewBox").Value.Split(' ').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToList();
            return new DrawingTileProvider(viewBox[2], viewBox[3]);
        }

        public async void SetDrawing(int drawingMasterID, bool positionSelectable)
        {
            SelectablePosition = positionSelectable;
            // Marks the view busy before the first await. Because the method is async void, errors
            // are handled in the catch below, which reports them and offers a retry.
            SetStatus(null, null, true, false);
            try
            {
                Selection.DrawingInfo = await WS.S.GetDrawingInfoAsync(drawingMasterID);
                var provider = (DrawingTileProvider)await CreateProvider(Selection.DrawingInfo);
                TileProvider = provider;
                // Centres on a previously chosen position if there is one, or else on the middle
                // of the drawing, for example (400, 300) for an 800 by 600 drawing.
                Center = Selection.MapPosition ?? new Double2(provider.Width, provider.Height) / 2;
                var zoom = DefaultZoomLevel();
                // A NaN zoom from DefaultZoomLevel leaves the current zoom as it is.
                if (!double.IsNaN(zoom))
                {
                    ZoomLevel = zoom;
                }
                SetRooms((await WS.S.GetRoomPolygonMeshAsync(drawingMasterID)).roomPolygons, SelectedRoomMasterID);
                ShowSelectedPosition();
                SetStatus(null, null, false, false);
                TileRenderInitialized?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                DaluxUtil.ReportError(e);
                SetStatus(CalbedexUtil.GetErrorText(), L.T("The drawing could not be loaded."), false, true);
            }
        }

        void SetStatus(string title, string detail, bool busy, bool canRetry)
        {
            StatusTitle = title;
            StatusDetail = detail;
            IsBusy = busy;
            CanRetry = canRetry;
            // The background is transparent while there is no title and white while a message is
            // shown. StatusChanged is raised last, so listeners read all four values already
            // updated.
            PreferredStatusBackgroundChanged?.Invoke(this, title == null ? Color.Transparent : Color.White);
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SetRooms(List<RoomPolygonMesh> roomPolygons, int? selectedRoomMasterID)
        {
            foreach (var room in rooms.Values)
            {
                tileRender.RemoveOverlayElement(room);
            }
            rooms.Clear();

            // A null list just clears the rooms. Points hold three values per vertex, of which
            // only the first two are used, and each run of three indices forms a triangle: index 2
            // reads points[6] and points[7].
            foreach (var room in roomPolygons ?? new List<RoomPolygonMesh>())
            {
                var triangles = room.indices.Select(i => new Double2(room.points[3 * i], room.points[3 * i + 1])).ToList();
                var polygon = new PolygonOverlayElement(TileProvider, triangles) { ScaleWithZoom = true };
                rooms[room.roomMasterID] = polygon;
                AddOverlayElement(polygon);
            }

            // Reapplied after the new polygons exist so that their colours reflect the selection.
            SelectedRoomMasterID = selectedRoomMasterID;
        }

        public async void GetRooms()
        {
            try
            {
                // Reloads the rooms for the drawing that SetDrawing already set and keeps the
                // current selection; failures are only reported.
                SetRooms((await WS.S.GetRoomPolygonMeshAsync(Selection.DrawingInfo.DrawingMasterID)).roomPolygons, SelectedRoomMasterID);
            }
            catch (Exception e)
            {
                DaluxUtil.ReportError(e);
            }
        }

        public int? SelectedRoomFromMapPosition(Double2 mapPosition)
        {
            // Each room's points are read as consecutive triangles, and the first room with a
            // triangle that contains the position wins. With no hit the result is null, which also
            // clears the selection.
            var room = rooms.Where(r => Enumerable.Range(0, r.Value.Points.Count / 3)
                .Any(t => Tools2D.PointPolygonIntersection(mapPosition, r.Value.Points.GetRange(3 * t, 3))))
                .Select(r => (int?)r.Key).FirstOrDefault();
            SelectedRoomMasterID = room;
            return room;
        }

        public int? SelectedRoom(Point tapPoint)
        {
            var mapPosition = PixelToMapSpace(tapPoint);
            // The tapped position is stored and marked only when positions are selectable, but
            // room selection runs in both cases.
            if (SelectablePosition)
            {
                Selection.MapPosition = mapPosition;
                ShowSelectedPosition();
            }
            return SelectedRoomFromMapPosition(mapPosition);
        }

        void ShowSelectedPosition()
        {
            if (SelectablePosition && Selection?.MapPosition != null)
            {
                ShowSpot(Selection.MapPosition.Value, ResourceManager.Type.CrossBlue);
            }
        }

        public void DeselectRoom()
        {
            SelectedRoomMasterID = null;
        }

        public void ShowSpot(Double2 mapPosition, ResourceManager.Type type, float? heading = null)
        {
            // One overlay is created per marker type and then reused; each call replaces its
            // bitmap, so a type shows at most one marker.
            if (!spots.TryGetValue(type, out var spot))
            {
                spot = new BitmapOverlayElement(TileProvider, renderer);
                spots[type] = spot;
                AddOverlayElement(spot);
            }

            spot.ClearBitmaps();
            spot.AddBitmap(mapPosition, renderer.CreateTexture(BitmapFontLoader.GetEmbeddedResource("Common.Resources." + type + ".png"), type.ToString()), new Double2(SpotSize, SpotSize), heading ?? 0);
            spot.Visible = true;
            RequestRefresh();
        }

        public void HideSpot(ResourceManager.Type type)
        {
            // Hides the overlay without removing it, so a later ShowSpot reuses it; types that
            // were never shown are ignored.
            if (spots.TryGetValue(type, out var spot))
            {
                spot.Visible = false;
                RequestRefresh();
            }
        }

        public void SetTextSigns(List<(string, Double2, uint)> items, bool textOnly = false)
        {
            // Replaces the layer for this textOnly value and leaves the other layer in place.
            if (signs.TryGetValue(textOnly, out var old))
            {
                tileRender.RemoveOverlayElement(old);
            }

            var overlay = new TextSignOverlayElement(TileProvider, font) { DrawingMode = textOnly ? TextDrawingMode.PerSign : TextDrawingMode.PerTarget };
            foreach (var (text, position, color) in items)
            {
                overlay.AddSign(text, position, color);
            }
            signs[textOnly] = overlay;
            AddOverlayElement(overlay);
            RequestRefresh();
        }

        public Double2 MapToCanvasSpace(Double2 p)
        {
            return tileRender.MapToCanvasSpace(p);
        }
    }
}
