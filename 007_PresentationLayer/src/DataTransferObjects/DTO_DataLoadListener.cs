using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_DataLoadListener
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Guid { get; set; }
        public string Available { get; set; }
        public string Type { get; set; }
        public List<DTO_DataLoadListenerProgram> ListenerProgramList { get; set; } = new List<DTO_DataLoadListenerProgram>();
        public DTO_DataLoadProcess LastDataLoadProcess { get; set; } = new DTO_DataLoadProcess();
    }
}
