/*
 * Filters label and barcode XML by a boolean Floating attribute: text label XML is a root whose
 * child elements are kept or removed, while barcode XML is one element kept whole or dropped. A
 * missing Floating attribute counts as false, so such elements are treated as constant.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Pilot.Xps.Domain
{
    internal static class XpsHelper
    {
        public static string GetConstantTextLabel(string xmlString)
        {
            return GetFilteredTextLabel(xmlString, true);
        }

        public static string GetFloatingTextLabel(string xmlString)
        {
            return GetFilteredTextLabel(xmlString, false);
        }

        public static string GetConstantBarcode(string xmlString)
        {
            return GetFilteredBarcode(xmlString, false);
        }

        public static string GetFloatingBarcode(string xmlString)
        {
            return GetFilteredBarcode(xmlString, true);
        }

        /// <summary>
        /// removeFloating true removes children with Floating true; false does the reverse.
        /// Example: a root with children L Floating="true" and plain L keeps only the plain L for
        /// the constant call. No children left gives null; null or empty input is returned
        /// unchanged.
        /// </summary>
        private static string GetFilteredTextLabel(string xmlString, bool removeFloating)
        {
            if (string.IsNullOrEmpty(xmlString))
            {
                return xmlString;
            }

            var xmlElements = XElement.Parse(xmlString);
            xmlElements.Elements().Where(Predicate(removeFloating)).Remove();

            return !xmlElements.Elements().Any() ? null : xmlElements.ToString();
        }

        /// <summary>
        /// Here the flag names the state to keep: the element is returned reserialized when its
        /// Floating value equals isFloating, else null.
        /// </summary>
        private static string GetFilteredBarcode(string xmlString, bool isFloating)
        {
            if (string.IsNullOrEmpty(xmlString))
            {
                return xmlString;
            }

            var xmlElement = XElement.Parse(xmlString);
            return Predicate(isFloating)(xmlElement) ? xmlElement.ToString() : null;
        }

        /// <summary>
        /// Casting a missing attribute to bool? gives null, which GetValueOrDefault turns into
        /// false; a value that is not a valid boolean makes the cast throw.
        /// </summary>
        private static Func<XElement, bool> Predicate(bool isFloating) => e => ((bool?)e.Attribute("Floating")).GetValueOrDefault() == isFloating;
    }
}
