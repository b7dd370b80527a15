/*
 * Pairs an error message with a result list, and initializes both so that neither starts as null.
 */
namespace AlveTra.API.Domain
{
    public class Retorno<T>
    {
        public string erro  { get; set; } = string.Empty;
        public List<T> lista { get; set; } = new List<T>();
    }
}
