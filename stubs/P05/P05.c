/* Stand-in for the Toledo scale driver P05.dll (AbrePorta, DeterminaUmStopBit, PegaPeso, FechaPorta) that
   003's BalancaToledo calls by P/Invoke. Build it under the name the DllImport asks for:
     cc -shared -fPIC -o DIR/P05.dll stubs/P05/P05.c   (and put DIR in LD_LIBRARY_PATH)
   The "scale" is a text file: path in env P05_PESO, else p05-peso.txt in the working directory; it holds the weight
   in grams. No file: the port does not open (AbrePorta returns 0). Empty file: the scale does not answer (PegaPeso 0). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static const char *arquivo(void) { const char *p = getenv("P05_PESO"); return p && *p ? p : "p05-peso.txt"; }
static int aberta = 0;

int AbrePorta(int porta, int baudRate, int dataBits, int paridade)
{
    FILE *f = fopen(arquivo(), "r");
    if (!f) return 0;
    fclose(f);
    aberta = 1;
    return 1;
}

int DeterminaUmStopBit(void) { return 1; }

int FechaPorta(void) { aberta = 0; return 1; }

/* Writes the weight in grams as 6 ASCII digits, zero-padded on the left. */
int PegaPeso(int opcaoEscrita, unsigned char *peso, const char *local)
{
    char linha[32] = {0};
    FILE *f;
    if (!aberta || !(f = fopen(arquivo(), "r"))) return 0;
    if (!fgets(linha, sizeof linha, f)) { fclose(f); return 0; }
    fclose(f);
    long gramas = strtol(linha, NULL, 10);
    char txt[8];
    snprintf(txt, sizeof txt, "%06ld", gramas % 1000000);
    memcpy(peso, txt, 6);
    return 1;
}
