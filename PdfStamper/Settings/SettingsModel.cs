/*
 * Stamp settings for one document type, read from JSON. They hold the stamp's header text and
 * logo, and the role that selects the production stamp. They also hold the corner and millimetre
 * offsets of the first stamp, the target page, and the millimetre shift between successive stamps.
 */
using PdfStamper.Resources;

namespace PdfStamper.Settings
{
    class SettingsModel
    {
        public string TypeName { get; set; }
        
        /// <summary>
        /// Drawn as the logo of signature stamps only. Null draws no logo.
        /// </summary>
        public byte[]? Image { get; set; }
        
        public string StampHeader { get; set; }
     
        public string IntoProductionRole { get; set; }
        
        public Position Position { get; set; }
        
        public int OffsetX { get; set; }
    
        public int OffsetY { get; set; }
        
        /// <summary>
        /// A 1-based page number, used only when IsOnLastPage is false.
        /// </summary>
        public int PageNumber { get; set; }
        
        public bool IsOnLastPage { get; set; }
        
        /// <summary>
        /// Millimetres added to the start point after each stamp that has no saved position.
        /// OffsetPreviousY works the same way vertically.
        /// </summary>
        public int OffsetPreviousX { get; set; }
        
        public int OffsetPreviousY { get; set; }

        public static SettingsModel GetDefault()
        {
            // The default logo is read from the embedded resource, and ToByteArray closes that
            // stream. A missing resource leaves Image null.
            return new SettingsModel
            {
                TypeName = string.Empty,
                Image = EmbeddedResources.GetEmbeddedImage("logo.png")?.ToByteArray(),
                StampHeader = "Подлинник электронного документа, подписанного ЭП, хранится в системе электронного документооборота Pilot",
                IntoProductionRole = "В производство работ", 
                Position = Position.LeftBottom,
                OffsetX = 70,
                OffsetY = 125,
                IsOnLastPage = true,
                PageNumber = 1,
                OffsetPreviousX = 0,
                OffsetPreviousY = 30
            };
        }
    }
}
