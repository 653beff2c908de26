/*
 * Names of the page attributes that describe text stamps and barcodes, and of the layout
 * properties such an element carries: page range, text and font settings, rotation and scale,
 * offsets, size, alignment and canvas placement. The class only declares string constants and
 * keeps no state.
 */
namespace Pilot.Xps.Domain
{
    /// <summary>
    /// Each value is a compile-time constant copied into the code that uses it, so changing a
    /// string changes the key that every user looks for once rebuilt.
    /// </summary>
    internal class BarcodeLabelsConstants
    {
        /// <summary>
        /// Имя атрибута текстового штампа на странице.
        /// </summary>
        public const string TEXT_LABEL_ATTRIBUTE_NAME = "text_label";

        /// <summary>
        /// Имя атрибута штриход-кода на странице.
        /// </summary>
        public const string BAR_CODE_ATTRIBUTE_NAME = "barcode";

        /// <summary>
        /// Имя атрибута текстового штампа. Указывает на страницы документа, на которые будет добавлен этот штамп.
        /// </summary>
        public const string TEXT_LABEL_PAGE_RANGE = "PageRange";

        public const string HIDE_IF_EMPTY_VALUE_ATTRIBUTE = "HideIfEmptyValue";

        public const string TEXT_WRAP = "TextWrapping";

        public const string TEXT = "Text";

        public const string TEXT_ALIGNMENT = "TextAlignment";

        public const string FONT_SIZE = "FontSize";

        public const string FONT_FAMILY = "FontFamily";

        public const string FLOATING_ATTRIBUTE = "Floating";

        public const string ANGLE_ATTRIBUTE = "Angle";

        public const string SCALE_ATTRIBUTE = "Scale";

        public const string TEXT_ONLY_ATRRIBUTE = "TextOnly";

        public const string SHOW_TEXT_ATTRIBUTE = "ShowText";

        public const string KEEP_WITHIN_PAGE_BOUNDS_ATTRIBUTE = "KeepWithinPageBounds";

        public const string OFFSET_X = "OffsetX";

        public const string OFFSET_Y = "OffsetY";

        public const string WIDTH = "Width";

        public const string HEIGHT = "Height";

        public const string HORIZONTAL_ALIGNMENT = "HorizontalAlignment";

        public const string VERTICAL_ALIGNMENT = "VerticalAlignment";

        public const string TEXT_BLOCK = "TextBlock";

        /// <summary>
        /// The canvas positions use dotted names in the form of attached properties, such as
        /// Canvas.Left, rather than plain property names.
        /// </summary>
        public const string CANVAS_LEFT = "Canvas.Left";

        public const string CANVAS_RIGHT = "Canvas.Right";

        public const string CANVAS_BOTTOM = "Canvas.Bottom";

        public const string CANVAS_TOP = "Canvas.Top";

        public const string CANVAS_CENTER_X = "Canvas.Center.X";

        public const string CANVAS_CENTER_Y = "Canvas.Center.Y";
    }
}
