/*
 * Checks two behaviours with xUnit facts: temporary file names from TempDirectory, including
 * cleanup on Close, and NoNullFieldDocument nulling every index value at once.
 */
using System.IO;
using GALRANIA.Common;
using Xunit;

namespace EvvoMex.Tests
{
    /// <summary>
    /// The rules that the release rests on.
    /// </summary>
    public class RuleTests : HostTest
    {
        [Fact]
        public void TempDirectoryGivesUnusedNamesAndCloseRemovesWhatIsLeft()
        {
            TempDirectory.Open("Tests", 2);
            string first = TempDirectory.NewShortFileName(".pdf");
            File.WriteAllText(first, "left behind");
            // Two numbers to choose from, one of them taken: every new name is the other one.
            string second = TempDirectory.NewShortFileName(".pdf");
            // Five draws make it unlikely that a repeat of the taken name goes unnoticed by luck.
            for (int i = 0; i < 5; i++)
            {
                Assert.NotEqual(first, TempDirectory.NewShortFileName(".pdf"));
            }
            Assert.Equal(Path.GetDirectoryName(first), Path.GetDirectoryName(second));
            Assert.Equal(".pdf", Path.GetExtension(second));

            // The file written earlier is still there, so this checks that Close deletes a
            // directory that is not empty.
            TempDirectory.Close();
            Assert.False(Directory.Exists(Path.GetDirectoryName(first)));
        }

        [Fact]
        public void NoNullFieldDocumentNullsAllFieldsWhenOneIsNull()
        {
            Document some = new Document { Values = new[] { "BC1", null, "x" }, Pages = new string[0] };
            NoNullFieldDocument nulled = new NoNullFieldDocument(some);
            // One null among three values makes all three read back as null.
            Assert.Equal(new string[] { null, null, null }, new[] { nulled.GetIndexDataValue(0), nulled.GetIndexDataValue(1), nulled.GetIndexDataValue(2) });

            // An empty string is not null, so these values are expected back unchanged.
            Document none = new Document { Values = new[] { "BC1", "" }, Pages = new string[0] };
            NoNullFieldDocument kept = new NoNullFieldDocument(none);
            Assert.Equal(new[] { "BC1", "" }, new[] { kept.GetIndexDataValue(0), kept.GetIndexDataValue(1) });
        }
    }
}
