namespace TalriTia.Valuation
{
}
