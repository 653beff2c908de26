/*
 * Builds a display title for a data object. A stored smart-folder title attribute takes
 * precedence, and the root object shows its type's title. Otherwise the texts of the type's
 * attributes are joined with " - " in the type's attribute order.
 */
using Welletec.Pilot.SDK;
using System.Linq;
using System.Text;

namespace ProjectCloneWizard
{
    public static class DataObjectExtentions
    {
        public static string GetTitle(this IDataObject dataObject)
        {
            var type = dataObject.Type;
            var attributes = dataObject.Attributes;
            if (attributes.ContainsKey("SmartFolderTitle 3AE3FFC8-A776-4E61-87D0-FFD8B50CBBA8"))
            {
                return attributes["SmartFolderTitle 3AE3FFC8-A776-4E61-87D0-FFD8B50CBBA8"].ToString();
            }
            if (dataObject.Id == SystemObjectIds.RootObjectId)
            {
                return type.Title;
            }
            var result = new StringBuilder();
            foreach (var attr in type.Attributes)
            {
                var text = GetAttributeText(dataObject, attr);
                // A separator is added only before a non-empty text once something is written, so
                // the texts "A", "", "B" give "A - B".
                if (result.Length != 0 && !string.IsNullOrEmpty(text))
                    result.Append(" - ");
                result.Append(text);
            }
            return result.ToString();

        }

        static string GetAttributeText(IDataObject dataObject, IAttribute attr)
        {
            // Numerator attributes never contribute text, "$Title" always does, and other
            // attributes only when marked for the objects explorer.
            if (attr.Type == AttributeType.Numerator)
                return string.Empty;

            // A missing value leaves text null, which StringBuilder.Append adds as nothing.
            dataObject.Attributes.TryGetValue(attr.Name, out var value);
            var text = value?.ToString();
            if (attr.Name == "$Title")
                return text;

            if (attr.ShowInObjectsExplorer)
                return text;

            return string.Empty;
        }

    }

}
