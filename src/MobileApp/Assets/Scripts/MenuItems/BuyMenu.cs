/*
 * Purchase menu for acid bundles. Each label shows the bundle count and either the Kongregate
 * price or a dollar price. A per-frame coroutine relabels whenever SESSION.isKongregate flips.
 * buyPressed remembers the bundle id and passes its price item to PaymentManager. The callback
 * then either credits mass or acid by the item's count and goes back, or queues a failure message.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class BuyMenu : MenuBase {

    
    public Text acid100;
    public Text acid200;
    public Text acid1000;

    /// <summary>
    /// Starts false, so a non-Kongregate session triggers no relabel on the first frame; Start sets
    /// the initial labels.
    /// </summary>
    private bool prevKongregateFlag;
    private string purchasingItem;

    void OnEnable() {
        // The coroutine loops forever while the object is active; each OnEnable starts it again.
        StartCoroutine("updatePriceTitle");
    }

    // Use this for initialization
    void Start () {
        changePriceLabels();
    }

    private IEnumerator updatePriceTitle() {
        while (true) {
            if (prevKongregateFlag != SESSION.isKongregate) {
                prevKongregateFlag = SESSION.isKongregate;
                changePriceLabels();
            }
            yield return null;
        }
    }

    private void changePriceLabels() {
        changePriceLabel(acid100, PriceList.FindOneItemByBundle("acid100"));
        changePriceLabel(acid200, PriceList.FindOneItemByBundle("acid200"));
        changePriceLabel(acid1000, PriceList.FindOneItemByBundle("acid1000"));
    }

    private void changePriceLabel(Text label, PriceListItem pl) {
        if (SESSION.isKongregate) {
            label.text = pl.num.ToString() + " for " + pl.kongregate_price;
        } else {
            label.text = pl.num.ToString() + " for $" + pl.price;
        }
    }

    public void buyPressed(string itemId) {
        App.log("Player want to buy " + itemId);
        purchasingItem = itemId;
        PaymentManager.GetInstance().Pay(
            PriceList.FindOneItemByBundle(itemId),
            paymentCallback
        );
    }

    private void paymentCallback(PaymentData pd) {
        // A code of 0 is success. The bundle is looked up again by the remembered id, and its
        // powerUpId picks which stat to credit.
        if (pd.code == 0) {
            App.log("Success Purchase for  " + purchasingItem);
            PriceListItem pl = PriceList.FindOneItemByBundle(purchasingItem);
            if (pl.powerUpId == "mass") {
                SESSION.vi.UpdateMass(pl.num);
            } else if (pl.powerUpId == "acid") {
                SESSION.vi.UpdateAcid(pl.num);
            }
            SESSION.menuManager.GoBack();
        } else {
            // With noDuplicates off, every failure queues its own five-second message.
            SESSION.menuManager.showMessage(new MessageData {
                id = "purchaseFailed",
                noDuplicates = false,
                text = pd.message,				
                secToWait = 5
            });
            App.log("TODO purchase was failed for " + purchasingItem);
        }
    }
}
