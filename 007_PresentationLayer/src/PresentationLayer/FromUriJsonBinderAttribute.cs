/*
 * Marks an action parameter to be bound by JsonBinder from a JSON string in the query; the
 * optional name replaces the parameter name as the query key.
 */
using Microsoft.AspNetCore.Mvc;

namespace ValtaTo.PresentationLayer.ControllerHelpers
{
    public class FromUriJsonAttribute : ModelBinderAttribute
    {
        public FromUriJsonAttribute() : base()
        {
            this.BinderType = typeof(JsonBinder);
        }

        public FromUriJsonAttribute(string paramName) : this()
        {
            this.Name = paramName;
        }
    }
}
