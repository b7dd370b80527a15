/*
 * Pairs an exception with the local time at which this wrapper was created.
 */
using System;

namespace Advanced.Domain.Entities
{
    public class ExceptionAdvanced
    {
        public ExceptionAdvanced()
        {
            Data = DateTime.Now;
            Exception = null;
        }

        public DateTime Data { get; set; }

        public Exception Exception { get; set; }
    }
}
