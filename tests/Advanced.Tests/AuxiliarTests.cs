using Advanced.Functions;
using Xunit;

namespace Advanced.Tests;

/// <summary>The conversions every DAO reads its rows through, and the cipher of stored passwords and licence fields.</summary>
public class AuxiliarTests
{
    [Fact]
    public void Conversoes_devolvem_o_valor_neutro_em_entrada_invalida()
    {
        Assert.Equal(0, Auxiliar.IsInt("abc"));
        Assert.Equal(0, Auxiliar.IsInt(null));
        Assert.Equal(1, Auxiliar.IsInt("True"));
        Assert.Equal(3, Auxiliar.IsInt("3.000"));
        Assert.Equal(1234.56m, Auxiliar.IsDecimal("R$ 1.234,56"));
        Assert.Equal(1234.56m, Auxiliar.IsDecimal("1,234.56"));
        Assert.Equal(0m, Auxiliar.IsDecimal("dez"));
        Assert.Equal(new DateTime(2025, 12, 31), Auxiliar.IsDate("31/12/2025"));
        Assert.Equal(DateTime.MinValue, Auxiliar.IsDate("amanhã"));
        Assert.True(Auxiliar.IsBool("1"));
        Assert.False(Auxiliar.IsBool("sim"));
    }

    [Fact]
    public void IsCnpj_confere_os_digitos_verificadores()
    {
        Assert.True(Auxiliar.IsCnpj("11.222.333/0001-81"));
        Assert.False(Auxiliar.IsCnpj("11.222.333/0001-82"));
        Assert.False(Auxiliar.IsCnpj("11111111111111"));
    }

    [Fact]
    public void RemoverPontos_tira_a_pontuacao_de_valores_e_documentos_do_Sintegra_e_deixa_o_texto()
    {
        Assert.Equal("0000000166159", Auxiliar.RemoverPontos(1661.59m.ToString("N2", new System.Globalization.CultureInfo("pt-BR"))).PadLeft(13, '0'));
        Assert.Equal("11222333000181", Auxiliar.RemoverPontos("11.222.333/0001-81"));
        Assert.Equal("2733334444", Auxiliar.RemoverPontos("(27) 3333-4444"));
        Assert.Equal("CANTINA DA PRAIA LTDA", Auxiliar.RemoverPontos("CANTINA DA PRAIA LTDA"));
    }

    [Fact]
    public void Criptografia_volta_ao_texto_e_recusa_texto_que_nao_cifrou()
    {
        var criptografia = new Criptografia();
        string cifrado = criptografia.Encriptografar("SENHA 123");

        Assert.NotEqual("SENHA 123", cifrado);
        Assert.Equal(cifrado, criptografia.Encriptografar("SENHA 123"));
        Assert.Equal("SENHA 123", criptografia.Descriptografar(cifrado));
        Assert.Equal(string.Empty, criptografia.Descriptografar("não cifrado"));
    }
}
