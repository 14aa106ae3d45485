/*
 * Tests the writers that keep VistA concepts as codes of the bed-management vocabularies: insert,
 * update only on a changed name, finding the code again after reopening, delete, and not touching
 * codes of other sites.
 */
using System.Linq;
using BMS.ServicesWrapper;
using InfoWorld.EVS.CTSMAPI;
using Xunit;
using VistA = BMS.VistaIntegration.Data;

namespace BMS.VistaWorker2.Writer.Tests
{
    public class VocabularyWriterTests : WriterTestBase
    {
        private void WritesConcept<T>(string vocabulary, string codeSystem, string code) where T : VistA.Concept, new()
        {
            // IEN 12 gives the site-scoped code "500_12"; the specialty vocabulary uses the bare
            // "12".
            var concept = new T { IEN = "12", Name = "FIRST NAME" };
            Insert(concept);
            var stored = Store.Codes[vocabulary].Single();
            Assert.Equal(new[] { code, codeSystem, vocabulary, "FIRST NAME" }, new[] { stored.code, stored.codeSystem, stored.codeSystemName, stored.displayName });

            Assert.False(Update(concept));
            concept.Name = "SECOND NAME";
            Assert.True(Update(concept));
            Assert.Equal("SECOND NAME", Store.Codes[vocabulary].Single().displayName);

            Manager.Close();
            // After reopening, the writer must find the stored code again, so an unchanged concept
            // is neither a change nor a duplicate.
            Manager.Open(Site);
            Assert.False(Update(concept));
            Assert.Single(Store.Codes[vocabulary]);

            using (var writer = Manager.MakeEntityWriter<T>()) writer.Delete(concept);
            Assert.Empty(Store.Codes[vocabulary]);
        }

        [Fact]
        public void EachVocabularyWriterInsertsUpdatesFindsAgainAndDeletes()
        {
            WritesConcept<VistA.OrderableItem>("BM_ORDERABLE_ITEM", "2.12.24.38", "500_12");
            WritesConcept<VistA.Specialty>("BM_SPECIALTY", "2.12.24.39", "12");
            WritesConcept<VistA.FacilityTreatingSpecialty>("BM_FACILITY_TREATING_SPECIALTY", "2.12.24.44", "500_12");
            WritesConcept<VistA.FacilityMovementType>("BM_FACILITY_MOVEMENT_TYPE", "2.12.24.43", "500_12");
            WritesConcept<VistA.MedicalCenterDivision>("BM_MEDICAL_CENTER_DIVISION", "2.12.24.47", "500_12");
        }

        [Fact]
        public void ACodeOfAnotherSiteIsNotTakenForThisSites()
        {
            Store.AddCode(new CDWithProperties { code = "600_12", codeSystemName = "BM_FACILITY_TREATING_SPECIALTY", displayName = "OTHER SITE" });
            // "600_12" is of another site and "5001_12" starts with "500"; neither may be taken
            // for this site's "500_12".
            Store.AddCode(new CDWithProperties { code = "5001_12", codeSystemName = "BM_FACILITY_TREATING_SPECIALTY", displayName = "OTHER SITE" });
            // No "500_12" exists yet, so Update inserts it and reports a change.
            Assert.True(Update(new VistA.FacilityTreatingSpecialty { IEN = "12", Name = "THIS SITE" }));
            var codes = Store.Codes["BM_FACILITY_TREATING_SPECIALTY"];
            Assert.Equal(3, codes.Count);
            Assert.Equal("THIS SITE", codes.Single(c => c.code == "500_12").displayName);
            Assert.All(codes.Where(c => c.code != "500_12"), c => Assert.Equal("OTHER SITE", c.displayName));
        }
    }
}
