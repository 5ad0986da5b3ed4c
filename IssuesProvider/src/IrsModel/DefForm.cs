/*
 * Holds a width and a height as two integer properties.
 */
namespace IssuesProvider.IrsModel
{
    public class DefForm
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
