/*
 * Holds one collected measurement for a customer, with numeric and string values and key/value
 * tags; the constructor fills every property so none starts null.
 */
using System;
using System.Collections.Generic;

namespace SDKExerciserService.Model.DTO
{
	public class Datapoint
	{
		public Guid CustomerId { get; set; }
		public string Name { get; set; }
		public double NumericValue { get; set; }
		public string StringValue { get; set; }
		public DateTime CollectedTimestamp { get; set; }
		public List<Tag> Tags { get; set; }

		public Datapoint()
		{
			CustomerId = Guid.Empty;
			Name = string.Empty;
			NumericValue = 0.0;
			StringValue = string.Empty;
			// Local time, not UTC, unless the caller overwrites it.
			CollectedTimestamp = DateTime.Now;
			Tags = new List<Tag>();
		}
	}
}
