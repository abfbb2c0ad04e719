using Foundations.CommonPlatform.DataLayer;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Rubrics: the ranges that grade a measure against its target, for a user.
    /// </summary>
    public class RubricDAL : BaseDAL
    {
    }
}
