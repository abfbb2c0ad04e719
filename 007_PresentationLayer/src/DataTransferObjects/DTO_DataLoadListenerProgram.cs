using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_DataLoadListenerProgram
    {
        public int Id { get; set; }
        public int ListenerId { get; set; }
        public string Guid { get; set; }
        public string Available { get; set; }
        public string IsDefault { get; set; }
        public string LoadFileSourcePath { get; set; }
        public string LoadFileProcessPath { get; set; }
        public string LoadLogFileSourcePath { get; set; }
        public string LoadFileDownloadPath { get; set; }
        public string LoadFileBasePath { get; set; }
        public string LoadProgramPath { get; set; }
    }
}
