// Stand-in for Fusillade's RateLimitedHttpMessageHandler and Priority: requests go straight to the inner handler.
using System.Net.Http;

namespace Fusillade
{
    public enum Priority
    {
        Speculative,
        UserInitiated,
        Background
    }

    /// <summary>
    /// Keeps the priority it was given and passes each request on to its inner handler unchanged.
    /// </summary>
    public class RateLimitedHttpMessageHandler : DelegatingHandler
    {
        public RateLimitedHttpMessageHandler(HttpMessageHandler handler, Priority basePriority) : base(handler)
        {
            Priority = basePriority;
        }

        public Priority Priority { get; }
    }
}
