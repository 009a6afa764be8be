/*
 * A generic serializable wrapper with one public value field, used for single-value request
 * bodies.
 */
using System;

namespace TorsaVia
{
    /// <summary>只带一个值的请求体：JsonUtility 序列化为 {"value":...}（如金币对账 op 96 上报本机金币）。</summary>
    [Serializable]
    public sealed class ValueBox<T>
    {
        public T value;

        public ValueBox() { }

        public ValueBox(T value)
        {
            this.value = value;
        }
    }
}
