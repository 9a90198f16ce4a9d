/*
 * Exposes a read-only 32-bit RGBA color for implementers to supply.
 */
using UnityEngine;

namespace Zenlanix.Tools
{
    public interface IColorProvider
    {
        Color32 Color { get; }
    }
}
