using SharpRaven;

public static class ErrorReporter
{
    /// <summary>
    /// The program's one error-reporting client.
    /// </summary>
    public static readonly RavenClient Client = new RavenClient();
}
