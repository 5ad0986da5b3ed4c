/*
 * Checks how comments and attachments made on an issue become new instances linked to that issue,
 * and how audit records are read back from an issue's related instances. Each test serializes
 * through the provider's JSON methods and then deserializes with JavaScriptSerializer, so it
 * checks the text that would be sent and not only the objects in memory. The issue id is set to
 * "12" before anything is built on it, so the test can check which instance a relation points to.
 */
using System.Linq;
using System.Web.Script.Serialization;
using IssuesProvider;
using IssuesProvider.IrsModel;
using Xunit;

namespace Issues.Tests
{
    public class InstanceTests
    {
        [Fact]
        public void CommentRelatesForwardToItsIssueAndSendsOneInstance()
        {
            var issue = TestData.NewIssue();
            // A fresh issue from TestData has no id, so one is set here before the comment is
            // built; the relation is expected to carry this id.
            issue.Instance.instanceId = "12";

            var comment = new Comment(issue, "Looks fine");

            // AsJson puts one instance under an "instance" key, which InstanceWrapper reads back.
            var sent = new JavaScriptSerializer().Deserialize<InstanceWrapper>(comment.AsJson()).instance;
            Assert.True(sent.IsComment);
            Assert.Equal("new", sent.changeState);
            Assert.Equal("Looks fine", sent.Comment.Text);
            // The cast is needed because relationshipInstances is reached through
            // NewInstanceWithRelations and not through the general Instance type.
            var relation = ((NewInstanceWithRelations)comment.Instance).relationshipInstances.Single();
            Assert.Equal("forward", relation.direction);
            Assert.Equal("12", relation.relatedInstance.instanceId);
            // The relation must also appear in the serialized text, not only on the object.
            Assert.Contains("\"relationshipInstances\"", comment.AsJson());
        }

        [Fact]
        public void AttachmentRelatesBackwardToItsIssueAndListsOneInstance()
        {
            var issue = TestData.NewIssue();
            issue.Instance.instanceId = "12";

            var attachment = new Attachment(issue, "photo.png", "Wall", "e4");

            // An attachment is sent as a list through AsJsonList, where a comment is sent as one
            // wrapped instance.
            var sent = new JavaScriptSerializer().Deserialize<InstanceList>(attachment.AsJsonList()).Single();
            Assert.True(sent.IsAttachment);
            Assert.Equal("photo.png", sent.Attachment(issue).Name);
            Assert.Equal("Wall", sent.properties["Caption"]);
            Assert.Equal("e4", sent.properties["Binding"]);
            var relation = ((NewInstanceWithRelations)attachment.Instance).relationshipInstances.Single();
            Assert.Equal("backward", relation.direction);
            Assert.Equal("12", relation.relatedInstance.instanceId);
            // With the two-argument constructor, the Binding key is left out entirely and not
            // stored as null.
            Assert.False(new Attachment(issue, "a.txt").Instance.properties.ContainsKey("Binding"));
        }

        [Fact]
        public void AuditRecordsAreReadFromTheIssuesRelatedInstances()
        {
            // The issue has two related instances, a comment and an audit record, and only the
            // audit record should pass the IsAuditRecord filter. Its second change has no OldValue
            // and a numeric NewValue.
            const string json = @"{""instances"":[{""className"":""Defect"",""instanceId"":""12"",""properties"":{},
                ""relationshipInstances"":[
                 {""className"":""_InstanceComments"",""relatedInstance"":{""className"":""_Comment"",""properties"":{""Text"":""x""}}},
                 {""className"":""_InstanceAudit"",""relatedInstance"":{""className"":""AuditRecord"",""properties"":{
                   ""RecordBy"":""Ann"",""RecordDate"":""2026-05-04T03:02:01"",""Action"":""Modified"",
                   ""Values"":[{""Property"":""Priority"",""OldValue"":""Low"",""NewValue"":""High""},{""Property"":""Count"",""NewValue"":3}]}}}]}]}";

            var issue = new JavaScriptSerializer().Deserialize<InstancesWithRelInstancesList>(json).Single();
            var records = issue.relationshipInstances.Where(r => r.relatedInstance.IsAuditRecord).Select(r => r.relatedInstance.AuditRecord).ToList();

            var record = Assert.Single(records);
            Assert.Equal("Ann", record.RecordBy);
            Assert.Equal(new System.DateTime(2026, 5, 4, 3, 2, 1), record.RecordDate);
            // "Count:>" shows that both the missing OldValue and the numeric NewValue 3 are
            // expected to come out null or empty, since string concatenation turns null into
            // nothing.
            Assert.Equal(new[] { "Priority:Low>High", "Count:>" }, record.Changes.Select(c => c.Property + ":" + c.OldValue + ">" + c.NewValue));
        }
    }
}
