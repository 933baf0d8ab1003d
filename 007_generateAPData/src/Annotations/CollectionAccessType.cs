using System;

namespace generateAPData.Annotations
{
    /// <summary>
    /// Describes how method works with enumerable argument or it's members. Parameter is enumerable.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>No known use of target argument</summary>
        None = 0,

        /// <summary>Enumerable content is used in on-read manner (e.g. foreach or Count())</summary>
        Read = 1,

        /// <summary>Collection content is modified in mutation</summary>
        ModifyExistingContent = 2,

        /// <summary>New values may be inserted to collection</summary>
        UpdatedContent = 4 | ModifyExistingContent
    }
}
