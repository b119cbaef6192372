using System;

namespace SpectraControls
{
    /// <summary>
    /// Receives error messages, plain messages and statuses for display, and clears the shown
    /// statuses.
    /// </summary>
    public interface IStatusable
    {
        /// <summary>
        /// Вывод сообщения о ошибкаю
        /// </summary>
        /// <param name="ex"></param>
        void SetMessage(Exception ex);

        /// <summary>
        /// Вывод сообщения
        /// </summary>
        /// <param name="message"></param>
        void SetMessage(string message);

        /// <summary>
        /// Вывод состояния
        /// </summary>
        /// <param name="status"></param>
        void SetStatus(string status);

        /// <summary>
        /// Сброс состояния
        /// </summary>
        void ClearStatuses();
    }
}
