using System;

namespace Zenlanix.Tools
{
    /// <summary>
    /// This class manages a Guid for an object. The Guid is for data/m
    /// The interface uses the following "IGuid" naming convention, as to not have interface name conflicts with similarly named objects:
    /// e.g. else ( class - shot, interface - IGuidShot )
    /// </summary>
    public interface IGuid
    {
        /// <summary>
        /// GetKey returns a string form of the key, while GetGuidKey returns the Guid itself.
        /// </summary>
        Guid GetGuidKey();
        void SetGuidKey(Guid guid);
        /// <summary>
        /// Initialize is expected to set a key before GetGuidKey or GetKey are relied on.
        /// </summary>
        void Initialize();
        string GetKey();
    }
}
