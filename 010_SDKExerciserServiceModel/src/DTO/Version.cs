/*
 * Describes a named build by assembly version string, MD5 text and a published flag, which starts
 * false.
 */
using System;

namespace SDKExerciserService.Model.DTO
{
	public class Version
	{
		public string Name { get; set; }
		public string AssemblyVersion { get; set; }
		public bool Published { get; set; }
		public string Md5 { get; set; }

		public Version()
		{
			Name = string.Empty;
			AssemblyVersion = string.Empty;
			Published = false;
			Md5 = string.Empty;
		}
	}
}
