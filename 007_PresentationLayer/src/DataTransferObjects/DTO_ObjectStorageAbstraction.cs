using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_ObjectStorageAbstraction
    {
        public string cachedfilelocation { get; set; }
        public string consumingtype { get; set; }
        public System.Security.Cryptography.CryptoStream cs { get; set; }
        public bool encrypt { get; set; }
        public string filename { get; set; }
        public string fromFile { get; set; }
        public FileStream fs { get; set; }
        // a visual unit's images (snapshots) are stored and read back under VisualUnit without naming it
        public FunctionalModule functionalmodule { get; set; } = FunctionalModule.VisualUnit;
        public Guid guid { get; set; }
        public int Id { get; set; }
        public MemoryStream ms { get; set; }
        public bool objectfound { get; set; }
        public long originalFileSize { get; set; }
        public byte[] readobjectbuffer { get; set; }
        public string tempfilepath { get; set; }
    }
}
