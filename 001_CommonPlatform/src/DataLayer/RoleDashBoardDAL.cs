using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// What a role is given: its privileges (RolePrivileges) and attributes (MetaDataSSOMap), as RoleDAL keeps them.
    /// </summary>
    public class RoleDashBoardDAL : BaseDAL
    {
        public int DeleteRolePrivilege(int roleId, int privilege)
        {
            return RoleDAL.DeletePrivileges_Role(new List<int> { privilege }, roleId);
        }

        public int DeleteRoleAttribute(int roleId, int metaDataId)
        {
            return Execute("DELETE FROM [MetaDataSSOMap] WHERE [RoleId] = @roleId AND [MetadataId] = @metaDataId",
                new Dictionary<string, object> { { "roleId", roleId }, { "metaDataId", metaDataId } });
        }
    }
}
