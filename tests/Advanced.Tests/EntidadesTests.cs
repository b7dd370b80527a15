/*
 * Checks the conversion extensions on strings, objects, DataRow and XML nodes in memory, with no
 * database access.
 */
using System.Data;
using System.Xml;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Utils;
using Advanced.Domain.Entities.Utils.Extensions;
using Xunit;

namespace Advanced.Tests;

public class ConversoresTests
{
    /// <summary>
    /// Letters are dropped (12a3 gives 123), null and empty give 0, the minus sign is kept, and
    /// 1.234 gives 1.
    /// </summary>
    [Theory]
    [InlineData("12a3", 123)]
    [InlineData(null, 0)]
    [InlineData("", 0)]
    [InlineData("1.234", 1)]
    [InlineData("-5", -5)]
    public void ToInteger_mantem_somente_digitos(string entrada, int esperado) => Assert.Equal(esperado, entrada.ToInteger());

    /// <summary>
    /// When both separators appear, the last one is the decimal mark: 1.222,30 gives 1222.30 and
    /// 1,222.33 gives 1222.33. Repeated dots, as in 3.4.3, give 343, and plain text gives 0. The
    /// expected value is parsed with InvariantCulture so that it does not depend on the machine's
    /// culture.
    /// </summary>
    [Theory]
    [InlineData("34,3", "34.3")]
    [InlineData("34.3", "34.3")]
    [InlineData("1.222,30", "1222.30")]
    [InlineData("1,222.33", "1222.33")]
    [InlineData("3.4.3", "343")]
    [InlineData("R$ abc", "0")]
    public void ToDecimal_le_formatos_brasileiro_e_invariante(string entrada, string esperado)
        => Assert.Equal(decimal.Parse(esperado, System.Globalization.CultureInfo.InvariantCulture), entrada.ToDecimal());

    [Fact]
    public void ToBool_e_ToDate_recusam_texto_invalido()
    {
        Assert.True("1".ToBool());
        Assert.True("True".ToBool());
        Assert.False("sim".ToBool());
        // Dates are read day first, and a DateTime passed in as object keeps its time.
        Assert.Equal(new DateTime(2025, 12, 31), "31/12/2025".ToDate());
        Assert.Equal(new DateTime(2025, 12, 31, 18, 30, 0), ((object)new DateTime(2025, 12, 31, 18, 30, 0)).ToDate()); // a data lida do banco
        Assert.Null("data".ToDate());
    }
}

public class DataExtensionTests
{
    [Fact]
    public void GetDataRowProperty_converte_e_trata_nulos()
    {
        var tabela = new DataTable();
        tabela.Columns.Add("Codigo", typeof(string));
        tabela.Columns.Add("Valor", typeof(string));
        tabela.Columns.Add("Data", typeof(object));
        var linha = tabela.Rows.Add("42", "1.234,50", DBNull.Value);

        // Every column is read through conversion: the string 42 to int, 1.234,50 to 1234.50,
        // DBNull to null, and an unknown column name to the type's default.
        Assert.Equal(42, linha.GetDataRowProperty<int>("Codigo"));
        Assert.Equal(1234.50m, linha.GetDataRowProperty<decimal>("Valor"));
        Assert.Null(linha.GetDataRowProperty<string>("Data"));
        Assert.Equal(0, linha.GetDataRowProperty<int>(" "));
    }

    [Fact]
    public void GetXmlDataProperty_le_nos_da_nota()
    {
        var xml = new XmlDocument();
        xml.LoadXml("<prod><vProd>10.50</vProd><dhEmi>05/01/2026</dhEmi><xProd>Suco</xProd></prod>");
        var prod = xml.DocumentElement;

        Assert.Equal(10.50m, prod.GetXmlDataProperty<decimal>("vProd"));
        // 05/01/2026 is read day first as 5 January, and a missing node gives null.
        Assert.Equal(new DateTime(2026, 1, 5), prod.GetXmlDataProperty<DateTime>("dhEmi"));
        Assert.Equal("Suco", prod.GetXmlDataProperty<string>("xProd"));
        Assert.Null(prod.GetXmlDataProperty<string>("cEAN"));
    }
}
