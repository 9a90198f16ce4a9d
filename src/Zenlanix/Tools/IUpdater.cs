/*
 * Exposes a replaceable list of ITickable items gathered under one owner.
 */
using System.Collections.Generic;

namespace Zenlanix.Tools
{
    public interface IUpdater
    {
        List<ITickable> Tickables { get; set; }
    }
}
