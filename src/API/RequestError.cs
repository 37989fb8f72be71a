/*
 * Holds the errors array of an error response and joins their messages into one string.
 */
using System;

namespace API
{
    [Serializable]
    public class RequestError
    {
        [Serializable]
        public class error
        {
            public int code;
            public string error_code;
            public string message;
        }

        public error[] errors;

        /// <summary>
        /// Appends each message followed by a newline, so messages "A" and "B" yield "A\nB\n" with
        /// a trailing newline; errors must not be null for the loop to run.
        /// </summary>
        public string GetErrorMessages()
        {
            string ermsg = string.Empty;

            foreach (error err in errors)
            {
                ermsg += err.message + "\n";
            }

            return ermsg;
        }
    }
}
