/*
 * Builds a MySQL connection from the "Default" connection string, throwing when it is missing or
 * empty; the connection is returned unopened and each caller disposes it.
 */
using Dapper;
using Gestor;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using Serilog;
using System;
using System.Data.Common;

namespace GestorSvcCore
{
    public static class Extensions
    {
        public static MySqlConnection GetConnection(this Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            var stringConnection = configuration.GetConnectionString("Default");

            if (string.IsNullOrEmpty(stringConnection))
                throw new Exception("String de conexão não definida.");

            return new MySqlConnection(stringConnection);
        }

    }
}
