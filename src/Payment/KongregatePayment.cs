/*
 * Implements IPayment for Kongregate. pay makes a random 16-byte token and evaluates JavaScript
 * that asks the Kongregate API to buy the item and, on success, appends the token to "itemId|".
 * OnKongregatePayment splits a returned "itemId|token" string. A matching token counts as success
 * and credits purchases through the communication manager; anything else counts as cancellation.
 */
using UnityEngine;
using UnityEngine.UI;

public class KongregatePayment : MonoBehaviour, IPayment
{
	/// <summary>
	/// Static, so the pending callback and token are shared across instances and survive from pay
	/// to the reply.
	/// </summary>
	static System.Action<PaymentData> callback;
	static string hash = string.Empty;

	public void init()
	{
		App.log("Kongregate Payment Init");
	}
	
	public void pay(PriceListItem item, System.Action<PaymentData> paycallback)
	{
		callback = paycallback;
		string itemId = App.param.mobileBundlePrefix + item.bundleId;
		
		App.log("Kongregate Payment Pay invoked, itemid=" + itemId);

		var bytes = new byte[16];
		var rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
		rng.GetBytes(bytes);

		// Yields 47 characters, 16 hex pairs joined by dashes, so the token can never contain the
		// '|' separator.
		hash = System.BitConverter.ToString(bytes);

		string jsCommand = "kongregate.mtx.purchaseItems(['" + itemId + "'], onPurchaseResult);"
		+"function onPurchaseResult(result)"
		+"{"
		+"    var res='" + itemId + "|';"
			+"    if(result.success)"
			+"       res=res+'" + hash + "';}";

		// interaction with Kongregate JS interface
		Application.ExternalEval(jsCommand);
	}
	
	
	/// <summary>
	/// Expects "itemId|token", so input without '|' throws on splitted[1]. Success credits items
	/// without calling the stored callback; only the cancel path answers it.
	/// </summary>
	private void OnKongregatePayment(string data)
	{
		App.log("OnKongregatePayment is called");
		string[] splitted = data.Split('|');

		if (splitted[1] == hash) //It's OK
		{
			App.log("Purchase OK");
			SESSION.communicationManager.Logger("Purchase OK: " + splitted[0], 2, "error", string.Empty, null);
			SESSION.communicationManager.creditPurchasedItems();
		}
		else
		{
			App.log("Purchase Cancelled");
			SESSION.communicationManager.Logger("Purchase Cancelled: " + splitted[0], 2, "error", string.Empty, null);
			callback(new PaymentData() { code = 1, message = "Purchase cancelled" });
		}
	}
}
