/*
 * Declares the Coordinator class in the VUProcessors namespace, with an empty parameterless
 * constructor and no fields or methods. The using directives bring in the handler, helper,
 * service, data and eventing namespaces of the processors layer.
 */
using ValtaTo.BusinessLayer.VUProcessors.HandlerMeta;
using ValtaTo.BusinessLayer.VUProcessors.HandlerRLS;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using DbSetup = ValtaTo.BusinessLayer.VUProcessors.Helper.DBSetup;
using Helper = ValtaTo.BusinessLayer.VUProcessors.Helper;
using static ValtaTo.BusinessLayer.VUProcessors.Helper.QueryBuilder;
using static ValtaTo.BusinessLayer.VUProcessors.Helper.JsonBuilder;
using static ValtaTo.BusinessLayer.VUProcessors.Service.KVService;
using static ValtaTo.BusinessLayer.VUProcessors.Service.ElasticService;
using ValtaTo.BusinessLayer.VUProcessors.VUProcessorQueryBuilder;
using ValtaTo.BusinessLayer.VUProcessors.Service;
using Nest;
using ValtaTo.Data;
using ValtaTo.BusinessLayer.VUProcessors.Compute;
using ValtaTo.DataTransferObjects;
using ValtaTo.Serialization;
using ValtaTo.EngineStub;
using ValtaTo.Eventing;
using ValtaTo.BusinessLayer.VUProcessors.Handlers;
using static ValtaTo.DataTransferObjects.Request_RunVU;

namespace ValtaTo.BusinessLayer.VUProcessors
{
    /// <summary>
    /// Has no access modifier, so it defaults to internal and is visible only inside its own
    /// assembly.
    /// </summary>
    class Coordinator
    {
        public Coordinator()
        {
        }
    }
}
