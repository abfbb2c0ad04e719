/*
 * Target payload with no constructor, so its numbers start at 0 and both dates at
 * DateTime.MinValue.
 */
namespace ValtaTo.DataTransferObjects;

public class TargetApiDTO: ValtaTo.CommonPlatform.ApiDTO
{
    public int Id { get; set; }
    public int TargetType { get; set; }
    public double TargetValue { get; set; }
    public DateTime CreatedOn {  get; set; }
    public DateTime LastUpdatedOn { get; set; }

    public int TargetInputType { get; set; }
}
