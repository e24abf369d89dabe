namespace TalroRio.Horizon.Domain.Enums
{
    public static class ClientTypeTools
    {
        /// <summary>
        /// Gets the appropriate enum value from a string game type.
        /// </summary>
        /// <param name="gameType">The game type string (e.g., "classic", "modern", "beta").</param>
        /// <returns>The corresponding ClientType enum or Unknown if not found.</returns>
        public static ClientType GetClientType(string gameType)
        {
            // ToLower uses the current culture and throws on a null gameType; unmatched strings,
            // including "conquer", give Unknown.
            return gameType.ToLower() switch
            {
                "classic" => ClientType.Classic,
                "modern" => ClientType.Modern,
                "beta" => ClientType.Beta,
                _ => ClientType.Unknown
            };
        }
    }
}
