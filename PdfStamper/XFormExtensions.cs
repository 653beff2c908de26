/*
 * Reads an XForm's non-public _pdfForm field through reflection to get its PDF form XObject. The
 * result is null when the field is missing or holds another type.
 */
using System;
using System.Reflection;
using PdfSharp.Drawing;
using PdfSharp.Pdf.Advanced;

namespace PdfStamper
{
    internal static class XFormExtensions
    {
        public static PdfFormXObject? GetPdfFormXObject(this XForm form)
        {
            const string fieldName = "_pdfForm";
            Type type = form.GetType();
            FieldInfo? fieldInfo = type.GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
            
            return fieldInfo?.GetValue(form) as PdfFormXObject;
        }
    }
}
