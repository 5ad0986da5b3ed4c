/*
 * Builds shared test fixtures: one approved "Defect" form definition with its layout JSON, and a
 * new issue made from it. Each call returns new objects, so tests cannot change each other's data.
 */
using System.Collections.Generic;
using IssuesProvider;
using IssuesProvider.IrsModel;

namespace Issues.Tests
{
    internal static class TestData
    {
        /// <summary>
        /// The layout has a panel of three labeled controls, bound to _Subject, Priority and Parts,
        /// plus an image. Only two of these appear under DataBindings, and one label uses a
        /// non-ASCII character.
        /// </summary>
        public const string Definition = @"{""Form"":{""Width"":640,""Height"":480,
 ""Controls"":[{""Panel"":{""Children"":[
  {""LabeledControl"":{""ElementId"":""e1"",""Label"":{""Label"":{""DisplayLabel"":""Subject:""}},""Control"":{""TextBox"":{}},""IsRequired"":true,""Binding"":""_Subject""}},
  {""LabeledControl"":{""ElementId"":""e2"",""Label"":{""Label"":{""DisplayLabel"":""Priorité""}},""Control"":{""ComboBox"":{},""ListItems"":""Low,High""},""Binding"":""Priority""}},
  {""LabeledControl"":{""ElementId"":""e3"",""Label"":{""Label"":{""DisplayLabel"":""Parts""}},""Control"":{""Grid"":{},""ListItems"":""Part,Qty""},""Binding"":""Parts""}},
  {""Image"":{""ImageId"":""logo""}}]}}],
 ""DataBindings"":[{""DataBinding"":{""ElementId"":""e1"",""Binding"":""_Subject"",""DisplayLabel"":""Subject""}},
  {""DataBinding"":{""ElementId"":""e2"",""Binding"":""Priority""}}]}}";

        /// <summary>
        /// Status defaults to "Approved", and tests can pass another status.
        /// </summary>
        public static FormDefinition FormDefinition(string status = "Approved")
        {
            // FormId "f1" becomes the target of the issue's form relation, and Discipline and
            // Classification are copied onto the issue as "_Discipline" and "_Classification".
            return new FormDefinition(new Instance
            {
                className = "FormDefinition",
                schemaName = "Forms_EC_Mapping",
                instanceId = "7",
                properties = new Dictionary<string, object>
                {
                    {"Name", "Defect form"}, {"ClassName", "Defect"}, {"ClassDisplayLabel", "Defect"},
                    {"Discipline", "Civil"}, {"Classification", "Quality"}, {"FormId", "f1"},
                    {"Status", status}, {"Definition", Definition}
                }
            });
        }

        /// <summary>
        /// Gives the issue class "Defect", subject "Crack" and model name "Model A", which the
        /// tests check for.
        /// </summary>
        public static Issue NewIssue()
        {
            return new Issue("Defect", FormDefinition(), "Crack", "Model A", new IrsProject("repo"));
        }
    }
}
