/*
 * Carries what an error prompt shows: a title, a message, the choices offered to the user, and an
 * optional action to run on retry. The static factory fills in a localized server-error prompt
 * whose only choice is going back.
 */
using Microsoft.Xbox.Samples.Video.Common.Resources;
using System;

namespace Microsoft.Xbox.Samples.Video.Common.Exceptions
{
    public class ErrorData
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public ErrorOptions ErrorOptionsProvided { get; set; }

        /// <summary>
        /// The factory leaves this null, so callers must check it before invoking it.
        /// </summary>
        public Action ActionOnRetry { get; set; }

        public static ErrorData CreateServerErrorData()
        {
            // The localized message text is used as a format string with "Valraria" as its first
            // argument.
            return new ErrorData()
            {
                Title = Localization.GetByLocalizationKey("ErrorPromptServerErrorTitle"),
                Message = string.Format(Localization.GetByLocalizationKey("ErrorPromptServerErrorMessage"), "Valraria"),
                ErrorOptionsProvided = ErrorOptions.GoBack
            };
        }
    }
}
