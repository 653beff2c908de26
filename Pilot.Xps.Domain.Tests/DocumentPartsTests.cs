/*
 * Tests domain helpers. DocumentContext streams become visible only after Register,
 * PagesPrintOrder parses and validates page ranges, placeholders are filled from attribute values,
 * and FileLoader downloads in chunks from the archive's stored position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Moq;
using NUnit.Framework;
using Pilot.Xps.Domain.Context;
using Pilot.Xps.Domain.Print;
using Welletec.Pilot.Server.Api.Contracts;

namespace Pilot.Xps.Domain.Tests
{
    [TestFixture]
    public class DocumentPartsTests
    {
        [Test]
        public void A_created_stream_is_handed_out_only_once_registered()
        {
            using (var context = new DocumentContext(new MemoryStream(new byte[] { 1, 2, 3 })))
            {
                // A created stream stays hidden from GetStream until Register; once an area is
                // registered, a second CreateStream for it throws.
                var created = context.CreateStream(DocumentUsageArea.Signatures);
                created.Write(new byte[] { 7 }, 0, 1);
                Assert.That(context.GetStream(DocumentUsageArea.Signatures), Is.Null);
                created.Register();
                Assert.That(context.GetStream(DocumentUsageArea.Signatures).Length, Is.EqualTo(1));
                Assert.Throws<InvalidOperationException>(() => context.CreateStream(DocumentUsageArea.Signatures));

                // ModifyStream starts from the existing three bytes, so writing at position 3
                // gives a length of 4.
                var modified = context.ModifyStream(DocumentUsageArea.Original);
                modified.Position = 3;
                modified.Write(new byte[] { 4 }, 0, 1);
                Assert.That(context.GetStream(DocumentUsageArea.Original), Is.Null);
                modified.Register();
                Assert.That(context.GetStream(DocumentUsageArea.Original).Length, Is.EqualTo(4));
            }
        }

        /// <summary>
        /// Pages are 1-based: "2,4-" of 6 gives 2, 4, 5, 6; in "-2,9" page 9 lies beyond 6 and is
        /// dropped; "3-1" counts down; an empty range gives page 1 here; "x" gives no pages.
        /// </summary>
        [TestCase("2,4-", 6, new[] { 2, 4, 5, 6 })]
        [TestCase("-2,9", 6, new[] { 1, 2 })]
        [TestCase("3-1", 6, new[] { 3, 2, 1 })]
        [TestCase("All", 3, new[] { 1, 2, 3 })]
        [TestCase("", 3, new[] { 1 })]
        [TestCase("x", 3, new int[0])]
        public void Page_ranges_are_parsed(string range, int pages, int[] expected)
        {
            Assert.That(PagesPrintOrder.Parse(range, pages, 1), Is.EqualTo(expected));
        }

        [Test]
        public void An_open_range_is_valid_with_no_max_page()
        {
            // An open range passes with no page count, while page 0 fails.
            Assert.That(PagesPrintOrder.Validate("5-"), Is.True);
            Assert.That(PagesPrintOrder.Validate("0"), Is.False);
        }

        [Test]
        public void Placeholders_are_filled_from_the_attributes()
        {
            var attributes = new Dictionary<string, object> { { "Code", "A-1" }, { "date", new DateTime(2026, 3, 4) }, { "sheet", 2.5 } };
            // Names match without regard to case (code → Code, Date → date), the part after the
            // colon is a format string, and an unknown name is left as written.
            Assert.That("{code} {Date:yyyy.MM.dd} {sheet:0.00} {missing}".Format(attributes, null),
                Is.EqualTo("A-1 2026.03.04 " + 2.5.ToString("0.00") + " {missing}"));
        }

        [Test]
        public void Files_are_downloaded_in_chunks_from_their_position()
        {
            // 2,097,162 bytes, read from server position 100; the mock subtracts 100 to index the
            // content, and the test expects exactly three chunk requests.
            var content = Enumerable.Range(0, 2 * 1024 * 1024 + 10).Select(i => (byte)i).ToArray();
            var archive = new Mock<IFileArchiveApi>();
            var id = Guid.NewGuid();
            archive.Setup(a => a.GetFilePosition(id)).Returns(100);
            archive.Setup(a => a.GetFileChunk(id, It.IsAny<long>(), It.IsAny<int>()))
                .Returns<Guid, long, int>((f, position, count) => content.Skip((int)position - 100).Take(count).ToArray());

            Assert.That(new FileLoader(archive.Object).Download(id, content.Length), Is.EqualTo(content));
            archive.Verify(a => a.GetFileChunk(id, It.IsAny<long>(), It.IsAny<int>()), Times.Exactly(3));
        }
    }
}
