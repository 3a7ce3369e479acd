/*
 * Holds the outcome of a service call as a success flag, error type and text, and a typed result,
 * with a helper that turns the error text into a sentence.
 */
using System;

namespace Elvevik
{
    public class ElvevikServiceResponse<T> : EventArgs
    {
        public ElvevikServiceResponse()
        {
            // A new response counts as successful until Success is set to false.
            this.Success = true;
        }

        public bool Success { get; set; }

        public string ErrorType { get; set; }

        public string Error { get; set; }

        public T Result { get; set; }

        /// <summary>
        /// Returns an empty string when Error is null or empty; otherwise trims it and adds a final
        /// period, so " Timed out " becomes "Timed out.". ErrorType is not included.
        /// </summary>
        public string GetFullMessage()
        {
            var message = string.Empty;

            if (!string.IsNullOrEmpty(this.Error))
            {
                message = this.Error;
                message = message.Trim();
                if (!message.EndsWith("."))
                {
                    message += ".";
                }
            }

            return message;
        }
    }
}
