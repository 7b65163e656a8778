/*
 * Implements IPayment through the Facebook canvas pay dialog. pay stores the callback and opens
 * FB.Canvas.Pay for the item's fbGraphId with action "purchaseitem" and quantity 1. The result
 * lambda then turns the response into PaymentData. init only logs.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using Facebook.Unity;

public class FacebookPayment : IPayment
{
    System.Action<PaymentData> callback;
    public void init()
    {
        App.log("FB Payment Init");
    }

    public void pay(PriceListItem item, System.Action<PaymentData> callback)
    {
        this.callback = callback;
        App.log("FB Payment Pay invoked");
        // The lambda calls the callback parameter it captured, not the field.
        FB.Canvas.Pay(item.fbGraphId, "purchaseitem", 1, null, null, null, null, null, (result) =>
        {
            
            App.log("result.RawResult =" + result.RawResult);
            // A non-empty Error string means failure (code 1); the message names bundleId while
            // the log names fbId.
            if (result.Error != null && result.Error != string.Empty)
            {
                App.log("Purchase failed: " + item.fbId);
                callback(new PaymentData(){ code = 1, message = "Purchase failed: " + item.bundleId }); 
            }
            else
            {
                IDictionary<string,object> rd = result.ResultDictionary;
                // This explicit cast throws if the result dictionary is some other IDictionary
                // type; a null passes through.
                Dictionary<string,object> d = (Dictionary<string, object>)rd;
                
                if (d != null)
                {
                    // The three checks run independently, so one response can invoke the callback
                    // more than once. For example, did_complete true together with status
                    // "completed" gives two code 0 calls.
                    if (d.ContainsKey("did_complete"))
                    {
                        if((bool)d["did_complete"])
                        {
                            App.log("Purchase did_complete OK: " + item.fbId);
                            callback(new PaymentData(){ code = 0 }); 
                        }
                    }

                    if(d.ContainsKey("status"))
                    {
                        if((string)d["status"] == "completed")
                        {
                            App.log("Purchase status OK: " + item.fbId);
                            callback(new PaymentData(){ code = 0 }); 
                        }   
                    }

                    // The mere presence of either key counts as cancellation, whatever its value.
                    if(d.ContainsKey("cancelled") || d.ContainsKey("error_message"))
                    {
                        App.log("Purchase cancelled: " + item.bundleId);
                        callback(new PaymentData(){ code = 1, message = "Purchase cancelled"}); 
                    }
                }
                else
                {
                    // When the result has no error and no dictionary, it is only logged, and the
                    // caller gets no callback.
                    App.log("Purchase result.ResultDictionary is null");
                }
    			
            }
        });
    }
}
