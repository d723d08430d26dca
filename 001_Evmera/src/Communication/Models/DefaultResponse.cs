/*
 * Generic response body whose data is a string-to-string map, used where a caller needs only
 * success or failure.
 */
using System.Collections.Generic;

namespace Evmera.Communication.Models
{
    internal sealed class DefaultResponse
    {
        public Dictionary<string, string> data { get; set; }
    }
}
