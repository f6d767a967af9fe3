/*
 * Wraps one Android store product-detail dictionary as an IPurchaseInformation. The constructor
 * copies each known key into a field once, and every getter then returns its stored value
 * unchanged. The exceptions are GetPrice, which turns the micro-unit amount into a decimal, and
 * GetDiscountinued, which is fixed at false.
 */
using System;
using System.Collections.Generic;
using MelriLor.Store;

public class AndroidSkuInfo : IPurchaseInformation
{
    private string m_title;
    private string m_price;
    private string m_type;
    private string m_description;
    private string m_productId;
    private string m_priceCurrencyCode;
    private long   m_priceAmountMicros;       

    /// <summary>
    /// Each key is optional: a missing key, or a value of the wrong type, leaves its field null, or
    /// zero for the micros amount. dict itself must not be null, since ContainsKey is called on it
    /// straight away.
    /// </summary>
    public AndroidSkuInfo(Dictionary<string, object> dict)
    {
        if (dict.ContainsKey("title"))
        {
            m_title = dict["title"] as string;
        }

        if (dict.ContainsKey("price"))
        {
            m_price = dict["price"] as string;
        }

        if (dict.ContainsKey("type"))
        {
            m_type = dict["type"] as string;
        }

        if (dict.ContainsKey("description"))
        {
            m_description = dict["description"] as string;
        }

        if (dict.ContainsKey("productId"))
        {
            m_productId = dict["productId"] as string;
        }

        if (dict.ContainsKey("price_currency_code"))
        {
            m_priceCurrencyCode = dict["price_currency_code"] as string;
        }

        if (dict.ContainsKey("price_amount_micros"))
        {
            // Only a boxed long passes this cast; a boxed int or double gives null, so
            // m_priceAmountMicros stays 0.
            var microPrice = dict["price_amount_micros"] as long?;
            if (microPrice != null)
            {
                m_priceAmountMicros = (long)microPrice;
            }
        }
    }

    public string ProductId
    {
        get
        {
            return m_productId;
        }
    }

    public string Price
    {
        get
        {
            return m_price;
        }
    }

    public string Type
    {
        get
        {
            return m_type;
        }
    }

    public string Description
    {
        get
        {
            return m_description;
        }
    }

    public string Title
    {
        get
        {
            return m_title;
        }
    }

    public string PriceCurrencyCode
    {
        get
        {
            return m_priceCurrencyCode;
        }
    }

    public long PriceAmountMicros
    {
        get
        {
            return m_priceAmountMicros;
        }
    }

    /// <summary>
    /// Micros are millionths of the currency unit, so 1990000 divided by 1000000f gives 1.99. The
    /// division is done in float before the decimal conversion.
    /// </summary>
    public decimal GetPrice()
    {
        return Convert.ToDecimal(m_priceAmountMicros / 1000000f);
    }

    public string GetLocalisedPrice()
    {
        return m_price;
    }

    public string GetCurrencyCode()
    {
        return m_priceCurrencyCode;
    }
    
    public bool GetDiscountinued()
    {
        return false;
    }
}
