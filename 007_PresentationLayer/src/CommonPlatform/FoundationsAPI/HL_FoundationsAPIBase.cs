/*
 * Declares the exception-tracking payload and the Link type whose lists are stored in
 * ApiDTO.Links.
 */
using Newtonsoft.Json;
using System;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;

namespace ValtaTo.CommonPlatform;

/// <summary>
/// Newtonsoft uses this class-level converter; the attribute on exception below belongs to
/// System.Text.Json and only takes effect when that serializer handles the object.
/// </summary>
[JsonConverter(typeof(ValtaTo.PresentationLayer.FoundationsStringJsonConverter))]
public class ApiDTO_ExceptionTrack: ApiDTO{
    public int Id { get; set; }
    [System.Text.Json.Serialization.JsonConverter(typeof(ClientSideExceptionJsonConverter))]
    public Exception? exception { get; set; }
    public DateTime ExceptionTime { get; set; }
    public string source { get; set; }
    public ApiDTO_ExceptionTrack() { }
}

/// <summary>
/// One entry in a link list: a URL, a relation name, an optional template and nested response
/// hints.
/// </summary>
public class Link
{
    public string? Url { get; set; }

    public object? Template { get; set; }

    public string? Rel { get; set; }

    public Dictionary<string, Dictionary<string, string>>? ResponseHints { get; set; }
    
}
