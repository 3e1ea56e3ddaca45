namespace ixdeVex
{
    /// <summary>
    /// Status bar texts.
    /// </summary>
    internal static class Strings
    {
        public const string READY = "Ready";
        public const string NOT_SELECTED = "No device selected";
        public const string EXECUTING = "Executing...";
        public const string SUCCESS = "Success";
    }
}
