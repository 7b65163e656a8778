/*
 * Singleton MonoBehaviour that chooses a payment backend and forwards purchases to it. Awake keeps
 * the first instance and uses GooglePayment on non-WebGL platforms. On WebGL it waits frame by
 * frame until the session reports Kongregate or a Facebook canvas, then creates that backend. Pay
 * installs a log hook and routes the backend's result back through paymentCallback, which removes
 * the hook before answering the caller.
 */
using UnityEngine;
using System.Collections;
using Connections;
using System.Collections.Generic;

public class PaymentManager : MonoBehaviour {

    /// <summary>
    /// Stays null on WebGL until waitForWebPayment picks a backend, and Pay requires it to be set.
    /// </summary>
    private IPayment ps; //payment system
    private string logMessage = string.Empty;
    private System.Action<PaymentData> lastCallback;

    #region singleton
    static PaymentManager _pm = null; //Static instance of PaymentManager which allows it to be accessed by any other script.

    void Awake()
    {
        App.log("PaymentManager, isFBCanvas=" + SESSION.isFBCanvas + " isKongregate=" + SESSION.isKongregate);
        // Later instances leave _pm and ps untouched, so only the first manager ever gets a
        // backend.
        if (_pm == null) 
        {
            _pm = this;

            ps = Application.platform == RuntimePlatform.WebGLPlayer ? null : new GooglePayment();

            if (ps != null)
            {
                ps.init();
            }
            else
            {
                StartCoroutine("waitForWebPayment");
            }
        }
    }

    IEnumerator waitForWebPayment()
    {
        // Polls once per frame, and Kongregate wins when both flags are set.
        while (!SESSION.isKongregate && !SESSION.isFBCanvas)
        {
            yield return null;
        }

        if(SESSION.isKongregate)
            ps = new KongregatePayment(); 
        else if(SESSION.isFBCanvas)
            ps = new FacebookPayment(); 

        ps.init();
    }

    void OnDisable()
    {
        // Clears the static reference only when it points to this instance.
        if (_pm == this)
        {
            _pm = null;
        }
    }

    void Start()
    {
        
    }
    
    void Update()
    {


    }
    #endregion


    public static PaymentManager GetInstance()
    {
        return _pm;
    }

    public void Pay(PriceListItem item, System.Action<PaymentData> callback){
        
        logMessage = string.Empty;
        // Each Pay empties the buffer and reinstalls the hook, so the collected lines cover one
        // purchase attempt.
        Application.RegisterLogCallback(HandleLog);

        lastCallback = callback;
        ps.pay(item, paymentCallback);
    }

    private void paymentCallback(PaymentData pd){
        Application.RegisterLogCallback(null);
        lastCallback(pd);
    }

    /// <summary>
    /// Appends every log line followed by "&lt;br&gt;". On the first Error it adds the whole buffer
    /// to the "unierror" PlayerPrefs string and unhooks. For example, lines "a" and "b" followed by
    /// error "c" store "a&lt;br&gt;b&lt;br&gt;c&lt;br&gt;".
    /// </summary>
    void HandleLog(string logString, string stackTrace, LogType type)
    {
        string logFile = "unierror";
        logMessage = logMessage + logString + "<br>";

        if (type == LogType.Error)
        {
            string fc = PlayerPrefs.GetString(logFile);
            fc += logMessage;
            PlayerPrefs.SetString(logFile, fc);
            Application.RegisterLogCallback(null);
        }
    }

    IEnumerator DummyPayment(System.Action<PaymentData> callback)
    {
        yield return new WaitForSeconds(1);
        callback(new PaymentData(){ code = 1, message = "This is a test messge about payment failer. Good luck!" });
    }

}
