/*
 * Serializable pair of a key and a value, both set together by the constructor.
 */
using System;
using UnityEngine;

[Serializable]
public class KeyValue<T, S>
{
    [SerializeField] public T key;
    [SerializeField] public S value;

    public KeyValue(T key_, S value_)
    {
        key = key_;
        value = value_;
    }
}
