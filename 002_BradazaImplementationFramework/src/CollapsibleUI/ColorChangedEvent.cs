/*
 * Serializable UnityEvent that carries a color slot's index and that slot's new color.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CollapsibleUI
{
    [Serializable]
    public class ColorChangedEvent : UnityEvent<int, Color>
    {

    }
}
