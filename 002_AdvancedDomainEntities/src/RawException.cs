/*
 * Wraps a logged exception: its time as unparsed text, the exception data and an index. CustomLog
 * reads it.
 */
namespace Advanced.Domain.Entities
{
    public class RawException
    {
        public RawException()
        {
        }

        public string ExceptionDateTime { get; set; }
        /// <summary>
        /// The information of Exception.
        /// </summary>
        public CustomException Exception { get; set; }

        public int Index { get; set; }
    }
}
