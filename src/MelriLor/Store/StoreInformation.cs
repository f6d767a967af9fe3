/*
 * Declares small Unity-serializable data holders for the store: a named sale with its purchase
 * identifier, string-to-string product properties, a default purchasing identifier and a list of
 * Purchasing entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core.Collections;

namespace MelriLor.Store
{
    [Serializable]
    public class Sale
    {
        public string Name;
        public string PurchaseIdentifier;
    }

    [Serializable]
    public class ProductProperties : SerializableDictionary<string, string> { }

    [Serializable]
    public class DefaultPurchasingIdentifier
    {
        public string Identifier;
    }

    [Serializable]
    public class PurchasingList : List<Purchasing> { }

}
