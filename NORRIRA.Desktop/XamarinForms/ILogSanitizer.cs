namespace NORRIRA.Desktop.XamarinForms
{
    /// <summary>
    /// Masks sensitive values in a log message before LogHelper writes it.
    /// </summary>
    public interface ILogSanitizer
    {
        string GetSanitizedLogMessage(string source);
    }
}
