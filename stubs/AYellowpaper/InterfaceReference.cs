// Stand-in for AYellowpaper.InterfaceReference<TInterface, TObject>: a serialized object reference read through one of its interfaces.
using System;
using UnityEngine;

namespace AYellowpaper
{
    [Serializable]
    public class InterfaceReference<TInterface, TObject> where TInterface : class where TObject : UnityEngine.Object
    {
        [SerializeField]
        private TObject underlyingValue;

        /// <summary>The referenced object as TInterface; null when unset, destroyed, or not implementing it.</summary>
        public TInterface Value
        {
            get => underlyingValue == null ? null : underlyingValue as TInterface;
            set => underlyingValue = value as TObject;
        }
    }
}

// src also names the type under this namespace (Boat.cs imports only it).
namespace AYellowpaper.SerializeInterfaces
{
    [Serializable]
    public class InterfaceReference<TInterface, TObject> : AYellowpaper.InterfaceReference<TInterface, TObject> where TInterface : class where TObject : UnityEngine.Object
    {
    }
}
