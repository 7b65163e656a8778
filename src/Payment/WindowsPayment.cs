/*
 * Implements IPayment for the Windows store on top of Unibill. init logs, checks for the inventory
 * resource, subscribes to the biller's ready, restore, failure and completion events, and then
 * initialises it. pay remembers the callback and starts a purchase of mobileBundlePrefix plus the
 * item's winId. That callback is answered from the Unibill events: code 0 when a purchase
 * completes, 1 when it fails.
 */
using UnityEngine;


public class WindowsPayment : IPayment {

    /// <summary>
    /// Holds only the latest pay callback; an earlier caller is no longer reachable once pay runs
    /// again.
    /// </summary>
    System.Action<PaymentData> callback;
    public void init()
    {
        App.log("Initialize windows payment system");
        // The check only logs; Initialise still runs when the inventory is missing.
        if(Resources.Load("unibillInventory") == null)
        {
            App.log("You must define your purchasable inventory within the inventory editor!");
        }

        // Handlers are added with +=, so each extra init call makes every event fire its handler
        // once more.
        Unibiller.onBillerReady += onBillerReady;
        Unibiller.onTransactionsRestored += onTransactionsRestored;
        Unibiller.onPurchaseFailed += onFailed;
        Unibiller.onPurchaseCompleteEvent += onPurchased;
        Unibiller.Initialise();
    }

	public void pay(PriceListItem item, System.Action<PaymentData> callback)
    {
    	this.callback = callback;
        App.log(App.param.mobileBundlePrefix + item.winId);
        // Product id is the configured prefix followed directly by winId.
        Unibiller.initiatePurchase(App.param.mobileBundlePrefix + item.winId, string.Empty);
    }

    private void onBillerReady(UnibillState state)
    {
        App.log("onBillerReady:" + state);
    }
    
    private void onTransactionsRestored(bool success)
    {
        App.log("Transactions restored.");
    }
    
    private void _onPurchased(PurchasableItem item)
    {
        App.log("Purchase OK: " + item.Id);
        App.log(string.Format("{0} has now been purchased {1} times.", item.name, Unibiller.GetPurchaseCount(item)));
        callback(new PaymentData(){ code = 0 });
    }

    /// <summary>
    /// Answers the caller with code 0 before handing the receipt to the communication manager.
    /// </summary>
    private void onPurchased(Unibill.PurchaseEvent e)
    {
        SESSION.communicationManager.Logger("Purchase OK: " + e.PurchasedItem.Id, 2, "error", e.Receipt, null);
        App.log(string.Format("{0} has now been purchased {1} times.", e.PurchasedItem.name, Unibiller.GetPurchaseCount(e.PurchasedItem)));
        callback(new PaymentData(){ code = 0 });
        SESSION.communicationManager.SendUnibillReceipt(e);
    }
    
    private void onCancelled(PurchasableItem item)
    {
        App.log("Purchase cancelled: "+item.Id);
        callback(new PaymentData(){ code = 1, message = "Purchase cancelled "}); 
    }
    
    /// <summary>
    /// Any failure answers code 1 with the localised general failure message.
    /// </summary>
    private void onFailed(Unibill.PurchaseFailedEvent e)
    {
        App.log("Purchase failed: " + e.PurchasedItem.Id);
        callback(new PaymentData(){ code = 1, message = App.text("payment_failed_general_message") });
    }
}
