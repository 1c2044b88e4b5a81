/*
 * Carries a web request, its response and an error message, all null until set.
 */
using System.Net;

namespace TaldaRio
{
    public class RequestState
    {
        public WebRequest   WebRequest   = null;
        public WebResponse  WebResponse  = null;
        public string       ErrorMessage = null;
    }
}
