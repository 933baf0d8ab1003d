namespace TestScheduleEditor.Interactions
{
    /// <summary>
    /// Indicates the requested capabiltiy offered in the interaction raised by FindReplaceInteraction
    /// </summary>
	public enum FindReplaceMode
	{
	    /// <summary>
	    /// The find
	    /// </summary>
	    Find,
		/// <summary>
		/// The replace
		/// </summary>
		Replace
	}
}
