/*
 * Holds one process-wide set of database connection settings and turns them into a connection
 * string. The four-argument GetInstance creates that instance once under a lock and validates it,
 * discarding it if any value is empty. Later calls return the same instance and ignore their
 * arguments. The parameterless GetInstance and GetStringConnection only read the instance, so
 * called first they get null or an empty string. IsServidor tells a host name from a dotted IPv4
 * address.
 */
using Advanced.Domain.Entities.Utils;

namespace Advanced.Domain.Entities
{
    public class Conexao
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// Null until the four-argument GetInstance succeeds, and reset to null when validation
        /// fails, so a later call can try again with other values.
        /// </summary>
        private static Conexao _instance;

        public string BancoDados { get; private set; } = string.Empty;
        public string Servidor { get; private set; } = string.Empty;
        public string Usuario { get; private set; } = string.Empty;
        public string Senha { get; private set; } = string.Empty;
        /// <summary>
        /// Private, so the four-argument GetInstance is the only way to build an instance.
        /// </summary>
        private Conexao(string server, string database, string username, string password)
        {
            BancoDados = database;
            Servidor = server;
            Usuario = username;
            Senha = password;
        }

        public static Conexao GetInstance(string server, string database, string user, string password)
        {
            // The outer check skips the lock once an instance exists. The inner check stops two
            // threads that both saw null from each building one.
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new Conexao(server, database, user, password);

                        try
                        {
                            ValidateEntries();
                        }
                        catch
                        {
                            // Clearing before rethrowing keeps an instance with an empty setting
                            // from being returned by later calls.
                            _instance = null;
                            throw;
                        }
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// Returns null until a four-argument call has succeeded, and never creates an instance
        /// itself.
        /// </summary>
        public static Conexao GetInstance()
        {
            return _instance;
        }

        public static string GetStringConnection(bool withDatabase = true)
        {
            if (_instance is null)
            {
                return string.Empty;
            }

            // Throws InvalidOperationException naming the first empty setting, in the order
            // server, database, user, password.
            ValidateEntries();

            if (withDatabase)
            {
                return $"Server={_instance.Servidor};Database={_instance.BancoDados};Uid={_instance.Usuario};Pwd={_instance.Senha};";
            }
            else
            {
                // Same format without the Database key, e.g. Server=host;Uid=user;Pwd=pass;.
                return $"Server={_instance.Servidor};Uid={_instance.Usuario};Pwd={_instance.Senha};";
            }
        }

        private static void ValidateEntries()
        {
            if (string.IsNullOrEmpty(_instance.Servidor))
            {
                throw new InvalidOperationException("Servidor não informado");
            }

            if (string.IsNullOrEmpty(_instance.BancoDados))
            {
                throw new InvalidOperationException("Banco de dados não informado");
            }

            if (string.IsNullOrEmpty(_instance.Usuario))
            {
                throw new InvalidOperationException("Usuário não informado");
            }

            if (string.IsNullOrEmpty(_instance.Senha))
            {
                throw new InvalidOperationException("Senha não informada");
            }
        }

        /// <summary>
        /// True for anything IsIP rejects, so a machine name, or an address with a zero in its
        /// first or last octet, counts as a server.
        /// </summary>
        public bool IsServidor => !IsIP(this.Servidor);

        
        private static bool IsIP(string str)
        {
            bool blnRetorno = false;
            // Anything without exactly four dot-separated parts is not an address, e.g.
            // "localhost" splits into one part.
            string[] aryTmp = str.Split('.');
            int contador = 0;
            if (aryTmp.Length == 4)
            {
                foreach (string tmp in aryTmp)
                {
                    int teste = Advanced.Domain.Entities.Utils.Conversores.ToInteger(tmp);

                    if (teste == 0 && contador != 2 && contador != 1 || (teste < 0 || teste > 255))
                    {
                        return false;
                    }
                    contador++;
                }
                blnRetorno = true;
            }
            return blnRetorno;
        }

    }
}
