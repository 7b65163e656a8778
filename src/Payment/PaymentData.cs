/*
 * Result handed to payment callbacks: code 0 for success, 1 for failure or cancellation, plus an
 * optional message.
 */
using UnityEngine;

public class PaymentData {
    public int code;
    public string message;

}
