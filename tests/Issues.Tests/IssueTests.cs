/*
 * Checks how a new issue takes its values from a form definition, how
 * PreparePropValuesToSaveRequest turns property values into strings before saving, and how grid
 * rows stored in list properties become instances of their own. All tests start from
 * TestData.NewIssue, whose form gives classification "Quality", discipline "Civil" and form id
 * "f1".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using IssuesProvider;
using IssuesProvider.IrsModel;
using Xunit;

namespace Issues.Tests
{
    public class IssueTests
    {
        [Fact]
        public void NewIssueTakesTheFormsValuesAndRelatesToTheForm()
        {
            var issue = TestData.NewIssue();

            // relationshipInstances and changeState are reached only through the
            // NewInstanceWithRelations cast.
            var instance = (NewInstanceWithRelations)issue.Instance;
            Assert.Equal("new", instance.changeState);
            // A new issue has no id until the service assigns one.
            Assert.Null(instance.instanceId);
            Assert.Equal("Quality", instance.properties["_Classification"]);
            Assert.Equal("Civil", instance.properties["_Discipline"]);
            Assert.Equal("Crack", issue.Subject);
            Assert.Equal("Model A", issue.ModelName);
            // At creation, the created and modified dates are set to the same value.
            Assert.Equal(instance.properties["_CreatedDate"], instance.properties["_ModifiedDate"]);
            // The only relation goes to the form, identified by the form definition's FormId,
            // "f1".
            var relation = instance.relationshipInstances.Single();
            Assert.Equal("FormData", relation.className);
            Assert.Equal("f1", relation.relatedInstance.instanceId);
            Assert.Equal("Form", relation.relatedInstance.className);
        }

        [Fact]
        public void SaveRequestTurnsDatesMultiListsAndEmptyStringsIntoStrings()
        {
            var issue = TestData.NewIssue();
            var date = new DateTime(2026, 5, 4, 3, 2, 1);
            // Each property holds a different kind of value: a date, filled and empty multi lists,
            // and an empty string.
            issue.Instance.properties["Due"] = date;
            issue.Instance.properties["Tags_multi"] = new ArrayList { "a", "b" };
            issue.Instance.properties["multi_Zones"] = new ArrayList();
            issue.Instance.properties["Note"] = "";

            issue.PreparePropValuesToSaveRequest();

            // A date is written in the round-trip "o" format.
            Assert.Equal(date.ToString("o"), issue.Instance.properties["Due"]);
            // Names ending in "_multi" and names starting with "multi_" are both treated as lists
            // and joined with commas.
            Assert.Equal("a,b", issue.Instance.properties["Tags_multi"]);
            // An empty list gives an empty string, and that in turn becomes null.
            Assert.Null(issue.Instance.properties["multi_Zones"]);
            // Plain empty strings are also sent as null.
            Assert.Null(issue.Instance.properties["Note"]);
        }

        [Fact]
        public void GridRowsAreInstancesOfTheirPropertyAndRenderAfterTheIssue()
        {
            var issue = TestData.NewIssue();
            var row = new Dictionary<string, object> { { "id", 5 }, { "Part", "bolt" } };
            issue.Instance.properties["Parts"] = new ArrayList { row };
            // This list also holds a dictionary but is not expected to produce a grid row; only
            // Parts does.
            issue.Instance.properties["Tags__multi"] = new ArrayList { new Dictionary<string, object> { { "id", "x" } } };

            var rows = issue.GetGridItems();

            var item = Assert.Single(rows);
            Assert.Equal("Parts", item.className);
            // The integer id 5 becomes the string instance id "5".
            Assert.Equal("5", item.instanceId);
            // The row dictionary itself becomes the item's properties, not a copy of it.
            Assert.Same(row, item.properties);
            Assert.Equal("Parts", issue.GridItemsClass);

            var rendered = new JavaScriptSerializer().Deserialize<InstanceList>(issue.AsJsonListForRender()).ToList();
            // The issue is rendered first and its grid rows after it.
            Assert.Equal(new[] { "Defect", "Parts" }, rendered.Select(i => i.className));
            Assert.Equal("bolt", rendered[1].properties["Part"]);
        }
    }
}
