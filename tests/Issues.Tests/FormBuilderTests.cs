/*
 * Builds a form page from the test definition and an issue, then reads the page's file. It checks
 * that the definition's controls, size and script, and the issue's data with its grid row, appear
 * in the page.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using IssuesPresentation.FormRender;
using IssuesProvider.IrsModel;
using Xunit;

namespace Issues.Tests
{
    public class FormBuilderTests
    {
        [Fact]
        public void PageHoldsEachControlTheIssuesValuesAndTheGridRows()
        {
            var issue = TestData.NewIssue();
            issue.Instance.properties["Priority"] = "High";
            // A grid row is a list of property maps whose id becomes the row's instance id, as
            // checked below.
            issue.Instance.properties["Parts"] = new ArrayList { new Dictionary<string, object> { { "id", "r1" }, { "Part", "bolt<M8>" } } };

            // BuildFormPage gives the path of the page it writes, so the text is read back from
            // that file.
            var page = File.ReadAllText(new FormBuilder(new IrsProject("repo")).BuildFormPage(TestData.FormDefinition(), issue));

            Assert.Contains("<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\">", page);
            Assert.Contains("<tr><td>Subject:</td><td><input type=\"text\" data-binding=\"_Subject\"></td></tr>", page);
            Assert.Contains("<select data-binding=\"Priority\"><option></option><option>Low</option><option>High</option></select>", page);
            Assert.Contains("<table class=\"grid\" data-grid=\"Parts\" data-columns=\"Part,Qty\"><tr><th>Part</th><th>Qty</th>", page);
            Assert.Contains("<img data-image=\"logo\">", page);
            Assert.Contains("table.form { width: 640px; }", page);
            Assert.Contains("function blur()", page);
            // The data the script fills the controls from: the issue, then its row, with no markup
            // that could end the script early.
            Assert.Contains("var data = " + issue.AsJsonListForRender() + ";", page);
            Assert.Contains("\"_Subject\":\"Crack\"", page);
            Assert.Contains("\"Priority\":\"High\"", page);
            Assert.Contains("\"className\":\"Parts\",\"instanceId\":\"r1\"", page);
            // The raw value with angle brackets must not appear, so the row's text reaches the
            // page only in escaped form.
            Assert.DoesNotContain("bolt<M8>", page);
        }
    }
}
