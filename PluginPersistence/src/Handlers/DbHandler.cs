/*
 * Generic create, read, update and delete layer over Dapper and DapperExtensions for any DbModel
 * subtype. Each method opens its own connection from the injected factory and disposes it before
 * returning, so calls share no connection and the factory is the only state held. List results are
 * copied with ToList inside the using block, so the rows are read before the connection closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using DapperExtensions;
using PluginPersistence.Contracts;
using PluginPersistence.Models;

namespace PluginPersistence.Handlers
{
    public abstract class DbHandler<TDbModel>
        where TDbModel : DbModel
    {
        private readonly IConnectionFactory m_factory;

        protected DbHandler(IConnectionFactory factory)
        {
            this.m_factory = factory;
        }

        public virtual int Insert(TDbModel model)
        {
            using (var connection = m_factory.GetNewConnection())
            {
                return connection.Insert(model);
            }
        }

        public virtual bool Update(TDbModel model)
        {
            using (var connection = m_factory.GetNewConnection())
            {
                return connection.Update(model);
            }
        }

        public virtual List<TDbModel> GetList()
        {
            using (var connection = m_factory.GetNewConnection())
            {
                // ToList copies every row into a list before the connection is disposed.
                return connection.GetList<TDbModel>().ToList();
            }
        }

        public virtual TDbModel Get(int id)
        {
            using (var connection = m_factory.GetNewConnection())
            {
                return connection.Get<TDbModel>(id);
            }
        }

        public virtual bool Delete(TDbModel model)
        {
            using (var connection = m_factory.GetNewConnection())
            {
                return connection.Delete(model);
            }
        }

        public virtual IList<TDbModel> GetListWithPredicate(PredicateGroup predicateGroup)
        {
            using (var connection = m_factory.GetNewConnection())
            {
                return connection.GetList<TDbModel>(predicateGroup).ToList();
            }
        }

        public virtual IList<TDbModel> GetListWithPredicate(IFieldPredicate predicate)
        {
            using (var connection = m_factory.GetNewConnection())
            {
                return connection.GetList<TDbModel>(predicate).ToList();
            }
        }

        public virtual void DeleteWithRetentionDatetime(DateTime retentionDateTime)
        {
            using (var connection = m_factory.GetNewConnection())
            {
                // The table name is the model's type name: for OnvifObjectDBModel this runs DELETE
                // FROM OnvifObjectDBModel. Rows whose ModifiedOn is at or before the cutoff are
                // removed, and the cutoff is sent as a parameter rather than spliced into the
                // text.
                var query = $"DELETE FROM {typeof(TDbModel).Name} WHERE ModifiedOn <= @retentionDateTime";
                connection.Execute(query, new { retentionDateTime });
            }
        }
    }
}
