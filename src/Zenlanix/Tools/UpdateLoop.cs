/*
 * Calls Tick on each registered ITickable every physics step, in list order; Count is reread on
 * each pass, so items appended during a tick run in that same step.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenlanix.Tools
{
    public class UpdateLoop : MonoBehaviour, IUpdater
    {
        public List<ITickable> Tickables { get; set; } = new List<ITickable>();

        private void FixedUpdate()
        {
            for (int i = 0; i < Tickables.Count; i++)
            {
                Tickables[i].Tick();
            }
        }
    }
}
