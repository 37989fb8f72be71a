using System.Linq;
using UnityEngine;

namespace API
{
    public static class WWWUtility
    {
        /// <summary>
        /// The code from the status line, e.g. 200 from "HTTP/1.1 200 OK"; 0 when there is none.
        /// </summary>
        public static int GetResponseCode(WWW request)
        {
            string status;
            int code;
            if (request.responseHeaders.TryGetValue("STATUS", out status) && int.TryParse(status.Split(' ').ElementAtOrDefault(1), out code))
            {
                return code;
            }
            return 0;
        }
    }
}
