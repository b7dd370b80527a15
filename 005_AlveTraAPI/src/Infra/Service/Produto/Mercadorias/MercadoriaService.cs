/*
 * Serves merchandise data to clients. It offers full and incremental listings of merchandise,
 * their complements and sizes. It also offers lookups for add-ons, stock, merchandise by category,
 * an image and the maximum add-on quantity. Every method first checks the request serial against
 * Serial, then calls IMercadoriaRepository and wraps the result in a Retorno envelope. Any
 * exception is passed to Auxiliar.RecuperarErroServidor and its message becomes erro. The
 * incremental listings query the shared IRepository for the requesting user's records, using a
 * fixed key for each data set.
 */
using Advanced.Domain.Entities.Utils;
using Advanced.Functions;
using AlveTra.API.Domain;
using AlveTra.API.Domain.Produto.Mercadoria;
using AlveTra.API.Infra.Repository;
using AlveTra.API.Infra.Repository.Produto.Mercadorias;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Produto.Mercadorias
{
    public class MercadoriaService(IMercadoriaRepository repo, IRepository registroRepo) : IMercadoriaService
    {
        private readonly IMercadoriaRepository _repo = repo;
        private readonly IRepository _registroRepo = registroRepo;

        const string Serial = "SERIAL_PLACEHOLDER";
        public async Task<Object> ListarAsync(SincronizacaoBaseRequest request)
        {
            var retorno = new Retorno<Mercadoria>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            try
            {
                var mercadorias = await _repo.ListarAsync();

                // On an incremental sync this branch always returns, so the AddRange below runs
                // only for a full sync.
                if(request.isSincronizacaoCompleta == 0)
                {
                    var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, "Mercadorias");

                    // Without records, the incremental reply is an empty list rather than every
                    // merchandise.
                    if (!string.IsNullOrWhiteSpace(registros?.Registro))
                    {
                        // An item is kept when the text of its CodigoMercadoria equals one of the
                        // entries in Registros.
                        mercadorias = mercadorias.Where(m => registros.Registros.Contains(m.CodigoMercadoria.ToString()));

                        retorno.lista.AddRange(mercadorias);
                    }

                    return retorno;
                }

                retorno.lista.AddRange(mercadorias);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
            }

            return retorno;
        }
        public async Task<Object> ListarMercadoriasComplementosAsync(SincronizacaoBaseRequest request)
        {
            var retorno = new Retorno<MercadoriaComplemento>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            try
            {
                // The repository read happens before the sync mode is checked, so incremental
                // requests also load this data, though that branch never uses it.
                var complementos = await _repo.ListarComplementosAsync();

                if (request.isSincronizacaoCompleta == 0)
                {
                    var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, "MercadoriasTiposComplementos");

                    // When no records exist for the user, an incremental request gets an empty
                    // list.
                    if (string.IsNullOrWhiteSpace(registros?.Registro))
                       return retorno;

                    // Each entry has three '|'-separated parts: the merchandise code, the
                    // complement code and a size kept as text. For example, "4|10|M" gives 4, 10
                    // and "M". An entry with fewer parts throws on indexing and is reported
                    // through erro.
                    retorno.lista.AddRange(registros.Registros.Select(c => new MercadoriaComplemento
                    {
                        RegistroMercadoria = c.Split('|')[0].Trim().ToInteger(),
                        RegistroComplemento = c.Split('|')[1].Trim().ToInteger(),
                        RegistroMercadoriaTamanho = c.Split('|')[2].Trim()
                    }));

                    return retorno;
                }

                retorno.lista.AddRange(complementos);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
            }

            return retorno;
        }
        /// <summary>
        /// Returns the add-on merchandise for a chosen item, with no sync mode and no filtering.
        /// </summary>
        public async Task<Object> ListarMercadoriasAdicionaisAsync(ProductRequest request)
        {
            var retorno = new Retorno<Mercadoria>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            try
            {
                // All four request fields are passed to the repository as given.
                var adicionais = await _repo.ListarMercadoriasAdicionaisAsync(request.registroCategoria, request.registroMercadoria, request.registroTamanho, request.registroGrupo);

                retorno.lista.AddRange(adicionais);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
            }

            return retorno;
        }
        /// <summary>
        /// Has the same shape as the complement listing. The repository is read first; on an
        /// incremental sync, the reply is built instead from the "MercadoriasTamanhos" records.
        /// </summary>
        public async Task<Object> ListarTamanhosAsync(SincronizacaoBaseRequest request)
        {
            var retorno = new Retorno<MercadoriaTamanho>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            try
            {
                var tamanhos = await _repo.ListarTamanhosAsync();

                if(request.isSincronizacaoCompleta == 0) 
                {
                    var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, "MercadoriasTamanhos");

                    if (string.IsNullOrEmpty(registros?.Registro))
                            return retorno;

                    // For example, "4|P" becomes RegistroMercadoria 4 and CodigoTamanho "P",
                    // flagged isExcluido = 1.
                    retorno.lista.AddRange(registros.Registros.Select(c => new MercadoriaTamanho
                    {
                        RegistroMercadoria = c.Split('|')[0].Trim().ToInteger(),
                        CodigoTamanho = c.Split('|')[1].Trim(),
                        isExcluido = 1
                    }));

                    return retorno;
                }

                retorno.lista.AddRange(tamanhos);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
            }

            return retorno;
        }
        public async Task<Object> ObterEstoqueAsync(ObterEstoqueMercadoriaRequest request)
        {
            var retorno = new Retorno<MercadoriaEstoque>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            try
            {
                var estoque = await _repo.ObterEstoqueAsync(request.registroMercadoria, request.tamanho);

                // A single stock object is added, so on success lista holds exactly one element.
                retorno.lista.Add(estoque);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
            }

            return retorno;
        }
        public async Task<Object> ListarPorCategoriaAsync(CategoriaRequest request)
        {
            var retorno = new Retorno<Mercadoria>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            try
            {
                // Of the request, only registroCategoria is used.
                var mercadorias = await _repo.ListarPorCategoriaAsync(request.registroCategoria);

                retorno.lista.AddRange(mercadorias);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
            }

            return retorno;
        }
        public async Task<Object> ObterImagemAsync(ObterEstoqueMercadoriaRequest request)
        {
            var retorno = new Retorno<String>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            try
            {
                // The image comes back as one string in lista, in whatever form the repository
                // returns it.
                var imagem = await _repo.ObterImagemAsync(request.registroMercadoria);

                retorno.lista.Add(imagem);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
            }

            return retorno;
        }
        /// <summary>
        /// Wraps a single integer in lista, so this reply has the same list-based shape as the
        /// other endpoints.
        /// </summary>
        public async Task<Object> ObterQuantidadeMaximaMercadoriasAdicionaisAsync(ProductRequest request)
        {
            var retorno = new Retorno<Int32>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            try
            {
                // Only the category and size fields of ProductRequest are passed on;
                // registroMercadoria and registroGrupo are not used here.
                var quantidade = await _repo.ObterQuantidadeMaximaMercadoriasAdicionaisAsync(request.registroCategoria, request.registroTamanho);

                retorno.lista.Add(quantidade);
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
