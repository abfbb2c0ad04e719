/*
 * Describes one app dimension for API responses, built either with fixed starting values or by
 * copying from a DTO_AppDimension. The two constructors fill different members, so which one built
 * an instance decides which members are null.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.PresentationLayer
{
    public class AppApiDTO_AppDimension : ApiDTO
    {
        public int Id { get; set; }
        public string Guid { get; set; }
        public string Name { get; set; }
        public string? Description { get; set; }
        public string TableName { get; set; }
        public string? FilterSQL { get; set; }
        public string? SortBySQL { get; set; }
        public string? Available { get; set; }
        public int AccessType { get; set; }
        public DateTime LastUpdatedOn { get; set;}
        public int DisplayRows { get; set; }
        public DTO_AppDimension AppDimension { get; set; }
        public List<DTO_AppDimensionField> AppDimensionFields { get; set; }

        /// <summary>
        /// Starts with Id -1, Available "N", DisplayRows 50, AccessType 0, empty strings and empty
        /// nested objects, so no reference member is null.
        /// </summary>
        public AppApiDTO_AppDimension()
        {
            this.Id = -1;
            this.Guid = string.Empty;
            this.Name = string.Empty;
            this.Description = string.Empty;
            this.TableName = string.Empty;
            this.FilterSQL = string.Empty;
            this.SortBySQL = string.Empty;
            this.Available = "N";
            this.AccessType = 0;
            this.DisplayRows = 50;
            this.AppDimensionFields = new List<DTO_AppDimensionField>();
            this.AppDimension = new DTO_AppDimension();
        }

        /// <summary>
        /// Passes Id through Helper.ConvertToInt32 and copies Guid, Name, Description, TableName,
        /// FilterSQL and LastUpdatedOn. SortBySQL, Available, AppDimension and AppDimensionFields
        /// are not assigned and stay null, and DisplayRows stays 0 rather than 50.
        /// </summary>
        public AppApiDTO_AppDimension(DTO_AppDimension dtoAppDimension)
        {
            this.Id = Helper.ConvertToInt32(dtoAppDimension.Id);
            this.Guid = dtoAppDimension.Guid;
            this.Name = dtoAppDimension.Name;
            this.Description = dtoAppDimension.Description;
            this.TableName = dtoAppDimension.TableName;
            this.FilterSQL = dtoAppDimension.FilterSQL;
            this.LastUpdatedOn = dtoAppDimension.LastUpdatedOn;
            this.AccessType = 0;
        }
    }


}
