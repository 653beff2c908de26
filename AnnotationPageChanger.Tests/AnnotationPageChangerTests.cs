/*
 * Tests the menu command that moves a remark to the page the user clicks next. SetUp builds mocked
 * repository, modifier and viewer objects and a remark whose "annotation" attribute holds an XML
 * list of XpsAnnotation entries. It then gives the changer a toolbar context with the viewed
 * version and the document's actual snapshot. A menu Build with a remark selection adds
 * "changeAnnotationPage" only when every rule holds. A click on that item subscribes the changer
 * to viewer clicks, and the next left click writes the new page and point through the modifier.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Moq;
using NUnit.Framework;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.SDK.Toolbar;

namespace AnnotationPageChanger.Tests
{
    [TestFixture]
    public class AnnotationPageChangerTests
    {
        /// <summary>
        /// The current person's only position; it is listed in the "editors" attribute, so the
        /// remark and the person share an org unit.
        /// </summary>
        private const int PositionId = 7;
        /// <summary>
        /// Both the viewed version and the Created time of the actual file snapshot, so by default
        /// the newest version is the one being viewed.
        /// </summary>
        private static readonly DateTime Version = new DateTime(2026, 5, 1, 12, 0, 0);
        /// <summary>
        /// Matches the format of the "annotation" attribute: one XML list with an entry per
        /// version.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<XpsAnnotation>));

        private Mock<IObjectModifier> _modifier;
        private Mock<IObjectBuilder> _objectBuilder;
        private Mock<IXpsViewer> _viewer;
        private Mock<IObjectsRepository> _repository;
        private Mock<IDataObject> _remark;
        private Mock<IMenuBuilder> _menuBuilder;
        private Dictionary<string, object> _attributes;
        private AnnotationPageChanger _changer;
        /// <summary>
        /// Receives the value passed to SetAttribute("annotation", ...), so a test can read back
        /// the XML that was written.
        /// </summary>
        private string _savedXml;

        [SetUp]
        public void SetUp()
        {
            _modifier = new Mock<IObjectModifier>();
            _objectBuilder = new Mock<IObjectBuilder>();
            _viewer = new Mock<IXpsViewer>();
            _repository = new Mock<IObjectsRepository>();
            // DefaultValue.Mock makes members with no setup return mocks instead of null, so
            // chained builder calls inside Build keep working.
            _menuBuilder = new Mock<IMenuBuilder> { DefaultValue = DefaultValue.Mock };

            var position = Mock.Of<IPosition>(p => p.Position == PositionId);
            // Id 1 matches the person id in the GetCurrentAccess setup below.
            var person = Mock.Of<IPerson>(p => p.Id == 1 && p.Positions == new ReadOnlyCollection<IPosition>(new[] { position }));
            _repository.Setup(r => r.GetCurrentPerson()).Returns(person);
            // ViewEdit passes the edit-access rule; the "no edit access" case replaces it with
            // View.
            _repository.Setup(r => r.GetCurrentAccess(It.IsAny<Guid>(), 1)).Returns(AccessLevel.ViewEdit);

            // "&editors" refers to the remark attribute named "editors", which holds org unit ids;
            // the ampersand marks an attribute reference, as AttributePermissionInfoTests shows.
            var attribute = Mock.Of<IAttribute>(a => a.Name == "annotation" && a.EditableForPositionsSource() == new[] { "&editors" });
            var type = Mock.Of<IType>(t => t.Attributes == new ReadOnlyCollection<IAttribute>(new[] { attribute }));
            // The stored entry is dated the day before Version, so the viewed version has no entry
            // of its own; the empty "annotation"+Ticks key marks the remark as actual for Version.
            _attributes = new Dictionary<string, object>
            {
                { "annotation", Xml(new XpsAnnotation { Kind = "TextNote", PageNumber = 1, PositionX = 5, PositionY = 6, Version = Version.AddDays(-1), Data = "text" }) },
                { "annotation" + Version.Ticks, "" },
                { "editors", new[] { 3, PositionId } }
            };
            _remark = new Mock<IDataObject>();
            _remark.Setup(o => o.Id).Returns(Guid.NewGuid());
            _remark.Setup(o => o.Type).Returns(type);
            _remark.Setup(o => o.Attributes).Returns(_attributes);

            // Edit hands out the builder whose SetAttribute call is captured into _savedXml.
            _modifier.Setup(m => m.Edit(_remark.Object)).Returns(_objectBuilder.Object);
            _objectBuilder.Setup(b => b.SetAttribute("annotation", It.IsAny<string>()))
                .Callback<string, string>((n, v) => _savedXml = v).Returns(_objectBuilder.Object);

            _changer = new AnnotationPageChanger(_modifier.Object, _viewer.Object, _repository.Object);
            // The snapshot time and SelectedVersion are equal, so this toolbar Build tells the
            // changer that the newest version is viewed.
            var document = Mock.Of<IDataObject>(d => d.ActualFileSnapshot == Mock.Of<IFilesSnapshot>(s => s.Created == Version));
            _changer.Build(Mock.Of<IToolbarBuilder>(), new XpsRenderContext { SelectedVersion = Version, DataObject = document });
        }

        private static string Xml(params XpsAnnotation[] annotations)
        {
            var writer = new StringWriter();
            Serializer.Serialize(writer, annotations.ToList());
            return writer.ToString();
        }

        private DocumentAnnotationsListContext Selection(params IDataObject[] remarks) =>
            new DocumentAnnotationsListContext { SelectedAnnotations = remarks };

        /// <summary>
        /// Clears earlier invocations so that only the AddItem calls from this Build are counted.
        /// </summary>
        private bool Offered(DocumentAnnotationsListContext context)
        {
            _menuBuilder.Invocations.Clear();
            _changer.Build(_menuBuilder.Object, context);
            return _menuBuilder.Invocations.Any(i => i.Method.Name == nameof(IMenuBuilder.AddItem) && (string)i.Arguments[0] == "changeAnnotationPage");
        }

        [Test]
        public void The_item_is_offered_when_every_rule_holds()
        {
            Assert.That(Offered(Selection(_remark.Object)), Is.True);
        }

        /// <summary>
        /// Each case breaks exactly one rule, starting from the SetUp state in which the item is
        /// offered.
        /// </summary>
        [TestCase("two remarks")]
        [TestCase("no edit access")]
        [TestCase("no common org unit")]
        [TestCase("older version viewed")]
        [TestCase("not actual for the version")]
        [TestCase("sticky note")]
        public void The_item_is_not_offered_when_a_rule_fails(string rule)
        {
            var context = Selection(_remark.Object);
            switch (rule)
            {
                case "two remarks":
                    // The same remark listed twice still counts as two selected remarks.
                    context = Selection(_remark.Object, _remark.Object);
                    break;
                case "no edit access":
                    _repository.Setup(r => r.GetCurrentAccess(It.IsAny<Guid>(), 1)).Returns(AccessLevel.View);
                    break;
                case "no common org unit":
                    // Position 7 is dropped, so no org unit is shared.
                    _attributes["editors"] = new[] { 3 };
                    break;
                case "older version viewed":
                    // Views the previous day while the actual snapshot stays at Version; a marker
                    // for that day keeps the remark actual, so only the older-version rule fails.
                    _attributes["annotation" + Version.AddDays(-1).Ticks] = "";
                    _changer.Build(Mock.Of<IToolbarBuilder>(), new XpsRenderContext
                    {
                        SelectedVersion = Version.AddDays(-1),
                        DataObject = Mock.Of<IDataObject>(d => d.ActualFileSnapshot == Mock.Of<IFilesSnapshot>(s => s.Created == Version))
                    });
                    break;
                case "not actual for the version":
                    // Without the marker for Version, the remark is not actual for the viewed
                    // version.
                    _attributes.Remove("annotation" + Version.Ticks);
                    break;
                case "sticky note":
                    // A single sticky-note entry for the viewed version replaces the list.
                    _attributes["annotation"] = Xml(new XpsAnnotation { Kind = "TextStickyNote", Version = Version });
                    break;
            }
            Assert.That(Offered(context), Is.False);
        }

        /// <summary>
        /// With false, only the previous day's entry exists, so one entry for Version is expected
        /// to be added; with true, the Version entry is rewritten and the count stays the same.
        /// </summary>
        [TestCase(false)]
        [TestCase(true)]
        public void The_next_click_moves_the_remark_to_the_clicked_page(bool viewedVersionHasEntry)
        {
            var entries = (List<XpsAnnotation>)Serializer.Deserialize(new StringReader((string)_attributes["annotation"]));
            if (viewedVersionHasEntry)
            {
                entries.Add(new XpsAnnotation { Kind = "TextNote", PageNumber = 2, PositionX = 7, PositionY = 8, Version = Version, Data = "text" });
                _attributes["annotation"] = Xml(entries.ToArray());
            }
            _changer.OnMenuItemClick("changeAnnotationPage", Selection(_remark.Object));
            _viewer.Verify(v => v.SubscribeLeftMouseClick(_changer));

            // The first click sets page 3 at point (100, 200); the second click on page 9 must
            // change nothing.
            _changer.OnLeftMouseButtonClick(new XpsRenderClickPointContext { ClickPoint = new Point(100, 200), PageNumber = 3 });
            _changer.OnLeftMouseButtonClick(new XpsRenderClickPointContext { ClickPoint = new Point(1, 1), PageNumber = 9 });

            // Exactly one Apply shows that the second click came after the unsubscribe and was
            // ignored.
            _modifier.Verify(m => m.Apply(), Times.Once);
            _viewer.Verify(v => v.UnsubscribeLeftMouseClick(_changer));
            var saved = (List<XpsAnnotation>)Serializer.Deserialize(new StringReader(_savedXml));
            Assert.That(saved.Count, Is.EqualTo(viewedVersionHasEntry ? entries.Count : entries.Count + 1));
            // In the false case the new entry takes its Kind and Data from the previous day's
            // entry, the only one present.
            var moved = saved.Single(a => a.Version == Version);
            Assert.That(new object[] { moved.Kind, moved.PageNumber, moved.PositionX, moved.PositionY, moved.Data },
                Is.EqualTo(new object[] { "TextNote", 3, 100.0, 200.0, "text" }));
        }
    }
}
