/*
 * Request and response shapes for object settings, searchable and smart objects, contact and
 * password pages, and ad hoc SQL runs. Only OCVApiDTO_Settings has behaviour: CreateLinks fills
 * its Links with a GET entry and a POST entry for the same object URL, and the POST entry carries
 * StoredProcParams as its template. The response types that derive from ApiDTO_String or
 * ApiDTO_Bool add no members, except PageApiDTO_ContactAPI, which adds a list of message results.
 */
using System;
using System.Collections.Generic;
using ValtaTo.BusinessLayer;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using ValtaTo.BusinessLayer.Utils.FoundationsRequest;
using BL = ValtaTo.BusinessLayer;

namespace ValtaTo.PresentationLayer;

public class OCVApiDTO_Settings : ApiDTO
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string JavascriptTargetParams { get; set; }
    public object StoredProcParams { get; set; }
    public string ValidationMessage { get; set; }
    public string Hint { get; set; }
    public string Pattern { get; set; }
    public string Label { get; set; }
    /// <summary>
    /// Replaces any existing Links with a new dictionary keyed by HTTP method name, "GET" and
    /// "POST" from HttpMethod.ToString(). The argument is cast with as on each use, so anything
    /// other than an OCVApiDTO_Settings gives null and the first assignment throws
    /// NullReferenceException.
    /// </summary>
    public static void CreateLinks(object obj)
    {
        (obj as OCVApiDTO_Settings).Links =
            new Dictionary<object, List<CommonPlatform.Link>>();

        (obj as OCVApiDTO_Settings).Links[System.Net.Http.HttpMethod.Get.ToString()] =
            new List<CommonPlatform.Link>()
            {
                    new CommonPlatform.Link()
                {
                    // For Id 42 this gives the relative URL "API/v3/Object/42"; the POST link
                    // below uses the same URL.
                    Url = $"API/v3/Object/{(obj as OCVApiDTO_Settings).Id}",
                    Rel = "Object"
                }
            };

        (obj as OCVApiDTO_Settings).Links[System.Net.Http.HttpMethod.Post.ToString()] =
            new List<CommonPlatform.Link>()
            {
                    new CommonPlatform.Link()
                {
                    // The POST link adds StoredProcParams as its template, while the GET link has
                    // none.
                    Url = $"API/v3/Object/{(obj as OCVApiDTO_Settings).Id}",
                    Template = (obj as OCVApiDTO_Settings).StoredProcParams,
                    Rel = "Object"
                }
            };
    }
}

public class OCVApiDTO_SearchableObjects : ApiDTO
{
    /// <summary>
    /// Maps a string key to a four-part tuple; SmartObjectApiDTO_SmartObject uses the same shape.
    /// </summary>
    public Dictionary<string, Tuple<List<string>, List<List<object>>, List<int>, List<int>>> Objects { get; set; }
}

public class PageApiDTO_Contact : ApiDTO
{
    public string FullName { get; set; }
    public string EmailAddress { get; set; }
    public string PhoneNumber { get; set; }
    public string Organization { get; set; }
    public string Message { get; set; }
}

public class PageAPIConfirmEmail : ApiDTO
{
    public string Id { get; set; }
    public string TimeId { get; set; }
}

public class PageApiDTO_ResetPassword : ApiDTO
{
    public string Id { get; set; }
    public string TimeId { get; set; }
    public string linkguid { get; set; }
    public string Password { get; set; }
    public string ReenterPassword { get; set; }
}

public class PageApiDTO_ForgotPassword : ApiDTO
{
    public string EmailAddress { get; set; }
}

public class PageApiDTO_ContactAPI : ApiDTO_String
{
    public List<MessageResult> MessageResults { get; set; }
    /// <summary>
    /// MessageResults starts empty, so callers can add to it without a null check.
    /// </summary>
    public PageApiDTO_ContactAPI() : base()
    {
        MessageResults = new List<MessageResult>();
    }
}


public class PageApiDTO_PasswordAPI : ApiDTO_String
{
    public PageApiDTO_PasswordAPI() : base() { }
}

public class PageApiDTO_ForgotPasswordAPI : ApiDTO_String
{
    public PageApiDTO_ForgotPasswordAPI() : base() { }
}

public class PageApiDTO_ConfirmRegistration : ApiDTO
{
    public string EmailAddress { get; set; }
}

public class PageApiDTO_ConfirmRegistrationAPI : ApiDTO_String
{
    public PageApiDTO_ConfirmRegistrationAPI() : base() { }
}

public class PageApiDTO_VerifyPasswordAPI : ApiDTO_Bool
{
    public PageApiDTO_VerifyPasswordAPI() : base() { }
}

public class RunSqlQueriesApiDTO_RunSqlQuery : ApiDTO
{
    public List<string> Sql { get; set; }
    /// <summary>
    /// Each key maps to a list of rows, and each row is a dictionary from string keys to values.
    /// </summary>
    public Dictionary<string, List<Dictionary<string, object>>> QueryResult { get; set; }
    public string message { get; set; }
    public int sqlException { get; set; }

    /// <summary>
    /// QueryResult and message start null, Sql is also left null and sqlException stays 0, so a
    /// fresh object carries no result.
    /// </summary>
    public RunSqlQueriesApiDTO_RunSqlQuery() : base()
    {
        QueryResult = null;
        message = null;
    }
}

public class SmartObjectApiDTO_SmartObject : ApiDTO
{
    public Dictionary<string, Tuple<List<string>, List<List<object>>, List<int>, List<int>>> Objects { get; set; }
}

public class SmartObjectApiDTOEncrpytedParameters : ApiDTO
{
    public int Mdscid { get; set; }
    public string Key { get; set; }
    public int Userid { get; set; }
    public JObject AllowedPrivileges { get; set; }
    public DateTime SmartLinkValidTill { get; set; }
    public JObject StoredProcParams { get; set; }

    public SmartObjectApiDTOEncrpytedParameters() : base()
    {
        AllowedPrivileges = null;
        StoredProcParams = null;
        // SmartLinkValidTill defaults to the local time of construction, not DateTime.MinValue,
        // while both JObject members start null.
        SmartLinkValidTill = DateTime.Now;
    }
}
