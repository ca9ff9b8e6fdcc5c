using System;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.ICS.DTO;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Exceptions
{
    /// <summary>
    /// Represents the error raised when several matching transactions are found.
    /// </summary>
    /// <seealso cref="System.Exception" />
    internal class MultipleTransactionsException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MultipleTransactionsException"/> class.
        /// </summary>
        /// <param name="error">The error.</param>
        public MultipleTransactionsException(ICSError error) => Error = error;

        /// <summary>
        /// Keeps the service error for callers. Message ignores it and is always the localised
        /// text, read in the current UI culture at access time.
        /// </summary>
        public ICSError Error { get; private set; }

        /// <summary>
        /// Gets a message that describes the current exception.
        /// </summary>
        /// <returns>The error message that explains the reason for the exception, or an empty string("").</returns>
        public override string Message => Resources.Language.ErrMultipleTransactions;
    }
}
