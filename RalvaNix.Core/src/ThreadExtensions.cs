namespace RalvaNix.Core
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Класс расширения, добавляющий отмену в поток
    /// </summary>
    public static class ThreadExtensions
    {
        /// <summary>
        /// Приостановка потока
        /// </summary>
        /// <param name="millisecondsTimeout">Таймаут</param>
        /// <param name="cancellationToken">Токен отмены</param>
        public static void Sleep(int millisecondsTimeout, CancellationToken cancellationToken)
        {
            // Zero or negative timeouts return at once, without creating a task.
            if (millisecondsTimeout <= 0)
                return;

            // WaitAny does not throw when the token is cancelled, so cancellation just ends the
            // sleep early.
            Task.WaitAny(Task.Delay(millisecondsTimeout, cancellationToken));
        }
    }
}
