/*
 * Holds the short code string that SpAgent passes when building its agent context.
 */
namespace Sp.Agent.Permutation6E3db
{
    internal static class Identifiers
    {
        public const string ShortCode = "6e3db";
    }
}
