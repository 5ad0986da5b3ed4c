using System;
using System.Linq.Expressions;

namespace IssuesPresentation.Utils
{
	public static class PropertySupport
	{
		/// <summary>
		/// The name of the property that "() => Property" reads.
		/// </summary>
		public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
		{
			return ((MemberExpression)propertyExpression.Body).Member.Name;
		}
	}
}
