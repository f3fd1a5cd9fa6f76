/*
 * Serializable wrapper holding a single string as Data.
 */
using System;

namespace TSBClasses
{
    [Serializable]
    public class CryptoWrapper
    {
        public string Data { get; set; }
    }
}
