// STAND-IN: Hangfire.MySql.Core (não servido); o armazenamento dos jobs passa ao Hangfire.InMemory.
using Hangfire.InMemory;
using Hangfire.Server;
using Hangfire.States;
using Hangfire.Storage;
using System.Collections.Generic;

namespace Hangfire.MySql.Core
{
    public class MySqlStorage : JobStorage
    {
        private readonly InMemoryStorage _armazenamento = new InMemoryStorage();

        /// <summary>
        /// Ignores the connection string; jobs are kept in memory and lost on exit, unlike the
        /// MySQL-backed storage.
        /// </summary>
        public MySqlStorage(string connectionString)
        {
        }

        public override bool LinearizableReads => _armazenamento.LinearizableReads;
        public override IMonitoringApi GetMonitoringApi() => _armazenamento.GetMonitoringApi();
        public override IStorageConnection GetConnection() => _armazenamento.GetConnection();
        public override IStorageConnection GetReadOnlyConnection() => _armazenamento.GetReadOnlyConnection();
        public override IEnumerable<IServerComponent> GetComponents() => _armazenamento.GetComponents();
        public override IEnumerable<IStateHandler> GetStateHandlers() => _armazenamento.GetStateHandlers();
        public override bool HasFeature(string featureId) => _armazenamento.HasFeature(featureId);
    }
}
