/*
 * Holds the four body fields of an OAuth token request, each serialized by Json.NET under its
 * snake_case wire name and defaulting to empty.
 */
using Newtonsoft.Json;

namespace Migration.Authentication.Models;

public class RetrieveTokenRequestModel
{
    [JsonProperty("grant_type")] public string GrantType { get; set; } = string.Empty;
    [JsonProperty("client_id")] public string ClientId { get; set; } = string.Empty;
    [JsonProperty("client_secret")] public string ClientSecret { get; set; } = string.Empty;
    [JsonProperty("audience")] public string Audience { get; set; } = string.Empty;
}
