// Stands in for ExifLib.PCL (ExifReader.ReadJpeg, JpegInfo, ExifOrientation), handing the reading on to MetadataExtractor.
using System.IO;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using MetadataExtractor.Formats.Jpeg;

namespace ExifLib
{
    public enum ExifOrientation
    {
        TopLeft = 1,
        BottomRight = 3,
        TopRight = 6,
        BottomLeft = 8,
        Undefined = 9,
    }

    /// <summary>
    /// Holds only the orientation and the two date strings. ExifLib's JpegInfo also has fields such
    /// as Width, Height, Make and Model.
    /// </summary>
    public class JpegInfo
    {
        public ExifOrientation Orientation = ExifOrientation.Undefined;

        public string DateTime;

        public string DateTimeOriginal;
    }

    public static class ExifReader
    {
        public static JpegInfo ReadJpeg(Stream stream)
        {
            var directories = JpegMetadataReader.ReadMetadata(stream);
            var ifd0 = directories.OfType<ExifIfd0Directory>().FirstOrDefault();
            var subIfd = directories.OfType<ExifSubIfdDirectory>().FirstOrDefault();
            var info = new JpegInfo
            {
                DateTime = ifd0?.GetString(ExifDirectoryBase.TagDateTime),
                DateTimeOriginal = subIfd?.GetString(ExifDirectoryBase.TagDateTimeOriginal),
            };
            if (ifd0 != null && ifd0.TryGetInt32(ExifDirectoryBase.TagOrientation, out int orientation))
                info.Orientation = (ExifOrientation)orientation;
            return info;
        }
    }
}
