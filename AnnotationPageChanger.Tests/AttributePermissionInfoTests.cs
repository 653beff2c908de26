/*
 * Tests how AttributePermissionInfo parses permission entries. "&name" entries become attribute
 * references, integer strings become org unit ids, and other strings are dropped.
 * ExtractAllOrgUnits joins the literal ids with the ids held by int-array attributes.
 */
using System.Collections.Generic;
using ChangeChildrenStateActivity;
using NUnit.Framework;

namespace AnnotationPageChanger.Tests
{
    [TestFixture]
    public class AttributePermissionInfoTests
    {
        [Test]
        public void Entries_are_parsed_into_org_units_and_attribute_names()
        {
            // "x" and "" are neither a reference nor a number, so they are missing from the packed
            // result; references are packed before ids.
            var info = new AttributePermissionInfo(new[] { "&signers", "12", "x", "", "5" });

            Assert.That(info.OrgUnits, Is.EqualTo(new[] { 12, 5 }));
            Assert.That(info.OrgUnitAttributes, Is.EqualTo(new[] { "signers" }));
            Assert.That(info.PackToStringArray(), Is.EqualTo(new[] { "&signers", "12", "5" }));
            // A null entry list packs to an empty array.
            Assert.That(new AttributePermissionInfo((IEnumerable<string>)null).PackToStringArray(), Is.Empty);
        }

        [Test]
        public void All_org_units_come_from_the_literals_and_int_array_attributes()
        {
            var info = new AttributePermissionInfo(new[] { "&signers", "&title", "&missing", "12" });
            var attributes = new Dictionary<string, object> { { "signers", new[] { 3, 12 } }, { "title", "4" } };

            // The literal 12 comes first, then 3 and 12 from "signers", with the duplicate kept;
            // "title" holds a string rather than an int array and "&missing" has no value, so
            // neither adds ids.
            Assert.That(info.ExtractAllOrgUnits(attributes), Is.EqualTo(new[] { 12, 3, 12 }));
            // With a null dictionary only the literal ids remain.
            Assert.That(info.ExtractAllOrgUnits((IDictionary<string, object>)null), Is.EqualTo(new[] { 12 }));
        }
    }
}
