using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Response_GetUploadedFiles : ServiceResponse
    {
        public List<DTO_UploadedFile> DTOListUploadedFiles { get; set; } = new List<DTO_UploadedFile>();

        /// <summary>
        /// The uploaded files as a table, one row each (by id).
        /// </summary>
        public DataSet UploadedFiles
        {
            get
            {
                var table = new DataTable();
                table.Columns.Add("UploadFileId", typeof(int));
                DTOListUploadedFiles.ForEach(file => table.Rows.Add(file.UploadFileId));
                var files = new DataSet();
                files.Tables.Add(table);
                return files;
            }
        }
    }
}
