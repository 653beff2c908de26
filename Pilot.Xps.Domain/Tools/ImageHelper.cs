/*
 * Prepares image files for placing into XPS pages, gathers the facts needed to do so, and creates
 * scratch folders for the results. ConvertImageToFormatGoodForXps returns either the original path
 * or new files in a temp directory. A BMP is re-encoded to one PNG, a single-frame image is passed
 * through, and a multi-frame image is split into one file per frame using the encoder of its own
 * format. GetImageInfo maps a JPEG, PNG or TIFF file to its XPS image type, with size and
 * resolution. Temp files and folders are left for the caller to remove.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.Common;
using Pilot.Xps.Domain.Render;

namespace Pilot.Xps.Domain.Tools
{
    static class ImageHelper
    {
        public static IEnumerable<string> ConvertImageToFormatGoodForXps(string imageFilename, string tempDirName)
        {
            if (!File.Exists(imageFilename))
            {
                throw new FileNotFoundException(string.Format("Файл с именем {0} не найден. Проверьте правильность аргументов командной строки.", imageFilename));
            }

            Image image;
            try
            {
                // Any load failure is rethrown as FileLoadException, with the original exception
                // kept as the inner exception.
                image = Image.FromFile(imageFilename);
            }
            catch (Exception ex)
            {
                throw new FileLoadException(string.Format("Не удалось загрузить изображение из файла \"{0}\". Возможно, файл повреждён, либо не является изображением.", imageFilename), ex);
            }
            using (image)
            {
                // The frame count is taken from the first frame dimension only, and that same
                // count is used for every dimension in the loop below.
                var pageDimensionId = image.FrameDimensionsList[0];
                var currentPageDimension = new FrameDimension(pageDimensionId);
                var framesCount = image.GetFrameCount(currentPageDimension);
                // An encoder matching the source format is required even on the paths that don't
                // use it, so a format GDI+ can read but not write is rejected here.
                var imageCodecInfo = GetImageCodecInfo(image);
                if (imageCodecInfo == null)
                    throw new FileFormatException(string.Format("Формат изображения не поддерживается. FormatId = {0}, файл \"{1}\"", image.RawFormat.Guid, imageFilename));
                if (ImageFormat.Bmp.Equals(image.RawFormat))
                {
                    var pngCodecInfo = ImageCodecInfo.GetImageEncoders().FirstOrDefault(enc => enc.FormatID.Equals(ImageFormat.Png.Guid));
                    if (pngCodecInfo == null)
                        throw new FileFormatException("В системе не найден кодек формата png");
                    var tempFileName = GetTempFileName(tempDirName);
                    image.Save(tempFileName, pngCodecInfo, null);
                    // The BMP result is always a single PNG file, even if the bitmap reports
                    // several frames.
                    return new[] { tempFileName };
                }
                if (image.FrameDimensionsList.Length <= 1 && !(framesCount > 1))
                {
                    // The original path is returned rather than a copy, so the caller must not
                    // delete it as if it were a temp file.
                    return new[] { imageFilename };
                }
                var result = new List<string>();
                EncoderParameters tiffCompressionParameters = null;
                //bitonal tiff compressed by ccittrle codec does not supported by xpssdk 
                if (imageCodecInfo.FormatID.Equals(ImageFormat.Tiff.Guid) && image.PixelFormat == PixelFormat.Format1bppIndexed)
                {
                    //compress tiff by ccitt4
                    tiffCompressionParameters = new EncoderParameters(1);
                    tiffCompressionParameters.Param[0] = new EncoderParameter(Encoder.Compression, (long)EncoderValue.CompressionCCITT4);
                }
                // Each frame is saved to its own temp file in frame order, so the returned list
                // follows that order; tiffCompressionParameters is null for every case except
                // bitonal TIFF, which leaves the encoder defaults in place.
                foreach (var dimensionId in image.FrameDimensionsList)
                {
                    for (var frame = 0; frame < framesCount; frame++)
                    {
                        var convertedImageFilename = GetTempFileName(tempDirName);
                        var dimension = new FrameDimension(dimensionId);
                        image.SelectActiveFrame(dimension, frame);
                        image.Save(convertedImageFilename, imageCodecInfo, tiffCompressionParameters);
                        result.Add(convertedImageFilename);
                    }
                }
                return result;
            }
        }

        public static ImageInfo GetImageInfo(string imageFilename)
        {
            using (var image = Image.FromFile(imageFilename))
            {
                var imageCodecInfo = GetImageCodecInfo(image);
                if (imageCodecInfo == null)
                    throw new FileFormatException(string.Format("Формат изображения не поддерживается. FormatId = {0}, файл \"{1}\"", image.RawFormat.Guid, imageFilename));
                XpsImageType xpsImageType;
                // Only these three formats map to an XPS image type; a BMP falls through to the
                // throw below, so it has to go through ConvertImageToFormatGoodForXps first.
                if (ImageFormat.Jpeg.Equals(image.RawFormat))
                {
                    xpsImageType = XpsImageType.JpegImageType;
                }
                else if (ImageFormat.Png.Equals(image.RawFormat))
                {
                    xpsImageType = XpsImageType.PngImageType;
                }
                else if (ImageFormat.Tiff.Equals(image.RawFormat))
                {
                    xpsImageType = XpsImageType.TiffImageType;
                }
                else
                    throw new FileFormatException(string.Format("Формат изображения не поддерживается в xps-документах. FormatId = {0}, файл \"{1}\"", image.RawFormat.Guid, imageFilename));
                return new ImageInfo
                {
                    XpsImageType = xpsImageType,
                    Width = image.Size.Width,
                    Height = image.Size.Height,
                    HorizontalResolution = image.HorizontalResolution,
                    VerticalResolution = image.VerticalResolution,
                    Uri = imageFilename
                };
            }
        }

        public static ImageCodecInfo GetImageCodecInfo(Image image)
        {
            var codecInfos = ImageCodecInfo.GetImageEncoders();
            return codecInfos.FirstOrDefault(t => t.FormatID == image.RawFormat.Guid);
        }

        private static string GetTempFileName(string tempDirName)
        {
            string filename;
            do
            {
                // Only checks that the random name is free; the file itself is created later by
                // Image.Save.
                filename = Path.Combine(tempDirName, Path.GetRandomFileName());
            } while (File.Exists(filename));
            return filename;
        }

        public static string CreateTempDir(string prefix = "")
        {
            string directory;
            var productTempDir = GetTempPath("Pilot-XpsRender");
            do
            {
                // The random name loses its dot and gets prefix in front, and it is retried until
                // no folder of that name exists; the folder is then created.
                directory = Path.Combine(productTempDir, prefix + Path.GetRandomFileName().Replace(".", string.Empty));
            } while (Directory.Exists(directory));
            Directory.CreateDirectory(directory);
            return directory;
        }

        private static string GetTempPath(string productName)
        {
            string temp = Path.Combine(SpecialDirectoryProvider.GetTempPath(), productName);
            if (!Directory.Exists(temp))
                Directory.CreateDirectory(temp);
            return temp;
        }
    }
}
