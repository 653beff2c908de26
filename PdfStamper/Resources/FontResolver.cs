/*
 * Supplies fonts to PDFsharp. The family named by FONT_NAME, in any style, resolves to one regular
 * face whose bytes are read from the embedded TTF. Every other family is passed on to the platform
 * resolver.
 */
using System;
using System.IO;
using PdfSharp.Fonts;

namespace PdfStamper.Resources
{
    class FontResolver: IFontResolver
    {
        private const string RobotoRegularFontName = "Roboto#Regular";
        
        public byte[]? GetFont(string faceName)
        {
            // Only the face name handed out by ResolveTypeface below is served here. Any other
            // name throws NotSupportedException.
            if (faceName != RobotoRegularFontName)
                throw new NotSupportedException($"Font '{faceName}' is not supported.");

            using (var fontStream = EmbeddedResources.GetEmbeddedFont("Roboto-Regular.ttf"))
            {
                if (fontStream == null)
                    return null;

                using (var memoryStream = new MemoryStream())
                {
                    fontStream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }
        
        public FontResolverInfo? ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            // Bold and italic flags are ignored for this family, so the bold heading font of
            // production stamps still maps to the regular face.
            if (familyName.Equals(Constants.FONT_NAME, StringComparison.OrdinalIgnoreCase))
            {
                return new FontResolverInfo(RobotoRegularFontName);
            }

            return PlatformFontResolver.ResolveTypeface(familyName, isBold, isItalic);
        }
    }
}
