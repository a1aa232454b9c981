namespace QuabeDex.Modules.Account
{
    /// <summary>
    /// The tabs of the points page, numbered as the page's tab ids.
    /// </summary>
    public enum BelbelorPointTab
    {
        History = 1,
        Refer = 2,
        Redeem = 3,
        MyVoucher = 4
    }
}
