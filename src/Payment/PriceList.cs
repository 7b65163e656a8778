/*
 * Holds a fixed catalogue of six packs, built once in the static constructor. Each pack has
 * per-store ids, a power-up kind, an amount and prices. Lookups search it by bundle id or power-up
 * id, and three packs use powerUpId "mass" while three use "acid".
 */
using System.Linq;
using System.Collections.Generic;

public class PriceList  {
    
    /// <summary>
    /// Public and assignable, so the lookups search whatever list is stored here.
    /// </summary>
    public static List<PriceListItem> items;
    static PriceList()
    {
        // Every store id equals bundleId except fbId, which adds ".php", and fbGraphId, the id
        // passed to the Facebook canvas pay call.
        var ar = new List<PriceListItem>{
            new PriceListItem() {bundleId="mass50", iosId="mass50", winId="mass50", googleId="mass50", fbId="mass50.php", fbGraphId="898801503531547", powerUpId="mass", price=0.99, kongregate_price="10 Kreds", num=50},
            new PriceListItem() {bundleId="mass100", iosId="mass100", winId="mass100", googleId="mass100", fbId="mass100.php", fbGraphId="986833671376133", powerUpId="mass", price=1.99, kongregate_price= "20 Kreds",num=100},
            new PriceListItem() {bundleId="mass500", iosId="mass500", winId="mass500", googleId="mass500", fbId="mass500.php", fbGraphId="1023330431022141", powerUpId="mass", price=3.99, kongregate_price="40 Kreds", num=500},
            new PriceListItem() {bundleId="acid100", iosId="acid100", winId="acid100", googleId="acid100", fbId="acid100.php", fbGraphId="1047788781912450", powerUpId="acid", price=0.99, kongregate_price="10 Kreds", num=100},
            new PriceListItem() {bundleId="acid200", iosId="acid200", winId="acid200", googleId="acid200", fbId="acid200.php", fbGraphId="687719114661116", powerUpId="acid", price=1.99, kongregate_price="20 Kreds", num=200},
            new PriceListItem() {bundleId="acid1000", iosId="acid1000", winId="acid1000", googleId="acid1000", fbId="acid1000.php", fbGraphId="904343282991289", powerUpId="acid", price=8.99, kongregate_price="90 Kreds", num=1000}
        };
        PriceList.items = ar;
    }

    /// <summary>
    /// Returns the first exact, case-sensitive bundleId match, or null when there is none;
    /// "mass100" gives the 1.99 pack.
    /// </summary>
    public static PriceListItem FindOneItemByBundle(string name)
    {
        return PriceList.items.ToArray().Where(delegate(PriceListItem item)
        {
            return item.bundleId == name;
        }).FirstOrDefault();
    }

    /// <summary>
    /// Returns the first match in list order, so "acid" gives the acid100 pack rather than a larger
    /// one; an unknown id gives null.
    /// </summary>
    public static PriceListItem FindOneItemByPowerupId(string id)
    {
        return PriceList.items.ToArray().Where(delegate(PriceListItem item)
        {
            return item.powerUpId == id;
        }).FirstOrDefault();
    }

    /// <summary>
    /// Returns all matches in list order, so "mass" gives mass50, mass100 and mass500; an unknown
    /// id gives an empty list, not null.
    /// </summary>
    public static List<PriceListItem> FindManyItemByPowerupId(string id)
    {
        return PriceList.items.ToArray().Where(delegate(PriceListItem item)
        {
            return item.powerUpId == id;
        }).ToList();
    }
    }

/// <summary>
/// pack defaults to 1, isDefault to false and discount to 0; the catalogue entries set none of
/// them.
/// </summary>
public class PriceListItem
{
    public string bundleId;
    public string iosId;
    public string winId;
    public string googleId;
    public string fbId;
    public string fbGraphId = string.Empty;
    public string powerUpId;
    public int num;
    public double price;
    /// <summary>
    /// Display text for Kongregate, kept separately from the numeric price.
    /// </summary>
    public string kongregate_price;
    public int pack = 1;
    public bool isDefault=false;
    public int discount=0;

}
