/*
 * Defines a property-only attribute that pairs a property name with a data type string; it may
 * appear once per property and is inherited.
 */
using ValtaTo.Utilities;

namespace ValtaTo.PresentationLayer
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class ClientHint : Attribute
    {
        public string PropertyName { get; set; }
        public string PropertyDataType { get; set; }

        public ClientHint(string propertyName, string propertyDataType)
        {
            this.PropertyName = propertyName;
            this.PropertyDataType = propertyDataType;
        }
    }
}
