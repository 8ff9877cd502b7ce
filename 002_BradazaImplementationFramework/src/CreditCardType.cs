/// <summary>
/// Card brand of a saved billing profile; BradazaFiatCart.GetCreditCardType maps the server's card
/// type text to it.
/// </summary>
public enum CreditCardType
{
    Visa,
    Mastercard,
    Discover,
    AmericanExpress
}
