/*
 * Builds OData filter expressions from a C#-like format string. Build first rewrites the operators
 * and member dots in the format into OData keywords and path slashes. It then renders each
 * argument as an OData literal and merges them in with string.Format. ODataResponse is a plain
 * container for the outcome of an OData request.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Mobile.Core.Services.Solnenia
{
    public class ODataFilter
    {
        public string Format { get; set; }
        public object[] Arguments { get; set; }

        public ODataFilter(string format, params object[] args)
        {
            Format = format;
            Arguments = args;
        }

        public string Build()
        {
            var substitutions = new Dictionary<string, string>()
            {                    
                {"==","eq"},
                {"!=","ne"},
                {">=","ge"},
                {">","gt"},
                {"<=","le"},
                {"<","lt"},
                {"&&","and"},
                {@"\|\|","or"},                    
                {@"\.","/"}                    
            };

            // Each pattern is applied in turn to the output of the previous one. Two-character
            // operators must be replaced before their one-character prefixes, or ">=" would come
            // out as "gt=". Only the format is rewritten, so a dot or "&&" inside an argument
            // value stays as it is. Example: "Customer.Name == {0} && Active == {1}" becomes
            // "Customer/Name eq {0} and Active eq {1}".
            string formatWithOperations =  substitutions.Aggregate(this.Format, (current, substitution) => Regex.Replace(current, substitution.Key, substitution.Value));

            var compatibleArguments = new List<object>();
            
            foreach (var arg in this.Arguments)
            {
                object compatibleArg = null;
                var type = arg != null ? arg.GetType() : null;

                if (arg == null) 
                {
                    compatibleArg = "null";
                }
                else if(type == typeof(DateTime) || type == typeof(DateTime?))
                {
                    // The "O" format gives round-trip ISO 8601 text inside the datetime'...'
                    // literal.
                    compatibleArg = string.Format("datetime'{0:O}'", (DateTime)arg);
                }
                else if(type == typeof(Guid) || type == typeof(Guid?))
                {
                    compatibleArg = string.Format("guid'{0}'", (Guid)arg);
                }
                else if(type == typeof(bool) || type == typeof(bool?))
                {
                    compatibleArg = (bool)arg ? "true" : "false";
                }
                else if(type == typeof(string))
                {
                    string strArg = (string) arg;
                    // Single quotes are doubled as OData string literals require: O'Brien becomes
                    // 'O''Brien'.
                    strArg = strArg.Replace("'", "''");
                    compatibleArg = string.Format("'{0}'", strArg);
                }

                // Numbers and other types fall through unchanged and are formatted by
                // string.Format with the current culture.
                if(compatibleArg == null)
                {
                    compatibleArg = arg;
                }

                compatibleArguments.Add(compatibleArg);
            }

            // Continuing the example with "Smith" and true gives "Customer/Name eq 'Smith' and
            // Active eq true".
            string final = string.Format(formatWithOperations, compatibleArguments.ToArray());

            return final;
        }

        public override string ToString()
        {
            return this.Build();
        }

        /// <summary>
        /// Lets a filter be passed wherever a string is expected; each conversion runs Build again.
        /// </summary>
        public static implicit operator string(ODataFilter filter)
        {
            return filter.ToString();
        }
    }

    public class ODataResponse
    {
        public ResultStatus Status { get; set; }
        public string[] Errors { get; set; }
        public Newtonsoft.Json.Linq.JArray Json { get; set; }
        public string RawJson { get; set; }
        public int RecordCount { get; set; }
        public string RequestUrl { get; set; }
    }
}
