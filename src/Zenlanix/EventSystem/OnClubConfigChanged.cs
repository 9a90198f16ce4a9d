/*
 * Event class adding nothing to BaseEvent; EventManager registers one instance.
 */
using UnityEngine;

namespace Zenlanix.EventSystem {
    public class OnClubConfigChanged : BaseEvent {
    }
}
