namespace Advanced.View.Vendas
{
    public partial class FrenteCaixaWindow
    {
        public System.Windows.Controls.ItemsControl dgVellaVik;
        public System.Windows.Controls.ListView lvwMercadoriasTicket;
    }
}
