/*
 * Declares an empty class with only a parameterless constructor and no state.
 */
namespace Advanced.Fiscal.Reports
{
    public class dsNFe
    {
        public dsNFe()
        {
        }
    }
}
