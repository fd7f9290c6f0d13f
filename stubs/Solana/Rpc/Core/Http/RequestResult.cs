// Stand-in for Solana.Unity.Rpc.Core.Http.RequestResult (Solana wallet SDK).
using System.Net;

namespace Solana.Unity.Rpc.Core.Http
{
    /// <summary>
    /// Lacks the SDK's raw request, response and error data.
    /// </summary>
    public class RequestResult<T>
    {
        public bool WasSuccessful { get; set; }
        public T Result { get; set; }
        public string Reason { get; set; }
        public HttpStatusCode HttpStatusCode { get; set; }
        public int ServerErrorCode { get; set; }
    }
}
