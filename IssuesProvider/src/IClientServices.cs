namespace IssuesProvider
{
    /// <summary>
    /// What the host hands in: its messages, its main window and its sign-in.
    /// </summary>
    public interface IClientServices : IMessageProvider, ISessionProvider
    {
    }
}
