/*
 * String constants that name log message types, plus a handler delegate type that takes EventArgs,
 * named for a worker count reaching zero.
 */
using System;

namespace SDKExerciserService.Driver.Logging
{
    public static class MsgType
    {
        public const string CALCULATION_CONDITION = "CalculationCondition";
        public const string USERS_LOADED_FROM_LIST = "UsersLoadedFromList";
        public const string PRODUCT_VERSION = "ProductVersion";
    }

    public delegate void WorkerCountReachedZeroHandler(EventArgs e);
}
