using System;

namespace Advanced.View
{
    public partial class MeuNegocioWindow
    {
        /// <summary>Os eixos de dias recebem os rótulos por índice (Labels[dia - 1]): começam com um lugar para cada dia do mês.</summary>
        private void MetroWindow_Initialized(object sender, EventArgs e)
        {
            // 31 slots fit the longest month; the day handlers write Labels[day - 1] without
            // resizing.
            foreach (var eixo in new[] { lvcLabelsVendas, lvcLabelsCategorias, lvcLabelsClientes, lvcLabelsFinanceiro, lvcLabelsFormasPagamento, lvcLabelsMercadorias, lvcLabelsUsuarios })
                eixo.Labels = new string[31];
        }
    }
}
