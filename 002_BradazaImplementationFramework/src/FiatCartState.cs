/// <summary>
/// Which coin-store panel is open; FiatCartStateControl holds it and each panel opens on its own
/// state. Closed comes first so a new control starts closed.
/// </summary>
public enum FiatCartState
{
    Closed,
    FiatCartItemList,
    CreditCardList,
    NewCreditCard
}
