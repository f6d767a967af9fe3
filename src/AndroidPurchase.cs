/*
 * Turns a purchase record that has already been parsed into a key-value dictionary into a
 * read-only object, and keeps the raw JSON text and a signature next to the parsed fields. All the
 * work happens in the constructor, which copies each field only when its key is present. The
 * properties then hand back what was stored, and nothing changes it afterwards.
 */
using System;
using System.Collections.Generic;

public class AndroidPurchase {
    public enum AndroidPurchaseState {
        Purchased = 0,
        Canceled = 1,
        Refunded = 2
    }

    private string m_packageName;
    private string m_orderId;
    private string m_productId;
    private string m_developerPayload;
    private string m_type;
    private long m_purchaseTime;
    private AndroidPurchaseState m_purchaseState;
    private string m_purchaseToken;
    private string m_signature;
    private string m_json;

    /// <summary>
    /// Absent keys leave defaults: null strings, a PurchaseTime of 0, and a PurchaseState of
    /// Purchased because that member is 0. The json argument is kept verbatim and is not parsed
    /// here.
    /// </summary>
    public AndroidPurchase(Dictionary<string, object> dict, string json, string signature) {
        m_json = json;
        if (dict.ContainsKey("packageName")) {
            m_packageName = dict["packageName"].ToString();
        }
        if (dict.ContainsKey("orderId")) {
            m_orderId = dict["orderId"].ToString();
        }
        if (dict.ContainsKey("productId")) {
            m_productId = dict["productId"].ToString();
        }
        if (dict.ContainsKey("developerPayload")) {
            m_developerPayload = dict["developerPayload"].ToString();
        }
        if (dict.ContainsKey("type")) {
            // Unlike the other string fields this uses as, so a non-string value under type
            // becomes null instead of its text form.
            m_type = (dict["type"] as string);
        }
        if (dict.ContainsKey("purchaseState")) {
            // Int32.Parse throws on non-numeric text. A number outside 0 to 2 still casts, giving
            // an enum value with no named member.
            m_purchaseState = (AndroidPurchaseState) Int32.Parse(dict["purchaseState"].ToString()); 
        }
        if (dict.ContainsKey("purchaseTime")) {
            m_purchaseTime = long.Parse(dict["purchaseTime"].ToString()); 
        }
        if (dict.ContainsKey("purchaseToken")) {
            m_purchaseToken = dict["purchaseToken"].ToString();
        }
        // A signature inside the dictionary takes precedence, and the signature argument is used
        // only when that key is missing.
        if (dict.ContainsKey("signature")) {
            m_signature = dict["signature"].ToString();
        } else {
            m_signature = signature;
        }
    }

#region properties
    public string PackageName {
        get {
            return m_packageName;
        }
    }

    public string OrderId {
        get {
            return m_orderId;
        }
    }

    public string ProductId {
        get {
            return m_productId;
        }
    }

    public string DeveloperPayload {
        get {
            return m_developerPayload;
        }
    }

    public string Type {
        get {
            return m_type;
        }
    }

    public long PurchaseTime {
        get {
            return m_purchaseTime;
        }
    }

    public AndroidPurchaseState PurchaseState {
        get {
            return m_purchaseState;
        }
    }

    public string PurchaseToken {
        get {
            return m_purchaseToken;
        }
    }

    public string Signature {
        get {
            return m_signature;
        }
    }

    public string Json {
        get {
            return m_json;
        }
    }
#endregion
}
