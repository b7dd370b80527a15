/*
 * A generic API reply holding a status, a message and a typed payload.
 */
using System;

namespace Advanced.Domain.Entities
{
    public class RetornoAPI<T>
    {
        public RetornoAPI()
        {
            // Creates a default payload for any T other than string; for a class type this needs a
            // parameterless constructor.
            if (typeof(T) != typeof(string))
                Retorno = Activator.CreateInstance<T>();
        }
        public string Status { get; set; }
        public T Retorno { get; set; }
        public string Mensagem { get; set; }
    }
}
