/*
 * A named, serializable dictionary class mapping string keys to string values.
 */
using MelriLor.Core.Collections;
using System;

[Serializable]
public class InboxData : SerializableDictionary<string, string> { }
