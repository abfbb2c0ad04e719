using System.Collections.Generic;
using System.Linq;

namespace ValtaTo.Utilities
{
    /// <summary>
    /// A rule that an input broke: the message, what it was about (key and tag) and what checked it.
    /// </summary>
    public class ValidationResult
    {
        public ValidationResult(string message, object target, string key, string tag, object validator)
        {
            Message = message;
            Target = target;
            Key = key;
            Tag = tag;
            Validator = validator;
        }

        public string Message { get; }
        public object Target { get; }
        public string Key { get; }
        public string Tag { get; }
        public object Validator { get; }
    }

    /// <summary>
    /// The rules an input broke; valid when there are none.
    /// </summary>
    public class ValidationResults : List<ValidationResult>
    {
        public bool IsValid => Count == 0;

        public void AddResult(ValidationResult result)
        {
            base.Add(result);
        }

        public void Add(ValidationResults results)
        {
            AddRange(results);
        }

        /// <summary>
        /// Whether any broken rule is about the key.
        /// </summary>
        public bool FindAll(string key)
        {
            return this.Any(result => result.Key == key);
        }
    }
}
