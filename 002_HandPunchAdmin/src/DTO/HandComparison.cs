namespace HandPunchAdmin.DTO
{
    /// <summary>
    /// The match of two users' hand templates: a nonzero score means they match.
    /// </summary>
    public class HandComparison
    {
        public long UserID1 { get; set; }
        public long UserID2 { get; set; }
        public int Score { get; set; }
    }
}
