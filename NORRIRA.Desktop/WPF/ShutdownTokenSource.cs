using System.Threading;

namespace NORRIRA.Desktop.WPF
{
    /// <summary>
    /// Static instance of a global,centrol cancellation token source for the application.
    /// </summary>
    public static class ShutdownTokenSource
    {
        /// <summary>
        /// Convenience shortcut property to <see cref="TokenSource"/>.<see cref="CancellationToken"/>.
        /// </summary>
        public static CancellationToken Token => TokenSource.Token;

        /// <summary>
        /// One readonly instance for the whole process, so once cancelled, every Token read
        /// afterwards is already cancelled.
        /// </summary>
        public static readonly CancellationTokenSource TokenSource = new CancellationTokenSource();
    }
}
