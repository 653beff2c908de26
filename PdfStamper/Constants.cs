/*
 * Shared constants: the stamp settings key, the font family the resolver maps, the suffix of
 * stamp-position files and the heading of production stamps.
 */
namespace PdfStamper
{
    class Constants
    {
        public const string STAMP_FEATURE_KEY = "StampSettings-53b7b7b8-85af-4092-abf5-951c451d6862";

        public const string FONT_NAME = "Roboto";
        
        public const string SIGNATURE_STAMP_EXT = ".stamp.sys";

        public static string INTO_PRODUCTION = "В ПРОИЗВОДСТВО РАБОТ";
    }
}
