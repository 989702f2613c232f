/*
 * Carries a numeric result code, the message configured for it, and an optional JSON payload.
 */
using Newtonsoft.Json.Linq;

namespace Authentication.BusinessObjects.Implementation
{
    public class ApiResponse
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public JObject Response { get; set; }
    }
}
