using Newtonsoft.Json;

namespace PellaRa.BridaRa.Services
{
    /// <summary>A stored user. UserType is one of the constants below; the password is kept only as a salted hash.</summary>
    public class AppUser
    {
        public const int Administrator = 0;
        public const int Engineer = 1;
        public const int Operator = 2;

        public string UserName { get; set; }

        public int UserType { get; set; }

        [JsonProperty]
        internal string Salt { get; set; }

        [JsonProperty]
        internal string PasswordHash { get; set; }
    }

    public enum PermissionItems
    {
        User_Edit,
        EditSample,
        StartRun,
        Export,
        Tool,
        UserLogQuery
    }
}
