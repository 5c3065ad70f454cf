// Replacement for the alert server's token store: what a device registered with its push token.
using System.Collections.Generic;

namespace Volcanoes.Services
{
    public sealed class RegisteredToken
    {
        internal RegisteredToken(string platform, IReadOnlyList<string> segments, string senderId)
        {
            Platform = platform;
            Segments = segments;
            SenderId = senderId;
        }

        public string Platform { get; }

        public IReadOnlyList<string> Segments { get; }

        public string SenderId { get; }
    }
}
