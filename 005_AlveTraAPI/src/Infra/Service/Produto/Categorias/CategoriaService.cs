/*
 * Serves category data for synchronization: categories, their complements, observations and sizes,
 * each wrapped in a Retorno envelope after the serial check. The category listing filters by the
 * user's recorded codes on an incremental sync. The three link listings work differently. On a
 * full sync they return the repository rows. On an incremental sync they never read the
 * repository; instead they build rows from the '|'-separated entries of the user's records, each
 * flagged isExcluido = 1. Every exception is passed to Auxiliar.RecuperarErroServidor and its
 * message copied into erro.
 */
using Advanced.Domain.Entities.Utils;
using Advanced.Functions;
using AlveTra.API.Domain;
using AlveTra.API.Domain.Produto.Categoria;
using AlveTra.API.Infra.Repository;
using AlveTra.API.Infra.Repository.Produto.Categorias;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Produto.Categorias
{
    public class CategoriaService(ICategoriaRepository repo, IRepository registroRepo) : ICategoriaService
    {
        const string Serial = "SERIAL_PLACEHOLDER";
        private readonly ICategoriaRepository _repo = repo;
        private readonly IRepository _registroRepo = registroRepo;
        public async Task<Object> ListarAsync(SincronizacaoBaseRequest request)
        {
            var retorno = new Retorno<Categoria>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            try
            {
                var categorias = await _repo.ListarAsync();

                if (request.isSincronizacaoCompleta == 0)
                {
                    var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, "Categorias");

                    // An empty record means no filtering, so every category goes out. Otherwise a
                    // category is kept only when its code, compared as text, is present in
                    // Registros.
                    if (!string.IsNullOrWhiteSpace(registros?.Registro))
                        categorias = categorias.Where(c => registros.Registros.Contains(c.CodigoCategoria.ToString()));
                }

                retorno.lista.AddRange(categorias);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
            }

            return retorno;
        }
        public async Task<Object> ListarComplementosAsync(SincronizacaoBaseRequest request)
        {
            var retorno = new Retorno<CategoriaComplemento>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            try
            {
                // Any value other than 0 counts as a full sync and skips straight to the
                // repository read below.
                if (request.isSincronizacaoCompleta == 0)
                {
                    var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, "CategoriasTiposComplementos");

                    // Each entry holds a category code and a complement code separated by '|'. For
                    // example, "12 | 34" splits into "12 " and " 34", which are trimmed and
                    // converted by ToInteger to 12 and 34. An entry without a '|' throws on index
                    // [1], and the catch turns that into erro.
                    retorno.lista.AddRange(registros.Registros.Select(c => new CategoriaComplemento
                    {
                        RegistroCategoria = c.Split('|')[0].Trim().ToInteger(),
                        RegistroComplemento = c.Split('|')[1].Trim().ToInteger(),
                        isExcluido = 1
                    }));

                    // Returning here limits the incremental reply to these rebuilt rows; the
                    // repository is not read.
                    return retorno;
                }

                var complementos = await _repo.ListarComplementosAsync();

                retorno.lista.AddRange(complementos);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
            }

            return retorno;
        }
        public async Task<Object> ListarObservacoesAsync(SincronizacaoBaseRequest request)
        {
            var retorno = new Retorno<CategoriaObservacao>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            try
            {
                if (request.isSincronizacaoCompleta == 0)
                {
                    var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, "CategoriasObservacoes");

                    // Uses the same '|' layout as the complements, with the second part read as
                    // the observation code.
                    retorno.lista.AddRange(registros.Registros.Select(c => new CategoriaObservacao
                    {
                        RegistroCategoria = c.Split('|')[0].Trim().ToInteger(),
                        RegistroObservacao = c.Split('|')[1].Trim().ToInteger(),
                        isExcluido = 1
                    }));

                    return retorno;
                }

                var observacoes = await _repo.ListarObservacoesAsync();

                retorno.lista.AddRange(observacoes);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
            }

            return retorno;
        }
        public async Task<Object> ListarTamanhosAsync(SincronizacaoBaseRequest request)
        {
            var retorno = new Retorno<CategoriaTamanho>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            try
            {
                if(request.isSincronizacaoCompleta == 0)
                {
                    var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, "CategoriasTamanhos");

                    // Unlike the integer codes, the size part stays a trimmed string: "5|G" gives
                    // RegistroCategoria 5 and CodigoTamanho "G".
                    retorno.lista.AddRange(registros.Registros.Select(c => new CategoriaTamanho
                    {
                        RegistroCategoria = c.Split('|')[0].Trim().ToInteger(),
                        CodigoTamanho = c.Split('|')[1].Trim(),
                        isExcluido = 1
                    }));

                    return retorno;
                }

                // Reached only on a full sync.
                var tamanhos = await _repo.ListarTamanhosAsync();

                retorno.lista.AddRange(tamanhos);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
            }

            return retorno;
        }
    }
}
