namespace Microsoft.Xbox.Samples.Video.Controls.Vui
{
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Static helpers that turn on-screen labels into the spoken forms used as speech semantic
    /// values.
    /// </summary>
    public static class VuiTextHelper
    {
        /// <summary>
        /// Converts display text into an equivalent semantic value
        /// </summary>
        /// <param name="displayText">Text on display</param>
        /// <returns>The equivalent in semantic text</returns>
        public static string DisplayTextToSemanticText(string displayText)
        {
            // custom semantic processing
            string text = CustomProcessing(displayText);

            // remove unhandled characters
            text = RemoveUnhandledCharacters(text);

            // convert all the digits
            text = ConvertNumbers(text);

            // convert all the special characters
            text = ConvertSpecialCharacters(text);

            // Order matters: unhandled characters are blanked before digits and "&" are spelled
            // out, so "&" and digits survive the mask. Example: "Top 10 & more!" becomes "Top one
            // zero and more ".
            return text;
        }

        /// <summary>
        /// Allows for customer prep-processing for text. This method is to be used to add any language specific processing. These can only be added based on Design/UX team input.
        /// </summary>
        /// <param name="text">Text to process</param>
        /// <returns>Processed text</returns>
        public static string CustomProcessing(string text)
        {
            // Null and empty input both yield an empty string, as in every step below, so the
            // pipeline never passes null on.
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            // Replace is case-sensitive, so only the lowercase forms are rewritten; "Genres" stays
            // as is.
            string processedText = text.Replace("genres", "zhahn ruhs");
            processedText = processedText.Replace("queue", "cue");

            return processedText;
        }

        public static string ConvertNumbers(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            // Each digit is spelled out on its own, so "42" becomes "fourtwo" with no space
            // between the words.
            Dictionary<string, string> digits = new Dictionary<string, string>
            {
                { "0", "zero" },
                { "1", "one" },
                { "2", "two" },
                { "3", "three" },
                { "4", "four" },
                { "5", "five" },
                { "6", "six" },
                { "7", "seven" },
                { "8", "eight" },
                { "9", "nine" }
            };

            // replace each digit with its word
            text = Regex.Replace(text,
                @"\d",
                x => digits[x.Value]);

            return text;
        }

        /// <summary>
        /// Converts all the special characters to a recognized comparable form.
        /// </summary>
        /// <param name="text">Text to process.</param>
        public static string ConvertSpecialCharacters(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            // Runs after RemoveUnhandledCharacters, which keeps "&" in its mask, so this
            // replacement still sees it.
            text = text.Replace("&", "and");

            return text;
        }

        /// <summary>
        /// Removes any unhandled special characters.
        /// </summary>
        /// <param name="text">Text to trim.</param>
        public static string RemoveUnhandledCharacters(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            // Letters, digits and the characters & ' : are kept; everything else, including spaces
            // and accented letters, becomes one space each, so runs of symbols leave runs of
            // spaces.
            string regexMask = "[^1234567890abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVQWXYZ&':]";
            string replaceText = " ";

            Regex regex = new Regex(regexMask);
            string newText = regex.Replace(text, replaceText);

            return newText;
        }
    }
}
