/*
 * Marks a method, once at most, for Zenject to run after field injection.
 */
using System;
using ModestTree.Util;
using ModestTree;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class PostInjectAttribute : PreserveAttribute
    {
    }
}
