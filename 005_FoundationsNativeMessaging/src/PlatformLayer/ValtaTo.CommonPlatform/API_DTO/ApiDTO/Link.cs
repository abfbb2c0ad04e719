using System;
using System.Collections.Generic;

namespace ValtaTo.CommonPlatform
{
    /// <summary>
    /// One entry in ApiDTO.Links, kept in a list under a key.
    /// </summary>
    public class Link
    {
        /// <summary>
        /// Actual URL
        /// </summary>
        public String Url { get; set; }
        /// <summary>
        /// If a URL is a template, we specify the template object
        /// </summary>
        public Object Template { get; set; }
        /// <summary>
        /// a verb that describes the relationship as this link points to a resource via this relationship
        /// </summary>
        public String Rel { get; set; }
        /// <summary>
        /// This parameter is generally used to guide client to invoke the link in right way to know what to expect in response w.r.t request
        /// E.g. content-Negotiation. A client can request for JSON, as well as HTML resource by changing the Response hints for those headers in the next call. 
        /// This is particularly used for view models, that return layout information as well.
        /// </summary>
        public Dictionary<String, Dictionary<String,String>> ResponseHints { get; set; }
    }
}
