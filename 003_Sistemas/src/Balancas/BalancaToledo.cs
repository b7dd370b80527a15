/*
 * Declares entry points into the native P05.dll and converts a port name, a baud rate and a
 * stop-bit count into the integer codes used with those calls.
 */
using System.Runtime.InteropServices;

namespace Advanced.Functions.Balancas
{
    public class BalancaToledo
    {
        [DllImport("P05.dll")]
        public static extern int AbrePorta(int Porta, int BaudRate, int DataBits, int Paridade);

        [DllImport("P05.dll")]
        public static extern int DeterminaUmStopBit();

        [DllImport("P05.dll")]
        public static extern int FechaPorta();

        [DllImport("P05.dll")]
        public static extern int PegaPeso(int OpcaoEscrita, byte[] peso, string Local);

        /// <summary>
        /// Strips the "COM" prefix, so "COM3" becomes "3", and returns whatever Auxiliar.IsInt
        /// yields for the rest.
        /// </summary>
        public static int RecuperarPortaToledo(string porta)
        {
            return Auxiliar.IsInt(porta.Replace("COM", string.Empty));
        }
        /// <summary>
        /// Maps a baud rate to its index: 2400→0, 4800→1, 9600→2, 1200→3, 19200→4; any other rate
        /// also yields 0, the same code as 2400.
        /// </summary>
        public static int RecuperarBaudRateToledo(int baudRate)
        {
            int baudRateBalanca = 0;
            switch (baudRate)
            {
                case 2400:
                    baudRateBalanca = 0;
                    break;
                case 4800:
                    baudRateBalanca = 1;
                    break;
                case 9600:
                    baudRateBalanca = 2;
                    break;
                case 1200:
                    baudRateBalanca = 3;
                    break;
                case 19200:
                    baudRateBalanca = 4;
                    break;
            }
            return baudRateBalanca;
        }
        /// <summary>
        /// Maps 1 stop bit to 0 and 2 to 1; anything else also gives 0.
        /// </summary>
        public static int RecuperarBitsToledo(int bits)
        {
            int bitsBalanca = 0;
            switch (bits)
            {
                case 1:
                    bitsBalanca = 0;
                    break;
                case 2:
                    bitsBalanca = 1;
                    break;
            }
            return bitsBalanca;
        }
    }
}
