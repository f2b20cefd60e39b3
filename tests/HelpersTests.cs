using System;
using System.IO;
using System.Linq;
using JPK.Helpers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JPK.Tests
{
    /// <summary>
    /// Test parallelization is disabled for the assembly because these tests write the stored
    /// company data, recent file lists and language setting.
    /// </summary>
    public class HelpersTests : JpkTest
    {
        [Fact]
        public void SchemaWhitelistAcceptsOnlyListedCombinations()
        {
            Assert.True(Helper.checkIfSchemaIsValid("JPK_VAT", "1", "1-2E"));
            Assert.True(Helper.checkIfSchemaIsValid("JPK_VAT_DEBUG", "3", "1-1"));
            Assert.True(Helper.checkIfSchemaIsValid("JPK_FA", "3", "1-0"));
            Assert.True(Helper.checkIfSchemaIsValid("JPK_PKPIR", "2", "1-0"));
            Assert.False(Helper.checkIfSchemaIsValid("JPK_PKPIR", "1", "1-0"));
            // The version match is case sensitive: "1-2e" is refused while "1-2E" is accepted.
            Assert.False(Helper.checkIfSchemaIsValid("JPK_VAT", "1", "1-2e"));
            Assert.False(Helper.checkIfSchemaIsValid("JPK_FA", "4", "1-0"));
            Assert.False(Helper.checkIfSchemaIsValid("JPK_XYZ", "1", "1-0"));
        }

        [Fact]
        public void DefaultFileNamesNeverOverwrite()
        {
            string dir = Path.GetDirectoryName(TempFile("x"));
            Assert.Equal("JPK_WB.xml", FileHelper.GetDefaultXmlName(dir, "JPK_WB"));
            File.WriteAllText(TempFile("JPK_WB.xml"), "");
            File.WriteAllText(TempFile("JPK_WB (1).xml"), "");
            // Existing names are skipped by counting up from (1): with "JPK_WB.xml" and "JPK_WB
            // (1).xml" present, the next name is "JPK_WB (2).xml".
            Assert.Equal("JPK_WB (2).xml", FileHelper.GetDefaultXmlName(dir, "JPK_WB"));
            File.WriteAllText(TempFile("JPK_WB.xlsx"), "");
            // Each extension is counted on its own; the xml files do not affect the xlsx name.
            Assert.Equal("JPK_WB (1).xlsx", FileHelper.GetDefaultExcelName(dir, "JPK_WB"));
        }

        [Fact]
        public void RecentFilesAreKeptPerNipAndExtension()
        {
            // A random NIP so the lists start empty regardless of earlier runs.
            string nip = Guid.NewGuid().ToString("N").Substring(0, 10);
            var list = new RecentFileList();
            for (int i = 1; i <= AppConfig.MaxNumberOfFiles; i++)
                list.AddFile("plik" + i + ".xlsx", nip, "xlsx");
            list.AddFile("plik.xml", nip, "jpk");

            // Adding a path already in the list moves it to the end without a duplicate.
            list.AddFile("plik1.xlsx", nip, "xlsx");
            Assert.Equal("plik1.xlsx", list.GetData(nip, "xlsx").Last().Path);

            // Going over MaxNumberOfFiles drops the oldest entry. Since plik1 was moved to the
            // end, that entry is plik2.
            list.AddFile("nowy.xlsx", nip, "xlsx");
            var xlsx = list.GetData(nip, "xlsx").Select(f => f.Path).ToList();
            Assert.Equal(AppConfig.MaxNumberOfFiles, xlsx.Count);
            Assert.DoesNotContain("plik2.xlsx", xlsx);
            Assert.Equal("nowy.xlsx", xlsx.Last());
            // The jpk list is kept apart from the xlsx list and is untouched.
            Assert.Equal(new[] { "plik.xml" }, list.GetData(nip, "jpk").Select(f => f.Path));

            list.RemoveFile("nowy.xlsx", nip, "xlsx");
            Assert.DoesNotContain("nowy.xlsx", list.GetData(nip, "xlsx").Select(f => f.Path));
        }

        [Fact]
        public void CompanyDataIsLoadedByNip()
        {
            SaveCompany();
            var saved = new PodmiotList().GetData(Nip);
            Assert.Equal("Firma Testowa Sp. z o.o.", saved.PelnaNazwa);
            Assert.Equal("1471", saved.KodUrzedu);
            // An unknown NIP yields an object with empty fields, not null.
            Assert.Null(new PodmiotList().GetData("0000000000").PelnaNazwa);
        }

        [Fact]
        public void TextsFollowTheStoredLanguage()
        {
            Assert.Equal("Błąd", LanguageHelper.getName("msg_blad"));
            Properties.Settings.Default.Language = "eng";
            try
            {
                Assert.Equal("Error", LanguageHelper.getName("msg_blad"));
                Assert.Equal("TIN:", LanguageHelper.getName("main_window", "nip_label"));
            }
            finally
            {
                // Restores Polish even when an assertion fails, since the setting is shared with
                // the other tests.
                Properties.Settings.Default.Language = "pl";
            }
        }
    }
}
