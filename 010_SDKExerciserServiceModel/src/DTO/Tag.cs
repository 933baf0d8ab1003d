/*
 * A key/value label attached to a Datapoint; the two-argument constructor runs the default one
 * first.
 */
namespace SDKExerciserService.Model.DTO
{
	public class Tag
	{
		public string Key { get; set; }
		public string Value { get; set; }

		public Tag()
		{
			Key = string.Empty;
			Value = string.Empty;
		}

		public Tag(string key, string value):this()
		{
			Key = key;
			Value = value;
		}
	}
}
