using System;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

public static class BuildInfo
{
    /// <summary>
    /// The program's assembly version, sent to the server with every request.
    /// </summary>
    public static string GetVersion()
    {
        return typeof(BuildInfo).Assembly.GetName().Version.ToString();
    }

    /// <summary>
    /// A picture loaded from the given address.
    /// </summary>
    public static ImageSource LoadImage(string url)
    {
        return new BitmapImage(new Uri(url, UriKind.Absolute));
    }
}
