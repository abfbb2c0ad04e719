/*
 * Generic wrappers that let a single value, list, dictionary, string or flag travel as an ApiDTO,
 * plus small summary shapes for users, roles, providers and key-value actions. ApiDTO_Basictypes
 * holds its payload in Value, and its JsonRep writes only that value, so output produced through
 * JsonRep has no wrapper object around it. ApiDTO_Enum does the same with KeyValues. The list,
 * dictionary, string and enum classes name FoundationsStringJsonConverter as their Newtonsoft.Json
 * converter.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ValtaTo.PresentationLayer
{
    using CommonPlatform;

    public class ApiDTO_Basictypes<T> : ApiDTO
    {
        [ClientHint("", "[BasicType]")]
        public T Value { get; set; }

        /// <summary>
        /// Serializes Value alone with the serializer supplied; a null Value is written as JSON
        /// null.
        /// </summary>
        public void JsonRep(JsonWriter writer, JsonSerializer serializer)
        {
            serializer.Serialize(writer, Value);
        }

        public ApiDTO_Basictypes()
        {
        }
        public ApiDTO_Basictypes(T incoming)
        {
            Value = incoming;
        }
    }
    /// <summary>
    /// Boolean wrapper; Value starts false because the base constructor leaves it at the type's
    /// default.
    /// </summary>
    public class ApiDTO_Bool : ApiDTO_Basictypes<Boolean>
    {
        public ApiDTO_Bool()
        {
            
        }
    }

    public class ApiDTO_MinimalUser : ApiDTO
    {
        public int? id { get; set; }
        public string displayName { get; set; }
        public int jsonSafeId { get; set; }

        public ApiDTO_MinimalUser()
        {
            displayName = string.Empty;
        }
        /// <summary>
        /// Takes both id and jsonSafeId from assignee.Id, so assignee must not be null; after the
        /// parameterless constructor, id is null and jsonSafeId is 0.
        /// </summary>
        public ApiDTO_MinimalUser(DataTransferObjects.DTO_User assignee)
        {
            id = assignee.Id;
            displayName = assignee.FullName;
            jsonSafeId = assignee.Id;
        }
    }

    public class ApiDTO_MinimalRole:ApiDTO
    {
        public int? id { get; set; }
        public string displayName { get; set; }
        public bool IsRestricted { get; set; }
        /// <summary>
        /// With a null role every member keeps its default: null id, null displayName and
        /// IsRestricted false.
        /// </summary>
        public ApiDTO_MinimalRole(DataTransferObjects.DTO_Role role)
        {
            if (role != null)
            {
                id = role.Id;
                displayName = role.Name;
                IsRestricted = role.IsRestricted;
            }
        }
    }

    public class ApiDTO_Location : ApiDTO
    {
        public int? id { get; set; }
        public string location { get; set; }
    }

    public class ApiDTO_SmartOCV : ApiDTO
    {
        public string ciphertxt { get; set; }
    }

    public class ApiDTO_GenericOCV : ApiDTO
    {
        public int mdsColumnID { get; set; }
        public dynamic key { get; set; }
    }

    public class ApiDTO_MinimalResponse : ApiDTO
    {
        public dynamic Data { get; set; }
    }

    public class ApiDTO_keyValues : ApiDTO
    {
        public int key { get; set; }
        public string value { get; set; }

        public string action { get; set; }

        public int userId { get; set; }

        public dynamic data { get; set; }


        /// <summary>
        /// Builds a readable line; for example, key 5, action "add" and null data give "key:
        /// 5::action:add::Data:", and a null action is joined as empty text.
        /// </summary>
        public override string ToString()
        {
            return "key: " + key.ToString() + "::action:" + action + "::Data:" + (data != null ? data.ToString() : "");
        }

        public ApiDTO_keyValues()
        {
            this.value = string.Empty;
        }
    }

    [Newtonsoft.Json.JsonConverter(typeof(FoundationsStringJsonConverter))]
    public class ApiDTO_Enum : ApiDTO
    {
        public Dictionary<int, string> KeyValues { get; set; }

        /// <summary>
        /// Writes only the KeyValues dictionary, which is never created here, so it stays null
        /// unless a caller sets it.
        /// </summary>
        public void JsonRep(JsonWriter writer, JsonSerializer serializer)
        {
            serializer.Serialize(writer, KeyValues);
        }
    }

    /// <summary>
    /// List wrapper with only the implicit parameterless constructor, so Value starts null.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(FoundationsStringJsonConverter))]
    public class ApiDTO_List<T> : ApiDTO_Basictypes<List<T>>
    { }

    /// <summary>
    /// Dictionary wrapper; the one-argument constructor stores the given dictionary as Value, and
    /// the parameterless one leaves Value null.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(FoundationsStringJsonConverter))]
    public class ApiDTO_Dictionary<TKey, TValue> : ApiDTO_Basictypes<Dictionary<TKey, TValue>>
    {
        public ApiDTO_Dictionary(Dictionary<TKey, TValue> incoming) : base(incoming) { }
        public ApiDTO_Dictionary() { }
    }
    
    [Newtonsoft.Json.JsonConverter(typeof(FoundationsStringJsonConverter))]
    public class ApiDTO_String : ApiDTO_Basictypes<System.String>
    { }
    
    public class ApiDTO_MinimalProvider : ApiDTO
    {
        public int? id { get; set; }
        public string displayName { get; set; }
        public int jsonSafeId { get; set; }

        public ApiDTO_MinimalProvider()
        {
            displayName = string.Empty;
        }
        /// <summary>
        /// Maps ProviderKey to both id and jsonSafeId and FullName to displayName; assignee must
        /// not be null.
        /// </summary>
        public ApiDTO_MinimalProvider(DataTransferObjects.DTO_ProviderDetails assignee)
        {
            id = assignee.ProviderKey;
            displayName = assignee.FullName;
            jsonSafeId = assignee.ProviderKey;
        }
    }
}
