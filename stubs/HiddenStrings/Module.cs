// Stand-in for the original build's hidden-string module (Module.fi/fj/fk/fl/fm).
// The original keeps the program's own strings out of the reader's sight; they are not decoded
// here and no text table exists. Each call returns a placeholder naming the entry, e.g.
// "fj#289646870": the same call always gives the same text, different entries give different
// texts. A job that needs the real text (a XAML locator, a page or process name) cannot work here.
public class Module
{
    public static T fi<T>(uint entry) => Placeholder<T>(nameof(fi), entry);

    public static T fj<T>(uint entry) => Placeholder<T>(nameof(fj), entry);

    public static T fk<T>(uint entry) => Placeholder<T>(nameof(fk), entry);

    public static T fl<T>(uint entry) => Placeholder<T>(nameof(fl), entry);

    public static T fm<T>(uint entry) => Placeholder<T>(nameof(fm), entry);

    private static T Placeholder<T>(string method, uint entry) => (T)(object)(method + "#" + entry);
}
