/*
 * Marks constructors, properties, fields or parameters for injection. The optional identifier
 * selects a named binding, as Inject("Root") does for AdService's root.
 */
using System;
using ModestTree;

namespace Zenject
{
    /////////// Attributes //////////

    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class InjectAttribute : InjectAttributeBase
    {
        public InjectAttribute(string identifier)
        {
            Identifier = identifier;
        }

        public InjectAttribute()
        {
        }
    }
}
