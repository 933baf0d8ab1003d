namespace SDKExerciserService.Driver.Contracts
{
    /// <summary>
    /// Object type names as the engine reports them.
    /// </summary>
    public static class ObjectTypeNames
    {
        public const string Sheet = "sheet";
    }
}
