/*
 * Checks the schema that the shared "Banco" collection fixture builds on an empty database. The
 * tests cover the expected tables, the seeded master user and default rows, and that a second
 * VerificarBanco/AtualizarBanco pass changes nothing. They also cover the first-run import of the
 * files that ship beside the program. The helpers query information_schema filtered by the current
 * connection's database name, so each check reads the live server schema. The tests share one
 * database through the collection, so the import test's copied files and emptied fiscal tables
 * stay in place for any test that runs after it.
 */
using System.Data;
using Advanced.Domain.Entities;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Fiscal;
using Xunit;

namespace Advanced.Tests;

/// <summary>The schema that VerificarBanco + AtualizarBanco (DatabaseFixture) build on an empty database.</summary>
[Collection("Banco")]
public class SchemaTests
{
    /// <summary>
    /// Expected table names, compared case-insensitively against information_schema. A table the
    /// server reports with different casing still matches, and extra tables not in this list do not
    /// fail the test.
    /// </summary>
    static readonly string[] Tabelas =
    {
        "Usuarios", "LogSQL", "FormasPagamento", "PermissoesMenu", "Configuracoes", "Cidades", "Entidades", "Balancas", "Impressoras",
        "Enderecos", "Caixas", "Mercadorias", "Categorias", "TabelasPreco", "Entradas", "EntradasItens", "Saidas", "SaidasItens", "Promocoes",
        "Contas", "ContasDocumentos", "HorariosFuncionamento", "Complementos", "Observacoes", "TiposComplementos", "Operadoras", "Impostos",
        "NCMsCESTsUnidades", "NotasFiscais", "NotasFiscaisItens", "NotasFiscaisPagamentos", "CFOPs", "GruposFiscais", "Unidades", "Operacoes",
        "SenhasTickets", "CSTs", "Bairros", "HorariosFuncionamentoVellaVik", "PlanosContas", "Credenciadoras", "CaixasHistorico",
        "CaixasMovimentacoes", "MercadoriasEstoque", "MercadoriasTamanhos", "CategoriasTamanhos", "CategoriasGrupos", "PromocoesMercadorias",
        "ImpostosGruposFiscais", "TabelasPrecoMercadorias", "Comandas", "ComandasItens", "ComandasItensMercadorias", "ComandasItensComplementos",
        "ComandasItensObservacoes", "Deliverys", "DeliverysItens", "DeliverysItensMercadorias", "DeliverysItensComplementos",
        "DeliverysItensObservacoes", "SaidasItensMercadorias", "SaidasItensComplementos", "SaidasItensObservacoes", "CategoriasTiposComplementos",
        "MercadoriasAdicionais", "CategoriasObservacoes", "MercadoriasTiposComplementos", "MercadoriasObservacoes", "ComandasCadastradas",
        "RegistrosSincronizacao", "PromocoesDias", "FormasPagamentoOperadoras", "MercadoriasFichaTecnica", "Abatimentos",
        "AbatimentosFinalizados", "ManifestosDestinatario", "EnvioDocumentosFiscais"
    };

    /// <summary>
    /// Database name of the current connection singleton, interpolated into each information_schema
    /// filter below.
    /// </summary>
    static string Banco => Conexao.GetInstance().BancoDados;

    /// <summary>
    /// One string per column, built as "Tabela.Coluna tipo nulável default". A null default is
    /// written as "-", so a nullable column with no default ends in "YES -". Rows are ordered by
    /// table and then column, so two snapshots line up element by element in Assert.Equal.
    /// </summary>
    static List<string> Colunas() => ((DataTable)Connection.ExecutarComando(
            $"SELECT CONCAT(TABLE_NAME, '.', COLUMN_NAME, ' ', COLUMN_TYPE, ' ', IS_NULLABLE, ' ', IFNULL(COLUMN_DEFAULT, '-')) c FROM information_schema.columns " +
            $"WHERE table_schema = '{Banco}' ORDER BY TABLE_NAME, COLUMN_NAME", Connection.TipoComando.ExecuteDataTable, true))
        .Rows.Cast<DataRow>().Select(r => r["c"].ToString()).ToList();

    [Fact]
    public void AtualizarBanco_cria_as_tabelas_e_o_usuario_master()
    {
        // Lower-cased set of the table names that exist, so the lookup below ignores the casing
        // the server reports.
        var existentes = ((DataTable)Connection.ExecutarComando($"SELECT lower(TABLE_NAME) t FROM information_schema.tables WHERE table_schema = '{Banco}'",
            Connection.TipoComando.ExecuteDataTable, true)).Rows.Cast<DataRow>().Select(r => r["t"].ToString()).ToHashSet();
        // Filters the expected names down to the missing ones; the list is empty only when every
        // name in Tabelas exists.
        Assert.Empty(Tabelas.Where(t => !existentes.Contains(t.ToLower())));

        // Code 1 is the master user the fixture seeds.
        var master = UsuariosDAO.Recuperar(1);
        Assert.Equal(Parametros.NOME_USUARIO, master.NomeUsuario);
        // The password is stored encrypted, so it is decrypted before being compared with the
        // configured value.
        Assert.Equal(Parametros.SENHA_USUARIO, new Criptografia().Descriptografar(master.SenhaUsuario));
        Assert.NotEmpty(PermissoesMenuDAO.Listar(master));
        Assert.Equal(7, HorariosFuncionamentoDAO.Listar().Count);
        Assert.Equal(14, HorariosFuncionamentoVellaVikDAO.Listar().Count);
        // Checks for exactly one row rather than at least one, so a duplicated seed of the
        // configuration or the defaults below fails here.
        Assert.Equal(1, Convert.ToInt32(DatabaseFixture.Scalar("SELECT COUNT(*) FROM Configuracoes")));
        Assert.Equal(1, Convert.ToInt32(DatabaseFixture.Scalar("SELECT COUNT(*) FROM Caixas WHERE CodigoCaixa = 1")));
        Assert.Equal(1, Convert.ToInt32(DatabaseFixture.Scalar("SELECT COUNT(*) FROM TabelasPreco WHERE CodigoTabelaPreco = 1")));
        // The Mercadorias_Insert trigger is not a table, so it is checked by name in
        // information_schema.triggers.
        Assert.Equal(1, Convert.ToInt32(DatabaseFixture.Scalar($"SELECT COUNT(*) FROM information_schema.triggers WHERE TRIGGER_SCHEMA = '{Banco}' AND TRIGGER_NAME = 'Mercadorias_Insert'")));
    }

