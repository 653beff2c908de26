/*
 * Splits an attribute's "editable for positions" entries into fixed org unit ids and names of
 * attributes that hold org unit ids. It then resolves both against an object's attribute values
 * into one sequence of ids. AnnotationPageChanger uses this to decide whether the current person
 * may edit an annotation.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.SDK;

namespace ChangeChildrenStateActivity
{
    public class AttributePermissionInfo
    {
        /// <summary>
        /// A leading '&amp;' marks an entry as an attribute name rather than an id.
        /// </summary>
        const char ATTRIBUTE_NAME_MARKER = '&';

        public AttributePermissionInfo()
        {
            OrgUnits = new List<int>();
            OrgUnitAttributes = new List<string>();
        }

        public AttributePermissionInfo(IAttribute attribute)
            : this(attribute.EditableForPositionsSource())
        {
        }

        public AttributePermissionInfo(IEnumerable<string> editableForPositionsSource)
            : this()
        {
            if (editableForPositionsSource == null)
                return;

            foreach (var str in editableForPositionsSource)
            {
                // For example, "&Reviewers" becomes attribute name "Reviewers" and "42" becomes id
                // 42. An empty entry or one like "abc" is dropped.
                if (str.Length > 0 && str[0] == ATTRIBUTE_NAME_MARKER)
                {
                    OrgUnitAttributes.Add(str.Substring(1));
                }
                else
                {
                    int parsedOuId;
                    if (int.TryParse(str, out parsedOuId))
                        OrgUnits.Add(parsedOuId);
                }
            }
        }

        public List<int> OrgUnits { get; }

        public List<string> OrgUnitAttributes { get; }


        public string[] PackToStringArray()
        {
            // This is the reverse of parsing: names regain the marker, and Union removes duplicate
            // strings.
            return OrgUnitAttributes.Select(x => string.Format("{0}{1}", ATTRIBUTE_NAME_MARKER, x))
                .Union(OrgUnits.Select(x => x.ToString()))
                .ToArray();
        }

        public IEnumerable<int> ExtractAllOrgUnits(IDataObject obj)
        {
            return ExtractAllOrgUnits(obj.Attributes);
        }

        /// <summary>
        /// A lazy iterator that yields the fixed ids first, then the ids from each named attribute.
        /// Missing attributes and values that are not int[] are skipped. With null attributes only
        /// the fixed ids come out, and duplicates are not removed.
        /// </summary>
        public IEnumerable<int> ExtractAllOrgUnits(IDictionary<string, object> attributes)
        {
            foreach (var ouId in OrgUnits)
                {
                yield return ouId;
            }

            if (OrgUnitAttributes != null)
            {
                if (attributes == null)
                    yield break;

                foreach (var attrName in OrgUnitAttributes)
                {
                    object obj;
                    if (attributes.TryGetValue(attrName, out obj))
                    {
                        if (obj is int[] orgUnitIds)
                        {
                            foreach (var attrOuId in orgUnitIds)
                            {
                                yield return attrOuId;
                            }
                        }
                    }
                }
            }
        }
    }
}
