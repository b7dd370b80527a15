/*
 * An item shown in a selectable list, with its code, name, display order and checked state.
 */
namespace Advanced.Domain.Entities
{
    public class ModelExibicao
    {
        public int Codigo { get; set; }
        public string Nome { get; set; } = string.Empty;
        public int OrdemExibicao { get; set; }
        public bool IsMarcado { get; set; }
    }
}
