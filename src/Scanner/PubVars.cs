namespace McBank.Scanner
{
    /// <summary>
    /// The registration check. Only a registered copy passes it, and nothing in this build registers
    /// one: marking stays limited to 20 sheets.
    /// </summary>
    public static class PubVars
    {
        public static readonly bool IsValid = false;
        public static readonly bool UseSD = false;
    }
}
