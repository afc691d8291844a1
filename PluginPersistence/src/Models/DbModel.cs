/*
 * Base class for persisted models. It gives each model an integer Id and a ToString that writes
 * one Name:Value line per public property, Id included.
 */
using System.Reflection;
using System.Text;

namespace PluginPersistence.Models
{
    public abstract class DbModel
    {
        public int Id { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var prop in GetType().GetProperties())
            {
                sb.AppendLine(string.Format("{0}:{1}", prop.Name, GetType().GetProperty(prop.Name).GetValue(this)));
            }
            return sb.ToString();
        }
    }
}
