/*
 * TargetApiDTO_Details pairs a visual unit's target with the user-specific target in one response;
 * both start null because no constructor sets them.
 */
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using Microsoft.AspNetCore.Mvc;
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using BL = ValtaTo.BusinessLayer;

namespace ValtaTo.PresentationLayer;

public class TargetApiDTO_Details : ApiDTO
{
    public DTO_Target VUTarget { get; set; }
    public DTO_UserVisualUnitTarget UserVuTarget { get; set; }
}
