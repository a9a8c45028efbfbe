using Common.Controls;
using Common.Controls.Cells;
using Common.Controls.Form.Entries;
using Common.Controls.Tree;
using Common.Droid.CustomRenderers;
using Common.Droid.CustomRenderers.Cells;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(ActivityIndicator), typeof(ActivityIndicatorColorFixRenderer))]
[assembly: ExportRenderer(typeof(Button), typeof(ButtonFixRenderer))]
[assembly: ExportRenderer(typeof(CachedImage), typeof(CachedImageFixRenderer))]
[assembly: ExportRenderer(typeof(ImageButton), typeof(CustomImageButtonRenderer))]
[assembly: ExportRenderer(typeof(LoginEntry.TextField), typeof(CustomLoginEntryRenderer))]
[assembly: ExportRenderer(typeof(NavigationPage), typeof(CustomNavigationRenderer))]
[assembly: ExportRenderer(typeof(SearchBar), typeof(CustomSearchBarRenderer))]
[assembly: ExportRenderer(typeof(ExtendedEditor), typeof(ExtendedEditorRenderer))]
[assembly: ExportRenderer(typeof(ExtendedListView), typeof(ExtendedListViewRenderer))]
[assembly: ExportRenderer(typeof(ExtendedScrollView), typeof(ExtendedScrollViewRenderer))]
[assembly: ExportRenderer(typeof(CameraShutterButton), typeof(CameraShutterButtonRenderer))]
[assembly: ExportRenderer(typeof(Image), typeof(CustomImageRenderer))]
[assembly: ExportRenderer(typeof(CustomListView), typeof(CustomListViewRenderer))]
[assembly: ExportRenderer(typeof(BorderlessImageButton), typeof(BorderlessImageButtonRenderer))]
[assembly: ExportRenderer(typeof(QrScannerView), typeof(QrScannerViewRenderer))]
[assembly: ExportRenderer(typeof(CameraPreview), typeof(CameraPreviewRenderer))]
[assembly: ExportRenderer(typeof(EditableImage), typeof(EditableImageRenderer))]
[assembly: ExportRenderer(typeof(SegmentedControl), typeof(SegmentedControlRenderer))]
[assembly: ExportRenderer(typeof(PhotoFormEntry.Thumbnail), typeof(PhotoViewRenderer))]
[assembly: ExportCell(typeof(FileStoreCell), typeof(FileStoreCellRenderer))]
[assembly: ExportCell(typeof(ListItemCell), typeof(ListItemCellRenderer))]
[assembly: ExportCell(typeof(TreeViewCell), typeof(TreeViewCellRenderer))]
