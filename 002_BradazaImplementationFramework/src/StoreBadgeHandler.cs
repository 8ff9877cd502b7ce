/*
 * Switches a product's store badges: SetBadgeState clears all three badges, then shows the one for
 * the state. COMINGSOON and any unlisted state leave every badge hidden. SetNewBadge changes only
 * the new badge, so it can be layered over the badge the state chose.
 */
using UnityEngine;
using BradazaImplementationFramework;

public class StoreBadgeHandler : MonoBehaviour
{
    public GameObject ownedBadge;
    public GameObject buyBadge;
    public GameObject newBadge;


    private void Awake()
    {
    }

    public void SetAllBadgeOff()
    {
        buyBadge.SetActive(false);
        ownedBadge.SetActive(false);
        newBadge.SetActive(false);
    }

    public void SetNewBadge(bool inMode)
    {
        newBadge.SetActive(inMode);
    }

    public void SetBadgeState(ShopProductState inState)
    {
        SetAllBadgeOff();

        switch (inState)
        {
            case ShopProductState.FORSALE:
                buyBadge.SetActive(true);
                break;
            case ShopProductState.NEW:
                newBadge.SetActive(true);
                break;
            case ShopProductState.OWNED:
                ownedBadge.SetActive(true);
                break;
            case ShopProductState.COMINGSOON:
                break;
        }
    }
}
