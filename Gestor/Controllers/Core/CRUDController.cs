/*
 * Runs the ConexaoExt operations on a connection chosen per call, so controllers that inherit it
 * read and save without handling connections; every public method goes through Executar.
 */
using Gestor.Models.Core;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Gestor.Controllers.Core
{
    /// <summary>
    /// Operações básicas sobre os modelos do Gestor. Usa a conexão definida em Conexao.SetConexao
    /// (ou a da transação informada) quando houver, senão a string de conexão atual.
    /// </summary>
    public class CRUDController
    {
        /// <summary>
        /// A transaction's connection comes first, then the one set for this flow with
        /// Conexao.SetConexao; both belong to the caller and are not disposed. Otherwise a
        /// connection is built from the current connection string and disposed afterwards.
        /// </summary>
        protected internal T Executar<T>(Func<IDbConnection, T> acao, IDbTransaction trans = null)
        {
            var conexao = trans?.Connection ?? Conexao.GetConexao();

            if (conexao != null)
                return acao(conexao);

            using (var conn = new MySqlConnection(Conexao.GetCurrentConnectionString()))
                return acao(conn);
        }

        public List<T> GetAll<T>()
        {
            return Executar(c => c.GetAll<T>().ToList());
        }

        public T Get<T>(string where, object param)
        {
            return Executar(c => c.Get<T>(where, param));
        }

        public T Get<T>(int id)
        {
            return Executar(c => c.Get<T>(id));
        }

        public bool ExisteRegistros<T>(string where, object param, string campo)
        {
            return Executar(c => c.ExisteRegistros<T>(where, param, campo));
        }

        public void Salvar<T>(T entidade) where T : ModeloBase
        {
            // No transaction, with the log entry.
            Salvar(entidade, null, true);
        }

        public void Salvar<T>(T entidade, IDbTransaction trans, bool registrarLog) where T : ModeloBase
        {
            // The lambda returns the entity only because Executar needs a result; trans goes to
            // both calls so the command runs inside that transaction.
            Executar(c => { c.Salvar(entidade, true, trans, registrarLog); return entidade; }, trans);
        }

        public void Remover<T>(T entidade) where T : ModeloBase
        {
            Executar(c => { c.Remover(entidade); return entidade; });
        }
    }
}
