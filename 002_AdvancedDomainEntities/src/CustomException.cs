/*
 * Copies a System.Exception into a plain object with settable properties, so that a whole
 * exception chain can be kept and passed around as data.
 */
using System;

namespace Advanced.Domain.Entities
{
    public class CustomException
    {
        public object Data { get; set; }
        public string HelpLink { get; set; }
        public string HResult { get; set; }
        public CustomException InnerException { get; set; }
        public string Message { get; set; }
        public string Source { get; set; }
        public string StackTraceString { get; set; }

        /// <summary>
        /// Builds the copy recursively, turning each InnerException into a nested CustomException,
        /// so a chain of three exceptions gives three nested objects. HResult is stored as decimal
        /// text, so -5 becomes "-5".
        /// </summary>
        public static CustomException GetException(Exception e)
        {
            return new CustomException()
            {
                Data = e.Data == null ? null : e.Data,
                HelpLink = e.HelpLink == null ? null : e.HelpLink,
                HResult = e.HResult.ToString(),
                Message = e.Message == null ? null : e.Message,
                Source = e.Source == null ? null : e.Source,
                StackTraceString = e.StackTrace == null ? null : e.StackTrace,
                InnerException = e.InnerException == null ? null : CustomException.GetException(e.InnerException)
            };
        }
    }
}
