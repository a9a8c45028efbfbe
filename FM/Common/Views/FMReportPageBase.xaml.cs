/*
 * Builds a scrollable report screen from a view model's report data and keeps it rebuilt when the
 * data or the screen orientation changes. The constructor wires the view model's events to
 * navigation, alerts and the toolbar, then asks the view model to update. When the report arrives,
 * ViewReportToReport converts it into a list of blocks, entries and placement groups. SetupUI then
 * clears ReportStackLayout and adds one card per group, so rows, images and action links are built
 * fresh on every rebuild. The page keeps the last converted report so it can redraw when the
 * orientation flips.
 */
using CarouselView.FormsPlugin.Abstractions;
using Common.Controls;
using Common.Controls.FAB;
using Common.Converters;
using Common.DependencyServices;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using CalbedexID;
using FM.Common.Caching;
using FM.Common.Models;
using FM.Common.ViewModels;
using Rg.Plugins.Popup.Pages;
using FM.Controls;
using FM.Service;
using FMApp.Views;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common;
using System.Windows.Input;

namespace FM.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FMReportPageBase : ExtendedContentPage
    {
        /// <summary>
        /// Set once in the constructor, before InitializeComponent, and used as the binding
        /// context; every handler and row builder below reads actions, flags and commands from it.
        /// </summary>
        public FMReportViewModelBase ViewModel;

        /// <summary>
        /// Last report produced by ViewReportToReport; OnSizeAllocated redraws from it when the
        /// orientation changes, so no new conversion is needed.
        /// </summary>
        private FMReport cachedReport;
        /// <summary>
        /// Orientation recorded inside SetupUI at the moment of drawing, compared in
        /// OnSizeAllocated to detect a real landscape/portrait flip.
        /// </summary>
        private ScreenOrientation currentScreenOrientation;
        /// <summary>
        /// Ensures the "History" divider is inserted only before the first two-header entry; Reset
        /// clears it so each rebuild can add it again.
        /// </summary>
        private bool historySeparaterAdded;

        /// <summary>
        /// True for every non-phone idiom, and for iOS phones whose reported width is at most 375;
        /// Android phones and wider iOS phones get false and so the two-column block layout. It
        /// also switches on the line-break rewrites in ReformatLongStrings.
        /// </summary>
        public static bool IsNarrowDevice
        {
            get
            {
                return (Device.Idiom == TargetIdiom.Phone &&
                        // This extra check is to determine idiom on iOS when running candy bar site badge application view
                        Device.RuntimePlatform == Device.iOS && DependencyServiceFactory.AppUtils.GetDeviceDimensions().Width <= 375) // Dimensions for iPhone SE
                    || Device.Idiom != TargetIdiom.Phone; // Tablets always render single column view because of candy bar space
            }
        }

        /// <summary>
        /// Created once in the constructor and reused; ResetToolbar only decides whether it is
        /// shown, based on IsContactIncluded.
        /// </summary>
        public ExtendedToolbarItem ContactButton;
        /// <summary>
        /// Shown only while the view model's ShowEdit is true; like ContactButton it is built once
        /// and re-added on each toolbar reset.
        /// </summary>
        public ExtendedToolbarItem EditButton;
        /// <summary>
        /// Rebuilt from scratch by ResetToolbar and then handed to SetToolbarItems, so it always
        /// mirrors the current view model flags.
        /// </summary>
        public List<ExtendedToolbarItem> CurrentToolbarItems = new List<ExtendedToolbarItem>();

        /// <summary>
        /// Raised only by the close item that ResetToolbar adds when the view model is modal;
        /// whoever presented the page must handle it, the page itself does not pop.
        /// </summary>
        public event EventHandler CloseClicked;

        /// <summary>
        /// Order matters here: the view model must be assigned before InitializeComponent so
        /// bindings resolve, the toolbar buttons must exist before ResetToolbar checks them, and
        /// every event must be subscribed before Update(true) so a ReportReady raised during the
        /// update reaches this page.
        /// </summary>
        public FMReportPageBase(FMReportViewModelBase viewModel)
        {
            // Keeping track of how many times the user has opened a report
            CalbedexUtil.AppRater.ReportOpened();

            ViewModel = viewModel;
            BindingContext = ViewModel;

            this.SetViewModel(ViewModel);

            InitializeComponent();

            ContactButton = new ExtendedToolbarItem
            {
                Text = L.T("Contact"),
                Icon = "Phone.png",
                Order = ToolbarItemOrder.Secondary,
                Priority = 1,
                Command = ViewModel.ContactCommand
            };

            EditButton = new ExtendedToolbarItem
            {
                Text = L.T("Edit"),
                Icon = "PencilWhite.png",
                Order = ToolbarItemOrder.Secondary,
                Priority = 2,
                Command = ViewModel.EditCommand
            };

            ResetToolbar();
            NavigationPage.SetBackButtonTitle(this, Language.Translate("Back"));

            ViewModel.ContactIncludedChanged += ViewModel_ContactIncludedChanged;
            ViewModel.ReportReady += ViewModel_ReportReady;
            ViewModel.ReplyClicked += ViewModel_ReplyClicked;
            ViewModel.NavigateToPageRequested += ViewModel_NavigateToPageRequested;
            ViewModel.NavigateToPopupRequested += ViewModel_NavigateToPopupRequested;
            ViewModel.NavigateToPageModalRequested += ViewModel_NavigateToPageModalRequested;
            ViewModel.PopPageRequested += ViewModel_PopPage;
            ViewModel.PopPopupPageRequested += ViewModel_PopPopupPage;
            ViewModel.DisplayAlertRequested += ViewModel_DisplayAlertRequested;

            // Starts loading the report; the result comes back through ReportReady and is drawn by
            // SetupUI.
            ViewModel.Update(true);
        }

        /// <summary>
        /// Shows the view model's message with an empty title and a single OK button; the returned
        /// task is not awaited.
        /// </summary>
        private void ViewModel_DisplayAlertRequested(object sender, string e)
        {
            DisplayAlert("", e, L.T("OK"));
        }

        /// <summary>
        /// The navigation handlers below relay view model requests to the page's Navigation,
        /// keeping the view model free of page references.
        /// </summary>
        private void ViewModel_PopPopupPage(object sender, EventArgs e)
        {
            Navigation.PopPopupAsyncFixed(true);
        }

        private void ViewModel_NavigateToPopupRequested(object sender, PopupPage page)
        {
            Navigation.PushPopupAsyncFixed(page, true);
        }

        private void ViewModel_PopPage(object sender, EventArgs e)
        {
            Navigation.PopAsyncFixed();
        }

        private void ViewModel_NavigateToPageRequested(object sender, Page page)
        {
            Navigation.PushAsyncFixed(page);
        }

        private void ViewModel_NavigateToPageModalRequested(object sender, Page page)
        {
            Navigation.PushModalAsyncFixed(page);
        }

        /// <summary>
        /// Detaches the handlers named here from the view model and then disposes it; the page
        /// should not be used for further view model events afterwards.
        /// </summary>
        public override void DisposePage()
        {
            ViewModel.ReportReady -= ViewModel_ReportReady;
            ViewModel.ReplyClicked -= ViewModel_ReplyClicked;
            ViewModel.ContactIncludedChanged -= ViewModel_ContactIncludedChanged;
            ViewModel.NavigateToPageRequested -= ViewModel_NavigateToPageRequested;
            ViewModel.DisposeViewModel();
        }

        /// <summary>
        /// The base call must run first so Width and Height are current before SetupUI reads them
        /// on the main thread.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // A square size counts as portrait, since only a strictly greater width gives
            // landscape.
            var newScreenOrientation = width > height ? ScreenOrientation.Landscape : ScreenOrientation.Portrait;

            // Nothing is redrawn while the stored orientation is Initial or unchanged; plain
            // resizes that keep the same orientation therefore do not rebuild the cards.
            if (currentScreenOrientation != ScreenOrientation.Initial && currentScreenOrientation != newScreenOrientation)
            {
                SetupUI(cachedReport);
            }
        }

        /// <summary>
        /// Subclasses whose view model raises ReplyClicked must override this, since the base
        /// version throws.
        /// </summary>
        public virtual void ViewModel_ReplyClicked(object sender, EventArgs e)
        {
            throw new Exception("Should be overridden!");
        }

        /// <summary>
        /// Runs the named action only if the view model lists it; unknown names are ignored
        /// silently and are not counted by the app rater.
        /// </summary>
        protected async void Action(string viewModelAction)
        {
            if (ViewModel.Actions.Contains(viewModelAction))
            {
                await ViewModel.PerformAction(this, viewModelAction);

                // Counted only after PerformAction has finished, so an action that throws is not
                // recorded.
                CalbedexUtil.AppRater.ReportActionTaken();
            }
        }

        private void ViewModel_ContactIncludedChanged(object sender, EventArgs eventArgs)
        {
            ResetToolbar();
        }

        /// <summary>
        /// Conversion runs on the raising thread, while the drawing in SetupUI is posted to the
        /// main thread.
        /// </summary>
        private void ViewModel_ReportReady(object sender, ViewReport report)
        {
            cachedReport = ViewReportToReport(report);

            SetupUI(cachedReport);
        }

        /// <summary>
        /// Full redraw: Reset empties ReportStackLayout and the toolbar, then the title card and
        /// one card per group are appended in the report's group order, followed by the footer.
        /// </summary>
        private void SetupUI(FMReport report)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Stored here so OnSizeAllocated compares later sizes against the orientation the
                // cards were actually drawn for.
                currentScreenOrientation = Width > Height ? ScreenOrientation.Landscape : ScreenOrientation.Portrait;

                Reset();

                AddTitleEntry(report.Title, report.Number, report.Color);

                foreach (var group in report.Groups)
                {
                    if (group is FMReportBlock)
                    {
                        // It is only if the block contains report lines that we display the block
                        if ((group as FMReportBlock).ReportLines.Count > 0)
                        {
                            // Narrow devices put every key/value pair in one column; wider ones
                            // pair lines side by side in a four-column grid.
                            if (IsNarrowDevice)
                                AddSingleColumn(group as FMReportBlock);
                            else
                                AddDoubleColumn(group as FMReportBlock);
                        }
                    }
                    else if (group is FMReportEntry)
                    {
                        AddEntry(group as FMReportEntry);
                    }
                    else if (group is FMReportLocation2D)
                    {
                        // Location2D and Placement2D3D go to two different AddPlacementImages
                        // overloads, chosen by the static type of the cast.
                        var placement = group as FMReportLocation2D;

                        AddPlacementImages(placement);
                    }
                    else if (group is FMReportPlacement2D3D)
                    {
                        var placement = group as FMReportPlacement2D3D;

                        AddPlacementImages(placement);
                    }
                }

                if (!string.IsNullOrEmpty(report.FooterText))
                {
                    AddFooterText(report.FooterText);
                }

                // Ensure that scroll is added extra padding so that data can be scrolled past actions
                if (ViewModel.Actions.Length > 0)
                {
                    // 80 units of bottom padding lets the last card scroll clear of the action
                    // buttons that overlay the content.
                    ReportScrollView.Padding = new Thickness(0, 0, 0, 80);
                }
            });
        }

        /// <summary>
        /// Headers become FMReportBlock groups first, then each body part becomes an FMReportEntry,
        /// so blocks always precede history entries in the result. A placement group, when present,
        /// is inserted right after the entry titled Placement.
        /// </summary>
        public FMReport ViewReportToReport(ViewReport report)
        {
            var frep = new FMReport
            {
                Number = report.IdentificationField,
                Title = report.TitleField,
                Groups = new List<IFMReportGroupItem>()
            };

            foreach (var header in report.Headers)
            {
                var frb = new FMReportBlock { Title = header.Title };

                // A header with no ready-made lines is built from its two columns by
                // FlattenReport; a null or empty ReportLines both take this path.
                if (header.ReportLines?.Any() != true)
                {
                    frb.ReportLines = FlattenReport(header);
                }
                else
                {
                    frb.ReportLines = header.ReportLines.Select(rl => new FMReportLine(rl)).ToList();
                }

                // We add special fields to all Meter data blocks.
                var isExternalReading = false;
                // The null-conditional chain yields a bool only when every link is present, so a
                // missing cache, asset or meter leaves isExternalReading false.
                if (UserCache.Instance?.AssetReportCache?.Asset?.Meter?.IsExternal is bool)
                {
                    isExternalReading = UserCache.Instance.AssetReportCache.Asset.Meter.IsExternal;
                }

                // Matches both the translated heading and the literal heading, so the "Add
                // reading" action appears whichever text the server sent.
                if (header.Title == L.T("Meter data") || header.Title == "Målerdata")
                {
                    if (UserCache.Instance.Settings.AllowAddReading && !isExternalReading)
                    {
                        var actionline = new FMReportLine { LineType = ReportLineTypeEnum.Measurement, Value = L.T("Add reading"), IsCreate = true };
                        frb.ActionList.Add(actionline);
                    }
                }

                frep.Groups.Add(frb);
            }

            foreach (var body in report.BodyParts)
            {
                // Header1 holds the date when there is one, else the title; Header2 holds the
                // title only when a date exists. For example, date "01-02" and title "Visit" give
                // Header1 "01-02", Header2 "Visit", while no date gives Header1 "Visit", Header2
                // "", which AddEntry draws as a titled card instead of history.
                var fre = new FMReportEntry
                {
                    Formatting = RowFormatting.Default,
                    Header1 = string.IsNullOrEmpty(body.EntryDateString) ? body.EntryTitle : body.EntryDateString,
                    Header2 = (string.IsNullOrEmpty(body.EntryDateString)) ? "" : body.EntryTitle,
                    Lines = body.ReportLines?.Select(x => new FMReportLine(x)).ToList(),
                    ViewBodyPartType = body.ViewBodyPartType
                };

                // Each attachment's thumbnail falls back to its file URL through GetThumbnailURL;
                // entries without attachments keep the default value for Attachments.
                if (body.Attachments?.Any() == true)
                    fre.Attachments = body.Attachments.Select(x => new FMReportAttachment { Title = x.RemoteFileName, FileURL = x.RemoteFileUrl, ThumbnailURL = GetThumbnailURL(x), FileExtension = x.FileExtension }).ToList();

                frep.Groups.Add(fre);

                // We add special fields to all Meter data blocks.
                var isExternalReading = false;
                if (UserCache.Instance?.AssetReportCache?.Asset?.Meter?.IsExternal is bool)
                {
                    isExternalReading = UserCache.Instance.AssetReportCache.Asset.Meter.IsExternal;
                }

                if (fre.Header1 == L.T("Meter data") || fre.Header1 == "Målerdata")
                {
                    if (UserCache.Instance.Settings.AllowAddReading && !isExternalReading)
                    {
                        var actionline = new FMReportLine { LineType = ReportLineTypeEnum.Measurement, Value = L.T("Add reading"), IsCreate = true };
                        fre.ActionList.Add(actionline);
                    }
                }

                // Only an entry headed Placement triggers this, and only when the report carries
                // placement data; an empty Image3DUrl means a 2D-only group, otherwise the 2D/3D
                // group.
                if (fre.Header1 == L.T("Placement") && report.Placement != null)
                {
                    if (string.IsNullOrEmpty(report.Placement.Image3DUrl))
                    {
                        frep.Groups.Add(new FMReportLocation2D { ImageNearURL = report.Placement.Image2DNearUrl, ImageFarURL = report.Placement.Image2DFarUrl, BuildingMasterID = report.Placement.BuildingMasterID, DrawingMasterID = report.Placement.DrawingMasterID, FloorMasterID = report.Placement.FloorMasterID, MapPositionX = report.Placement.MapPositionX, MapPositionY = report.Placement.MapPositionY, HasAccess = report.Placement.HasAccess });
                    }
                    else
                    {
                        frep.Groups.Add(new FMReportPlacement2D3D { DrawingMasterID = report.Placement.DrawingMasterID, BuildingMasterID = report.Placement.BuildingMasterID, FloorMasterID = report.Placement.FloorMasterID, Image2DNearUrl = report.Placement.Image2DNearUrl, Image2DFarUrl = report.Placement.Image2DFarUrl, MapPositionX = report.Placement.MapPositionX, MapPositionY = report.Placement.MapPositionY, Image3DUrl = report.Placement.Image3DUrl, WorldPositionX = report.Placement.WorldPositionX, WorldPositionY = report.Placement.WorldPositionY, WorldPositionZ = report.Placement.WorldPositionZ, ClickDirectionX = report.Placement.ClickDirectionX, ClickDirectionY = report.Placement.ClickDirectionY, ClickDirectionZ = report.Placement.ClickDirectionZ, CameraDirectionX = report.Placement.CameraDirectionX, CameraDirectionY = report.Placement.CameraDirectionY, CameraDirectionZ = report.Placement.CameraDirectionZ, YFov = report.Placement.YFov, ElementID = report.Placement.ElementID, HasAccess = report.Placement.HasAccess });
                    }
                }
            }

            return frep;
        }

        /// <summary>
        /// Merges the two header columns into one list that reads left-right, row by row. With A =
        /// a1,a2,a3 and B = b1,b2 the list starts as a1,a2,a3; b1 goes in at index 1 and b2 at
        /// index 3, giving a1,b1,a2,b2,a3.
        /// </summary>
        private List<FMReportLine> FlattenReport(ViewHeaderPart header)
        {
            var currentIndex = 1;

            // Two sides could have different number of items. We need to make sure column A is at least same size as column B. So we first swap them so we always know which is the
            // shortest side. That is important, as the index calculation algorithm below assumes that column A always has same or more items than column B
            List<FMReportLine> columnA, columnB;

            // When B is longer, the columns swap roles, so B's lines take the even positions in
            // the merged list.
            if (header.ReportColumnA.Count >= header.ReportColumnB.Count)
            {
                columnA = header.ReportColumnA.Select(x => new FMReportLine(x)).ToList();
                columnB = header.ReportColumnB.Select(x => new FMReportLine(x)).ToList();
            }
            else
            {
                columnA = header.ReportColumnB.Select(x => new FMReportLine(x)).ToList();
                columnB = header.ReportColumnA.Select(x => new FMReportLine(x)).ToList();
            }

            var flatList = new List<FMReportLine>();

            flatList.AddRange(columnA);

            // Only we have a Double column report, where data from Header.ReportColumnA is alternated
            if (Math.Abs(columnA.Count - columnB.Count) < 2)
            {
                foreach (var rline in columnB)
                {
                    flatList.Insert(currentIndex, rline);

                    // Skips past the just-inserted line and the next column A line, so each B line
                    // lands after its partner.
                    currentIndex += 2;
                }
            }
            else
            {
                flatList.AddRange(columnB);
            }

            return flatList;
        }

        /// <summary>
        /// Prefers the dedicated thumbnail; an empty or null ThumbnailUrl falls back to the full
        /// file URL.
        /// </summary>
        private string GetThumbnailURL(ViewCommentAttachmentBase attachment)
        {
            if (!string.IsNullOrEmpty(attachment.ThumbnailUrl))
            {
                return attachment.ThumbnailUrl;
            }

            return attachment.RemoteFileUrl;
        }

        /// <summary>
        /// Called at the start of every SetupUI, so cards and the history flag never carry over
        /// between rebuilds.
        /// </summary>
        private void Reset()
        {
            ReportStackLayout.Children.Clear();

            historySeparaterAdded = false;

            ResetToolbar();
        }

        /// <summary>
        /// Posted to the main thread because it is reached from both SetupUI and the
        /// ContactIncludedChanged event, which may arrive from another thread.
        /// </summary>
        protected void ResetToolbar()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ClearToolbarItems();

                CurrentToolbarItems.Clear();

                if (ViewModel.IsContactIncluded && ContactButton != null && !CurrentToolbarItems.Contains(ContactButton))
                    CurrentToolbarItems.Add(ContactButton);
                if (ViewModel.ShowEdit && EditButton != null && !CurrentToolbarItems.Contains(EditButton))
                    CurrentToolbarItems.Add(EditButton);

                // A new close item is built on each reset, with priority 3 so it follows Contact
                // and Edit.
                if (ViewModel.IsModal)
                {
                    CurrentToolbarItems.Add(new ExtendedToolbarItem
                    {
                        Icon = "Close_white.png",
                        Order = ToolbarItemOrder.Secondary,
                        Priority = 3,
                        Command = new ClickCommand(() =>
                        {
                            CloseClicked?.Invoke(this, EventArgs.Empty);
                        })
                    });
                }

                SetToolbarItems(CurrentToolbarItems);
            });
        }

        public override string ToString()
        {
            return $"{base.ToString()} {ViewModel}";
        }

        /// <summary>
        /// Returns only for an exact empty title; with a color value a dot occupies column 0 and
        /// the number and title shift one column right, otherwise they sit in columns 0 and 1.
        /// </summary>
        private void AddTitleEntry(string title, string number, uint? color = null)
        {
            if (title == "") return;

            var offset = color == null ? 0 : 1;

            var grid = new Grid()
            {
                BackgroundColor = Color.White,
                Padding = 10
            };

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            grid.Children.Add(
                                new Label
                                {
                                    Text = number,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
                                }, offset, 0
                );
            grid.Children.Add(
                                new Label
                                {
                                    Text = title,
                                    VerticalTextAlignment = TextAlignment.Center
                                }, offset + 1, 0
                );

            if (color != null)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                grid.Children.Add(new Frame
                {
                    BackgroundColor = Color.FromUint(color.Value | 0xFF000000),
                    HeightRequest = 10,
                    WidthRequest = 10,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,

                    CornerRadius = 5.0f,
                    HasShadow = false,
                    Padding = 0
                }, 0, 0);
            }

            ReportStackLayout.Children.Add(new CardFrame(grid));
        }

        /// <summary>
        /// Entries with both headers are drawn as history items under a single "History" divider;
        /// entries with one header get a plain title label. Lines, action links and a two-column
        /// attachment grid then follow in the same card.
        /// </summary>
        private void AddEntry(FMReportEntry entry)
        {
            var layout = new StackLayout()
            {
                BackgroundColor = Color.White,
                Padding = 10
            };

            var isTitle = false;

            if (!string.IsNullOrEmpty(entry.Header1) && !string.IsNullOrEmpty(entry.Header2))
            {
                if (!historySeparaterAdded)
                {
                    ReportStackLayout.Children.Add(new Divider(L.T("History")));

                    historySeparaterAdded = true;
                }

                // Draw 2-dimensional history

                var header = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 2,
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,

                    Children =
                    {
                        new Label
                        {
                            // The title (Header2) is shown above the date (Header1) in the history
                            // layout.
                            Text = entry.Header2,
                            TextColor = CalbedexUtil.CardTitleColor,
                            FontSize = CalbedexUtil.CardTitleSize,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        },
                        new Label
                        {
                            Text = entry.Header1,
                            TextColor = CalbedexUtil.CardSecondaryColor,
                            FontSize = CalbedexUtil.CardSecondarySize,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        }
                    }
                };

                layout.Children.Add(header);

                var entryHeader = new BoxView { Margin = new Thickness(0, 5), BackgroundColor = Color.White, HeightRequest = .5, VerticalOptions = LayoutOptions.Center };

                layout.Children.Add(entryHeader);
            }
            else
            {
                isTitle = true;

                // Draw 1-dimensional history
                layout.Children.Add(GetTitle(entry.Header1));
            }

            var grid = new SingleColumnGrid { Padding = 0 };

            // Document sections use their own row layout so repeated keys collapse under one
            // heading.
            if (entry.ViewBodyPartType == ViewBodyPartTypeEnum.Documents)
            {
                AddRowsDocumentSection(grid, entry.Lines);
            }
            else
            {
                AddRows(grid, entry.Lines, false, 0);
            }

            AddActionRow(grid, entry.ActionList, 2);

            layout.Children.Add(grid);

            // Draw Images in a two column layout

            if (entry.Attachments?.Count > 0)
            {
                // Attachments fill the grid left to right; a new row is created when column
                // returns to 0, each half the device width high, so three attachments give two
                // rows with the last cell of the second row empty.
                var COLUMN_COUNT = 2;

                var imagegrid = new Grid();

                for (var i = 0; i < COLUMN_COUNT; i++)
                {
                    imagegrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                }

                var row = 0;
                var column = 0;

                foreach (var att in entry.Attachments)
                {
                    // Attachments with neither a file nor a thumbnail URL are skipped without
                    // taking a grid cell.
                    if (string.IsNullOrEmpty(att.FileURL) && string.IsNullOrEmpty(att.ThumbnailURL)) continue;
                    
                    var customerId = Service.WS.CustomerID;
                    if (customerId != null && customerId == "dev")
                    {
                        att.FileURL = att.FileURL.Replace("localhost:51856", "192.168.11.25:45455");
                        att.ThumbnailURL = att.ThumbnailURL.Replace("localhost:51856", "192.168.11.25:45455");
                    }

                    if (column == 0)
                    {
                        imagegrid.RowDefinitions.Add(new RowDefinition { Height = DependencyServiceFactory.AppUtils.GetDeviceDimensions().Width / 2 });
                    }

                    var imageView = GetImage(att, entry.Attachments);

                    imagegrid.Children.Add(imageView, column, row);

                    column++;

                    if (column == COLUMN_COUNT)
                    {
                        column = 0;
                        row++;
                    }
                }

                layout.Children.Add(imagegrid);
            }

            var card = new CardFrame(layout);
            
            // On iOS a titled card is moved down 50 units to make room for the title, which
            // GetTitle pulls upward with a negative margin.
            if (Device.RuntimePlatform == Device.iOS &&
                isTitle)
            {
                card.Margin = new Thickness(-2, 50, -2, 0);
            }
            
            ReportStackLayout.Children.Add(card);
        }

        /// <summary>
        /// Footer is drawn as a small gray centered caption in its own card, always last in the
        /// stack.
        /// </summary>
        private void AddFooterText(string text)
        {
            var layout = new StackLayout() { Padding = new Thickness(10) };
            layout.Children.Add(new Label
            {
                Text = text,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            });

            ReportStackLayout.Children.Add(new CardFrame(layout));
        }

        /// <summary>
        /// Shows the far image on the left and the near image on the right in one row half the
        /// device width high; if both URLs are empty no card is added.
        /// </summary>
        public virtual void AddPlacementImages(FMReportLocation2D placement)
        {
            if (string.IsNullOrEmpty(placement.ImageFarURL) && string.IsNullOrEmpty(placement.ImageNearURL)) return;

            var layout = new StackLayout() { BackgroundColor = Color.White, Padding = -5 };

            var imageSize = DependencyServiceFactory.AppUtils.GetDeviceDimensions().Width * 0.5;

            var grid = new MR.Gestures.Grid
            {
                BackgroundColor = new Color(0.8),
                ColumnSpacing = 1,
                RowSpacing = 1,
                AutomationId = "PlacementImages"
            };

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(imageSize) });

            grid.Children.Add(GetPlacementImage(placement.ImageFarURL, Aspect.AspectFill), 0, 0);
            grid.Children.Add(GetPlacementImage(placement.ImageNearURL, Aspect.AspectFill), 1, 0);

            layout.Children.Add(grid);

            var card = new CardFrame(layout);

            ReportStackLayout.Children.Add(card);

            // Row heights are reset on every layout change so they follow the current device width
            // rather than the value at creation.
            grid.LayoutChanged += LocationViewGrid_LayoutChanged;

            // Empty hook in this class; overrides receive the grid after it is on screen to attach
            // tap handling.
            AppendClickCommands(grid, placement);
        }

        public virtual void AppendClickCommands(MR.Gestures.Grid grid, FMReportLocation2D placement)
        {
        }

        /// <summary>
        /// Returns without drawing only when all three URLs are empty. Without a 3D image it
        /// matches the 2D layout; with one, the far and near images stack on the left in two
        /// half-height rows and the 3D image fills the right column across both rows.
        /// </summary>
        public virtual void AddPlacementImages(FMReportPlacement2D3D placement)
        {
            if (string.IsNullOrEmpty(placement.Image2DFarUrl) && string.IsNullOrEmpty(placement.Image2DNearUrl) && string.IsNullOrEmpty(placement.Image3DUrl)) return;

            var layout = new StackLayout() { BackgroundColor = Color.White, Padding = -5 };

            var imageSize = DependencyServiceFactory.AppUtils.GetDeviceDimensions().Width * 0.5;

            var grid = new MR.Gestures.Grid
            {
                BackgroundColor = new Color(0.8),
                ColumnSpacing = 1,
                RowSpacing = 1,
                AutomationId = "PlacementImages"
            };

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

            if (string.IsNullOrEmpty(placement.Image3DUrl))
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(imageSize) });

                grid.Children.Add(GetPlacementImage(placement.Image2DFarUrl, Aspect.AspectFill), 0, 0);
                grid.Children.Add(GetPlacementImage(placement.Image2DNearUrl, Aspect.AspectFill), 1, 0);
            }
            else
            {
                // With a width of 400 the image size is 200, so each of the two rows is 100 high
                // and the 3D image on the right is 200 high in total.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(imageSize / 2) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(imageSize / 2) });

                grid.Children.Add(GetPlacementImage(placement.Image2DFarUrl, Aspect.AspectFill), 0, 0);
                grid.Children.Add(GetPlacementImage(placement.Image2DNearUrl, Aspect.AspectFill), 0, 1);

                grid.Children.Add(GetPlacementImage(placement.Image3DUrl, Aspect.AspectFill), 1, 2, 0, 2);
            }

            layout.Children.Add(grid);

            var card = new CardFrame(layout);

            ReportStackLayout.Children.Add(card);

            grid.LayoutChanged += LocationViewGrid_LayoutChanged;

            Append3DClickCommands(grid, placement);
        }

        /// <summary>
        /// Empty hook, like AppendClickCommands, for attaching interaction to the 2D/3D grid.
        /// </summary>
        public virtual void Append3DClickCommands(MR.Gestures.Grid grid, FMReportPlacement2D3D placement)
        {
        }

        /// <summary>
        /// Restores the heights set when the placement grid was built: one row gets the full
        /// half-width, two rows get a quarter of the width each, and other row counts are left
        /// alone.
        /// </summary>
        private void LocationViewGrid_LayoutChanged(object sender, EventArgs e)
        {
            var imageSize = DependencyServiceFactory.AppUtils.GetDeviceDimensions().Width * 0.5;

            if (sender is Grid grid)
            {
                if (grid.RowDefinitions.Count == 1)
                {
                    grid.RowDefinitions[0].Height = new GridLength(imageSize);
                }
                else if (grid.RowDefinitions.Count == 2)
                {
                    grid.RowDefinitions[0].Height = new GridLength(imageSize / 2);
                    grid.RowDefinitions[1].Height = new GridLength(imageSize / 2);
                }
            }
        }

        /// <summary>
        /// Builds one attachment tile: the thumbnail spans both rows, the title strip sits in the
        /// bottom row, and a spinner shows while the thumbnail loads. Tapping opens a PDF viewer,
        /// an image gallery or the system URL handler, depending on the file.
        /// </summary>
        private Grid GetImage(FMReportAttachment att, List<FMReportAttachment> galleryImages)
        {
            var fileType = FileUtilities.GetFileClass(att.FileURL);

            var image = new CachedImage(att.ThumbnailURL, false)
            {
                IsOpaque = false,
                AutomationId = fileType == FileClass.PDF ? "PDFThumbnail" : "ImageThumbnail"
            };

            var activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var grid = new MR.Gestures.Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            // Image with filename overlay
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // The Auto row holds only the filename strip, so without a title the thumbnail has the
            // tile to itself.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.AddChild(image, 0, 0, 2);

            if (!string.IsNullOrWhiteSpace(att.Title))
            {
                var titleLabel = new Label
                {
                    Text = att.Title,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#c8000000"),
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    IsVisible = false
                };
                // The title stays hidden until the image stops loading, via the negated
                // ImageLoading binding.
                titleLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(image.ImageLoading), converter: new NegateBooleanConverter());
                titleLabel.BindingContext = image;

                grid.AddChild(titleLabel, 1, 0);
            }

            // Add image container after other controls so they are drawn above thumbnail
            grid.AddChild(activityIndicator, 0, 0, 2);

            // Bound to the image itself, so the spinner stops as soon as ImageLoading turns false.
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(image.ImageLoading));
            activityIndicator.BindingContext = image;

            // Add PDF file extention label
            if (fileType == FileClass.PDF)
            {
                var pdfLabel = new Image
                {
                    Source = "PDFDocument.png",
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.End,
                    InputTransparent = true
                };
                pdfLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(image.ImageLoading), converter: new NegateBooleanConverter());
                pdfLabel.BindingContext = image;

                grid.Children.Add(pdfLabel, 0, 0); // Left column in grid
            }

            // Press and release change opacity for touch feedback; the tap handler also restores
            // full opacity after navigating.
            grid.DownCommand = new ClickCommand(() => grid.Opacity = 0.6);
            grid.UpCommand = new ClickCommand(() => grid.Opacity = 1f);

            grid.TappingCommand = new ClickCommand(async () =>
            {
                // PDF viewing keys on the FileExtension string, while the thumbnail badge above
                // keys on the class derived from the URL.
                if (att.FileExtension == "pdf")
                {
                    var viewModel = new PDFViewerViewModel(att.FileURL, att.Title);

                    await Navigation.PushAsyncFixed(new PDFViewerPage(viewModel));
                }
                else if (fileType == FileClass.Image)
                {
                    // The gallery only receives attachments whose URL falls in the same file class
                    // as the tapped one, and opens at the tapped file.
                    var galleryImagesConverted = galleryImages.Where(x => FileUtilities.GetFileClass(x.FileURL) == fileType).Select(x => new GalleryItem(x.FileURL, x.Title)).ToList();

                    var galleryPage = new GalleryPage(att.FileURL, galleryImagesConverted);

                    galleryPage.Closed += GalleryPage_CloseHandler;

                    await Navigation.PushModalAsyncFixed(galleryPage);
                }
                else
                {
                    // Anything that is neither PDF nor image is handed to the system via its HTTPS
                    // form of the URL.
                    Device.OpenUri(new Uri(att.FileURL.HTTPSify()));
                }

                grid.Opacity = 1f;
            });

            return grid;
        }
        
        /// <summary>
        /// Detaches itself before closing so a gallery page that closes more than once does not
        /// keep the page subscribed.
        /// </summary>
        private void GalleryPage_CloseHandler(object sender, EventArgs e)
        {
            var galleryPage = sender as GalleryPage;

            galleryPage.Closed -= GalleryPage_CloseHandler;
            
            galleryPage.Navigation.PopModalAsyncFixed(); // Close modal
        }

        /// <summary>
        /// Wraps a placement image in a one-cell grid with a spinner on top; the spinner's
        /// visibility and running state both follow ImageLoading.
        /// </summary>
        private Grid GetPlacementImage(string url, Aspect aspect = Aspect.AspectFit)
        {
            var image = new CachedImage(url.HTTPSify(), true)
            {
                BackgroundColor = Color.White,
                Aspect = aspect,
                IsOpaque = false
            };

            var placementImage = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

            placementImage.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            placementImage.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            placementImage.Children.Add(image, 0, 0);


            var placementIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsRunning = true,
                IsVisible = true
            };
            placementIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(image.ImageLoading));
            placementIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(image.ImageLoading));
            placementIndicator.BindingContext = image;

            placementImage.Children.Add(placementIndicator, 0, 0);

            return placementImage;
        }

        /// <summary>
        /// Single-column block: an optional title occupies row 0 across both columns, lines start
        /// below it, and the action row spans two columns.
        /// </summary>
        private void AddSingleColumn(FMReportBlock block)
        {
            var grid = new SingleColumnGrid();

            var currentRow = 0;

            var isTitle = false;
            if (!string.IsNullOrEmpty(block.Title))
            {
                isTitle = true;

                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                grid.AddChild(GetTitle(block.Title), 0, 0, 1, 2);

                currentRow = 1;
            }

            AddRows(grid, block.ReportLines, false, currentRow);
            AddActionRow(grid, block.ActionList, 2);
            var card = new CardFrame(grid);
            if (Device.RuntimePlatform == Device.iOS &&
                isTitle)
            {
                card.Margin = new Thickness(0, 50, 0, 0);
            }
            ReportStackLayout.Children.Add(card);
        }

        /// <summary>
        /// Same structure as AddSingleColumn, but lines alternate between the left and right halves
        /// and the action row spans four columns.
        /// </summary>
        private void AddDoubleColumn(FMReportBlock block)
        {
            var grid = new DoubleColumnGrid();

            var currentRow = 0;

            var isTitle = false;
            if (!string.IsNullOrEmpty(block.Title))
            {
                isTitle = true;

                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                grid.AddChild(GetTitle(block.Title), 0, 0, 1, 2);

                currentRow = 1;
            }

            AddRows(grid, block.ReportLines, true, currentRow);
            AddActionRow(grid, block.ActionList, 4);

            var card = new CardFrame(grid);
            if (Device.RuntimePlatform == Device.iOS &&
                isTitle)
            {
                card.Margin = new Thickness(0, 50, 0, 0);
            }
            ReportStackLayout.Children.Add(card);
        }

        /// <summary>
        /// On iOS the title is uppercased, drawn in the secondary color without italics and pulled
        /// up 35 units; elsewhere it is italic in the subheader color and pulled up 10 units.
        /// </summary>
        private Label GetTitle(string header)
        {
            var headerLabel = new Label
            {
                Text = (Device.RuntimePlatform == Device.iOS ? ReformatLongStrings(header).ToUpper() : ReformatLongStrings(header)),
                TextColor = Device.RuntimePlatform == Device.iOS ? CalbedexUtil.CardSecondaryColor : CalbedexUtil.CardSubheaderColor,
                FontSize = CalbedexUtil.CardSubheaderSize
            };

            headerLabel.Margin = new Thickness(0, Device.RuntimePlatform == Device.iOS ? -35 : -10, 0, 10);
            headerLabel.FontAttributes = Device.RuntimePlatform == Device.iOS ? FontAttributes.None : FontAttributes.Italic;

            return headerLabel;
        }

        /// <summary>
        /// Each new key takes three rows: a spacer at r, the key at r+1, the value at r+2. A line
        /// with the same key as the previous one adds only its value at row r, so values under one
        /// key stack without repeating the key.
        /// </summary>
        private void AddRowsDocumentSection(Grid grid, List<FMReportLine> items)
        {
            if (items == null)
                return;

            var r = 0;

            // Every existing column is set to half the star width, so two columns split the card
            // evenly.
            foreach (var cd in grid.ColumnDefinitions)
            {
                cd.Width = new GridLength(0.5, GridUnitType.Star);
            }
            string previousKey = String.Empty; // stores the previous document key so title column can be merged.

            foreach (var item in items)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                string label = ReformatLongStrings(item.Key);
                var keyLabel = new Label
                {
                    Text = label,
                    TextColor = CalbedexUtil.CardKeyColor,
                    FontSize = CalbedexUtil.CardKeySize,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };

                bool isRepeatKey = false;
                if (item.Key == previousKey)
                {
                    isRepeatKey = true;
                }
                previousKey = item.Key;
                var valueLabel = GetLabelView(item);

                grid.RowSpacing = 5;

                if (isRepeatKey)
                {
                    grid.AddChild(valueLabel, r++, 0, 1, 2);
                    continue;
                }
                // The last line gets no 16-unit spacer row, so the card has no trailing gap.
                if (item != items.Last())
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = 16 });
                }
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.AddChild(keyLabel, r + 1, 0, 1, 2);
                grid.AddChild(valueLabel, r + 2, 0, 1, 2);
                r += 3;
            }
        }
        /// <summary>
        /// Each line takes a block of three rows: key, value, and a 16-unit spacer. In two-column
        /// mode two lines share one block, left at column 0 and right at column 2, so lines A, B, C
        /// land at rows 0, 0 and 3. Header lines always start a fresh block and span the full
        /// width.
        /// </summary>
        private void AddRows(Grid grid, List<FMReportLine> items, bool doubleColumn, int rowOffset)
        {
            if (items == null)
                return;

            var row = rowOffset;
            var column = 0;

            foreach (var cd in grid.ColumnDefinitions)
            {
                cd.Width = new GridLength(0.5, GridUnitType.Star);
            }

            foreach (var item in items)
            {
                // A row definition is added only when starting a new block, not for the right-hand
                // line of a pair.
                if (column == 0)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }

                var keyLabel = new Label
                {
                    Text = ReformatLongStrings(item.Key),
                    TextColor = CalbedexUtil.CardKeyColor,
                    FontSize = CalbedexUtil.CardKeySize,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };

                var valueLabel = GetLabelView(item);

                if (item.LineType == ReportLineTypeEnum.Header)
                {
                    grid.RowSpacing = 0;

                    // A header arriving after a left-hand line closes that half-filled block, so
                    // the header never shares a block with it.
                    if (column == 1)
                    {
                        row += 3;
                        column = 0;
                    }

                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    if (item != items.Last())
                    {
                        grid.RowDefinitions.Add(new RowDefinition { Height = 16 });
                    }

                    keyLabel.FontSize = CalbedexUtil.CardTitleSize;
                    keyLabel.Margin = new Thickness(0, 0, 0, 5);
                    grid.AddChild(keyLabel, row, 0, 1, doubleColumn ? 4 : 2);
                    // The thin gray line under a header occupies the row where a value would
                    // otherwise go.
                    grid.AddChild(new BoxView { HeightRequest = 1, BackgroundColor = Color.LightGray }, row+1, 0, 1, doubleColumn ? 4 : 2);

                    row += 3;
                }
                else
                {
                    grid.RowSpacing = 0;

                    if (column == 0)
                    {
                        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                        if (item != items.Last())
                        {
                            grid.RowDefinitions.Add(new RowDefinition { Height = 16 });
                        }
                    }

                    grid.AddChild(keyLabel, row, 2 * column, 1, 2);
                    grid.AddChild(valueLabel, row+1, 2 * column, 1, 2);

                    // Only two-column mode alternates columns; single-column mode moves to the
                    // next block after every line.
                    if (doubleColumn)
                    {
                        if (column == 1)
                        {
                            row += 3;
                            column = 0;
                        }
                        else
                        {
                            column = 1;
                        }
                    }
                    else
                    {
                        row += 3;
                    }
                }
            }
        }

        /// <summary>
        /// Appends the action links below all existing rows: a separator line at the first free row
        /// and a vertical stack of tappable links one row below. With no actions nothing is added,
        /// not even the separator.
        /// </summary>
        private void AddActionRow(Grid grid, List<FMReportLine> data, int columnSpan = 0)
        {
            //Add action cells
            if (data == null || !data.Any())
                return;

            // Using the current row count places the actions after everything AddRows or
            // AddRowsDocumentSection has laid out.
            var row = grid.RowDefinitions.Count;

            var line = new BoxView { Margin = new Thickness(-15, 0), BackgroundColor = Color.LightGray, HeightRequest = .5, VerticalOptions = LayoutOptions.Center };

            grid.AddChild(line, row, 0, 1, columnSpan);

            var innerGrid = new StackLayout()
            {
                Padding = 0,
                Margin = 0
            };

            foreach (var item in data)
            {
                var innerStack = new StackLayout()
                {
                    Padding = 0,
                    Margin = 0,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 4
                };

                // Only create actions, such as the "Add reading" line added in ViewReportToReport,
                // get the plus icon.
                if (item.IsCreate)
                {
                    var image = new Image { Source = "add_plus.png", Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
                    image.SetTintColor(CalbedexUtil.CalbedexDarkGreenColor);

                    innerStack.Children.Add(image);
                }


                var actionLabel = new ExtendedLabel { Text = item.Value, TextColor = CalbedexUtil.CalbedexDarkGreenColor, VerticalOptions = LayoutOptions.Center, FontSize = 16 };
                innerStack.Children.Add(actionLabel);

                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += (o, e) =>
                {
                    // Taps are forwarded to the view model with the line itself, which decides
                    // what to do.
                    ViewModel?.LineTapped(item);
                };
                innerStack.GestureRecognizers.Add(tapGesture);


                innerGrid.Children.Add(innerStack);
            }

            grid.AddChild(innerGrid, row + 1, 0, 1, columnSpan);
        }        

        /// <summary>
        /// Picks the value view in priority order: a link line becomes a tappable label with an
        /// arrow, else a non-transparent priority color adds a small colored square before the
        /// text, else a plain label. Internal lines get a highlighted background only in the plain
        /// case.
        /// </summary>
        private View GetLabelView(FMReportLine item)
        {
            View finalView;

            if (item.IsLink)
            {
                var stack = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
                var valueLabel = new ExtendedLabel { Text = item.Value, TextColor = CalbedexUtil.CalbedexDarkGreenColor, FontSize = CalbedexUtil.CardValueSize, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand };

                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += (o, e) =>
                {
                    ViewModel?.LineTapped(item);
                };
                stack.Children.Add(valueLabel);
                stack.Children.Add(new Image { Source = "Tree_ArrowRight.png", HeightRequest = 15, WidthRequest = 15, HorizontalOptions = LayoutOptions.End });
                stack.GestureRecognizers.Add(tapGesture);

                finalView = stack;
            }
            else if (item.PriorityColor != Color.Transparent)
            {
                var box = new BoxView()
                {
                    Color = item.PriorityColor,
                    HeightRequest = 12,
                    WidthRequest = 12,
                    CornerRadius = 3,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                var valueLabel = new Label { Text = item.Value, TextColor = item.TextColor, FontSize = CalbedexUtil.CardValueSize, VerticalOptions = LayoutOptions.Start };

                var innerGrid = new StackLayout { Orientation = StackOrientation.Horizontal };
                innerGrid.Children.Add(box);
                innerGrid.Children.Add(valueLabel);

                finalView = innerGrid;
            }
            else
            {
                var valueLabel = new Label { Text = item.Value, TextColor = item.TextColor, FontSize = CalbedexUtil.CardValueSize, VerticalOptions = LayoutOptions.Start };

                if (item.LineType == ReportLineTypeEnum.Internal)
                {
                    valueLabel.BackgroundColor = CalbedexUtil.InternalColor;
                }

                finalView = valueLabel;
            }

            return finalView;
        }

        /// <summary>
        /// Only on narrow devices, and only for these three exact strings, a line break is inserted
        /// so long keys fit one column; any other text, including these strings with different
        /// spacing, is returned unchanged.
        /// </summary>
        private string ReformatLongStrings(string value)
        {
            if (IsNarrowDevice)
            {
                switch (value)
                {
                    case "Påbegyndes senest:":
                        return "Påbegyndes\nsenest:";
                    case "Placeringsbeskrivelse:":
                        return "Placerings-\nbeskrivelse:";
                    case "Besked sendt til indmelder:":
                        return "Besked sendt\ntil indmelder:";
                }
            }

            return value;
        }
    }
}
