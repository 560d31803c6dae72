public static class Economy
{
    /// <summary>
    /// Currency IDs as the server and the currency dictionary use them.
    /// </summary>
    public enum CurrencyType
    {
        CROWNS = 1,
        GOLD = 2,
        DAVE_COIN = 42
    }
}
