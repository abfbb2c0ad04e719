using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ValtaTo.BusinessLayer
{
    public class MetadataDrillThruColumnBL
    {

        public static void Initialize()
        {

        }

        /// <summary>
        /// Gets the display order for the next MDS object
        /// </summary>
        /// <param name="mdsId"></param>
        /// <returns></returns>
        public static int GetMDSDisplayOrder(int mdsId)
        {
            return DataLayer.MetadataDrillThruColumnDAL.GetMDSDisplayOrder(mdsId);
        }

        /// <summary>
        /// Insets MdsColumns in MDSC table
        /// </summary>
        /// <param name="drillThruSetColumns"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static int InsertMetadataDrillThruSetColumn(List<DataTransferObjects.DTO_MetadataDrillThruColumn> drillThruSetColumns, int id)
        {
            int count = 0;
            foreach (DataTransferObjects.DTO_MetadataDrillThruColumn col in drillThruSetColumns)
            {
                col.MetaDataDrillThruSetId = id;
                // Each column's set id is overwritten with id before the insert, so the caller's
                // objects are changed. Only inserts that return non-null are counted; a null
                // result neither stops the loop nor throws here.
                count += (DataLayer.MetadataDrillThruDAL.InsertMetadataDrillThruSetColumn(col) == null ? 0 : 1);
            }
            return count;
        }

        /// <summary>
        /// Inserts a new MDS column (used by the datamodel page code back)
        /// </summary>
        /// <param name="drillThruSetColumns"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static int newInsertMetadataDrillThruSetColumn(List<DataTransferObjects.DTO_MetadataDrillThruColumn> drillThruSetColumns, int id)
        {
            int count = 0;
            foreach (DataTransferObjects.DTO_MetadataDrillThruColumn col in drillThruSetColumns)
            {
                col.MetaDataDrillThruSetId = id;
                // As with the insert above, a null result only counts as zero and the loop carries
                // on with the remaining columns.
                count += (DataLayer.MetadataDrillThruDAL.newInsertMetadataDrillThruSetColumn(col) == null ? 0 : 1);
            }
            return count;
        }

        /// <summary>
        /// Update encriptformdscId in MDSC table
        /// </summary>
        /// <param name="drillThruSetColumns"></param>
        /// <returns></returns>
        public static int UpdateEncryptforMDSCId(List<DataTransferObjects.DTO_MetadataDrillThruColumn> drillThruSetColumns)
        {
            var count = 0;

            List<DataTransferObjects.DTO_MetadataDrillThruColumn> encryptcols = null;
            if (drillThruSetColumns != null)
            {
                // Only columns that carry an EncryptforMDSCId are sent. A null input list returns
                // 0 without calling the data layer, while an input with no such columns still
                // passes an empty list.
                encryptcols = drillThruSetColumns.Where(e => e.EncryptforMDSCId != null).ToList();
            }

            if (encryptcols != null)
            {
                count = DataLayer.MetadataDrillThruDAL.UpdateEncryptforMDSCId(encryptcols);
            }

            return count;
        }

        /// <summary>
        /// Updates MDS Metadaset columns details
        /// </summary>
        /// <param name="drillThruSetColumns"></param>
        /// <param name="id"></param>
        public static void UpdateMetadataDrillThruSetColumn(List<DataTransferObjects.DTO_MetadataDrillThruColumn> drillThruSetColumns, int id)
        {
            foreach (DataTransferObjects.DTO_MetadataDrillThruColumn col in drillThruSetColumns)
            {
                // Overwrites each column's set id with id, changing the caller's list items.
                col.MetaDataDrillThruSetId = id;
                DataLayer.MetadataDrillThruDAL.UpdateMetadataDrillThruSetColumn(col);
            }
        }

        /// <summary>
        /// Updates MDS Metadaset columns details (used by the datamodel page code back)
        /// </summary>
        /// <param name="drillThruSetColumns"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool newUpdateMetadataDrillThruSetColumn(List<DataTransferObjects.DTO_MetadataDrillThruColumn> drillThruSetColumns, int id)
        {
            foreach (DataTransferObjects.DTO_MetadataDrillThruColumn col in drillThruSetColumns)
            {
                col.MetaDataDrillThruSetId = id;
                // Stops at the first column whose update returns null. Columns before it stay
                // updated and the rest are not attempted, so false means partially applied.
                if (DataLayer.MetadataDrillThruDAL.newUpdateMetadataDrillThruSetColumn(col) == null)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Updates IsLookup and LookupMDTID of drillthru column
        /// </summary>
        /// <param name="drillThruSetColumns"></param>
        /// <param name="id"></param>
        public static void SetDrillthruView(List<DataTransferObjects.DTO_MetadataDrillThruColumn> drillThruSetColumns, int id)
        {
            DataLayer.MetadataDrillThruDAL.SetDrillthruView(drillThruSetColumns);
        }

        /// <summary>
        /// Deletes MDS metadataset columns
        /// </summary>
        /// <param name="drillThruSetColumns"></param>
        public static void DeleteMetadataDrillThruSetColumn(List<DataTransferObjects.DTO_MetadataDrillThruColumn> drillThruSetColumns)
        {
            foreach (DataTransferObjects.DTO_MetadataDrillThruColumn col in drillThruSetColumns)
            {
                // Every column is passed to the data layer regardless of its result; nothing is
                // reported back.
                DataLayer.MetadataDrillThruDAL.UpdateDeletedOnForSingleMDSC(col.Id);
            }
        }

        /// <summary>
        ///  Deletes MDS metadataset columns (used by the datamodel page code back)
        /// </summary>
        /// <param name="drillThruSetColumns"></param>
        /// <returns></returns>
        public static bool newDeleteMetadataDrillThruSetColumn(List<DataTransferObjects.DTO_MetadataDrillThruColumn> drillThruSetColumns)
        {
            foreach (DataTransferObjects.DTO_MetadataDrillThruColumn col in drillThruSetColumns)
            {
                // Same early exit as the update: false at the first column where the call returns
                // 0, with earlier columns already processed.
                if (DataLayer.MetadataDrillThruDAL.UpdateDeletedOnForSingleMDSC(col.Id) == 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns all MDSColumns object
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static DataTransferObjects.DTO_MDSColumn GetUniqueMDSCbyId(int id)
        {
            return DataLayer.MetadataDrillThruColumnDAL.GetUniqueMDSCbyId(id);
        }

    }
}
