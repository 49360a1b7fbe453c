namespace IIQInvestService
{
    /// <summary>The client stops watching every symbol it registered.</summary>
    public class ClearAllRegisterQuoteSymbol : BaseAspenMessage
    {
    }
}
