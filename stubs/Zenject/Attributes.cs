// Stand-in for Zenject's ModestTree attribute bases: the game's [Inject] and [PostInject] derive from these.
using System;

namespace ModestTree
{
    public abstract class InjectAttributeBase : Attribute
    {
        public string Identifier { get; protected set; }
    }
}

namespace ModestTree.Util
{
    public class PreserveAttribute : Attribute
    {
    }
}