    [Fact]
    public void Segunda_execucao_nao_altera_o_esquema_nem_os_registros()
    {
        // Column and row-count snapshots are taken before re-running, so the second pass is
        // compared with the state the fixture left.
        var antes = Colunas();
        long usuarios = Convert.ToInt64(DatabaseFixture.Scalar("SELECT COUNT(*) FROM Usuarios"));
        long permissoes = Convert.ToInt64(DatabaseFixture.Scalar("SELECT COUNT(*) FROM PermissoesMenu"));

        // Repeats the fixture's start-up steps in the same order: verify first, then update.
        Connection.VerificarBanco(Banco);
        Connection.AtualizarBanco();

        // Equal lists mean no column was added or dropped, and none changed type, nullability or
        // default.
        Assert.Equal(antes, Colunas());
        Assert.Equal(usuarios, Convert.ToInt64(DatabaseFixture.Scalar("SELECT COUNT(*) FROM Usuarios")));
        Assert.Equal(permissoes, Convert.ToInt64(DatabaseFixture.Scalar("SELECT COUNT(*) FROM PermissoesMenu")));
        // Still 7 rows, so the opening hours were not seeded again.
        Assert.Equal(7, HorariosFuncionamentoDAO.Listar().Count);
    }

    [Fact]
    public void Primeira_execucao_importa_os_arquivos_que_acompanham_o_programa()
    {
        // a instalação nova: os arquivos junto do programa (uma importação anterior desta execução apaga os fiscais) e sem CSTs, CFOPs e NCMs
        string pasta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Downloads");
        // cidades.json must already be in the output Downloads folder. The other files are copied
        // from the repository source folder with overwrite, because an earlier import in the same
        // run deletes the fiscal files.
        Assert.True(File.Exists(Path.Combine(pasta, "cidades.json")));
        foreach (string arquivo in Directory.GetFiles(Path.Combine(DesktopCadastrosTests.Raiz(), "004_AdvancedRepository/src/Downloads")))
            File.Copy(arquivo, Path.Combine(pasta, Path.GetFileName(arquivo)), true);
        // Emptying these tables reproduces a fresh install, so ImportarDados has to load CSTs,
        // CFOPs and NCMs from the files.
        foreach (string tabela in new[] { "CSTs", "CFOPs", "NCMsCESTsUnidades" })
            DatabaseFixture.Scalar($"DELETE FROM {tabela}");

        Connection.ImportarDados();

        Assert.Equal(5570, CidadesDAO.MostrarQuantidadeCadastrada()); // every IBGE municipality
        // Looks up the city by IBGE code, then reloads the full record by its internal code; the
        // test expects Vitória, ES.
        var vitoria = CidadesDAO.Recuperar(CidadesDAO.RecuperarMinPorCodigoIBGE(3205309).CodigoCidade);
        Assert.Equal(("Vitória", "ES"), (vitoria.NomeCidade, vitoria.Estado));
        Assert.Contains("substituído", CFOPsDAO.Recuperar("5405").NomeCFOP);
        Assert.Equal("Compra para comercialização", CFOPsDAO.Recuperar("2102").NomeCFOP);
        // xUnit's Subset takes the superset first, so every code in the literal set must be among
        // the imported ICMS CSTs.
        Assert.Subset(CSTsDAO.Listar(Domain.Entities.Fiscal.CST.Tipo.ICMS).Select(c => c.CodigoCST).ToHashSet(), new HashSet<string> { "00", "40", "60", "102", "300", "500" });
        // The tuple comparison requires NCM, CEST and unit to match on the same imported row.
        Assert.Contains(NCMsCESTsUnidadesDAO.Listar(), n => (n.CodigoNCM, n.CodigoCEST, n.CodigoUnidade) == ("22030000", "0302100", "UN"));

        // BairrosWindow: o bairro na cidade importada, com a taxa de entrega
        Assert.True(BairrosDAO.Gravar(new Domain.Entities.Cadastros.Bairro("JARDIM CAMBURI", 7.5m, true, vitoria)));
        // Single fails if the neighbourhood was saved twice. The tuple checks the delivery fee and
        // the link to the imported city together.
        Assert.Equal((7.5m, vitoria.CodigoCidade), BairrosDAO.Listar().Where(b => b.NomeBairro == "JARDIM CAMBURI").Select(b => (b.ValorTaxaEntregaDelivery, b.Cidade.CodigoCidade)).Single());
    }
}
