/*
 * Keeps app tokens in process memory, mapping each token to its customer GUID; entries have no
 * expiry and are lost on restart.
 */
using System.Collections.Concurrent;


namespace ValtaTo.BusinessLayer{
    public static class TokenStore
    {
        private static readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();

        public static void AddToken(string token, string customerGuid)
        {
            // Adding an existing token overwrites its customer.
            tokens[token] = customerGuid;
        }

        public static bool ValidateToken(string token, out string customerGuid)
        {
            return tokens.TryGetValue(token, out customerGuid);
        }

        public static void RemoveToken(string token)
        {
            tokens.TryRemove(token, out _);
        }
    }
}
