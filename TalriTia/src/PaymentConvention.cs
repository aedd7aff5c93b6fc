namespace TalriTia
{
    /// <summary>
    /// Whether a leg pays at the end of each accrual period (in arrear) or at its start (in
    /// advance), as PaymentType does for the schedule calculator.
    /// </summary>
    public enum PaymentConvention
    {
        Arrear = 0,
        Advance = 1
    }
}
