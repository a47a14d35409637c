/*
 * Account result that Backend's sign-in, sign-up, verify, reset and delete calls carry in
 * BizResponse.Data.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace TelraRo.Models.Backend
{
    public class AuthResponse
    {
        public bool IsSuccessful { get; set; }
        public bool Needsverification { get; set; }
        public string Message { get; set; }
        public List<string> Stores { get; set; }
        /// <summary>
        /// Not serialized; null when Stores is null or empty.
        /// </summary>
        [JsonIgnore]
        public string FirstStore => Stores?.FirstOrDefault();
    }
}
