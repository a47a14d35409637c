/*
 * Envelope for backend replies; Backend.Call also builds one with HasError set when a request
 * throws.
 */
using System.Collections.Generic;

namespace TelraRo.Models.Backend
{
    public class BizResponse<T>
    {
        public T Data { get; set; }
        public bool HasError { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
    }
}
