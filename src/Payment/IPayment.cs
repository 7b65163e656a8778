// A store the player pays through
public interface IPayment {
    void init();
    void pay(PriceListItem item, System.Action<PaymentData> callback);
}
