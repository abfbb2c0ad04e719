/*
 * Supplies the Data Mapper's JSON shapes: a blob type bound to FoundationsStringJsonConverter for
 * Newtonsoft serialization, and a tool entry copied field by field from the data-layer
 * DTO_DataMapperTool.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.PresentationLayer
{
    public class FoundationsStringJsonConverter : Newtonsoft.Json.JsonConverter
    {
        /// <summary>
        /// Returns true for any type, but the converter takes effect only where it is attached,
        /// here through the attribute on DataMapperApiDTO_DataMapperBlob.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
        }

        /// <summary>
        /// With CanRead false, Newtonsoft does not call ReadJson and reads the value with its
        /// default handling.
        /// </summary>
        public override bool CanRead
        {
            get { return false; }
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue,
                                        Newtonsoft.Json.JsonSerializer serializer)
        {
            // Reached only if something calls ReadJson directly, since reading is switched off
            // above.
            throw new NotSupportedException();
        }
    }
    //For populating the dropdown clipboard of Data Mapper component.
    [Newtonsoft.Json.JsonConverter(typeof(FoundationsStringJsonConverter))]
    public class DataMapperApiDTO_DataMapperBlob : ApiDTO_Basictypes<object> //Had to Change to object type, when using with System.Text.Json
    {
    }

    public class DataMapperApiDTO_DataMapperTool : ApiDTO
    {
        public int key { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
        public string HelpText { get; set; }
        public int UserType { get; set; }
        public string StoredProc { get; set; }

        /// <summary>
        /// Copies the six values one by one; a null request throws NullReferenceException on the
        /// first access.
        /// </summary>
        public DataMapperApiDTO_DataMapperTool(DTO_DataMapperTool request)
        {
            this.key = request.key;
            this.StoredProc = request.StoredProc;
            this.UserType = request.UserType;
            this.Description = request.Description;
            this.HelpText = request.HelpText;
            this.Value = request.Value;
        }
    }
}
