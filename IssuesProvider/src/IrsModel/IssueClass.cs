namespace IssuesProvider.IrsModel
{
    /// <summary>
    /// Issue class data structure wrapper
    /// </summary>
    public class IssueClass
    {
        /// <summary>
        /// Calculcate the hash code
        /// </summary>
        /// <returns>Hash code to use</returns>
        public override int GetHashCode()
        {
            // Uses the same two names as Equals, so equal instances hash alike; XOR means swapped
            // names also collide.
            return DisplayName.GetHashCode() ^ ClassName.GetHashCode();
        }

        /// <summary>
        /// determine if single instance is equal to another
        /// </summary>
        /// <param name="obj">object to test against</param>
        public override bool Equals( object obj )
        {
            if( obj == null )
                return false;

            var other = obj as IssueClass;
            if( other == null )
                return false;
            // Both names are compared ordinally and case-sensitively, so "Bug" and "bug" are
            // different classes.
            return other.DisplayName.Equals( DisplayName ) && other.ClassName.Equals( ClassName );
        }

        /// <summary>
        /// Gets / sets readable common name
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets / Sets technical name
        /// </summary>
        public string ClassName { get; set; }
    }
}
