/*
 * Builds SQL from the models' [Table] and [Column] attributes and runs it with Dapper on the
 * connection and transaction the caller passes. Mapeamento reads the attributes. GetAll first
 * registers a Dapper type map so a column such as razao_social fills the property marked
 * [Column("razao_social")]. Salvar picks INSERT or UPDATE from the Id.
 */
using Dapper;
using Gestor.Models.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Gestor
{
    /// <summary>
    /// Leitura e gravação dos modelos do Gestor ([Table]/[Column]) em uma conexão.
    /// </summary>
    public static class ConexaoExt
    {
        /// <summary>
        /// Runs the filtered query without adding LIMIT, so every matching row is fetched before
        /// the first is kept; default(T) when none matches.
        /// </summary>
        public static T Get<T>(this IDbConnection conn, string where, object param = null, IDbTransaction trans = null)
        {
            return conn.GetAll<T>(where, param, trans).FirstOrDefault();
        }

        public static T Get<T>(this IDbConnection conn, int id, IDbTransaction trans = null)
        {
            return conn.Get<T>("id = @id", new { id }, trans);
        }

        public static IEnumerable<T> GetAll<T>(this IDbConnection conn, string where = null, object param = null, IDbTransaction trans = null)
        {
            // Registering before the query lets Dapper fill properties whose names differ from the
            // columns; a type without [Table] is skipped here and then makes Tabela throw.
            Mapeamento.Registrar(typeof(T));

            var sql = $"SELECT * FROM `{Mapeamento.Tabela(typeof(T))}`";

            if (!string.IsNullOrEmpty(where))
                sql += " WHERE " + where;

            return conn.Query<T>(sql, param, trans);
        }

        /// <summary>
        /// Reads only the named column with LIMIT 1 and reports whether a row came back; rows are
        /// untyped, so no type map is needed.
        /// </summary>
        public static bool ExisteRegistros<T>(this IDbConnection conn, string where, object param, string campo, IDbTransaction trans = null)
        {
            var sql = $"SELECT `{campo}` FROM `{Mapeamento.Tabela(typeof(T))}` WHERE {where} LIMIT 1";

            return conn.Query(sql, param, trans).Any();
        }

        /// <summary>
        /// Insere a entidade quando o Id é 0 (lendo o Id gerado quando 'retornarId'), senão atualiza.
        /// </summary>
        public static void Salvar<T>(this IDbConnection conn, T entidade, bool retornarId, IDbTransaction trans, bool registrarLog) where T : ModeloBase
        {
            var tabela = Mapeamento.Tabela(typeof(T));
            var todas = Mapeamento.Colunas(typeof(T)).ToList();
            // Id stays out of the column lists because the database generates it and it is the
            // UPDATE key, but it remains among the parameters so @Id can be bound.
            var colunas = todas.Where(p => p.Name != nameof(ModeloBase.Id)).ToList();

            var parametros = new DynamicParameters();
            foreach (var p in todas)
            {
                var valor = p.GetValue(entidade);
                // Parameters take the property names; an enum is sent as its member name, matching
                // the VARCHAR columns AdaptarDB creates for enums.
                parametros.Add(p.Name, valor is Enum ? valor.ToString() : valor);
            }

            if (entidade.Id == 0)
            {
                // Columns and VALUES come from the same list, so they stay aligned; for Pessoa
                // this can give INSERT INTO `pessoa` (`razao_social`, `usuario`) VALUES
                // (@RazaoSocial, @Usuario).
                var sql = $"INSERT INTO `{tabela}` ({string.Join(", ", colunas.Select(p => $"`{Mapeamento.NomeColuna(p)}`"))}) " +
                          $"VALUES ({string.Join(", ", colunas.Select(p => "@" + p.Name))}); SELECT LAST_INSERT_ID();";

                // LAST_INSERT_ID runs in the same batch, so it returns the key just generated; it
                // is copied back only when retornarId is set.
                var id = conn.ExecuteScalar<int>(sql, parametros, trans);

                if (retornarId)
                    entidade.Id = id;
            }
            else
            {
                var sql = $"UPDATE `{tabela}` SET {string.Join(", ", colunas.Select(p => $"`{Mapeamento.NomeColuna(p)}` = @{p.Name}"))} WHERE id = @Id";

                conn.Execute(sql, parametros, trans);
            }

            if (registrarLog)
                AppInfo.Log?.Information($"Registro salvo: {tabela} (Cód.: {entidade.Id})");
        }

        public static void Remover<T>(this IDbConnection conn, T entidade, IDbTransaction trans = null) where T : ModeloBase
        {
            conn.Execute($"DELETE FROM `{Mapeamento.Tabela(typeof(T))}` WHERE id = @Id", new { entidade.Id }, trans);
        }
    }

    /// <summary>
    /// Mapeamento entre as classes [Table]/[Column] e as tabelas.
    /// </summary>
    internal static class Mapeamento
    {
        /// <summary>
        /// Types that already have a type map; the lock in Registrar guards this set, and Add
        /// returning false keeps each type mapped at most once.
        /// </summary>
        private static readonly HashSet<Type> _registrados = new HashSet<Type>();

        public static string Tabela(Type tipo)
        {
            var tabela = tipo.GetCustomAttribute<TableAttribute>();

            if (tabela == null)
                throw new Exception($"A classe '{tipo.Name}' não está mapeada para uma tabela.");

            return tabela.Name;
        }

        public static IEnumerable<PropertyInfo> Colunas(Type tipo)
        {
            return tipo.GetProperties().Where(p => p.GetCustomAttribute<ColumnAttribute>() != null);
        }

        public static string NomeColuna(PropertyInfo propriedade)
        {
            return propriedade.GetCustomAttribute<ColumnAttribute>().Name;
        }

        public static void Registrar(Type tipo)
        {
            lock (_registrados)
            {
                if (tipo.GetCustomAttribute<TableAttribute>() == null || !_registrados.Add(tipo))
                    return;

                // Matches the result column to the property whose [Column] name is equal, ignoring
                // case; a column with no such property gets null and is not filled.
                SqlMapper.SetTypeMap(tipo, new CustomPropertyTypeMap(tipo, (t, coluna) =>
                    Colunas(t).FirstOrDefault(p => string.Equals(NomeColuna(p), coluna, StringComparison.OrdinalIgnoreCase))));
            }
        }
    }
}
