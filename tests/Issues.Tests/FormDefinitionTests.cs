/*
 * Checks that a test form definition reads as XML with three labelled controls, their labels,
 * control kind, list items, required flag and data bindings, and its size. It also checks that
 * only an approved status counts as approved.
 */
using System.Linq;
using System.Xml;
using Xunit;

namespace Issues.Tests
{
    public class FormDefinitionTests
    {
        [Fact]
        public void DefinitionReadsAsTheXmlTheFormIsBuiltFrom()
        {
            var definition = TestData.FormDefinition();

            var xml = definition.DefinitionXml;
            var controls = xml.SelectNodes("/root/Form/Controls/item/Panel/Children/item/LabeledControl").Cast<XmlElement>().ToList();
            Assert.Equal(new[] { "e1", "e2", "e3" }, controls.Select(c => c.SelectSingleNode("ElementId").InnerText));
            Assert.Equal("Subject:", controls[0].SelectSingleNode("Label/Label/DisplayLabel").InnerText);
            // A non-ASCII label must come through unchanged.
            Assert.Equal("Priorit\u00e9", controls[1].SelectSingleNode("Label/Label/DisplayLabel").InnerText);
            // The control's kind is the name of the first child under Control.
            Assert.Equal("ComboBox", controls[1].SelectSingleNode("Control").ChildNodes[0].Name);
            Assert.Equal("Low,High", controls[1].SelectSingleNode("Control/ListItems").InnerText);
            // Exactly one control is marked required.
            Assert.Single(xml.SelectNodes("/root/Form/Controls/item/Panel/Children/item/*/IsRequired[text()='true']"));
            Assert.Equal(2, xml.SelectNodes("/root/Form/DataBindings/item/DataBinding").Count);
            Assert.Equal(640, definition.Form.Width);
            Assert.Equal(480, definition.Form.Height);
        }

        [Fact]
        public void OnlyAnApprovedStatusApproves()
        {
            Assert.True(TestData.FormDefinition().IsApproved);
            // The default status approves; Draft does not.
            Assert.False(TestData.FormDefinition("Draft").IsApproved);
        }
    }
}
