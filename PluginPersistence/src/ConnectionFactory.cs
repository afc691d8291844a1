using System;
using System.Data.Common;
using Genetec.Sdk.Plugin;
using PluginPersistence.Contracts;

namespace PluginPersistence
{
    /// <summary>
    /// Opens connections to the database the host made for the role.
    /// </summary>
    public class ConnectionFactory : IConnectionFactory
    {
        private DatabaseConfiguration m_configuration;

        /// <summary>
        /// Throws until the host has handed in the configuration.
        /// </summary>
        public DbConnection GetNewConnection()
        {
            if (m_configuration == null)
            {
                throw new InvalidOperationException("The host has not handed in the database configuration yet.");
            }
            var connection = m_configuration.CreateConnection();
            connection.Open();
            return connection;
        }

        public bool UpdateInformation(DatabaseConfiguration information)
        {
            m_configuration = information;
            return true;
        }
    }
}
