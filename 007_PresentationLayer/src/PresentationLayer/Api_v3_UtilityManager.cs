/*
 * Utility payloads: Utility_StoredProcedure reuses ApiDTO_String unchanged, and Utility_Database
 * holds a database name and a connection string. Its CreateLinks method collects ClientHint
 * attributes from the properties of DTO_MetadataTables into response hints. It then attaches those
 * hints to a single GET link for the named database's tables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using ValtaTo.BusinessLayer;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValtaTo.PresentationLayer;

public class Utility_StoredProcedure : ApiDTO_String
{
    public Utility_StoredProcedure():base() { }
}

public class Utility_Database : ApiDTO
{
    [ClientHint("Name", "String")]
    public string Name { get; set; }
    [ClientHint("ConnectionString", "String")]
    public string ConnectionString { get; set; }
    /// <summary>
    /// Only Name is copied from the request; ConnectionString stays null.
    /// </summary>
    public Utility_Database(DTO_UtilityDatabase request)
    {
        Name = request.Name;
    }

    public static void CreateLinks(Utility_Database obj)
    {
        Dictionary<string, Dictionary<string, string>> responseHints =
            new Dictionary<string, Dictionary<string, string>>();

        System.Reflection.PropertyInfo[] properties =
            typeof(DTO_MetadataTables).GetProperties();
        foreach (var property in properties)
        {
            var attributes = property.GetCustomAttributes(true).ToList();
            // Find matches the attribute's exact type, so a subclass of ClientHint is not picked
            // up, and only the first match on each property is used.
            var attr = (attributes.Find(x => x.GetType() == typeof(ClientHint)) as ClientHint);
            if (attr != null)
            {
                // Keyed by the hint's PropertyName, so when two properties share a hint name only
                // the later one remains.
                responseHints[attr.PropertyName] = new Dictionary<string, string>
                {
                    { "responseAttribute", property.Name },
                    { "responseDataType", attr.PropertyDataType }
                };
            }
        }

        (obj as Utility_Database).Links =
            new Dictionary<object, List<CommonPlatform.Link>>();

        (obj as Utility_Database).Links[System.Net.Http.HttpMethod.Get.ToString()] =
            new List<CommonPlatform.Link>()
            {
                    new CommonPlatform.Link()
                {
                    // For Name "Sales" the URL is "/API/v3/MetaData/Sales/Tables"; a null Name
                    // concatenates as empty, giving "/API/v3/MetaData//Tables".
                    Url = "/API/v3/MetaData/" + obj.Name + "/Tables",
                    Rel = "Tables", 
                    ResponseHints = responseHints
                }
            };
    }
}
