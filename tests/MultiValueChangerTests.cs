/*
 * Calls MultiValueChanger directly against DataStore.Current through DataStoreDbProvider. A valid
 * request must be written into the referenced ticket and its notes. A request without
 * ObjectReferences must be refused with a PandoraException.
 */
namespace CYVETIX.ChangeObjectValue.Tests
{
    using System;
    using System.Data;
    using System.Linq;
    using CYVETIX.ChangeObjectValue.BizLogic;
    using Matrix42.Common;
    using Matrix42.Persistence.Contracts;
    using Newtonsoft.Json.Linq;
    using update4u.SPS.DataLayer;
    using Xunit;

    public class MultiValueChangerTests
    {
        private static readonly Guid Action = new Guid("33333333-3333-3333-3333-333333333333");

        [Fact]
        public void UpdateMultipleWritesTheValuesIntoEachReferencedObject()
        {
            var file = TestStore.Load();
            var changer = new MultiValueChanger(new ConsoleLog(), new DataStoreDbProvider());
            changer.UpdateMultiple(JObject.Parse(@"{
                ""ObjectReferences"": [{""EntityName"": ""DemoTicketType"", ""ID"": ""44444444-0000-0000-0000-000000000001""}],
                ""NewPriority"": 5, ""NewOwner"": ""66666666-0000-0000-0000-000000000009"", ""NewNote"": ""Done""}"), Action);

            // read back from the data file
            var data = DataStore.Load(file).Data;
            // The data file is loaded anew, so the assertions see what was persisted rather than
            // the in-memory tables; the ticket is found by its Expression-ObjectID column.
            var ticket = data.Tables["DemoTicketClassBase"].Rows.Cast<DataRow>().First(r => r.Field<Guid>("Expression-ObjectID") == new Guid("44444444-0000-0000-0000-000000000001"));
            Assert.Equal(5, ticket["Priority"]);
            Assert.Equal(new Guid("66666666-0000-0000-0000-000000000009"), ticket["Owner"]);
            // Fields absent from the request keep their earlier state: Title its text and DueDate
            // its null.
            Assert.Equal("Printer jams", ticket["Title"]);
            Assert.True(ticket.IsNull("DueDate"));
            // NewNote adds a row after the existing note rather than replacing it.
            Assert.Equal(new[] { "Reported by phone", "Done" }, data.Tables["DemoTicketNoteClass"].Rows.Cast<DataRow>().Select(r => r.Field<string>("Note")));
        }

        [Fact]
        public void UpdateMultipleRefusesARequestWithoutObjectReferences()
        {
            TestStore.Load();
            var changer = new MultiValueChanger(new ConsoleLog(), new DataStoreDbProvider());
            var error = Assert.Throws<PandoraException>(() => changer.UpdateMultiple(JObject.Parse(@"{""NewPriority"": 5}"), Action));
            // The refusal is checked by part of its message only.
            Assert.Contains("has to be re-enabled", error.Message);
        }
    }
}
