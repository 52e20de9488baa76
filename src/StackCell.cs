/*
 * Forwards pointer enter, exit and click events on a UI cell to owner-set callbacks, passing the
 * cell itself so one handler can serve many cells.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace OilCabinet
{
    public sealed class StackCell : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        internal int Index;
        internal Image Icon;
        internal Text Count;
        internal Action<StackCell> Enter;
        internal Action<StackCell> Leave;
        internal Action<StackCell, bool> Click;

        public void OnPointerEnter(PointerEventData evt) { Enter?.Invoke(this); }
        public void OnPointerExit(PointerEventData evt) { Leave?.Invoke(this); }

        public void OnPointerClick(PointerEventData evt)
        {
            // Clicks that end a drag are ignored.
            if (evt.dragging) return;
            // Middle clicks are dropped; the bool is true for a right click.
            if (evt.button == PointerEventData.InputButton.Left || evt.button == PointerEventData.InputButton.Right)
                Click?.Invoke(this, evt.button == PointerEventData.InputButton.Right);
        }
    }
}
