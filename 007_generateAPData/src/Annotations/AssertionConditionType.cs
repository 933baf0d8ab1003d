namespace generateAPData.Annotations
{
    /// <summary>
    /// Specifies the condition type for parameter, used by <see cref="AssertionConditionAttribute"/>
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>Indicates that the parameter is expected to be true</summary>
        IS_TRUE = 0,
        /// <summary>Indicates that the parameter is expected to be false</summary>
        IS_FALSE = 1,
        /// <summary>Indicates that the parameter is expected to be null</summary>
        IS_NULL = 2,
        /// <summary>Indicates that the parameter is expected to be not null</summary>
        IS_NOT_NULL = 3
    }
}
