// Stand-in for AOT.MonoPInvokeCallbackAttribute: marks a method that native code calls back (a plain marker here).
using System;

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }
}
