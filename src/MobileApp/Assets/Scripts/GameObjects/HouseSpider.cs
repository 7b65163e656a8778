/*
 * An insect body with no behaviour of its own beyond the shared InsectBody base.
 */
using UnityEngine;
using UnityEngine.UI;

public class HouseSpider : InsectBody {

}
