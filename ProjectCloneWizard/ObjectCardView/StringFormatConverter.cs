/*
 * Multi-value converter that formats values[0] with the composite format string in values[1]. It
 * uses the culture named in the optional values[2], or else the current UI culture.
 */
using System;
using System.Globalization;
using Welletec.Pilot.Theme.Tools;

namespace ProjectCloneWizard.ObjectCardView
{
    public class StringFormatConverter : BaseValueConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2)
            {
                return null;
            }

            var attributeValue = values[0];
            var format = values[1] as string;
            string cultureString = null;

            if (values.Length > 2)
            {
                cultureString = values[2] as string;
            }

            // A null value or an empty format yields null.
            if (attributeValue == null || string.IsNullOrEmpty(format))
            {
                return null;
            }

            try
            {
                // The value appears only where the format has a {0} placeholder; for example, 5
                // with "{0:D3}" gives "005". An unknown culture name or a malformed format throws,
                // and the catch returns the format text itself.
                return string.Format(string.IsNullOrEmpty(cultureString)
                        ? CultureInfo.CurrentUICulture
                        : new CultureInfo(cultureString), format,
                    attributeValue);
            }
            catch
            {
                return format;
            }
        }
    }
}
