/*
 * Dapper type handler for DateTime: values are written to parameters unchanged, and values read
 * back are marked UTC without shifting the clock time.
 */
using System;
using Dapper;
using System.Data;

namespace PluginPersistence.Helpers
{
    public class DateTimeTypeHandler : SqlMapper.TypeHandler<DateTime>
    {
        public override void SetValue(IDbDataParameter parameter, DateTime value)
        {
            parameter.Value = value;
        }

        public override DateTime Parse(object value)
        {
            return DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
        }
    }
}
