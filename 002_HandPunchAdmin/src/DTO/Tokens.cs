/*
 * Fixed string keys, each equal to its field name, kept in one place so every use of a key shares
 * one value, covering IDs, users, hand comparison, busy and cleanup.
 */
namespace HandPunchAdmin.DTO
{
    public static class Tokens
    {
        public static readonly string UsedIds = "UsedIds";
        public static readonly string AddNewUser = "AddNewUser";
        public static readonly string HandComparisonResult = "HandComparisonResult";
        public static readonly string HandComparisonToken = "HandComparisonToken";
        public static readonly string HandComparisonResultAdded = "HandComparisonResultAdded";

        public static readonly string Busy = "Busy";
        public static readonly string CleanUp = "CleanUp";
    }
}
