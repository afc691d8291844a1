// Stand-in for DapperExtensions: the calls the plug-in's database handlers make. It builds SQL for
// the stand-in database, the table named after the class, a column per property and Id the key
// the database generates, and runs it through Dapper with every value as a parameter.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Dapper;

namespace DapperExtensions
{
    public enum Operator
    {
        Eq,
        Ge,
        Le,
        Like
    }

    public enum GroupOperator
    {
        And
    }

    public interface IPredicate
    {
        string GetSql(DynamicParameters parameters);
    }

    public interface IFieldPredicate : IPredicate
    {
    }

    public class PredicateGroup : IPredicate
    {
        public GroupOperator Operator { get; set; }
        public IList<IPredicate> Predicates { get; set; }

        public string GetSql(DynamicParameters parameters)
        {
            var separator = " " + Operator.ToString().ToUpperInvariant() + " ";
            return "(" + string.Join(separator, Predicates.Select(p => p.GetSql(parameters))) + ")";
        }
    }

    public static class Predicates
    {
        public static IFieldPredicate Field<T>(Expression<Func<T, object>> expression, Operator op, object value)
        {
            var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            return new FieldPredicate(((MemberExpression)body).Member.Name, op, value);
        }

        private class FieldPredicate : IFieldPredicate
        {
            private static readonly Dictionary<Operator, string> s_sqlOperators = new Dictionary<Operator, string>
            {
                { Operator.Eq, "=" },
                { Operator.Ge, ">=" },
                { Operator.Le, "<=" },
                { Operator.Like, "LIKE" }
            };

            private readonly string m_column;
            private readonly Operator m_operator;
            private readonly object m_value;

            public FieldPredicate(string column, Operator op, object value)
            {
                m_column = column;
                m_operator = op;
                m_value = value;
            }

            public string GetSql(DynamicParameters parameters)
            {
                var name = "p" + parameters.ParameterNames.Count();
                parameters.Add(name, m_value);
                return $"{m_column} {s_sqlOperators[m_operator]} @{name}";
            }
        }
    }

    public static class DapperExtensions
    {
        public static int Insert<T>(this IDbConnection connection, T entity)
            where T : class
        {
            var columns = Columns<T>().Select(p => p.Name).ToList();
            var sql = $"INSERT INTO {typeof(T).Name} ({string.Join(", ", columns)}) " +
                      $"VALUES ({string.Join(", ", columns.Select(c => "@" + c))}) RETURNING Id";
            // This stub returns the generated Id but does not write it to the entity's Id
            // property, which DapperExtensions does for a generated key.
            return connection.ExecuteScalar<int>(sql, entity);
        }

        public static bool Update<T>(this IDbConnection connection, T entity)
            where T : class
        {
            var sets = Columns<T>().Select(p => $"{p.Name} = @{p.Name}");
            return connection.Execute($"UPDATE {typeof(T).Name} SET {string.Join(", ", sets)} WHERE Id = @Id", entity) > 0;
        }

        public static T Get<T>(this IDbConnection connection, object id)
            where T : class
        {
            return connection.QuerySingleOrDefault<T>($"SELECT * FROM {typeof(T).Name} WHERE Id = @id", new { id });
        }

        public static IEnumerable<T> GetList<T>(this IDbConnection connection, object predicate = null)
            where T : class
        {
            var parameters = new DynamicParameters();
            var where = predicate == null ? "" : " WHERE " + ((IPredicate)predicate).GetSql(parameters);
            return connection.Query<T>($"SELECT * FROM {typeof(T).Name}{where}", parameters);
        }

        public static bool Delete<T>(this IDbConnection connection, T entity)
            where T : class
        {
            return connection.Execute($"DELETE FROM {typeof(T).Name} WHERE Id = @Id", entity) > 0;
        }

        /// <summary>
        /// Every property but the key.
        /// </summary>
        private static IEnumerable<PropertyInfo> Columns<T>()
        {
            return typeof(T).GetProperties().Where(p => p.Name != "Id");
        }
    }
}
