/*
 * Lists a repository's issue classes and their form definitions, fetched from the service once, on
 * first use, and then kept.
 */
using System.Collections.Generic;
using System.Linq;

namespace IssuesProvider.IrsModel
{
    /// <summary>
    /// The repository that issues live in; its form definitions are loaded once.
    /// </summary>
    public class IrsProject
    {
        private List<FormDefinition> _formDefinitions;

        public IrsProject(string repository)
        {
            Repository = repository;
        }

        public string Repository { get; private set; }

        private List<FormDefinition> FormDefinitions
        {
            get
            {
                // The list is never cleared, so a project object keeps the definitions it first
                // fetched.
                if (null == _formDefinitions)
                    _formDefinitions = IrsClient.GetFormDefinitions(this).Instances.Select(i => new FormDefinition(i)).ToList();
                return _formDefinitions;
            }
        }

        public List<IssueClass> GetIssueClasses()
        {
            // This makes one entry per definition. A class with several definitions collapses to
            // one entry only if IssueClass objects with the same names compare equal.
            return FormDefinitions.Select(fd => new IssueClass { ClassName = fd.ClassName, DisplayName = fd.ClassDisplayLabel }).Distinct().ToList();
        }

        public List<FormDefinition> GetFormDefinitionByClass(IssueClass issueClass)
        {
            // Matched on class name only; an unknown class gives an empty list.
            return FormDefinitions.Where(fd => fd.ClassName == issueClass.ClassName).ToList();
        }
    }
}
