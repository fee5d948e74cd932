using System.Collections.Concurrent;
using GarriTec.Net;
using UnityEngine;

namespace GarriTec {
// popup panels
public partial class StripClient {
    void OpenPopup(Panel panel, int id, Rect anchor) {
        // Opening a popup closes the menu and the house first, and resets scroll and measured
        // content height for the new panel.
        if (HoldOnboarding()) return; // no second caption panel stacks over a walkthrough step
        if (_menuOpen) SetMenu(false);
        if (_houseOpen) CloseHouse();
        _popOpen = true; _popPanel = panel; _popId = id; _popAnchor = anchor; _popScroll = Vector2.zero; _popContentH = 0f;
    }
    void ClosePopup() { _popOpen = false; }
}
}
