using System;

namespace HandPunchAdmin.ViewModels
{
    public class ImportExportException : Exception
    {
        /// <summary>
        /// Carries only a message; no inner exception is kept.
        /// </summary>
        public ImportExportException(string message) : base(message) { }
    }
}
