/*
 * Binds a parameter by taking the query value whose key equals the model name and deserializing it
 * as JSON into the parameter type, for example ?filter={"id":5} for a parameter named filter. A
 * failure is reported as a failed binding rather than thrown.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Newtonsoft.Json; 
using System.Linq;
using System.Threading.Tasks;

namespace ValtaTo.PresentationLayer.ControllerHelpers
{
	public class JsonBinder : IModelBinder
	{
		public bool BindModel(ModelBindingContext bindingContext)
		{
			try
			{
				var name = bindingContext.ModelName;
				// The key match is exact and case-sensitive, and repeated keys are joined with
				// commas when the value is cast to string.
				var str = bindingContext.ActionContext.HttpContext.Request.Query.FirstOrDefault(x => x.Key == name).Value;
				var validModelType = bindingContext.ModelType;
				var obj = JsonConvert.DeserializeObject((string) str, validModelType);
				bindingContext.Model = obj;
				return true;

			}
			catch
			{
				return false;
			}
		}

		public Task BindModelAsync(ModelBindingContext bindingContext)
		{
			bindingContext.Result = BindModel(bindingContext) ? ModelBindingResult.Success(bindingContext.Model) : ModelBindingResult.Failed();
			return Task.FromResult("completed");
		}

	}
}
