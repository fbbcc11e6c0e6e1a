/*
 * Checks WidgetProtector.TryGetClearedJson on a layout diff. Entries tied to the given paths must
 * leave the Removed, Added and Modified parts of both Properties and Sources, while all other
 * entries remain. A diff whose HasChanges is false must make the method return false.
 */
namespace CYVETIX.ChangeObjectValue.Tests
{
    using CYVETIX.ChangeObjectValue.BizLogic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using Xunit;

    public class WidgetProtectorTests
    {
        [Fact]
        public void TryGetClearedJsonDropsEntriesUnderThePathsAndKeepsTheOthers()
        {
            // A null constructor argument is enough for this method.
            var protector = new WidgetProtector(null);
            var diff = @"{""HasChanges"":true,""Changes"":{
                ""Properties"":{""Removed"":[""NewA"",""Kept""],""Added"":[{""Path"":""NewA.Sub""},{""Path"":""Other""}],""Modified"":{""NewA"":{""Path"":""NewA""},""Mine"":{""Path"":""Mine""}}},
                ""Sources"":{""Removed"":[""Update"",""Lookup""],""Added"":[{""Name"":""Update"",""Path"":""api/Update""},{""Name"":""y"",""Path"":""Update""}],""Modified"":{""Update"":{},""Lookup"":{}}}}}";

            Assert.True(protector.TryGetClearedJson(diff, new[] { "NewA", "Update" }, out var cleared));
            var changes = JObject.Parse(cleared)["Changes"];
            Assert.Equal(new[] { "Kept" }, changes["Properties"]["Removed"].ToObject<string[]>());
            // NewA.Sub counts as lying under NewA, so it is dropped from Added along with NewA
            // itself.
            Assert.Equal("Other", (string)changes["Properties"]["Added"].Single()["Path"]);
            Assert.Equal(new[] { "Mine" }, ((JObject)changes["Properties"]["Modified"]).Properties().Select(p => p.Name));
            Assert.Equal(new[] { "Lookup" }, changes["Sources"]["Removed"].ToObject<string[]>());
            // Sources are matched by Name: the added entry named y stays even though its Path is
            // Update.
            Assert.Equal("y", (string)changes["Sources"]["Added"].Single()["Name"]);
            Assert.Equal(new[] { "Lookup" }, ((JObject)changes["Sources"]["Modified"]).Properties().Select(p => p.Name));

            Assert.False(protector.TryGetClearedJson(@"{""HasChanges"":false,""Changes"":{}}", new[] { "NewA" }, out cleared));
        }
    }
}
