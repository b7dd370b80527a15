/*
 * Maps one user's permissions for a menu module: flags for view, change, delete, create, favourite
 * and panel. Each flag is typed bool but stored as an integer column.
 */
using System;

namespace Advanced.Domain.Entities
{
    public class PermissaoMenu
    {
        [Atributos.CampoBD("RegistroUsuario", TipoCampo.Int, "", true, false, false)]
        public int RegistroUsuario { get; set; }
        /// <summary>
        /// The enumModulo value is mapped to a string column of up to 25 characters and is marked
        /// as a key.
        /// </summary>
        [Atributos.CampoBD("NomeModulo", TipoCampo.String, tamanhoCampo: "25", isPrimaryKey: true)]
        public enumModulo NomeModulo { get; set; }
        [Atributos.CampoBD("isVisualizar", TipoCampo.Int)]
        public bool isVisualizar { get; set; }
        [Atributos.CampoBD("isAlterar", TipoCampo.Int)]
        public bool isAlterar { get; set; }
        [Atributos.CampoBD("isExcluir", TipoCampo.Int)]
        public bool isExcluir { get; set; }
        [Atributos.CampoBD("isNovoRegistro", TipoCampo.Int)]
        public bool isNovoRegistro { get; set; }
        [Atributos.CampoBD("isFavorito", TipoCampo.Int)]
        public bool isFavorito { get; set; }
        [Atributos.CampoBD("VisualizarPainel", TipoCampo.Int)]
        public bool VisualizarPainel { get; set; }
        [Atributos.CampoBD("NomeMenu", TipoCampo.String, "50", true, false, false)]
        public string NomeMenu { get; set; } = String.Empty;
        /// <summary>
        /// Imagem has no CampoBD attribute, unlike the other properties.
        /// </summary>
        public string Imagem { get; set; } = String.Empty;
    }
}
