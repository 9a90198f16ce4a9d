namespace Zenlanix.Tools
{
    public static class CorePathNames
    {
        /// <summary>
        /// Every path is built on zenlanixPath, so changing it moves all of them at once; e.g.
        /// ToolsPath is "Zenlanix/Tools/".
        /// </summary>
        public const string ToolsPath = zenlanixPath + "Tools/";
        public const string EventsPath = zenlanixPath + "Events/";
        public const string DataStructuresPath = zenlanixPath + "DataStructures/";
        /// <summary>
        /// Nested under DataStructuresPath, giving "Zenlanix/DataStructures/Club/".
        /// </summary>
        public const string DataStructuresClubPath = DataStructuresPath + "Club/";
        public const string DataStructuresBallPath = DataStructuresPath + "Ball/";
        public const string ExtensionsPath = zenlanixPath + "Extensions/";
        public const string SDKPath = zenlanixPath + "SDK/";
        public const string PoolingPath = zenlanixPath + "Pooling/";

        /// <summary>
        /// Const fields are fixed at compile time, so this may be declared after the members that
        /// use it.
        /// </summary>
        private const string zenlanixPath = "Zenlanix/";
    }
}
