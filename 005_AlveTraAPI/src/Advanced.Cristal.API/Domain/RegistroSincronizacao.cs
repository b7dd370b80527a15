namespace AlveTra.API.Domain
{
    public class RegistroSincronizacao
    {
        public RegistroSincronizacao() {
            Registro = String.Empty;
            Registros = Array.Empty<string>();
        }

        public RegistroSincronizacao(string registros)
        {

            if (registros.Contains('|'))
            {
                Registros = registros.Split(",").ToList();
            }
            Registro = registros;

        }

        public IEnumerable<string> Registros { get; set; }
        public string Registro { get; set; }
    }
}
