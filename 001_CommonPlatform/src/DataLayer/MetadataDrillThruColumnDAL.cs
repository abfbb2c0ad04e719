using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Single drill-through columns (MetaDataDrillThruSetColumn).
    /// </summary>
    public class MetadataDrillThruColumnDAL : BaseDAL
    {
        /// <summary>
        /// The highest display order in the set (hidden columns count by their place); 0 for an empty set.
        /// </summary>
        public static int GetMDSDisplayOrder(int setId)
        {
            return Query<int?>("SELECT MAX(ABS([DisplayOrder])) FROM [MetaDataDrillThruSetColumn] WHERE [MetaDataDrillThruSetId] = @setId AND [DeletedOn] IS NULL",
                new Dictionary<string, object> { { "setId", setId } }).FirstOrDefault() ?? 0;
        }

        public static DTO_MDSColumn GetUniqueMDSCbyId(int id)
        {
            return Query<DTO_MDSColumn>("SELECT [Id], [MetaDataDrillThruSetId], [fk_ocvid] AS fk_ocvId FROM [MetaDataDrillThruSetColumn] WHERE [Id] = @id AND [DeletedOn] IS NULL",
                new Dictionary<string, object> { { "id", id } }).FirstOrDefault();
        }

        public static int UpdateOCVMDSC(int columnId, int ocvId)
        {
            return Execute("UPDATE [MetaDataDrillThruSetColumn] SET [fk_ocvid] = @ocvId WHERE [Id] = @id",
                new Dictionary<string, object> { { "id", columnId }, { "ocvId", ocvId } });
        }
    }
}
