/*
 * Unity component that keeps one deal's per-platform product settings and price texts, and starts
 * a subscription purchase when the deal is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class SyranexDeal : MonoBehaviour
{   
    public int DealOrder = 0; 
    public string ProductIdSmallIOS;
    public ProductType ProductTypeIOS;
    public string ProductIdSmallAndroid;
    public ProductType ProductTypeAndroid;

    private string _smallPrice;
    private string _largePrice;
    private decimal _dealPrice = 0;

    public void ClickedOnDeal(bool bigDeal)
    {
        // The purchase ID joins the Android bundle ID and ProductIdSmallAndroid with a dot, so
        // "a.b" and "m1" give "a.b.m1".
        string bundleId = SyranexSetupController.Instance.GetSyranexSettings().SyranexBundleIdAndroid;
        SyranexFreeMode.Instance.BuySubscription(bundleId + "." + ProductIdSmallAndroid);
    }

    /// <summary>
    /// Prices are stored as given, unparsed; each getter returns null until its setter runs.
    /// </summary>
    public void SetSmallPrice(string price){
        _smallPrice = price;
    }
    public string GetSmallPrice(){
        return _smallPrice;
    }
    public void SetLargePrice(string price){
        _largePrice = price;
    }
    public string GetLargePrice(){
        return _largePrice;
    }

    /// <summary>
    /// Stays 0 until something assigns it.
    /// </summary>
    public decimal DealPrice {
        get {
            return _dealPrice;
        }
        set {
            _dealPrice = value;
        }
    }
}
