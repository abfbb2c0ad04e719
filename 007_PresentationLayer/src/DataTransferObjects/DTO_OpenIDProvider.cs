namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// An OpenID sign-in provider the platform trusts: its client, token end point and redirect address.
    /// </summary>
    public class DTO_OpenIDProvider
    {
        public int Id { get; set; }
        public string OpenIdProvider { get; set; }
        public string OpenIdClientId { get; set; }
        // read on the server only (the token exchange): not written out
        [System.Text.Json.Serialization.JsonIgnore]
        public string OpenIdClientSecret { get; set; }
        public string OpenIDISS { get; set; }
        public string OpenIdTokenURL { get; set; }
        public string OpenIdRedirectURL { get; set; }
        public string state { get; set; }
    }
}
